/*
 * Adds a tinted light based on image intensity. FillLight_ProcessCore is registered as the base
 * class's ProcessCore callback. It desaturates the source into a gray mask, remaps the mask
 * through a three-point curve tinted by a colorize matrix, and softens it with a Gaussian blur. It
 * then adds the mask onto a clone of the source.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class FillLight : StandardFilter
	{
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMap")]
		static extern bool ChannelMapNative( IntPtr ptr, int cbScan, int channel, int width, int height, ARGBPACKED[] lut );
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "Lut")]
		static extern bool LutNative( IntPtr ptr, int cbScan, int width, int height, ARGBPACKED[] lut );

		/// <summary>
		/// The add weight is strength × maxstrength, so it reaches at most 0.5; Strength 0.5 gives
		/// 0.25.
		/// </summary>
		double strength = 0.5;
		double maxstrength = 0.5;
		/// <summary>
		/// bias moves the curve's middle point around midpoint by up to biasRange: bias -1, 0 and 1
		/// give positions 0.17, 0.25 and 0.33.
		/// </summary>
		double bias;
		double biasRange = 0.08;
		double midpoint = 0.25;
		/// <summary>
		/// Scales Correction into the colorize amount, so Correction 1 gives 0.10.
		/// </summary>
		double correctionRange = 0.10;
		double softness;
		double hue;
		double correction;
		bool maskonly;

		[Display("_Strength", 0 )]
		[Number(0.0, 1.0, 0.5, NumberAttribute.InvariantType.None, 100.0)]
		public double Strength
		{
			get { return strength; }
			set { strength = value; }
		}

		[Number(-1.0, 1.0, 0.0, NumberAttribute.InvariantType.None, 100.0, NumberAttribute.NumericCategory.None)]
		[Display("_Bias", 1)]
		public double Bias
		{
			get { return bias; }
			set { bias = value; }
		}

		[Display("_Softness", 2)]
		[Number(0, 0.2, 0, NumberAttribute.InvariantType.None, 500)]
		public double Softness
		{
			get { return softness; }
			set { softness = value; }
		}

		[Display("_Tint", 2)]
		[Number(0.0, 1.0, 0, NumberAttribute.InvariantType.None, 100.0)]
		public double Correction
		{
			get { return correction; }
			set { correction = value; }
		}

		[Display("_Hue", 0)]
		[Number(0.0, 1.0, 0.0, NumberAttribute.InvariantType.None, 360.0, NumberAttribute.NumericCategory.Angle)]
		public double Hue
		{
			get { return hue; }
			set { hue = value; }
		}

		[Display("Mask only", 2, Tags = "Debug")]
		public bool MaskOnly
		{
			get { return maskonly; }
			set { maskonly = value; }
		}

		public FillLight()
		{
			base.ProcessCore += new ProcessCallback(FillLight_ProcessCore);
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(FillLight), "_Fill_Light");
		}

		ImageLock FillLight_ProcessCore(ImageLock imageSrc, double pixelAspect)
		{
			// The source lock itself is not written; a positive strength returns a new lock.
			ImageLock ret = imageSrc;
			if (strength > 0.0)
			{
				// make a copy of the original image
				ImageLock dst = ImageManager.Instance.Clone(imageSrc);

				// create grayscale map of image intensity
				Desaturate desaturate = new Desaturate();
				ImageLock mask = desaturate.Process(imageSrc, pixelAspect);

				// make a curve
				Curve curve = new Curve();

				curve.AddValue(0.0, new BezierValue(0.0, 0.0, 0.0));
				curve.AddValue(midpoint + bias * biasRange, new BezierValue(0.3, 0.0, 0.0));
				curve.AddValue(0.85, new BezierValue(0.0, 0.0, 0.0));

				// prepare colorize matrix
				ColorMatrixClass cm = new ColorMatrixClass();
				cm.Colorize((float)hue, (float)(correctionRange * correction));

				// make LUT for colorize shader
				Gradient lutGradient = new Gradient();
				// Samples the curve at 128 evenly spaced positions i/127 and tints each gray; the
				// gradient then resamples these points into 256 entries.
				for (int i = 0; i < 128; i++)
				{
					double position = i / 127.0;
					double v = curve.Evaluate(position);

					XmlColorFloat neutralGray = XmlColorFloat.FromArgb(1.0f, (float)v, (float)v, (float)v);
					XmlColorFloat colorizedGray = cm.TransformColor(neutralGray);

					lutGradient.AddGradientPoint(position, colorizedGray);
				}
				// ChannelMap then rewrites the mask through this table, keyed on channel index 0.
				ARGBPACKED[] lut = lutGradient.GetLUT(256);

				// colorize grayscale map
				ChannelMapNative(mask.Scan0, mask.Stride, 0, mask.Width, mask.Height, lut);

				// blur grayscale map
				GaussianBlur blur = new GaussianBlur(softness, softness, ColorChannel.All);
				// The blurred result replaces mask.
				mask = blur.Process(mask, pixelAspect);

				// composite back into RGB
				if (MaskOnly)
				{
					// Debug view: returns the blurred mask itself and disposes the copy.
					ret = mask;
					dst.Dispose();
				}
				else
				{
					Composite.CompositeOp(dst, mask, Composite.CompositeMode.Add, strength * maxstrength);

					mask.Dispose();
					ret = dst;
				}
			}
			return ret;
		}
	}
}
