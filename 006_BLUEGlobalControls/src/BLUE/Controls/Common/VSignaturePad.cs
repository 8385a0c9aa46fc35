/*
 * Draws a signature pad: the user draws strokes with the mouse inside a padded inner area, and the
 * control paints those strokes over two hatched backgrounds. Pressing the mouse starts a path,
 * each move adds a line segment to it, and releasing the mouse moves it into the list of finished
 * paths. Every finished path and the path in progress are painted by one shared routine, which
 * both the screen and SignatureBitmap use. A flag records whether any stroke left the inner area,
 * and it stays set until ClearSignature runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BLUE.Global.Abstract;

namespace BLUE.Controls.Common
{
    public class VSignaturePad : UserControl
    {
        private bool mouseIsDown;

        /// <summary>
        /// Finished strokes, one path per press-and-release, kept in drawing order; ClearSignature
        /// disposes them.
        /// </summary>
        private List<GraphicsPath> signaturePaths = new List<GraphicsPath>();
        /// <summary>
        /// Stroke in progress; it is non-null only between OnMouseDown and OnMouseUp.
        /// </summary>
        private GraphicsPath curGraphPath;
        /// <summary>
        /// Point.Empty means no point of the current stroke has been recorded yet.
        /// </summary>
        private Point lastPoint = Point.Empty;

        private Pen curPen = new Pen(Color.Black, 3);

        private HatchBrush xHatchBrushBorder = new HatchBrush(HatchStyle.WideUpwardDiagonal, Color.DimGray, Color.Black);
        private HatchBrush xHatchBrushSignArea = new HatchBrush(HatchStyle.ZigZag, Color.Silver, Color.White);

        public bool SignedOutsideArea;

        /// <summary>
        /// Inner area allowed for signing; OnResize sets it to the control size minus Padding.
        /// </summary>
        private Rectangle signArea;

        public VSignaturePad()
        {
            InitializeComponent();
            // Refresh runs on every mouse move, so double buffering keeps the repaints from
            // flickering.
            this.DoubleBuffered = true;
        }

        public void ClearSignature()
        {
            foreach (GraphicsPath path in signaturePaths)
            {
                path.Dispose();
            }

            signaturePaths.Clear();
            SignedOutsideArea = false;

            lastPoint = Point.Empty;
            Refresh();
        }

        public Bitmap SignatureBitmap
        {
            get
            {
                // Returns null when nothing was drawn; otherwise each call builds a new bitmap,
                // owned by the caller, holding the hatched background plus all strokes.
                Bitmap bmp = null;
                if (signaturePaths.Count > 0)
                {
                    bmp = new Bitmap(Width, Height);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        DrawSignaturePaths(g);
                    }
                }

                return bmp;
            }
        }

        public List<GraphicsPath> ThisSignaturePaths
        {
            // Returns the live list, so ClearSignature empties it and disposes the paths a caller
            // may still hold.
            get { return signaturePaths; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mouseIsDown = true;
            // OnMouseUp sets the field to null, so each press starts a new path.
            if (curGraphPath == null)
            {
                curGraphPath = new GraphicsPath();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            mouseIsDown = false;
            lastPoint = Point.Empty;


            #region mark an dot
            // A click with no movement adds no line; a 4x4 ellipse is drawn instead, centred on
            // the release point, e.g. release at (50,20) gives bounds (48,18,4,4). This relies on
            // OnMouseDown having created the path.
            if (curGraphPath.PointCount == 0)
            {
                curGraphPath.AddEllipse(e.X - 2, e.Y - 2, 4, 4);
            }
            #endregion

            signaturePaths.Add(curGraphPath);
            curGraphPath = null;

            if (SignedOutsideArea)
            {
                // Answering Yes clears every stroke, not only the one that went outside.
                DialogResult dlr = MessageBox.Show(LanguageText.GetLangText(961) + " " + LanguageText.GetLangText(962),
                    LanguageText.GetLangText(766), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dlr == DialogResult.Yes)
                {
                    ClearSignature();
                }
            }

            Refresh();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (mouseIsDown)
            {
                // Any point left of, above, right of or below the inner area sets the flag.
                if (e.Location.X < signArea.Left
                    || e.Location.Y < signArea.Top
                    || e.Location.X > signArea.Right
                    || e.Location.Y > signArea.Bottom
                )
                {
                    SignedOutsideArea = true;
                }

                // The first move of a stroke only records where the stroke starts; the press
                // location itself is never added.
                if (lastPoint == Point.Empty)
                {
                    lastPoint = e.Location;
                    Refresh();
                    return;
                }

                curGraphPath.AddLine(lastPoint, e.Location);
                lastPoint = e.Location;

                Refresh();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // With the default Padding of 5 and size 444x165, the inner area is (5,5) with size
            // 434x155.
            signArea.X = Padding.Left;
            signArea.Y = Padding.Top;
            signArea.Height = Height - Padding.Vertical;
            signArea.Width = Width - Padding.Horizontal;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawSignaturePaths(e.Graphics);
        }

        private void DrawSignaturePaths(Graphics g)
        {
            // The order matters: the border hatch fills the whole client first, then the inner
            // hatch covers the signing area, then finished strokes and finally the stroke in
            // progress are drawn on top.
            g.FillRectangle(xHatchBrushBorder, ClientRectangle);
            g.FillRectangle(xHatchBrushSignArea, signArea);

            if (signaturePaths != null)
            {
                foreach (var path in signaturePaths)
                {
                    g.DrawPath(curPen, path);
                }
            }

            if (curGraphPath != null)
            {
                g.DrawPath(curPen, curGraphPath);
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                if (xHatchBrushSignArea != null)
                {
                    xHatchBrushSignArea.Dispose();
                }

                if (xHatchBrushBorder != null)
                {
                    xHatchBrushBorder.Dispose();
                }

                if (curGraphPath != null)
                {
                    curGraphPath.Dispose();
                }

                foreach (GraphicsPath path in signaturePaths)
                {
                    path.Dispose();
                }

                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VSignaturePad
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DimGray;
            this.Name = "VSignaturePad";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(444, 165);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
