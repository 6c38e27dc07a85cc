/*
 * Builds one demo window holding a DataGridViewEx with one collapsible group of rows, a date
 * picker, a scroll bar, an enabled and a disabled image button, a ghost label and panel lying over
 * a click-counting button, and a light/dark switch, then runs it. The theme switch changes
 * BZStyle, copies its background to the form and refreshes every child so they pick up the new
 * colours.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BZComponent;

namespace BZComponentExample
{
    /// <summary>
    /// Shows the BZComponent controls that NxInterface's main window does not use.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            MonoSupport.MonoPaintFilter.Register();
            Form form = new Form { Text = "BZComponent", ClientSize = new Size(560, 330), BackColor = BZStyle.BackColor };

            DataGridViewEx grid = new DataGridViewEx { Bounds = new Rectangle(8, 8, 330, 200), EnabledAllClear = true };
            grid.Columns.Add("item", "Item");
            grid.Columns.Add("value", "Value");
            foreach (string[] row in new[] { new[] { "total", "30" }, new[] { "  part 1", "10" }, new[] { "  part 2", "20" }, new[] { "single", "5" }, new[] { "other", "7" } })
                grid.Rows.Add(row);
            // Only row 0 ("total") gets SetAccordionRows, with 2; the two indented "part" rows
            // follow it directly in the grid.
            grid.Rows[0].SetAccordionRows(2);

            DateTimePickerEx picker = new DateTimePickerEx { Bounds = new Rectangle(346, 8, 180, 21) };
            VScrollBarEx scrollBar = new VScrollBarEx { Bounds = new Rectangle(534, 8, 17, 200), Maximum = 100, SmallChange = 10 };

            Bitmap image = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(image))
                g.FillEllipse(new SolidBrush(BZStyle.HighlightColor), 1, 1, 14, 14);
            ButtonEx imageButton = new ButtonEx { Bounds = new Rectangle(346, 40, 180, 28), Text = "image", Image = image, ImageAlign = ContentAlignment.MiddleLeft };
            // The disabled button gets its own clone of the bitmap, so the two buttons do not hold
            // the same Image object.
            ButtonEx disabledButton = new ButtonEx { Bounds = new Rectangle(346, 76, 180, 28), Text = "disabled", Image = (Image)image.Clone(), ImageAlign = ContentAlignment.MiddleLeft };
            disabledButton.Enabled = false;

            // The ghost label and panel lie over the button; clicks pass through to it.
            int clicks = 0;
            ButtonEx under = new ButtonEx { Bounds = new Rectangle(346, 120, 180, 60), Text = "clicks: 0" };
            // clicks is captured by the lambda, so every click bumps the same variable; the third
            // click shows "clicks: 3".
            under.Click += (sender, e) => under.Text = "clicks: " + ++clicks;
            GhostLabel ghostLabel = new GhostLabel { Bounds = new Rectangle(350, 124, 80, 16), Text = "GhostLabel", ForeColor = BZStyle.HighlightColor, BackColor = Color.Transparent };
            GhostPanel ghostPanel = new GhostPanel { Bounds = new Rectangle(350, 150, 60, 24), BackColor = Color.FromArgb(80, BZStyle.HighlightColor) };

            ButtonEx themeButton = new ButtonEx { Bounds = new Rectangle(8, 220, 150, 28), Text = "Light / Dark" };
            themeButton.Click += (sender, e) =>
            {
                // The current theme is read from the background: a red channel above 128 counts as
                // light and switches to Dark, otherwise to Light, so a background with R = 240
                // goes dark.
                BZStyle.SetStyle(BZStyle.BackColor.R > 128 ? Style.Dark : Style.Light);
                form.BackColor = BZStyle.BackColor;
                // The form's own colour is set by hand above, and each child is refreshed so it
                // redraws with the colours SetStyle just set.
                foreach (Control control in form.Controls) control.Refresh();
            };

            form.Controls.AddRange(new Control[] { ghostLabel, ghostPanel, grid, picker, scrollBar, imageButton, disabledButton, under, themeButton });
            // The label and panel overlap under, whose bounds (346,120,180,60) contain both, and
            // BringToFront keeps them drawn above it.
            ghostLabel.BringToFront();
            ghostPanel.BringToFront();
            Application.Run(form);
        }
    }
}
