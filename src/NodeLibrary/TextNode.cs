/*
 * Draws one line of text inside the node's rectangle, filling the glyphs with the fill color and
 * outlining them with the stroke color. The font is serialized as an invariant-culture string
 * through FontDescriptor, and the constructor hooks TextNode_Draw to the Draw event, so each draw
 * builds a fresh no-wrap StringFormat from the two alignment fields.
 */
using System;
using Sony.RaldaVo.TextGen.Core;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CorePrimitives.ImportExport;
using System.Xml.Serialization;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
    public class TextNode : ShapeNode
    {
        private bool antialias=false;
        private string text = string.Empty;
        /// <summary>
        /// Default font is bold Arial at size 10 in pixel units; it is replaced only through
        /// FontDescriptor.
        /// </summary>
        private Font font = new Font("arial", 10, FontStyle.Bold, GraphicsUnit.Pixel);
        private StringAlignment horizontalAlignment = StringAlignment.Center;
        private StringAlignment verticalAlignment = StringAlignment.Center;

        public TextNode()
            : base()
        {
            this.Draw += new DrawHandler(TextNode_Draw);
            this.ProportionalResizing = false;
        }

        [XmlAttribute("antialias")]
        public bool Antialias
        {
            get { return antialias; }
            set { antialias = value; }
        }   

        [XmlElement("text")]
        public string Text
        {
            get { return text; }

            set
            {
                // Invalidate runs only when the text actually changes.
                if (text != value)
                {
                    text = value;
                    this.Invalidate();
                }
            }
        }

        [XmlAttribute("horizontalAlignment")]
        public StringAlignment HorizontalAlignment
        {
            get { return horizontalAlignment; }
            set { horizontalAlignment = value; }
        }

        [XmlAttribute("verticalAlignment")]
        public StringAlignment VerticalAlignment
        {
            get {return verticalAlignment; }
            set { verticalAlignment = value; }

        }

        [XmlElement("font")]
        public string FontDescriptor
        {
            get
            {
                // Returns null when no font is held, otherwise a culture-independent string that
                // the setter can parse back.
                if (font != null)
                {
                    TypeConverter t = TypeDescriptor.GetConverter(typeof(Font));
                    return t.ConvertToInvariantString(font);
                }
                return null;
            }

            set
            {
                TypeConverter t = TypeDescriptor.GetConverter(typeof(Font));

                try
                {
                    // Parsing happens before the old font is touched: if conversion throws, the
                    // exception is swallowed and the current font is kept; on success the old font
                    // is disposed and replaced.
                    Font f = (Font)t.ConvertFromInvariantString(value);

                    if (font != null)
                    {
                        font.Dispose();
                        font = null;
                    }
                    font = f;
                }
                catch (Exception)
                { }
            }
        }

        [XmlIgnore]
        public Font Font
        {
            // Returns the held instance itself, which is disposed the next time FontDescriptor is
            // set successfully.
            get
            {
                return font;
            }
        }

        public StringFormat GetFormat()
        {
            // NoWrap keeps the string on one line; the caller owns the returned StringFormat and
            // disposes it, as TextNode_Draw does.
            StringFormat sf = new StringFormat( StringFormatFlags.NoWrap);

            sf.Alignment = horizontalAlignment;
            sf.LineAlignment = verticalAlignment;

            return sf;
        }

        void TextNode_Draw(GraphicsState gs)
        {
            StringFormat sf = GetFormat();

            bool pushed = antialias;
            if (pushed)
                gs.PushTextRenderingHint(TextRenderingHint.AntiAlias);

            // Fill is skipped when its alpha is zero; the stroke is drawn afterwards, so the
            // outline sits on top of the fill.
            if (Style.Fill.Color.A != 0)
            {
                using (Brush b = new SolidBrush(Style.Fill.Color))
                    gs.Graphics.DrawString(text, font, b, RectangleF, sf);
            }

            if (Style.Stroke.Color.A != 0)
            {
                using (Pen p = new Pen(Style.Stroke.Color, Style.StrokeThickness))
                    using (GraphicsPath gp = new GraphicsPath())
                    {
                        // The outline path uses the font's family, style and size with the same
                        // rectangle and format as the fill, so both line up.
                        gp.AddString(text, font.FontFamily, (int)font.Style, font.Size, RectangleF, sf);
                        gs.Graphics.DrawPath(p, gp);
                    }
            }

            if (pushed)
                gs.PopTextRenderingHint();
            sf.Dispose();
        }
    }
}
