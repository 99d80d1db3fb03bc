/*
 * Supplies three preset image effects and a collection that previews them. DropShadow builds its
 * shadow from a copy of the image's alpha. It blurs that alpha with a GaussianBlur and rewrites it
 * in native code through a 256-entry color gradient. An outer shadow, optionally offset, is then
 * composited under the image; an inner shadow is clipped by the unblurred alpha and composited
 * over it. ModifyBoundingRect grows the layout box by the same offset and blur margins.
 * EffectsCollection is one shared list of blur, drop shadow and glow items, and it renders each
 * item as a sample label run through its filter.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary.Resources;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
	public class DropShadow : StandardFilter
	{
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMap")]
		static extern bool ChannelMapNative( IntPtr ptr, int cbScan, int channel, int width, int height, ARGBPACKED[] lut );
		[DllImport("CoreGraphics.Native.dll", EntryPoint = "MaskMultiply")]
		protected static extern bool MaskMultiplyNative( IntPtr ptr, int cbScan, IntPtr ptrMask, int cbScanMask, int width, int height, int ixChannel, double maskScale, double maskOffset );

		/// <summary>
		/// Amount and both offsets are relative values that GetPixelValue turns into pixels at
		/// process time; their Number attributes bound them to 0..0.2 and -0.1..0.1.
		/// </summary>
		private double amount = 0.01;
		private double dxOffset = 0.001;
		private double dyOffset = 0.001;
		private XmlColorFloat color = XmlColorFloat.FromArgb(255, 0, 0, 0);
		private bool innerShadow = false;

		public DropShadow()
		{
		}

		public DropShadow(bool enabled )
		{
			Enabled = enabled;
		}

		/// <summary>
		/// The Enabled flag goes through the constructor, and the five shadow fields are copied one
		/// by one.
		/// </summary>
		public override StandardFilter Clone()
		{
			DropShadow clone = new DropShadow( Enabled );
			clone.amount = amount;
			clone.dxOffset = dxOffset;
			clone.dyOffset = dyOffset;
			clone.color = color;
			clone.innerShadow = innerShadow;
			return clone;
		}

		[Display( "_Blur_amount", 0 )]
		[Number(0, 0.2, 0, NumberAttribute.InvariantType.None, 500)]
		public double Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		[Number(-0.1, 0.1, 0, NumberAttribute.InvariantType.None, 1000)]
		[Display( "_Horizontal_offset", 1)]
		public double HorizontalOffset
		{
			get { return dxOffset; }
			set { dxOffset = value; }
		}

		public bool InnerShadow
		{
			get { return innerShadow; }
			set { innerShadow = value; }
		}

		[Number(-0.1, 0.1, 0, NumberAttribute.InvariantType.None, 1000)]
		[Display("_Vertical_offset", 2)]
		public double VerticalOffset
		{
			get { return dyOffset; }
			set { dyOffset = value; }
		}

		[Display("_Shadow_color", 3)]
		public XmlColorFloat Color
		{
			get { return color; }
			set { color = value; }
		}

		public override string ToString()
		{
			return ResManager.GetDisplayString( typeof(DropShadow), "_Drop_Shadow");
		}

		/// <summary>
		/// Works in place: when it draws, it writes into image and returns that same lock,
		/// otherwise image comes back untouched. The offsets are converted to pixels first, dx
		/// horizontally and dy vertically, using the pixel aspect.
		/// </summary>
		public override ImageLock Process(ImageLock image, double pixelAspect)
		{
			ImageLock ret = image;
			ImageLock imageInner = null;
			double blurAmount = Amount;
			double dx = GetPixelValue(dxOffset, image.Width, image.Height, pixelAspect, false);
			double dy = GetPixelValue(dyOffset, image.Width, image.Height, pixelAspect, true);
			if (Enabled)
			{
				// Nothing is drawn when there is no blur and both pixel offsets are within 1e-5 of
				// zero.
				if (blurAmount > 0.0 || Macro.IsOutsideEpsilon(dx, 0.0, 1.0e-5) || Macro.IsOutsideEpsilon(dy, 0.0, 1.0e-5))
				{
					using (ImageLock imageCopy = ImageManager.Instance.GetImageLock(image.Width, image.Height, PixelFormat.PArgb32bpp))
					{
						// Only the alpha channel is blurred, with channel scale 1 and offset 0.
						// Unit type and reference scale are copied so the amount is measured the
						// same way as this filter's.
						GaussianBlur blur = new GaussianBlur(blurAmount, blurAmount, ColorChannel.Alpha);
						blur.DefaultUnitType = DefaultUnitType;
						blur.ReferenceScale = ReferenceScale;
						blur.ChannelBlurOffset = 0.0;
						blur.ChannelBlurScale = 1.0;
						Composite.CopyChannel(imageCopy, ColorChannel.Alpha, 0, 0, image, ColorChannel.Alpha, new Rectangle(0, 0, image.Width, image.Height));
						if (innerShadow)
						{
							// The inner-shadow mask is taken before blurring, so it keeps the
							// sharp alpha edge that later clips the shadow.
							imageInner = ImageManager.Instance.Clone(imageCopy);
						}
						XmlColorFloat colorPremul = color;
						// The gradient uses the premultiplied color, to match the PArgb32bpp
						// images it is applied to.
						colorPremul.Premultiply(true);
						using (ImageLock imageCopyBlur = blur.Process(imageCopy, pixelAspect))
						{
							Gradient gradient = new Gradient();
							// The outer gradient runs from transparent at 0 to the shadow color at
							// 1. The inner one swaps the ends, so its color is strongest where the
							// blurred value is lowest.
							gradient.AddGradientPoint(0.0, innerShadow ? colorPremul : XmlColorFloat.FromArgb(0.0f, 0, 0, 0));
							gradient.AddGradientPoint(1.0, innerShadow ? XmlColorFloat.FromArgb(0f, 0, 0, 0) : colorPremul );
							ARGBPACKED[] lut = gradient.GetLUT(256);
							// Rewrites the blurred copy through the 256-entry table, keyed on
							// channel index 3.
							ChannelMapNative(imageCopyBlur.Scan0, imageCopyBlur.Stride, 3, imageCopyBlur.Width, imageCopyBlur.Height, lut);
							if (innerShadow)
							{
								MaskMultiplyNative(imageCopyBlur.Scan0, imageCopyBlur.Stride, imageInner.Scan0, imageInner.Stride, imageCopyBlur.Width, imageCopyBlur.Height, 3, 1.0, 0.0);
								Composite.Over(image, imageCopyBlur);
							}
							else
							{
								// This tolerance is wider than the 1e-5 check above, so offsets
								// between 1e-5 and 1e-4 pixels reach this point but are drawn
								// unshifted.
								if (Macro.IsWithinEpsilon(dx, 0.0, 0.0001) && Macro.IsWithinEpsilon(dy, 0.0, 0.0001))
								{
									Composite.Under(image, imageCopyBlur);
								}
								else
								{
									// Places the whole shadow at (dx, dy) beneath the image; for
									// example, dx 4 and dy -3 shift it 4 pixels in +x and 3 in -y.
									Composite.Under(image, new RectangleF((float)dx, (float)dy, imageCopyBlur.Width, imageCopyBlur.Height), imageCopyBlur, new RectangleF(0, 0, imageCopyBlur.Width, imageCopyBlur.Height));
								}
							}
						}
						ret = image;
					}
				}
			}
			// Disposed after the using blocks; it stays null when innerShadow is off or nothing
			// was drawn.
			if (imageInner != null)
			{
				imageInner.Dispose();
			}
			return ret;
		}

		/// <summary>
		/// Only outer shadows grow the box. It grows first by the absolute pixel offsets on each
		/// side, so offsets of 3 and -2 add 3 left and right and 2 top and bottom. Then it grows by
		/// the blur's own margin, and the result is merged with the original rect.
		/// </summary>
		public override RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect)
		{
			RectangleF ret = rect;
			if (Enabled && ExpandBoundingBox && !innerShadow)
			{
				double x = GetPixelValue(dxOffset, rect.Width, rect.Height, pixelAspect, false);
				double y = GetPixelValue(dyOffset, rect.Width, rect.Height, pixelAspect, true);
				ret.Inflate((float)Math.Abs(x), (float)Math.Abs(y));

				GaussianBlur blur = new GaussianBlur(amount, amount, ColorChannel.All);
				blur.ReferenceScale = ReferenceScale;
				blur.DefaultUnitType = DefaultUnitType;
				ret = blur.ModifyBoundingRect(ret, pixelAspect);
			}
			return Node.MergeBoundingBox(rect, ret);
		}
	}

	/// <summary>
	/// Collection entry that wraps one StandardFilter and a display description; InnerItem exposes
	/// the filter.
	/// </summary>
	public class EffectsCollectionItem : CollectionItem, IPostDeserialize
	{
		private StandardFilter filter;

		public EffectsCollectionItem()
		{
		}

		public EffectsCollectionItem(StandardFilter filter, string description)
		{
			this.filter = filter;
			this.Description = description;
		}

		[XmlElement("filter", IsNullable=true)]
		public StandardFilter Filter
		{
			get { return filter; }
			set { filter = value; }
		}

		#region CollectionItem Members

		public override object InnerItem
		{
			get { return filter; }
		}

		/// <summary>
		/// Deep-copies through filter.Clone(), so Filter must be non-null here even though the XML
		/// element allows null.
		/// </summary>
		public override object Clone()
		{
			EffectsCollectionItem ret = new EffectsCollectionItem( filter.Clone(), Description );
			return ret;
		}

		#endregion

		#region IPostDeserialize Members

		public void PostDeserialize()
		{
			StandardFilter f = this.filter;
		}

		#endregion
	}

	/// <summary>
	/// The private constructor and the nested holder class make Instance a single shared object,
	/// built when it is first needed.
	/// </summary>
	public class EffectsCollection : Collection<EffectsCollectionItem>
	{
		private EffectsCollection()
		{
			this.Description = ResManager.GetDisplayString( typeof(EffectsCollection), "_Effects");

			// The three built-in presets come first, each enabled, and LoadCustomItems appends any
			// further entries after them.
			Items.Add(new EffectsCollectionItem(new GaussianBlur(true), EffectDisplayString(typeof(GaussianBlur))));
			Items.Add(new EffectsCollectionItem(new DropShadow(true), EffectDisplayString(typeof(DropShadow))));
			Items.Add(new EffectsCollectionItem(new Glow(true), EffectDisplayString(typeof(Glow))));

			LoadCustomItems(typeof(EffectsCollectionItem));
		}

		/// <summary>
		/// Only the three built-in filter types have labels; any other type gets an empty string
		/// and so a blank preview label.
		/// </summary>
		string EffectDisplayString( System.Type type )
		{
			if (type == typeof(GaussianBlur))
				return DisplayStrings._Blur;
			if (type == typeof(DropShadow))
				return DisplayStrings._Drop_Shadow;
			if (type == typeof(Glow))
				return DisplayStrings._Glow;
			return String.Empty;
		}

		private class StaticConstructor
		{
			internal static readonly EffectsCollection Instance = new EffectsCollection();
		}

		public static EffectsCollection Instance
		{
			get
			{
				return StaticConstructor.Instance;
			}
		}

		private Font font;
		private StringFormat format;

		/// <summary>
		/// Draws a preview. The filter's label goes in white on a transparent image two pixels
		/// smaller than the canvas, the filter is applied to that image, and the result is drawn at
		/// (1,1). A canvas 2 pixels or less in either dimension draws nothing.
		/// </summary>
		public override void DrawItem(GraphicsState gs, CanvasNode canvas, ICollectionItem item, double progress)
		{
			EffectsCollectionItem filterItem = (EffectsCollectionItem)item;
			int w = (int)(canvas.Dimensions.Width - 2.0f);
			int h = (int)(canvas.Dimensions.Height - 2.0f);
			if (w > 0 && h > 0)
			{
				if (font == null)
				{
					// Font and format are created on the first draw and reused by every later
					// call.
					font = new Font("Arial", 25, GraphicsUnit.Pixel);
					format = new StringFormat(StringFormatFlags.NoWrap);
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
				}

				using (ImageLock tmpImage = ImageManager.Instance.GetFilledImageLock(w, h, PixelFormat.PArgb32bpp, Color.FromArgb(0, 0, 0, 0)))
				{
					using (Bitmap tmpBitmap = ImageManager.Instance.BitmapFromImageLock(tmpImage))
					using( Graphics gl = Graphics.FromImage(tmpBitmap))
					{
						gl.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
						using (Brush brush = new SolidBrush(Color.FromArgb(255, 255, 255, 255)))
						{
							RectangleF rect = new RectangleF(0, 0, canvas.Dimensions.Width, canvas.Dimensions.Height);
							gl.DrawString(EffectDisplayString(filterItem.Filter.GetType()), font, brush, rect, format);
						}
					}

					// Setting ReferenceScale to the preview width makes relative amounts scale
					// with the thumbnail; this changes the item's own filter. Process's return
					// value is not kept, and the drawn bitmap is read from tmpImage afterwards.
					filterItem.Filter.ReferenceScale = w;
					filterItem.Filter.Process(tmpImage, 1.0);
					using (Bitmap tmpBitmap = ImageManager.Instance.BitmapFromImageLock(tmpImage))
					{
						gs.Graphics.DrawImageUnscaled(tmpBitmap, 1, 1);
					}
				}
			}
		}
	}
}
