/*
 * Wraps the Topaz SigPlusNET signature pad control so that tablet capture follows keyboard focus,
 * the control disables itself when no device is connected, and signatures can be exported as Bmp,
 * Jpeg or Tiff images. Focus events switch the tablet state on and off. Paint reads that state
 * back through CaptureEnabled to pick a red or black border and to decide whether to show the
 * localized prompt. Device arrival and removal toggle Enabled, and disabling forces capture off.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Topaz;
using BLUE.Global.Abstract;
using System.ComponentModel;
using System.ServiceProcess;

namespace BLUE.Global.Controls
{
    public class VTopazSignature : Topaz.SigPlusNET
    {
        /// <summary>
        /// Set by mouse enter and leave; paint draws the translucent red frame only while this is
        /// true and capture is off.
        /// </summary>
        private bool hovered;
        /// <summary>
        /// Null until IsDevicePresent is first read, so the tablet is queried at most once unless
        /// the setter overwrites the cached answer.
        /// </summary>
        private bool? _isDevicePresent;

        [DefaultValue(true)]
        [Category("Appearance")]
        public bool ShowBorder
        {
            get
            {
                return _showBorder;
            }
            set
            {
                _showBorder = value;
            }
        }
        /// <summary>
        /// When true, gaining focus starts capture, losing focus stops it, and the prompt is
        /// painted while the control is idle and empty.
        /// </summary>
        [DefaultValue(true)]
        public bool SyncCaptureWithFocus
        {
            get
            {
                return _syncCaptureWithFocus;
            }
            set
            {
                _syncCaptureWithFocus = value;
            }
        }

        /// <summary>
        /// Reads and writes the tablet state directly: only state 1 counts as enabled, and setting
        /// true writes 1 and false writes 0 through Convert.ToInt32.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CaptureEnabled
        {
            get
            {
                if (this.GetTabletState() == 1)
                {
                    return true;
                }
                return false;
            }
            set
            {
                this.SetTabletState(Convert.ToInt32(value));
            }
        }

        /// <summary>
        /// OnCreateControl reads this, so setting it before the control is created skips
        /// TabletConnectQuery and decides whether the control starts disabled.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDevicePresent
        {
            get
            {
                if(!_isDevicePresent.HasValue)
                {
                    _isDevicePresent = this.TabletConnectQuery();
                }
                return _isDevicePresent.Value;
            }
            set
            {
                _isDevicePresent = value;
            }
        }

        /// <summary>
        /// Localized prompt drawn centred in an empty, idle control; filled by PopulateText.
        /// </summary>
        private string unfocusedString = string.Empty;
        private bool _showBorder = true;
        private bool _syncCaptureWithFocus = true;

        public VTopazSignature()
        {
            PopulateText();
        }

        /// <summary>
        /// Reloads the prompt from LanguageText without requesting a repaint, so new text appears
        /// on the next paint.
        /// </summary>
        public void PopulateText()
        {
            this.unfocusedString = LanguageText.GetLangText(1081);
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // A missing tablet leaves the control disabled, which through OnEnabledChanged also
            // turns capture off.
            if(!this.IsDevicePresent)
            {
                this.Enabled = false;
            }
        }

        /// <summary>
        /// Default export is 500 by 150 pixels, pen width 7, justified.
        /// </summary>
        public Image GetImage(ImageFormat iImageFormat)
        {
            return this.GetImage(500, 150, 7, true, iImageFormat);
        }

        public Image GetImage(int iWidth, int iHeight, int iPenWidth, bool iJustify, ImageFormat iImageFormat)
        {
            // Capture is stopped before rendering and not restarted here, so after an export the
            // tablet stays off until focus returns or CaptureEnabled is set.
            this.SetTabletState(0);
            this.SetImageXSize(iWidth);
            this.SetImageYSize(iHeight);
            this.SetImagePenWidth(iPenWidth);

            if (iJustify)
            {
                this.SetJustifyMode(5);
            }

            int imageFormat;

            // Any other format, Png included, throws an ArgumentException after capture has
            // already been stopped and the size and pen width changed.
            if (iImageFormat == ImageFormat.Bmp)
                imageFormat = 0;
            else if (iImageFormat == ImageFormat.Jpeg)
                imageFormat = 4;
            else if (iImageFormat == ImageFormat.Tiff)
                imageFormat = 6;
            else
                throw new ArgumentException("Only ImageFormat.Bmp, ImageFormat.Jpeg, and ImageFormat.Tiff are supported.");

            this.SetImageFileFormat(imageFormat);

            Image image = this.GetSigImage();

            // Justify mode is reset to 0 after the image is taken, whether or not it was changed
            // above.
            this.SetJustifyMode(0);
            return image;
        }

        /// <summary>
        /// Stops capture, clears the window and the tablet, then restarts capture; if any step
        /// throws it returns false, and capture may be left off.
        /// </summary>
        public bool ClearSignature()
        {
            try
            {
                this.CaptureEnabled = false;
                this.ClearSigWindow(1);
                this.ClearTablet();
                this.CaptureEnabled = true;
            }
            catch
            {
                return false;
            }

            return true;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            //Draw the border.
            if (ShowBorder == true)
            {
                Pen borderPen;
                // A red border means the tablet is capturing, a black one means it is idle.
                if (this.CaptureEnabled)
                {
                    borderPen = Pens.Red;
                }
                else
                {
                    borderPen = Pens.Black;
                }
                e.Graphics.DrawRectangle(borderPen, new Rectangle(0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1));

                // Drawn over the black border while the pointer is over an idle control.
                if (this.hovered && !this.CaptureEnabled)
                {
                    using (Pen hoverPen = new Pen(Color.FromArgb(128, Color.Red)))
                    {
                        e.Graphics.DrawRectangle(hoverPen, new Rectangle(0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1));
                    }
                }
            }

            //Draw the textual cue.
            if (this.Enabled == true
                && this.SyncCaptureWithFocus == true
                && this.CaptureEnabled == false
                && this.GetNumberOfStrokes() < 1)
            {
                // The prompt appears only while enabled, focus-synced, not capturing and with no
                // strokes; once a stroke exists it stays hidden even after focus is lost.
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                // NoWrap with character trimming keeps the prompt on one centred line, cut at the
                // edges if the control is narrow.
                using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.LineLimit))
                {
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Trimming = StringTrimming.Character;
                    e.Graphics.DrawString(this.unfocusedString, this.Font, Brushes.Black, this.ClientRectangle, sf);
                }
            }

            //Render a translucent overlay to simulate being disabled.
            if (!this.Enabled)
            {
                // Alpha 24 of 255 lays a faint dark wash over the whole client area.
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(24, Color.Black)))
                {
                    e.Graphics.FillRectangle(brush, this.ClientRectangle);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Clicking takes focus, which with SyncCaptureWithFocus starts capture in OnGotFocus.
            this.Focus();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            if (this.SyncCaptureWithFocus == true)
            {
                this.SetTabletState(1);
                // Repaint so the border colour and prompt match the new capture state.
                this.Invalidate();
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            if (this.SyncCaptureWithFocus == true)
            {
                this.SetTabletState(0);
                this.Invalidate();
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            this.hovered = true;
            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            this.hovered = false;
            this.Invalidate();
        }

        protected override void OnDeviceArrived(EventArgs e)
        {
            base.OnDeviceArrived(e);
            // Arrival re-enables the control but leaves the cached IsDevicePresent value as it
            // was.
            this.Enabled = true;
        }

        protected override void OnDeviceRemoved(EventArgs e)
        {
            base.OnDeviceRemoved(e);

            // Removal disables the control, which also stops capture through OnEnabledChanged.
            this.Enabled = false;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            // Disabling always forces capture off; enabling does not restart it, so capture waits
            // for focus or an explicit set.
            if (!this.Enabled)
            {
                this.CaptureEnabled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Capture is switched off after the base control has been disposed.
            this.SetTabletState(0);
        }
    }
}
