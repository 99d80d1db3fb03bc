/*
 * Checks mask definitions and text drawing by processing small filled images and reading pixels or
 * alpha sums back through the Images helpers. Most mask tests go through Masked, which builds a
 * fresh 60x60 white image, creates a mask of the requested type, lets an optional callback change
 * its properties, processes it at 1.0 and samples one pixel of the returned image. The SimpleMask
 * test instead reads the image it processed in place. The text tests sum alpha inside and outside
 * a rectangle to check that drawing stays within it.
 */
using System.ComponentModel;
using System.Drawing;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Xunit;

namespace CoreGraphics.Tests
{
	public class MaskTests
	{
		/// <summary>
		/// The setup callback runs after creation but before Process, so property changes apply to
		/// this one run; a null callback keeps the mask's defaults.
		/// </summary>
		static Color Masked(MaskDefinition.Type type, int x, int y, System.Action<MaskDefinition> setup = null)
		{
			using (ImageLock image = Images.Filled(Color.White))
			{
				MaskDefinition mask = MaskDefinition.Create(type);
				if (setup != null)
				{
					setup(mask);
				}
				return Images.At(mask.Process(image, 1.0), x, y);
			}
		}

		/// <summary>
		/// Built with FromArgb rather than taken from Color.White, because Color equality also
		/// compares the named-colour state, so a pixel read back by Images.At would never equal the
		/// named white.
		/// </summary>
		static readonly Color White = Color.FromArgb(255, 255, 255, 255);

		[Fact]
		public void RectangleMask_KeepsTheInside()
		{
			Assert.Equal(White, Masked(MaskDefinition.Type.Rectangle, 30, 30));
			// Only alpha is checked here, so the colour channels of removed pixels are left
			// unconstrained.
			Assert.Equal(0, Masked(MaskDefinition.Type.Rectangle, 5, 5).A);
			Assert.Equal(0, Masked(MaskDefinition.Type.Rectangle, 30, 30, m => ((RectangleMask)m).Inverted = true).A);
			Assert.Equal(White, Masked(MaskDefinition.Type.Rectangle, 5, 5, m => ((RectangleMask)m).Inverted = true));
			// With a 0.2 blur, x = 15 must get partial alpha, strictly between 1 and 254, so that
			// point lies within the softened edge rather than fully inside or outside.
			Assert.InRange(Masked(MaskDefinition.Type.Rectangle, 15, 30, m => ((RectangleMask)m).Blur = 0.2).A, 1, 254);
			// A corner radius of 1.0 must cut away the pixel at (16, 16), near the corner of the
			// kept area.
			Assert.Equal(0, Masked(MaskDefinition.Type.Rectangle, 16, 16, m => ((RectangleMask)m).CornerRadius = 1.0).A);
			// Width 0 must leave nothing, not even the centre pixel that the default keeps.
			Assert.Equal(0, Masked(MaskDefinition.Type.Rectangle, 30, 30, m => ((RectangleMask)m).Width = 0).A);
		}

		[Fact]
		public void RectangleMask_AlphaMaskChangesOnlyAlpha()
		{
			// With AlphaMask set, a removed pixel keeps RGB 255 and only its alpha drops to 0.
			Assert.Equal(Color.FromArgb(0, 255, 255, 255), Masked(MaskDefinition.Type.Rectangle, 5, 5, m => m.AlphaMask = true));
			Assert.Equal(White, Masked(MaskDefinition.Type.Rectangle, 30, 30, m => m.AlphaMask = true));
		}

		[Fact]
		public void EllipseMask_KeepsTheInside()
		{
			// (30, 17) is kept while (17, 17) at the same height is removed, so the kept area
			// follows a curve rather than a box.
			Assert.Equal(White, Masked(MaskDefinition.Type.Ellipse, 30, 17));
			Assert.Equal(0, Masked(MaskDefinition.Type.Ellipse, 17, 17).A);
			Assert.Equal(0, Masked(MaskDefinition.Type.Ellipse, 30, 30, m => ((EllipseMask)m).Inverted = true).A);
		}

