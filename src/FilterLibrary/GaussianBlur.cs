/*
 * Blurs an image in place through native code, either all channels or one channel picked by a byte
 * offset. Blur sizes are stored as relative amounts. GetPixelValue converts them to pixel
 * diameters, and a reverse lookup in a fixed spline turns those into standard deviations. Optional
 * Evaluators supply per-row and per-column sizes, which go through the same conversion and are
 * passed to the native routine with the uniform values. The work runs as the base class's in-place
 * callback, and ModifyBoundingRect reports the margin the blur adds.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using PixelFormat = Sony.RaldaVo.TextGen.CoreGraphics.PixelFormat;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class GaussianBlur : StandardFilter
	{
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "GaussianBlur")]
		private static extern bool GaussianBlurNative( IntPtr ptr, int cbScan, int cbPixel, int width, int height, IntPtr ptrTemp, int cbTemp, double dx, double dy, [MarshalAs( UnmanagedType.LPArray )] double[] adx, [MarshalAs( UnmanagedType.LPArray )] double[] ady );

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "GaussianBlurMask")]
		private static extern bool GaussianBlurMaskNative( IntPtr ptr, int cbScan, int cbPixel, int width, int height, IntPtr ptrTemp, int cbTemp, double dx, double dy, double dScale, double dOffset, [MarshalAs(UnmanagedType.LPArray)] double[] adx, [MarshalAs(UnmanagedType.LPArray)] double[] ady );

		double dxBlur;
		double dyBlur;
		/// <summary>
		/// Scale and offset are passed only to the single-channel native routine.
		/// </summary>
		double maskScale = 1.0;
		double maskOffset = 0.0;
		ColorChannel channel = ColorChannel.All;
		/// <summary>
		/// When set, these give blur amounts that vary across the image: vhorz is sampled once per
		/// row and vvert once per column.
		/// </summary>
		Evaluator vhorz;
		Evaluator vvert;
		Spline stddevMap;

		public GaussianBlur()
			: base()
		{
			this.InplaceProcessCore += new InplaceProcessCallback(GaussianBlur_InplaceProcessCore);
			// Each instance builds its own spline.
			stddevMap = buildMap();
		}

		public GaussianBlur(double horz, double vert, ColorChannel channel)
			: this()
		{
			this.dxBlur = horz;
			this.dyBlur = vert;
			this.channel = channel;
		}

		public override StandardFilter Clone()
		{
			GaussianBlur clone = new GaussianBlur(Enabled);
			clone.dxBlur = dxBlur;
			clone.dyBlur = dyBlur;
			clone.channel = channel;
			clone.maskScale = maskScale;
			clone.maskOffset = maskOffset;
			return clone;
		}

		public GaussianBlur(bool enabled)
			: this()
		{
			Enabled = enabled;
		}

		/// <summary>
		/// Catmull-Rom spline through fixed pairs, with keys 0 to 54 and values rising from 0.5 to
		/// 3000; PixelDiameterToStdDev queries it by value.
		/// </summary>
		static Spline buildMap()
		{
			Spline spline = new Spline(Spline.SplineType.CatmullRom);

			spline.AddValue(0.0, 0.5);
			spline.AddValue( 0.75, 3.0 );
			spline.AddValue( 6.0, 25 );
			spline.AddValue( 12.0, 55 );
			spline.AddValue( 18.0, 88 );
			spline.AddValue( 24.0, 127 );
			spline.AddValue( 30.0, 200 );
			spline.AddValue( 36.0, 300 );
			spline.AddValue( 42.0, 445 );
			spline.AddValue( 48.0, 730 );
			spline.AddValue( 51.0, 1200 );
			spline.AddValue( 54.0, 3000 );
			return spline;
		}

		[Number(0.0, 1.0, 0.0, NumberAttribute.InvariantType.None, 100.0)]
		[Display("_Horizontal_blur", 0)]
		public double HorizontalBlur
		{
			get { return dxBlur; }
			set { dxBlur = value; }
		}

		[Display("_Vertical_blur", 1)]
		[Number(0.0, 1.0, 0.0, NumberAttribute.InvariantType.None, 100.0)]
		public double VerticalBlur
		{
			get { return dyBlur; }
			set { dyBlur = value; }
		}

		[Display("Channel", 2, Tags = "Debug")]
		[DefaultValue(ColorChannel.All)]
		public ColorChannel Channel
		{
			get { return channel; }
			set { channel = value; }
		}

		public Evaluator vHorizontalBlur
		{
			get { return vhorz; }
			set { vhorz = value; }
		}

		public Evaluator vVerticalBlur
		{
			get { return vvert; }
			set { vvert = value; }
		}

		[DefaultValue(1.0)]
		public double ChannelBlurScale
		{
			get { return maskScale; }
			set { maskScale = value; }
		}

		[DefaultValue(0.0)]
		public double ChannelBlurOffset
		{
			get { return maskOffset; }
			set { maskOffset = value; }
		}

		bool runtest = false;

		[System.Xml.Serialization.XmlIgnore]
		public bool RunTest
		{
			get { return runtest; }
			set { runtest = value; }
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(GaussianBlur), "_Gaussian_Blur");
		}

		public override RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect)
		{
			RectangleF ret = rect;
			if (Enabled && ExpandBoundingBox)
			{
				double leftRight = GetPixelValue(HorizontalBlur, rect.Width, rect.Height, pixelAspect, false);
				double topBottom = GetPixelValue(VerticalBlur, rect.Height, rect.Height, pixelAspect, true);

				// Each side grows by half the pixel blur plus 6 pixels; a 20-pixel horizontal blur
				// adds 16 on the left and on the right.
				ret.Inflate((float)(leftRight / 2.0 + 6.0), (float)(topBottom / 2.0 + 6.0));
			}
			return Node.MergeBoundingBox(rect, ret);
		}

		public override bool HasEffect
		{
			get
			{
				// effect if either blur > 0
				return (HorizontalBlur > 0 || VerticalBlur > 0);
			}
		}

		// Return StdDev as function of pixel diameter
		public double PixelDiameterToStdDev(double diameter)
		{
			// Half the diameter is looked up, so a 10-pixel diameter queries the spline at 5.
			double radius = diameter / 2.0; // equivalent kernel radius
			return stddevMap.ReverseLookup(radius);
		}

		void GaussianBlur_InplaceProcessCore(ImageLock imageLock, double pixelAspect)
		{
			// Sizes a float scratch line: one value per channel byte when all channels are
			// blurred, one per pixel otherwise. The count is aligned with Macro.alignPow2 and
			// divided by 4 because each PArgbFloat pixel holds four floats; a 100x50 image on all
			// channels needs 20000 values, or 5000 pixels.
			int count = Channel == ColorChannel.All ? imageLock.Width * imageLock.Height * 4 : imageLock.Width * imageLock.Height;
			count = Macro.alignPow2( count, 4 ) / 4;
			using( ImageLock line = ImageManager.Instance.GetImageLock(count, 1, PixelFormat.PArgbFloat) )
			{
				int cbPixel;
				// Only these two premultiplied ARGB formats are handled; any other format throws
				// NotImplementedException.
				switch (imageLock.PixelFormat)
				{
					case PixelFormat.PArgb32bpp:
						cbPixel = 4;
						break;
					case PixelFormat.PArgbFloat:
						cbPixel = 16;
						break;
					default:
						throw new NotImplementedException("unimplemented GaussianBlur format");
				}

				// adx gets one entry per row (Height samples of vhorz over 0..1) and ady one per
				// column; an unset Evaluator passes null.
				double[] adx = vhorz != null ? vhorz.EvaluateRange(0, 1.0, imageLock.Height) : null;
				double[] ady = vvert != null ? vvert.EvaluateRange(0, 1.0, imageLock.Width) : null;

				if (adx != null)
				{
					for (int i = 0; i < adx.Length; i++)
					{
						// Each sample is converted in place from relative amount to pixel diameter
						// to standard deviation, like the uniform values below.
						double dadx = GetPixelValue(adx[i], imageLock.Width, imageLock.Height, pixelAspect, false);
						adx[i] = PixelDiameterToStdDev(dadx);
					}
				}

				if (ady != null)
				{
					for (int i = 0; i < ady.Length; i++)
					{
						double dady = GetPixelValue(ady[i], imageLock.Width, imageLock.Height, pixelAspect, true);
						ady[i] = PixelDiameterToStdDev(dady);
					}
				}

				double stdDevX = PixelDiameterToStdDev(GetPixelValue(HorizontalBlur, imageLock.Width, imageLock.Height, pixelAspect, false));
				double stdDevY = PixelDiameterToStdDev(GetPixelValue(VerticalBlur, imageLock.Width, imageLock.Height, pixelAspect, true));
				
				if (Channel == ColorChannel.All)
				{
					GaussianBlurNative(imageLock.Scan0, imageLock.Stride, cbPixel, imageLock.Width, imageLock.Height, line.Scan0, line.Stride, stdDevX, stdDevY, adx, ady);
				}
				else
				{
					// Adding the channel's integer value to Scan0 points the routine at that
					// channel's byte within each pixel; scale and offset are passed as given.
					GaussianBlurMaskNative(new IntPtr(imageLock.Scan0.ToInt64() + (int)Channel), imageLock.Stride, cbPixel, imageLock.Width, imageLock.Height, line.Scan0, line.Stride, stdDevX, stdDevY, ChannelBlurScale, ChannelBlurOffset, adx, ady);
				}
			}
		}
	}
}
