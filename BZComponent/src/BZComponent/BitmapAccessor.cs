using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BZComponent
{
    /// <summary>
    /// Fast pixel access: the bitmap is locked as 32bpp ARGB and copied out once; Dispose writes
    /// the pixels back and unlocks it.
    /// </summary>
    public class BitmapAccessor : IDisposable
    {
        private readonly Bitmap bitmap;
        private readonly BitmapData data;
        private readonly int[] pixels;

        public BitmapAccessor(Bitmap bitmap)
        {
            this.bitmap = bitmap;
            data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            pixels = new int[data.Stride / 4 * data.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
        }

        public int Width => data.Width;

        public int Height => data.Height;

        public Color GetPixel(int x, int y) => Color.FromArgb(pixels[y * data.Stride / 4 + x]);

        public void SetPixel(int x, int y, Color color) => pixels[y * data.Stride / 4 + x] = color.ToArgb();

        public void Dispose()
        {
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bitmap.UnlockBits(data);
        }
    }
}
