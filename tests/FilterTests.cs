/*
 * Runs each filter on small test images and checks pixels at chosen points, with ranges where
 * edges blend. Most tests expect the filter to work in place and return the same image. FillLight
 * and HslAdjust results are read from the returned image, and FillLight leaves its input
 * untouched. Bounding rects, the diameter mapping, disabled filters and Clone are checked without
 * drawing.
 */
using System.Drawing;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Xunit;

namespace CoreGraphics.Tests
{
	public class FilterTests
	{
		[Fact]
		public void GaussianBlur_SpreadsAlphaPastTheEdgeAndKeepsTheTotal()
		{
			using (ImageLock image = Images.Square(Color.White))
			{
				long before = Images.AlphaSum(image);
				// The blur is expected to return its input: it changes the image in place.
				Assert.Same(image, new GaussianBlur(0.2, 0.2, ColorChannel.All).Process(image, 1.0));
				// Pixels on either side of the square's edge become partly transparent, while the
				// centre stays opaque.
				Assert.InRange(Images.At(image, 8, 20).A, 1, 254);
				Assert.InRange(Images.At(image, 11, 20).A, 1, 254);
				Assert.Equal(255, Images.At(image, 20, 20).A);
				// Blurring only spreads alpha, so its sum stays within 2 percent; the long
				// arithmetic keeps before * 98 from overflowing.
				Assert.InRange(Images.AlphaSum(image), before * 98 / 100, before * 102 / 100);
			}
		}

		[Fact]
		public void GaussianBlur_ChannelModeBlursOneChannelWithScaleAndOffset()
		{
			using (ImageLock image = Images.Square(Color.White))
			{
				// With Alpha mode, only alpha is blurred, then mapped as scale * alpha + offset,
				// here 255 - alpha.
				GaussianBlur blur = new GaussianBlur(0.2, 0.2, ColorChannel.Alpha);
				blur.ChannelBlurScale = -1.0;
				blur.ChannelBlurOffset = 255.0;
				blur.Process(image, 1.0);
				// Outside the square, alpha 0 becomes 255 with black colour; inside, 255 becomes 0
				// while the white channels stay.
				Assert.Equal(Color.FromArgb(255, 0, 0, 0), Images.At(image, 50, 50));
				Assert.Equal(Color.FromArgb(0, 255, 255, 255), Images.At(image, 20, 20));
				Assert.InRange(Images.At(image, 10, 20).A, 1, 254);
			}
		}

		[Fact]
		public void GaussianBlur_RowAmountsComeFromTheEvaluator()
		{
			using (ImageLock image = Images.Filled(Color.Transparent))
			using (ImageLock bar = Images.Filled(Color.White, 20, 60))
			{
				Composite.Over(image, bar);
				GaussianBlur blur = new GaussianBlur(0.01, 0.0, ColorChannel.All);
				// The horizontal amount grows down the rows from 0 to 0.5. Row 2 gets almost none,
				// so the pixel beside the 20-wide bar stays clear; row 57 spreads into it.
				blur.vHorizontalBlur = new LinearRamp { Start = 0.0, End = 0.5 };
				blur.Process(image, 1.0);
				Assert.Equal(0, Images.At(image, 23, 2).A);
				Assert.InRange(Images.At(image, 23, 57).A, 20, 200);
			}
		}

		[Fact]
		public void GaussianBlur_DiameterMapsBackThroughTheSpline()
		{
			GaussianBlur blur = new GaussianBlur();
			// Expected pairs of the mapping: diameter 50 gives 6, 6 gives 0.75 and 0 gives 0, with
			// values between in between.
			Assert.Equal(6.0, blur.PixelDiameterToStdDev(50.0), 6);
			Assert.Equal(0.75, blur.PixelDiameterToStdDev(6.0), 6);
			Assert.InRange(blur.PixelDiameterToStdDev(20.0), 0.75, 6.0);
			Assert.Equal(0.0, blur.PixelDiameterToStdDev(0.0));
		}

