/*
 * Decodes and re-encodes raster image files whose bytes the base class holds. Each Get method
 * decodes ImageData, first reloading it from disk when it is null. It records the decoded image's
 * format in _imageFormat and returns a new Bitmap at full, one-tenth or three-tenths size.
 * SetBitmap encodes a bitmap back into ImageData using that recorded format, so it depends on a
 * Get call having run first. Nothing reaches disk until Save or SaveAs is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using DRAVOLIX.Formats.Base;

namespace DRAVOLIX.Formats
{
    internal class ImageManager : BaseFormatManager
    {
        /// <summary>
        /// Entries carry the leading dot because Path.GetExtension, used by CanHandleFile, returns
        /// it that way.
        /// </summary>
        private List<string> _fileExtensionList = new List<string>
        {
            ".jpg", ".bmp", ".png", ".tiff", ".gif"
        };

        private const double PreviewScale = 0.1;
        private const double BigPreviewScale = 0.3;

        /// <summary>
        /// Set by each Get method from the decoded image and read by SetBitmap; null until a Get
        /// call runs, or when GetFormat finds no match.
        /// </summary>
        private ImageFormat _imageFormat;

        public override List<string> FileExtensionList => _fileExtensionList;

        public override void SetBitmap(Bitmap original)
        {
            using (Bitmap newBitmap = new Bitmap(original))
            using (MemoryStream ms = new MemoryStream())
            {
                // Encodes with the format of the last image read, so a bitmap set after reading a
                // PNG file is stored as PNG bytes.
                newBitmap.Save(ms, _imageFormat);

                ImageData = ms.ToArray();
            }
        }

        public override Bitmap GetBitmap()
        {
            if (ImageData == null) Reload();

            ImageConverter converter = new ImageConverter();
            Image original = (Image)converter.ConvertFrom(ImageData);

            _imageFormat = GetFormat(original);

            Bitmap resultBitmap = new Bitmap(original);

            // The decoded image is released once the returned Bitmap has been built from it.
            original.Dispose();

            return resultBitmap;
        }

        public override Bitmap GetPreviewBitmap()
        {
            if (ImageData == null) Reload();

            ImageConverter converter = new ImageConverter();
            Image original = (Image)converter.ConvertFrom(ImageData);

            _imageFormat = GetFormat(original);

            // Casting truncates; a side that would come out at zero pixels is kept at one.
            Bitmap resultBitmap = new Bitmap(original, new Size(Math.Max(1, (int)(original.Width * PreviewScale)), Math.Max(1, (int)(original.Height * PreviewScale))));

            original.Dispose();

            return resultBitmap;
        }

        public override Bitmap GetBigPreviewBitmap()
        {
            if (ImageData == null) Reload();

            ImageConverter converter = new ImageConverter();
            Image original = (Image)converter.ConvertFrom(ImageData);

            _imageFormat = GetFormat(original);

            // Example: a 1000x750 image gives 300x225, while a 3x3 image truncates to 0x0 and is
            // raised to 1x1.
            Bitmap resultBitmap = new Bitmap(original, new Size(Math.Max(1, (int)(original.Width * BigPreviewScale)), Math.Max(1, (int)(original.Height * BigPreviewScale))));

            original.Dispose();

            return resultBitmap;
        }

        /// <summary>
        /// Compares the image's RawFormat with each listed ImageFormat by equality and returns the
        /// matching static instance; any other format gives null.
        /// </summary>
        private ImageFormat GetFormat(Image image)
        {
            if (ImageFormat.Bmp.Equals(image.RawFormat))
            {
                return ImageFormat.Bmp;
            }

            if (ImageFormat.Emf.Equals(image.RawFormat))
            {
                return ImageFormat.Emf;
            }

            if (ImageFormat.Exif.Equals(image.RawFormat))
            {
                return ImageFormat.Exif;
            }

            if (ImageFormat.Gif.Equals(image.RawFormat))
            {
                return ImageFormat.Gif;
            }

            if (ImageFormat.Icon.Equals(image.RawFormat))
            {
                return ImageFormat.Icon;
            }

            if (ImageFormat.Jpeg.Equals(image.RawFormat))
            {
                return ImageFormat.Jpeg;
            }

            if (ImageFormat.MemoryBmp.Equals(image.RawFormat))
            {
                return ImageFormat.MemoryBmp;
            }

            if (ImageFormat.Png.Equals(image.RawFormat))
            {
                return ImageFormat.Png;
            }

            if (ImageFormat.Tiff.Equals(image.RawFormat))
            {
                return ImageFormat.Tiff;
            }

            if (ImageFormat.Wmf.Equals(image.RawFormat))
            {
                return ImageFormat.Wmf;
            }

            return null;
        }
    }
}
