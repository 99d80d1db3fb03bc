using System;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	/// <summary>
	/// Spline key with Kochanek-Bartels bias, continuity and tension.
	/// </summary>
	public class SplineValue : ControlValue
	{
		public SplineValue()
		{
		}

		public SplineValue(double value, double bias, double continuity, double tension)
			: base(value, SegmentType.Auto, 0.0, 0.0)
		{
			Bias = bias;
			Continuity = continuity;
			Tension = tension;
		}

		[XmlAttribute("bias")]
		public double Bias;

		[XmlAttribute("continuity")]
		public double Continuity;

		[XmlAttribute("tension")]
		public double Tension;
	}

	/// <summary>
	/// Smooth curve through its keys: Catmull-Rom, or TCB (Kochanek-Bartels) which uses each key's
	/// bias, continuity and tension.
	/// </summary>
	public class Spline : Curve
	{
		public enum SplineType
		{
			CatmullRom,
			TCB
		}

		private SplineType type;

		public Spline()
		{
		}

		public Spline(SplineType type)
		{
			this.type = type;
		}

		[XmlAttribute("type")]
		public SplineType Type
		{
			get { return type; }
			set { type = value; }
		}

		public void AddValue(double dt, double value)
		{
			AddValue(dt, value, 0.0, 0.0, 0.0);
		}

		public void AddValue(double dt, double value, double bias, double continuity, double tension)
		{
			AddValue(dt, new SplineValue(value, bias, continuity, tension));
		}

		protected override double EvaluateSegment(ControlValue c0, ControlValue c1, ControlValue c2, ControlValue c3, double progress, double n0, double n, double n1)
		{
			if (type == SplineType.CatmullRom)
			{
				return base.EvaluateSegment(c0, c1, c2, c3, progress, n0, n, n1);
			}

			// Outgoing tangent of c1 and incoming tangent of c2, each scaled for unequal segment
			// lengths as the Catmull-Rom tangents are.
			SplineValue k1 = (SplineValue)c1, k2 = (SplineValue)c2;
			double t0 = (1 - k1.Tension) * ((1 + k1.Bias) * (1 - k1.Continuity) * (c1.Value - c0.Value) + (1 - k1.Bias) * (1 + k1.Continuity) * (c2.Value - c1.Value)) / 2 * (2 * n / (n0 + n));
			double t1 = (1 - k2.Tension) * ((1 + k2.Bias) * (1 + k2.Continuity) * (c2.Value - c1.Value) + (1 - k2.Bias) * (1 - k2.Continuity) * (c3.Value - c2.Value)) / 2 * (2 * n / (n1 + n));
			return ControlValue.Evaluate(c0.Value, new ControlValue(c1.Value, ControlValue.SegmentType.Adjustable, 0.0, t0),
				new ControlValue(c2.Value, ControlValue.SegmentType.Adjustable, -t1, 0.0), c3.Value, progress, n0, n, n1);
		}

		/// <summary>
		/// The time at which the spline takes the value, found in the first segment whose end
		/// values span it; outside every segment, the time of the nearer end key.
		/// </summary>
		public double ReverseLookup(double value)
		{
			for (int i = 0; i + 1 < values.Count; i++)
			{
				double v0 = values.Values[i].Value, v1 = values.Values[i + 1].Value;
				if ((value - v0) * (value - v1) <= 0)
				{
					double lo = values.Keys[i], hi = values.Keys[i + 1];
					for (int j = 0; j < 50; j++)
					{
						double mid = (lo + hi) / 2;
						if ((EvaluateInner(mid) < value) == (v1 >= v0))
						{
							lo = mid;
						}
						else
						{
							hi = mid;
						}
					}
					return (lo + hi) / 2;
				}
			}
			double first = values.Values[0].Value, last = values.Values[values.Count - 1].Value;
			return Math.Abs(value - first) <= Math.Abs(value - last) ? values.Keys[0] : values.Keys[values.Count - 1];
		}
	}
}