		[Fact]
		public void ModifyBoundingRect_GrowsByBlurAndOuterShadowOnly()
		{
			RectangleF rect = new RectangleF(0, 0, 100, 100);
			// The test expects a 0.2 blur to grow a 100 by 100 rect by 16 on every side; a
			// disabled blur leaves it unchanged.
			Assert.Equal(new RectangleF(-16, -16, 132, 132), new GaussianBlur(0.2, 0.2, ColorChannel.All).ModifyBoundingRect(rect, 1.0));
			Assert.Equal(rect, new GaussianBlur(false) { HorizontalBlur = 0.2 }.ModifyBoundingRect(rect, 1.0));

			DropShadow shadow = new DropShadow(true) { Amount = 0.0, HorizontalOffset = 0.05, VerticalOffset = -0.02 };
			// Offsets of 0.05 and -0.02 are expected to give (-11, -8, 122, 116). An inner shadow
			// stays inside the shape and adds nothing.
			Assert.Equal(new RectangleF(-11, -8, 122, 116), shadow.ModifyBoundingRect(rect, 1.0));
			shadow.InnerShadow = true;
			Assert.Equal(rect, shadow.ModifyBoundingRect(rect, 1.0));
		}

		[Fact]
		public void DropShadow_PutsTheShadowColourAtTheOffset()
		{
			using (ImageLock image = Images.Square(Color.White))
			{
				DropShadow shadow = new DropShadow(true) { Amount = 0.0, HorizontalOffset = 0.1, VerticalOffset = 0.1, Color = XmlColorFloat.FromArgb(255, 255, 0, 0) };
				shadow.Process(image, 1.0);
				// The red shadow shows beyond the square at the offset. The white square stays on
				// top, and no shadow lies before it or past the offset.
				Assert.Equal(Color.FromArgb(255, 255, 0, 0), Images.At(image, 33, 33));
				Assert.Equal(Color.FromArgb(255, 255, 255, 255), Images.At(image, 20, 20));
				Assert.Equal(0, Images.At(image, 8, 8).A);
				Assert.Equal(0, Images.At(image, 37, 37).A);
			}
		}

		[Fact]
		public void DropShadow_FractionalOffsetBlendsTheEdgePixel()
		{
			using (ImageLock image = Images.Square(Color.White))
			{
				DropShadow shadow = new DropShadow(true) { Amount = 0.0, HorizontalOffset = 2.5 / 60, VerticalOffset = 2.5 / 60 };
				shadow.Process(image, 1.0);
				// An alpha of about 128 at the shadow's edge shows a fractional offset blends that
				// pixel, instead of rounding to a whole pixel.
				Assert.InRange(Images.At(image, 12, 31).A, 120, 136);
				Assert.Equal(255, Images.At(image, 20, 31).A);
			}
		}

		[Fact]
		public void DropShadow_InnerShadowTintsInsideTheEdgesOnly()
		{
			using (ImageLock image = Images.Square(Color.White))
			{
				DropShadow shadow = new DropShadow(true) { Amount = 0.2, HorizontalOffset = 0, VerticalOffset = 0, InnerShadow = true, Color = XmlColorFloat.FromArgb(255, 255, 0, 0) };
				shadow.Process(image, 1.0);
				Color edge = Images.At(image, 10, 20);
				// The edge inside the square turns red while the centre stays white and the
				// outside stays clear.
				Assert.Equal(255, edge.R);
				Assert.True(edge.G < 230);
				Assert.Equal(Color.FromArgb(255, 255, 255, 255), Images.At(image, 20, 20));
				Assert.Equal(0, Images.At(image, 8, 20).A);
			}
		}

		[Fact]
		public void Glow_OuterGoesUnderAndInnerOver()
		{
			XmlColorFloat green = XmlColorFloat.FromArgb(255, 0, 255, 0);
			using (ImageLock image = Images.Square(Color.White))
			{
				new Glow(true) { Amount = 0.2, Color = green }.Process(image, 1.0);
				Color outside = Images.At(image, 8, 20);
				// The outer glow lies under the square: the pixel outside gets only green, with G
				// equal to A, and the white centre is not touched.
				Assert.True(outside.A > 0 && outside.G == outside.A && outside.R == 0);
				Assert.Equal(Color.FromArgb(255, 255, 255, 255), Images.At(image, 20, 20));
			}
			using (ImageLock image = Images.Square(Color.White))
			{
				new Glow(true) { Amount = 0.2, Color = green, InnerGlow = true }.Process(image, 1.0);
				Color inside = Images.At(image, 10, 20);
				// The inner glow lies over the square's edge, greening it, and adds nothing
				// outside.
				Assert.True(inside.R < 230 && inside.G == 255);
				Assert.Equal(0, Images.At(image, 5, 20).A);
				Assert.Equal(Color.FromArgb(255, 255, 255, 255), Images.At(image, 20, 20));
			}
		}

