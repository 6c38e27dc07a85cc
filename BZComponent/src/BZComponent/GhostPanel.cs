/*
 * A Panel that lets mouse input pass through. Outside design mode every WM_NCHITTEST returns
 * HTTRANSPARENT, so clicks reach the window beneath.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BZComponent
{
    public class GhostPanel : Panel
    {
        private IContainer components;

        public GhostPanel()
        {
            InitializeComponent();
            // Without SupportsTransparentBackColor, assigning a BackColor with alpha below 255
            // makes the BackColor setter throw.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public const int WM_LBUTTONDOWN = 0x201;


        protected override void OnPaint(PaintEventArgs pe)
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            base.OnPaint(pe);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0084 && !this.DesignMode)
            {
                m.Result = (IntPtr)(-1);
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
