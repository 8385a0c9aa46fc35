/*
 * Starts the WinForms application with visual styles and runs MainForm until it closes.
 */
using System;
using System.Windows.Forms;

namespace TelnoNorRestart
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
