/*
 * A Label that draws the maximize or restore glyph of a custom caption. DrawButton reads PForm's
 * WindowState to choose a single square or two overlapping squares, and takes its pen color from
 * BackColor, which the mouse handlers set just before calling it. The glyph follows the window
 * only when DrawButton runs again. The constructor calls it while PForm is still null, so it
 * always draws the single square. Hit testing makes only a 5-pixel top strip transparent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BZComponent
{
    public class MaxButton : Label
    {
        public FormEx PForm;
        private IContainer components;

        public MaxButton()
        {
            InitializeComponent();
            DrawButton();
        }

        public bool IsButton { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        public void DrawButton()
        {
            int size_x = 5;
            Color c = Theme.TextFont;
            // Outside the Dark design the pen stays TextFont whatever the hover state. In the Dark
            // design, pressing wins over hovering because its test runs second.
            if (Theme.Design == Style.Dark)
            {
                c = Theme.TextFont;
                if (this.BackColor == Theme.NormalColor) c = Theme.HighlightColor;
                if (this.BackColor == Theme.HighlightColor) c = Color.White;
            }

            // A new bitmap replaces BackgroundImage on every redraw, which disposes the one it
            // replaces, and a zero Width or Height makes the Bitmap constructor throw.
            Bitmap target = new Bitmap(this.Width, this.Height);
            using (Graphics g = Graphics.FromImage(target))
            using (Pen pen = new Pen(c))
            {
                if (PForm == null || PForm.WindowState != FormWindowState.Maximized)
                {
                    // Let cx and cy be half the width and height. The four lines close a square
                    // from (cx-5,cy-5) to (cx+4,cy+4); a 45x30 control gives corners at (17,10)
                    // and (26,19).
                    g.DrawLine(pen, this.Width / 2 - size_x, this.Height / 2 - size_x, this.Width / 2 + size_x - 1, this.Height / 2 - size_x);
                    g.DrawLine(pen, this.Width / 2 - size_x, this.Height / 2 - size_x, this.Width / 2 - size_x, this.Height / 2 + size_x - 1);
                    g.DrawLine(pen, this.Width / 2 - size_x, this.Height / 2 + size_x - 1, this.Width / 2 + size_x - 1, this.Height / 2 + size_x - 1);
                    g.DrawLine(pen, this.Width / 2 + size_x - 1, this.Height / 2 + size_x - 1, this.Width / 2 + size_x - 1, this.Height / 2 - size_x);
                }
                else
                {
                    // The front square is 7 by 7 pixels, starting at (cx-5,cy-3). The four lines
                    // then draw the visible top and right sides of a second square, offset up and
                    // right, running from (cx-3,cy-5) round to (cx+2,cy+2).
                    g.DrawRectangle(pen, this.Width / 2 - size_x, this.Height / 2 - size_x + 2, size_x * 2 - 3, size_x * 2 - 3);
                    g.DrawLine(pen, this.Width / 2 - size_x + 2, this.Height / 2 - size_x, this.Width / 2 - size_x + 2, this.Height / 2 - size_x + 2);
                    g.DrawLine(pen, this.Width / 2 - size_x + 2, this.Height / 2 - size_x, this.Width / 2 + size_x - 1, this.Height / 2 - size_x);
                    g.DrawLine(pen, this.Width / 2 + size_x - 1, this.Height / 2 - size_x, this.Width / 2 + size_x - 1, this.Height / 2 + size_x - 3);
                    g.DrawLine(pen, this.Width / 2 + size_x - 1, this.Height / 2 + size_x - 3, this.Width / 2 + size_x - 3, this.Height / 2 + size_x - 3);
                }
            }
            Image previous = this.BackgroundImage;
            this.BackgroundImage = target;
            // The replaced image is disposed only after the swap, so the label never paints a
            // disposed bitmap.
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
            // An empty Color makes the label take its parent's BackColor again, which matches
            // neither color that DrawButton tests.
            this.BackColor = new Color();
            DrawButton();
            Console.WriteLine(this.BackColor);
            base.OnMouseLeave(e);

            Console.WriteLine(this.BackColor);
        }

        protected override void WndProc(ref Message m)
        {
            // 0x0084 is WM_NCHITTEST. The screen point in LParam is read as 64 bits, which a
            // 64-bit process needs, and split into signed 16-bit halves so coordinates on
            // monitors left of or above the primary stay correct.
            if (m.Msg == 0x0084 && !this.DesignMode)
            {
                if (PForm == null || PForm.WindowState == FormWindowState.Maximized)
                {
                    base.WndProc(ref m);
                    return;
                }
                Point p = this.PointToClient(new Point((short)(m.LParam.ToInt64() & 0xffff), (short)(m.LParam.ToInt64() >> 16)));
                // Only client rows with Y of 5 or less return HTTRANSPARENT (-1). The rest of the
                // button, right edge included, is hit-tested by Label as usual.
                if (p.Y > 5)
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
