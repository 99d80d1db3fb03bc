using System;
using System.Drawing;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
	/// <summary>
	/// Point or vector in double precision.
	/// </summary>
	public struct PointD
	{
		public double X;
		public double Y;

		public static PointD FromXY(double x, double y)
		{
			PointD pt;
			pt.X = x;
			pt.Y = y;
			return pt;
		}

		public static PointD FromPointF(PointF pt)
		{
			return FromXY(pt.X, pt.Y);
		}

		public PointF PointFloat
		{
			get { return new PointF((float)X, (float)Y); }
		}

		public double Magnitude
		{
			get { return Math.Sqrt(X * X + Y * Y); }
		}

		public void Scale(double sx, double sy)
		{
			X *= sx;
			Y *= sy;
		}

		public static PointD operator +(PointD a, PointD b)
		{
			return FromXY(a.X + b.X, a.Y + b.Y);
		}

		public static PointD operator -(PointD a, PointD b)
		{
			return FromXY(a.X - b.X, a.Y - b.Y);
		}

		/// <summary>
		/// Component-wise product.
		/// </summary>
		public static PointD operator *(PointD a, PointD b)
		{
			return FromXY(a.X * b.X, a.Y * b.Y);
		}

		public static PointD operator *(PointD a, double s)
		{
			return FromXY(a.X * s, a.Y * s);
		}

		public static PointD operator /(PointD a, double s)
		{
			return FromXY(a.X / s, a.Y / s);
		}
	}
}