		[Fact]
		public void FillLight_LiftsAndTintsDarkTones()
		{
			using (ImageLock image = Images.Filled(Color.FromArgb(255, 60, 60, 60)))
			{
				FillLight fill = new FillLight { Strength = 1.0, Correction = 1.0, Hue = 0.0 };
				ImageLock result = fill.Process(image, 1.0);
				Color lifted = Images.At(result, 30, 30);
				Assert.InRange(lifted.G, 80, 110);
				// Grey 60 is lifted to between 80 and 110 and tinted by hue 0, raising red only;
				// white stays white.
				Assert.True(lifted.R > lifted.G && lifted.G == lifted.B);
				Assert.Equal(Color.FromArgb(255, 60, 60, 60), Images.At(image, 30, 30));
			}
			using (ImageLock image = Images.Filled(Color.White))
			{
				Assert.Equal(Color.FromArgb(255, 255, 255, 255), Images.At(new FillLight { Strength = 1.0 }.Process(image, 1.0), 30, 30));
			}
		}

		/// <summary>
		/// Left 30 columns at 200, the rest at 50, giving softlight a light half and a dark half.
		/// </summary>
		static ImageLock Halves()
		{
			ImageLock image = Images.Filled(Color.FromArgb(255, 50, 50, 50));
			using (ImageLock light = Images.Filled(Color.FromArgb(255, 200, 200, 200), 30, 60))
			{
				Composite.Over(image, light);
			}
			return image;
		}

		[Fact]
		public void Softlight_OverlayRaisesContrast()
		{
			using (ImageLock image = Halves())
			{
				new Softlight().Process(image, 1.0);
				Assert.True(Images.At(image, 2, 30).R > 200);
				Assert.True(Images.At(image, 57, 30).R < 50);
			}
		}

		[Fact]
		public void Softlight_StretchTrimAndTint()
		{
			using (ImageLock image = Images.Filled(Color.FromArgb(255, 100, 100, 100)))
			{
				new Softlight { Stretch = 1.0, Strength = 0.0 }.Process(image, 1.0);
				// Stretch alone takes flat 100 to 120, as the test expects.
				Assert.Equal(Color.FromArgb(255, 120, 120, 120), Images.At(image, 30, 30));
			}
			using (ImageLock plain = Images.Filled(Color.FromArgb(255, 50, 50, 50)))
			using (ImageLock trimmed = Images.Filled(Color.FromArgb(255, 50, 50, 50)))
			{
				new Softlight { Diffusion = 0.0, Strength = 1.0 }.Process(plain, 1.0);
				new Softlight { Diffusion = 0.0, Strength = 1.0, LowTrim = 1.0, HighTrim = 1.0 }.Process(trimmed, 1.0);
				// Trims set to 1 are expected to lift dark grey more than 10 above the untrimmed
				// result.
				Assert.True(Images.At(trimmed, 30, 30).R > Images.At(plain, 30, 30).R + 10);
			}
			using (ImageLock image = Images.Filled(Color.FromArgb(255, 128, 128, 128)))
			{
				new Softlight { Diffusion = 0.0, Saturation = 1.0, Hue = 0.0 }.Process(image, 1.0);
				Color tinted = Images.At(image, 30, 30);
				// Full saturation at hue 0 pushes mid grey towards red.
				Assert.True(tinted.R > tinted.G + 20 && tinted.R > tinted.B + 20);
			}
		}

