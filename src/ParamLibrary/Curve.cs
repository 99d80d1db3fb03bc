using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	/// <summary>
	/// Control value with its own tangents.
	/// </summary>
	public class BezierValue : ControlValue
	{
		public BezierValue()
		{
		}

		public BezierValue(double value, double incoming, double outgoing)
			: base(value, SegmentType.Adjustable, incoming, outgoing)
		{
		}
	}

	/// <summary>
	/// One key of a curve as it is written to XML.
	/// </summary>
	public class CurveKey
	{
		[XmlAttribute("t")]
		public double Time;

		[XmlElement("value", typeof(ControlValue))]
		[XmlElement("bezier", typeof(BezierValue))]
		[XmlElement("spline", typeof(SplineValue))]
		public ControlValue Value;
	}

	/// <summary>
	/// Control values at times, joined by the segment type of the value that starts each segment.
	/// Before the first key and after the last the end values hold.
	/// </summary>
	public class Curve : Evaluator
	{
		protected SortedList<double, ControlValue> values = new SortedList<double, ControlValue>();

		/// <summary>
		/// Adds a value at the time; a value already there is replaced.
		/// </summary>
		public void AddValue(double dt, ControlValue value)
		{
			values[dt] = value;
		}

		[XmlElement("key")]
		public CurveKey[] Keys
		{
			get { return values.Select(kv => new CurveKey { Time = kv.Key, Value = kv.Value }).ToArray(); }
			set
			{
				values.Clear();
				foreach (CurveKey key in value)
				{
					values[key.Time] = key.Value;
				}
			}
		}

		public override double EvaluateInner(double dt)
		{
			if (values.Count == 0)
			{
				return base.EvaluateInner(dt);
			}

			int ixNext;
			double progress;
			int ix = GetSegment(values, dt, out ixNext, out progress);
			if (ixNext < 0)
			{
				return values.Values[ix].Value;
			}

			// The keys around the segment; past either end the end key stands in.
			int ix0 = Math.Max(ix - 1, 0);
			int ix3 = Math.Min(ixNext + 1, values.Count - 1);
			double n = values.Keys[ixNext] - values.Keys[ix];
			double n0 = ix0 < ix ? values.Keys[ix] - values.Keys[ix0] : n;
			double n1 = ix3 > ixNext ? values.Keys[ix3] - values.Keys[ixNext] : n;
			return EvaluateSegment(values.Values[ix0], values.Values[ix], values.Values[ixNext], values.Values[ix3], progress, n0, n, n1);
		}

		/// <summary>
		/// Value between c1 and c2 at progress from 0 to 1, with c0 and c3 the keys around them and
		/// n0, n, n1 the lengths of the three segments.
		/// </summary>
		protected virtual double EvaluateSegment(ControlValue c0, ControlValue c1, ControlValue c2, ControlValue c3, double progress, double n0, double n, double n1)
		{
			if (c1.Type >= ControlValue.SegmentType.Linear)
			{
				return ControlValue.EvaluateSimple(c1, c2, progress);
			}
			return ControlValue.Evaluate(c0.Value, c1, c2, c3.Value, progress, n0, n, n1);
		}
	}
}
