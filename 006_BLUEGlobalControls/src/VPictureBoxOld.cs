/*
 * A WinForms user control that shows one image inside a fixed viewport, lets the user pan it with
 * the mouse, and zooms it in 10% steps. The image sits in an inner PictureBox that stretches it to
 * its own size. Zooming means resizing that box, and panning means moving its Left and Top, which
 * become zero or negative when the box is larger than the control. Images come in from a file path
 * or a byte array. They go out through GetImageData, either whole at native resolution or cropped
 * to what the viewport shows. When LimitPos is set, checkForPos and the drag handler keep the box
 * from leaving empty strips, and mouse panning works only after IsEnabled is set to true.
 */
#region usings

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace BLUE.Global.Controls
{
    /// <summary>this class represern a picture box with with certain defined regions, width an height
    /// and you can move the picture around it if needed. you can also specify a sub-region that you will
    /// display inside its boundaries. and then you can use the GetImageData funcition if you needed to store the photo.
    /// </summary>
    public class VPictureBoxOld : UserControl
    {
        #region Fields

        /// <summary>
        /// Last value given to Filename, with null stored as an empty string; it is kept even when
        /// no file by that name exists.
        /// </summary>
        private string _filename = "";
        private int _cropHeight;
        private int _cropWidth;
        private bool _isEnabled;
        /// <summary>
        /// Lowest Left and Top allowed while dragging with LimitPos: control size minus box size,
        /// captured at mouse down, so a 500-wide box in a 200-wide control gives -300.
        /// </summary>
        private int _maxY;
        private int _maxX;
        /// <summary>
        /// True between a press and a release on this control; MouseMove pans only while it is set.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Limit in position
        /// </summary>
        public bool LimitPos;
        /// <summary>
        /// Mode
        /// </summary>
        public string Mode = "";
        /// <summary>
        /// Offset from the pointer to the box's top-left corner at mouse down, so the box keeps the
        /// same spot under the pointer while dragging.
        /// </summary>
        private int startX;
        private int startY;
        private IContainer components;
        /// <summary>
        /// Holds the image; its size is the zoom level and its Left and Top are the pan offset
        /// inside this control.
        /// </summary>
        private PictureBox pictureBox1;

        #endregion

        #region Constructor

        /// <summary>
        /// initailze the component
        /// </summary>
        public VPictureBoxOld()
        {
            InitializeComponent();
        }

        #endregion

        #region BoxSize

        /// <summary>
        /// resize the control box
        /// </summary>
        /// <param name="iWidth"></param>
        /// <param name="iHeight"></param>
        public void BoxSize(int iWidth, int iHeight)
        {
            // Layout is suspended so both size changes apply as one. Because pictureBox1 is
            // anchored to all four edges, it grows or shrinks by the same amounts, which also
            // stretches the shown image.
            SuspendLayout();
            Width = iWidth;
            Height = iHeight;
            ResumeLayout();
        }

        #endregion

        #region CropSize

        /// <summary>
        /// resize the picture box
        /// </summary>
        /// <param name="iWidth"></param>
        /// <param name="iHeight"></param>
        public void CropSize(int iWidth, int iHeight)
        {
            _cropWidth = iWidth;
            _cropHeight = iHeight;
        }

        #endregion

        #region IsEnabled

        /// <summary>
        /// enabled mouse submission for this class
        /// </summary>
        public bool IsEnabled
        {
            // The mouse handlers are attached once while enabled and removed when disabled.
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                // Removing before adding makes a repeated true assignment harmless, and removing a
                // handler that was never added does nothing.
                MouseDown -= pictureBox1_MouseDown;
                MouseUp -= pictureBox1_MouseUp;
                MouseMove -= pictureBox1_MouseMove;
                if (value)
                {
                    // The handlers go on this control rather than on pictureBox1, which is
                    // disabled, so e.X and e.Y are in this control's coordinates.
                    MouseDown += pictureBox1_MouseDown;
                    MouseUp += pictureBox1_MouseUp;
                    MouseMove += pictureBox1_MouseMove;
                }
            }
        }

        #endregion

        #region HasImage

        /// <summary>
        /// checks if the image has been created
        /// </summary>
        public bool HasImage
        {
            get { return pictureBox1.Image != null; }
        }

        #endregion

        #region Filename

        /// <summary>
        /// file name of the resource that the component will give you
        /// </summary>
        public string Filename
        {
            get { return _filename; }
            set
            {
                // Any current image is disposed before anything new is loaded.
                Clear();
                if (value == null) _filename = "";
                else _filename = value;
                // The position resets to the top-left corner whether or not a new image loads.
                pictureBox1.Top = 0;
                pictureBox1.Left = 0;
                pictureBox1.ImageLocation = null;
                // An empty, null or missing path falls to the else branch and leaves no image; an
                // error while reading an existing file is not caught here.
                if ((value != null) && (value != "") &&
                    System.IO.File.Exists(value))
                {
                    var fs = new System.IO.FileStream(
                        value, System.IO.FileMode.Open,
                        System.IO.FileAccess.Read);
                    Image img;
                    // The decoded image is copied into a new Bitmap so the file stream can be
                    // closed right after, since an image made by Image.FromStream needs its stream
                    // for as long as it is used.
                    using (var tmp = Image.FromStream(fs))
                        img = new Bitmap(tmp);
                    fs.Close();
                    pictureBox1.Image = img;
                    // The box takes the image's native size, but Mode is left as it was.
                    pictureBox1.Width = pictureBox1.Image.Width;
                    pictureBox1.Height = pictureBox1.Image.Height;
                }
                else
                    pictureBox1.Image = null;
            }
        }

        #endregion

        #region Clear

        /// <summary>
        /// Clear the component 
        /// </summary>
        public void Clear()
        {
            if (pictureBox1.Image != null)
            {
                // Disposing frees the old image's GDI+ resources, and the reference is then
                // cleared so the box no longer points at a disposed image.
                pictureBox1.Image.Dispose();
                pictureBox1.Image = null;
            }
        }

        #endregion

        #region ImageData

        /// <summary>To set the image using a blob
        /// </summary>
        public byte[] ImageData
        {
            set
            {
                // An empty array is ignored and the current image stays.
                if (value.Length == 0) return;
                // A decode error is swallowed, and the previous image stays because the assignment
                // never runs.
                try
                {
                    // The stream stays open because the image read from it still needs it.
                    var m = new System.IO.MemoryStream(value,
                        0, value.Length);
                    // The box keeps its size and position, so the new image is stretched into the
                    // current box; ActualSize or FitToArea resizes it afterwards.
                    pictureBox1.Image = Image.FromStream(m, false, false);
                }
                catch
                {
                }
            }
        }

        #endregion

        #region GetImageData

        /// <summary>
        /// to convert the image into a blob
        /// </summary>
        /// <param name="iImageFormat">which image format to use</param>
        /// <param name="iCroppedToArea">if you need the image croped</param>
        /// <returns>returns a byte array</returns>
        public byte[] GetImageData(
            System.Drawing.Imaging.ImageFormat iImageFormat,
            bool iCroppedToArea)
        {
            // Returns null when no image is loaded.
            if (pictureBox1.Image != null)
            {
                var m = new System.IO.MemoryStream();
                // Cropped output has this control's own Width and Height, so it matches the
                // visible viewport; otherwise the whole image is saved at native resolution,
                // whatever the zoom.
                if (iCroppedToArea)
                {
                    var bm = new Bitmap(Width, Height);
                    using (var gr = Graphics.FromImage(bm))
                    {
                        gr.SmoothingMode =
                            System.Drawing.Drawing2D.
                                SmoothingMode.
                                AntiAlias;
                        bm.MakeTransparent();
                        // The picture box's negative offset, scaled to image pixels, becomes the
                        // crop origin: at actual size with Left = -30 and Top = -20, the copy
                        // starts at image pixel (30, 20).
                        float sx = (float) pictureBox1.Image.Width/pictureBox1.Width;
                        // At half size, a 1000-pixel-wide image in a 500-wide box gives sx = 2, so
                        // Left = -100 starts the copy at image x 200, and a 200-wide control
                        // copies 400 image pixels scaled down to 200.
                        float sy = (float) pictureBox1.Image.Height/pictureBox1.Height;
                        int ox = -pictureBox1.Left;
                        int oy = -pictureBox1.Top;

                        // The source rectangle is mapped onto the whole bitmap, so any part of the
                        // viewport the image does not cover stays empty in the output.
                        gr.DrawImage(pictureBox1.Image,
                            new RectangleF(0, 0,
                                bm.Width,
                                bm.Height),
                            new RectangleF(ox*sx, oy*sy,
                                bm.Width*sx,
                                bm.Height*sy),
                            GraphicsUnit.Pixel);
                        bm.Save(m, iImageFormat);
                    }
                }
                else
                    pictureBox1.Image.Save(m, iImageFormat);
                return m.ToArray();
            }
            return null;
        }

        #endregion

        #region ZoomOut

        /// <summary>
        /// Zoom OUT by 10%
        /// </summary>
        public void ZoomOut()
        {
            // Each axis is scaled and rounded on its own, so the steps do not cancel out exactly:
            // a 500-pixel width goes to 450, and one ZoomIn then makes it 495.
            pictureBox1.Width = Convert.ToInt32(pictureBox1.Width*0.9);
            pictureBox1.Height = Convert.ToInt32(pictureBox1.Height*0.9);
            // The position is re-clamped only when LimitPos is set; otherwise Left and Top stay,
            // and the box shrinks toward its top-left corner.
            checkForPos();
        }

        #endregion

        #region ZoomIn

        /// <summary>
        /// Zoom in by 10%
        /// </summary>
        public void ZoomIn()
        {
            pictureBox1.Width = Convert.ToInt32(pictureBox1.Width*1.1);
            pictureBox1.Height = Convert.ToInt32(pictureBox1.Height*1.1);
            // Left and Top are kept, so the image grows right and down unless checkForPos moves
            // it.
            checkForPos();
        }

        #endregion

        #region ActualSize

        /// <summary>
        /// set the actual size
        /// </summary>
        public void ActualSize()
        {
            // Mode is recorded even with no image, so a later asynchronous load applies actual
            // size.
            Mode = "ActualSize";
            if (pictureBox1.Image != null)
            {
                // Restores the native pixel size, undoing any zoom.
                pictureBox1.Width = pictureBox1.Image.Width;
                pictureBox1.Height = pictureBox1.Image.Height;
                checkForPos();
            }
        }

        #endregion

        #region FitToArea

        /// <summary>
        /// fit the size
        /// </summary>
        public void FitToArea()
        {
            Mode = "FitToArea";
            if (pictureBox1.Image != null)
            {
                // Only shrinks. Each pass takes 10% off both sides until the height fits, then
                // more passes run until the width fits, and an image already inside the area keeps
                // its size. A box 300 tall in a 200-tall control goes 270, 243, 219, 197 over four
                // passes.
                while (pictureBox1.Height > Height)
                    ZoomOut();
                while (pictureBox1.Width > Width)
                    ZoomOut();
                CenterImage();
            }
        }

        #endregion

        #region CenterImage

        /// <summary>
        /// center the picture
        /// </summary>
        public void CenterImage()
        {
            // Integer division centers each axis. A box larger than the control gets a negative
            // offset: 300 wide in 200 gives Left = -50, which shows the middle. This step does not
            // go through checkForPos.
            pictureBox1.Left = (Width
                                - pictureBox1.Width
                                )/2;
            pictureBox1.Top = (Height
                               - pictureBox1.Height
                               )/2;
        }

        #endregion

        #region move the image around

        /// <summary>
        /// With LimitPos off this does nothing. Otherwise, on each axis a box smaller than the
        /// control is centered, and a larger one is clamped between control size minus box size and
        /// 0, so no empty strip shows at either edge.
        /// </summary>
        private void checkForPos()
        {
            if (LimitPos)
            {
                if (pictureBox1.Width < Width)
                    pictureBox1.Left = (Width - pictureBox1.Width)/2;
                else
                {
                    // A box 500 wide in a 200-wide control may have Left from -300 to 0, so Left =
                    // 20 becomes 0 and Left = -350 becomes -300.
                    if (pictureBox1.Left > 0)
                        pictureBox1.Left = 0;
                    else if (pictureBox1.Left < -(pictureBox1.Width - Width))
                        pictureBox1.Left = -(pictureBox1.Width - Width);
                }
                if (pictureBox1.Height < Height)
                    pictureBox1.Top = (Height - pictureBox1.Height)/2;
                else
                {
                    if (pictureBox1.Top > 0)
                        pictureBox1.Top = 0;
                    else if (pictureBox1.Top < -(pictureBox1.Height - Height))
                        pictureBox1.Top = -(pictureBox1.Height - Height);
                }
            }
        }

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            dragging = true;
            // Pressing at x = 50 with Left = -30 stores startX = 80, so moving the pointer to x =
            // 40 sets Left to -40.
            startX = e.X - pictureBox1.Left;
            startY = e.Y - pictureBox1.Top;
            // The limits are negative only when the box is larger than the control, and they stay
            // fixed until the next press.
            _maxX = -pictureBox1.Width + Width;
            _maxY = -pictureBox1.Height + Height;
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                var x = e.X - startX;
                var y = e.Y - startY;
                // Unlike checkForPos, an axis where the box is not larger than the control is left
                // free, so a small image can be dragged anywhere.
                if (LimitPos)
                {
                    if (pictureBox1.Width > Width)
                    {
                        if (x > 0) x = 0;
                        else if (x < _maxX) x = _maxX;
                    }
                    if (pictureBox1.Height > Height)
                    {
                        if (y > 0) y = 0;
                        else if (y < _maxY) y = _maxY;
                    }
                }
                pictureBox1.Left = x;
                pictureBox1.Top = y;
            }
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        #endregion

        #region pictureBox1_LoadCompleted

        /// <summary>
        /// PictureBox raises LoadCompleted after an asynchronous load. Any Mode other than
        /// FitToArea, including the initial empty string, means actual size.
        /// </summary>
        private void pictureBox1_LoadCompleted(
            object sender,
            AsyncCompletedEventArgs e)
        {
            if (Mode == "FitToArea")
                FitToArea();
            else
                ActualSize();
        }

        #endregion

        #region Component Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// pictureBox1 is disabled and uses StretchImage, so its size alone sets the zoom; it
        /// starts at 200x200 in the top-left corner, the same size as the control.
        /// </summary>
        private void InitializeComponent()
        {
            pictureBox1 = new PictureBox();
            ((ISupportInitialize) pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pictureBox1.BackColor = Color.Transparent;
            pictureBox1.BackgroundImageLayout = ImageLayout.None;
            pictureBox1.Enabled = false;
            pictureBox1.Location = new Point(0, 0);
            pictureBox1.Margin = new Padding(0);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(200, 200);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            pictureBox1.LoadCompleted += pictureBox1_LoadCompleted;
            // 
            // VPictureBoxOld
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.White;
            BackgroundImageLayout = ImageLayout.None;
            Controls.Add(pictureBox1);
            Margin = new Padding(0);
            Name = "VPictureBox";
            Size = new Size(200, 200);
            ((ISupportInitialize) pictureBox1).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
