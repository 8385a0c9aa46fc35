/*
 * A borderless, semi-transparent form laid over a parent control's client area that paints a
 * centred white message, which defaults to a reconnect notice. CreateWrapper places and sizes it
 * over the parent in screen coordinates. UpdateLayout recomputes the text rectangle whenever the
 * message or client size changes, and OnPaint draws into that rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace BLUE.Global.DAO
{
public class VSocketDelegate : Form
{
    private RectangleF _textRect;
    private System.ComponentModel.IContainer components;

    private readonly Font MsgFont = new Font("Arial", 12f, FontStyle.Bold);
    private string _msg = "Connection lost!\nAttempting to reconnect...";

    public static VSocketDelegate CreateWrapper(Control iParent, short iOpacity, Color iColor)
    {
        // Opacity is given as a percentage, so an iOpacity of 60 becomes 0.6. Location turns the
        // parent's client origin into screen coordinates, because StartPosition Manual places the
        // form in screen space.
        VSocketDelegate ds = new VSocketDelegate
        {
            ShowInTaskbar = false,
            BackColor = iColor,
            Opacity = iOpacity / 100.00,
            Location = iParent.PointToScreen(iParent.ClientRectangle.Location),
            Size = iParent.ClientRectangle.Size,
            StartPosition = FormStartPosition.Manual
        };
        return ds;
    }
    public static VSocketDelegate CreateWrapper(Control iParent, short iOpacity)
    {
        return CreateWrapper(iParent, iOpacity, Color.Black);
    }

    public string Msg
    {
        get { return _msg; }
        set
        {
            _msg = value;
            // The layout is recomputed before Invalidate so that the repaint uses the new text
            // size.
            UpdateLayout();
            Invalidate();
        }
    }

    public VSocketDelegate()
    {
        InitializeComponent();
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
    }
    public void _childForm_FormClosed(object sender, FormClosedEventArgs e)
    {
    }

    public new DialogResult ShowDialog()
    {
        return ShowDialog(null);
    }

    private void UpdateLayout()
    {
        // The width is padded by 20 pixels. For example, a 180x40 text on a 474x430 client gives a
        // 200x40 rectangle at (137, 195), computed with integer division.
        Size s = TextRenderer.MeasureText(Msg, MsgFont) + new Size(20, 0);
        PointF p = new PointF((ClientSize.Width - s.Width) / 2, (ClientSize.Height - s.Height) / 2);
        _textRect = new RectangleF(p, s);
    }

    protected override void OnClientSizeChanged(EventArgs e)
    {
        base.OnClientSizeChanged(e);
        // This keeps the text centred after a resize, and ResizeRedraw then repaints it.
        UpdateLayout();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.TextRenderingHint = TextRenderingHint.AntiAlias;
        g.DrawString(Msg, MsgFont, Brushes.White, _textRect, GetCenterJustifiedStringFormat);
    }

    public static StringFormat GetCenterJustifiedStringFormat
    {
        get
        {
            // A new instance is built on each get and centres the text both ways inside _textRect.
            StringFormat format = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            return format;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
            this.SuspendLayout();
            // 
            // VSocketDelegate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(474, 430);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Opacity = 0.6D;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Name = "VSocketDelegate";
            this.Text = "VSocketDelegate";
            this.ResumeLayout(false);

    }

}
}
