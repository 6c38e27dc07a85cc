/*
 * Exercises real WinForms windows end to end. The first test clicks the main form's title-bar
 * buttons and checks window state and the maximize button's glyph after each click. The second
 * opens a grid's search form and checks matching, wrap-around, the no-match report and Ctrl+F
 * retargeting.
 */
using System.Linq;
using System.Windows.Forms;
using BZComponent;
using NxInterface;
using Xunit;

namespace Tests
{
    public class WindowTests
    {
        [Fact]
        public void TitleBarButtonsMaximizeRestoreMinimizeAndClose()
        {
            MainForm form = new MainForm();
            form.Show();
            UI.Pump();
            // The maximize glyph's top-left corner is drawn; the restore glyph's is not.
            Assert.Equal(255, ((System.Drawing.Bitmap)form.maxButton.BackgroundImage).GetPixel(10, 10).A);
            UI.Click(form.maxButton);
            UI.Pump();
            Assert.Equal(FormWindowState.Maximized, form.WindowState);
            Assert.Equal(0, ((System.Drawing.Bitmap)form.maxButton.BackgroundImage).GetPixel(10, 10).A);
            UI.Click(form.maxButton);
            UI.Pump();
            Assert.Equal(FormWindowState.Normal, form.WindowState);
            Assert.Equal(255, ((System.Drawing.Bitmap)form.maxButton.BackgroundImage).GetPixel(10, 10).A);
            UI.Click(form.minButton);
            UI.Pump();
            Assert.Equal(FormWindowState.Minimized, form.WindowState);
            UI.Click(form.closeButton);
            // Before IsDisposed is read, the close is given a longer pump with an argument of 100.
            UI.Pump(100);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void SearchFormFindsWrapsAndReportsNoMatch()
        {
            using (Form host = new Form())
            {
                DataGridViewEx grid = new DataGridViewEx { Dock = DockStyle.Fill };
                grid.Columns.Add("name", "Name");
                grid.Columns.Add("kind", "Kind");
                // Rows 0 and 3 contain "apple". The Kind column holds the name length, so banana
                // in row 1 gets "fruit 6".
                foreach (string name in new[] { "apple", "banana", "cherry", "apple pie" })
                    grid.Rows.Add(name, "fruit " + name.Length);
                host.Controls.Add(grid);
                host.Show();
                UI.Pump();
                grid.CurrentCell = grid[0, 0];
                // Context-menu item 4 opens the DGVSearch form, which is then fetched from
                // Application.OpenForms.
                grid.ContextMenuStrip.Items[4].PerformClick();
                DGVSearch search = Application.OpenForms.OfType<DGVSearch>().Single();
                search.SearchText.Text = "apple";
                search.FindButton.PerformClick();
                // The search starts from cell [0,0] and finds the next "apple" in row 3. The
                // following Find runs past the end and wraps back to row 0.
                Assert.Equal(3, grid.CurrentCell.RowIndex);
                search.FindButton.PerformClick();
                Assert.Equal(0, grid.CurrentCell.RowIndex);
                Assert.Equal("先頭から検索しました", search.Status.Text);
                search.SearchText.Text = "kiwi";
                Assert.False(search.FindNext());
                Assert.Contains("見つかりませんでした", search.Status.Text);

                // Ctrl+F in another column points the open form there.
                grid.CurrentCell = grid[1, 0];
                UI.Raise(grid, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.F));
                search.SearchText.Text = "fruit 6";
                search.FindButton.PerformClick();
                // Column 1, row 1 holds banana's "fruit 6", so the search now runs in the new
                // column, and still only one search form is open.
                Assert.Equal(new[] { 1, 1 }, new[] { grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex });
                Assert.Single(Application.OpenForms.OfType<DGVSearch>());
                search.Close();
            }
        }
    }
}
