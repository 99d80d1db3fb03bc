using System;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	/// <summary>
	/// The same value at every time.
	/// </summary>
	public class ConstantEvaluator : Evaluator
	{
		[XmlAttribute("value")]
		public double Value { get; set; }

		public override double EvaluateInner(double dt)
		{
			return Value;
		}
	}

	/// <summary>
	/// From Start at time 0 to End at time 1 in a straight line.
	/// </summary>
	public class LinearRamp : Evaluator
	{
		[XmlAttribute("start")]
		public double Start { get; set; }

		[XmlAttribute("end")]
		public double End { get; set; } = 1.0;

		public override double EvaluateInner(double dt)
		{
			return Start + (End - Start) * dt;
		}
	}

	/// <summary>
	/// From Start to End with the easing of a segment type other than the tangent types.
	/// </summary>
	public class SegmentEvaluator : Evaluator
	{
		[XmlAttribute("start")]
		public double Start { get; set; }

		[XmlAttribute("end")]
		public double End { get; set; } = 1.0;

		[XmlAttribute("type")]
		public ControlValue.SegmentType Type { get; set; } = ControlValue.SegmentType.Smooth;

		public override double EvaluateInner(double dt)
		{
			return ControlValue.EvaluateSimple(new ControlValue(Start, Type, 0.0, 0.0), new ControlValue(End, Type, 0.0, 0.0), dt);
		}
	}

	/// <summary>
	/// 0 until the time RampStart, rising in a straight line to 1 at RampEnd, then 1.
	/// </summary>
	public class Ramp : Evaluator
	{
		[XmlAttribute("rampstart")]
		public double RampStart { get; set; }

		[XmlAttribute("rampend")]
		public double RampEnd { get; set; } = 1.0;

		public override double EvaluateInner(double dt)
		{
			return Math.Max(0.0, Math.Min(1.0, (dt - RampStart) / (RampEnd - RampStart)));
		}
	}

	/// <summary>
	/// Stops spaced evenly from time 0 to 1, blended linearly between them.
	/// </summary>
	public class GradientEvaluator : Evaluator
	{
		[XmlElement("stop")]
		public double[] Stops { get; set; } = { 0.0, 1.0 };

		public override double EvaluateInner(double dt)
		{
			double position = Math.Max(0.0, Math.Min(1.0, dt)) * (Stops.Length - 1);
			int ix = Math.Min((int)position, Stops.Length - 2);
			return Stops[ix] + (Stops[ix + 1] - Stops[ix]) * (position - ix);
		}
	}

	/// <summary>
	/// Arc of a parabola: 0 at times 0 and 1, Height at 0.5.
	/// </summary>
	public class ParabolicEvaluator : Evaluator
	{
		[XmlAttribute("height")]
		public double Height { get; set; } = 1.0;

		public override double EvaluateInner(double dt)
		{
			return Height * 4.0 * dt * (1.0 - dt);
		}
	}

	/// <summary>
	/// Smooth random values from 0 to 1 that change Frequency times from time 0 to 1; the same
	/// seed gives the same values.
	/// </summary>
	public class NoiseEvaluator : Evaluator
	{
		[XmlAttribute("seed")]
		public int Seed { get; set; }

		[XmlAttribute("frequency")]
		public double Frequency { get; set; } = 10.0;

		private double Random(long ix)
		{
			long h = ix * 374761393L + Seed * 668265263L;
			h = (h ^ (h >> 13)) * 1274126177L;
			return ((h ^ (h >> 16)) & 0xffffff) / (double)0xffffff;
		}

		public override double EvaluateInner(double dt)
		{
			double x = dt * Frequency;
			long ix = (long)Math.Floor(x);
			double f = x - ix;
			f = f * f * (3 - 2 * f);
			return Random(ix) + (Random(ix + 1) - Random(ix)) * f;
		}
	}

	/// <summary>
	/// Repeating wave, Frequency periods from time 0 to 1, shifted by Phase (in periods) and
	/// scaled by Amplitude. This one is a triangle from 0 up to 1 and back.
	/// </summary>
	public class Oscillator : Evaluator
	{
		[XmlAttribute("frequency")]
		public double Frequency { get; set; } = 1.0;

		[XmlAttribute("phase")]
		public double Phase { get; set; }

		[XmlAttribute("amplitude")]
		public double Amplitude { get; set; } = 1.0;

		public override double EvaluateInner(double dt)
		{
			double phase = dt * Frequency + Phase;
			return Amplitude * Wave(phase - Math.Floor(phase));
		}

		/// <summary>
		/// The wave at phase from 0 to 1.
		/// </summary>
		protected virtual double Wave(double phase)
		{
			return phase < 0.5 ? 2 * phase : 2 - 2 * phase;
		}
	}

	/// <summary>
	/// Sine wave from -1 to 1.
	/// </summary>
	public class SineEvaluator : Oscillator
	{
		protected override double Wave(double phase)
		{
			return Math.Sin(2 * Math.PI * phase);
		}
	}

	/// <summary>
	/// Rises from 0 to 1 each period, then drops back.
	/// </summary>
	public class SawToothEvaluator : Oscillator
	{
		protected override double Wave(double phase)
		{
			return phase;
		}
	}

	/// <summary>
	/// 1 for the first Width of each period, else 0.
	/// </summary>
	public class PulseEvaluator : Oscillator
	{
		[XmlAttribute("width")]
		public double Width { get; set; } = 0.5;

		protected override double Wave(double phase)
		{
			return phase < Width ? 1.0 : 0.0;
		}
	}
}
