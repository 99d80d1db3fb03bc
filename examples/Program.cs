using System;
using System.Drawing;
using System.IO;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;

namespace CoreGraphics.Example
{
	/// <summary>
	/// Runs every filter, every mask and the effects collection on one image and writes a PNG for
	/// each result. Usage: Example.exe [input.png [outputFolder]]
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length > 0 && !File.Exists(args[0]))
			{
				Console.Error.WriteLine("Input file not found: " + args[0]);
				return 1;
			}
			string folder = args.Length > 1 ? args[1] : "example-output";
			Directory.CreateDirectory(folder);

			using (ImageLock source = args.Length > 0 ? Load(args[0]) : DrawText())
			{
				StandardFilter[] filters =
				{
					new GaussianBlur(0.02, 0.02, ColorChannel.All),
					new DropShadow(true) { HorizontalOffset = 0.02, VerticalOffset = 0.02 },
					new Glow(true) { Amount = 0.1 },
					new FillLight { Strength = 1.0 },
					new Softlight(),
					new Opacity(0.5),
					new HslAdjust { Mode = HslAdjust.AdjustmentMode.Rotate, Rotation = 90 },
				};
				foreach (StandardFilter filter in filters)
				{
					Console.WriteLine("Filter: " + filter);
					using (ImageLock copy = ImageManager.Instance.Clone(source))
					{
						Save(filter.Process(copy, 1.0), folder, filter.GetType().Name);
					}
				}
				foreach (MaskDefinition.Type type in Enum.GetValues(typeof(MaskDefinition.Type)))
				{
					using (ImageLock copy = ImageManager.Instance.Clone(source))
					{
						Save(MaskDefinition.Create(type).Process(copy, 1.0), folder, type + "Mask");
					}
				}
			}

			int index = 0;
			foreach (EffectsCollectionItem item in EffectsCollection.Instance.Items)
			{
				using (Bitmap bitmap = new Bitmap(162, 62, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
				{
					using (Graphics g = Graphics.FromImage(bitmap))
					{
						EffectsCollection.Instance.DrawItem(new GraphicsState(g), new CanvasNode { Dimensions = new SizeF(162, 62) }, item, 1.0);
					}
					SavePng(bitmap, Path.Combine(folder, "Collection" + index++ + ".png"));
				}
			}

			Spline spline = new Spline(Spline.SplineType.CatmullRom);
			spline.AddValue(0.0, 0.0);
			spline.AddValue(0.5, 1.0);
			spline.AddValue(1.0, 0.25);
			foreach (double t in new[] { 0.0, 0.25, 0.5, 0.75, 1.0 })
			{
				Console.WriteLine("Spline({0}) = {1:0.###}", t, spline.Evaluate(t));
			}
			Matrix2D matrix = new RenderSettings(1920, 1080, 1.0, 1.0).CreateRenderingMatrix(false);
			Console.WriteLine("Rendering matrix: " + string.Join(", ", matrix.Matrix.Elements));
			Console.WriteLine("Images written to " + Path.GetFullPath(folder));
			return 0;
		}

		static ImageLock Load(string path)
		{
			using (Bitmap input = new Bitmap(path))
			{
				ImageLock image = ImageManager.Instance.GetImageLock(input.Width, input.Height, PixelFormat.PArgb32bpp);
				using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(image))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.DrawImage(input, 0, 0, input.Width, input.Height);
				}
				return image;
			}
		}

		static ImageLock DrawText()
		{
			ImageLock image = ImageManager.Instance.GetFilledImageLock(400, 120, PixelFormat.PArgb32bpp, Color.Transparent);
			TextNode node = new TextNode { Text = "CoreGraphics", Antialias = true, FontDescriptor = "Arial, 48px, style=Bold" };
			node.RectangleF = new RectangleF(0, 0, 400, 120);
			node.Style = new ShapeNodeStyle(Color.Orange, Color.White, 2f);
			node.DrawTo(image, new Matrix2D());
			return image;
		}

		static void Save(ImageLock image, string folder, string name)
		{
			using (image)
			using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(image))
			{
				SavePng(bitmap, Path.Combine(folder, name + ".png"));
			}
		}

		/// <summary>Saves a premultiplied bitmap as a straight-alpha PNG (libgdiplus writes PArgb pixels unconverted).</summary>
		static void SavePng(Bitmap bitmap, string path)
		{
			using (Bitmap straight = new Bitmap(bitmap.Width, bitmap.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(straight))
				{
					g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
				}
				straight.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
		}
	}
}
