/*
 * A Label that draws the minimize glyph, a single horizontal stroke. Its pen color follows
 * BackColor, which the mouse handlers set before each DrawButton call. The constructor does not
 * call DrawButton, so the glyph appears only once DrawButton is first called, by a mouse handler
 * or by outside code. While PForm is set and not maximized, the top 5-pixel strip returns
 * HTTRANSPARENT to hit testing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BZComponent
{
    public class MinButton : Label
    {
        public FormEx PForm;
        private IContainer components;

        public MinButton()
        {
            InitializeComponent();
        }

        public bool IsButton { get; set; }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        public void DrawButton()
        {
            int size_x = 5;
            Color c = Theme.TextFont;
            // In the Dark design, hovering turns the stroke HighlightColor and pressing turns it
            // white; otherwise it stays TextFont.
            if (Theme.Design == Style.Dark)
            {
                c = Theme.TextFont;
                if (this.BackColor == Theme.NormalColor) c = Theme.HighlightColor;
                if (this.BackColor == Theme.HighlightColor) c = Color.White;
            }

            Bitmap target = new Bitmap(this.Width, this.Height);
            using (Graphics g = Graphics.FromImage(target))
            using (Pen pen = new Pen(c))
            {

                // The stroke is 10 pixels long and sits one pixel below center; a 45x30 control
                // draws it from (17,16) to (26,16).
                g.DrawLine(pen, target.Width / 2 - size_x, target.Height / 2 + 1, target.Width / 2 + size_x - 1, target.Height / 2 + 1);

            }
            Image previous = this.BackgroundImage;
            this.BackgroundImage = target;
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
            // Color.Empty hands BackColor back to the parent's color, so the redraw drops the
            // hover color unless the parent's color equals one of the tested theme colors.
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
                // Rows with client Y of 5 or less return HTTRANSPARENT (-1), so that strip belongs
                // to the window beneath. Below it, Label handles the hit test.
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
