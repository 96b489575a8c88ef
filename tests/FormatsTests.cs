/*
 * Checks that the format registry opens a registered picture with full and preview bitmaps,
 * refuses a file whose extension it does not know, and builds its open-dialog filter text, and
 * that a disposed manager reads its file again rather than keeping the old pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DRAVOLIX.Formats;
using DRAVOLIX.Formats.Base;
using Xunit;

namespace DRAVOLIX.Tests
{
    public class FormatsTests
    {
        [Fact]
        public void OpensRegisteredPicturesWithPreviewsAndRefusesOtherFiles()
        {
            string folder = Pictures.NewFolder();
            // The upper-case extension shows that the lookup by extension ignores letter case.
            string path = Path.Combine(folder, "photo.PNG");
            using (Bitmap drawn = Pictures.RedAndBlue(200, 100)) drawn.Save(path, ImageFormat.Png);

            IFormatManager manager = Managers.Instance.GetFromFile(path);

            using (Bitmap full = manager.GetBitmap())
            {
                Assert.Equal(new Size(200, 100), full.Size);
                Assert.Equal(Color.Red.ToArgb(), full.GetPixel(10, 50).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), full.GetPixel(190, 50).ToArgb());
            }
            // Both previews keep the 2:1 shape: the small one is a tenth of 200 by 100, the big
            // one three tenths.
            using (Bitmap preview = manager.GetPreviewBitmap()) Assert.Equal(new Size(20, 10), preview.Size);
            using (Bitmap bigPreview = manager.GetBigPreviewBitmap()) Assert.Equal(new Size(60, 30), bigPreview.Size);

            string text = Path.Combine(folder, "notes.txt");
            File.WriteAllText(text, "not a picture");
            Assert.Throws<InvalidOperationException>(() => Managers.Instance.GetFromFile(text));

            Assert.Equal("Image files|*.jpg; *.bmp; *.png; *.tiff; *.gif", Managers.Instance.GetExtensionList());
        }

        [Fact]
        public void DisposedManagerReloadsItsFileOnTheNextRead()
        {
            string path = Path.Combine(Pictures.NewFolder(), "photo.bmp");
            using (Bitmap drawn = Pictures.RedAndBlue(40, 20)) drawn.Save(path, ImageFormat.Bmp);
            IFormatManager manager = Managers.Instance.GetFromFile(path);

            // The file is rewritten after Dispose, turned round so blue lands on the left; reading
            // blue at (5, 10) proves the bitmap came from the new file.
            manager.Dispose();
            using (Bitmap changed = Pictures.RedAndBlue(40, 20))
            {
                changed.RotateFlip(RotateFlipType.Rotate180FlipNone);
                changed.Save(path, ImageFormat.Bmp);
            }

            using (Bitmap read = manager.GetBitmap())
            {
                Assert.Equal(Color.Blue.ToArgb(), read.GetPixel(5, 10).ToArgb());
            }
        }
    }
}
