/*
 * Draws a soft-edged bar as a linear gradient into a transparent mask image of the source's size
 * and format, then passes source and mask to MaskMultiply and returns the source. The gradient
 * lies along a diagonal of the unit square padded by the bar's full size, chosen by the angle's
 * quadrant and scaled to pixels. Blend positions place the bar at Progress, with Falloff ramps on
 * both sides, TrailingRegion before it and LeadingRegion after it. The handler is only reached
 * once the constructor adds it to ProcessCore.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class BarMask : MaskDefinition
    {
        /// <summary>
        /// These are stored as set; the processing code floors falloff at 0.001 and compares angle
        /// against 90, 180 and 270.
        /// </summary>
        private double falloff;
        private double angle;
        private double leading;
        private double trailing;

        [NumberAttribute(0.0, 1.0, 0.5, 0.0, 100.0),
         DisplayAttribute("Progress")]
        public double Progress
        {
            get { return progress; }
            set { progress = value; }
        }

        [NumberAttribute(0.0, 1.0, 0.2, 0.0, 100.0),
         DisplayAttribute("Width")]
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        [NumberAttribute(0.0, 0.25, 0.0, 0.0, 100.0),
         DisplayAttribute("Falloff")]
        public double Falloff
        {
            get { return falloff; }
            set { falloff = value; }
        }

        [NumberAttribute(0.0, 360.0, 0.0, 0.0, 1.0),
         DisplayAttribute("Angle")]
        public double Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        [NumberAttribute(0.0, 1.0, 0.0, 0.0, 100.0),
         DisplayAttribute("Leading region")]
        public double LeadingRegion
        {
            get { return leading; }
            set { leading = value; }
        }

        [NumberAttribute(0.0, 1.0, 0.0, 0.0, 100.0),
         DisplayAttribute("Trailing region")]
        public double TrailingRegion
        {
            get { return trailing; }
            set { trailing = value; }
        }

        /// <summary>
        /// The defaults 0.5 and 0.2 match the third NumberAttribute argument on Progress and Width.
        /// </summary>
        private double progress = 0.5;
        private double width = 0.2;

        public BarMask()
        {
            // Subscribes the gradient renderer to the base class's ProcessCore event; the handler
            // is only reached through this subscription.
            ProcessCore += BarMask_ProcessCore;
        }

        /// <summary>
        /// Evaluates the line through pt0 and pt1 at pt: (pt0.Y - pt1.Y, pt1.X - pt0.X) is
        /// perpendicular to the line, and the constant term is divided by the direction length. The
        /// caller passes pt1 = pt0 + normal, a rotated unit vector, so the length is 1 and the
        /// result is pt's signed distance from that line.
        /// </summary>
        private double ShortestDistance(PointD pt0, PointD pt1, PointD pt)
        {
            PointD direction = pt1 - pt0;
            return ((pt0.Y - pt1.Y) * pt.X) + ((pt1.X - pt0.X) * pt.Y) +
                   ((pt0.X * pt1.Y - pt1.X * pt0.Y) / direction.Magnitude);
        }

        private ImageLock BarMask_ProcessCore(ImageLock imageSrc, double pixelaspect)
        {
            using (var imageMask = ImageManager.Instance.GetFilledImageLock(imageSrc.Width, imageSrc.Height,
                                                                            imageSrc.PixelFormat,
                                                                            Color.FromArgb(0, 0, 0, 0)))
            {
                float epsilon = 0.001f;

                // fall and size are floored at 0.001 so the Blend ranges below keep a nonzero
                // length. size is the bar's full extent in image-side units: falloff on both sides
                // plus width.
                float fall = Math.Max((float) falloff, epsilon);
                float size = Math.Max((float) (fall*2.0 + width), epsilon);

                Matrix2D mat = new Matrix2D();
                // normal is (0, -1) rotated by angle; the gradient axis is this normal turned a
                // quarter turn, (-normal.Y, normal.X).
                mat.Rotate((float) angle);

                // normal vector
                PointD normal = PointD.FromPointF(mat.TransformVector(new PointF(0f, -1f)));

                // hypothenuse points
                PointD pt0, pt1;

                // Each quadrant picks the start corner pt0 and opposite corner pt1 of the unit
                // square padded by size on every side, so the bar can lie fully outside the image
                // at either end. Angles below 0 take the first branch, and 360 or more take the
                // last.
                if (angle < 90.0)
                {
                    pt0 = PointD.FromXY(0.0 - size, 0.0 - size);
                    pt1 = PointD.FromXY(1 + size, 1 + size);
                }
                else if (angle < 180.0)
                {
                    pt0 = PointD.FromXY(1 + size, 0.0 - size);
                    pt1 = PointD.FromXY(0.0 - size, 1 + size);
                }
                else if (angle < 270.0)
                {
                    pt0 = PointD.FromXY(1 + size, 1 + size);
                    pt1 = PointD.FromXY(0.0 - size, 0.0 - size);
                }
                else
                {
                    pt0 = PointD.FromXY(0.0 - size, 1 + size);
                    pt1 = PointD.FromXY(1 + size, 0.0 - size);
                }

                //Scale the destination points to the image.
                pt0.Scale(imageSrc.Width, imageSrc.Height);
                pt1.Scale(imageSrc.Width, imageSrc.Height);

                // scaled distance
                double mag = ShortestDistance(pt0, pt0 + normal, pt1);

                // mag is pt1's signed distance from the line through pt0 along normal, so mid is
                // pt1 projected onto the gradient axis through pt0; the brush therefore spans the
                // whole padded diagonal.
                PointD mid = pt0 + (PointD.FromXY(-normal.Y, normal.X)*mag);

                using (
                    var brush = new LinearGradientBrush(pt0.PointFloat, mid.PointFloat, Color.Black, Color.White))
                {
                    Blend b = new Blend();

                    // Blend positions are fractions of an axis 1 + 2*size long. normSize is the
                    // bar's share, and visW, where the trailing region ends, runs from 0 to 1 -
                    // normSize, so pos2 = visW + normSize never passes 1. Example: falloff 0
                    // (floored to 0.001), width 0.2 and progress 0.5 give size 0.202, normSize
                    // 0.144, visW 0.428, pos0 0.429, pos1 0.571 and pos2 0.572.
                    float normSize = size/(1.0f + (size*2.0f));
                    float visW = (float) (progress*(1.0f - normSize));

                    float pos0 = visW + (fall/(1.0f + (size*2f)));
                    float pos1 = pos0 + (((float) width)/(1.0f + (size*2.0f)));
                    float pos2 = pos1 + fall/(1.0f + (size*2.0f));

                    // Factors run from Black (0) to White (1): TrailingRegion before the bar, 1
                    // inside it between the ramps, and LeadingRegion after it. At progress 0, visW
                    // is 0 and the whole axis takes the leading value.
                    if (visW > 0.0f)
                    {
                        b.Factors = new float[] {(float) trailing, (float) trailing, 1.0f, 1.0f, (float) leading, (float) leading};
                        b.Positions = new float[] {0.0f, visW, pos0, pos1, pos2, 1.0f};
                    }
                    else
                    {
                        b.Factors = new float[] {(float) leading, (float) leading};
                        b.Positions = new float[] {0.0f, 1.0f};
                    }

                    brush.Blend = b;

                    // The gradient is painted over the full image rectangle through a bitmap
                    // obtained from imageMask, before MaskMultiply is given imageMask's buffer.
                    using (var mask = ImageManager.Instance.BitmapFromImageLock(imageMask))
                        using (
                            var graphics = Graphics.FromImage(mask))
                        {
                            graphics.FillRectangle(brush, 0, 0, imageSrc.Width, imageSrc.Height);
                        }
                }

                // The result is whatever MaskMultiply leaves in imageSrc's buffer; imageMask is
                // disposed after this call, when the using block ends.
                MaskMultiply(imageSrc.Scan0, imageSrc.Stride, imageMask.Scan0, imageMask.Stride, imageSrc.Width,
                             imageSrc.Height, 0, 1.0, 0.0);
            }

            return imageSrc;
        }
    }
}