		[Fact]
		public void BarMask_KeepsTheBarAndTheLeadingRegion()
		{
			Assert.Equal(White, Masked(MaskDefinition.Type.Bar, 30, 30));
			Assert.Equal(0, Masked(MaskDefinition.Type.Bar, 5, 30).A);
			Assert.Equal(0, Masked(MaskDefinition.Type.Bar, 55, 30).A);
			// LeadingRegion 1.0 must keep (55, 30), which the default removes.
			Assert.Equal(White, Masked(MaskDefinition.Type.Bar, 55, 30, m => ((BarMask)m).LeadingRegion = 1.0));
		}

		[Fact]
		public void WipeMask_KeepsUpToTheProgress()
		{
			Assert.Equal(White, Masked(MaskDefinition.Type.Wipe, 10, 30));
			Assert.Equal(0, Masked(MaskDefinition.Type.Wipe, 50, 30).A);
			// Progress 0 must remove even x = 10, which the default progress keeps.
			Assert.Equal(0, Masked(MaskDefinition.Type.Wipe, 10, 30, m => ((WipeMask)m).Progress = 0.0).A);
		}

		[Fact]
		public void SimpleMask_MaskOnlyShowsTheMaskOverBlack()
		{
			using (ImageLock image = Images.Filled(Color.Red))
			{
				// The return value is ignored and the same image is read afterwards, so this mode
				// must write into its input. Inside turns white and outside turns opaque black,
				// although the source was red.
				new SimpleMask(MaskDefinition.Type.Rectangle, SimpleMask.MaskMode.MaskOnly).Process(image, 1.0);
				Assert.Equal(White, Images.At(image, 30, 30));
				Assert.Equal(Color.FromArgb(255, 0, 0, 0), Images.At(image, 5, 5));
			}
		}

		/// <summary>
		/// Sums the alpha byte, offset 3 of each 4-byte pixel as in Images.At, over the pixels
		/// whose membership in area equals inside; rows are addressed through Stride.
		/// </summary>
		static long Drawn(TextNode node, ImageLock image, Rectangle area, bool inside)
		{
			byte[] bytes = Images.Bytes(image);
			long sum = 0;
			for (int y = 0; y < image.Height; y++)
			{
				for (int x = 0; x < image.Width; x++)
				{
					if (area.Contains(x, y) == inside)
					{
						sum += bytes[y * image.Stride + x * 4 + 3];
					}
				}
			}
			return sum;
		}

		[Fact]
		public void TextNode_DrawsInsideItsRectangle()
		{
			// The descriptor is the Font converter's invariant-culture string, the same format the
			// round-trip test expects FontDescriptor to return.
			string font = TypeDescriptor.GetConverter(typeof(Font)).ConvertToInvariantString(new Font(FontFamily.GenericSansSerif, 20, GraphicsUnit.Pixel));
			foreach (bool antialias in new[] { false, true })
			{
				using (ImageLock image = Images.Filled(Color.Transparent, 120, 50))
				{
					TextNode node = new TextNode { Text = "Hello", Antialias = antialias, FontDescriptor = font, HorizontalAlignment = StringAlignment.Near };
					node.RectangleF = new RectangleF(10, 10, 100, 30);
					// The two passes swap which style colour is empty, so both the white-only and
					// the red-only style are drawn.
					node.Style = new ShapeNodeStyle(antialias ? Color.Empty : Color.White, antialias ? Color.Red : Color.Empty, 1f);
					node.DrawTo(image, new Matrix2D());
					Rectangle area = new Rectangle(10, 10, 100, 30);
					Assert.True(Drawn(node, image, area, true) > 0);
					// Exactly zero outside, so a single pixel drawn past the rectangle fails the
					// test.
					Assert.Equal(0, Drawn(node, image, area, false));
				}
			}
		}

		[Fact]
		public void TextNode_FontDescriptorRoundTripsAndBadOnesKeepTheFont()
		{
			TextNode node = new TextNode();
			string font = TypeDescriptor.GetConverter(typeof(Font)).ConvertToInvariantString(new Font(FontFamily.GenericSerif, 14, FontStyle.Italic, GraphicsUnit.Pixel));
			node.FontDescriptor = font;
			Assert.Equal(font, node.FontDescriptor);
			// An unparsable descriptor must neither throw nor change the font; the previous string
			// stays.
			node.FontDescriptor = "Serif, many px";
			Assert.Equal(font, node.FontDescriptor);
		}
	}
}
