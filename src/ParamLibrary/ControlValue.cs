/*
 * Stores one key of an animated curve and supplies the math that interpolates between two keys.
 * Evaluate asks GetTangents for the outgoing tangent of the first key and the incoming tangent of
 * the second, then blends values and tangents with the cubic Hermite basis. EvaluateSimple instead
 * applies a fixed easing chosen by the first key's type. The Type and LockedTangents setters keep
 * the two tangents consistent when a key leaves split mode.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    // A ControlValue or Control Point consists of a scalar value, and a
    // trio of incoming tangent, outgoing tangent, and segment to handle
    // automated and manual tangents for various ways of handling interpolation
    // for spline paths and color interpolaters.

    public class ControlValue : ICloneable
    {
        public enum SegmentType
        {
            [DisplayAttribute("_Auto", 0)]
            Auto,

            [DisplayAttribute("_Manual", 1)]
            Adjustable,

            [DisplayAttribute("_Split_Manual", 2)]
            SplitAdjustable,

            [DisplayAttribute("_Linear", 3)]
            Linear,

            [DisplayAttribute("_Fast", 4)]
            Fast,

            [DisplayAttribute("_Slow", 5)]
            Slow,

            [DisplayAttribute("_Smooth",6)]
            Smooth,
        }

        private double value;
        private SegmentType segment;
        private double incoming;
        private double outgoing;

        [XmlAttribute("value")]
        public double Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        [DefaultValue(SegmentType.Auto)]
        [DisplayAttribute("_Type",0)]
        [XmlAttribute("type")]
        public SegmentType Type
        {
            get
            {
                return segment;
            }
            set
            {
                // Leaving SplitAdjustable for any other type mirrors the tangents, e.g. outgoing 2
                // makes incoming −2; setting the same type again changes nothing.
                if (segment != value)
                {
                    if (segment == SegmentType.SplitAdjustable)
                    {
                        incoming = -outgoing;
                    }
                    segment = value;
                }
            }
        }

        [NumberAttribute(-10, 10, 0), DefaultValue(0.0)]
        [DisplayAttribute("_Incoming_tangent", 1)]
        [XmlAttribute("i")]
        public double Incoming
        {
            get
            {
                return incoming;
            }
            set
            {
                incoming = value;
            }
        }

        [NumberAttribute(-10, 10, 0), DefaultValue(0.0)]
        [XmlAttribute("o")]
        [DisplayAttribute("_Outgoing_tangent", 2)]
        public double Outgoing
        {
            get
            {
                return outgoing;
            }
            set
            {
                outgoing = value;
            }
        }

        [XmlIgnore] // XML is handled by incoming/outgoing/type
        public bool LockedTangents
        {
            get
            {
                return (segment != SegmentType.SplitAdjustable);
            }
            set
            {
                // Unlocking assigns the field directly, so both tangents keep their current values
                // and may then differ.
                if (value == false)
                {
                    segment = SegmentType.SplitAdjustable;
                }
                else
                {
                    // Re-locking a split point turns it into a single adjustable point, which
                    // mirrors the outgoing tangent into the incoming one; other types are left as
                    // they are.
                    if (segment == SegmentType.SplitAdjustable)
                    {
                        Type = SegmentType.Adjustable;
                    }
                }
            }
        }

        public ControlValue()
        {
        }

        /// <summary>
        /// Assigns the fields directly, bypassing the Type setter, so no tangent mirroring happens
        /// here.
        /// </summary>
        public ControlValue(double value, SegmentType segmentType, double incoming, double outgoing)
        {
            this.value = value;
            this.segment = segmentType;
            this.incoming = incoming;
            this.outgoing = outgoing;
        }

        // Calculate normalized tangents from order 0..3 splines
        //
        //          ,-"(45° Line)
        //        ,'    C2--t1-->
        //      ,'      |       ,-"(Spline)
        //    ,'        |     ,'
        //  ,'          |   ,'
        // C1---t0--> P1' ,'  
        //   x0   n   x x1   n
        public static void GetTangents(double d0, ControlValue c1, ControlValue c2, double d3, double n0, double n, double n1,
            out double t0, out double t1, bool normalize)
        {
            // The outgoing tangent of the first node
            if ((c1.segment == SegmentType.Adjustable) ||
                (c1.segment == SegmentType.SplitAdjustable))
            {
                // Adjustable and split keys use their stored tangent as it is, without
                // normalization.
                t0 = c1.outgoing;
            }
            else
            {
                // Other types average the slopes on both sides, e.g. d0 = 0, c1 = 2 and c2 = 6
                // give 0.5·2 + 0.5·4 = 3.
                t0 = 0.5 * (c1.value - d0) + 0.5 * (c2.value - c1.value);

                if (normalize)
                {
                    // Scales by n over the mean of n0 and n: with n0 = 3 and n = 1 the factor is
                    // 2/4, so 3 becomes 1.5; equal spans leave the tangent unchanged.
                    t0 = t0 * (2 * n / (n0 + n));
                }
            }

            // The incoming tangent of the second node
            if ((c2.segment == SegmentType.Adjustable) ||
                (c2.segment == SegmentType.SplitAdjustable))
            {
                // Subtle, if we match channel semantics of u = *this + t * (*next - *this)
                // then the incoming tangent is negative on the value from Bezier's perspective.
                t1 = -c2.incoming;
            }
            else
            {
                // Same averaging for the second key, using the following value d3 and, when
                // normalizing, the following span n1.
                t1 = 0.5 * (c2.value - c1.value) + 0.5 * (d3 - c2.value);

                if (normalize)
                {
                    t1 = t1 * (2 * n / (n1 + n));
                }
            }
        }

        // Evaluate order 0..3 splines
        public static double Evaluate(double d0, ControlValue c1, ControlValue c2, double d3, double progress, double n0, double n, double n1)
        {
            double t0;
            double t1;

            // Spline evaluation always requests normalized tangents.
            GetTangents(d0, c1, c2, d3, n0, n, n1, out t0, out t1, true);

            double t = progress;
            double t2 = t * progress;
            double t3 = t * t2;

            // Cubic Hermite blend: progress 0 returns c1.Value and progress 1 returns c2.Value;
            // with both tangents zero, progress 0.5 gives the midpoint of the two values.
            return     (2 * t3 - 3 * t2 + 1) * c1.Value +
                      (-2 * t3 + 3 * t2) * c2.Value +
                       (1 * t3 - 2 * t2 + t) * t0 +
                       (1 * t3 - 1 * t2) * t1;
        }

        public static double EvaluateSimple(ControlValue c1, ControlValue c2, double dt)
        {
            double v1 = c2.value;
            double v0 = c1.value;
            double range = v1 - v0;

            // Only the first key's type picks the curve, and the tangents play no part.
            switch (c1.Type)
            {
                case SegmentType.Linear:
                    return v0 + range * dt;

                case SegmentType.Slow:
                    // Ease-in: at dt 0.5 this covers a quarter of the range.
                    return v0 + range * dt * dt;

                case SegmentType.Fast:
                    // Ease-out: at dt 0.5 this covers three quarters of the range.
                    return v0 + range * (1 - ((1 - dt) * (1 - dt)));

                case SegmentType.Smooth:
                    double t2 = dt * dt * 3;
                    double t3 = dt * dt * dt * 2;

                    // Smoothstep weighting 3t² − 2t³: the curve is flat at both ends and passes
                    // through the midpoint at dt 0.5.
                    return (t3 - t2 + 1) * v0 + (-t3 + t2) * v1;

                default:
                    // Auto, Adjustable and SplitAdjustable are not handled here and throw, so
                    // those segments have to go through Evaluate.
                    throw new NotImplementedException("ControlValue segment type");
            }
        }

        public ControlValue Clone()
        {
            // Copies the four fields directly, so a split key keeps its two independent tangents.
            return new ControlValue(value, segment, incoming, outgoing);
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
