using System;
using System.Linq;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary.Resources;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    #region Base Class
	/// <summary>
	/// Mask filter base class. Derived classes register a ProcessCore handler.
	/// </summary>
	[XmlInclude(typeof(RectangleMask))]
	[XmlInclude(typeof(BarMask))]
	[XmlInclude(typeof(WipeMask))]
	[XmlInclude(typeof(EllipseMask))]
	public class MaskDefinition : StandardFilter
	{
        /// <summary>
        /// Type indicator
        /// </summary>
		public enum Type
		{
            /// <summary>
            /// Rectangle positioned in the middle of image
            /// </summary>
			Rectangle,
            /// <summary>
            /// Horizontal bar going across in middle
            /// </summary>
			Bar,
            /// <summary>
            /// Set left or right of image masked based on overall mask
            /// </summary>
			Wipe,
            /// <summary>
            /// Ellipse in center of image
            /// </summary>
			Ellipse
		}
		
        private bool alphamask = false;

        #region DllImports
        /// <summary>
        /// Allows for the application of masks with varying weights across all pixels.
        /// MaskMultiply sets the Intensity of each pixel to the value of the
        /// Red channel for that pixel in a mask.  In this way the intensity can
        /// be locally modified.
        /// </summary>
        /// <param name="ptr">Pointer to first byte in image buffer</param>
        /// <param name="cbScan">Pitch/stride</param>
        /// <param name="ptrMask">Pointer to first byte in mask buffer</param>
        /// <param name="cbScanMask">Pitch/stride of mask</param>
        /// <param name="width">Image width in pixels</param>
        /// <param name="height">Image height in pixels</param>
        /// <param name="ixChannel">Which image channel to multiply</param>
        /// <param name="maskScale">Scaling applied to mask value</param>
        /// <param name="maskOffset">Offset applied to mask value</param>
        /// <returns>true for success</returns>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "MaskMultiply")]
        protected static extern bool MaskMultiplyNative(IntPtr ptr, int cbScan, 
            IntPtr ptrMask, int cbScanMask, int width, int height, int ixChannel,
            double maskScale, double maskOffset);

        /// <summary>
        /// Multiplies a channel in the image by a channel in the mask.
        /// </summary>
        /// <param name="ptr">Pointer to first byte in image buffer</param>
        /// <param name="cbScan">Pitch/stride</param>
        /// <param name="ixChannel">Which image channel to multiply</param>
        /// <param name="ptrMask">Pointer to first byte in mask buffer</param>
        /// <param name="cbScanMask">Pitch/stride of mask</param>
        /// <param name="ixChannelMask">Which mask channel to use for multiplier</param>
        /// <param name="width">Image width in pixels</param>
        /// <param name="height">Image height in pixels</param>
        /// <param name="maskScale">Scaling applied to mask value</param>
        /// <param name="maskOffset">Offset applied to mask value</param>
        /// <returns>true for success</returns>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "MultiplyChannel")]
        protected static extern bool MultiplyChannelNative(IntPtr ptr, int cbScan, int ixChannel, 
            IntPtr ptrMask, int cbScanMask, int ixChannelMask, int width, int height, 
            double maskScale, double maskOffset);
        #endregion

		/// <summary>
		/// AlphaMask multiplies only the alpha channel in the image by the shade of
		/// the mask and ignores the rgb channels.  Otherwise, the rgb channels are
		/// affected by the mask values.  In either mode, computation takes place in the
		/// alpha channel, but if AlphaMask is selected, the rgb channels are ignored.
		/// </summary>
		public bool AlphaMask 
		{
			get {return alphamask;} 
			set {alphamask = value;} 
		}

        #region Protected Methods
		/// <summary>
		/// Multiply an image with a mask
		/// </summary>
		/// <param name="ptr">Image buffer</param>
		/// <param name="cbScan">Scan width</param>
		/// <param name="ptrMask">Mask buffer</param>
		/// <param name="cbScanMask">Mask buffer scan width</param>
		/// <param name="width">Image width</param>
		/// <param name="height">Image height</param>
		/// <param name="ixChannel">Which channel to process</param>
		/// <param name="maskScale">Scaling factor for mask channel</param>
		/// <param name="maskOffset">Offset for mask channel (pre-scaling)</param>
		protected void MaskMultiply(IntPtr ptr, int cbScan, IntPtr ptrMask,
			int cbScanMask, int width, int height, int ixChannel,
			double maskScale, double maskOffset)
		{
			// In alpha mode only channel 3 of the image is multiplied by the chosen mask channel.
			// Otherwise the native mask multiply applies the mask to the pixel.
			if (alphamask)
			{
				MultiplyChannelNative(ptr, cbScan, 3, ptrMask, cbScanMask, ixChannel, width, height,
					maskScale, maskOffset);
			}
			else
			{
				MaskMultiplyNative(ptr, cbScan, ptrMask, cbScanMask, width, height,
					ixChannel, maskScale, maskOffset);
			}
		}
        #endregion

		/// <summary>
		/// Create a new mask object
		/// </summary>
		/// <param name="type">Type of mask</param>
		/// <returns>New mask object of the specified type</returns>
		static public MaskDefinition Create(Type type)
		{
			switch (type)
			{
				case Type.Rectangle:
					return new RectangleMask();
				case Type.Bar:
					return new BarMask();
                case Type.Wipe:
                    return new WipeMask();
                case Type.Ellipse:
                    return new EllipseMask();
			}
			// A value outside the enum returns null.
			return null;
		}
	}
    #endregion

    #region EllipseMask
    /// <summary>
    /// Ellipse shaped layer centered on image.
    /// </summary>
    public class EllipseMask : MaskDefinition
    {
        #region Parameters
        /// <summary>
        /// Softness of the Ellipse edge blur.
        /// </summary>
        [Number(0, 0.7, 0, 0, 100), Display("Softness", 0)]
        public double Blur { get { return blur; } set { blur = value; } }
        /// <summary>
        /// Width of Ellipse.
        /// </summary>
        [Number(0, 1, 0.5, 0, 100), Display("Width", 0)]
        public double Width { get { return width; } set { width = value; } }
        /// <summary>
        /// Height of Ellipse.
        /// </summary>
		[Number(0, 1, 0.5, 0, 100), Display("Height", 0)]
        public double Height { get { return height; } set { height = value; } }
        /// <summary>
        /// Horizontal position of Ellipse center.
        /// </summary>
		[Number(0, 1, 0.5, 0, 100), Display("X position", 0)]
        public double XPosition { get { return xpos; } set { xpos = value; } }
        /// <summary>
        /// Vertical position of Ellipse center.
        /// </summary>
		[Number(0, 1, 0.5, 0, 100), Display("Y position", 0)]
        public double YPos { get { return ypos; } set { ypos = value; } }
        /// <summary>
        /// Flips mask to be opaque outside of the ellipse instead of inside.
        /// </summary>
        public bool Inverted { get { return inverted; } set { inverted = value; } }

        private double blur;
        private double width = 0.5;
        private double height = 0.5;
        private double xpos = 0.5;
        private double ypos = 0.5;
        private bool inverted;
        #endregion

        /// <summary>
        /// Initialize Ellipse filter.
        /// </summary>
        public EllipseMask() : base() { ProcessCore += new ProcessCallback(EllipseMask_ProcessCore); }
        ImageLock EllipseMask_ProcessCore(ImageLock imageSrc, double pixelaspect)
        {
            // The mask canvas starts fully transparent, so everything outside the shape has a mask
            // value of zero.
            System.Drawing.Color transparent     = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            System.Drawing.Color opaque_white     = System.Drawing.Color.FromArgb(255, 255, 255, 255);

            int width_n = imageSrc.Width;
            int height_n = imageSrc.Height;
            // Outset the mask image so we don't clip the blurred mask
            if (blur > 0)
            {
                // With blur, the canvas is made 25% larger so the blur can spread past the image
                // edge without clipping. For example, 1920x1080 becomes 2400x1350.
                width_n = (int)(imageSrc.Width * 1.25);
                height_n = (int)(imageSrc.Height * 1.25);
            }

            ImageLock im = ImageManager.Instance.GetFilledImageLock(width_n, height_n,
                imageSrc.PixelFormat, transparent);

            // Create the circle
            NodeLibrary.EllipseNode circle = new NodeLibrary.EllipseNode();
            circle.Visible = true;
            // The shape is given in 0..1 image units and centred on the position. Width and Height
            // are full extents, not radii.
            circle.RectangleF = new System.Drawing.RectangleF((float)(xpos - width / 2),
                										(float)(ypos - height / 2),
                										(float)width, (float)height);
            circle.Style = new NodeLibrary.ShapeNodeStyle(opaque_white, 
												System.Drawing.Color.Empty, 0f);

            // Prepare to draw the mask into the bitmap with the mask size relative to the
            // image size and centered.
            Matrix2D m = new Matrix2D();
            // The transform is applied in reverse order: it shifts by -0.5 to centre the unit
            // square, scales to image pixels, then moves to the canvas centre. This keeps the
            // shape aligned with the image even on an enlarged canvas.
            m.Translate(width_n / 2f, height_n / 2f);
            m.Scale(imageSrc.Width, imageSrc.Height);
            m.Translate(-0.5f, -0.5f);
            circle.DrawTo(im, m);

            if (blur > 0)
            {
                // The blur is applied to the blue channel. The white fill makes every channel
                // carry the same shape, and only channel 0 is read later.
                GaussianBlur gblur = new GaussianBlur(blur, blur, ColorChannel.Blue);
                im = gblur.Process(im, pixelaspect);
            }

            // Calulate the offset relative to the mask from whence to take the mask
            int xOffset = (width_n - imageSrc.Width) / 2;
            int yOffset = (height_n - imageSrc.Height) / 2;
            // Pointer to first byte in mask at offset from beginning of buffer
            IntPtr ptrMask = new IntPtr(im.Scan0.ToInt64() + yOffset * im.Stride + xOffset * 4);
            // arguments to MaskMultiply change based on inverted flag
            double maskScale = 1;
            double maskOffset = 0;
            if (inverted)
            {
                // Inversion uses 255 minus the value, so the inside of the shape becomes clear and
                // the outside opaque.
                maskScale = -1; maskOffset = 255;
            }

            // Multiply the mask into the image
            MaskMultiply(imageSrc.Scan0, imageSrc.Stride, ptrMask,
                im.Stride,
                imageSrc.Width, imageSrc.Height, 0, maskScale, maskOffset);

            // The canvas is released before returning. The source image was changed in place and
            // is the one returned.
            im.Dispose();
            return imageSrc;
        }
    }
    #endregion

    #region RectangleMask
    /// <summary>
    /// Mask a rectangle shaped portion of the image.  Cannot rotate rectangle.
    /// </summary>
    public class RectangleMask : MaskDefinition
    {
        #region Parameters
        /// <summary>
        /// Edge blur of the mask rectangle
        /// </summary>
        [Display("Softness", 0), Number(0, 0.5, 0, 0, 100)]
        public double Blur { get { return blur; } set { blur = value; } }
        /// <summary>
        /// Relative horizontal width of the rectangle
        /// </summary>
        [Display("Width", 0), Number(0, 1, 0.5, 0, 100)]
        public double Width { get { return width; } set { width = value; } }
        /// <summary>
        /// Relative vertical height of the rectangle
        /// </summary>
        [Display("Height", 0), Number(0, 1, 0.5, 0, 100)]
        public double Height { get { return height; } set { height = value; } }
        /// <summary>
        /// Radius of the rectangle corners
        /// </summary>
        [Display("Corner radius", 0), Number(0, 1, 0, 0, 100)]
        public double CornerRadius { get { return corner; } set { corner = value; } }
        /// <summary>
        /// Relative horizontal position of the rectangle
        /// </summary>
        [Display("X position", 0), Number(0, 1, 0.5, 0, 100)]
        public double XPosition { get { return xpos; } set { xpos = value; } }
        /// <summary>
        /// Relative vertical position of the rectangle
        /// </summary>
        [Display("Y position", 0), Number(0, 1, 0.5, 0, 100)]
        public double YPos { get { return ypos; } set { ypos = value; } }
        /// <summary>
        /// Invert mask to be opaque outside of the rectangle instead of inside.
        /// </summary>
        public bool Inverted { get { return inverted; } set { inverted = value; } }

        private double blur;
        private double width = 0.5;
        private double height = 0.5;
        private double corner;
        private double xpos = 0.5;
        private double ypos = 0.5;
        private bool inverted;
        #endregion

        /// <summary>
        /// Create a Rectangle mask layer.
        /// </summary>
        public RectangleMask() : base() { ProcessCore += new ProcessCallback(RectangleMask_ProcessCore); }
        ImageLock RectangleMask_ProcessCore(ImageLock imageSrc, double pixelaspect)
        {
            System.Drawing.Color transparent = System.Drawing.Color.FromArgb(0, 0, 0, 0);
            System.Drawing.Color opaque_white = System.Drawing.Color.FromArgb(255, 255, 255, 255);

            int width_n = imageSrc.Width;
            int height_n = imageSrc.Height;
            // Outset the mask image so we don't clip the blurred mask
            if (blur > 0)
            {
                // Canvas grows 25% when softened so the blur is not clipped at the image border.
                width_n = (int)(imageSrc.Width * 1.25);
                height_n = (int)(imageSrc.Height * 1.25);
            }

            ImageLock im = ImageManager.Instance.GetFilledImageLock(width_n, height_n,
                imageSrc.PixelFormat, transparent);

            // Create the rectangle
            NodeLibrary.RectangleNode rect = new NodeLibrary.RectangleNode();
            rect.Visible = true;
            rect.RectangleF = new System.Drawing.RectangleF((float)(xpos - width / 2),
                                                (float)(ypos - height / 2),
                                                (float)width, (float)height);
            // A near-zero width or height skips drawing, so the empty mask hides the whole image,
            // or keeps it whole when inverted.
            if (width > 0.00001 && height > 0.00001)
            {
                rect.Style = new NodeLibrary.ShapeNodeStyle(opaque_white,
                                                    System.Drawing.Color.Empty, 0f);
                double ia = imageSrc.Width / (double)imageSrc.Height;
                // Corner radii are a third of CornerRadius in unit space. The horizontal radius is
                // divided by the image aspect and the pixel aspect, so the corners look round. For
                // example, 0.3 on a 16:9 image with square pixels gives a horizontal radius of 0.1
                // divided by 1.78, about 0.056.
                rect.XRadius = (float)(corner / pixelaspect / 3f / ia);
                rect.YRadius = (float)(corner / 3f);

                // Prepare to draw the mask into the bitmap with the mask size relative to the
                // image size and centered.
                Matrix2D m = new Matrix2D();
                // The canvas is centred as in EllipseMask, so an enlarged canvas keeps the shape
                // aligned with the image.
                m.Translate(width_n / 2f, height_n / 2f);
                m.Scale(imageSrc.Width, imageSrc.Height);
                m.Translate(-0.5f, -0.5f);
                rect.DrawTo(im, m);
                if (blur > 0)
                {
                    // The blur runs only when something was drawn. The blue channel is used
                    // because the fill is white.
                    GaussianBlur gblur = new GaussianBlur(blur, blur, ColorChannel.Blue);
                    im = gblur.Process(im, pixelaspect);
                }
            }

            // Calulate the offset relative to the mask from whence to take the mask
            int xOffset = (width_n - imageSrc.Width) / 2;
            int yOffset = (height_n - imageSrc.Height) / 2;
            // Pointer to first byte in mask at offset from beginning of buffer
            IntPtr ptrMask = new IntPtr(im.Scan0.ToInt64() + yOffset * im.Stride + xOffset * 4);
            // arguments to MaskMultiply change based on inverted flag
            double maskScale = 1;
            double maskOffset = 0;
            if (inverted)
            {
                // Inverting as 255 minus the value makes the rectangle clear and the area
                // outside it opaque.
                maskScale = -1; maskOffset = 255;
            }

            // Multiply the mask into the image
            MaskMultiply(imageSrc.Scan0, imageSrc.Stride, ptrMask,
                im.Stride,
                imageSrc.Width, imageSrc.Height, 0, maskScale, maskOffset);
            im.Dispose();
            return imageSrc;
        }
    }
    #endregion
}
