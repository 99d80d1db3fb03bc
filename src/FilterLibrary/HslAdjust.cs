using System;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary.Resources;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	/// <summary>
	/// Adjust HSL values in an image.
	/// </summary>
	public class HslAdjust : StandardFilter
	{
		public enum AdjustmentMode
		{
			Rotate,
			Tint,
			ScaleOffset
		}

		private AdjustmentMode mode = AdjustmentMode.Tint;
		private float rotation = 0;
		private float tintHue = 0;
		private float tintSaturation = 0;
		private Hsl offset;
		private Hsl scale;

		public HslAdjust() : base() { ProcessCore += new ProcessCallback(HslAdjust_ProcessCore); InplaceProcessCore += new InplaceProcessCallback(HslAdjust_InplaceProcessCore); }

		#region Parameters

		/// <summary>
		/// Adjustment mode
		/// </summary>
		[Display("_Mode", 0)]
		public AdjustmentMode Mode
		{
			get { return mode; }
			set { mode = value;}
		}
		
		/// <summary>
		/// Tint hue
		/// </summary>
		[Display("_Tint_hue", 1)]
		public float TintHue
		{
			get { return tintHue; }
			set {tintHue = value;}
		}
		/// <summary>
		/// Tint saturation
		/// </summary>
		[Display("_Tint_saturation", 2)]
		public float TintSaturation
		{
			get { return tintSaturation; }
			set {tintSaturation = value;}
		}
		/// <summary>
		/// HSL offsets. A value of zero has no effect.
		/// </summary>
		[Display("_Offset", 3)]
		public Hsl Offset 
		{ 
			get { return offset; }
			set {offset = value;}
		}
		/// <summary>
		/// HSL scale factors. A value of one has no effect.
		/// </summary>
		[Display("_Scale", 4)]
		public Hsl Scale
		{
			get { return scale; }
			set {scale = value;}
		}
		/// <summary>
		/// Degrees to rotate the hues.
		/// </summary>
		[Display("_Rotation", 5)]
		public float Rotation
		{
			get { return rotation; }
			set {rotation = value;}
		}

		#endregion

		#region Overridden methods

		/// <summary>
		/// Implicit conversion to string
		/// </summary>
		/// <returns>The display string "HSL Adjust"</returns>
		public override string ToString()
		{
			return ResManager.GetDisplayString(typeof(HslAdjust), "_HSL_Adjust");
		}
		/// <summary>
		/// Always true
		/// </summary>
		public override bool HasEffect
		{
			get {return true;}
		}

		#endregion

		/// <summary>
		/// Builds a colour matrix for the selected mode and applies it to the source image. The
		/// matrix starts as identity, so a mode with no case returns the colours unchanged.
		/// </summary>
		ImageLock HslAdjust_ProcessCore(ImageLock imageSrc, double pixelAspect)
		{
			ColorMatrixClass cm = new ColorMatrixClass();
			switch (mode)
			{
				case AdjustmentMode.Rotate:
					// Rotation is held in degrees but the matrix takes radians; 90 becomes about
					// 1.5708.
					cm.HueRotate((float)(rotation * Math.PI / 180), true);
					break;
				case AdjustmentMode.Tint:
					// The image is desaturated first so that any colourise step starts from grey.
					// A tint saturation of zero or below leaves a plain greyscale result.
					cm.Saturation(0);
					if (tintSaturation > 0)
					{
                        // The saturation is scaled by 0.299 before colourising, so a tint
                        // saturation of 1 passes 0.299.
                        cm.Colorize(tintHue, tintSaturation * 0.299f);
					}
					break;
				case AdjustmentMode.ScaleOffset:
					// Scale and Offset are applied by the in-place native routine alone; the
					// matrix stays identity.
					break;
			}
			return cm.TransformImage(imageSrc, true);
		}

		/// <summary>
		/// In-place step, run after HslAdjust_ProcessCore, that hands the locked pixels to native
		/// code. Rotate mode has no case here and leaves the image untouched.
		/// </summary>
		void HslAdjust_InplaceProcessCore(ImageLock imageLock, double pixelAspect)
		{
			switch (mode)
			{
				case AdjustmentMode.ScaleOffset:
					HslScaleOffsetNative(imageLock.Scan0, imageLock.Stride, imageLock.Width, imageLock.Height,
						scale.hue, scale.saturation, scale.lightness,
						offset.hue, offset.saturation, offset.lightness);
					break;
				case AdjustmentMode.Tint:
					// Tint is written as a scale offset: hue and saturation are scaled to zero,
					// then replaced by the tint values, while lightness keeps a scale of one.
					HslScaleOffsetNative(imageLock.Scan0, imageLock.Stride, imageLock.Width, imageLock.Height,
						0, 0, 1,
						tintHue, tintSaturation, 0);
					break;
			}
		}

		[DllImport("CoreGraphics.Native.dll", EntryPoint = "HslScaleOffset")]
		static extern bool HslScaleOffsetNative(IntPtr ptr, int cbScan, int width, int height,
			double h_scale, double s_scale, double l_scale, double h_offset, double s_offset, double l_offset);
	}
}
