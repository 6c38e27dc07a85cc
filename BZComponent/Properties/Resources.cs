using System.Drawing;

namespace BZComponent.Properties
{
    /// <summary>
    /// The library's embedded images. Calendar.png is a blank placeholder: the original icon art
    /// is missing.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Calendar => new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("BZComponent.Properties.Calendar.png"));
    }
}
