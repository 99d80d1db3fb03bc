/*
 * Base class for value generators sampled over normalized time. Evaluate passes the input through
 * _Evaluate, which first remaps time for loops and offsets, with optional geometric decay of later
 * loops. It then snaps the time to Steps and scales the subclass's EvaluateInner result by the
 * decay; AutoSubtract then removes the value at time 0. EvaluateRange samples Evaluate at evenly
 * spaced times, and the static GetSegment finds the keys around a time in a sorted key list. The
 * XmlInclude attributes let XmlSerializer read and write each listed subclass through an Evaluator
 * reference.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    [XmlInclude(typeof(SegmentEvaluator))]
    [XmlInclude(typeof(ConstantEvaluator))]
    [XmlInclude(typeof(Curve))]
    [XmlInclude(typeof(GradientEvaluator))]
    [XmlInclude(typeof(LinearRamp))]
    [XmlInclude(typeof(NoiseEvaluator))]
    [XmlInclude(typeof(Oscillator))]
    [XmlInclude(typeof(ParabolicEvaluator))]
    [XmlInclude(typeof(PulseEvaluator))]
    [XmlInclude(typeof(Ramp))]
    [XmlInclude(typeof(SawToothEvaluator))]
    [XmlInclude(typeof(Spline))]
    [XmlInclude(typeof(SineEvaluator))]
    public class Evaluator : ICloneable 
    {
        public const double PositionEpsilon = 0.000000001;
       public Evaluator()
        {
        }

       public Evaluator Clone()
       {
           return (Evaluator)SerializerCache.CloneUsingXmlSerialization(this);
       }

       #region ICloneable Members

       object ICloneable.Clone()
       {
           return Clone();
       }

       #endregion

       public virtual string Description
       {
           get
           {
               return ToString();
           }
       }

        // Appearance of value along path and/or looping
        private double level = 1;

        [XmlAttribute("inneroffset")]
        [NumberAttribute(0, 1, 0, DisplayScaler = 100)]
        [DisplayAttribute("_Inner_offset",20)]
        public double InnerOffset
        {
            get
            {
                return innerOffset;
            }
            set
            {
                innerOffset = value;
            }
        }
        private double innerOffset;

        [XmlAttribute("autosubtract")]
        [DisplayAttribute("_Auto_offset",21)]
        public bool AutoSubtract
        {
            get
            {
                return autoSubtract;
            }
            set
            {
                autoSubtract = value;
            }
        }
        private bool autoSubtract;

        [NumberAttribute(1, 20, 0)]
        [XmlAttribute("loops")]
        [DisplayAttribute("_Loops", 22)]
        public double Loops
        {
            get
            {
                return loops;
            }
            set
            {
                loops = value;
            }
        }
        private double loops = 1;

        [XmlAttribute("loopdecay")]
        [NumberAttribute(0.1, 1, 1)]
        [DisplayAttribute("_Loop_decay", 23)]
        public double LoopDecay
        {
            get
            {
                return loopDecay;
            }
            set
            {
                loopDecay = value;
            }
        }
        private double loopDecay = 1.0;

        [XmlAttribute("steps")]
        [NumberAttribute(0, 20, 0, Quantum = 1.0, DecimalDigits = 0)]
        [DisplayAttribute("_Steps", 24)]
        public double Steps
        {
            get
            {
                return steps;
            }
            set
            {
                steps = value;
            }
        }
        private double steps;


        [NumberAttribute(0, 1, 0, DisplayScaler = 100)]
        [XmlAttribute("offset")]
        [DisplayAttribute("_Global_offset", 25)]
        public double Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }
        private double offset;

        [XmlAttribute("continuous")]
        [DisplayAttribute("_Continuous", 26)]
        public bool Continuous
        {
            get
            {
                return continuous;
            }
            set
            {
                continuous = value;
            }
        }
        private bool continuous;

        public double[] EvaluateRange(double dt0, double dt1, int count)
        {
            // A count of zero or less returns null rather than an empty array.
            if (count > 0)
            {
                double[] values = new double[count];
                // A single sample is taken at dt0 only; otherwise the samples include both ends,
                // e.g. 0 to 1 with count 5 gives 0, 0.25, 0.5, 0.75 and 1.
                if (count == 1)
                {
                    values[0] = this.Evaluate(dt0);
                }
                else
                {
                    double evalRange = dt1 - dt0;
                    for (int ix = 0; ix < count; ix++)
                    {
                        values[ix] = this.Evaluate(dt0 + evalRange * ix / (count - 1));
                    }
                }

                return values;
            }

            return null;
        }

        private double _Evaluate(double dt)
        {
            double decay = 1;

            // Loop, offset only happens on user to edit these values.
            if (loops > 1 || offset > 0 || innerOffset > 0)
            {
                // Decay is used only when LoopDecay is noticeably below 1; otherwise the
                // multiply-and-wrap branch below runs and decay stays 1.
                if (loopDecay < (1.0d - 0.0000001d))
                {
                    // sum((loopDecay ^ ix), ix, 0, 1/n) = 1/(1-loopDecay)^n
                    // sum((loopDecay ^ ix), ix, 0, inf) = 1/(1-ld)

                    double range = 1.0 / loops;
                    double t = 0;
                    double draw = 1;

                    dt = dt + offset + innerOffset * range;

                    // Each pass tests one loop span, then shrinks the next span and its amplitude
                    // by loopDecay. Example: with loops 2, decay 0.5 and dt 0.6, the span [0, 0.5)
                    // misses and [0.5, 0.75) holds it, so dt becomes 0.4 and decay 0.5.
                    for (int i = 0; i < 32; i++)
                    {
                        if (dt >= t && dt < (t + range))
                        {
                            dt = (dt - t) / range;
                            break;
                        }

                        t += range;
                        draw *= loopDecay;
                        range *= loopDecay;
                        // Once the span drops below 1e-6 the time is set to 1, which the modulo
                        // below turns into 0; if the 32 passes run out first, dt keeps its offset
                        // value.
                        if (range < 0.000001)
                        {
                            dt = 1;
                            break;
                        }
                    }

                    decay = draw;
                }
                else
                {
                    // Time is stretched by the loop count: loops 3 and dt 0.5 give 1.5, which
                    // wraps to 0.5 below. When not Continuous the value is capped at loops, so dt
                    // 1 gives 3, which wraps to 0.
                    dt = (dt + offset) * loops + innerOffset;
                    if (!continuous)
                    {
                        dt = Math.Min(dt, loops);
                    }
                }

                // Keeps only the fractional part; for a negative dt the C# remainder stays
                // negative.
                dt = dt % 1.0;
            }

            if (steps > 0)
            {
                double range = 1.0 / steps;
                // Snaps to the nearest multiple of 1/steps, e.g. steps 4 and dt 0.3 give 0.25.
                // Math.Round rounds halves to even, so 0.375 gives 0.5 but 0.125 gives 0, and 0.9
                // gives 1.0.
                dt = Math.Round(dt / range) * range;
            }

            return EvaluateInner(dt) * decay;
        }

        // Evaluate
        public double Evaluate(double dt)
        {
            double result = _Evaluate(dt);

            // Subtracting the value at time 0 makes Evaluate(0) return 0, at the cost of a second
            // full evaluation per call.
            if (autoSubtract)
            {
                result -= _Evaluate(0);
            }

            return result;
        }

        public virtual bool GetControlPointPosition(double start, double end, ref double position)
        {
            return false;
        }

        // inner Evaluate
        public virtual double EvaluateInner(double dt)
        {
            // Reads the field, not the virtual InitialValue property, so overriding that property
            // does not change this default.
            return initialValue;
        }

        /// <summary>
        /// Overall amplitude of evaluator
        /// </summary>
        [XmlIgnore]
        public double Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
            }
        }

        // When within a predecessor, if a sort of nodes will move an existing node out of order
        // this value will be used to remember the value when is comes around later.
        [XmlIgnore]
        private double initialValue = -9.999999999999998e+14;

        [XmlIgnore]
        public virtual double InitialValue
        {
            get
            {
                return initialValue;
            }
            set
            {
                initialValue = value;
            }
        }

        static public int GetSegment<T>(SortedList<double, T> sortedList, double dt, out int ixNext, out double progress)
            
        {
            // Linear scan for the first key greater than dt: keys 0, 0.5 and 1 with dt 0.7 give ix
            // 1, ixNext 2 and progress (0.7 − 0.5)/0.5 = 0.4.
            int total = sortedList.Count;

            int ix = -1;
            ixNext = -1;
            progress = 0;
            for (int i = 0; i < total; i++)
            {
                double t = sortedList.Keys[i];

                if (t > dt)
                {
                    // A time before the first key returns ix 0 with ixNext −1 and progress 0.
                    if (i == 0)
                    {
                        ix = i;
                        break;
                    }

                    double t0 = sortedList.Keys[i - 1];

                    if (t0 == t)
                    {
                        ix = i;
                    }
                    else
                    {
                        ix = i - 1;
                        ixNext = i;
                    }

                    progress = (dt - t0) / (t - t0);

                    break;
                }
            }

            // When no key lies above dt, the last index is returned with ixNext −1; for an empty
            // list this gives −1.
            if (ix < 0)
            {
                ix = total - 1;
            }

            return ix;
        }
    }
}
