/*
 * Shows a temporary message as a black label centred over a parent control and hides it when a
 * timer fires. There is only one label and one timer, static and shared, so a new message replaces
 * whatever is showing, even on another parent. RemoveMessageBox detaches the label but keeps it
 * for reuse, while DisposeMessageBox frees both objects; the next ShowMessageBox then creates them
 * again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BLUE.Global.Controls
{
    public static class Generic
    {
        private static Timer xTimer;
        private static Label xLabel;

        public static void ShowMessageBox(Control iParent, string iMessage)
        {
            ShowMessageBox(iParent, iMessage, 2500);
        }

        public static void ShowMessageBox(Control iParent, string iMessage, int iMiliseconds)
        {
            RemoveMessageBox();

            #region Initialize Label
            if (xLabel == null || xLabel.IsDisposed)
            {
                xLabel = new Label();
                xLabel.BackColor = Color.Black;
                xLabel.ForeColor = Color.White;
                xLabel.TextAlign = ContentAlignment.MiddleCenter;
            }

            xLabel.Text = iMessage;
            // The label is three quarters of the parent's width and 100 high, centred; for an
            // 800x600 parent it is 600 wide at left 100 and top 250.
            xLabel.Width = iParent.Width - iParent.Width / 4;
            xLabel.Left = (iParent.Width - xLabel.Width) / 2;
            xLabel.Height = 100;
            xLabel.Top = (iParent.Height - xLabel.Height) / 2;

            iParent.Controls.Add(xLabel);
            xLabel.BringToFront();
            #endregion

            #region Initialize Timer
            // The Tick handler is attached only when the timer is created, so reusing the timer
            // never adds a second handler.
            if (xTimer == null)
            {
                xTimer = new Timer();
                xTimer.Tick += new EventHandler(xTimer_Tick);
            }

            xTimer.Interval = iMiliseconds;
            // This is the Windows Forms timer, so Tick runs on the UI thread and can remove the
            // label directly.
            xTimer.Start();
            #endregion
        }

        public static void RemoveMessageBox()
        {
            #region remove timer
            if (xTimer != null)
            {
                xTimer.Stop();
            }
            #endregion

            #region remove label
            removeLabel();
            #endregion
        }

        public static void DisposeMessageBox()
        {
            #region dispose label
            clearLabel();
            #endregion

            #region dispose timer
            clearTimer();
            #endregion
        }

        private static void clearLabel()
        {
            if (xLabel != null)
            {
                xLabel.Dispose();
                xLabel = null;
            }
        }

        private static void removeLabel()
        {
            if (xLabel != null && xLabel.Parent != null)
            {
                xLabel.Parent.Controls.Remove(xLabel);
                xLabel.Text = null;
            }
        }

        private static void clearTimer()
        {
            if (xTimer != null)
            {
                xTimer.Dispose();
                xTimer = null;
            }
        }

        private static void xTimer_Tick(object sender, EventArgs e)
        {
            RemoveMessageBox();
        }
    }
}
