/*
 * A small tool window that searches one column of a DataGridView for a substring. Each press of
 * the find button, or Enter through AcceptButton, moves the grid's current cell to the next
 * visible row after the current one whose value contains the text, wrapping to the top. Status
 * shows a note when the match was reached by wrapping, or when nothing matched. Reset switches the
 * column and clears that note.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BZComponent
{
    /// <summary>
    /// 列検索フォーム: finds, after the current row, the next visible row whose cell in the column
    /// contains the text, wrapping round to the top.
    /// </summary>
    public class DGVSearch : Form
    {
        private readonly DataGridView grid;
        private int columnIndex;
        internal readonly TextBox SearchText = new TextBox();
        internal readonly ButtonEx FindButton = new ButtonEx();
        internal readonly Label Status = new Label();

        public DGVSearch(DataGridView grid, int columnIndex)
        {
            this.grid = grid;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 64);
            BackColor = Theme.BackColor;
            ForeColor = Theme.TextFont;
            SearchText.SetBounds(8, 8, 200, 21);
            SearchText.BackColor = Theme.DarkColor;
            SearchText.ForeColor = Theme.TextFont;
            FindButton.SetBounds(216, 7, 76, 23);
            FindButton.Text = "次を検索";
            FindButton.Click += (sender, args) => FindNext();
            Status.SetBounds(8, 38, 284, 20);
            Controls.AddRange(new Control[] { SearchText, FindButton, Status });
            AcceptButton = FindButton;
            Reset(columnIndex);
        }

        /// <summary>
        /// Points the search at another column.
        /// </summary>
        public void Reset(int columnIndex)
        {
            this.columnIndex = columnIndex;
            Text = "検索: " + grid.Columns[columnIndex].HeaderText;
            Status.Text = "";
        }

        internal bool FindNext()
        {
            // With no current cell start is -1, so the scan begins at row 0.
            int start = grid.CurrentCell == null ? -1 : grid.CurrentCell.RowIndex;
            // n runs from 1 to RowCount, so each row is tried once and the current row last: with
            // 5 rows and the current row 3, the order is 4, 0, 1, 2, 3. Empty search text skips
            // the loop and reports not found.
            for (int n = 1; n <= grid.RowCount && SearchText.Text != ""; n++)
            {
                // Hidden rows and null values are skipped, and the match is case-sensitive, as
                // string.Contains is.
                int row = (start + n) % grid.RowCount;
                object value = grid[columnIndex, row].Value;
                if (grid.Rows[row].Visible && value != null && value.ToString().Contains(SearchText.Text))
                {
                    grid.CurrentCell = grid[columnIndex, row];
                    // row <= start means the match was reached by wrapping, or is the current row
                    // itself; with start 3 and a match in row 1 the note is shown.
                    Status.Text = row <= start ? "先頭から検索しました" : "";
                    return true;
                }
            }
            Status.Text = "「" + SearchText.Text + "」は見つかりませんでした";
            return false;
        }
    }
}
