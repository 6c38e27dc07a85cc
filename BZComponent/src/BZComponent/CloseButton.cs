/*
 * A Label that acts as a caption close button. It paints an X glyph into a new bitmap that becomes
 * its BackgroundImage. The mouse handlers set BackColor and then call DrawButton, which reads
 * BackColor to choose the pen color. While PForm is set and not maximized, points in its top and
 * right edge strips return HTTRANSPARENT to hit testing, so they are handled by the window
 * beneath.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BZComponent
{
    public class CloseButton : Label
    {
        public FormEx PForm;
        private IContainer components;

        public CloseButton()
        {
            InitializeComponent();
            DrawButton();
        }

        public bool IsButton { get; set; }


        public void DrawButton()
        {
            int size_x = 5;
            Bitmap target = new Bitmap(this.Width, this.Height);
            // In the Dark design the pen follows BackColor. The white test runs second, so
            // HighlightColor gives white even when it equals NormalColor.
            Color c = Theme.TextFont;


            if (Theme.Design == Style.Dark)
            {
                c = Theme.TextFont;
                if (this.BackColor == Theme.NormalColor) c = Theme.HighlightColor;
                if (this.BackColor == Theme.HighlightColor) c = Color.White;
            }

            using (Graphics g = Graphics.FromImage(target))
            using (Pen pen = new Pen(c))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // For a 45x30 control the center is (22,15), so the strokes run from (17,10) to
                // (26,19) and from (17,19) to (26,10). AntiAlias smooths both diagonals.
                g.DrawLine(pen, target.Width / 2 - size_x, target.Height / 2 - size_x, target.Width / 2 + size_x - 1, target.Height / 2 + size_x - 1);
                g.DrawLine(pen, target.Width / 2 - size_x, target.Height / 2 + size_x - 1, target.Width / 2 + size_x - 1, target.Height / 2 - size_x);
            }
            Image previous = this.BackgroundImage;
            this.BackgroundImage = target;
            // The old image is disposed only after the new one is assigned, so the label never
            // holds a disposed bitmap.
            previous?.Dispose();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            this.BackColor = Theme.NormalColor;
            DrawButton();
            base.OnMouseEnter(e);
            Console.WriteLine(this.BackColor);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.BackColor = Theme.HighlightColor;
            DrawButton();
            base.OnMouseDown(e);
            Console.WriteLine(this.BackColor);
        }


        protected override void OnMouseLeave(EventArgs e)
        {
            // An empty Color makes the label take its parent's color again, which normally matches
            // neither theme color tested in DrawButton.
            this.BackColor = new Color();
            DrawButton();
            base.OnMouseLeave(e);
            Console.WriteLine(this.BackColor);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0084 && !this.DesignMode)
            {
                if (PForm == null || PForm.WindowState == FormWindowState.Maximized)
                {
                    base.WndProc(ref m);
                    return;
                }
                Point p = this.PointToClient(new Point((short)(m.LParam.ToInt64() & 0xffff), (short)(m.LParam.ToInt64() >> 16)));
                // For a 45-pixel-wide control, points with Y of 5 or less, or X of 40 or more,
                // return -1 (HTTRANSPARENT); all other points are hit-tested by Label as usual.
                if (p.Y > 5 && p.X < this.ClientRectangle.Width - 5)
                {
                    base.WndProc(ref m);
                }
                else
                {
                    m.Result = (IntPtr)(-1);
                }
                return;
            }
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
