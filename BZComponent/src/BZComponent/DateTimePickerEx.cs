/*
 * Owner-draws a date picker in the Theme colours while keeping the native control's field
 * highlight visible. Both paint messages go to DrawClientArea. It has the native control print
 * itself into an offscreen bitmap with WM_PRINTCLIENT and scans that image for the highlighted
 * date field. It then paints the background, button, calendar icon, arrow, border, highlight block
 * and text itself. The button bounds are asked of the native control on every access to
 * ButtonRectangle, and hover styling is read from the cursor position at paint time, so no hover
 * state is kept between paints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using BZComponent.BZMethod;
using System.Drawing.Text;

namespace BZComponent
{
	/// <summary>
	/// プロパティを追加した<see cref="DateTimePicker"/>クラスを提供します。
	/// </summary>
	public class DateTimePickerEx : DateTimePicker
	{
		/// <summary>
		/// Source for the calendar icon, which each paint scales and recolours into a new bitmap.
		/// </summary>
		private Bitmap calendarBitmap = BZComponent.Properties.Resources.Calendar;
		private const Int32 WM_PAINT = 0x000F;
		private const Int32 WM_PRINTCLIENT = 0x0318;
		private const Int32 DTM_FIRST = 0x1000;
		/// <summary>
		/// Asks the native control for the bounds of its parts; ButtonRectangle reads the drop-down
		/// button from the reply.
		/// </summary>
		private const Int32 DTM_GETDATETIMEPICKERINFO = DTM_FIRST + 14;
		private System.ComponentModel.IContainer components = null;

		[DllImport("user32.dll", EntryPoint = "BeginPaint")]
		private static extern IntPtr BeginPaint(HandleRef hWnd, ref PAINTSTRUCT lpPaint);

		[DllImport("user32.dll", EntryPoint = "EndPaint")]
		private static extern bool EndPaint(HandleRef hWnd, ref PAINTSTRUCT lpPaint);

		/// <summary>
		/// lParam is a class, so a pointer to it is passed and the control fills its fields.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(HandleRef hwndRef, int wMsg, IntPtr wParam, DateTimePickerInfo lParam);

		/// <summary>
		/// 背景色を取得または設定します。
		/// </summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				// Invalidates only on a real change and once a handle exists; before that, the
				// first paint picks the colour up.
				if (this.BackColor != value)
				{
					base.BackColor = value;
					if (this.IsHandleCreated)
					{
						this.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// パブリックのForeColorプロパティ
		/// </summary>
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				if (this.ForeColor != value)
				{
					base.ForeColor = value;
					if (this.IsHandleCreated)
					{
						this.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Overriders
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Both paint messages are drawn here and never reach the base handler; every other
			// message passes through unchanged.
			switch (m.Msg)
			{
				case WM_PAINT:
					this.WMPaint(ref m);
					break;
				case WM_PRINTCLIENT:
					this.WMPrintClient(ref m);
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		private void WMPaint(ref System.Windows.Forms.Message m)
		{
			// A zero WParam is a normal paint: BeginPaint supplies the DC and dirty rectangle,
			// drawing goes to an off-screen buffer of that size and is copied out by one Render,
			// and EndPaint in finally validates the region even if drawing throws.
			if (m.WParam == IntPtr.Zero) {
				HandleRef hRef = new HandleRef(this, m.HWnd);
				PAINTSTRUCT ps = new PAINTSTRUCT();

				IntPtr dc = BeginPaint(hRef, ref ps);
				Rectangle clip = Rectangle.FromLTRB(ps.rcPaint_left, ps.rcPaint_top, ps.rcPaint_right, ps.rcPaint_bottom);
				try {
					if (clip.Width > 0 && clip.Height > 0)
					{
						using (BufferedGraphics buffer = BufferedGraphicsManager.Current.Allocate(Graphics.FromHdc(dc), clip))
						using (Graphics g = buffer.Graphics)
						{
							DrawClientArea(g, clip);
							buffer.Render();
						}
					}
				}
				finally {
					EndPaint(hRef, ref ps);
				}
			}
			else {
				// A non-zero WParam carries a DC to draw into directly.
				DrawClientArea(m.WParam);
			}
		}

		private void WMPrintClient(ref System.Windows.Forms.Message m)
		{
			DrawClientArea(m.WParam);
		}

		private void DrawClientArea(IntPtr dc)
		{
			// Without a dirty rectangle the whole client area is drawn.
			Rectangle clip = this.ClientRectangle;
			if (clip.Width > 0 && clip.Height > 0) {
				using (Graphics g = Graphics.FromHdc(dc))
				{
					DrawClientArea(g, clip);
				}
			}
		}

		private void DrawClientArea(Graphics g, Rectangle clip)
		{
			g.Clear(this.BackColor);
			using (Bitmap bmp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height)) {
				using (Graphics bg = Graphics.FromImage(bmp)) {
					bg.Clear(SystemColors.Window);
					// base.WndProc is used because this.WndProc would route WM_PRINTCLIENT back
					// here and recurse.
					Message msg = Message.Create(this.Handle, WM_PRINTCLIENT, bg.GetHdc(), IntPtr.Zero);
					base.WndProc(ref msg);
					bg.ReleaseHdc();
				}
				Rectangle button = this.ButtonRectangle;
				g.DrawImage(bmp, button, button, GraphicsUnit.Pixel);

				Int32 x = 0, y = 0;
				Int32 colorHeight = 1, colorWidth = 1;
				Boolean flag = false;
				// Scans columns left to right, each top to bottom inside a one-pixel margin, for
				// the first pixel in the highlight colour, then measures its run right and down: a
				// hit at (20, 4) matching through x 27 and y 17 gives an 8 by 14 block.
				for (Int32 xi = 1; xi < bmp.Width - 1 && flag == false; xi++)
				{
					for (Int32 yj = 1; yj < bmp.Height - 1 && flag == false; yj++)
					{
						if (bmp.GetPixel(xi, yj).ToArgb() == BZStyle.HighlightColor.ToArgb())
						{
							x = xi;
							y = yj;
							for (; xi + colorWidth < bmp.Width - 1 && bmp.GetPixel(xi + colorWidth, yj).ToArgb() == BZStyle.HighlightColor.ToArgb(); colorWidth++);
							for (; yj + colorHeight < bmp.Height - 1 && bmp.GetPixel(xi, yj + colorHeight).ToArgb() == BZStyle.HighlightColor.ToArgb(); colorHeight++) ;
							flag = true;
						}
					}
				}

				// The client size, not the paint clip, sets the area: a partial repaint has a
				// smaller clip, and drawing outside it is clipped away anyway.
				using (Brush brush = new SolidBrush(Theme.BackColor)) g.FillRectangle(brush, 1, 1, this.ClientSize.Width - button.Width, this.ClientSize.Height - 2);
				// The button gets the lighter fill only while the cursor is over it and the
				// control is enabled.
				if (button.Contains(this.PointToClient(Cursor.Position)) && this.Enabled)
				{
					using (Brush brush = new SolidBrush(Theme.LightColor)) g.FillRectangle(brush, button.X, button.Y, button.Width, button.Height);
				}
				else
				{
					using (Brush brush = new SolidBrush(Theme.NormalColor)) g.FillRectangle(brush, button.X, button.Y, button.Width, button.Height);
				}

				// The icon's longer side becomes 60% of the button's shorter side: a 17 by 21
				// button and a 32 by 32 icon give 17 × 0.6 / 32 ≈ 0.32, about 10 by 10 pixels.
				double ratio = Math.Min(button.Width, button.Height) * 0.6 / Math.Max(calendarBitmap.Width, calendarBitmap.Height);
				Bitmap bmpResized;
				// Two lines filled as a small down-pointing triangle near the button's right edge;
				// with integer division a height of 23 puts its top at y 10 and its tip at y 13.
				PointF point1 = new PointF(button.X + button.Width - 13, (this.Height - 3) / 2);
				PointF point2 = new PointF(button.X + button.Width - 5, (this.Height - 3) / 2);
				PointF point3 = new PointF(button.X + button.Width - 9, (this.Height + 3) / 2);
				
				GraphicsPath path = new GraphicsPath();
				path.AddLine(point1, point2);
				path.AddLine(point2, point3);
				// Hovering anywhere over the enabled control turns icon, border, button divider
				// and arrow to the highlight colour; otherwise the icon follows the text colour
				// and the border the normal colour.
				if (this.ClientRectangle.Contains(this.PointToClient(Cursor.Position)) && this.Enabled)
				{
					bmpResized = BZImage.CorrectColorImage(BZImage.ResizeBitmap(calendarBitmap, (Int32)(calendarBitmap.Width * ratio), (Int32)(calendarBitmap.Height * ratio), InterpolationMode.HighQualityBicubic), BZStyle.HighlightColor);
					using (Pen pen = new Pen(BZStyle.HighlightColor)) g.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
					using (Pen pen = new Pen(BZStyle.HighlightColor)) g.DrawLine(pen, button.X, button.Y, button.X, button.Y + button.Height);
					g.SmoothingMode = SmoothingMode.HighQuality;
					using (Brush brush = new SolidBrush(BZStyle.HighlightColor)) g.FillPath(brush, path);
					
				}
				else
				{
					bmpResized = BZImage.CorrectColorImage(BZImage.ResizeBitmap(calendarBitmap, (Int32)(calendarBitmap.Width * ratio), (Int32)(calendarBitmap.Height * ratio), InterpolationMode.HighQualityBicubic), Theme.TextFont);
					using (Pen pen = new Pen(Theme.NormalColor)) g.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
					g.SmoothingMode = SmoothingMode.HighQuality;
					using (Brush brush = new SolidBrush(Theme.ForeColor)) g.FillPath(brush, path);
				}
				g.SmoothingMode = SmoothingMode.None;
				// The icon sits 3 pixels into the button, centred vertically.
				g.DrawImage(bmpResized, new Point(button.X + 3, (button.Y + button.Height / 2) - (bmpResized.Height / 2)));
				bmpResized.Dispose();
				path.Dispose();

				// The scanned block is repainted over the themed fill so the selected field stays
				// marked; zero coordinates mean no match, since the scan starts at 1.
				if (x != 0 && y != 0)
				{
					using (Brush brush = new SolidBrush(BZStyle.HighlightColor)) g.FillRectangle(brush, x, y, colorWidth, colorHeight);
				}
				g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

				// Disabled text uses ForeColor instead of TextFont.
				if (this.Enabled)
				{
					// Text starts at x 0 and is centred above a 3-pixel allowance: height 23 and a
					// 14.5-pixel font give ceil(5.5 / 2) = 3.
					using (Brush brush = new SolidBrush(Theme.TextFont)) g.DrawString(this.Text, this.Font, brush, new Point(0, (Int32)Math.Ceiling((this.Height - this.Font.GetHeight() - 3) / 2)));
				}
				else
				{
					using (Brush brush = new SolidBrush(Theme.ForeColor)) g.DrawString(this.Text, this.Font, brush, new Point(0, (Int32)Math.Ceiling((this.Height - this.Font.GetHeight() - 3) / 2)));
				}
			}
		}

		/// <summary>
		/// キーを押下したときの処理です。
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Repaints at once after a key changes the value or field, so the next scan finds the
			// new highlight.
			this.Refresh();
		}

		private Rectangle ButtonRectangle
		{
			get
			{
				// Each access sends the message again, which needs the window handle, and converts
				// the returned RECT to a Rectangle.
				HandleRef hWnd = new HandleRef(this, this.Handle);
				DateTimePickerInfo dtpInfo = new DateTimePickerInfo();
				SendMessage(hWnd, DTM_GETDATETIMEPICKERINFO, IntPtr.Zero, dtpInfo);
				RECT rc = dtpInfo.rcButton;
				return Rectangle.FromLTRB(rc.Left, rc.Top, rc.Right, rc.Bottom);
			}
		}

		/// <summary>
		/// Overrider
		/// </summary>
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

		#region Win32
		/// <summary>
		/// Sequential layout matching the native picker info block; cbSize is set to the marshalled
		/// size of this class, which the control reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class DateTimePickerInfo
		{
			public Int32 cbSize;
			public RECT rcCheck;
			public Int32 stateCheck;
			public RECT rcButton;
			public Int32 stateButton;
			public IntPtr hwndEdit;
			public IntPtr hwndUD;
			public IntPtr hwndDropDown;
			public DateTimePickerInfo()
			{
				this.cbSize = Marshal.SizeOf(this);
			}
		}

		/// <summary>
		/// Paint-info layout with the update rectangle flattened into four Int32 fields and the
		/// reserved bytes held as eight Int32 fields; Boolean fields marshal as four-byte values.
		/// </summary>
		private struct PAINTSTRUCT
		{
			public IntPtr hdc;
			public Boolean fErase;
			public Int32 rcPaint_left;
			public Int32 rcPaint_top;
			public Int32 rcPaint_right;
			public Int32 rcPaint_bottom;
			public Boolean fRestore;
			public Boolean fIncUpdate;
			public Int32 reserved1;
			public Int32 reserved2;
			public Int32 reserved3;
			public Int32 reserved4;
			public Int32 reserved5;
			public Int32 reserved6;
			public Int32 reserved7;
			public Int32 reserved8;
		}

		private struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}
		#endregion
	}
}
