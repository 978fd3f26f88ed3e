using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace JavaScriptCompiler.Tests
{
    public class MainFormTests
    {
        private static T GetField<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void ClearEmptiesTheListAndResetsTheProgressBar()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                CheckedListBox files = GetField<CheckedListBox>(form, "chklist_files");
                ProgressBar probar = GetField<ProgressBar>(form, "probar");
                files.Items.Add("/tmp/a.js", true);
                files.Items.Add("/tmp/b.js", false);
                probar.Maximum = 2;
                probar.Value = 2;

                GetField<Button>(form, "btn_clear").PerformClick();

                Assert.Empty(files.Items);
                Assert.Equal(0, probar.Value);
            }
        }
    }
}
