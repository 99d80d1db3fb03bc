/*
 * Builds a wipe mask: a linear gradient from white to a grey set by Strength, painted into a
 * transparent image of the source's size and format. That mask and the source go to MaskMultiply,
 * and then the source is returned. The gradient's direction comes from the angle's quadrant, along
 * a diagonal of the unit square padded by the falloff. Blend positions put the edge at Progress,
 * with a ramp of Falloff width.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class WipeMask : MaskDefinition
    {
        private double falloff;
        private double angle;
        private double strength = 1.0;

        [NumberAttribute(0.0, 1.0, 0.5, 0.0, 100.0),
         DisplayAttribute("Progress")]
        public double Progress { get { return progress; } set { progress = value; } }

        [NumberAttribute(0.0, 0.25, 0.0, 0.0, 100.0),
         DisplayAttribute("Falloff")]
        public double Falloff { get { return falloff; } set { falloff = value; } }

        [NumberAttribute(0.0, 360.0, 0.0, 0.0, 1.0),
         DisplayAttribute("Angle")]
        public double Angle { get { return angle; } set { angle = value; } }

        [NumberAttribute(0.0, 1.0, 1.0, 0.0, 100.0),
         DisplayAttribute("Strength")]
        public double Strength { get { return strength; } set { strength = value; } }

        private double progress = 0.5;

        public WipeMask()
        {
            // Registers the handler on the base class's ProcessCore event; it is only reached
            // through this subscription.
            ProcessCore += WipeMask_ProcessCore;
        }

        /// <summary>
        /// With pt1 = pt0 + normal, a rotated unit vector, the direction length is 1 and the result
        /// is pt's signed distance from the line through pt0 and pt1.
        /// </summary>
        private double ShortestDistance(PointD pt0, PointD pt1, PointD pt)
        {
            PointD direction = pt1 - pt0;
            return ((pt0.Y - pt1.Y) * pt.X) + ((pt1.X - pt0.X) * pt.Y) +
                   ((pt0.X * pt1.Y - pt1.X * pt0.Y) / direction.Magnitude);
        }

        private ImageLock WipeMask_ProcessCore(ImageLock imageSrc, double pixelaspect)
        {

            using (var imageMask = ImageManager.Instance.GetFilledImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat, Color.FromArgb(0, 0, 0, 0)))
            {
                float epsilon = 0.001f;
                // Falloff is floored at 0.001 so both the padding and the ramp keep a nonzero
                // width.
                float fall = Math.Max((float)falloff, epsilon);

                Matrix2D mat = new Matrix2D();
                mat.Rotate((float)angle);

                // normal vector
                PointD normal = PointD.FromPointF(mat.TransformVector(new PointF(0f, -1f)));

                // hypothenuse points
                PointD pt0, pt1;

                // The quadrant picks the start corner pt0 and opposite corner pt1 of the unit
                // square padded by fall. Angles below 0 take the first branch, and 360 or more
                // take the last.
                if (angle < 90.0)
                {
                    pt0 = PointD.FromXY(0.0 - fall, 0.0 - fall);
                    pt1 = PointD.FromXY(1 + fall, 1 + fall);
                }
                else if (angle < 180.0)
                {
                    pt0 = PointD.FromXY(1 + fall, 0.0 - fall);
                    pt1 = PointD.FromXY(0.0 - fall, 1 + fall);
                }
                else if (angle < 270.0)
                {
                    pt0 = PointD.FromXY(1 + fall, 1 + fall);
                    pt1 = PointD.FromXY(0.0 - fall, 0.0 - fall);
                }
                else
                {
                    pt0 = PointD.FromXY(0.0 - fall, 1 + fall);
                    pt1 = PointD.FromXY(1 + fall, 0.0 - fall);
                }

                //Scale the destination points to the image.
                pt0.Scale(imageSrc.Width, imageSrc.Height);
                pt1.Scale(imageSrc.Width, imageSrc.Height);

                // scaled distance
                double mag = ShortestDistance(pt0, pt0 + normal, pt1);

                // mid is pt1 projected onto the gradient axis through pt0, so the brush covers the
                // full padded diagonal.
                PointD mid = pt0 + (PointD.FromXY(-normal.Y, normal.X) * mag);

                // midcolor is the grey that the wiped side reaches. Strength 1 gives 0 (black),
                // 0.5 gives 128 (127.5 rounded), and 0 gives 255, matching the white start.
                int midcolor = (int)((1.0 - Strength) * 255 + 0.5);

                using (var brush = new LinearGradientBrush(pt0.PointFloat, mid.PointFloat, Color.White, Color.FromArgb(255, midcolor, midcolor, midcolor)))
                {
                    Blend b = new Blend();

                    // Positions are fractions of an axis 1 + 2*fall long. normFall is the ramp's
                    // share, and visW, the edge, runs up to 1 - normFall, so visW + normFall stays
                    // within 1. Example: falloff 0.1 and progress 0.5 give normFall 0.083 and a
                    // ramp from 0.458 to 0.542.
                    float normFall = fall / (1.0f + (fall * 2.0f));
                    float visW = (float)(progress * (1.0f - normFall));

                    // avoid rendering "odd" cases
                    if (visW > 0.0f)
                    {
                        // Factor 0 keeps white before the edge, and factor 1 gives midcolor after
                        // it; at progress 0 the whole axis is midcolor.
                        b.Factors = new float[] { 0.0f, 0.0f, 1.0f, 1.0f };
                        b.Positions = new float[] { 0.0f, visW, visW + normFall, 1.0f };
                    }
                    else
                    {
                        b.Factors = new float[] { 1.0f, 1.0f };
                        b.Positions = new float[] { 0.0f, 1.0f };
                    }

                    brush.Blend = b;

                    using (var mask = ImageManager.Instance.BitmapFromImageLock(imageMask))
                    using (var graphics = Graphics.FromImage(mask))
                    {
                        graphics.FillRectangle(brush, 0, 0, imageSrc.Width, imageSrc.Height);
                    }
                }

                // The result is whatever MaskMultiply leaves in imageSrc's buffer; imageMask is
                // disposed after this call, when the using block ends.
                MaskMultiply(imageSrc.Scan0, imageSrc.Stride, imageMask.Scan0, imageMask.Stride, imageSrc.Width, imageSrc.Height, 0, 1.0, 0.0);
            }

            return imageSrc;
        }
    }
}
