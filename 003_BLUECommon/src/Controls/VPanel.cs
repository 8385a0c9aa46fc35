/*
 * A panel that draws a two-pixel border in a settable colour over its client area after normal
 * painting, using double buffering.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BLUE.Common.Controls
{
    public class VPanel : Panel
    {
        /// <summary>
        /// Transparent by default, so no border shows until BorderColor is set.
        /// </summary>
        private Color colorBorder = Color.Transparent;
        public VPanel()
        {
            DoubleBuffered = true;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(new Pen(new SolidBrush(this.colorBorder), 2), this.ClientRectangle);
        }
        public Color BorderColor
        {
            get { return this.colorBorder; }
            set { this.colorBorder = value; }
        }
    }
}
