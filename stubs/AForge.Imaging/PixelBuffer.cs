// Stand-in for the AForge.Imaging library, which the package registry does not serve: the pixel
// access shared by the two filters that DRAVOLIX.ImageHandling calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging.Filters
{
    internal static class PixelBuffer
    {
        /// <summary>
        /// Copies the source into a new 32bpp ARGB bitmap of the same size after edit
        /// has changed its bytes (blue, green, red, alpha per pixel); the source is untouched.
        /// </summary>
        public static Bitmap Transform(Bitmap source, Action<byte[]> edit)
        {
            var area = new Rectangle(0, 0, source.Width, source.Height);

            BitmapData sourceData = source.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] pixels = new byte[sourceData.Stride * sourceData.Height];
            Marshal.Copy(sourceData.Scan0, pixels, 0, pixels.Length);
            source.UnlockBits(sourceData);

            edit(pixels);

            var result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            BitmapData resultData = result.LockBits(area, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pixels, 0, resultData.Scan0, pixels.Length);
            result.UnlockBits(resultData);

            return result;
        }
    }
}
