// Stand-in for the AForge.Imaging library, which the package registry does not serve: the
// contrast stretch filter as DRAVOLIX.ImageHandling calls it.
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class ContrastStretch
    {
        /// <summary>
        /// Returns a new bitmap in which red, green and blue are each stretched linearly from that
        /// channel's lowest to its highest value onto 0..255; a flat channel stays as it is.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            return PixelBuffer.Transform(image, pixels =>
            {
                for (int channel = 0; channel < 3; channel++)
                {
                    byte min = 255, max = 0;
                    for (int i = channel; i < pixels.Length; i += 4)
                    {
                        if (pixels[i] < min) min = pixels[i];
                        if (pixels[i] > max) max = pixels[i];
                    }

                    if (max <= min) continue;

                    for (int i = channel; i < pixels.Length; i += 4)
                    {
                        pixels[i] = (byte)((pixels[i] - min) * 255 / (max - min));
                    }
                }
            });
        }
    }
}
