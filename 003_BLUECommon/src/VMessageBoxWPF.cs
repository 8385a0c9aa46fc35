/*
 * Shows a Windows Forms message box with the given text, caption, buttons and icon, returning the
 * user's choice.
 */
using System.Windows.Forms;

namespace BLUE.Common
{
    /// <summary>
    /// The program's message box.
    /// </summary>
    public static class VMessageBoxWPF
    {
        public static DialogResult Show(string iText, string iCaption, MessageBoxButtons iButtons, MessageBoxIcon iIcon)
        {
            return MessageBox.Show(iText, iCaption, iButtons, iIcon);
        }
    }
}
