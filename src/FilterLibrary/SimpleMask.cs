/*
 * Wraps one MaskDefinition, chosen by Type, as a filter and runs it from the ProcessCore handler.
 * In MaskOnly mode the mask is drawn on opaque white and composited over a black-filled source, so
 * the output shows the mask itself. Every other mode applies the mask to the source directly.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Drawing;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class SimpleMask : StandardFilter
    {
        private MaskDefinition mask;
        private MaskDefinition.Type type = MaskDefinition.Type.Wipe;
        private MaskMode mode;

        public SimpleMask()
            : this(MaskDefinition.Type.Wipe, MaskMode.Disabled)
        {
        }

        public SimpleMask(MaskDefinition.Type type, MaskMode mode)
        {
            // The handler is attached before Type is set, and setting Type creates the mask
            // instance the handler uses.
            ProcessCore += SimpleMask_ProcessCore;
            Type = type;
            Mode = mode;
        }

        public SimpleMask(bool enabled)
            :this()
        {
            Enabled = enabled;
        }

        [DisplayAttribute("Mask mode")]
        public MaskMode Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
            }
        }

        [DisplayAttribute("Mask type"),
         PeerModifierAttribute]
        public MaskDefinition.Type Type
        {
            get
            {
                return this.type;
            }
            set
            {
                // The mask is created before the type is stored, so if Create throws, the
                // exception propagates and both fields keep their previous values.
                try
                {
                    this.mask = MaskDefinition.Create(value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                this.type = value;
            }
        }

        [DisplayAttribute("", Tags="topleading")]
        public MaskDefinition Mask
        {
            get { return this.mask; }
            // Setting Mask replaces the instance without changing Type.
            set { this.mask = value; }
        }

        public override string ToString()
        {
            return "Simple Mask";
        }

        public enum MaskMode
        {
            Disabled = 0,
            Effect,
            Source,
            [DisplayAttribute("Show mask only")] MaskOnly
        }

        private ImageLock SimpleMask_ProcessCore(ImageLock imageSrc, double pixelAspect)
        {
            if (mode == MaskMode.MaskOnly)
            {
                ImageLock newSrc = ImageManager.Instance.GetFilledImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat, Color.FromArgb(255, 255, 255, 255));
                newSrc = mask.Process(newSrc, pixelAspect);
                Composite.Fill(imageSrc, Color.FromArgb(255, 0, 0, 0));
                Composite.Over(imageSrc, newSrc);
                // newSrc is disposed after compositing; imageSrc, which now holds the mask view,
                // is what gets returned.
                newSrc.Dispose();

                return imageSrc;
            }

            return mask.Process(imageSrc, pixelAspect);
        }
    }
}
