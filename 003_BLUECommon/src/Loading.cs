/*
 * Borderless splash window, centred on screen at 640 by 350, shown while the application loads.
 * The constructor builds the designer controls and picks one of three background images at random.
 * It then fills the title, loading and version labels from settings and language text, and loads
 * an icon file if one exists. Callers push progress text through MessageLabel and can recolour the
 * labels through MessageColor or WarningColor. The labels sit inside the docked image panel, so
 * they draw over the chosen picture.
 */
using System;
using System.Windows.Forms;
using BLUE.Global.Abstract;
using BLUE.Common.Properties;
using System.Drawing;
using System.IO;


namespace BLUE.Common
{
    public class Loading : Form
    {
        private System.ComponentModel.IContainer components;

        private Label msgBox_lbl;
        private Label ver_txt;
        private Label loading_txt;
        private Panel image_pnl;
        #region Constructor

        public Loading() {
            InitializeComponent();

            //Change loading image
            Random _rnd = new Random();
            // The upper bound is exclusive, so the value is 1, 2 or 3, and each value matches one
            // case below.
            int _img = _rnd.Next(1, 4);
            switch (_img) {
                case 1:
                    image_pnl.BackgroundImage = Resources.CP_loadscreen1A;
                    break;
                case 2:
                    image_pnl.BackgroundImage = Resources.CP_loadscreen1B;
                    break;
                case 3:
                    image_pnl.BackgroundImage = Resources.CP_loadscreen1C;
                    break;
            }


            this.Text = "TelnoNor " + AppSettings.Edition;
            loading_txt.Text = LanguageText.GetLangText(456);
            ver_txt.Text = LanguageText.GetLangText(480) + ": " + AppSettings.AppVer.Version;
            // The icon is set only when the file exists, so a missing file leaves the default form
            // icon instead of throwing.
            if (File.Exists(FilePaths.IconFile)) {
                Icon = new Icon(FilePaths.IconFile);
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Write-only and limited to the message label, whereas WarningColor changes both text
        /// labels.
        /// </summary>
        public Color MessageColor{
            set {
                msgBox_lbl.ForeColor =  value;
            }
        }

        public void ProcessingColor(){
        }
        public void WarningColor(){
            loading_txt.ForeColor = Color.Maroon;
            msgBox_lbl.ForeColor = Color.OrangeRed;
        }
        public void ResetColor(){
        }
        /// <summary>
        /// Set messageLabel message to the following string.
        /// </summary>
        public string MessageLabel
        {
            set { msgBox_lbl.Text = value;
                // Refresh repaints at once, so the new text shows even while the caller keeps the
                // UI thread busy.
                this.Refresh();
            }
        }
        #endregion

        private void Loading_Paint(object sender, PaintEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so this null check keeps disposal from
            // failing.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.msgBox_lbl = new System.Windows.Forms.Label();
            this.ver_txt = new System.Windows.Forms.Label();
            this.loading_txt = new System.Windows.Forms.Label();
            this.image_pnl = new System.Windows.Forms.Panel();
            this.image_pnl.SuspendLayout();
            this.SuspendLayout();
            // 
            // msgBox_lbl
            // 
            this.msgBox_lbl.BackColor = System.Drawing.Color.Transparent;
            this.msgBox_lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.msgBox_lbl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(235)))), ((int)(((byte)(252)))));
            this.msgBox_lbl.Location = new System.Drawing.Point(42, 225);
            this.msgBox_lbl.Name = "msgBox_lbl";
            this.msgBox_lbl.Size = new System.Drawing.Size(550, 21);
            this.msgBox_lbl.TabIndex = 0;
            // 
            // ver_txt
            // 
            this.ver_txt.BackColor = System.Drawing.Color.Transparent;
            this.ver_txt.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ver_txt.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(235)))), ((int)(((byte)(252)))));
            this.ver_txt.Location = new System.Drawing.Point(42, 300);
            this.ver_txt.Name = "ver_txt";
            this.ver_txt.Size = new System.Drawing.Size(550, 21);
            this.ver_txt.TabIndex = 2;
            this.ver_txt.Text = "Version:";
            // 
            // loading_txt
            // 
            this.loading_txt.BackColor = System.Drawing.Color.Transparent;
            this.loading_txt.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loading_txt.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(132)))), ((int)(((byte)(162)))));
            this.loading_txt.Location = new System.Drawing.Point(42, 208);
            this.loading_txt.Name = "loading_txt";
            this.loading_txt.Size = new System.Drawing.Size(550, 21);
            this.loading_txt.TabIndex = 3;
            this.loading_txt.Text = "Loading";
            // 
            // image_pnl
            // 
            this.image_pnl.BackgroundImage = global::BLUE.Common.Properties.Resources.CP_loadscreen1A;
            this.image_pnl.Controls.Add(this.msgBox_lbl);
            this.image_pnl.Controls.Add(this.ver_txt);
            this.image_pnl.Controls.Add(this.loading_txt);
            this.image_pnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.image_pnl.Location = new System.Drawing.Point(0, 0);
            this.image_pnl.Name = "image_pnl";
            this.image_pnl.Size = new System.Drawing.Size(640, 350);
            this.image_pnl.TabIndex = 4;
            // 
            // Loading
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = global::BLUE.Common.Properties.Resources.CP_loadscreen1A;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(640, 350);
            this.Controls.Add(this.image_pnl);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Loading";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Loading";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Loading_Paint);
            this.image_pnl.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
