/*
 * Runs MainForm on the Windows Forms message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace JavaScriptCompiler
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
