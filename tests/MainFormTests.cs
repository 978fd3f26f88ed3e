/*
 * Drives MainForm through its buttons and checks the list, progress bar, output files and controls
 * afterwards. Private controls and the worker thread are read by field name through reflection, so
 * renaming a field breaks these tests. A compile is waited for by joining the form's worker thread
 * while pumping messages on the test thread. The static constructor adjusts the domain's base
 * directory before any form is created, and the tests that write files create and delete their own
 * temporary folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace JavaScriptCompiler.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// The comment line and the local "total" are what the output checks look for, so changing
        /// this text changes what those assertions prove.
        /// </summary>
        private const string Source = "// adds two numbers\nfunction add(first, second)\n{\n    var total = first + second;\n    return total;\n}\n";

        static MainFormTests()
        {
            // startCompile appends "compiler.jar" to the base directory, which ends with a
            // separator in the program's own domain but not in the domain that the test runner
            // makes under Mono; the test domain is given the program's form of the path.
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The setup object comes from a non-public instance property, and its
                // ApplicationBase gets a trailing separator added, so /tmp/run becomes /tmp/run/.
                AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppDomain.CurrentDomain);
                setup.ApplicationBase = baseDirectory + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Type.GetField returns null for an unknown name, so a wrong name ends in a
        /// NullReferenceException, and a wrong T ends in an InvalidCastException.
        /// </summary>
        private static T GetField<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>
        /// Every file gets the same Source text, and the full path that is returned is what the
        /// list items hold.
        /// </summary>
        private static string WriteSource(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, Source);
            return path;
        }

        private static void ClickCompileAndWait(MainForm form)
        {
            // PerformClick runs the click handler before returning, and only then is handleThrad
            // read.
            GetField<Button>(form, "btn_compiler").PerformClick();
            // The batch changes the controls through the form's thread, so that thread handles its
            // messages while it waits; a batch that has not ended after a minute fails.
            Thread handleThrad = GetField<Thread>(form, "handleThrad");
            // Each round waits at most 10 ms, so 6000 rounds give the minute. Join returns true
            // once the thread has ended, which stops the loop early.
            for (int i = 0; i < 6000 && !handleThrad.Join(10); i++)
                Application.DoEvents();
            // This fails only when all 6000 rounds pass with the thread still running.
            Assert.False(handleThrad.IsAlive);
        }

        private static void AssertControlsEnabled(MainForm form)
        {
            Assert.True(GetField<Button>(form, "btn_open").Enabled);
            Assert.True(GetField<Button>(form, "btn_compiler").Enabled);
            Assert.True(GetField<Button>(form, "btn_clear").Enabled);
            Assert.True(GetField<CheckedListBox>(form, "chklist_files").Enabled);
        }

        [Fact]
        public void ClearEmptiesTheListAndResetsTheProgressBar()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                CheckedListBox files = GetField<CheckedListBox>(form, "chklist_files");
                ProgressBar probar = GetField<ProgressBar>(form, "probar");
                // Clear never opens these paths, so they need not exist, and the checked and
                // unchecked entries must both go.
                files.Items.Add("/tmp/a.js", true);
                files.Items.Add("/tmp/b.js", false);
                probar.Maximum = 2;
                probar.Value = 2;

                GetField<Button>(form, "btn_clear").PerformClick();

                Assert.Empty(files.Items);
                Assert.Equal(0, probar.Value);
            }
        }

        [Fact]
        public void CompileWritesOutputBesideEachCheckedFile()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each run gets a new folder.
            // The space in the name makes the compile handle a path that contains a space.
            string folder = Path.Combine(Path.GetTempPath(), "js compile " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    CheckedListBox files = GetField<CheckedListBox>(form, "chklist_files");
                    files.Items.Add(WriteSource(folder, "a.js"), true);
                    files.Items.Add(WriteSource(folder, "b.js"), false);
                    // c.js makes java print over 100 KB of warnings, more than a pipe holds.
                    string warned = WriteSource(folder, "c.js");
                    // Each appended line is 10 characters, so 1000 of them add 10,000 characters
                    // to the source.
                    File.AppendAllText(warned, string.Concat(Enumerable.Repeat("add == 1;\n", 1000)));
                    files.Items.Add(warned, true);
                    List<Thread> changedOn = new List<Thread>();
                    // Records the thread of each Enabled change on btn_open, for the check at the
                    // end.
                    GetField<Button>(form, "btn_open").EnabledChanged += delegate { changedOn.Add(Thread.CurrentThread); };

                    ClickCompileAndWait(form);

                    foreach (string name in new[] { "a.js", "c.js" })
                    {
                        // Output goes in the source's own folder, named "output-" plus the file
                        // name, so a.js gives output-a.js.
                        string output = File.ReadAllText(Path.Combine(folder, "output-" + name));
                        Assert.Contains("function add(", output);
                        Assert.DoesNotContain("total", output);
                        Assert.DoesNotContain("//", output);
                    }
                    Assert.False(File.Exists(Path.Combine(folder, "output-b.js")));
                    // Two of the three entries are checked, so the bar counts only the checked
                    // files.
                    Assert.Equal(2, GetField<ProgressBar>(form, "probar").Value);
                    AssertControlsEnabled(form);
                    // Disabled and enabled again, both on the form's own thread.
                    Assert.Equal(new[] { Thread.CurrentThread, Thread.CurrentThread }, changedOn);
                }
            }
            finally
            {
                // Deletes the folder recursively, output files included, even when an assertion
                // has failed.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CompileWithoutJavaLeavesNoOutputAndEnablesTheControls()
        {
            string folder = Path.Combine(Path.GetTempPath(), "js compile " + Guid.NewGuid().ToString("N"));
            string emptyPath = Path.Combine(folder, "empty");
            Directory.CreateDirectory(emptyPath);
            // PATH is process-wide, so its value is saved here and put back in the finally block
            // for the other tests.
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    GetField<CheckedListBox>(form, "chklist_files").Items.Add(WriteSource(folder, "a.js"), true);
                    // PATH is changed only after the form exists and points to an empty folder, so
                    // java cannot be found when the compile starts.
                    Environment.SetEnvironmentVariable("PATH", emptyPath);
                    // The error is shown in a message box over the form, closed here once seen.
                    List<Form> shown = new List<Form>();
                    // A Forms timer ticks on this thread, so its ticks run during the
                    // Application.DoEvents calls in the wait loop.
                    System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
                    closer.Tick += delegate
                    {
                        // ToList copies the open forms before any of them closes, because closing
                        // a form changes Application.OpenForms.
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList())
                        {
                            shown.Add(box);
                            box.Close();
                        }
                    };
                    closer.Start();

                    ClickCompileAndWait(form);
                    closer.Dispose();

                    // Exactly one other form must have appeared, which means one error message for
                    // the single checked file.
                    Assert.Single(shown);
                    Assert.False(File.Exists(Path.Combine(folder, "output-a.js")));
                    AssertControlsEnabled(form);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(folder, true);
            }
        }
    }
}
