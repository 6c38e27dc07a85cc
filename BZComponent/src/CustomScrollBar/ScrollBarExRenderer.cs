using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BZComponent;

namespace CustomScrollBar
{
    /// <summary>
    /// Colours the scroll bars paint with, taken from the current palette by ColorSet.
    /// </summary>
    internal static class ScrollBarExRenderer
    {
        internal static Color BackColor;
        internal static Color ThumbColor;
        internal static Color ArrowColor;

        static ScrollBarExRenderer() => ColorSet();

        internal static void ColorSet()
        {
            BackColor = Theme.NormalColor;
            ThumbColor = Theme.LightColor;
            ArrowColor = Theme.ForeColor;
        }
    }

    public enum ScrollBarOrientation
    {
        Horizontal,
        Vertical
    }

    internal enum ScrollBarArrowButtonState
    {
        /// <summary>
        /// Up states take the values 0 to 4 and Down states 5 to 9. The offset 5 is the number of
        /// ScrollBarState members, so DownPressed = 3 + 5 = 8.
        /// </summary>
        UpNormal = ScrollBarState.Normal + 0x00,
        UpHot = ScrollBarState.Hot + 0x00,
        UpActive = ScrollBarState.Active + 0x00,
        UpPressed = ScrollBarState.Pressed + 0x00,
        UpDisabled = ScrollBarState.Disabled + 0x00,
        DownNormal = ScrollBarState.Normal + 0x05,
        DownHot = ScrollBarState.Hot + 0x05,
        DownActive = ScrollBarState.Active + 0x05,
        DownPressed = ScrollBarState.Pressed + 0x05,
        DownDisabled = ScrollBarState.Disabled + 0x05
    }



    /// <summary>
    /// The member order sets the numbers that ScrollBarArrowButtonState adds to, so reordering
    /// members changes those values.
    /// </summary>
    internal enum ScrollBarState
    {
        Normal,
        Hot,
        Active,
        Pressed,
        Disabled
    }
}
