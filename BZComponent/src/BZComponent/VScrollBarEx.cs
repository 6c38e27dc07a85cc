using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BZComponent
{
    public class VScrollBarEx : VScrollBar
    {

        /// <summary>
        /// Decimal forms of Win32 values. For example, WS_VSCROLL 2097152 is 0x00200000 and
        /// WM_VSCROLL 277 is 0x0115.
        /// </summary>
        private class WindowsConst
        {
            public const int WS_VSCROLL = 2097152;
            public const int WS_HSCROLL = 1048576;
            public const int WM_LBUTTONDOWN = 513;
            public const int WM_RBUTTONDOWN = 516;
            public const int WM_HSCROLL = 276;
            public const int WM_VSCROLL = 277;
            public const int SB_LINEUP = 0;
            public const int SB_LINELEFT = 0;
            public const int SB_LINEDOWN = 1;
            public const int SB_LINERIGHT = 1;
            public const int SB_PAGEUP = 2;
            public const int SB_PAGELEFT = 2;
            public const int SB_PAGEDOWN = 3;
            public const int SB_PAGERIGHT = 3;
            public const int SB_THUMBPOSITION = 4;
            public const int SB_THUMBTRACK = 5;
            public const int SB_TOP = 6;
            public const int SB_LEFT = 6;
            public const int SB_BOTTOM = 7;
            public const int SB_RIGHT = 7;
            public const int SB_ENDSCROLL = 8;
        }
        Panel basePanel = new Panel();
        private PictureBox upButtonPanel = new PictureBox();
        private PictureBox downButtonPanel = new PictureBox();
        private IContainer components;

        public VScrollBarEx()
        {
            // The panel fills the whole control and is drawn over the native bar. The two arrow
            // images dock to its top and bottom edges at 17 px high.
            basePanel.BackColor = Theme.NormalColor;
            basePanel.Parent = this;
            basePanel.Dock = DockStyle.Fill;

            upButtonPanel.Parent = basePanel;
            downButtonPanel.Parent = basePanel;
            // Width is read here during construction, so both buttons and the arrow bitmap take
            // their size from the control's width at that point.
            upButtonPanel.Size = new Size(Width, 17);
            downButtonPanel.Size = new Size(Width, 17);
            upButtonPanel.Dock = DockStyle.Top;
            downButtonPanel.Dock = DockStyle.Bottom;
            SetButton();
            // UserPaint makes the control paint itself, and ResizeRedraw repaints it whenever the
            // size changes.
            SetStyle(ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw, true);


        }

        private void SetButton()
        {
            // The triangle points downward. At Width 17 the points are (3,5), (13,5) and (8,11).
            GraphicsPath path = new GraphicsPath();
            PointF p1 = new PointF(3, 5);
            PointF p2 = new PointF(Width - 4, 5);
            PointF p3 = new PointF(Width / 2, 11);
            path.AddLine(p1, p2);
            path.AddLine(p2, p3);
            Bitmap img = new Bitmap(Width, 17);
            using (Graphics g = Graphics.FromImage(img))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                using (Brush brush = new SolidBrush(Theme.ForeColor)) g.FillPath(brush, path);
                g.SmoothingMode = SmoothingMode.None;
            }
            // The down image is cloned before the flip, so it keeps the original orientation.
            // Rotate180FlipX is a vertical flip, so the up image points upward.
            downButtonPanel.Image = (Bitmap)img.Clone();
            img.RotateFlip(RotateFlipType.Rotate180FlipX);
            upButtonPanel.Image = (Bitmap)img.Clone();
            img.Dispose();
            path.Dispose();
            upButtonPanel.Click += (sender, args) =>
            {
                // The step is clamped so Value never drops below Minimum. Without the clamp,
                // assigning a value out of range would make the ScrollBar throw.
                if (Value - SmallChange < Minimum)
                {
                    Value = Minimum;
                }
                else
                {
                    Value -= SmallChange;
                    Refresh();
                }
            };
            downButtonPanel.Click += (sender, args) =>
            {
                // This clamps at Maximum in the same way, so the assignment always stays inside
                // the range.
                if (Value + SmallChange > Maximum)
                {
                    Value = Maximum;
                }
                else
                {
                    Value += SmallChange;
                    Refresh();
                }
            };

        }



        protected override void OnScroll(ScrollEventArgs se)
        {
            Refresh();
            base.OnScroll(se);
            Refresh();
        }

        protected override void OnCursorChanged(EventArgs e)
        {
            base.OnCursorChanged(e);
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            Console.WriteLine(Value);
        }
        protected override void WndProc(ref Message m)
        {
            // Native WM_VSCROLL notifications are swallowed here and never reach the base class.
            // In this control, Value changes only through the arrow click handlers or a direct
            // assignment.
            if (m.Msg == WindowsConst.WM_VSCROLL)
            {
                return;
            }
            else
            {
                base.WndProc(ref m);
            }
        }
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
