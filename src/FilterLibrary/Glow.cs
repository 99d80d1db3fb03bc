/*
 * Adds a colored glow around or inside shapes. Process copies the image's alpha into a scratch
 * image and blurs it. It maps the blurred alpha through a 256-entry gradient between transparent
 * and the glow color. For an outer glow it composites the result under the image; for an inner
 * glow it clips the result by the image's alpha and composites it over. ModifyBoundingRect asks a
 * matching GaussianBlur for the margin.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Sony.RaldaVo.TextGen.CoreGraphics.PrimitiveLibrary;
using System.Drawing;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class Glow : StandardFilter
	{
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMap")]
		static extern bool ChannelMapNative( IntPtr ptr, int cbScan, int channel, int width, int height, ARGBPACKED[] lut );
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "MaskMultiply")]
		static extern bool MaskMultiplyNative( IntPtr ptr, int cbScan, IntPtr ptrMask, int cbScanMask, int width, int height, int ixChannel, double maskScale, double maskOffset );

		/// <summary>
		/// Relative blur size, bounded to 0..0.2 by its Number attribute.
		/// </summary>
		private double amount = 0.01;
		private bool innerGlow = false;
		private XmlColorFloat color = XmlColorFloat.FromArgb(255, 252, 255, 19);
		private Gradient gradient = new Gradient();

		public Glow()
		{
		}

		public Glow( bool enabled )
		{
			Enabled = enabled;
		}

		public override StandardFilter Clone()
		{
			Glow clone = new Glow(Enabled);
			clone.amount = amount;
			clone.color = color;
			clone.innerGlow = innerGlow;
			return clone;
		}

		[Number(0.0, 0.2, 0.0, NumberAttribute.InvariantType.None, 500.0)]
		[Display("_Glow_amount", 0)]
		public double Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		[Display("_Glow_color", 1)]
		public XmlColorFloat Color
		{
			get { return color; }
			set { color = value; }
		}

		public bool InnerGlow
		{
			get { return innerGlow; }
			set { innerGlow = value; }
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(Glow), "_Glow");
		}

		public override RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect)
		{
			// The box grows by the blur margin for inner and outer glows alike, then is merged
			// with the original.
			RectangleF ret = rect;
			if (Enabled && ExpandBoundingBox)
			{
				GaussianBlur blur = new GaussianBlur(amount, amount, ColorChannel.All);
				blur.ReferenceScale = ReferenceScale;
				ret = blur.ModifyBoundingRect(ret, pixelAspect);
			}
			return Node.MergeBoundingBox(rect, ret);
		}

		public override ImageLock Process(ImageLock image, double pixelAspect)
		{
			ImageLock ret = image;
			double blurAmount = Amount;
			// A zero blur or a disabled filter returns the image unchanged; otherwise the image is
			// modified in place and returned.
			if (blurAmount > 0.0 && Enabled)
			{
				using (ImageLock imageCopy = ImageManager.Instance.GetImageLock(image.Width, image.Height, PixelFormat.PArgb32bpp))
				{
					Rectangle rectImage = new Rectangle(0, 0,image.Width, image.Height);
					Composite.CopyChannel(imageCopy, ColorChannel.Alpha, 0, 0, image, ColorChannel.Alpha, rectImage);

					// Only the alpha channel is blurred, with channel scale 1 and offset 0 in both
					// branches below.
					GaussianBlur blur = new GaussianBlur(blurAmount, blurAmount, ColorChannel.Alpha);
					blur.ReferenceScale = ReferenceScale;
					ARGBPACKED[] lut = null;

					if (InnerGlow)
					{
						blur.ChannelBlurOffset = 0.0;
						blur.ChannelBlurScale = 1.0;
						Gradient gradientInner = new Gradient();
						// Inner glow: the color is strongest where the blurred value is lowest and
						// fades to transparent at 1; the outer gradient runs the other way.
						gradientInner.AddGradientPoint(0.0, color);
						gradientInner.AddGradientPoint(1.0, XmlColorFloat.FromArgb(0.0f, 0, 0, 0));
						lut = gradientInner.GetLUT(256);
					}
					else
					{
						blur.ChannelBlurOffset = 0.0;
						blur.ChannelBlurScale = 1.0;
						Gradient gradientOuter = new Gradient();
						gradientOuter.AddGradientPoint(0.0, XmlColorFloat.FromArgb( 0.0f, 0, 0, 0));
						gradientOuter.AddGradientPoint(1.0, color);
						lut = gradientOuter.GetLUT(256);
					}
					using (ImageLock imageCopyBlur = blur.Process(imageCopy, pixelAspect))
					{
						// Rewrites the blurred copy through the table, keyed on channel index 3.
						ChannelMapNative(imageCopyBlur.Scan0, imageCopyBlur.Stride, 3, imageCopyBlur.Width, imageCopyBlur.Height, lut);
						if (InnerGlow)
						{
							// As with the inner shadow, the image's alpha clips the inner glow to
							// the inside of the glyphs.
							MaskMultiplyNative(imageCopyBlur.Scan0, imageCopyBlur.Stride, image.Scan0, image.Stride, imageCopyBlur.Width, imageCopyBlur.Height, 3, 1.0, 0.0);
							Composite.Over(image, imageCopyBlur);
						}
						else
						{
							// Drawn beneath the image, so the glow only shows where the image is
							// not opaque.
							Composite.Under(image, imageCopyBlur);
						}
					}
					ret = image;
				}
			}
			return ret;
		}
	}
}
