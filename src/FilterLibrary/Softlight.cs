/*
 * Applies a soft contrast look in place. An optional grey-level stretch LUT is applied to the
 * image first. A desaturated copy is then optionally blurred, range-trimmed through a spline LUT
 * and tinted, and overlay-composited back onto the image at Strength opacity. A Vignette
 * sub-filter runs last, but only when its exterior effect type is not None, the value the
 * constructor starts it with. Each LUT goes to a native routine together with the image buffer.
 */
using System;
using System.Runtime.InteropServices;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class Softlight : StandardFilter
    {
        /// <summary>
        /// Native entry point taking the image buffer, stride, size and a 256-entry lookup table.
        /// </summary>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "LutWithAlphaClamp")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool LutWithAlphaClampNative(IntPtr ptr, int cbScan, int width, int height, ARGBPACKED[] lut);

        private double stretch;
        private double diffusion = 0.2;
        private double lowTrim;
        private double highTrim;
        private double strength = 0.5;
        private double saturation;
        private double hue = 0.3;

        /// <summary>
        /// The vignette is owned by this filter and exposed through VignetteEffect.
        /// </summary>
        private Vignette vignette = new Vignette();

        public Softlight()
        {
            InplaceProcessCore += Softlight_InplaceProcessCore;
            vignette.ExteriorEffectType = Vignette.EffectType.None;
        }

        /// <summary>
        /// Input range stretch maximum
        /// </summary>
        [NumberAttribute(0.0, 1.0, 0.0, 0.0, 100.0),
         DisplayAttribute("Stretch range", 0, Category="Effect")]
        public double Stretch
        {
            get { return stretch; }
            set { stretch = value; }
        }


        /// <summary>
        /// Interpolation between the final lut color and the background.
        /// </summary>
        [NumberAttribute(0.0, 1.0, 0.5, 0.0, 100.0),
         DisplayAttribute("Contrast", 0, Category="Effect")]
        public double Strength
        {
            get { return strength; }
            set { strength = value; }
        }


        /// <summary>
        /// Blur sigma multiplier applied to the diffuse postprocessing pass.
        /// </summary>
        [NumberAttribute(0.0, 0.5, 0.2, 0.0, 200.0),
         DisplayAttribute("Diffusion", 1, Category="Effect")]
        public double Diffusion
        {
            get { return diffusion; }
            set { diffusion = value; }
        }


        /// <summary>
        /// Output range trim low end.
        /// Stretches background slightly.
        /// </summary>
        [NumberAttribute(0.0, 1.0, 0.0, 0.0, 100.0),
         DisplayAttribute("Low trim", 0, Category="Effect")]
        public double LowTrim
        {
            get { return lowTrim; }
            set { lowTrim = value; }
        }


        /// <summary>
        /// Output range trim high end.
        /// Stretches background slightly.
        /// </summary>
        [NumberAttribute(0.0, 1.0, 0.0, 0.0, 100.0),
         DisplayAttribute("High trim", 0, Category="Effect")]
        public double HighTrim
        {
            get { return highTrim; }
            set { highTrim = value; }
        }


        /// <summary>
        /// Tinting saturation amount.
        /// </summary>
        [NumberAttribute(0.0, 1.0, 0.0, 0.0, 100.0),
         DisplayAttribute("Tint", 2, Category="Effect")]
        public double Saturation
        {
            get { return saturation; }
            set { saturation = value; }
        }


        /// <summary>
        /// Tinting hue adjustment amount.
        /// </summary>
        [NumberAttribute(0.0, 1.0, 0.3, 0.0, 360.0, NumberAttribute.NumericCategory.Linear),
         DisplayAttribute("Correction hue", 3, Category = "Effect")]
        public double Hue
        {
            get { return hue; }
            set { hue = value; }
        }


        /// <summary>
        /// passes the vignette effect.
        /// </summary>
        [DisplayAttribute("", 9, Category = "Vignette")]
        public StandardFilter VignetteEffect
        {
            get { return vignette; }
            // The setter casts to Vignette, so assigning any other StandardFilter throws
            // InvalidCastException; null is allowed and skips the vignette step.
            set { vignette = (Vignette)value; }
        }


        public override string ToString()
        {
            return "Soft Contrast";
        }


        private void Softlight_InplaceProcessCore(ImageLock image, double pixelAspect)
        {
            // Stretch multiplies each grey level by up to 1.2 (at stretch 1), rounds, and caps at
            // 255. With stretch 1, level 200 becomes 240 and levels from 213 up become 255. Each
            // table slot's alpha entry is its own index.
            if (stretch > 0.0)
            {
                ARGBPACKED[] stretchLut = new ARGBPACKED[256];
                for (int i = 0; i < 256; ++i)
                {
                    byte v = (byte)System.Math.Min(i * (1.0 + (stretch * 0.2)) + 0.5, 255.0);
                    stretchLut[i].b = v;
                    stretchLut[i].g = v;
                    stretchLut[i].r = v;
                    stretchLut[i].a = (byte)i;
                }

                LutWithAlphaClampNative(image.Scan0, image.Stride, image.Width, image.Height, stretchLut);
            }

            // Strength 0 skips the whole contrast pass. The clone leaves the original untouched as
            // the base for the overlay.
            if (strength > 0.0)
            {
                Desaturate desaturate = new Desaturate();
                using (ImageLock cloneImage = ImageManager.Instance.Clone(image))
                {
                    ImageLock softlightImage = desaturate.Process(cloneImage, pixelAspect);

                    if (diffusion > 0.0)
                    {
                        // Diffusion is passed as both of GaussianBlur's first two arguments, over
                        // all channels.
                        GaussianBlur blur = new GaussianBlur(diffusion, diffusion, ColorChannel.All);
                        softlightImage = blur.Process(softlightImage, pixelAspect);
                    }

                    if (lowTrim > 0.0 || highTrim > 0.0)
                    {
                        Spline spline = new Spline(Spline.SplineType.TCB);

                        // The TCB curve passes through (0, low), (0.5, 0.5) and (1, high). low and
                        // high move inward by at most a quarter, so trim 1 maps black to 0.25 or
                        // white to 0.75. Continuity is -1 at the ends and 0 at the midpoint.
                        double bias = 0.0;
                        double continuity = -1.0;

                        double low = 0.0 + (lowTrim * 0.25);
                        double high = 1.0 - (highTrim * 0.25);

                        spline.AddValue(0.0, low, bias, continuity, 0.0);
                        spline.AddValue(0.5, 0.5, bias, 0.0/*cont = 0 (straight line)*/, 0.0);
                        spline.AddValue(1.0, high, bias, continuity, 0.0);

                        ARGBPACKED[] splineLut = new ARGBPACKED[256];
                        for (int i = 0; i < 256; ++i)
                        {
                            double evalValue = spline.Evaluate(i / 255.0);
                            // Each spline value is rounded and bounded to 0..255 before the byte
                            // cast, so overshoot cannot wrap.
                            byte v = (byte)Macro.bound((evalValue * 255.0) + 0.5, 0.0, 255.0);
                            splineLut[i].b = v;
                            splineLut[i].g = v;
                            splineLut[i].r = v;
                            splineLut[i].a = (byte) i;
                        }

                        LutWithAlphaClampNative(softlightImage.Scan0, softlightImage.Stride, softlightImage.Width, softlightImage.Height, splineLut);
                    }

                    if (saturation > 0.0)
                    {
                        // Tint mode, with the chosen hue and saturation, colours only the overlay
                        // layer, not the original image.
                        HslAdjust hsl = new HslAdjust();
                        hsl.Mode = HslAdjust.AdjustmentMode.Tint;
                        hsl.TintHue = (float) hue;
                        hsl.TintSaturation = (float) saturation;
                        softlightImage = hsl.Process(softlightImage, pixelAspect);
                    }

                    // The processed copy is overlaid onto the original at strength opacity. The
                    // copy is then disposed, and the clone is disposed by its using block.
                    Composite.CompositeOp(image, softlightImage, Composite.CompositeMode.Overlay, strength);
                    softlightImage.Dispose();
                }
            }

            if (vignette != null && vignette.ExteriorEffectType != Vignette.EffectType.None)
            {
                image = vignette.Process(image, pixelAspect);
            }
        }
    }
}
