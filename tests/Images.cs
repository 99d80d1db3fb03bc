using System.Drawing;
using System.Runtime.InteropServices;
using Sony.RaldaVo.TextGen.CoreGraphics;

namespace CoreGraphics.Tests
{
	/// <summary>
	/// Test images and pixel reads.
	/// </summary>
	static class Images
	{
		/// <summary>
		/// Transparent 60x60 image with an opaque square of the colour from (10, 10) to (29, 29).
		/// </summary>
		public static ImageLock Square(Color color)
		{
			ImageLock image = ImageManager.Instance.GetImageLock(60, 60, PixelFormat.PArgb32bpp);
			using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(image))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush brush = new SolidBrush(color))
			{
				g.FillRectangle(brush, 10, 10, 20, 20);
			}
			return image;
		}

		public static ImageLock Filled(Color color, int width = 60, int height = 60)
		{
			return ImageManager.Instance.GetFilledImageLock(width, height, PixelFormat.PArgb32bpp, color);
		}

		public static byte[] Bytes(ImageLock image)
		{
			byte[] bytes = new byte[image.Stride * image.Height];
			Marshal.Copy(image.Scan0, bytes, 0, bytes.Length);
			return bytes;
		}

		/// <summary>
		/// The pixel as premultiplied (A, R, G, B).
		/// </summary>
		public static Color At(ImageLock image, int x, int y)
		{
			byte[] p = new byte[4];
			Marshal.Copy(image.Scan0 + y * image.Stride + x * 4, p, 0, 4);
			return Color.FromArgb(p[3], p[2], p[1], p[0]);
		}

		public static long AlphaSum(ImageLock image)
		{
			byte[] bytes = Bytes(image);
			long sum = 0;
			for (int i = 3; i < bytes.Length; i += 4)
			{
				sum += bytes[i];
			}
			return sum;
		}
	}
}
