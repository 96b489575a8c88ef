/*
 * Image and file helpers: turning percentage crop margins into a pixel rectangle, choosing a file
 * name that does not yet exist in a folder, and flattening an exception chain into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using DRAVOLIX.ImageHandling;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;

namespace DRAVOLIX.WPF.WPFTools
{
    public static class GeneralTools
    {
        /// <summary>
        /// Margins are percentages of the image size, each truncated to whole pixels; for 1000 x
        /// 800 with Left 10, Right 20, Top 5 and Bottom 5 the result is X 100, Y 40, width 1000 -
        /// 200 - 100 = 700, height 800 - 40 - 40 = 720.
        /// </summary>
        public static Rectangle ConvertMargintoRectangle(CropMargin margin, System.Drawing.Size image)
        {
            double leftMargin = (int)(margin.Left * image.Width / 100d);
            double rightMargin = (int)(margin.Right * image.Width / 100d);
            double topMargin = (int)(margin.Top * image.Height / 100d);
            double bottomMargin = (int)(margin.Bottom * image.Height / 100d);

            double x = leftMargin;
            double width = image.Width - rightMargin - x;
            double y = topMargin;
            double height = image.Height - bottomMargin - y;

            // Margins that meet or overlap on either axis, such as Left 60 with Right 40, leave no
            // area and give Rectangle.Empty.
            if (width <= 0 || height <= 0)
            {
                return Rectangle.Empty;
            }

            return new Rectangle()
            {
                X = (int)x,
                Y = (int)y,
                Width = (int)width,
                Height = (int)height
            };
        }

        /// <summary>
        /// Returns the first free candidate path: "scan.tif", then "scan (1).tif", "scan (2).tif"
        /// and so on up to maxAttempts - 1; the file itself is not written here.
        /// </summary>
        public static string CreateFileWithUniqueName(string folder,
            string fileName, int maxAttempts = 1024)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);

            // The folder is listed once, and candidates are checked against this snapshot,
            // ignoring case as Windows file names do. GetFiles prefixes entries with folder as
            // given, the same form Path.Combine builds below. Throws if the folder does not exist.
            HashSet<string> cache = new HashSet<string>(Directory.GetFiles(folder), StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < maxAttempts; i++)
            {
                string fileWithAttempt =
                    i == 0 ? fileName : String.Format("{0} ({1}){2}", name, i, extension);

                string pathWithAttempt = Path.Combine(folder, fileWithAttempt);

                if (!cache.Contains(pathWithAttempt))
                {
                    return pathWithAttempt;
                }
            }

            // Reached when every candidate is taken; with maxAttempts of 0 this happens at once.
            throw new Exception("Could not create unique filename in "
                + maxAttempts + " attempts");
        }

        public static string GetNestedException(Exception original)
        {
            StringBuilder builder = new StringBuilder();
            // Follows the InnerException chain from the outermost exception inward, writing each
            // message and stack trace followed by a separator line.
            for (Exception e = original; e != null; e = e.InnerException)
            {
                builder.AppendLine("Error: " + e.Message);
                builder.AppendLine("Stack: " + e.StackTrace);
                builder.AppendLine("============================================");
            }
            return builder.ToString();
        }
    }
}
