using System;
using System.Drawing;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	/// <summary>
	/// Filter step that returns the image holding its result, which may be the image passed in.
	/// </summary>
	public delegate ImageLock ProcessCallback(ImageLock image, double pixelAspect);

	/// <summary>
	/// Filter step that changes the image in place.
	/// </summary>
	public delegate void InplaceProcessCallback(ImageLock image, double pixelAspect);

	/// <summary>
	/// Base of the filters. A filter registers its work on ProcessCore or InplaceProcessCore, or
	/// overrides Process.
	/// </summary>
	[XmlInclude(typeof(GaussianBlur))]
	[XmlInclude(typeof(DropShadow))]
	[XmlInclude(typeof(Glow))]
	[XmlInclude(typeof(FillLight))]
	[XmlInclude(typeof(Softlight))]
	[XmlInclude(typeof(Opacity))]
	[XmlInclude(typeof(HslAdjust))]
	[XmlInclude(typeof(SimpleMask))]
	[XmlInclude(typeof(MaskDefinition))]
	[XmlInclude(typeof(Desaturate))]
	[XmlInclude(typeof(Vignette))]
	public class StandardFilter
	{
		/// <summary>
		/// The image side that relative amounts are fractions of when no reference scale is set.
		/// </summary>
		public enum UnitType
		{
			Height,
			Width
		}

		private bool enabled = true;
		private bool expandBoundingBox = true;
		private double referenceScale;
		private UnitType defaultUnitType = UnitType.Height;

		public event ProcessCallback ProcessCore;
		public event InplaceProcessCallback InplaceProcessCore;

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool ExpandBoundingBox
		{
			get { return expandBoundingBox; }
			set { expandBoundingBox = value; }
		}

		/// <summary>
		/// Pixels that a relative amount of 1 stands for; zero or less uses the image side.
		/// </summary>
		public double ReferenceScale
		{
			get { return referenceScale; }
			set { referenceScale = value; }
		}

		public UnitType DefaultUnitType
		{
			get { return defaultUnitType; }
			set { defaultUnitType = value; }
		}

		/// <summary>
		/// False when the settings leave every image unchanged.
		/// </summary>
		public virtual bool HasEffect
		{
			get { return true; }
		}

		/// <summary>
		/// Copy of the serialized settings.
		/// </summary>
		public virtual StandardFilter Clone()
		{
			return (StandardFilter)SerializerCache.CloneUsingXmlSerialization(this);
		}

		/// <summary>
		/// Runs ProcessCore and then InplaceProcessCore, and returns the image holding the result.
		/// A disabled filter, or one without effect, returns the image unchanged.
		/// </summary>
		public virtual ImageLock Process(ImageLock image, double pixelAspect)
		{
			ImageLock ret = image;
			if (Enabled && HasEffect)
			{
				if (ProcessCore != null)
				{
					ret = ProcessCore(ret, pixelAspect);
				}
				if (InplaceProcessCore != null)
				{
					InplaceProcessCore(ret, pixelAspect);
				}
			}
			return ret;
		}

		/// <summary>
		/// The box that the filtered content of rect covers.
		/// </summary>
		public virtual RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect)
		{
			return rect;
		}

		/// <summary>
		/// Converts a relative amount to pixels across (vertical false) or down an image of the
		/// given size.
		/// </summary>
		public double GetPixelValue(double value, double width, double height, double pixelAspect, bool vertical)
		{
			double scale = referenceScale > 0.0 ? referenceScale : (defaultUnitType == UnitType.Width ? width : height);
			return vertical ? value * scale : value * scale / pixelAspect;
		}
	}
}
