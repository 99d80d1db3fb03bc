using System;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	/// <summary>
	/// Changes the image outside its centre, more so towards the corners, in place.
	/// </summary>
	public class Vignette : StandardFilter
	{
		public enum EffectType
		{
			None,
			/// <summary>
			/// Darkens by the square of the distance from the centre, to black in the corners.
			/// </summary>
			Darken
		}

		private EffectType exteriorEffectType = EffectType.Darken;

		public Vignette()
		{
			InplaceProcessCore += new InplaceProcessCallback(Vignette_InplaceProcessCore);
		}

		public EffectType ExteriorEffectType
		{
			get { return exteriorEffectType; }
			set { exteriorEffectType = value; }
		}

		public override bool HasEffect
		{
			get { return exteriorEffectType != EffectType.None; }
		}

		void Vignette_InplaceProcessCore(ImageLock image, double pixelAspect)
		{
			byte[] d = image.Pixels;
			for (int y = 0; y < image.Height; y++)
			{
				for (int x = 0; x < image.Width; x++)
				{
					// Distance from the centre, 0 there and 1 in the corners.
					double dx = (x + 0.5) / image.Width * 2 - 1, dy = (y + 0.5) / image.Height * 2 - 1;
					float factor = (float)(1 - (dx * dx + dy * dy) / 2);
					int i = y * image.Stride + x * 4;
					for (int c = 0; c < 3; c++)
					{
						d[i + c] = Composite.ToByte(d[i + c] * factor);
					}
				}
			}
		}
	}
}
