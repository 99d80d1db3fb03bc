using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary.Resources;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    /// <summary>
    /// Filter for adjusting opacity (global alpha)
    /// </summary>
    public class Opacity : StandardFilter
    {
        private double opacity = 1.0;

		public Opacity() : base() { ProcessCore += new ProcessCallback(Opacity_ProcessCore); }
		public Opacity(double opacity) : this() { Value = opacity; }

        /// <summary>
        /// Opacity value. Higher is more opaque.
        /// </summary>
        [Display("_Opacity", 0)]
        public double Value
        {
            get{return opacity;}
            set{opacity = value;}
        }

        /// <summary>
        /// Implicit conversion to string
        /// </summary>
        /// <returns>The display string "Opacity"</returns>
        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(Opacity), "_Opacity");
        }

        /// <summary>
        /// True when the opacity is below one
        /// </summary>
        public override bool HasEffect
        {
            // Opacity of 1.0 or more counts as no effect, so callers may skip the filter. Any
            // value below one, including zero or a negative value, counts as an effect.
            get { return (opacity < 1.0); }
        }

        ImageLock Opacity_ProcessCore(ImageLock imageSrc, double pixelAspect)
        {
            // Multiplies the image in place and hands back the same lock, so the caller's source
            // buffer is changed.
            Composite.Multiply(imageSrc, opacity);
            return imageSrc;
        }
    }
}
