using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	public enum PixelFormat
	{
		/// <summary>
		/// Four bytes a pixel, premultiplied, in the order blue, green, red, alpha.
		/// </summary>
		PArgb32bpp,
		/// <summary>
		/// Four floats a pixel, premultiplied, in the same order.
		/// </summary>
		PArgbFloat
	}

	/// <summary>
	/// Channel of a PArgb32bpp pixel; the value is its byte offset in the pixel.
	/// </summary>
	public enum ColorChannel
	{
		Blue = 0,
		Green = 1,
		Red = 2,
		Alpha = 3,
		All = 4
	}

	/// <summary>
	/// One PArgb32bpp pixel as native code reads it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ARGBPACKED
	{
		public byte b;
		public byte g;
		public byte r;
		public byte a;
	}

	/// <summary>
	/// Pixel memory of one image, pinned so that native code and GDI+ can reach it. Disposing it
	/// frees the memory; disposing it again does nothing.
	/// </summary>
	public class ImageLock : IDisposable
	{
		private GCHandle handle;

		internal ImageLock(int width, int height, PixelFormat format)
		{
			Width = width;
			Height = height;
			PixelFormat = format;
			Stride = width * BytesPerPixel(format);
			handle = GCHandle.Alloc(new byte[Stride * height], GCHandleType.Pinned);
		}

		public static int BytesPerPixel(PixelFormat format)
		{
			return format == PixelFormat.PArgb32bpp ? 4 : 16;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public int Stride { get; private set; }
		public PixelFormat PixelFormat { get; private set; }

		public IntPtr Scan0
		{
			get { return handle.AddrOfPinnedObject(); }
		}

		internal byte[] Pixels
		{
			get { return (byte[])handle.Target; }
		}

		public void Dispose()
		{
			if (handle.IsAllocated)
			{
				handle.Free();
			}
		}
	}
}
