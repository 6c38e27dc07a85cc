/*
 * A Label that can be seen but not clicked. Outside design mode it answers every WM_NCHITTEST with
 * HTTRANSPARENT (-1), so mouse input at its location goes to the window beneath it in the same
 * thread. In the designer it can still be selected.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BZComponent
{
    public class GhostLabel : Label
    {
        private IContainer components;

        public GhostLabel()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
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
