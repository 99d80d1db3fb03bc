using System.Drawing;
using System.Drawing.Drawing2D;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
	/// <summary>
	/// 2D affine transform. Each Translate, Scale or Rotate is applied to points before the
	/// transforms already in the matrix, so the last one added acts first.
	/// </summary>
	public class Matrix2D
	{
		private Matrix matrix = new Matrix();

		/// <summary>
		/// The transform as GDI+ takes it.
		/// </summary>
		public Matrix Matrix
		{
			get { return matrix; }
		}

		public void Translate(float dx, float dy)
		{
			matrix.Translate(dx, dy);
		}

		public void Scale(float sx, float sy)
		{
			matrix.Scale(sx, sy);
		}

		/// <summary>
		/// Rotates by the angle in degrees.
		/// </summary>
		public void Rotate(float angle)
		{
			matrix.Rotate(angle);
		}

		public void Invert()
		{
			matrix.Invert();
		}

		public PointF TransformPoint(PointF pt)
		{
			PointF[] pts = { pt };
			matrix.TransformPoints(pts);
			return pts[0];
		}

		/// <summary>
		/// Transforms a direction, leaving out the translation.
		/// </summary>
		public PointF TransformVector(PointF pt)
		{
			PointF[] pts = { pt };
			matrix.TransformVectors(pts);
			return pts[0];
		}
	}
}
