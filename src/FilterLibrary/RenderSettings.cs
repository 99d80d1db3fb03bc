/*
 * Holds the viewport state for rendering (output size, pixel aspect, background, zoom, pan offset
 * and an em scale) and turns it into a Matrix2D from model units to pixels. The property setters
 * keep zoom within 0.1 to 15 and each offset component within -15 to 15; the constructor stores
 * zoom as given. ZoomAbout and GetCanvasRectangle both build on CreateRenderingMatrix, so any
 * change to its steps moves every mapping.
 */
using System;
using System.Drawing;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class RenderSettings : ICloneable
    {
        private double width;
        private double height;
        private double pixelAspect = 1;
        private Color background;
        private PointD offset = PointD.FromXY(0.0, 0.0);
        private double zoom = 1.0;
        /// <summary>
        /// The zoom and offset limits have no setters, and Clone does not copy them, so they keep
        /// these initial values.
        /// </summary>
        private double zoomMin = 0.1;
        private double zoomMax = 15.0;
        private double offsetRange = 15.0;
        private double emScale = 0.1;

        public RenderSettings(double width, double height, double pixelAspect, double zoom)
        {
            this.width = width;
            this.height = height;
            // Zoom is stored here without the ZoomMin..ZoomMax clamp that the Zoom setter applies.
            this.zoom = zoom;
            this.pixelAspect = pixelAspect;
            this.background = Color.FromArgb(0, 0, 0, 0);
        }

        /// <summary>
        /// Copies size, aspect, zoom, offset, background and em scale.
        /// </summary>
        public RenderSettings Clone()
        {
            RenderSettings output = new RenderSettings(width, height, pixelAspect, zoom);
            output.offset = offset;
            output.background = background;
            output.emScale = emScale;

            return output;
        }

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }

        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        public double PixelAspect
        {
            get { return pixelAspect; }
            set { pixelAspect = value; }
        }

        public double EmScale
        {
            get { return emScale; }
            set { emScale = value; }
        }

        public Color Background
        {
            get { return background; }
            set { background = value; }
        }

        public PointD Offset
        {
            get { return offset; }
            set
            {
                // Going through OffsetX and OffsetY clamps each component to plus or minus
                // offsetRange.
                OffsetX = value.X;
                OffsetY = value.Y;
            }
        }

        public double OffsetX
        {
            get { return offset.X; }
            set { offset.X = Macro.bound(value, -offsetRange, offsetRange); }
        }

        public double OffsetY
        {
            get { return offset.Y; }
            set { offset.Y = Macro.bound(value, -offsetRange, offsetRange); }
        }

        public double Zoom
        {
            get { return zoom; }
            set { zoom = Macro.bound(value, zoomMin, zoomMax); }
        }

        public double ZoomMin
        {
            get { return zoomMin; }
        }

        public double ZoomMax
        {
            get { return zoomMax; }
        }

        public Matrix2D CreateRenderingMatrix(bool applyEmScale)
        {
            Matrix2D mat = new Matrix2D();

            // aspect is the width in height units after pixel-aspect correction, hh is half the
            // height, and s is the em scale or 1. The first scale divides x by pixel aspect, and
            // the offset is divided by the same s that is folded into the zoom scale.
            double aspect = width * pixelAspect / height;
            double hh = height / 2.0;
            double s = applyEmScale ? emScale : 1.0;
            mat.Scale((float)(1.0 / pixelAspect), 1f);

            mat.Translate((float)(aspect * hh), (float)hh);
            mat.Scale((float)(hh * zoom * s), (float)(hh * zoom * s));

            mat.Translate((float)(offset.X/s), (float)(offset.Y/s));
            return mat;
        }
        /// <summary>
        /// This is the half-height times zoom factor that CreateRenderingMatrix scales by when em
        /// scale is not applied.
        /// </summary>
        public double UnitScaler
        {
            get { return height / 2 * zoom; }
        }
        /// <summary>
        /// Maps the model rectangle from (-canvasAspect, -1) to (canvasAspect, 1) through the
        /// rendering matrix and returns its bounds; with normalize set, the matrix gains an extra
        /// 1/width, 1/height scale.
        /// </summary>
        public RectangleF GetCanvasRectangle(double canvasAspect, bool normalize)
        {
            var mat = CreateRenderingMatrix(false);
            if (normalize)
                mat.Scale((float)(1.0 / width), (float)(1.0 / height));

            PointF topleft = mat.TransformPoint(new PointF((float)-canvasAspect, -1f));
            PointF bottomright = mat.TransformPoint(new PointF((float)canvasAspect, 1f));

            return new RectangleF(topleft.X, topleft.Y, bottomright.X - topleft.X, bottomright.Y - topleft.Y);
            
        }
        /// <summary>
        /// Changes zoom while keeping the model point under pixel (x, y) at the same place in the
        /// view. If the clamped zoom is within 0.00001 of the current one, it returns false and
        /// changes nothing.
        /// </summary>
        public bool ZoomAbout(double x, double y, double zoom)
        {
            zoom = Macro.bound(zoom, zoomMin, zoomMax);

            if (Macro.IsWithinEpsilon(this.zoom, zoom, 0.00001))
                return false;

            // Inverting the current matrix gives the model-space corners of the view. The extent
            // scales by oldZoom/newZoom, so zooming from 1 to 2 halves it. diff moves the top-left
            // by uv times the lost extent; with a centred pivot (uv 0.5) that is a quarter of the
            // old extent.
            Matrix2D mat = CreateRenderingMatrix(false);
            mat.Invert();

            PointD uv = PointD.FromXY(x/width, y/height);
            var topLeft = PointD.FromPointF(mat.TransformPoint(new PointF(0f, 0f)));
            var bottomRight = PointD.FromPointF(mat.TransformPoint(new PointF((float)width, (float)height)));


            var extent = bottomRight - topLeft;

            var newExtent = extent*this.zoom/zoom;

            var diff = topLeft + uv*extent - uv*newExtent;


            double aspect = width*pixelAspect/height;

            var newOffCenter = PointD.FromXY(aspect, 1);

            // The offset is set before Zoom, and both pass through their clamping setters, so a
            // clamped offset can shift the pivot.
            Offset = newOffCenter/(-zoom) - diff;

            Zoom = zoom;

            return true;
        }
    }
}
