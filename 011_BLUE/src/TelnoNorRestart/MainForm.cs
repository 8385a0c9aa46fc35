/*
 * Checks twice a second for any running process named after the main program. Once none is left,
 * it starts the program again from the given folder, by default the startup folder, and closes. If
 * the file is missing, checking stops and the window stays open showing where it looked.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TelnoNorRestart
{
    /// <summary>
    /// Waits until TelnoNor has closed, starts it again from this program's folder and closes.
    /// </summary>
    public class MainForm : Form
    {
        private const string _mainProgramName = "TelnoNor Enterprise.exe";

        private readonly string folder;

        private readonly Label statusLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        private readonly Timer waitTimer = new Timer { Interval = 500 };

        public MainForm() : this(Application.StartupPath)
        {
        }

        public MainForm(string folder)
        {
            this.folder = folder;
            Text = "TelnoNor";
            Icon = Properties.Resources.Icon;
            ClientSize = new Size(360, 90);
            StartPosition = FormStartPosition.CenterScreen;
            statusLabel.Text = "Restarting TelnoNor, please wait...";
            Controls.Add(statusLabel);
            waitTimer.Tick += (sender, e) => RestartWhenClosed();
            waitTimer.Start();
        }

        private void RestartWhenClosed()
        {
            // GetProcessesByName takes the name without its extension, and a process of that name
            // counts even if it runs from another folder.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_mainProgramName)).Length > 0)
                return;

            // Stopping the timer first keeps a later tick from starting a second copy or repeating
            // the missing-file message.
            waitTimer.Stop();
            string path = Path.Combine(folder, _mainProgramName);
            if (!File.Exists(path))
            {
                statusLabel.Text = _mainProgramName + " was not found in " + folder;
                return;
            }

            Process.Start(new ProcessStartInfo(path) { WorkingDirectory = folder, UseShellExecute = false });
            Close();
        }
    }
}
