/*
 * Paints a themed, flat combo box by letting the native control draw into an off-screen bitmap,
 * overdrawing the arrow strip, border and, for list style, the text, then copying the result onto
 * the window. On disabling, a DropDown box is switched to DropDownList, readonlyflg marks the
 * state, settedDropDown holds the requested style and changingStyle keeps these forced switches
 * from being recorded; enabling restores the held style. While disabled, hit tests fall through to
 * the window beneath. List items are owner-drawn, and text matching no item is reset to the first
 * item on leave, or on paint when empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static System.Math;

namespace BZComponent
{
    public class ComboBoxEx : ComboBox
    {
        private const int WM_PAINT = 0xF;
        private bool focus;
        private GraphicsPath pth;
        /// <summary>
        /// Set while disabled; means the base style may have been forced to DropDownList and
        /// settedDropDown holds the style to restore.
        /// </summary>
        private bool readonlyflg;
        /// <summary>
        /// Raised around base style changes made by this class, so OnDropDownStyleChanged neither
        /// records nor re-forces them.
        /// </summary>
        private bool changingStyle;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// When false, ContentsReset leaves text that matches no item as it is.
        /// </summary>
        public bool ContentsCheck
        {
            get;
            set;
        } = true;

        public ComboBoxEx()
        {
			FlatStyle = FlatStyle.Flat;
			// Owner drawing routes every list item through OnDrawItem.
			DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>
        /// While read-only, the style just requested is stored in settedDropDown and the base is
        /// forced back to DropDownList. changingStyle stops that forced change from re-entering this
        /// handler.
        /// </summary>
        protected override void OnDropDownStyleChanged(EventArgs e)
        {
            if (!changingStyle)
            {
                // The previous brush is disposed before each reassignment below; the paint handler
                // fills the arrow strip with it.
                arrowBrush.Dispose();
                if (readonlyflg)
                {
					if (base.DropDownStyle == ComboBoxStyle.DropDown)
					{
						arrowBrush = new SolidBrush(Theme.NormalColor);
					}
					else
					{
						arrowBrush = new SolidBrush(Theme.DarkColor);
						Refresh();
					}
					settedDropDown = base.DropDownStyle;

					this.changingStyle = true;
					base.DropDownStyle = ComboBoxStyle.DropDownList;
					this.changingStyle = false;
                }
                else
                {
					if (base.DropDownStyle == ComboBoxStyle.DropDown)
					{
						arrowBrush = new SolidBrush(Theme.NormalColor);
					}
					else
					{
						arrowBrush = new SolidBrush(Theme.DarkColor);
					}
					settedDropDown = base.DropDownStyle;
                }
            }
            base.OnDropDownStyleChanged(e);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr BeginPaint(HandleRef hWnd, ref PAINTSTRUCT lpPaint);

        [DllImport("user32.dll")]
        private static extern bool EndPaint(HandleRef hWnd, ref PAINTSTRUCT lpPaint);


        [Category("Appearance")]
        public Color BorderColor {
			get => _borderColor;
			set {
				_borderColor = value;
				Invalidate();
			}
		}
        private Color _borderColor = Theme.ForeColor;

        /// <summary>
        /// Used as the line style of all four DrawBorder calls in the paint handler.
        /// </summary>
        [Category("Appearance")]
        public ButtonBorderStyle BorderStyle {
            get => _borderStyle;
            set
            {
                _borderStyle = value;
                Invalidate();
            }
        }
        private ButtonBorderStyle _borderStyle = ButtonBorderStyle.Solid;

        private Brush arrowBrush = new SolidBrush(Color.White);
        private readonly Brush highlightBrush = new SolidBrush(BZStyle.HighlightColor);
        /// <summary>
        /// Style the caller last asked for; the new DropDownStyle getter returns it even while the
        /// base is forced to DropDownList.
        /// </summary>
        private ComboBoxStyle settedDropDown = ComboBoxStyle.DropDown;

        public new ComboBoxStyle DropDownStyle
        {
            get => settedDropDown;
            set
            {
                // While disabled with a stored DropDown, the request goes through the read-only
                // handler and is stored, so the base stays DropDownList.
                if (base.DropDownStyle == ComboBoxStyle.DropDownList && settedDropDown == ComboBoxStyle.DropDown && readonlyflg)
                {
                    OnDropDownStyleChanged(EventArgs.Empty);
                    settedDropDown = value;
                    return;
                }
                // Raises OnDropDownStyleChanged, which records the value; while read-only, a
                // DropDown request is stored there and the base is switched back to DropDownList.
                base.DropDownStyle = value;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // 0x84 is WM_NCHITTEST; answering -1 (HTTRANSPARENT) while disabled makes the box
            // transparent to the mouse, so hover and clicks go to the window beneath.
            if (m.Msg == 0x84 && !Enabled)
            {
                m.Result = (IntPtr)(-1);
            }
            else if (m.Msg == WM_PAINT)
            {
				ForeColor = Enabled ? Theme.TextFont : Theme.ForeColor;

				BorderColor = Theme.NormalColor;

				BackColor = Theme.DarkColor;

				arrowBrush.Dispose();
				// Reads the stored style through the new property, so a box that was DropDown
				// before being disabled keeps the NormalColor arrow strip although its base style
				// is DropDownList.
				if (DropDownStyle == ComboBoxStyle.DropDown)
				{
					arrowBrush = new SolidBrush(Theme.NormalColor);
				}
				else
				{
					arrowBrush = new SolidBrush(Theme.DarkColor);
				}

				// An empty text with items present is replaced by the first item through
				// ContentsReset before drawing.
				if (Items.Count > 0 && Text == "")
				{
					ContentsReset();
				}

				// The native control paints into an off-screen bitmap: its HDC is passed as wParam
				// of a forged WM_PAINT, and the custom arrow, border and text are drawn over that
				// result before a single copy to the screen.
				using (Bitmap bmp = new Bitmap(this.ClientSize.Width, this.ClientSize.Height))
				using (Graphics gtx = Graphics.FromImage(bmp))
				{
					IntPtr hdc = gtx.GetHdc();
					Message msg = Message.Create(m.HWnd, WM_PAINT, hdc, IntPtr.Zero);
					base.WndProc(ref msg);
					gtx.ReleaseHdc();
					//矢印表示領域
					gtx.FillRectangle(arrowBrush, Width - 17, 1, 16, Height - 2);
					// With Width 120 and Height 21 the chevron runs from (107, 9) to (115, 9) to
					// (111, 12), inside the 16-pixel strip starting at x 103; the integer halves
					// round down.
					PointF p1 = new PointF(Width - 13, (Height - 3) / 2);
					PointF p2 = new PointF(Width - 5, (Height - 3) / 2);
					PointF p3 = new PointF(Width - 9, (Height + 3) / 2);
					pth?.Dispose();
					pth = new GraphicsPath();
					pth.AddLine(p1, p2);
					pth.AddLine(p2, p3);
					// Branches on the real base style: in DropDown the edit child shows the text,
					// so only the background is painted, plus a one-pixel highlight divider left
					// of the arrow on hover; DropDownList has no edit child, so the text is drawn
					// here.
					if (base.DropDownStyle == ComboBoxStyle.DropDown)
					{
						if (this.ClientRectangle.Contains(this.PointToClient(Cursor.Position)) && Enabled)//カーソルが乗っているとき
						{
							gtx.SmoothingMode = SmoothingMode.HighQuality;
							using (Brush brush = new SolidBrush(BZStyle.HighlightColor)) gtx.FillPath(brush, pth);
							gtx.SmoothingMode = SmoothingMode.None;
							using (Brush brush = new SolidBrush(BackColor)) gtx.FillRectangle(brush, 1, 1, Width - SystemInformation.HorizontalScrollBarArrowWidth - 2, Height - 2);
							using (Brush brush = new SolidBrush(BZStyle.HighlightColor)) gtx.FillRectangle(brush, Width - SystemInformation.HorizontalScrollBarArrowWidth - 1, 1, 1, Height - 2);
							Rectangle r = new Rectangle(0, 0, this.Width, this.Height);
							ControlPaint.DrawBorder(gtx, r, BZStyle.HighlightColor, _borderStyle);
						}
						else
						{
							gtx.SmoothingMode = SmoothingMode.HighQuality;
							using (Brush brush = new SolidBrush(Theme.ForeColor)) gtx.FillPath(brush, pth);
							gtx.SmoothingMode = SmoothingMode.None;
							using (Brush brush = new SolidBrush(BackColor)) gtx.FillRectangle(brush, 1, 1, Width - SystemInformation.HorizontalScrollBarArrowWidth - 1, Height - 2);
							Rectangle r = new Rectangle(0, 0, Width, Height);
							ControlPaint.DrawBorder(gtx, r, Theme.NormalColor, _borderStyle);
						}
					}
					else
					{
						if (this.ClientRectangle.Contains(this.PointToClient(Cursor.Position)) && Enabled)//カーソルが乗っているとき
						{
							gtx.SmoothingMode = SmoothingMode.HighQuality;
							using (Brush brush = new SolidBrush(BZStyle.HighlightColor)) gtx.FillPath(brush, pth);
							gtx.SmoothingMode = SmoothingMode.None;
							using (Brush brush = new SolidBrush(Theme.NormalColor)) gtx.FillRectangle(brush, 1, 1, Width - SystemInformation.HorizontalScrollBarArrowWidth - 1, Height - 2);
							using (Brush brush = new SolidBrush(BZStyle.HighlightColor)) gtx.FillRectangle(brush, Width - SystemInformation.HorizontalScrollBarArrowWidth - 1, 1, 1, Height - 2);
							Rectangle r = new Rectangle(0, 0, Width, Height);
							ControlPaint.DrawBorder(gtx, r, Theme.NormalColor, _borderStyle);
							gtx.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
							// Text top is Ceiling((Height - font height - 3) / 2): Height 21 with
							// a 12-pixel font gives 3.
							using (Brush brush = new SolidBrush(ForeColor)) gtx.DrawString(Text, Font, brush, new Point(1, (int)Ceiling((Height - Font.GetHeight() - 3) / 2)));
						}
						else
						{
							gtx.SmoothingMode = SmoothingMode.HighQuality;
							using (Brush brush = new SolidBrush(Theme.ForeColor)) gtx.FillPath(brush, pth);
							gtx.SmoothingMode = SmoothingMode.None;
							using (Brush brush = new SolidBrush(BackColor)) gtx.FillRectangle(brush, 1, 1, Width - SystemInformation.HorizontalScrollBarArrowWidth - 1, Height - 2);
							Rectangle r = new Rectangle(0, 0, Width, Height);
							ControlPaint.DrawBorder(gtx, r, Theme.NormalColor, _borderStyle);
							gtx.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
							using (Brush brush = new SolidBrush(ForeColor)) gtx.DrawString(Text, Font, brush, new Point(1, (int)Ceiling((Height - Font.GetHeight() - 3) / 2)));
						}
					}
					// A zero wParam is an ordinary paint, so BeginPaint and EndPaint supply the
					// window DC and validate the update region; without them the region would stay
					// invalid and WM_PAINT would keep arriving. A nonzero wParam is a DC from the
					// sender, drawn on directly.
					if (m.WParam == IntPtr.Zero)
					{
						HandleRef hWnd = new HandleRef(this, m.HWnd);
						PAINTSTRUCT ps = new PAINTSTRUCT();
						using (Graphics g = Graphics.FromHdc(BeginPaint(hWnd, ref ps)))
						{
							g.DrawImage(bmp, 0, 0);
						}
						EndPaint(hWnd, ref ps);
					}
					else
					{
						using (Graphics g = Graphics.FromHdc(m.WParam))
						{
							g.DrawImage(bmp, 0, 0);
						}
					}
				}
			}
			else
			{
				base.WndProc(ref m);
			}
        }

		private void DrawStringB(string s, Font font, Brush brush, Point pt, Graphics g)
		{
			float s2 = Convert.ToSingle(font.SizeInPoints * 1f * (font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style)));
			g.DrawString(s, font, brush, new PointF(pt.X - Convert.ToSingle(font.SizeInPoints * 1f * 0.17), pt.Y - s2));
		}

		/// <summary>
		/// 有効になる時
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			// Enabling restores the held style under the changingStyle guard, which keeps the
			// still-set readonlyflg from forcing DropDownList again; readonlyflg is cleared only
			// afterwards.
			if (Enabled)
			{
				ForeColor = Theme.TextFont;
				if (readonlyflg)
				{
					this.changingStyle = true;
					base.DropDownStyle = settedDropDown;
					this.changingStyle = false;
					readonlyflg = false;
				}
				base.OnEnabledChanged(e);
			}
			else
			{
				ForeColor = Theme.ForeColor;
				// Disabling forces DropDownList under the guard, so settedDropDown keeps DropDown
				// for restoring.
				if (base.DropDownStyle == ComboBoxStyle.DropDown)
				{
					this.changingStyle = true;
					base.DropDownStyle = ComboBoxStyle.DropDownList;
					this.changingStyle = false;
				}
				readonlyflg = true;
				base.OnEnabledChanged(e);
			}
		}

        /// <summary>
        /// フォーカスを失った時
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            focus = false;
            // Leaving the box replaces text that matches no item with the first item.
            ContentsReset();
            base.OnLeave(e);
        }

        /// <summary>
        /// マウスが離れた時
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            focus = false;
            base.OnMouseLeave(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Index -1 has no item to draw, so nothing is painted.
            if (e.Index < 0)
            {
                return;
            }
			e.DrawBackground();

			// The highlight appears only while the list is dropped down.
			if (DroppedDown && (e.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				e.Graphics.FillRectangle(new SolidBrush(Theme.LightColor), e.Bounds);
			}
			else
			{
				e.Graphics.FillRectangle(new SolidBrush(BackColor), e.Bounds);
			}

			e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

			if (DisplayMember == string.Empty)
			{
				e.Graphics.DrawString(Items[e.Index].ToString(), e.Font, new SolidBrush(ForeColor), e.Bounds, StringFormat.GenericDefault);
			}
			else
			{
				// GetItemText reads DisplayMember through the item's property descriptors, so it also
				// finds the columns of data row views.
				e.Graphics.DrawString(GetItemText(Items[e.Index]), e.Font, new SolidBrush(ForeColor), e.Bounds, StringFormat.GenericDefault);
			}

			e.DrawFocusRectangle();
		}

		/// <summary>
		/// Acts only on plain items, with no DisplayMember, and only when ContentsCheck is on: with
		/// items "A" and "B" and Text "C", Text becomes "A"; matching text and empty lists are left
		/// unchanged.
		/// </summary>
		private void ContentsReset()
		{
			if (DisplayMember == string.Empty && ContentsCheck)
			{
				if (Items.Count > 0)
				{
					if (!Items.Cast<object>().Any(item => item.ToString() == Text))
					{
						Text = Items[0].ToString();
					}
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// Brushes and the last arrow path belong to this control and are released only on
			// explicit disposal.
			if (disposing)
			{
				arrowBrush.Dispose();
				highlightBrush.Dispose();
				pth?.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();


		}
		#endregion

		/// <summary>
		/// Mirrors the native PAINTSTRUCT layout that BeginPaint fills through ref: hdc, fErase,
		/// the paint rectangle as four ints, two flags and 32 reserved bytes as eight ints. Each
		/// bool marshals as a 4-byte BOOL, so field order and types must not change.
		/// </summary>
		private struct PAINTSTRUCT
        {
            public readonly IntPtr hdc;
            public readonly bool fErase;
            public readonly int rcPaint_left;
            public readonly int rcPaint_top;
            public readonly int rcPaint_right;
            public readonly int rcPaint_bottom;
            public readonly bool fRestore;
            public readonly bool fIncUpdate;
            public readonly int reserved1;
            public readonly int reserved2;
            public readonly int reserved3;
            public readonly int reserved4;
            public readonly int reserved5;
            public readonly int reserved6;
            public readonly int reserved7;
            public readonly int reserved8;
        }
    }
}
