// Stand-in for the AForge.Imaging library, which the package registry does not serve: the
// greyscale filter as DRAVOLIX.ImageHandling calls it.
using System;
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class Grayscale
    {
        private readonly double _redCoefficient;
        private readonly double _greenCoefficient;
        private readonly double _blueCoefficient;

        public Grayscale(double redCoefficient, double greenCoefficient, double blueCoefficient)
        {
            _redCoefficient = redCoefficient;
            _greenCoefficient = greenCoefficient;
            _blueCoefficient = blueCoefficient;
        }

        /// <summary>
        /// Returns a new bitmap whose every pixel is grey at the weighted sum of its red, green and
        /// blue.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            return PixelBuffer.Transform(image, pixels =>
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    double grey = _blueCoefficient * pixels[i] + _greenCoefficient * pixels[i + 1] + _redCoefficient * pixels[i + 2];
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = (byte)Math.Min(255, grey);
                }
            });
        }
    }
}
