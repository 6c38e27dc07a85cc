/*
 * Extends the WinForms grid with a context menu addressed by fixed item positions, mouse and key
 * handling that switches selection and edit modes, Theme colours reapplied on every paint, and
 * foldable detail rows. Two parallel lists, indexlist and expandlist, hold the folding state for
 * each row position. SetAccordionRows marks rows as details and hides them. The expand and
 * collapse paths, from the menu items and from double-click, flip row visibility and expandlist,
 * and OnCellPainting reads both lists to colour groups and to number only non-detail rows. The
 * lists are padded to RowCount on demand by the menu opening, IsAccordionRow and the extension
 * methods, and OnRowsRemoved shrinks them in step with the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BZComponent
{
	/// <summary>
	/// プロパティを追加した<see cref="DataGridView"/>クラスを提供します。
	/// </summary>
	public class DataGridViewEx : DataGridView
	{
		/// <summary>
		/// The single search window; OpenSearchForm reuses it while it is not disposed instead of
		/// opening another.
		/// </summary>
		private DGVSearch dgvSearch;
		/// <summary>
		/// True marks a detail row folded under the nearest earlier row that is not a detail row.
		/// Both lists grow at the end, padded with false and 0, lose the positions of removed rows,
		/// and must stay the same length.
		/// </summary>
		internal List<Boolean> indexlist = new List<Boolean>();
		/// <summary>
		/// Zero means collapsed; in an expanded group the parent and each of its detail rows hold
		/// the parent's index plus one, so a parent at row 4 stores 5 and 0 never names a row.
		/// </summary>
		internal List<Int32> expandlist = new List<Int32>();
		/// <summary>
		/// Handlers and CtMOnOpening address items by position (0 copy, 2 select all, 4 search, 6
		/// expand, 7 collapse, 9 clear, with separators between), so adding or moving an item
		/// shifts every one of these indexes.
		/// </summary>
		private ContextMenuStrip CtM = new ContextMenuStrip();
		/// <summary>
		/// Keyed by the row object rather than its position, and filled by SetAccordionRows with
		/// the range it was given.
		/// </summary>
		internal Dictionary<DataGridViewRow, Accordionparameter> AccordionFlag = new Dictionary<DataGridViewRow, Accordionparameter>();

		/// <summary>
		/// 新しいプロパティを追加した<see cref="DataGridViewEx"/>クラスのインスタンスを生成します。
		/// </summary>
		public DataGridViewEx() : base()
		{
			this.DoubleBuffered = true;
			this.DefaultCellStyle.Font = new Font("Consolas", 9);
			this.AutoGenerateColumns = false;			
			this.RowHeadersWidth = 60;

			CtM.RenderMode = ToolStripRenderMode.ManagerRenderMode;
			CtM.Renderer = new ToolStripProfessionalRenderer(new CustomColorTable());
			CtM.Opening += CtMOnOpening;

			this.AllowUserToAddRows = false;
			this.AllowUserToDeleteRows = false;
			this.AllowUserToOrderColumns = false;
			this.AllowUserToResizeColumns = false;
			this.AllowUserToResizeRows = false;
			// Cells stay read-only here; OnMouseDown switches to EditOnEnter on a cell click only
			// when CanEdit is true, and header clicks switch back.
			this.EditMode = DataGridViewEditMode.EditProgrammatically;
			this.DefaultCellStyle.SelectionBackColor = Color.FromArgb(28, 151, 234);
			this.DefaultCellStyle.SelectionForeColor = Color.White;
			this.DefaultCellStyle.Font = new Font(new FontFamily("Consolas"), 9);
			this.Font = new Font(new FontFamily("Consolas"), 9);
			this.ColumnHeadersDefaultCellStyle.Font = new Font(new FontFamily("Consolas"), 9);
			this.RowHeadersDefaultCellStyle.Font = new Font(new FontFamily("Consolas"), 9);
			this.EnableHeadersVisualStyles = false;
			this.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			this.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			CtM.Items.Add("コピー(&C)");
			((ToolStripMenuItem)CtM.Items[0]).Click += delegate (Object sender, EventArgs args)
			{
				// With no rows there is nothing to copy, and a null clipboard result leaves the
				// clipboard as it was.
				if (this.RowCount <= 0)
				{
					return;
				}
				var contentWithHeader = this.GetClipboardContent();
				if (contentWithHeader != null)
				{
					Clipboard.SetDataObject(contentWithHeader);
				}
			};
			CtM.Items.Add("-");
			CtM.Items.Add("全て選択(&A)");
			((ToolStripMenuItem)CtM.Items[2]).Click += delegate (Object sender, EventArgs args)
			{
				if (this.RowCount <= 0)
				{
					return;
				}
				this.SelectAll();
			};
			

			CtM.Items.Add("-");
			CtM.Items.Add("この列から検索(&S)");
			((ToolStripMenuItem)CtM.Items[4]).Click += delegate (Object sender, EventArgs args)
			{
				this.OpenSearchForm();
			};
			CtM.Items.Add("-");
			CtM.Items.Add("展開(&X)");
			((ToolStripMenuItem)CtM.Items[6]).Click += delegate (Object sender, EventArgs args)
			{
				// Expands only a collapsed row whose next row is a detail row; IsAccordionRow
				// gives false past the last row, so the last row never expands.
				if (expandlist[this.CurrentCell.RowIndex] == 0 && this.IsAccordionRow(this.CurrentCell.RowIndex+1))
				{
					expandlist[this.CurrentCell.RowIndex] = this.CurrentCell.RowIndex + 1;
					// Walks the contiguous run of detail rows after the parent, stopping at the
					// first non-detail row or the list end, tagging each with the parent index
					// plus one and showing it.
					for(Int32 i = this.CurrentCell.RowIndex + 1; i < indexlist.Count && indexlist[i] == true; i++)
					{
						expandlist[i] = this.CurrentCell.RowIndex + 1;
						this.Rows[i].Visible = true;
					}
					this.CurrentCell = this[this.CurrentCell.ColumnIndex, this.CurrentCell.RowIndex];
				}
			};
			CtM.Items.Add("折り畳み(&O)");
			((ToolStripMenuItem)CtM.Items[7]).Click += delegate (Object sender, EventArgs args)
			{
				if (expandlist[this.CurrentCell.RowIndex] != 0)
				{
					Int32 i = this.CurrentCell.RowIndex;
					// Steps back to the nearest non-detail row, which is the parent whether the
					// current row is the parent itself or one of its details; the loop stops at
					// row 0.
					for (; i > 0 && indexlist[i] == true; i--) { ; }
					expandlist[i] = 0;
					// The current cell moves to the parent before the details are hidden, so it
					// never sits on a row about to become invisible.
					this.CurrentCell = this[this.CurrentCell.ColumnIndex, i];
					for (Int32 j = i + 1; j < indexlist.Count && indexlist[j] == true; j++)
					{
						expandlist[j] = 0;
						this.Rows[j].Visible = false;
					}
				}
			};
			
			CtM.Items.Add("-");
			CtM.Items.Add("計算結果をクリア(&D)");
			((ToolStripMenuItem)CtM.Items[9]).Click += delegate (Object sender, EventArgs args)
			{
				this.Rows.Clear();
			};

			this.ContextMenuStrip = CtM;
		}

		/// <summary>
		/// Runs on every opening and sets each item's Enabled from the current grid state; with no
		/// rows all six commands are disabled and nothing else is checked.
		/// </summary>
		private void CtMOnOpening(object sender, CancelEventArgs e)
		{
			if (this.RowCount <= 0)
			{
				CtM.Items[0].Enabled = false;
				CtM.Items[2].Enabled = false;
				CtM.Items[4].Enabled = false;
				CtM.Items[6].Enabled = false;
				CtM.Items[7].Enabled = false;
				CtM.Items[9].Enabled = false;
				return;
			}
			// Rows added since the last check get false and 0 entries, so the expandlist lookups
			// below stay in range.
			if (this.RowCount > indexlist.Count)
			{
				indexlist.AddRange(new Boolean[this.RowCount - indexlist.Count]);
				expandlist.AddRange(new Int32[this.RowCount - expandlist.Count]);
			}
			CtM.Items[2].Enabled = true;
			// Clear follows the EnabledAllClear property, not the selection.
			CtM.Items[9].Enabled = EnabledAllClear;
			if (this.GetClipboardContent() != null)
			{
				CtM.Items[0].Enabled = true;
				// Search needs a named column, matching the check in OpenSearchForm.
				if (this.Columns[this.CurrentCell.ColumnIndex].Name == "")
				{
					CtM.Items[4].Enabled = false;
				}
				else
				{
					CtM.Items[4].Enabled = true;
				}
			}
			else
			{
				CtM.Items[0].Enabled = false;
				CtM.Items[4].Enabled = false;
			}
			// Expand needs a collapsed row followed by a detail row; collapse needs any row inside
			// an expanded group, parent or detail, so the two are never enabled together.
			if (expandlist[this.CurrentCell.RowIndex] == 0 && this.IsAccordionRow(this.CurrentCell.RowIndex + 1))
			{
				CtM.Items[6].Enabled = true;
			}
			else
			{
				CtM.Items[6].Enabled = false;
			}
			if (expandlist[this.CurrentCell.RowIndex] != 0)
			{
				CtM.Items[7].Enabled = true;
			}
			else
			{
				CtM.Items[7].Enabled = false;
			}
		}

		/// <summary>
		/// 指定したインデックスの行がアコーディオンの行であるかどうかを判定します。
		/// </summary>
		/// <param name="rindex">判定するインデックスです。</param>
		public Boolean IsAccordionRow(Int32 rindex)
		{
			// Pads the lists, then reads the flag; an index outside the list, such as -1 for a
			// header or RowCount for the row after the last, throws and is swallowed, giving
			// false.
			try
			{
				if (this.RowCount > indexlist.Count)
				{
					indexlist.AddRange(new Boolean[this.RowCount - indexlist.Count]);
					expandlist.AddRange(new Int32[this.RowCount - expandlist.Count]);
				}
				if (indexlist[rindex] == true)
				{
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// indexをコントロール上の番号に変換します。
		/// </summary>
		internal Int32 GetViewRowIndex(Int32 rowindex)
		{
			// Counts the non-detail rows before rowindex starting from one, giving the 1-based
			// number shown in the row header: for flags [false, true, true, false], row 3 gets 1 +
			// 1 = 2.
			Int32 count = 1;
			for (Int32 s = 0; s < rowindex; s++)
			{
				if (this.IsAccordionRow(s) == false)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// ダブルクリックした時の処理です。
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			if (this.CurrentCell == null)
				return;
			// Any row in an expanded group collapses the group back to its parent, while a
			// collapsed parent expands, using the same steps as the collapse and expand menu
			// items.
			if (expandlist[this.CurrentCell.RowIndex] != 0)
			{
				Int32 i = this.CurrentCell.RowIndex;
				for (; i > 0 && indexlist[i] == true; i--) { ; }
				this.CurrentCell = this[this.CurrentCell.ColumnIndex, i];
				expandlist[i] = 0;
				for (Int32 j = i + 1; j < indexlist.Count && indexlist[j] == true; j++)
				{
					expandlist[j] = 0;
					this.Rows[j].Visible = false;
				}
			}
			else if (expandlist[this.CurrentCell.RowIndex] == 0 && this.IsAccordionRow(this.CurrentCell.RowIndex + 1))
			{
				expandlist[this.CurrentCell.RowIndex] = this.CurrentCell.RowIndex + 1;
				for (Int32 i = this.CurrentCell.RowIndex + 1; i < indexlist.Count && indexlist[i] == true; i++)
				{
					expandlist[i] = this.CurrentCell.RowIndex + 1;
					this.Rows[i].Visible = true;
				}
				this.CurrentCell = this[this.CurrentCell.ColumnIndex, this.CurrentCell.RowIndex];
			}
			base.OnDoubleClick(e);
		}

		/// <summary>
		/// キーを押下したときの処理です。
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Switches to cell selection before the base handler sees the key, so selecting all
			// selects cells even after a header click left row or column selection on.
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
			{
				this.SelectionMode = DataGridViewSelectionMode.CellSelect;
			}
			if (e.Modifiers == Keys.Control && e.KeyCode == Keys.F)
			{
				this.OpenSearchForm();
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// リストが削除されたときの処理です。
		/// </summary>
		protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
		{
			// Removing a parent turns the detail rows after it into ordinary, shown rows. The
			// removed positions then leave both lists, so the flags of later rows move up with
			// their rows, and a stored parent index after them drops by the rows removed.
			for (Int32 j = e.RowIndex; j < e.RowIndex + e.RowCount; j++)
			{
				// The grid has already dropped the rows, but the lists still hold the old
				// positions, so j and j + 1 index the removed rows and whatever followed them.
				if(j + 1 >= this.indexlist.Count)
				{
					break;
				}
				// A removed non-detail row followed by a detail row is a parent whose details
				// become ordinary rows.
				if(indexlist[j] == false && indexlist[j + 1] == true)
				{
					expandlist[j] = 0;
					for (Int32 i = j + 1; indexlist.Count > i && indexlist[i] == true; i++)
					{
						indexlist[i] = false;
						expandlist[i] = 0;
						// Rows after the removed range already sit RowCount positions earlier in
						// the grid, hence i - e.RowCount; detail rows inside the range are gone
						// and need no visibility change.
						if (i >= e.RowIndex + e.RowCount) this.Rows[i - e.RowCount].Visible = true;
					}
				}
			}
			if (e.RowIndex < indexlist.Count)
			{
				// Min keeps the removal inside the lists when they were shorter than the grid.
				indexlist.RemoveRange(e.RowIndex, Math.Min(e.RowCount, indexlist.Count - e.RowIndex));
				expandlist.RemoveRange(e.RowIndex, Math.Min(e.RowCount, expandlist.Count - e.RowIndex));
			}
			for (Int32 k = 0; k < expandlist.Count; k++)
			{
				// Example: removing rows 0 and 1 turns a stored 5 (parent at 4) into 3 (parent now
				// at 2); values at or below RowIndex + RowCount stay as they are.
				if (expandlist[k] > e.RowIndex + e.RowCount) expandlist[k] -= e.RowCount;
			}
			base.OnRowsRemoved(e);
		}

		/// <summary>
		/// セルを描画するときの処理です。
		/// </summary>
		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			// アコーディオン行の背景色を変更
			if (e.ColumnIndex >= 0)
			{ 
				// Detail rows and parents (a non-detail row followed by a detail row) get group
				// colours; all other rows keep the default style.
				if (this.IsAccordionRow(e.RowIndex) || !this.IsAccordionRow(e.RowIndex) && this.IsAccordionRow(e.RowIndex + 1))
				{
					// An expanded group takes one of two colours by the parity of its parent's
					// header number, so neighbouring expanded groups alternate; a collapsed parent
					// gets a third colour.
					if (expandlist[e.RowIndex] != 0)
					{
						// expandlist holds the parent index plus one, hence the - 1: a parent at
						// row 3 numbered 2 is even and takes the first colour.
						if ((this.GetViewRowIndex(expandlist[e.RowIndex] - 1) & 1) == 0)
						{
							// Each colour has a dark and a light variant chosen by Theme.Design.
							if (Theme.Design == Style.Dark)
							{
								e.CellStyle.BackColor = Color.FromArgb(169, 90, 26);
							}
							else
							{
								e.CellStyle.BackColor = Color.FromArgb(233, 255, 255);
								
							}
						}
						else
						{
							if (Theme.Design == Style.Dark)
							{
								e.CellStyle.BackColor = Color.FromArgb(74, 102, 64);
							}
							else
							{
								e.CellStyle.BackColor = Color.FromArgb(255, 233, 255);
							}
						}
					}
					else
					{
						if (Theme.Design == Style.Dark)
						{
							e.CellStyle.BackColor = Color.FromArgb(119, 129, 134);
						}
						else
						{
							e.CellStyle.BackColor = Color.FromArgb(255, 255, 220);
						}
					}
				}
			}
			// 列選択時文字色が青くなるのを修正
			if (e.RowIndex < 0 && e.ColumnIndex >= 0 && this.Columns[e.ColumnIndex].Selected)
			{
				e.CellStyle.ForeColor = Color.White;
			}

			// 行選択時文字色が青くなるのを修正
			if (e.ColumnIndex < 0 && e.RowIndex >= 0 && this.Rows[e.RowIndex].Selected)
			{
				e.CellStyle.ForeColor = Color.White;
			}

			// インデックス列の表記を修正
			if (this.IsAccordionRow(e.RowIndex) == false && e.ColumnIndex < 0 && e.RowIndex >= 0)
			{
				// Non-detail rows get the full base painting and then their view number drawn over
				// it, right-aligned and inset 5 pixels, so flags [false, true, false] show 1 and 2
				// on rows 0 and 2.
				e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
				Rectangle content = e.CellBounds;
				content.Inflate(-5, 0);
				TextRenderer.DrawText(e.Graphics, this.GetViewRowIndex(e.RowIndex).ToString(), e.CellStyle.Font, content, e.CellStyle.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
				
				// Marking the event handled stops the default header painting from running over
				// the number.
				e.Handled = true;

			}
		}

		private void OpenSearchForm()
		{
			// No window opens without rows, without a current cell, or for an unnamed column.
			if (this.RowCount <= 0)
			{
				return;
			}
			if (this.CurrentCell == null)
			{
				return;
			}
			if (this.Columns[this.CurrentCell.ColumnIndex].Name == "")
			{
				return;
			}
			// An open window is retargeted to the current column and focused rather than
			// duplicated.
			if (dgvSearch != null && dgvSearch.IsDisposed == false)
			{
				dgvSearch.Reset(this.CurrentCell.ColumnIndex);
				dgvSearch.Focus();
				return;
			}
			// Climbs to the top-most ancestor and centres the new window over it; for a top-level
			// form Left and Top are screen coordinates, as a manually positioned form needs.
			Control control = this;
			while (control.Parent != null)
			{
				control = control.Parent;
			}
			Console.WriteLine(control.Name);
			this.dgvSearch = new DGVSearch(this, this.CurrentCell.ColumnIndex);
			this.dgvSearch.StartPosition = FormStartPosition.Manual;
			this.dgvSearch.Location = new Point(control.Left + control.Width / 2 - this.dgvSearch.Width / 2, control.Top + control.Height / 2 - this.dgvSearch.Height / 2);
			this.dgvSearch.Show();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			try
			{
				// The header branches set the selection mode and leave editing before the base
				// handler runs, so the click acts in the matching mode; any exception in the
				// switch is swallowed and base handling still runs.
				DataGridView.HitTestInfo hti = HitTest(e.X, e.Y);
				switch (hti.Type)
				{
					// 左上のセルを左クリ・右クリした時のハンドリング
					case DataGridViewHitTestType.TopLeftHeader:
						if (this.EditMode != DataGridViewEditMode.EditProgrammatically)
						{
							this.EditMode = DataGridViewEditMode.EditProgrammatically;
							this.EndEdit();
						}
						if (this.SelectionMode != DataGridViewSelectionMode.CellSelect)
						{
							this.SelectionMode = DataGridViewSelectionMode.CellSelect;
						}
						if (e.Button == MouseButtons.Right)
						{
							this.SelectAll();
						}
						break;
					// 列ヘッダーを左クリ・右クリした時のハンドリング
					case DataGridViewHitTestType.ColumnHeader:
						if (this.EditMode != DataGridViewEditMode.EditProgrammatically)
						{
							this.EditMode = DataGridViewEditMode.EditProgrammatically;
							this.EndEdit();
						}
						if (this.SelectionMode != DataGridViewSelectionMode.ColumnHeaderSelect)
						{
							this.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
						}
						if (e.Button == MouseButtons.Right && this.Columns[hti.ColumnIndex].Selected == false)
						{
							this.ClearSelection();
							try
							{
								// A column-header hit reports row -1, so row 0 is used; with no
								// rows the indexer throws and only the column gets selected.
								this.CurrentCell = this[hti.ColumnIndex, Math.Max(0, hti.RowIndex)];
							}
							catch
							{
							}
							this.Columns[hti.ColumnIndex].Selected = true;
						}
						break;
					// 行ヘッダーを左クリ・右クリした時のハンドリング
					case DataGridViewHitTestType.RowHeader:
						if (this.EditMode != DataGridViewEditMode.EditProgrammatically)
						{
							this.EditMode = DataGridViewEditMode.EditProgrammatically;
							this.EndEdit();
						}
						if (this.SelectionMode != DataGridViewSelectionMode.RowHeaderSelect)
						{
							this.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
						}
						if ((e.Button == MouseButtons.Right) && (this.Rows[hti.RowIndex].Selected == false))
						{
							this.ClearSelection();
							try
							{
								// A row header hit reports column -1, so column 0 is used.
								this.CurrentCell = this[Math.Max(0, hti.ColumnIndex), hti.RowIndex];
							}
							catch
							{
							}
							this.Rows[hti.RowIndex].Selected = true;
						}
						break;
					// セルを右クリしたとき
					case DataGridViewHitTestType.Cell:
						// A right-click on an unselected cell makes it the sole selection and the
						// current cell, so the context menu acts on it; with CanEdit the grid also
						// switches to EditOnEnter.
						if (e.Button == MouseButtons.Right && this[hti.ColumnIndex, hti.RowIndex].Selected == false)
						{
							if (this.EditMode == DataGridViewEditMode.EditProgrammatically && CanEdit)
							{
								this.EditMode = DataGridViewEditMode.EditOnEnter;
							}
							this.ClearSelection();
							try
							{
								this.CurrentCell = this[hti.ColumnIndex, hti.RowIndex];
							}
							catch
							{
							}
							this[hti.ColumnIndex, hti.RowIndex].Selected = true;
						}
						else if (e.Button == MouseButtons.Left && this.EditMode == DataGridViewEditMode.EditProgrammatically && CanEdit)
						{
							this.EditMode = DataGridViewEditMode.EditOnEnter;
						}
						break;
				}
			}
			catch
			{
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// 編集可能であるかどうかを取得または設定します。
		/// </summary>
		public Boolean CanEdit { get; set; }
		
		/// <summary>
		/// 右クリックメニューの全クリアが有効であるかどうかを取得または設定します。
		/// </summary>
		public Boolean EnabledAllClear { get; set; }

		/// <summary>
		/// Windowsメッセージを受け取ったとき実行される処理です。
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// 0x000F is the paint message: Theme colours are reapplied just before each paint, so
			// a theme change shows on the next repaint without being pushed into the grid.
			if (m.Msg == 0x000F)
			{
				this.ColumnHeadersDefaultCellStyle.BackColor = Theme.NormalColor;
				this.ColumnHeadersDefaultCellStyle.ForeColor = Theme.TextFont;
				this.RowHeadersDefaultCellStyle.BackColor = Theme.NormalColor;
				this.RowHeadersDefaultCellStyle.ForeColor = Theme.TextFont;
				this.DefaultCellStyle.ForeColor = Theme.TextFont;
				this.DefaultCellStyle.BackColor = Theme.LightColor;
				this.GridColor = Theme.BackColor;
				this.BackgroundColor = Theme.GrayColor;
				this.CtM.ForeColor = Theme.TextFont;
				// Alternate rows use the channel-wise mean of LightColor and ForeColor; for
				// example, red values 240 and 40 give 140.
				this.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb((Theme.LightColor.R + Theme.ForeColor.R) / 2, (Theme.LightColor.G + Theme.ForeColor.G) / 2, (Theme.LightColor.B + Theme.ForeColor.B) / 2);
			}
			base.WndProc(ref m);
		}

		internal class Accordionparameter
		{
			/// <summary>
			/// The range last given to SetAccordionRows for the row that keys this entry.
			/// </summary>
			internal Int32 Count;

			public Accordionparameter()
			{ }
		}
	}

	/// <summary>
	/// DataGridViewクラスの拡張メソッドです。
	/// </summary>
	public static class DataGridViewCellExtensions
	{
		/// <summary>
		/// アコーディオンの行を生成します。
		/// </summary>
		public static void SetAccordionRows(this DataGridViewRow dgvr, Int32 range)
		{
			// Any failure, such as a grid that is not a DataGridViewEx or a range past the last
			// row, is swallowed; rows handled before the failure stay hidden and flagged.
			try
			{
				DataGridViewEx dgv = (DataGridViewEx)dgvr.DataGridView;
				dgv.AccordionFlag[dgvr] = new DataGridViewEx.Accordionparameter();
				dgv.AccordionFlag[dgvr].Count = range;
				if (dgv.RowCount > dgv.indexlist.Count)
				{
					dgv.indexlist.AddRange(new Boolean[dgv.RowCount - dgv.indexlist.Count]);
					dgv.expandlist.AddRange(new Int32[dgv.RowCount - dgv.expandlist.Count]);
				}
				// Hides and flags the range rows after the parent, so a parent at row 3 with range
				// 2 marks rows 4 and 5; the parent itself stays unflagged and expandlist is left
				// as it is.
				for (Int32 i = dgvr.Index + 1; i <= dgvr.Index + range; i++)
				{
					dgv.Rows[i].Visible = false;
					dgv.indexlist[i] = true;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// 対象の行がアコーディオンの行であるかどうかを判定します。
		/// </summary>
		public static Boolean IsAccordionRow(this DataGridViewRow dgvr)
		{
			// Same lookup as the grid's IsAccordionRow but taken from a row; a null grid, a failed
			// cast or index -1 ends in the catch and yields false.
			try
			{
				Int32 rindex = dgvr.Index;
				DataGridViewEx dgv = (DataGridViewEx)dgvr.DataGridView;
				if (dgv.RowCount > dgv.indexlist.Count)
				{
					dgv.indexlist.AddRange(new Boolean[dgv.RowCount - dgv.indexlist.Count]);
					dgv.expandlist.AddRange(new Int32[dgv.RowCount - dgv.expandlist.Count]);
				}
				if (dgv.indexlist[rindex] == true)
				{
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
