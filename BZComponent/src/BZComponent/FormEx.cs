using System;
using System.Drawing;
using System.Windows.Forms;

namespace BZComponent
{
    /// <summary>
    /// Borderless themed form for the title-bar buttons: it is resized from its 5 px edges
    /// (none while maximized) and moved by dragging its top strip.
    /// </summary>
    public class FormEx : Form
    {
        private const int WM_NCHITTEST = 0x0084;
        private const int HTCLIENT = 1, HTCAPTION = 2, HTLEFT = 10, HTRIGHT = 11, HTTOP = 12, HTTOPLEFT = 13, HTTOPRIGHT = 14, HTBOTTOM = 15, HTBOTTOMLEFT = 16, HTBOTTOMRIGHT = 17;
        private const int Edge = 5;

        /// <summary>
        /// Height of the top strip that moves the form.
        /// </summary>
        public int CaptionHeight { get; set; } = 30;

        private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;
        private FormWindowState requestedState;

        /// <summary>
        /// Mono reads a maximized window back from X11 as Normal, so there the state last set is
        /// reported.
        /// </summary>
        public new FormWindowState WindowState
        {
            get => OnMono ? requestedState : base.WindowState;
            set
            {
                requestedState = value;
                base.WindowState = value;
            }
        }

        public FormEx()
        {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = Theme.BackColor;
            ForeColor = Theme.TextFont;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x000F)//WM_PAINT
            {
                BackColor = Theme.BackColor;
                ForeColor = Theme.TextFont;
            }
            base.WndProc(ref m);
            if (m.Msg != WM_NCHITTEST || DesignMode || (int)m.Result != HTCLIENT)
            {
                return;
            }
            Point p = PointToClient(new Point((short)(m.LParam.ToInt64() & 0xffff), (short)(m.LParam.ToInt64() >> 16)));
            if (WindowState != FormWindowState.Maximized)
            {
                bool left = p.X < Edge, right = p.X >= ClientSize.Width - Edge, top = p.Y < Edge, bottom = p.Y >= ClientSize.Height - Edge;
                int hit = top ? (left ? HTTOPLEFT : right ? HTTOPRIGHT : HTTOP)
                    : bottom ? (left ? HTBOTTOMLEFT : right ? HTBOTTOMRIGHT : HTBOTTOM)
                    : left ? HTLEFT : right ? HTRIGHT : HTCLIENT;
                if (hit != HTCLIENT)
                {
                    m.Result = (IntPtr)hit;
                    return;
                }
            }
            if (p.Y < CaptionHeight)
            {
                m.Result = (IntPtr)HTCAPTION;
            }
        }
    }
}
