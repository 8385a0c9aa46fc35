/*
 * A signature-capture panel with two capture surfaces at the same spot, a Topaz tablet control and
 * an on-screen pad, of which it shows one. The constructor picks the tablet only if one is present
 * and a topazEnabled registry value, when it exists, equals 1. The private topazEnabled setter
 * then switches visibility and focus, and SignatureBitmap, IsEmpty, ClearSignaturePad and the
 * focus handling all branch on that flag. Done and Cancel set the public DialogResult field and
 * raise DoneSigning, and the radio buttons set whether SigType reports a client or a user
 * signature.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BLUE.Controls.Common;
using BLUE.Global.Abstract;

#endregion

namespace BLUE.Global.Controls
{
    /// <summary>
    /// signature capture control using a Topaz tablet when present, otherwise an on-screen pad
    /// </summary>
    public class VSignatureControl : UserControl
    {
        private bool _topazEnabled;
        public DialogResult DialogResult = DialogResult.Cancel;
        /// <summary>
        /// Done Signng
        /// </summary>
        public EventHandler DoneSigning;

        private IContainer components;
        private VSignaturePad vSignaturePad1;
        private Button retry_btn;
        private Button done_btn;
        private Label label1;
        private Button cancel_btn;
        private RadioButton client_rb;
        private RadioButton user_rb;
        private VTopazSignature vTopazSignature1;

        public VSignatureControl()
        {
            InitializeComponent();
            PopulateText();

            SetStyle(ControlStyles.Selectable, true);
            TabStop = true;
            // When the registry value exists it can only turn the tablet off; when it is missing,
            // the tablet is used whenever a device is present.
            var regVal = Abstract.Tools.GetFromRegistryRoot("topazEnabled");
            if (regVal != null)
            {
                if (vTopazSignature1.IsDevicePresent)
                    topazEnabled = ((int) regVal == 1);
                else
                    topazEnabled = false;
            }
            else
            {
                topazEnabled = vTopazSignature1.IsDevicePresent;
            }
        }

        /// <summary>
        /// Both surfaces share one location and size, so the setter shows one and hides the other,
        /// and it selects the tablet when that one is active.
        /// </summary>
        private bool topazEnabled
        {
            get { return _topazEnabled; }
            set
            {
                _topazEnabled = value;
                vTopazSignature1.Visible = (_topazEnabled);
                vSignaturePad1.Visible = !(_topazEnabled);
                if (_topazEnabled)
                    vTopazSignature1.Select();
            }
        }

        /// <summary>
        /// Populate the text
        /// </summary>
        public void PopulateText()
        {
            // Captions come from the language table by number and replace the designer texts.
            label1.Text = LanguageText.GetLangText(960);
            retry_btn.Text = LanguageText.GetLangText(673);
            cancel_btn.Text = LanguageText.GetLangText(101);
            done_btn.Text = LanguageText.GetLangText(161);
            client_rb.Text = LanguageText.GetLangText(186);
            user_rb.Text = LanguageText.GetLangText(330);
        }

        /// <summary>
        /// shows the items such as save and cancel
        /// </summary>
        public bool ShowItems
        {
            set
            {
                cancel_btn.Visible = value;
                done_btn.Visible = value;
            }
        }

        private void done_btn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            // DoneSigning carries null event data, so the outcome is read from this control's
            // DialogResult field.
            if (DoneSigning != null)
                DoneSigning(this, null);
        }

        private void cancel_btn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            if (DoneSigning != null)
                DoneSigning(this, null);
        }

        /// <summary>
        /// the type of the signature
        /// </summary>
        public SignatureTypes SigType
        {
            get
            {
                // client_rb starts checked, so SigType is CLIENT until the user picks the other
                // button.
                return client_rb.Checked
                    ? SignatureTypes.CLIENT
                    : SignatureTypes.USER;
            }
        }

        /// <summary>
        /// Get the image of the signature
        /// </summary>
        public Bitmap SignatureBitmap
        {
            get
            {
                // The tablet image is requested at 394x100, the size both surfaces have in the
                // designer, and is wrapped in a new Bitmap.
                if (_topazEnabled)
                    return
                        new Bitmap(
                            vTopazSignature1.GetImage(394, 100, 7, false,
                                ImageFormat.Jpeg));
                return vSignaturePad1.SignatureBitmap;
            }
        }

        /// <summary>
        /// Check for empty signature pad
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (_topazEnabled)
                    return vTopazSignature1.GetNumberOfStrokes() < 1;
                // Empty means fewer than one stroke on the tablet, or fewer than one path on the
                // pad.
                return vSignaturePad1.ThisSignaturePaths.Count < 1;
            }
        }

        /// <summary>
        /// DefaultValue only tells the designer which value needs no saving; the real setting lives
        /// in the tablet control.
        /// </summary>
        [DefaultValue(true)]
        public bool SyncTopazCaptureWithFocus
        {
            get { return vTopazSignature1.SyncCaptureWithFocus; }
            set { vTopazSignature1.SyncCaptureWithFocus = value; }
        }

        private void retry_btn_Click(object sender, EventArgs e)
        {
            // Clearing and then focusing the active surface lets the user sign again straight
            // away.
            ClearSignaturePad();
            if (_topazEnabled)
                vTopazSignature1.Focus();
            else
                vSignaturePad1.Focus();
        }

        /// <summary>
        /// clear the signature pad
        /// </summary>
        public void ClearSignaturePad()
        {
            if (_topazEnabled)
                vTopazSignature1.ClearTablet();
            else
                vSignaturePad1.ClearSignature();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// This control is selectable and a tab stop, so on entry it passes focus on to whichever
        /// surface is active.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            if (_topazEnabled)
                vTopazSignature1.Select();
            else
                vSignaturePad1.Select();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            retry_btn = new Button();
            done_btn = new Button();
            label1 = new Label();
            cancel_btn = new Button();
            client_rb = new RadioButton();
            user_rb = new RadioButton();
            vTopazSignature1 = new VTopazSignature();
            vSignaturePad1 = new VSignaturePad();
            SuspendLayout();
            // 
            // retry_btn
            // 
            retry_btn.Anchor = AnchorStyles.None;
            retry_btn.FlatAppearance.BorderSize = 0;
            retry_btn.FlatStyle = FlatStyle.Flat;
            retry_btn.Image = Properties.Resources.eraser;
            retry_btn.ImageAlign = ContentAlignment.MiddleRight;
            retry_btn.Location = new Point(670, 147);
            retry_btn.Name = "retry_btn";
            retry_btn.Size = new Size(62, 21);
            retry_btn.TabIndex = 1;
            retry_btn.Text = "Clear";
            retry_btn.TextAlign = ContentAlignment.MiddleLeft;
            retry_btn.UseVisualStyleBackColor = true;
            retry_btn.Click += retry_btn_Click;
            // 
            // done_btn
            // 
            done_btn.Anchor = AnchorStyles.None;
            done_btn.FlatStyle = FlatStyle.Flat;
            done_btn.Location = new Point(436, 278);
            done_btn.Name = "done_btn";
            done_btn.Size = new Size(296, 23);
            done_btn.TabIndex = 2;
            done_btn.Text = "DONE";
            done_btn.UseVisualStyleBackColor = true;
            done_btn.Click += done_btn_Click;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.None;
            label1.Location = new Point(335, 154);
            label1.Name = "label1";
            label1.Size = new Size(294, 13);
            label1.TabIndex = 3;
            label1.Text = "Please sign within the white area of the box";
            label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // cancel_btn
            // 
            cancel_btn.Anchor = AnchorStyles.None;
            cancel_btn.FlatStyle = FlatStyle.Flat;
            cancel_btn.Location = new Point(338, 278);
            cancel_btn.Name = "cancel_btn";
            cancel_btn.Size = new Size(92, 23);
            cancel_btn.TabIndex = 4;
            cancel_btn.Text = "Cancel";
            cancel_btn.UseVisualStyleBackColor = true;
            cancel_btn.Click += cancel_btn_Click;
            // 
            // client_rb
            // 
            client_rb.Anchor = AnchorStyles.None;
            client_rb.AutoSize = true;
            client_rb.Checked = true;
            client_rb.Location = new Point(436, 307);
            client_rb.Name = "client_rb";
            client_rb.Size = new Size(58, 17);
            client_rb.TabIndex = 5;
            client_rb.TabStop = true;
            client_rb.Text = "Patient";
            client_rb.UseVisualStyleBackColor = true;
            // 
            // user_rb
            // 
            user_rb.Anchor = AnchorStyles.None;
            user_rb.AutoSize = true;
            user_rb.Location = new Point(685, 307);
            user_rb.Name = "user_rb";
            user_rb.Size = new Size(47, 17);
            user_rb.TabIndex = 6;
            user_rb.Text = "User";
            user_rb.UseVisualStyleBackColor = true;
            // 
            // vTopazSignature1
            // 
            vTopazSignature1.Anchor = AnchorStyles.None;
            vTopazSignature1.Location = new Point(338, 172);
            vTopazSignature1.Name = "vTopazSignature1";
            vTopazSignature1.Size = new Size(394, 100);
            vTopazSignature1.TabIndex = 7;
            vTopazSignature1.Text = "vTopazSignature1";
            vTopazSignature1.Visible = false;
            // 
            // vSignaturePad1
            // 
            vSignaturePad1.Anchor = AnchorStyles.None;
            vSignaturePad1.BackColor = Color.Black;
            vSignaturePad1.Location = new Point(338, 172);
            vSignaturePad1.Name = "vSignaturePad1";
            vSignaturePad1.Padding = new Padding(5);
            vSignaturePad1.Size = new Size(394, 100);
            vSignaturePad1.TabIndex = 0;
            // 
            // VSignatureControl
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.WhiteSmoke;
            Controls.Add(vTopazSignature1);
            Controls.Add(user_rb);
            Controls.Add(client_rb);
            Controls.Add(cancel_btn);
            Controls.Add(label1);
            Controls.Add(done_btn);
            Controls.Add(retry_btn);
            Controls.Add(vSignaturePad1);
            MinimumSize = new Size(0, 133);
            Name = "VSignatureControl";
            Size = new Size(1071, 436);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
