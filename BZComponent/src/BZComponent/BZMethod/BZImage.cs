using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace BZComponent.BZMethod
{
    public class BZImage
    {
        /// <summary>
        /// Returns a new bitmap and leaves original untouched. An 8bpp indexed source gives an 8bpp
        /// indexed result.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap original, int width, int height, InterpolationMode interpolationMode)
        {
            Bitmap nextFrame, formatted;
            Graphics nextFrameGraphics = null;
            try
            {
                PixelFormat format = original.PixelFormat;

                // GDI+ cannot create a Graphics object on an indexed format, so the drawing is
                // done on a 24bpp surface and converted back afterwards.
                if (original.PixelFormat == PixelFormat.Format8bppIndexed)
                    format = PixelFormat.Format24bppRgb;

                nextFrame = new Bitmap(width, height, format);

                RectangleF destRect = new RectangleF(0, 0, width, height);
                // The half-pixel offset lines sample points up with pixel centres, which stops the
                // scaled image shifting by half a pixel at the edges.
                RectangleF sourceRect = new RectangleF(-0.5f, -0.5f, original.Width, original.Height);

                nextFrameGraphics = Graphics.FromImage(nextFrame);
                // The canvas is cleared to transparent so formats with alpha have no leftover
                // content where the source does not cover.
                nextFrameGraphics.Clear(System.Drawing.Color.Transparent);
                nextFrameGraphics.InterpolationMode = interpolationMode;

                nextFrameGraphics.DrawImage(original, destRect, sourceRect, GraphicsUnit.Pixel);
            }
            finally
            {
                if (nextFrameGraphics != null)
                    nextFrameGraphics.Dispose();
            }

            if (original.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                formatted = new Bitmap(nextFrame.Width, nextFrame.Height, PixelFormat.Format8bppIndexed);
                ColorPalette colorPalette = formatted.Palette;

                for (int i = 0; i < formatted.Palette.Entries.Length; i++)
                {
                    colorPalette.Entries[i] = original.Palette.Entries[i];
                }

                formatted.Palette = colorPalette;

                BitmapData originalData = nextFrame.LockBits(new Rectangle(0, 0, nextFrame.Width, nextFrame.Height), ImageLockMode.ReadWrite, nextFrame.PixelFormat);
                BitmapData newData = formatted.LockBits(new Rectangle(0, 0, formatted.Width, formatted.Height), ImageLockMode.ReadWrite, formatted.PixelFormat);

                int originalBytesPerPixel = 3;
                System.Drawing.Color[] entries = colorPalette.Entries;
                int destinationStride = newData.Stride;
                int originalStride = originalData.Stride;

                unsafe
                {
                    byte* originalScan0 = (byte*)originalData.Scan0;
                    byte* destinationScan0 = (byte*)newData.Scan0;

                    for (int y = 0; y < originalData.Height; y++)
                    {
                        for (int x = 0; x < originalData.Width; x++)
                        {
                            destinationScan0[x + y * destinationStride] = NearestIndex(entries, originalScan0 + x * originalBytesPerPixel + y * originalStride);
                        }
                    }
                }

                formatted.UnlockBits(newData);
                nextFrame.UnlockBits(originalData);

                // The 24bpp intermediate is only needed in this branch, so it is released here. In
                // the other branch it becomes the result.
                nextFrame.Dispose();
            }

            else
            {
                formatted = nextFrame;
            }

            return formatted;
        }

        /// <summary>
        /// The index of the palette colour nearest to the 24bpp pixel at p, which is stored as
        /// blue, green, red.
        /// </summary>
        private static unsafe byte NearestIndex(System.Drawing.Color[] entries, byte* p)
        {
            int best = 0, bestDistance = int.MaxValue;
            for (int i = 0; i < entries.Length; i++)
            {
                int b = entries[i].B - p[0], g = entries[i].G - p[1], r = entries[i].R - p[2];
                int distance = b * b + g * g + r * r;
                if (distance < bestDistance)
                {
                    best = i;
                    bestDistance = distance;
                }
            }
            return (byte)best;
        }

        /// <summary>
        /// This changes img in place and returns the same instance. Every pixel's RGB is replaced
        /// by pal's while its own alpha is kept.
        /// </summary>
        public static Bitmap CorrectColorImage(Bitmap img, System.Drawing.Color pal)
        {
            int red = pal.R;
            int green = pal.G;
            int blue = pal.B;

            for (int i = 0; i < img.Width; i++)
            {
                for (int j = 0; j < img.Height; j++)
                {
                    System.Drawing.Color pixel = img.GetPixel(i, j);
                    int re = Math.Max(0, Math.Min(255, red));
                    int gr = Math.Max(0, Math.Min(255, green));
                    int bl = Math.Max(0, Math.Min(255, blue));
                    img.SetPixel(i, j, System.Drawing.Color.FromArgb(pixel.A, re, gr, bl));
                }
            }
            return img;
        }
    }
}
