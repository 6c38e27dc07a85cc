/*
 * Exercises the BZComponent controls and image helpers on real forms. Each test builds controls
 * and often shows them on a host form so handles exist and paint messages run. It then drives them
 * through public properties, protected handlers raised by reflection or raw window messages, and
 * checks colours, visibility, values and pixels. The style is global through BZStyle.SetStyle, so
 * a theme set by one test stays in place for the next. BZImage is tested on bitmaps alone, without
 * a form.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BZComponent;
using BZComponent.BZMethod;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Adds the controls to a 400×300 form, shows it and pumps messages for the default 300 ms,
        /// so handles are created and first paints are done before any assert. The caller owns the
        /// form and disposes it with using, which also disposes the controls on it.
        /// </summary>
        private static Form Host(params Control[] controls)
        {
            Form form = new Form { ClientSize = new Size(400, 300) };
            form.Controls.AddRange(controls);
            form.Show();
            UI.Pump();
            return form;
        }

        [Fact]
        public void ThemeSwitchRecoloursControlsAndMenus()
        {
            ButtonEx button = new ButtonEx();
            DataGridViewEx grid = new DataGridViewEx { Top = 40 };
            using (Host(button, grid))
            {
                // Each tuple is a style with the expected button back colour, grid background and
                // menu drop-down background. Running Light and then Dark checks that a switch
                // replaces colours set by the previous style.
                foreach (var (style, normal, gray, back) in new[] { (Style.Light, Color.FromArgb(222, 222, 235), Color.FromArgb(238, 238, 242), Color.FromArgb(255, 255, 255)), (Style.Dark, Color.FromArgb(65, 65, 67), Color.FromArgb(45, 45, 48), Color.FromArgb(25, 25, 28)) })
                {
                    BZStyle.SetStyle(style);
                    // Refresh repaints both controls after the switch, before their colours are
                    // read.
                    button.Refresh();
                    grid.Refresh();
                    Assert.Equal(normal, button.BackColor);
                    Assert.Equal(gray, grid.BackgroundColor);
                    // A fresh CustomColorTable is made on each pass, so the menu colour is read
                    // for the style just set.
                    Assert.Equal(back, new CustomColorTable().ToolStripDropDownBackground);
                }
            }
        }

        [Fact]
        public void DisabledButtonTintsItsImageAndEnablingRestoresIt()
        {
            // A 4×4 ARGB bitmap with one half-transparent red pixel at (1,1) is enough to see
            // whether tinting changes the colour but keeps the alpha.
            Bitmap image = new Bitmap(4, 4, PixelFormat.Format32bppArgb);
            image.SetPixel(1, 1, Color.FromArgb(128, 255, 0, 0));
            ButtonEx button = new ButtonEx { Image = image };
            button.Enabled = false;
            // The image is read through the base Button type. Its pixel must keep alpha 128 while
            // its colour becomes BZStyle.ForeColor.
            Color tinted = ((Bitmap)((Button)button).Image).GetPixel(1, 1);
            Assert.Equal(128, tinted.A);
            // libgdiplus keeps the pixel premultiplied, which may round a channel by one.
            Assert.InRange(tinted.R + tinted.G + tinted.B, BZStyle.ForeColor.R + BZStyle.ForeColor.G + BZStyle.ForeColor.B - 3, BZStyle.ForeColor.R + BZStyle.ForeColor.G + BZStyle.ForeColor.B);
            // Disabling again keeps the original for enabling.
            button.Enabled = false;
            // Exact equality here shows the untinted pixel, alpha 128 included, comes back
            // unchanged.
            button.Enabled = true;
            Assert.Equal(Color.FromArgb(128, 255, 0, 0), ((Bitmap)((Button)button).Image).GetPixel(1, 1));
            button.Enabled = false;
            // Clearing the image while disabled must leave no tinted copy behind for the base
            // button to hold.
            button.Image = null;
            Assert.Null(((Button)button).Image);
        }

        [Fact]
        public void ComboBoxPutsBackAnItemAndIsReadOnlyWhileDisabled()
        {
            ComboBoxEx combo = new ComboBoxEx();
            combo.Items.AddRange(new object[] { "first", "second" });
            // Counts EnabledChanged, which must be raised exactly once for one change of Enabled.
            int enabledChanges = 0;
            combo.EnabledChanged += (sender, e) => enabledChanges++;
            using (Host(combo))
            {
                // Text that matches no item is replaced on leaving. OnLeave is called directly
                // here, and the combo puts back the item "first".
                combo.Text = "typed";
                UI.Raise(combo, "OnLeave", System.EventArgs.Empty);
                Assert.Equal("first", combo.Text);
                combo.Enabled = false;
                Assert.Equal(1, enabledChanges);
                // While disabled, the base ComboBox is switched to DropDownList. The ComboBoxEx
                // property still reports the style it was given, DropDown.
                Assert.Equal(ComboBoxStyle.DropDownList, ((ComboBox)combo).DropDownStyle);
                Assert.Equal(ComboBoxStyle.DropDown, combo.DropDownStyle);
                // A style set while disabled is kept, and after re-enabling it is the style the
                // base control takes back.
                combo.DropDownStyle = ComboBoxStyle.DropDown;
                Assert.Equal(ComboBoxStyle.DropDown, combo.DropDownStyle);
                combo.Enabled = true;
                Assert.Equal(ComboBoxStyle.DropDown, ((ComboBox)combo).DropDownStyle);

                // A chosen item that is not a string stays chosen.
                combo.Items.Clear();
                // With items 1 and 2 and index 1 chosen, leaving must keep the text "2" rather
                // than fall back to the first item.
                combo.Items.AddRange(new object[] { 1, 2 });
                combo.SelectedIndex = 1;
                UI.Raise(combo, "OnLeave", System.EventArgs.Empty);
                Assert.Equal("2", combo.Text);
            }

            // Rows of a bound table draw their DisplayMember column.
            System.Data.DataTable table = new System.Data.DataTable();
            table.Columns.Add("name");
            table.Rows.Add("bound row");
            // Bound to a DataTable, the items are the table's DataRowView rows, and drawing must
            // show their "name" column.
            ComboBoxEx bound = new ComboBoxEx { DisplayMember = "name", DataSource = table };
            using (Host(bound))
            using (Bitmap canvas = new Bitmap(200, 20))
            using (Graphics g = Graphics.FromImage(canvas))
            {
                // OnDrawItem is raised for item 0 onto a 200×20 bitmap rather than the screen, so
                // the drawn pixels can be read back.
                UI.Raise(bound, "OnDrawItem", new DrawItemEventArgs(g, bound.Font, new Rectangle(0, 0, 200, 20), 0, DrawItemState.None));
                // Some pixel along row 8 must differ from the back colour, showing that text was
                // drawn for the row.
                Assert.Contains(Enumerable.Range(0, 200), x => canvas.GetPixel(x, 8).ToArgb() != bound.BackColor.ToArgb());
            }
        }

        [Fact]
        public void GridFoldsAccordionRowsNumbersParentsAndRunsItsMenu()
        {
            DataGridViewEx grid = new DataGridViewEx { Dock = DockStyle.Fill };
            grid.Columns.Add("item", "Item");
            for (int i = 0; i < 6; i++) grid.Rows.Add("row " + i);
            // Row 0 takes the next two rows, 1 and 2, as its detail rows, and row 4 takes row 5.
            // The assert below shows the groups start folded.
            grid.Rows[0].SetAccordionRows(2);
            grid.Rows[4].SetAccordionRows(1);
            using (Host(grid))
            {
                Assert.Equal(new[] { true, false, false, true, true, false }, new[] { grid.Rows[0].Visible, grid.Rows[1].Visible, grid.Rows[2].Visible, grid.Rows[3].Visible, grid.Rows[4].Visible, grid.Rows[5].Visible });
                // View row numbers count only visible rows, starting from 1. Rows 0, 3 and 4 are
                // the first, second and third visible rows, and the hidden rows 1, 2 and 5 are
                // skipped.
                Assert.Equal(new[] { 1, 2, 3 }, new[] { grid.GetViewRowIndex(0), grid.GetViewRowIndex(3), grid.GetViewRowIndex(4) });
                grid.CurrentCell = grid[0, 0];
                // Double-clicking with the current cell on a parent row unfolds its group, and a
                // second double-click folds it again.
                UI.Raise(grid, "OnDoubleClick", System.EventArgs.Empty);
                Assert.True(grid.Rows[1].Visible && grid.Rows[2].Visible);
                UI.Raise(grid, "OnDoubleClick", System.EventArgs.Empty);
                Assert.False(grid.Rows[1].Visible || grid.Rows[2].Visible);

                // The last group, from the menu and by double-click.
                ToolStripItemCollection menu = grid.ContextMenuStrip.Items;
                // Row 4 is the parent of the last group, whose single detail row 5 sits at the end
                // of the grid.
                grid.CurrentCell = grid[0, 4];
                // Showing the menu refreshes which items are enabled. Item 9, the clear-all entry
                // used below, stays disabled until EnabledAllClear is set.
                grid.ContextMenuStrip.Show(grid, Point.Empty);
                Assert.False(menu[9].Enabled);
                // Items 6 and 7 unfold and fold the group of the current row.
                menu[6].PerformClick();
                Assert.True(grid.Rows[5].Visible);
                grid.ContextMenuStrip.Show(grid, Point.Empty);
                menu[7].PerformClick();
                Assert.False(grid.Rows[5].Visible);
                UI.Raise(grid, "OnDoubleClick", System.EventArgs.Empty);
                Assert.True(grid.Rows[5].Visible);
                UI.Raise(grid, "OnDoubleClick", System.EventArgs.Empty);
                Assert.False(grid.Rows[5].Visible);

                // Item 0 copies. With the current cell on row 4, the clipboard text must contain
                // "row 4".
                menu[0].PerformClick();
                Assert.Contains("row 4", Clipboard.GetText());
                // Item 2 selects every cell: six rows of one column make six, the hidden detail
                // rows included.
                menu[2].PerformClick();
                Assert.Equal(6, grid.SelectedCells.Count);
                grid.EnabledAllClear = true;
                grid.ContextMenuStrip.Show(grid, Point.Empty);
                // With EnabledAllClear set and the menu reopened, item 9 removes every row.
                menu[9].PerformClick();
                Assert.Equal(0, grid.RowCount);
                // On an empty grid, reopening the menu disables the copy, select-all, item 4 and
                // clear-all entries.
                grid.ContextMenuStrip.Show(grid, Point.Empty);
                Assert.False(menu[0].Enabled || menu[2].Enabled || menu[4].Enabled || menu[9].Enabled);
                grid.ContextMenuStrip.Close();

                // Removing a row above a group moves the group up with its rows, removing a detail
                // row keeps the rest of its group, and removing the parent shows its detail rows
                // as ordinary rows.
                for (int i = 0; i < 5; i++) grid.Rows.Add("row " + i);
                // New rows 0 to 4 are added, and row 1 takes rows 2 and 3 as its detail rows.
                grid.Rows[1].SetAccordionRows(2);
                // After row 0 is removed, the parent is row 0 and its details are rows 1 and 2.
                // The parent is not itself an accordion row, and row 2 is still a hidden detail
                // row.
                grid.Rows.RemoveAt(0);
                Assert.Equal(new[] { false, true, false }, new[] { grid.IsAccordionRow(0), grid.IsAccordionRow(2), grid.Rows[2].Visible });
                // Removing detail row 1 leaves the other detail, now row 1, in the group and still
                // hidden.
                grid.Rows.RemoveAt(1);
                Assert.True(grid.IsAccordionRow(1) && !grid.Rows[1].Visible);
                // Removing the parent at row 0 turns its remaining detail row into an ordinary
                // visible row.
                grid.Rows.RemoveAt(0);
                Assert.True(grid.Rows[0].Visible && !grid.IsAccordionRow(0));
            }
        }

        [Fact]
        public void ScrollBarArrowsStepBySmallChangeWithinTheRange()
        {
            // With Maximum 25 and SmallChange 10, two steps down reach 20 and a third stops at 25
            // rather than 30. Three steps up then go to 15, then 5, then stop at 0 rather than -5.
            VScrollBarEx bar = new VScrollBarEx { Height = 100, Maximum = 25, SmallChange = 10 };
            // The arrow panels are private fields, read by reflection so that their OnClick can be
            // raised directly.
            Control up = (Control)typeof(VScrollBarEx).GetField("upButtonPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bar);
            Control down = (Control)typeof(VScrollBarEx).GetField("downButtonPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bar);
            using (Host(bar))
            {
                UI.Click(down);
                UI.Click(down);
                Assert.Equal(20, bar.Value);
                UI.Click(down);
                Assert.Equal(25, bar.Value);
                UI.Click(up);
                UI.Click(up);
                UI.Click(up);
                Assert.Equal(0, bar.Value);
            }
        }

        [Fact]
        public void GhostControlsLetTheHitTestThrough()
        {
            GhostPanel panel = new GhostPanel();
            GhostLabel label = new GhostLabel();
            using (Host(panel, label))
            {
                // UI.Send runs message 0x84 with zero parameters through each control's WndProc,
                // and both controls must set the result to -1.
                Assert.Equal((System.IntPtr)(-1), UI.Send(panel, 0x84, System.IntPtr.Zero, System.IntPtr.Zero));
                Assert.Equal((System.IntPtr)(-1), UI.Send(label, 0x84, System.IntPtr.Zero, System.IntPtr.Zero));
            }
        }

        [Fact]
        public void ResizeKeepsAnIndexedBitmapIndexedAndRecolourKeepsAlpha()
        {
            // Builds an 8bpp indexed 4×4 bitmap with palette entry 1 red and every byte set to
            // index 1. Padding bytes are set too, since the copy covers Stride × 4 bytes.
            Bitmap indexed = new Bitmap(4, 4, PixelFormat.Format8bppIndexed);
            ColorPalette palette = indexed.Palette;
            palette.Entries[0] = Color.Black;
            palette.Entries[1] = Color.FromArgb(255, 0, 0);
            indexed.Palette = palette;
            BitmapData data = indexed.LockBits(new Rectangle(0, 0, 4, 4), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            System.Runtime.InteropServices.Marshal.Copy(Enumerable.Repeat((byte)1, data.Stride * 4).ToArray(), 0, data.Scan0, data.Stride * 4);
            indexed.UnlockBits(data);
            // Nearest-neighbour scaling to 8×6 must keep the indexed format and the same palette
            // index at each pixel.
            Bitmap resized = BZImage.ResizeBitmap(indexed, 8, 6, InterpolationMode.NearestNeighbor);
            Assert.Equal(PixelFormat.Format8bppIndexed, resized.PixelFormat);
            Assert.Equal(new Size(8, 6), resized.Size);
            data = resized.LockBits(new Rectangle(0, 0, 8, 6), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            // Stride*3+4 is the byte of pixel (4,3), with one index per byte in this format, and
            // it must still be 1.
            Assert.Equal(1, System.Runtime.InteropServices.Marshal.ReadByte(data.Scan0, data.Stride * 3 + 4));
            resized.UnlockBits(data);

            Bitmap image = new Bitmap(2, 1, PixelFormat.Format32bppArgb);
            image.SetPixel(0, 0, Color.FromArgb(40, 1, 2, 3));
            image.SetPixel(1, 0, Color.FromArgb(255, 200, 100, 0));
            // Recolouring replaces the red, green and blue of each pixel with (10,20,30) and keeps
            // its alpha, here 40 and 255.
            BZImage.CorrectColorImage(image, Color.FromArgb(10, 20, 30));
            Assert.Equal(Color.FromArgb(40, 10, 20, 30), image.GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(255, 10, 20, 30), image.GetPixel(1, 0));
        }
    }
}
