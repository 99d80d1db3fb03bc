/*
 * Holds the character formatting of one text run and converts it between three forms: editable
 * properties, a compact XML form, and WPF TextRunProperties for layout. WriteXml writes only the
 * values that differ from a shared default instance, and ReadXml reads attributes and child
 * elements straight into the fields. A reflection walk over read/write properties builds dotted
 * binding paths, and both the deep comparison and the copy visit leaf values through it by way of
 * DataBinding. The WPF Typeface is built lazily and cached until a font setter clears it, and
 * CreateTextRunProperties uses it to snapshot the current settings.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;

using Sony.RaldaVo.TextGen.CorePrimitives;
using sdn = System.Drawing;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary.MetaText
{
	/// <summary>
	/// Allows the individual specification of the different character formatting properties
	/// of the run of text.
	/// </summary>
	public class MetaTextSpanProperties : IXmlSerializable, ICloneable
	{
		#region Xml serialized members
		[DisplayAttribute("_Font_family", 0, Category = "_Text")]
		[XmlAttribute("fontfamily")]
		public string FontFamily
		{
			get { return fontFamily; }
			set
			{
				fontFamily = value;
				// Clearing the cache makes the Typeface getter rebuild from the new family the
				// next time it is read.
				typeface = null;
			}
		}

		[NumberAttribute(0.2, 10.0, 1.0)]
		[XmlAttribute("emsize")]
		[DisplayAttribute("_Font_size", 1, Category = "_Text")]
		public double EmSize
		{
			get { return emSize; }
			set
			{
				emSize = value;
				typeface = null;
			}
		}

		[XmlAttribute("fontstyle")]
		[DisplayAttribute("_Font_style", 2, Category = "_Text")]
		public FontStyleEnum FontStyle
		{
			get { return fontStyle; }
			set
			{
				fontStyle = value;
				typeface = null;
			}
		}

		/// <summary>
		/// Get the Windows typeface reference from the fontfamily, fontweight etc.
		/// </summary>
		[XmlIgnore]
		public Typeface Typeface
		{
			get
			{
				// Built on the first read after construction or after a setter cleared it. Stretch
				// is always Normal, and a style or weight outside the enums throws from the
				// conversion helpers.
				if (typeface == null)
				{
					typeface = new Typeface(new FontFamily(fontFamily),
						WindowsFontStyle(fontStyle), WindowsFontWeight(fontWeight), FontStretches.Normal);
				}
				return typeface;
			}
		}

		[DisplayAttribute("_Font_weight", 3, Category = "_Text")]
		[XmlAttribute("fontweight")]
		public FontWeightEnum FontWeight
		{
			get { return fontWeight; }
			set
			{
				fontWeight = value;
				typeface = null;
			}
		}

		[NumberAttribute(-1.0, 1.0, 0.0)]
		[DisplayAttribute("_Slant", 5, Category = "_Text")]
		[XmlAttribute("slant")]
		public double Slant
		{
			get { return slant; }
			set { slant = value;}
		}

		[XmlAttribute("line-alignment")]
		[DisplayAttribute("_Line_alignment", 6, Category = "_Text")]
		public Alignment LineAlignment
		{
			get { return lineAlignment; }
			set { lineAlignment = value; }
		}

		[DisplayAttribute("_Line_margin", 7, Category = "_Text")]
		[XmlAttribute("line-margin")]
		[NumberAttribute(-5.0, 5.0, 0.0)]
		public double LineMargin
		{
			get { return lineMargin; }
			set { lineMargin = value; }
		}

		/// <summary>
		/// Has XmlIgnore and is also absent from ReadXml and WriteXml, so it is never saved. Full
		/// comparisons through CompareProperty skip it.
		/// </summary>
		[NumberAttribute(-0.2, 0.2, 0.0)]
		[DisplayAttribute("_Custom_kerning", 8, Category = "_Text")]
		[XmlIgnore]
		public double Kerning
		{
			get { return kerning; }
			set { kerning = value; }
		}

		/// <summary>
		/// The style setters store whatever reference is given. WriteXml calls IsEquivalent on each
		/// style object, so none of them may be null when saving.
		/// </summary>
		[DisplayAttribute("_Style", 20, Category = "_Style")]
		[XmlElement("style")]
		public ShapeNodeStyle Style
		{
			get { return style;	}
			set { style = value; }
		}

		[DisplayAttribute("_Background", 21, Category = "_Style", ActivationBinding = "Enabled")]
		[XmlElement("background-style")]
		public FillStyle BackgroundStyle
		{
			get { return backgroundStyle;	}
			set { backgroundStyle = value; }
		}

		[DisplayAttribute("_Strikethrough", 22, Category = "_Style", ActivationBinding = "Enabled")]
		[XmlElement("strikethrough-style")]
		public StrokeStyle StrikeThroughStyle
		{
			get { return strikeThroughStyle;	}
			set { strikeThroughStyle = value; }
		}

		[DisplayAttribute("_Underline", 23, Category = "_Style", ActivationBinding = "Enabled")]
		[XmlElement("underline-style")]
		public StrokeStyle UnderlineStyle
		{
			get { return underlineStyle;	}
			set { underlineStyle = value; }
		}

        [DisplayAttribute("", 40, Category = "_OpenType")]
		[XmlElement("typographicproperties")]
		public MetaTextTypographyProperties TypographicProperties
		{
			get { return typographicProperties; }
			set { typographicProperties = value; }
		}
		#endregion

		/// <summary>
		/// These initial values are the defaults that WriteXml omits, because Default is built from
		/// the same initializers. fontStyle starts at Normal and lineAlignment at Near, the first
		/// member of each enum.
		/// </summary>
		string fontFamily = "Arial";
		double emSize = 1.0;
		FontStyleEnum fontStyle;
		FontWeightEnum fontWeight = FontWeightEnum.Normal;
		double slant;
		Alignment lineAlignment;
		double lineMargin;
		double kerning;
		/// <summary>
		/// Lazily built cache for the Typeface property; null means it has not been built yet or
		/// must be rebuilt.
		/// </summary>
		Typeface typeface;
		ShapeNodeStyle style = new ShapeNodeStyle(sdn.Color.FromArgb(255, 255, 255, 255),
			sdn.Color.FromArgb(255, 128, 128, 128), 0.0f, ShapeNodeStyle.StrokeOrderEnum.Under);
		FillStyle backgroundStyle = new FillStyle(sdn.Color.FromArgb(128, 64, 64, 128), false);
		StrokeStyle strikeThroughStyle = new StrokeStyle(sdn.Color.FromArgb(218, 218, 75, 75), 0.08f, false);
		StrokeStyle underlineStyle = new StrokeStyle(sdn.Color.FromArgb(218, 255, 255, 255), 0.08f, false);
		MetaTextTypographyProperties typographicProperties = new MetaTextTypographyProperties();

		/// <summary>
		/// Reference instance for WriteXml: an attribute or child element is written only when this
		/// object's value differs from the one held here.
		/// </summary>
		static readonly MetaTextSpanProperties Default = new MetaTextSpanProperties();
		
		/// <summary>
		/// Initializes a new instance of the MetaTextSpanProperties class.
		/// </summary>
		/// <param name="fontFamily">References the font family collection that contains the font to use 
		/// to format the text.</param>
		/// <param name="fontStyle">The Style property is an enumerated value of Normal or
		/// Italic that specifies the style to apply to the run of text.</param>
		/// <param name="fontWeight">The Weight property is an enumerated value of Thin,
		/// ExtraLight, Light, Normal, Medium, SemiBold, Bold, ExtraBold, Heavy or
		/// ExtraHeavy that specifies the weight to apply to the run of text.</param>
		/// <param name="emSize">A numeric value that represents the size in drawing surface units
		/// of a character.</param>
		public MetaTextSpanProperties(string fontFamily, FontStyleEnum fontStyle,
			FontWeightEnum fontWeight, double emSize)
		{
			// Every other field keeps its initializer value.
			this.fontFamily = fontFamily;
			this.fontStyle = fontStyle;
			this.fontWeight = fontWeight;
			this.emSize = emSize;
		}

		/// <summary>
		/// Initializes a new instance of the MetaTextSpanProperties class.
		/// </summary>
		public MetaTextSpanProperties()
		{
		}

		public MetaTextSpanProperties Clone()
		{
			return (MetaTextSpanProperties)SerializerCache.CloneUsingXmlSerialization(this);
		}

		/// <summary>
		/// The explicit ICloneable member forwards to the typed Clone, so callers of either one get
		/// the same kind of copy.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Callback for visit methods
		/// </summary>
		/// <param name="obj">Visited value</param>
		/// <param name="binding">Binding of the visited property</param>
		/// <param name="args">Additional arguments</param>
		/// <returns>False to stop the iteration</returns>
		private delegate bool PropertyVisit(object obj, string binding, params object[] args);		
		
		/// <summary>
		/// Depth-first walk over public read/write properties that builds dotted paths. Leaves are
		/// strings and value types with no public properties, such as numbers, enums and bool, and
		/// only leaves reach the visit callback. A false from visit stops the walk and is passed
		/// up, so the method returns false exactly when a visit stopped it. Read-only properties
		/// such as Typeface are skipped, and obj must not be null because GetType is called on it.
		/// </summary>
		private bool IterateThroughPropertyValues(object obj, string binding, PropertyVisit visit, params object[] args)
		{
			Type type = obj.GetType();
			PropertyInfo[] properties = type.GetProperties();
			
			if (type.Equals(typeof(string)) || (type.IsValueType && properties.Length == 0))
			{
				if (!visit(obj, binding, args))
				{
					return false;
				}
			}
			else
			{
				// decompose the object by its properties and recurse through them
				foreach (PropertyInfo property in properties)
				{
					if (property.CanRead && property.CanWrite)
					{
						object subobj = property.GetValue(obj, null);
						// A top-level call passes an empty binding, so the first level has no
						// leading dot. Walking this gives TypographicProperties, and its Vertical
						// property then gives TypographicProperties.Vertical.
						string subbinding = String.IsNullOrEmpty(binding) ? property.Name : binding + "." + property.Name;
						if (!IterateThroughPropertyValues(subobj, subbinding, visit, args))
						{
							return false;
						}
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// Compares two non-null objects, accounting for floating point inexactness with epsilon
		/// </summary>
		/// <param name="obj0">Value to compare.</param>
		/// <param name="obj1">Value to check against.</param>
		private bool IsEquivalent(object obj0, object obj1)
		{
			// Only obj0's type picks the branch, and obj1 is unboxed to that same type, so a
			// mismatched type throws InvalidCastException in the numeric branches. Strings and
			// enums are IComparable and use CompareTo, while a null obj0 reaches Equals and throws
			// NullReferenceException.
			if (obj0 is double)
			{
				return ((double)obj0).IsWithinEpsilon((double)obj1, 0.000001);
			}
			else if (obj0 is float)
			{
				return ((double)(float)obj0).IsWithinEpsilon((double)(float)obj1, 0.000001f);
			}
			else if (obj0 is IComparable)
			{
				return (((IComparable)obj0).CompareTo(obj1) == 0);
			}
			else
			{
				return (obj0.Equals(obj1));
			}
		}

		/// <summary>
		/// Compare property value with the bound property. No two double precisions are exactly
		/// the same, so they are compared to epsilon of 1e-6.
		/// </summary>
		private bool CompareProperty(object obj, string binding, params object[] args)
		{
			// args[0] is the instance passed to IsEquivalent. The obj argument is ignored, and
			// both sides are read again by path, so the two objects are always compared at the
			// same binding.
			MetaTextSpanProperties compare = (MetaTextSpanProperties)args[0];

            // Kerning and the nested vertical flag are not compared
            if (binding == "Kerning" || binding == "TypographicProperties.Vertical")
                return true;

			// TypographicProperties.Vertical is overwritten by every CreateTextRunProperties call.
			object objThis = DataBinding.GetProperty(this, binding);
			object objCompare = DataBinding.GetProperty(compare, binding);

			// Returning false stops IterateThroughPropertyValues at the first leaf that differs.
			return IsEquivalent(objThis, objCompare);
		}
		
		/// <summary>
		/// In-depth compare of all properties
		/// </summary>
		public bool IsEquivalent(MetaTextSpanProperties properties, string subbinding)
		{
			// With an empty subbinding every leaf is compared and the first difference ends the
			// walk. With a path only that one value is compared, and the Kerning and Vertical
			// exclusions do not apply.
			if (String.IsNullOrEmpty(subbinding))
			{
				return IterateThroughPropertyValues(this, String.Empty, new PropertyVisit(CompareProperty), properties);
			}
			else
			{
				// A class-valued path such as Style goes to the IComparable or Equals branch of
				// IsEquivalent rather than being compared leaf by leaf.
				object obj0 = DataBinding.GetProperty(this, subbinding);
				object obj1 = DataBinding.GetProperty(properties, subbinding);
				return IsEquivalent(obj0, obj1);
			}
		}

		/// <summary>
		/// Copy the bound property from the given object into this one
		/// </summary>
		private bool CopyProperty(object obj, string binding, params object[] args)
		{
			// Always returns true, so the walk visits every leaf. Only leaf paths are set here,
			// never the paths of the nested objects themselves.
			MetaTextSpanProperties properties = (MetaTextSpanProperties)args[0];
			object subobj = DataBinding.GetProperty(properties, binding);
			DataBinding.SetProperty(this, binding, subobj);
			return true;
		}

		/// <summary>
		/// Copies values of properties from the given properties based on the binding property.
		/// </summary>
		/// <param name="properties">Properties to copy from</param>
		/// <param name="subbinding">Binding of property</param>
		public void CopyValues(MetaTextSpanProperties properties, string subbinding)
		{
			if (String.IsNullOrEmpty(subbinding))
			{
				// The walk follows this instance's structure, and each visited path is then read
				// from properties.
				IterateThroughPropertyValues(this, String.Empty, CopyProperty, properties);
			}
			else
			{
				// With a path, the value read from the source at that path is passed whole to
				// SetProperty instead of being walked leaf by leaf.
				object subobj = DataBinding.GetProperty(properties, subbinding);
				DataBinding.SetProperty(this, subbinding, subobj);
			}
		}

		/// <summary>
		/// Creates a snapshot of the current properties for text formatting.
		/// </summary>
		/// <param name="vertical">Whether the text is laid out vertically</param>
		public ReadonlyTextRunProperties CreateTextRunProperties(bool vertical)
		{
			// The current UI culture is read at the time of each call.
			CultureInfo culture = CultureInfo.CurrentUICulture;
			// Writes the direction into this instance's own typography settings before the
			// snapshot is built, so the flag stays set here after the call.
			typographicProperties.Vertical = vertical;
			// The Typeface getter builds the typeface or reuses the cached one. emSize is passed
			// as a value, while this instance itself is stored by reference in the result.
			return new ReadonlyTextRunProperties(emSize, Typeface, culture, typographicProperties, this);
		}

		#region Conversions to base Windows equivalents

		public enum Alignment
		{
			[DisplayAttribute("_Near", 0)]
			Near,
			[DisplayAttribute("_Far", 1)]
			Far,
			[DisplayAttribute("_Center", 2)]
			Center
		}

		public enum FontStyleEnum
		{
			[DisplayAttribute("_Normal", 0)]
			Normal, 
			[DisplayAttribute("_Italic", 1)]
			Italic 
		}

		public enum FontWeightEnum
		{
			[DisplayAttribute("_Thin", 0)]
			Thin,
			[DisplayAttribute("_ExtraLight", 1)]
			ExtraLight,
			[DisplayAttribute("_Light", 2)]
			Light,
			[DisplayAttribute("_Normal", 3)]
			Normal,
			[DisplayAttribute("_Medium", 4)]
			Medium,
			[DisplayAttribute("_SemiBold", 5)]
			SemiBold,
			[DisplayAttribute("_Bold", 6)]
			Bold,
			[DisplayAttribute("_ExtraBold", 7)]
			ExtraBold,
			[DisplayAttribute("_Heavy", 8)]
			Heavy,
			[DisplayAttribute("_ExtraHeavy", 9)]
			ExtraHeavy
		}

		/// <summary>
		/// Maps the style enum onto WPF FontStyles. Any value outside the two members, for example
		/// one produced by an integer cast, throws.
		/// </summary>
		static FontStyle WindowsFontStyle(FontStyleEnum fontStyle)
		{
			switch (fontStyle)
			{
				case FontStyleEnum.Normal:
					return FontStyles.Normal;
				case FontStyleEnum.Italic:
					return FontStyles.Italic;
				default:
					throw new Exception("unimplemented FontStyle enum conversion");
			}
		}

		/// <summary>
		/// Maps each weight member onto the WPF FontWeights value of the same name, except
		/// ExtraHeavy, which becomes FontWeights.ExtraBlack. Any other value throws.
		/// </summary>
		static FontWeight WindowsFontWeight(FontWeightEnum weight)
		{
			switch (weight)
			{
				case FontWeightEnum.Thin:
					return FontWeights.Thin;
				case FontWeightEnum.ExtraLight:
					return FontWeights.ExtraLight;
				case FontWeightEnum.Light:
					return FontWeights.Light;
				case FontWeightEnum.Normal:
					return FontWeights.Normal;
				case FontWeightEnum.Medium:
					return FontWeights.Medium;
				case FontWeightEnum.SemiBold:
					return FontWeights.SemiBold;
				case FontWeightEnum.Bold:
					return FontWeights.Bold;
				case FontWeightEnum.ExtraBold:
					return FontWeights.ExtraBold;
				case FontWeightEnum.Heavy:
					return FontWeights.Heavy;
				case FontWeightEnum.ExtraHeavy:
					return FontWeights.ExtraBlack;
				default:
					throw new Exception("unimplemented FontWeight enum conversion");
			}
		}

		#endregion

		#region ReadonlyTextRunProperties

		/// <summary>
		/// Class that snapshots current MetaTextSpanProperties.
		/// </summary>
		public class ReadonlyTextRunProperties : TextRunProperties
		{
			private CultureInfo culture;
			private double emSizeHint;
			private double emSize;
			private Typeface typeface;
			private MetaTextTypographyProperties typographyProperties;
			/// <summary>
			/// Held by reference, so SpanProperties returns the live source object and shows any
			/// later edits made to it.
			/// </summary>
			private MetaTextSpanProperties textSpanProperties;

			/// <summary>
			/// Initializes a new instance of the ReadonlyTextRunProperties class.
			/// </summary>
			/// <param name="emSize">Em size of the font</param>
			/// <param name="typeface">Typeface of the font</param>
			/// <param name="culture">Culture information of the text</param>
			/// <param name="typographyProperties">Typography properties</param>
			/// <param name="textSpanProperties">Span properties the snapshot is taken from</param>
			public ReadonlyTextRunProperties(double emSize, Typeface typeface, CultureInfo culture,
				MetaTextTypographyProperties typographyProperties, MetaTextSpanProperties textSpanProperties)
			{
				this.typeface = typeface;
				this.culture = culture;
				this.emSize = emSize;
				// The hinting size is the same value as the rendering size.
				this.emSizeHint = emSize;
				this.typographyProperties = typographyProperties.Clone();
				this.textSpanProperties = textSpanProperties;
			}

			public MetaTextSpanProperties SpanProperties
			{
				get { return textSpanProperties; }
			}

			/// <summary>
			/// Background Brush of the text
			/// </summary>
			public override Brush BackgroundBrush
			{
				// Returns null, as do ForegroundBrush, TextDecorations, TextEffects and
				// NumberSubstitution, so this type supplies none of them to the formatter.
				get { return null; }
			}

			/// <summary>
			/// Culture information of the text
			/// </summary>
			public override CultureInfo CultureInfo
			{
				get { return this.culture; }
			}

			/// <summary>
			/// Em size hint, same as the em size.
			/// </summary>
			public override double FontHintingEmSize
			{
				get { return emSizeHint; }
			}

			/// <summary>
			/// Font em size
			/// </summary>
			public override double FontRenderingEmSize
			{
				get { return emSize; }
			}

			/// <summary>
			/// Foreground Brush of the text
			/// </summary>
			public override Brush ForegroundBrush
			{
				get { return null; }
			}

			/// <summary>
			/// Text decorations of the text
			/// </summary>
			public override System.Windows.TextDecorationCollection TextDecorations
			{
				get { return null; }
			}

			/// <summary>
			/// Text effects of the text
			/// </summary>
			public override TextEffectCollection TextEffects
			{
				get { return null; }
			}

			/// <summary>
			/// Typographic and Cmap fonts
			/// </summary>
			public override Typeface Typeface
			{
				get { return typeface; }
			}

			/// <summary>
			/// Typography properties of the text
			/// </summary>
			public override TextRunTypographyProperties TypographyProperties
			{
				get { return typographyProperties; }
			}

			public override NumberSubstitution NumberSubstitution
			{
				get { return null; }
			}

			public override System.Windows.BaselineAlignment BaselineAlignment
			{
				// Every run sits on the baseline.
				get { return System.Windows.BaselineAlignment.Baseline; }
			}
		}
		#endregion

		#region IXmlSerializable
		/// <summary>
		/// Returns the XML schema for a MetaTextSpanProperties (method not used)
		/// </summary>
		/// <returns>A null reference, because this method should not be called</returns>
		XmlSchema IXmlSerializable.GetSchema()
		{
			// Null is the conventional return for IXmlSerializable.GetSchema.
			return null;
		}

		/// <summary>
		/// Read derived node from the current XmlReader
		/// </summary>
		/// <param name="type">Type of the node to read</param>
		/// <param name="reader">Xml reader positioned at the node</param>
		/// <returns>The deserialized object</returns>
		private object ReadChildNode(Type type, XmlReader reader)
		{
			// Moves from the wrapper element to the first descendant named after the type, for
			// example FillStyle, where that type's serializer starts reading.
			reader.ReadToDescendant(type.Name);

			// The serializer is rented from the shared cache and returned in finally, even when
			// deserialization throws. If GetSerializer itself throws, serializer stays null and
			// nothing is returned.
			SerializerCache.SerializerElement serializer = null;
			try
			{
				serializer = SerializerCache.Instance.GetSerializer(type);
				return serializer.Serializer.Deserialize(reader);
			}
			finally
			{
				if (serializer != null)
				{
					// return serializer to cache back for reuse
					SerializerCache.Instance.ReturnSerializer(serializer);
				}
			}
		}

		/// <summary>
		/// Write child node to the current XmlWriter
		/// </summary>
		/// <param name="writer">Xml writer</param>
		/// <param name="obj">Object to write</param>
		/// <param name="name">Name of the enclosing element</param>
		private void WriteChildNode(XmlWriter writer, object obj, string name)
		{
			// Writes a wrapper element whose name ReadXml switches on, then lets the type's
			// serializer write the object inside it. The wrapper is closed after the serializer
			// has gone back to the cache.
			writer.WriteStartElement(name);

			SerializerCache.SerializerElement serializer = null;
			try
			{
				serializer = SerializerCache.Instance.GetSerializer(obj.GetType());
				serializer.Serializer.Serialize(writer, obj);
			}
			finally
			{
				if (serializer != null)
				{
					// return serializer to cache back for reuse
					SerializerCache.Instance.ReturnSerializer(serializer);
				}
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Read the text format properties from method
		/// </summary>
		/// <param name="reader">An Xml reader instance that reads the contents of the Xml node.</param>
		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// check if the text filter format has attributes
			if (reader.HasAttributes)
			{
				// Each known attribute overwrites its field and unknown names are ignored. A
				// missing attribute leaves the field's current value, which for a new instance is
				// its initializer default.
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "fontfamily":
							this.fontFamily = reader.Value;
							break;
						case "fontstyle":
							TypeConverter fontStyleConverter = TypeDescriptor.GetConverter(typeof(FontStyleEnum));
							// Enum text is parsed by member name, which matches the ToString
							// output that WriteXml writes, for example Italic.
							this.fontStyle = (FontStyleEnum)fontStyleConverter.ConvertFrom(reader.Value);
							break;
						case "emsize":
							// Invariant culture matches WriteXml, so a value such as 1.5 is
							// written and read with a dot in every locale.
							this.emSize = double.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
						case "fontweight":
							TypeConverter fontWeightConverter = TypeDescriptor.GetConverter(typeof(FontWeightEnum));
							this.fontWeight = (FontWeightEnum)fontWeightConverter.ConvertFrom(reader.Value);
							break;
						case "slant":
							this.slant = double.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
						case "line-alignment":
							TypeConverter alignConverter = TypeDescriptor.GetConverter(typeof(Alignment));
							this.lineAlignment = (Alignment)alignConverter.ConvertFrom(reader.Value);
							break;
						case "line-margin":
							this.lineMargin = double.Parse(reader.Value, CultureInfo.InvariantCulture);
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				// do move back to open ReadXmlElement
				reader.MoveToContent();
			}

			// if empty element then skip forward
			if (reader.IsEmptyElement)
			{
				// An element with only attributes is consumed whole here, leaving every style
				// object at its current value.
				reader.Skip();
				return;
			}

			// scroll right into child node
			reader.Read();
			do
			{
				switch (reader.Name)
				{
					case "style":
						this.style = (ShapeNodeStyle)ReadChildNode(typeof(ShapeNodeStyle), reader);
						break;
					case "background-style":
						this.backgroundStyle = (FillStyle)ReadChildNode(typeof(FillStyle), reader);
						break;
					case "strikethrough-style":
						this.strikeThroughStyle = (StrokeStyle)ReadChildNode(typeof(StrokeStyle), reader);
						break;
					// Matches the name underline that WriteXml uses for this element.
					case "underline":
						this.underlineStyle = (StrokeStyle)ReadChildNode(typeof(StrokeStyle), reader);
						break;
					case "typographicproperties":
						this.typographicProperties = (MetaTextTypographyProperties)ReadChildNode(typeof(MetaTextTypographyProperties), reader);
						break;
				}
				reader.ReadEndElement();

				// do move back to open ReadXmlElement
				reader.MoveToContent();
			}
			while (reader.NodeType != XmlNodeType.EndElement);

			// ReadXml counterpart will call ReadEndElement in caller
			reader.Skip();
		}

		/// <summary>
		/// Write the text format properties to a method.
		/// </summary>
		/// <param name="writer">An xml writer instance that writes the contents of the Xml node.</param>
		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// write attributes only if different than default values
			if (this.fontFamily != Default.fontFamily)
			{
				// Strings and enums are compared exactly against Default.
				writer.WriteAttributeString("fontfamily", this.fontFamily);
			}
			// Doubles are compared exactly here, without the 0.000001 tolerance used by
			// IsEquivalent, so an emSize of 1.0000001 is written even though the comparison would
			// treat it as equal.
			if (this.emSize != Default.emSize)
			{
				writer.WriteAttributeString("emsize", this.emSize.ToString(CultureInfo.InvariantCulture));
			}
			if (this.fontStyle != Default.fontStyle)
			{
				writer.WriteAttributeString("fontstyle", this.fontStyle.ToString());
			}
			if (this.fontWeight != Default.fontWeight)
			{
				writer.WriteAttributeString("fontweight", this.fontWeight.ToString());
			}
			if (this.slant != Default.slant)
			{
				writer.WriteAttributeString("slant", this.slant.ToString(CultureInfo.InvariantCulture));
			}
			if (this.lineAlignment != Default.lineAlignment)
			{
				writer.WriteAttributeString("line-alignment", this.lineAlignment.ToString());
			}
			if (this.lineMargin != Default.lineMargin)
			{
				writer.WriteAttributeString("line-margin", this.lineMargin.ToString(CultureInfo.InvariantCulture));
			}

			// write style element if different than the default one
			if (!this.style.IsEquivalent(Default.style))
			{
				// write the ShapeNodeStyle to the XmlWriter
				this.WriteChildNode(writer, this.style, "style");
			}
			// Each style object decides equality through its own IsEquivalent, and only the ones
			// that differ get a wrapper element that ReadXml recognizes.
			if (!this.backgroundStyle.IsEquivalent(Default.backgroundStyle))
			{
				// write the FillStyle to the XmlWriter
				this.WriteChildNode(writer, this.backgroundStyle, "background-style");
			}
			if (!this.strikeThroughStyle.IsEquivalent(Default.strikeThroughStyle))
			{
				// write the StrokeStyle to the XmlWriter
				this.WriteChildNode(writer, this.strikeThroughStyle, "strikethrough-style");
			}
			if (!this.underlineStyle.IsEquivalent(Default.underlineStyle))
			{
				// write the StrokeStyle to the XmlWriter
				this.WriteChildNode(writer, this.underlineStyle, "underline");
			}
			// Kerning and the cached Typeface have no attribute or element, so they are never
			// written.
			if (!this.typographicProperties.IsEquivalent(Default.typographicProperties))
			{
				// write the TextTypographyProperties to the XmlWriter
				this.WriteChildNode(writer, this.typographicProperties, "typographicproperties");
			}
		}
		#endregion
	}
}
