using System;
using System.Collections.Generic;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	/// <summary>
	/// Colours at positions from 0 to 1, blended linearly between them.
	/// </summary>
	public class Gradient
	{
		private SortedList<double, XmlColorFloat> points = new SortedList<double, XmlColorFloat>();

		/// <summary>
		/// Adds a colour at the position; a colour already there is replaced.
		/// </summary>
		public void AddGradientPoint(double position, XmlColorFloat color)
		{
			points[position] = color;
		}

		/// <summary>
		/// The gradient sampled at count even steps from 0 to 1, each component rounded to a byte.
		/// Before the first point and after the last the end colours hold.
		/// </summary>
		public ARGBPACKED[] GetLUT(int count)
		{
			ARGBPACKED[] lut = new ARGBPACKED[count];
			for (int i = 0; i < count; i++)
			{
				double position = count > 1 ? i / (count - 1.0) : 0.0;
				int next = 0;
				while (next < points.Count && points.Keys[next] < position)
				{
					next++;
				}
				XmlColorFloat c0 = points.Values[Math.Max(next - 1, 0)];
				XmlColorFloat c1 = points.Values[Math.Min(next, points.Count - 1)];
				float f = next > 0 && next < points.Count ? (float)((position - points.Keys[next - 1]) / (points.Keys[next] - points.Keys[next - 1])) : 0f;
				lut[i].a = Composite.ToByte((c0.A + (c1.A - c0.A) * f) * 255f);
				lut[i].r = Composite.ToByte((c0.R + (c1.R - c0.R) * f) * 255f);
				lut[i].g = Composite.ToByte((c0.G + (c1.G - c0.G) * f) * 255f);
				lut[i].b = Composite.ToByte((c0.B + (c1.B - c0.B) * f) * 255f);
			}
			return lut;
		}
	}
}
