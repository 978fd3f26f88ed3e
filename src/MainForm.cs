/*
 * Builds a small Windows Forms window that lists .js file paths and runs each checked one through
 * compiler.jar in the program's folder, using a hidden java process. Open adds chosen files,
 * already checked, and Clear empties the list and resets the progress bar. Compile starts a worker
 * thread, which uses Invoke to disable the input controls and read the checked paths. The worker
 * then runs java once per file, waiting for each run, and steps the progress bar after each.
 * Closing the form aborts the worker.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace JavaScriptCompiler
{
    public class MainForm : Form
    {
        private Button btn_open;
        private Button btn_compiler;
        private Button btn_clear;
        /// <summary>
        /// Holds full file paths. Only the checked items are compiled, in list order.
        /// </summary>
        private CheckedListBox chklist_files;
        /// <summary>
        /// When a batch starts, Maximum is set to the number of checked files. Value then rises by
        /// one per finished file.
        /// </summary>
        private ProgressBar probar;
        private LinkLabel linkbtn_wellelor;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            btn_open = new Button();
            btn_compiler = new Button();
            btn_clear = new Button();
            chklist_files = new CheckedListBox();
            probar = new ProgressBar();
            linkbtn_wellelor = new LinkLabel();
            SuspendLayout();
            btn_open.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            btn_open.Location = new System.Drawing.Point(362, 71);
            btn_open.Margin = new Padding(3, 4, 3, 4);
            btn_open.Name = "btn_open";
            btn_open.Size = new System.Drawing.Size(87, 40);
            btn_open.TabIndex = 1;
            btn_open.Text = "Open";
            btn_open.UseVisualStyleBackColor = true;
            btn_open.Click += btn_open_Click;
            btn_compiler.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
            btn_compiler.ForeColor = System.Drawing.Color.Black;
            btn_compiler.Location = new System.Drawing.Point(362, 125);
            btn_compiler.Margin = new Padding(3, 4, 3, 4);
            btn_compiler.Name = "btn_compiler";
            btn_compiler.Size = new System.Drawing.Size(87, 40);
            btn_compiler.TabIndex = 2;
            btn_compiler.Text = "Compile";
            btn_compiler.UseVisualStyleBackColor = true;
            btn_compiler.Click += btn_compiler_Click;
            btn_clear.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            btn_clear.Location = new System.Drawing.Point(362, 17);
            btn_clear.Margin = new Padding(3, 4, 3, 4);
            btn_clear.Name = "btn_clear";
            btn_clear.Size = new System.Drawing.Size(87, 40);
            btn_clear.TabIndex = 3;
            btn_clear.Text = "Clear";
            btn_clear.UseVisualStyleBackColor = true;
            btn_clear.Click += btn_clear_Click;
            chklist_files.FormattingEnabled = true;
            chklist_files.Location = new System.Drawing.Point(12, 17);
            chklist_files.Name = "chklist_files";
            chklist_files.Size = new System.Drawing.Size(342, 148);
            chklist_files.TabIndex = 4;
            probar.Location = new System.Drawing.Point(12, 171);
            probar.Name = "probar";
            probar.Size = new System.Drawing.Size(342, 17);
            probar.TabIndex = 5;
            linkbtn_wellelor.AutoSize = true;
            linkbtn_wellelor.LinkBehavior = LinkBehavior.HoverUnderline;
            linkbtn_wellelor.Location = new System.Drawing.Point(377, 171);
            linkbtn_wellelor.Name = "linkbtn_wellelor";
            linkbtn_wellelor.Size = new System.Drawing.Size(56, 17);
            linkbtn_wellelor.TabIndex = 6;
            linkbtn_wellelor.TabStop = true;
            linkbtn_wellelor.Text = "By Wellelor";
            linkbtn_wellelor.LinkClicked += linkbtn_wellelor_LinkClicked;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(461, 194);
            Controls.Add(linkbtn_wellelor);
            Controls.Add(probar);
            Controls.Add(chklist_files);
            Controls.Add(btn_clear);
            Controls.Add(btn_compiler);
            Controls.Add(btn_open);
            Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
            Margin = new Padding(3, 4, 3, 4);
            MaximizeBox = false;
            Name = "MainForm";
            Text = "The Javascript Compiler Based On Google Closure";
            FormClosing += MainForm_FormClosing;
            ResumeLayout(false);
            PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Set by each Compile click and never cleared in this code. The closing handler aborts it
        /// when set.
        /// </summary>
        private Thread handleThrad = null;

        public MainForm()
        {
            InitializeComponent();
        }

        private void btn_clear_Click(object sender, EventArgs e)
        {
            // Resetting the bar here keeps it from showing progress for files no longer listed.
            probar.Value = 0;
            chklist_files.Items.Clear();
        }

        private void btn_open_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "JS Files|*.js";
            // With Multiselect, FileNames holds every chosen path. Each is added separately, so
            // choosing a path twice lists it twice.
            fileDialog.Multiselect = true;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                var fileNames = fileDialog.FileNames;
                foreach (var name in fileNames)
                    chklist_files.Items.Add(name, true);
            }
            fileDialog.Dispose();
        }

        private void btn_compiler_Click(object sender, EventArgs e)
        {
            beginCompile();
        }

        private void linkbtn_wellelor_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.wellelor.example");
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (handleThrad != null)
                handleThrad.Abort();
        }

        /// <summary>
        /// Turns all four input controls on or off together, so the list can't change during a
        /// batch. The link label is left out.
        /// </summary>
        private void setControlsState(bool istrue)
        {
            btn_open.Enabled =
                btn_compiler.Enabled =
                btn_clear.Enabled =
                chklist_files.Enabled = istrue;
        }

        /// <summary>
        /// Copies the text of each checked item into a new array. If nothing is checked, the array
        /// is empty and the worker's loop runs zero times. This reads a control, so it has to run
        /// on the form's thread.
        /// </summary>
        private string[] getCheckFiles()
        {
            string[] checkItems = new string[chklist_files.CheckedItems.Count];
            for (int i = 0; i < chklist_files.CheckedItems.Count; i++)
                checkItems[i] = chklist_files.CheckedItems[i].ToString();
            return checkItems;
        }

        private void beginCompile()
        {
            // Each click creates a new thread. The controls are disabled only once that thread
            // reaches its first Invoke.
            handleThrad = new Thread(new ThreadStart(startCompile));
            handleThrad.Start();
        }

        private void startCompile()
        {
            // Invoke waits until the delegate has run on the form's thread, so this is set before
            // the loop reads it.
            string[] checkedItems = null;
            // The controls belong to the form's thread, so this worker thread reads and changes them
            // through Invoke.
            Invoke(new MethodInvoker(() =>
            {
                setControlsState(false);
                checkedItems = getCheckFiles();
                probar.Value = 0;
                probar.Maximum = checkedItems.Length;
            }));
            Process process = new Process();
            ProcessStartInfo stki = new ProcessStartInfo();
            stki.FileName = "java";
            stki.WindowStyle = ProcessWindowStyle.Hidden;
            // Redirecting the standard streams requires UseShellExecute to be false.
            stki.UseShellExecute = false;
            stki.RedirectStandardInput = true;
            stki.RedirectStandardOutput = true;
            stki.RedirectStandardError = true;
            stki.CreateNoWindow = true;
            process.StartInfo = stki;
            try
            {
                foreach (string js in checkedItems)
                {
                    // Each argument is wrapped in double quotes so paths with spaces survive. The
                    // output path inserts "output-" after the last directory separator, e.g.
                    // C:\js\a.js becomes C:\js\output-a.js and /js/a.js becomes /js/output-a.js.
                    stki.Arguments = string.Format("-jar {3}{0}compiler.jar{3} --js {3}{1}{3} --js_output_file {3}{2}{3}",
                    System.AppDomain.CurrentDomain.BaseDirectory,
                    js, js.Insert(js.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1, "output-"), '"');
                    process.Start();
                    // java's warnings and output are read to their end while it runs, so a full pipe
                    // never blocks it.
                    process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    process.Close();
                    // Invoke blocks the worker until the bar has been stepped on the form's
                    // thread.
                    Invoke(new MethodInvoker(() => probar.Value += 1));
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // java could not be started, e.g. it is not on the path: the user is told why.
                Invoke(new MethodInvoker(() => MessageBox.Show(this, ex.Message, Text)));
            }
            catch (Exception)
            {
            }
            finally
            {
                // Controls are re-enabled whether the batch finished or stopped early on an
                // exception.
                // They are left alone when closing the form aborted this thread: the form is gone.
                if ((Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) == 0)
                    Invoke(new MethodInvoker(() => setControlsState(true)));
                if (process != null)
                {
                    // Closing the form aborts this thread while java may still run; java is killed
                    // with it. Kill throws when no java runs.
                    try
                    {
                        process.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    process.Close();
                    process.Dispose();
                }
                if (handleThrad != null)
                    handleThrad.Abort();
            }
        }
    }
}
