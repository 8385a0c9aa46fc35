/*
 * A horizontal progress bar: a teal label docked to the left is widened to the given fraction of
 * the control's width and shows that fraction as a whole percentage.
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
    /// show a progress bar here
    /// </summary>
    public class VProgressBar : UserControl
    {
        private float _value;
        private IContainer components;
        private Label marker_lbl;

        public VProgressBar()
        {
            InitializeComponent();
            Value = 0;
        }

        public float Value
        {
            set
            {
                _value = value;
                // Value is a fraction, so 0.456 shows 46% and, in a 200-wide bar, gives a label 91
                // pixels wide; Convert.ToInt32 rounds a half to the even number.
                marker_lbl.Text = Convert.ToInt32(value*100).ToString() + "%";
                drawValue();
            }
        }

        private void drawValue()
        {
            // The width is recomputed from the stored fraction, so it follows the control's
            // current Width.
            marker_lbl.Width = Convert.ToInt32(_value*Width);
        }

        private void marker_lbl_Resize(object sender, EventArgs e)
        {
            drawValue();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            marker_lbl = new Label();
            SuspendLayout();
            // 
            // marker_lbl
            // 
            marker_lbl.BackColor = Color.Teal;
            marker_lbl.Dock = DockStyle.Left;
            marker_lbl.FlatStyle = FlatStyle.Flat;
            marker_lbl.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            marker_lbl.ForeColor = Color.White;
            marker_lbl.ImageAlign = ContentAlignment.MiddleLeft;
            marker_lbl.Location = new Point(0, 0);
            marker_lbl.Margin = new Padding(0);
            marker_lbl.Name = "marker_lbl";
            marker_lbl.Size = new Size(29, 15);
            marker_lbl.TabIndex = 0;
            marker_lbl.Text = "50%";
            marker_lbl.TextAlign = ContentAlignment.MiddleCenter;
            marker_lbl.Resize += marker_lbl_Resize;
            // 
            // VProgressBar
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.PowderBlue;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(marker_lbl);
            DoubleBuffered = true;
            Margin = new Padding(0);
            Name = "VProgressBar";
            Size = new Size(200, 15);
            ResumeLayout(false);
        }
    }
}
