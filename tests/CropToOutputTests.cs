/*
 * Tests the crop-to-output steps on real files in fresh temp folders: read through the format
 * registry, crop by margins, filter, then save under a name that avoids files already in the
 * output folder. The other tests cover margins that crop nothing, case-blind naming with a cap on
 * attempts, and the nested error text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DRAVOLIX.Formats;
using DRAVOLIX.Formats.Base;
using DRAVOLIX.ImageHandling;
using DRAVOLIX.WPF.WPFTools;
using Xunit;

namespace DRAVOLIX.Tests
{
    public class CropToOutputTests
    {
        /// <summary>
        /// The steps that VMMainWindow.CropImagesToOutput takes for one picture, in its order.
        /// </summary>
        [Fact]
        public void CropsFiltersAndSavesIntoTheOutputFolderUnderAFreeName()
        {
            string sourcePath = Path.Combine(Pictures.NewFolder(), "photo.bmp");
            using (Bitmap drawn = Pictures.RedAndBlue(200, 100)) drawn.Save(sourcePath, ImageFormat.Bmp);
            // Kept so the last assertion can show that saving into the output folder leaves the
            // source file byte for byte as it was.
            byte[] sourceBytes = File.ReadAllBytes(sourcePath);
            string outputPath = Pictures.NewFolder();
            // Taking "photo.bmp" in the output folder forces the unique name on to "photo
            // (1).bmp".
            File.WriteAllText(Path.Combine(outputPath, "photo.bmp"), "taken");
            var margin = new CropMargin { Left = 25, Right = 25, Top = 10, Bottom = 20 };

            IFormatManager manager = Managers.Instance.GetFromFile(sourcePath);
            Bitmap bmp = manager.GetBitmap();
            Rectangle rec = GeneralTools.ConvertMargintoRectangle(margin, new Size(bmp.Width, bmp.Height));
            bmp = Manipulation.Crop(bmp, rec);
            bmp = Manipulation.Grayscale(bmp);
            bmp = Manipulation.AutoLevel(bmp);
            // The last argument caps how many names are tried; the third test shows that running
            // out throws.
            string fn = GeneralTools.CreateFileWithUniqueName(outputPath, Path.GetFileName(sourcePath), 1024);
            manager.SetBitmap(bmp);
            manager.SaveAs(fn);

            Assert.Equal(Path.Combine(outputPath, "photo (1).bmp"), fn);
            using (var saved = new Bitmap(fn))
            {
                // With these margins the 200 by 100 picture is expected to come out 100 by 70.
                Assert.Equal(new Size(100, 70), saved.Size);
                Assert.Equal(ImageFormat.Bmp, saved.RawFormat);
                // Red turns a lighter grey than blue, and auto-levelling stretches the two greys
                // onto white and black.
                Assert.Equal(Color.White.ToArgb(), saved.GetPixel(10, 35).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), saved.GetPixel(90, 35).ToArgb());
            }
            Assert.Equal(sourceBytes, File.ReadAllBytes(sourcePath));
        }

        [Fact]
        public void MarginsThatMeetLeaveThePictureUncropped()
        {
            // These margins are expected to give Rectangle.Empty, which Crop answers with the very
            // same bitmap object rather than a copy.
            var margin = new CropMargin { Left = 60, Right = 40 };

            Rectangle rec = GeneralTools.ConvertMargintoRectangle(margin, new Size(200, 100));

            Assert.Equal(Rectangle.Empty, rec);
            using (var bmp = new Bitmap(200, 100))
            {
                Assert.Same(bmp, Manipulation.Crop(bmp, rec));
            }
        }

        [Fact]
        public void UniqueNameIgnoresLetterCaseAndGivesUpAfterMaxAttempts()
        {
            string folder = Pictures.NewFolder();
            File.WriteAllText(Path.Combine(folder, "photo.png"), "taken");
            File.WriteAllText(Path.Combine(folder, "photo (1).png"), "taken");

            // On Windows "PHOTO.png" is the same file as "photo.png".
            Assert.Equal(Path.Combine(folder, "PHOTO (2).png"), GeneralTools.CreateFileWithUniqueName(folder, "PHOTO.png"));
            // With a cap of 2 and both "photo.png" and "photo (1).png" taken, no free name is
            // left; Assert.Throws demands exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => GeneralTools.CreateFileWithUniqueName(folder, "photo.png", 2));
        }

        [Fact]
        public void ErrorLogListsOuterThenInnerMessage()
        {
            var error = new Exception("could not save", new IOException("disk full"));

            string text = GeneralTools.GetNestedException(error);

            int outer = text.IndexOf("Error: could not save");
            int inner = text.IndexOf("Error: disk full");
            // The full text is the failure message, so a wrong order shows what was produced.
            Assert.True(outer >= 0 && inner > outer, text);
        }
    }
}
