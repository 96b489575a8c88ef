using System;
using System.Drawing;
using System.IO;

namespace DRAVOLIX.Tests
{
    /// <summary>
    /// Pictures and folders that the tests make for themselves.
    /// </summary>
    internal static class Pictures
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dravolix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Left half red, right half blue.
        /// </summary>
        public static Bitmap RedAndBlue(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
                g.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
            }
            return bitmap;
        }
    }
}
