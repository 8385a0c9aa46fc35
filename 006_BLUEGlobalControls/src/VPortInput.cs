/*
 * A small fixed-size dialog that asks for a port number. The constructor argument prefills the
 * text box, and after OK or Cancel the caller reads PortNum, which parses the text again on every
 * read.
 */
#region Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace BLUE.Global.Controls
{
    /// <summary>
    /// show input for the port number
    /// </summary>
    public class VPortInput : Form
    {
        private IContainer components;
        private TextBox port_txt;
        private Label label1;
        private Button ok_lbl;
        private Button cancel_btn;

        public VPortInput()
        {
            InitializeComponent();
        }

        public VPortInput(int iPortNum)
        {
            InitializeComponent();
            PortNum = iPortNum;
        }

        public int PortNum
        {
            get
            {
                var i = 0;
                // TryParse leaves i at 0 on failure, so an empty box or text such as 80a reads as
                // 0; there is no range check.
                int.TryParse(port_txt.Text, out i);
                return i;
            }
            set
            {
                port_txt.Text = value.ToString();
            }
        }

        private void cancel_btn_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a form shown with ShowDialog closes it, and Escape and Enter
            // reach these handlers through CancelButton and AcceptButton.
            DialogResult = DialogResult.Cancel;
        }

        private void ok_lbl_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            port_txt = new TextBox();
            label1 = new Label();
            ok_lbl = new Button();
            cancel_btn = new Button();
            SuspendLayout();
            // 
            // port_txt
            // 
            port_txt.BorderStyle = BorderStyle.FixedSingle;
            port_txt.Location = new Point(83, 14);
            port_txt.Name = "port_txt";
            port_txt.Size = new Size(100, 20);
            port_txt.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 16);
            label1.Name = "label1";
            label1.Size = new Size(53, 13);
            label1.TabIndex = 1;
            label1.Text = "PORT # :";
            // 
            // ok_lbl
            // 
            ok_lbl.Location = new Point(108, 47);
            ok_lbl.Name = "ok_lbl";
            ok_lbl.Size = new Size(75, 23);
            ok_lbl.TabIndex = 2;
            ok_lbl.Text = "OK";
            ok_lbl.UseVisualStyleBackColor = true;
            ok_lbl.Click += ok_lbl_Click;
            // 
            // cancel_btn
            // 
            cancel_btn.DialogResult = DialogResult.Cancel;
            cancel_btn.Location = new Point(12, 47);
            cancel_btn.Name = "cancel_btn";
            cancel_btn.Size = new Size(75, 23);
            cancel_btn.TabIndex = 3;
            cancel_btn.Text = "Cancel";
            cancel_btn.UseVisualStyleBackColor = true;
            cancel_btn.Click += cancel_btn_Click;
            // 
            // VPortInput
            // 
            AcceptButton = ok_lbl;
            AutoScaleMode = AutoScaleMode.None;
            CancelButton = cancel_btn;
            ClientSize = new Size(195, 82);
            Controls.Add(cancel_btn);
            Controls.Add(ok_lbl);
            Controls.Add(label1);
            Controls.Add(port_txt);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "VPortInput";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "VPortInput";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
