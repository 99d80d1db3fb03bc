using System;
using System.Drawing;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	/// <summary>
	/// Makes image locks and bitmaps over them.
	/// </summary>
	public class ImageManager
	{
		private static readonly ImageManager instance = new ImageManager();

		public static ImageManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// A new image, all pixels transparent black.
		/// </summary>
		public ImageLock GetImageLock(int width, int height, PixelFormat format)
		{
			return new ImageLock(width, height, format);
		}

		public ImageLock GetFilledImageLock(int width, int height, PixelFormat format, Color color)
		{
			ImageLock image = GetImageLock(width, height, format);
			Composite.Fill(image, color);
			return image;
		}

		public ImageLock Clone(ImageLock image)
		{
			ImageLock clone = GetImageLock(image.Width, image.Height, image.PixelFormat);
			Buffer.BlockCopy(image.Pixels, 0, clone.Pixels, 0, image.Pixels.Length);
			return clone;
		}

		/// <summary>
		/// A bitmap over the pixels of a PArgb32bpp image: what GDI+ draws on it lands in the image.
		/// Dispose the bitmap before the image.
		/// </summary>
		public Bitmap BitmapFromImageLock(ImageLock image)
		{
			return new Bitmap(image.Width, image.Height, image.Stride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, image.Scan0);
		}
	}
}
