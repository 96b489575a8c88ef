/*
 * Extension methods convert and edit System.Drawing bitmaps: grayscale and contrast stretching
 * through AForge filters, cropping, rotating, resizing, and converting to and from a WPF
 * ImageSource. Ownership differs by method. Crop, when it actually crops, and GetImageSource
 * dispose the bitmap they are given, so callers must keep only the returned object. Rotate by flip
 * type changes the bitmap in place, while the angle Rotate and Resize leave the input alive beside
 * a new bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DRAVOLIX.ImageHandling
{
	public static class Manipulation
	{
		/// <summary>
		/// Frees the GDI bitmap handle that GetImageSource gets from GetHbitmap; without this call,
		/// each conversion would keep a GDI handle.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);		

		public static Bitmap Grayscale(this Bitmap bitmap)
		{
			// These are the red, green and blue weights; they sum to 1.0, so a white pixel stays
			// at full intensity.
			var filter = new AForge.Imaging.Filters.Grayscale(0.2125, 0.7154, 0.0721);
			return filter.Apply(bitmap);
		}

		public static Bitmap AutoLevel(this Bitmap bitmap)
		{
			var filter = new AForge.Imaging.Filters.ContrastStretch();
			return filter.Apply(bitmap);
		}
		
		public static Bitmap Crop(this Bitmap bitmap, Rectangle cropRectangle)
		{
			// A zero or negative width or height returns the input as is, without disposing it.
			if((cropRectangle.Width <= 0) || (cropRectangle.Height<=0))
			{
				return bitmap;
			}

			var temp = new Bitmap(cropRectangle.Width, cropRectangle.Height);
			using(var g = Graphics.FromImage(temp))
			{
				g.DrawImage(bitmap, new Rectangle(0, 0, temp.Width, temp.Height), cropRectangle, GraphicsUnit.Pixel);
			}
			bitmap.Dispose();
			return temp;
		}

		public static void Rotate(this Bitmap bitmap, RotateFlipType rotateFlip)
		{
			bitmap.RotateFlip(rotateFlip);
		}

		public static Bitmap Rotate(this Bitmap bitmap, float angle)
		{
			var temp = new Bitmap(bitmap.Width, bitmap.Height);

			using (var g = Graphics.FromImage(temp))
			{
				g.TranslateTransform(temp.Width / 2f, temp.Height / 2f);
				g.RotateTransform(angle);
				// Translating to the centre, rotating and translating back turns the image about
				// its middle; the output keeps the input size, so corners that swing outside are
				// cut off.
				g.TranslateTransform(-(float)temp.Width / 2, -(float)temp.Height / 2);
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;

				g.DrawImage(bitmap, new System.Drawing.Point(0, 0));
			}
			return temp;
		}

		public static Bitmap Resize(this Bitmap bitmap, System.Drawing.Size newSize)
		{
			var temp = new Bitmap(newSize.Width, newSize.Height);

			using (var g = Graphics.FromImage(temp))
				g.DrawImage(bitmap,0,0, newSize.Width, newSize.Height);
			
			return temp;
		}

		public static ImageSource GetImageSource(this Bitmap bitmap)
		{
			IntPtr handle = IntPtr.Zero;
			try
			{
				handle = bitmap.GetHbitmap();
				return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty,
					System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height));
			}
			catch(Exception)
			{
				// Any failure returns null; the finally block still runs and disposes the input.
				return null;
			}
			finally
			{
				DeleteObject(handle);
				bitmap.Dispose();
			}
		}

		public static Bitmap GetBitmap(this ImageSource imageSource)
		{
			Bitmap bitmap;
			using (MemoryStream outStream = new MemoryStream())
			{
				BitmapEncoder enc = new BmpBitmapEncoder();
				// The cast throws unless the source is a BitmapSource.
				enc.Frames.Add(BitmapFrame.Create((BitmapSource)imageSource));
				enc.Save(outStream);
				outStream.Flush();
				// Bitmap may read the stream lazily, so the returned Bitmap is a copy that does not
				// depend on the stream disposed here.
				using (var streamBitmap = new System.Drawing.Bitmap(outStream))
					bitmap = new System.Drawing.Bitmap(streamBitmap);
			}
			return bitmap;
		}

	}
}
