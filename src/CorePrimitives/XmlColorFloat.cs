using System;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
	/// <summary>
	/// Colour with float components from 0 to 1 that serializes to XML.
	/// </summary>
	public struct XmlColorFloat
	{
		public float A { get; set; }
		public float R { get; set; }
		public float G { get; set; }
		public float B { get; set; }

		public static XmlColorFloat FromArgb(float a, float r, float g, float b)
		{
			XmlColorFloat color = new XmlColorFloat();
			color.A = a;
			color.R = r;
			color.G = g;
			color.B = b;
			return color;
		}

		/// <summary>
		/// From 0 to 255 components.
		/// </summary>
		public static XmlColorFloat FromArgb(int a, int r, int g, int b)
		{
			return FromArgb(a / 255f, r / 255f, g / 255f, b / 255f);
		}

		/// <summary>
		/// Multiplies the colour components by alpha, clamping every component to 0..1 first when
		/// clamp is set.
		/// </summary>
		public void Premultiply(bool clamp)
		{
			if (clamp)
			{
				A = Math.Max(0f, Math.Min(1f, A));
				R = Math.Max(0f, Math.Min(1f, R));
				G = Math.Max(0f, Math.Min(1f, G));
				B = Math.Max(0f, Math.Min(1f, B));
			}
			R *= A;
			G *= A;
			B *= A;
		}
	}
}
