using System.Drawing;

namespace BZComponent
{
    public enum Style
    {
        Light,
        Dark
    }

    public static class BZStyle
    {
        public static void SetStyle(Style style)
        {
            // SetStyle writes the backing field rather than the Design property, so a call that
            // comes from the property setter does not loop back into itself.
            Theme.design = style;
            if (style == Style.Dark)
            {
                // ForeColor is the same in both palettes, and neither branch touches
                // HighlightColor, so switching themes leaves those values alone.
                Theme.TextFont = Color.FromArgb(255, 255, 255);
                Theme.ForeColor = Color.FromArgb(124, 124, 136);
                Theme.LightColor = Color.FromArgb(75, 75, 78);
                Theme.NormalColor = Color.FromArgb(65, 65, 67);
                Theme.GrayColor = Color.FromArgb(45, 45, 48);
                Theme.DarkColor = Color.FromArgb(33, 33, 35);
                Theme.BackColor = Color.FromArgb(25, 25, 28);
            }
            else
            {
                Theme.TextFont = Color.FromArgb(0, 0, 0);
                Theme.ForeColor = Color.FromArgb(124, 124, 136);
                Theme.LightColor = Color.FromArgb(204, 206, 219);
                Theme.NormalColor = Color.FromArgb(222, 222, 235);
                Theme.GrayColor = Color.FromArgb(238, 238, 242);
                Theme.DarkColor = Color.FromArgb(245, 245, 245);
                Theme.BackColor = Color.FromArgb(255, 255, 255);
            }
            // This runs after every colour has been assigned, so anything it reads from Theme sees
            // the complete new palette.
            CustomScrollBar.ScrollBarExRenderer.ColorSet();
        }

        //Color
        public static Color DarkColor => Theme.DarkColor;

        public static Color BackColor => Theme.BackColor;

        public static Color GrayColor => Theme.GrayColor;

        public static Color NormalColor => Theme.NormalColor;

        public static Color LightColor => Theme.LightColor;

        public static Color ForeColor => Theme.ForeColor;

        public static Color TextFont => Theme.TextFont;

        public static Color HighlightColor => Theme.HighlightColor;
    }

    internal static class Theme
    {
        #region Design

        /// <summary>
        /// Setting this reapplies the whole palette through BZStyle.SetStyle, including when the
        /// value does not change.
        /// </summary>
        internal static Style Design
        {
            get
            {
                return design;
            }
            set
            {
                design = value;
                BZStyle.SetStyle(value);
            }
        }

        #endregion

        #region Color

        /// <summary>
        /// These starting values equal the Dark palette, which matches design's default of
        /// Style.Dark, so colours and mode agree before SetStyle is ever called.
        /// </summary>
        internal static Color TextFont = Color.FromArgb(255, 255, 255);
        internal static Color ForeColor = Color.FromArgb(124, 124, 136);

        internal static Color LightColor = Color.FromArgb(75, 75, 78);
        internal static Color NormalColor = Color.FromArgb(65, 65, 67);
        internal static Color GrayColor = Color.FromArgb(45, 45, 48);
        internal static Color DarkColor = Color.FromArgb(33, 33, 35);
        internal static Color BackColor = Color.FromArgb(25, 25, 28);

        /// <summary>
        /// Neither palette branch assigns this, so it keeps the same value in both themes.
        /// </summary>
        internal static Color HighlightColor = Color.FromArgb(0, 122, 204);

        #endregion

        internal static Style design = Style.Dark;
    }
}
