/*
 * Checks the parameter evaluators: splines and curves through their keys, the simple segment
 * easings and tangent rules, the loop, step, decay and auto-subtract options, batch evaluation,
 * cloning of each evaluator kind, and the canvas and zoom mapping of render settings. Each test
 * builds its own objects, so no state is shared between tests.
 */
using System;
using System.Drawing;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Xunit;

namespace CoreGraphics.Tests
{
	public class ParamTests
	{
		[Fact]
		public void Spline_PassesThroughItsKeysAndInterpolates()
		{
			Spline spline = new Spline(Spline.SplineType.CatmullRom);
			spline.AddValue(0.0, 0.0);
			spline.AddValue(0.5, 1.0);
			spline.AddValue(1.0, 0.0);
			// The keys 0, 1, 0 are symmetric, so the curve must hit each key, bulge above the
			// straight line between keys at 0.25, mirror itself about 0.5, and hold the first
			// key's value before 0.
			Assert.Equal(1.0, spline.Evaluate(0.5), 9);
			Assert.Equal(0.0, spline.Evaluate(1.0), 9);
			Assert.InRange(spline.Evaluate(0.25), 0.5, 1.0);
			Assert.Equal(spline.Evaluate(0.25), spline.Evaluate(0.75), 9);
			Assert.Equal(0.0, spline.Evaluate(-1.0), 9);
		}

		[Fact]
		public void Spline_TcbWithZeroParametersIsCatmullRom()
		{
			Spline catmull = new Spline(Spline.SplineType.CatmullRom), tcb = new Spline(Spline.SplineType.TCB), tense = new Spline(Spline.SplineType.TCB);
			double[] keys = { 0.0, 2.0, 3.0, 7.0 };
			for (int i = 0; i < keys.Length; i++)
			{
				// Keys sit at 0, 0.25, 0.5 and 0.75, so t = 0.375 is the middle of the segment
				// running from 2 to 3.
				catmull.AddValue(i / 4.0, keys[i]);
				tcb.AddValue(i / 4.0, keys[i], 0.0, 0.0, 0.0);
				tense.AddValue(i / 4.0, keys[i], 0.0, 0.0, 1.0);
			}
			// Repeated 0.05 steps accumulate rounding, so the last sample may fall just short of
			// 1.0.
			for (double t = 0; t <= 1.0; t += 0.05)
			{
				Assert.Equal(catmull.Evaluate(t), tcb.Evaluate(t), 9);
			}
			// Tension 1 gives flat tangents, so the middle of a segment is the mean of its keys.
			Assert.Equal(2.5, tense.Evaluate(0.375), 9);
			// Catmull-Rom takes its tangents from the neighbouring keys 0 and 7, which pulls the
			// segment midpoint away from the plain mean.
			Assert.NotEqual(2.5, catmull.Evaluate(0.375), 3);
		}

		[Fact]
		public void Curve_UsesTangentsOrTheSimpleSegmentTypes()
		{
			Curve curve = new Curve();
			curve.AddValue(0.0, new BezierValue(0.0, 0.0, 0.0));
			curve.AddValue(0.3, new BezierValue(0.3, 0.0, 0.0));
			curve.AddValue(0.85, new BezierValue(0.0, 0.0, 0.0));
			Assert.Equal(0.3, curve.Evaluate(0.3), 9);
			// Samples just either side of 0.3 are lower, so that key is a local peak of the curve.
			Assert.True(curve.Evaluate(0.29) < 0.3 && curve.Evaluate(0.31) < 0.3);

			Curve linear = new Curve();
			linear.AddValue(0.0, new ControlValue(0.0, ControlValue.SegmentType.Linear, 0, 0));
			linear.AddValue(1.0, new ControlValue(10.0, ControlValue.SegmentType.Linear, 0, 0));
			// A linear segment from 0 to 10 gives 2.5 at a quarter of the way.
			Assert.Equal(2.5, linear.Evaluate(0.25), 9);
		}

		[Fact]
		public void ControlValue_SimpleEasingsAndTangents()
		{
			// Every easing is sampled halfway from 0 to 4: Linear and Smooth give 2, Slow 1 and
			// Fast 3, while Auto throws NotImplementedException from EvaluateSimple.
			Func<ControlValue.SegmentType, double> at = type => ControlValue.EvaluateSimple(new ControlValue(0, type, 0, 0), new ControlValue(4, type, 0, 0), 0.5);
			Assert.Equal(2.0, at(ControlValue.SegmentType.Linear));
			Assert.Equal(1.0, at(ControlValue.SegmentType.Slow));
			Assert.Equal(3.0, at(ControlValue.SegmentType.Fast));
			Assert.Equal(2.0, at(ControlValue.SegmentType.Smooth));
			Assert.Throws<NotImplementedException>(() => at(ControlValue.SegmentType.Auto));

			double t0, t1;
			// The Auto key must get tangent 3 and the Adjustable key, given 1.5, must get -1.5.
			ControlValue.GetTangents(0, new ControlValue(2, ControlValue.SegmentType.Auto, 0, 0), new ControlValue(6, ControlValue.SegmentType.Adjustable, 1.5, 0), 0, 1, 1, 1, out t0, out t1, true);
			Assert.Equal(3.0, t0);
			Assert.Equal(-1.5, t1);

			ControlValue split = new ControlValue(0, ControlValue.SegmentType.SplitAdjustable, 0.3, 0.8);
			split.LockedTangents = true;
			// With locked tangents, Incoming must be -0.8, the negated second parameter.
			Assert.Equal(-0.8, split.Incoming);
		}

