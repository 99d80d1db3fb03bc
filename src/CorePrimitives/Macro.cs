using System;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
	/// <summary>
	/// Small numeric helpers.
	/// </summary>
	public static class Macro
	{
		public static double bound(double value, double min, double max)
		{
			return Math.Max(min, Math.Min(max, value));
		}

		public static bool IsWithinEpsilon(double a, double b, double epsilon)
		{
			return Math.Abs(a - b) <= epsilon;
		}

		public static bool IsOutsideEpsilon(double a, double b, double epsilon)
		{
			return !IsWithinEpsilon(a, b, epsilon);
		}

		/// <summary>
		/// Rounds value up to a multiple of align, which must be a power of two.
		/// </summary>
		public static int alignPow2(int value, int align)
		{
			return (value + align - 1) & ~(align - 1);
		}
	}
}
