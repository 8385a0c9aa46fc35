/*
 * Tests the restart form against a fresh temporary folder: one test expects it to run "TelnoNor
 * Enterprise.exe" from that folder and then dispose itself, and the other expects it to stay open
 * and report the file as not found. Both tests drive the form through the same helper, which pumps
 * its messages until it finishes or times out, and then check what happened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using TelnoNorRestart;
using Xunit;

namespace Enterprise.Tests
{
    public class TelnoNorRestartTests
    {
        private static MainForm RunUntilDoneOrTimeout(string folder)
        {
            var form = new MainForm(folder);
            form.Show();
            var watch = Stopwatch.StartNew();
            // IsDisposed is checked first so the loop never reads Controls of a closed form;
            // pumping stops once the first control's text stops starting with "Restarting", or
            // after 20 seconds.
            while (!form.IsDisposed && form.Controls[0].Text.StartsWith("Restarting") && watch.Elapsed < TimeSpan.FromSeconds(20))
                Application.DoEvents();
            return form;
        }

        [Fact]
        public void MainFormStartsTheMainProgramAgainAndCloses()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string marker = Path.Combine(folder, "started");
            string program = Path.Combine(folder, "TelnoNor Enterprise.exe");
            // The fake program is a shell script saved under the .exe name, and chmod makes it
            // runnable. When started, it writes "restarted" to the marker file.
            File.WriteAllText(program, "#!/bin/sh\necho restarted > \"" + marker + "\"\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();

            var form = RunUntilDoneOrTimeout(folder);

            Assert.True(form.IsDisposed);
            // The started script can finish after the form closes, so the test waits up to 100 ×
            // 100 ms = 10 s for the marker.
            for (int i = 0; i < 100 && !File.Exists(marker); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal("restarted", File.ReadAllText(marker).Trim());
        }

        [Fact]
        public void MainFormSaysSoWhenTheMainProgramIsMissing()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            var form = RunUntilDoneOrTimeout(folder);

            Assert.False(form.IsDisposed);
            Assert.Equal("TelnoNor Enterprise.exe was not found in " + folder, form.Controls[0].Text);
            form.Close();
        }
    }
}
