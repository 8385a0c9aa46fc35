/*
 * Shows the IP address and port passed in as editable text and returns them through two
 * properties, with the address trimmed and the port parsed. The OK and Cancel buttons carry dialog
 * results and are set as the form's accept and cancel buttons. Enter and Escape therefore act like
 * clicking them, and when the form is shown with ShowDialog they close it with that result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// Asks for the server's IP address and port, starting from the ones given. Any port text
    /// that is not a number reads back as 0.
    /// </summary>
    public class VServerIP : Form
    {
        private readonly TextBox ip_txt = new TextBox { Location = new Point(83, 14), Size = new Size(120, 20), BorderStyle = BorderStyle.FixedSingle };
        private readonly TextBox port_txt = new TextBox { Location = new Point(83, 40), Size = new Size(120, 20), BorderStyle = BorderStyle.FixedSingle };

        public VServerIP(string iServerIP, int iServerPort)
        {
            Button ok_btn = new Button { Text = "OK", Location = new Point(128, 72), Size = new Size(75, 23), DialogResult = DialogResult.OK };
            Button cancel_btn = new Button { Text = "Cancel", Location = new Point(12, 72), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            Controls.Add(new Label { Text = "SERVER IP :", Location = new Point(12, 16), AutoSize = true });
            Controls.Add(new Label { Text = "PORT # :", Location = new Point(12, 42), AutoSize = true });
            Controls.AddRange(new Control[] { ip_txt, port_txt, ok_btn, cancel_btn });
            AcceptButton = ok_btn;
            CancelButton = cancel_btn;
            ClientSize = new Size(215, 107);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Server";
            // The values are set through the properties so the boxes show them, with the port
            // shown as its decimal text.
            ServerIP = iServerIP;
            ServerPort = iServerPort;
        }

        public string ServerIP
        {
            get { return ip_txt.Text.Trim(); }
            set { ip_txt.Text = value; }
        }

        public int ServerPort
        {
            get
            {
                int port;
                // A failed parse leaves port at 0, so empty text, "80a" or a number too large for
                // an int all read back as 0, while a negative such as "-5" is kept.
                int.TryParse(port_txt.Text, out port);
                return port;
            }
            set { port_txt.Text = value.ToString(); }
        }
    }
}
