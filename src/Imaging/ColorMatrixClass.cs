using System;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	/// <summary>
	/// 3x3 matrix on red, green and blue that leaves alpha alone. It starts as identity; each
	/// operation is applied after the ones before it.
	/// </summary>
	public class ColorMatrixClass
	{
		// Luminance weights of red, green and blue.
		private static readonly double[] luminance = { 0.299, 0.587, 0.114 };

		private double[,] m = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

		private void Apply(double[,] op)
		{
			double[,] result = new double[3, 3];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					for (int k = 0; k < 3; k++)
					{
						result[i, j] += op[i, k] * m[k, j];
					}
				}
			}
			m = result;
		}

		/// <summary>
		/// Rotates hues by the angle in radians. With preserveLuminance the rotation keeps each
		/// colour's luminance; without it, it turns the colour about the grey axis.
		/// </summary>
		public void HueRotate(float angle, bool preserveLuminance)
		{
			double r3 = 1 / Math.Sqrt(3);
			double[,] grey = preserveLuminance
				? new double[,] { { 0.213, 0.715, 0.072 }, { 0.213, 0.715, 0.072 }, { 0.213, 0.715, 0.072 } }
				: new double[,] { { 1 / 3.0, 1 / 3.0, 1 / 3.0 }, { 1 / 3.0, 1 / 3.0, 1 / 3.0 }, { 1 / 3.0, 1 / 3.0, 1 / 3.0 } };
			double[,] turn = preserveLuminance
				? new double[,] { { -0.213, -0.715, 0.928 }, { 0.143, 0.140, -0.283 }, { -0.787, 0.715, 0.072 } }
				: new double[,] { { 0, -r3, r3 }, { r3, 0, -r3 }, { -r3, r3, 0 } };
			double[,] op = new double[3, 3];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					op[i, j] = grey[i, j] + Math.Cos(angle) * ((i == j ? 1 : 0) - grey[i, j]) + Math.Sin(angle) * turn[i, j];
				}
			}
			Apply(op);
		}

		/// <summary>
		/// Scales saturation: 0 gives grey of the same luminance, 1 leaves the colour.
		/// </summary>
		public void Saturation(float saturation)
		{
			double[,] op = new double[3, 3];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					op[i, j] = (1 - saturation) * luminance[j] + (i == j ? saturation : 0);
				}
			}
			Apply(op);
		}

		/// <summary>
		/// Tints towards the fully saturated colour of hue (0 to 1) by amount, keeping luminance.
		/// </summary>
		public void Colorize(float hue, float amount)
		{
			double[] tint = new double[3];
			for (int i = 0; i < 3; i++)
			{
				// Red peaks at hue 0, green at 1/3 and blue at 2/3.
				double h = (((hue - i / 3.0) * 6) % 6 + 6) % 6;
				tint[i] = Macro.bound(Math.Abs(h - 3) - 1, 0, 1);
			}
			double tintLuminance = tint[0] * luminance[0] + tint[1] * luminance[1] + tint[2] * luminance[2];
			double[,] op = new double[3, 3];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					op[i, j] = (i == j ? 1 : 0) + amount * (tint[i] - tintLuminance) * luminance[j];
				}
			}
			Apply(op);
		}

		private void Transform(double r, double g, double b, out double rOut, out double gOut, out double bOut)
		{
			rOut = m[0, 0] * r + m[0, 1] * g + m[0, 2] * b;
			gOut = m[1, 0] * r + m[1, 1] * g + m[1, 2] * b;
			bOut = m[2, 0] * r + m[2, 1] * g + m[2, 2] * b;
		}

		public XmlColorFloat TransformColor(XmlColorFloat color)
		{
			double r, g, b;
			Transform(color.R, color.G, color.B, out r, out g, out b);
			return XmlColorFloat.FromArgb(color.A, (float)r, (float)g, (float)b);
		}

		/// <summary>
		/// Transforms every pixel of a PArgb32bpp image, in place or into a copy, and returns the
		/// image that holds the result. Colours stay within alpha.
		/// </summary>
		public ImageLock TransformImage(ImageLock image, bool inPlace)
		{
			ImageLock ret = inPlace ? image : ImageManager.Instance.Clone(image);
			byte[] d = ret.Pixels;
			for (int i = 0; i < d.Length; i += 4)
			{
				double r, g, b;
				Transform(d[i + 2], d[i + 1], d[i], out r, out g, out b);
				float a = d[i + 3];
				d[i + 2] = Composite.ToByte(Math.Min((float)r, a));
				d[i + 1] = Composite.ToByte(Math.Min((float)g, a));
				d[i] = Composite.ToByte(Math.Min((float)b, a));
			}
			return ret;
		}
	}
}