		[Fact]
		public void Softlight_VignetteDarkensTheCorners()
		{
			using (ImageLock image = Images.Filled(Color.FromArgb(255, 200, 200, 200)))
			{
				Softlight softlight = new Softlight { Strength = 0.0 };
				((Vignette)softlight.VignetteEffect).ExteriorEffectType = Vignette.EffectType.Darken;
				softlight.Process(image, 1.0);
				Assert.True(Images.At(image, 0, 0).R < 20);
				Assert.True(Images.At(image, 30, 30).R > 195);
			}
		}

		[Fact]
		public void Opacity_HalvesTheImage()
		{
			using (ImageLock image = Images.Square(Color.White))
			{
				new Opacity(0.5).Process(image, 1.0);
				// Halving the opacity of opaque white gives alpha 128 with the channels at 128
				// too.
				Assert.Equal(Color.FromArgb(128, 128, 128, 128), Images.At(image, 20, 20));
			}
		}

		[Fact]
		public void HslAdjust_EachMode()
		{
			using (ImageLock image = Images.Filled(Color.FromArgb(255, 200, 30, 30)))
			{
				// A 90 degree rotation moves red towards green. The tint test turns grey red, and
				// a hue offset of 0.5 turns red to cyan, as half a turn of hue would.
				Color green = Images.At(new HslAdjust { Mode = HslAdjust.AdjustmentMode.Rotate, Rotation = 90 }.Process(image, 1.0), 30, 30);
				Assert.True(green.G > green.R && green.R > green.B);
			}
			using (ImageLock image = Images.Filled(Color.FromArgb(255, 128, 128, 128)))
			{
				Color red = Images.At(new HslAdjust { Mode = HslAdjust.AdjustmentMode.Tint, TintHue = 0, TintSaturation = 1 }.Process(image, 1.0), 30, 30);
				Assert.True(red.R > 250 && red.G < 30 && red.B == red.G);
			}
			using (ImageLock image = Images.Filled(Color.FromArgb(255, 255, 0, 0)))
			{
				HslAdjust adjust = new HslAdjust { Mode = HslAdjust.AdjustmentMode.ScaleOffset, Scale = new Hsl(1, 1, 1), Offset = new Hsl(0.5, 0, 0) };
				Color cyan = Images.At(adjust.Process(image, 1.0), 30, 30);
				Assert.True(cyan.G > 250 && cyan.B > 250 && cyan.R < 5);
			}
		}

		[Fact]
		public void DisabledOrEffectlessFiltersLeaveTheImage()
		{
			StandardFilter[] filters =
			{
				new GaussianBlur(false) { HorizontalBlur = 0.2, VerticalBlur = 0.2 },
				new DropShadow(false),
				new Glow(true) { Amount = 0.0 },
				new Opacity(1.0),
				new FillLight { Enabled = false },
			};
			foreach (StandardFilter filter in filters)
			{
				using (ImageLock image = Images.Square(Color.White))
				{
					byte[] before = Images.Bytes(image);
					// Each disabled or zero-effect filter must return its input with every byte as
					// before.
					Assert.Same(image, filter.Process(image, 1.0));
					Assert.Equal(before, Images.Bytes(image));
				}
			}
		}

		[Fact]
		public void Clone_CopiesTheSettings()
		{
			DropShadow shadow = (DropShadow)new DropShadow(false) { Amount = 0.05, HorizontalOffset = 0.02, InnerShadow = true, Color = XmlColorFloat.FromArgb(255, 1, 2, 3) }.Clone();
			Assert.False(shadow.Enabled);
			Assert.Equal(0.05, shadow.Amount);
			Assert.Equal(0.02, shadow.HorizontalOffset);
			Assert.True(shadow.InnerShadow);
			// The colour keeps each channel as a fraction of 255, so green 2 reads back as 2/255.
			Assert.Equal(2 / 255f, shadow.Color.G);

			HslAdjust adjust = (HslAdjust)new HslAdjust { Mode = HslAdjust.AdjustmentMode.ScaleOffset, Offset = new Hsl(0.1, 0.2, 0.3) }.Clone();
			Assert.Equal(HslAdjust.AdjustmentMode.ScaleOffset, adjust.Mode);
			// The clone keeps the HSL offset, including its saturation field.
			Assert.Equal(0.2, adjust.Offset.saturation);
		}
	}
}
