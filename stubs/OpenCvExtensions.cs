// Stand-in for OpenCvSharp.Extensions (BitmapConverter), which is not served: converts between
// System.Drawing bitmaps and Mats for 24 bpp BGR, 32 bpp BGRA and 8 bpp grey, row by row.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static Mat ToMat(this Bitmap src)
        {
            MatType type;
            switch (src.PixelFormat)
            {
                case PixelFormat.Format8bppIndexed: type = MatType.CV_8UC1; break;
                case PixelFormat.Format24bppRgb: type = MatType.CV_8UC3; break;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb: type = MatType.CV_8UC4; break;
                // A 1 bpp indexed bitmap throws here, whereas OpenCvSharp's BitmapConverter also
                // converts that format.
                default: throw new NotSupportedException("Pixel format " + src.PixelFormat);
            }
            Mat mat = new Mat(src.Height, src.Width, type);
            BitmapData data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, src.PixelFormat);
            try
            {
                CopyRows(data.Scan0, data.Stride, mat.Data, (int)mat.Step(), src.Height, src.Width * mat.ElemSize());
            }
            finally
            {
                src.UnlockBits(data);
            }
            return mat;
        }

        public static Bitmap ToBitmap(this Mat src)
        {
            PixelFormat format;
            switch (src.Channels())
            {
                case 1: format = PixelFormat.Format8bppIndexed; break;
                case 3: format = PixelFormat.Format24bppRgb; break;
                case 4: format = PixelFormat.Format32bppArgb; break;
                default: throw new NotSupportedException("Channels " + src.Channels());
            }
            if (src.Depth() != MatType.CV_8U)
            {
                throw new NotSupportedException("Depth " + src.Depth());
            }
            Bitmap bitmap = new Bitmap(src.Width, src.Height, format);
            if (format == PixelFormat.Format8bppIndexed)
            {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                bitmap.Palette = palette;
            }
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly, format);
            try
            {
                CopyRows(src.Data, (int)src.Step(), data.Scan0, data.Stride, src.Height, src.Width * src.ElemSize());
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        private static void CopyRows(IntPtr from, int fromStride, IntPtr to, int toStride, int rows, int rowBytes)
        {
            byte[] row = new byte[rowBytes];
            for (int y = 0; y < rows; y++)
            {
                Marshal.Copy(from + y * fromStride, row, 0, rowBytes);
                Marshal.Copy(row, 0, to + y * toStride, rowBytes);
            }
        }
    }
}
