/*
 * A ProfessionalColorTable whose overridden color slots each return a value from Theme, or from
 * BZStyle for pressed buttons. Each value is read on every access, so a changed palette shows on
 * the next repaint. Most Begin and End pairs are equal, which turns the renderer's gradients into
 * flat fills.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BZComponent
{
    public class CustomColorTable : ProfessionalColorTable
    {

        /// <summary>
        /// Check marks sit on NormalColor and switch to LightColor while pressed or selected.
        /// </summary>
        public override Color CheckBackground { get { return Theme.NormalColor; } }
        public override Color CheckPressedBackground { get { return Theme.LightColor; } }
        public override Color CheckSelectedBackground { get { return Theme.LightColor; } }
        public override Color RaftingContainerGradientBegin { get { return Theme.NormalColor; } }
        public override Color RaftingContainerGradientEnd { get { return Theme.NormalColor; } }
        /// <summary>
        /// Hovered menu items and their borders share NormalColor, so the outline blends into the
        /// fill.
        /// </summary>
        public override Color MenuItemSelected { get { return Theme.NormalColor; } }
        public override Color MenuBorder { get { return Theme.NormalColor; } }
        public override Color MenuItemBorder { get { return Theme.NormalColor; } }
        /// <summary>
        /// Pressed menu items use BackColor at both ends and NormalColor in the middle.
        /// </summary>
        public override Color MenuItemPressedGradientBegin { get { return Theme.BackColor; } }
        public override Color MenuItemPressedGradientEnd { get { return Theme.BackColor; } }
        public override Color MenuItemPressedGradientMiddle { get { return Theme.NormalColor; } }
        public override Color MenuItemSelectedGradientBegin { get { return Theme.NormalColor; } }
        public override Color MenuItemSelectedGradientEnd { get { return Theme.NormalColor; } }
        /// <summary>
        /// The menu strip and all tool strip surfaces below share GrayColor.
        /// </summary>
        public override Color MenuStripGradientBegin { get { return Theme.GrayColor; } }
        public override Color MenuStripGradientEnd { get { return Theme.GrayColor; } }
        /// <summary>
        /// Drop-down bodies and the image margin beside their items share BackColor, so the margin
        /// does not stand out.
        /// </summary>
        public override Color ToolStripDropDownBackground { get { return Theme.BackColor; } }
        public override Color ImageMarginGradientBegin { get { return Theme.BackColor; } }
        public override Color ImageMarginGradientMiddle { get { return Theme.BackColor; } }
        public override Color ImageMarginGradientEnd { get { return Theme.BackColor; } }
        /// <summary>
        /// Separators pair a DarkColor line with a NormalColor line, and DarkColor also outlines
        /// tool strips.
        /// </summary>
        public override Color SeparatorDark { get { return Theme.DarkColor; } }
        public override Color SeparatorLight { get { return Theme.NormalColor; } }
        public override Color ToolStripBorder { get { return Theme.DarkColor; } }
        public override Color ToolStripContentPanelGradientBegin { get { return Theme.GrayColor; } }
        public override Color ToolStripContentPanelGradientEnd { get { return Theme.GrayColor; } }
        public override Color ToolStripPanelGradientBegin { get { return Theme.GrayColor; } }
        public override Color ToolStripPanelGradientEnd { get { return Theme.GrayColor; } }
        public override Color ToolStripGradientBegin { get { return Theme.GrayColor; } }
        public override Color ToolStripGradientEnd { get { return Theme.GrayColor; } }
        public override Color ToolStripGradientMiddle { get { return Theme.GrayColor; } }
        /// <summary>
        /// Grips, button borders and the overflow button all use GrayColor, the same color as the
        /// strip behind them.
        /// </summary>
        public override Color GripDark { get { return Theme.GrayColor; } }
        public override Color GripLight { get { return Theme.GrayColor; } }
        public override Color ButtonPressedBorder { get { return Theme.GrayColor; } }
        public override Color ButtonCheckedHighlight { get { return Theme.GrayColor; } }
        public override Color ButtonSelectedHighlightBorder { get { return Theme.GrayColor; } }
        public override Color ButtonSelectedBorder { get { return Theme.GrayColor; } }
        /// <summary>
        /// A hovered button fills flat with NormalColor.
        /// </summary>
        public override Color ButtonSelectedGradientBegin { get { return Theme.NormalColor; } }
        public override Color ButtonSelectedGradientEnd { get { return Theme.NormalColor; } }
        public override Color ButtonSelectedGradientMiddle { get { return Theme.NormalColor; } }
        public override Color ButtonSelectedHighlight { get { return Theme.NormalColor; } }
        /// <summary>
        /// Pressed buttons take their color from BZStyle rather than Theme, as one flat fill across
        /// all three gradient stops.
        /// </summary>
        public override Color ButtonPressedGradientBegin { get { return BZStyle.HighlightColor; } }
        public override Color ButtonPressedGradientMiddle { get { return BZStyle.HighlightColor; } }
        public override Color ButtonPressedGradientEnd { get { return BZStyle.HighlightColor; } }
        public override Color OverflowButtonGradientBegin { get { return Theme.GrayColor; } }
        public override Color OverflowButtonGradientMiddle { get { return Theme.GrayColor; } }
        public override Color OverflowButtonGradientEnd { get { return Theme.GrayColor; } }
    }
}
