using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using BZComponent;
using BZComponent.BZMethod;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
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
                foreach (var (style, normal, gray, back) in new[] { (Style.Light, Color.FromArgb(222, 222, 235), Color.FromArgb(238, 238, 242), Color.FromArgb(255, 255, 255)), (Style.Dark, Color.FromArgb(65, 65, 67), Color.FromArgb(45, 45, 48), Color.FromArgb(25, 25, 28)) })
                {
                    BZStyle.SetStyle(style);
                    button.Refresh();
                    grid.Refresh();
                    Assert.Equal(normal, button.BackColor);
                    Assert.Equal(gray, grid.BackgroundColor);
                    Assert.Equal(back, new CustomColorTable().ToolStripDropDownBackground);
                }
            }
        }

        [Fact]
        public void DisabledButtonTintsItsImageAndEnablingRestoresIt()
        {
            Bitmap image = new Bitmap(4, 4, PixelFormat.Format32bppArgb);
            image.SetPixel(1, 1, Color.FromArgb(128, 255, 0, 0));
            ButtonEx button = new ButtonEx { Image = image };
            button.Enabled = false;
            Color tinted = ((Bitmap)((Button)button).Image).GetPixel(1, 1);
            Assert.Equal(128, tinted.A);
            // libgdiplus keeps the pixel premultiplied, which may round a channel by one.
            Assert.InRange(tinted.R + tinted.G + tinted.B, BZStyle.ForeColor.R + BZStyle.ForeColor.G + BZStyle.ForeColor.B - 3, BZStyle.ForeColor.R + BZStyle.ForeColor.G + BZStyle.ForeColor.B);
            button.Enabled = true;
            Assert.Equal(Color.FromArgb(128, 255, 0, 0), ((Bitmap)((Button)button).Image).GetPixel(1, 1));
        }

        [Fact]
        public void ComboBoxPutsBackAnItemAndIsReadOnlyWhileDisabled()
        {
            ComboBoxEx combo = new ComboBoxEx();
            combo.Items.AddRange(new object[] { "first", "second" });
            using (Host(combo))
            {
                combo.Text = "typed";
                UI.Raise(combo, "OnLeave", System.EventArgs.Empty);
                Assert.Equal("first", combo.Text);
                combo.Enabled = false;
                Assert.Equal(ComboBoxStyle.DropDownList, ((ComboBox)combo).DropDownStyle);
                Assert.Equal(ComboBoxStyle.DropDown, combo.DropDownStyle);
                combo.Enabled = true;
                Assert.Equal(ComboBoxStyle.DropDown, ((ComboBox)combo).DropDownStyle);
            }
        }

        [Fact]
        public void GridFoldsAccordionRowsNumbersParentsAndRunsItsMenu()
        {
            DataGridViewEx grid = new DataGridViewEx { Dock = DockStyle.Fill };
            grid.Columns.Add("item", "Item");
            for (int i = 0; i < 6; i++) grid.Rows.Add("row " + i);
            grid.Rows[0].SetAccordionRows(2);
            grid.Rows[4].SetAccordionRows(1);
            using (Host(grid))
            {
                Assert.Equal(new[] { true, false, false, true, true, false }, new[] { grid.Rows[0].Visible, grid.Rows[1].Visible, grid.Rows[2].Visible, grid.Rows[3].Visible, grid.Rows[4].Visible, grid.Rows[5].Visible });
                Assert.Equal(new[] { 1, 2, 3 }, new[] { grid.GetViewRowIndex(0), grid.GetViewRowIndex(3), grid.GetViewRowIndex(4) });
                grid.CurrentCell = grid[0, 0];
                UI.Raise(grid, "OnDoubleClick", System.EventArgs.Empty);
                Assert.True(grid.Rows[1].Visible && grid.Rows[2].Visible);
                UI.Raise(grid, "OnDoubleClick", System.EventArgs.Empty);
                Assert.False(grid.Rows[1].Visible || grid.Rows[2].Visible);

                // The last group, from the menu and by double-click.
                ToolStripItemCollection menu = grid.ContextMenuStrip.Items;
                grid.CurrentCell = grid[0, 4];
                grid.ContextMenuStrip.Show(grid, Point.Empty);
                Assert.False(menu[9].Enabled);
                menu[6].PerformClick();
                Assert.True(grid.Rows[5].Visible);
                grid.ContextMenuStrip.Show(grid, Point.Empty);
                menu[7].PerformClick();
                Assert.False(grid.Rows[5].Visible);
                UI.Raise(grid, "OnDoubleClick", System.EventArgs.Empty);
                Assert.True(grid.Rows[5].Visible);
                UI.Raise(grid, "OnDoubleClick", System.EventArgs.Empty);
                Assert.False(grid.Rows[5].Visible);

                menu[0].PerformClick();
                Assert.Contains("row 4", Clipboard.GetText());
                menu[2].PerformClick();
                Assert.Equal(6, grid.SelectedCells.Count);
                grid.EnabledAllClear = true;
                grid.ContextMenuStrip.Show(grid, Point.Empty);
                menu[9].PerformClick();
                Assert.Equal(0, grid.RowCount);
                grid.ContextMenuStrip.Show(grid, Point.Empty);
                Assert.False(menu[0].Enabled || menu[2].Enabled || menu[4].Enabled || menu[9].Enabled);
                grid.ContextMenuStrip.Close();
            }
        }

        [Fact]
        public void ScrollBarArrowsStepBySmallChangeWithinTheRange()
        {
            VScrollBarEx bar = new VScrollBarEx { Height = 100, Maximum = 25, SmallChange = 10 };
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
                Assert.Equal((System.IntPtr)(-1), UI.Send(panel, 0x84, System.IntPtr.Zero, System.IntPtr.Zero));
                Assert.Equal((System.IntPtr)(-1), UI.Send(label, 0x84, System.IntPtr.Zero, System.IntPtr.Zero));
            }
        }

        [Fact]
        public void ResizeKeepsAnIndexedBitmapIndexedAndRecolourKeepsAlpha()
        {
            Bitmap indexed = new Bitmap(4, 4, PixelFormat.Format8bppIndexed);
            Bitmap resized = BZImage.ResizeBitmap(indexed, 8, 6, InterpolationMode.NearestNeighbor);
            Assert.Equal(PixelFormat.Format8bppIndexed, resized.PixelFormat);
            Assert.Equal(new Size(8, 6), resized.Size);

            Bitmap image = new Bitmap(2, 1, PixelFormat.Format32bppArgb);
            image.SetPixel(0, 0, Color.FromArgb(40, 1, 2, 3));
            image.SetPixel(1, 0, Color.FromArgb(255, 200, 100, 0));
            BZImage.CorrectColorImage(image, Color.FromArgb(10, 20, 30));
            Assert.Equal(Color.FromArgb(40, 10, 20, 30), image.GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(255, 10, 20, 30), image.GetPixel(1, 0));
        }
    }
}
