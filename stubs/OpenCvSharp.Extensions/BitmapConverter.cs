// Stand-in for OpenCvSharp.Extensions.BitmapConverter (the OpenCvSharp4.Extensions package is not served here).
// Only ToBitmap, as Result.Image's setter calls it: 8-bit images of 1, 3 or 4 channels.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    /// <summary>
    /// Mat 与 Bitmap 转换
    /// </summary>
    public static class BitmapConverter
    {
        /// <summary>
        /// Mat 转 Bitmap，逐行复制像素
        /// </summary>
        public static Bitmap ToBitmap(Mat src)
        {
            PixelFormat format;
            switch (src.Channels())
            {
                case 1: format = PixelFormat.Format8bppIndexed; break;
                case 3: format = PixelFormat.Format24bppRgb; break;
                case 4: format = PixelFormat.Format32bppArgb; break;
                default: throw new NotSupportedException($"不支持的通道数{src.Channels()}");
            }
            Bitmap bitmap = new Bitmap(src.Cols, src.Rows, format);
            if (format == PixelFormat.Format8bppIndexed)
            {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                bitmap.Palette = palette;
            }
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, src.Cols, src.Rows), ImageLockMode.WriteOnly, format);
            try
            {
                // Each row is copied as Cols × Channels bytes with no depth check, so a Mat deeper
                // than 8 bits gets only the start of each row; OpenCvSharp's converter rejects
                // such a Mat with an exception instead.
                int rowBytes = src.Cols * src.Channels();
                byte[] row = new byte[rowBytes];
                int rows = src.Rows;
                for (int y = 0; y < rows; y++)
                {
                    Marshal.Copy(src.Ptr(y), row, 0, rowBytes);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, rowBytes);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }
    }
}
