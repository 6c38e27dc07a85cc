/*
 * Draws a flat, theme-colored button that shows a disabled look while the underlying control stays
 * enabled. Setting Enabled false recolors the image into a Theme.ForeColor silhouette and keeps
 * the untinted copy in originalImage for restoring. It also removes the button from the tab order
 * and marks the barrier panel for display over the client area. The Image property follows the
 * same split, so an image assigned while disabled is tinted as well. Every WM_PAINT outside the
 * designer reapplies the flat style, back color and barrier visibility, so these follow the theme
 * and the flag on the next repaint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BZComponent
{
    public class ButtonEx : Button
    {
        private Image originalImage = null;
        /// <summary>
        /// Transparent panel docked over the whole button; the paint handler makes it visible only
        /// while the button is marked disabled.
        /// </summary>
        private Panel barrier = new Panel();
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Backing flag for the new Enabled property; the setter leaves base.Enabled true, so code
        /// reading the base property sees an enabled button.
        /// </summary>
        private bool enabled = true;

        public ButtonEx()
        {
            this.ForeColor = Theme.TextFont;
        }

        public new Image Image
        {
            // While disabled, the getter returns the untinted original kept in originalImage, not
            // the tinted bitmap on screen.
            get => enabled ? base.Image : originalImage == null ? base.Image : originalImage;
            set
            {
                if (enabled)
                {
                    base.Image = value;
                }
                else
                {
                    originalImage = value;
                    if (value == null)
                    {
                        base.Image = null;
                        return;
                    }
                    // Copies the picture and recolors each pixel to Theme.ForeColor's RGB while
                    // keeping its alpha, so the shape survives as a one-color silhouette: a pixel
                    // with alpha 128 and pure red becomes alpha 128 in ForeColor.
                    Bitmap bitmap = new Bitmap(value);
                    BitmapAccessor fastBitmap = new BitmapAccessor(bitmap);
                    for (int y = 0; y < fastBitmap.Height; y++)
                    {
                        for (int x = 0; x < fastBitmap.Width; x++)
                        {
                            Color source = fastBitmap.GetPixel(x, y);
                            fastBitmap.SetPixel(x, y, Color.FromArgb(source.A, Theme.ForeColor.R, Theme.ForeColor.G, Theme.ForeColor.B));
                        }
                    }
                    fastBitmap.Dispose();
                    base.Image = bitmap;
                }
            }
        }

        public new bool Enabled
        {
            get => enabled;
            set
            {
                // Disabling a disabled button would keep the tinted copy as the original, so it
                // does nothing.
                if (!value && !enabled) return;
                enabled = value;
                if (value)
                {
					if (originalImage != null)
					{
						base.Image = originalImage;
					}
					this.TabStop = true;
					this.ForeColor = Theme.TextFont;
                }
                else
                {
					if (base.Image != null)
					{
						// The clone keeps the image restored on enabling apart from the tinted
						// bitmap that replaces base.Image; the next line reads it back through the
						// new getter, which returns this copy because enabled is already false.
						originalImage = (Image)base.Image.Clone();
						Bitmap bitmap = new Bitmap(this.Image);
						BitmapAccessor fastBitmap = new BitmapAccessor(bitmap);
						for (int y = 0; y < fastBitmap.Height; y++)
						{
							for (int x = 0; x < fastBitmap.Width; x++)
							{
								Color source = fastBitmap.GetPixel(x, y);
								fastBitmap.SetPixel(x, y, Color.FromArgb(source.A, Theme.ForeColor.R, Theme.ForeColor.G, Theme.ForeColor.B));
							}
						}
						fastBitmap.Dispose();
						base.Image = bitmap;
					}
					this.TabStop = false;
					this.ForeColor = Theme.ForeColor;
					// The base control ends enabled, so the framework's own disabled drawing is
					// not used; the barrier and the cleared TabStop stand in for it.
					base.Enabled = false;
					base.Enabled = true;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        protected override void WndProc(ref Message m)
        {
            // 15 is the WM_PAINT message; the settings are applied before base.WndProc, so the
            // paint that follows already uses them.
            if (m.Msg == 15)//WM_PAINT
            {
                if (!this.DesignMode)
                {
					this.FlatStyle = FlatStyle.Flat;

					this.BackColor = Theme.NormalColor;

					barrier.BackColor = Color.Transparent;
					barrier.Parent = this;
					barrier.Dock = DockStyle.Fill;
					barrier.Visible = !enabled;
                }
            }
            base.WndProc(ref m);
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
            this.components = new System.ComponentModel.Container();
        }
    }
}