		[Fact]
		public void Evaluator_LoopsStepsDecayAndAutoSubtract()
		{
			LinearRamp looped = new LinearRamp { Loops = 2 };
			Assert.Equal(looped.Evaluate(0.25), looped.Evaluate(0.75), 9);
			// Two loops make 0.25 the midpoint of the first loop, giving 0.5, and 0.75 the same
			// point in the second.
			Assert.Equal(0.5, looped.Evaluate(0.25), 9);

			LinearRamp decayed = new LinearRamp { Loops = 2, LoopDecay = 0.5 };
			Assert.Equal(0.5 * 0.5, decayed.Evaluate(0.5 + 0.125), 9);

			// Four steps must quantize 0.3 down to 0.25.
			Assert.Equal(0.25, new LinearRamp { Steps = 4 }.Evaluate(0.3), 9);
			// AutoSubtract must take the start value 1 off the 1.5 midpoint of a 1 to 2 ramp.
			Assert.Equal(0.5, new LinearRamp { Start = 1, End = 2, AutoSubtract = true }.Evaluate(0.5), 9);
		}

		[Fact]
		public void EvaluateRange_MatchesSingleEvaluations()
		{
			SineEvaluator sine = new SineEvaluator { Frequency = 2 };
			// Five samples over 0 to 1 include both ends, so sample i sits at i/4. A count of 1
			// gives the start point alone and a count of 0 gives null.
			double[] range = sine.EvaluateRange(0.0, 1.0, 5);
			for (int i = 0; i < 5; i++)
			{
				Assert.Equal(sine.Evaluate(i / 4.0), range[i], 12);
			}
			Assert.Equal(new[] { sine.Evaluate(0.3) }, sine.EvaluateRange(0.3, 1.0, 1));
			Assert.Null(sine.EvaluateRange(0.0, 1.0, 0));
		}

		[Fact]
		public void Clone_RoundTripsEveryEvaluatorKind()
		{
			Spline spline = new Spline(Spline.SplineType.TCB);
			spline.AddValue(0.0, 1.0, 0.5, -1.0, 0.2);
			spline.AddValue(0.6, 3.0);
			spline.AddValue(1.0, 2.0);
			Curve curve = new Curve();
			curve.AddValue(0.0, new BezierValue(0.0, 0.5, 1.0));
			curve.AddValue(1.0, new ControlValue(1.0, ControlValue.SegmentType.Fast, 0, 0));
			Evaluator[] evaluators =
			{
				new SegmentEvaluator { Start = 1, End = 3, Type = ControlValue.SegmentType.Slow },
				new ConstantEvaluator { Value = 4 },
				curve,
				new GradientEvaluator { Stops = new[] { 0.0, 2.0, 1.0 } },
				new LinearRamp { Start = 2, Loops = 3 },
				new NoiseEvaluator { Seed = 7, Frequency = 5 },
				new Oscillator { Frequency = 3, Phase = 0.1 },
				new ParabolicEvaluator { Height = 2 },
				new PulseEvaluator { Width = 0.3, Frequency = 2 },
				new Ramp { RampStart = 0.2, RampEnd = 0.6 },
				new SawToothEvaluator { Amplitude = 2, Steps = 5 },
				spline,
				new SineEvaluator { Frequency = 2, AutoSubtract = true },
			};
			foreach (Evaluator evaluator in evaluators)
			{
				Evaluator clone = evaluator.Clone();
				// Each clone must have the same runtime type and match the source to 12 places at
				// every sampled t, for every kind in the list.
				Assert.IsType(evaluator.GetType(), clone);
				for (double t = 0; t <= 1.0; t += 0.1)
				{
					Assert.Equal(evaluator.Evaluate(t), clone.Evaluate(t), 12);
				}
			}
		}

		[Fact]
		public void RenderSettings_CanvasRectangleAndZoomAbout()
		{
			RenderSettings settings = new RenderSettings(1920, 1080, 1.0, 1.0);
			double aspect = 1920.0 / 1080.0;
			// With an aspect equal to the frame's own, the canvas must cover the whole 1920x1080
			// frame.
			RectangleF canvas = settings.GetCanvasRectangle(aspect, false);
			Assert.Equal(0, canvas.X, 2);
			Assert.Equal(0, canvas.Y, 2);
			Assert.Equal(1920, canvas.Width, 2);
			Assert.Equal(1080, canvas.Height, 2);

			Matrix2D before = settings.CreateRenderingMatrix(false);
			before.Invert();
			// Inverting the matrix maps screen point (500, 300) back to canvas units; after
			// zooming, the new matrix must send that same unit point back to (500, 300), so the
			// zoom stays anchored there.
			PointF unit = before.TransformPoint(new PointF(500, 300));
			Assert.True(settings.ZoomAbout(500, 300, 2.0));
			Assert.Equal(2.0, settings.Zoom);
			PointF after = settings.CreateRenderingMatrix(false).TransformPoint(unit);
			Assert.Equal(500, after.X, 2);
			Assert.Equal(300, after.Y, 2);
			// Asking again for the zoom already set must return false.
			Assert.False(settings.ZoomAbout(500, 300, 2.0));

			RectangleF zoomed = settings.GetCanvasRectangle(aspect, false);
			// At zoom 2 the canvas doubles to 3840x2160.
			Assert.Equal(3840, zoomed.Width, 2);
			Assert.Equal(2160, zoomed.Height, 2);
		}
	}
}
