/*
 * Checks the bitmap extension methods for rotating by flip type and by angle, and for resizing.
 */
using System.Drawing;
using DRAVOLIX.ImageHandling;
using Xunit;

namespace DRAVOLIX.Tests
{
    public class ManipulationTests
    {
        [Fact]
        public void RotatesByFlipTypeAndAngleAndResizes()
        {
            using (Bitmap bmp = Pictures.RedAndBlue(200, 100))
            {
                // The return value is dropped and bmp itself is read next, so this overload must
                // turn the bitmap in place.
                bmp.Rotate(RotateFlipType.Rotate180FlipNone);
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(10, 50).ToArgb());

                // This overload returns a new bitmap; turning the already flipped picture 180
                // degrees brings red back left.
                using (Bitmap turned = bmp.Rotate(180f))
                {
                    Assert.Equal(new Size(200, 100), turned.Size);
                    Assert.Equal(Color.Red.ToArgb(), turned.GetPixel(20, 50).ToArgb());
                }

                using (Bitmap small = bmp.Resize(new Size(50, 20)))
                {
                    Assert.Equal(new Size(50, 20), small.Size);
                    Assert.Equal(Color.Blue.ToArgb(), small.GetPixel(5, 10).ToArgb());
                }
            }
        }
    }
}
