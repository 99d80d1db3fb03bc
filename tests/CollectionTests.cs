/*
 * Checks the effects gallery against real files. A saved item and a file that does not parse sit
 * in the per-user folder only while the collection is first used. The tests then check the item
 * order, a thumbnail drawing and the resource display strings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Xunit;

namespace CoreGraphics.Tests
{
	public class CollectionTests
	{
		/// <summary>
		/// The Guid makes the label unique, so neither test file can clash with files the user
		/// already has.
		/// </summary>
		static readonly string Label = "Test glow " + Guid.NewGuid();

		/// <summary>
		/// Saves one custom item and one file that does not parse before the collection is first
		/// built, then removes both.
		/// </summary>
		static CollectionTests()
		{
			string folder = Collection<EffectsCollectionItem>.CustomItemsFolder(typeof(EffectsCollectionItem));
			Directory.CreateDirectory(folder);
			string saved = Path.Combine(folder, Label + ".xml"), broken = Path.Combine(folder, Label + " broken.xml");
			try
			{
				using (FileStream stream = File.Create(saved))
				{
					new XmlSerializer(typeof(EffectsCollectionItem)).Serialize(stream, new EffectsCollectionItem(new Glow(true) { Amount = 0.05 }, Label));
				}
				File.WriteAllText(broken, "<EffectsCollectionItem><filter");
				// The collection is touched while both files exist; the finally block deletes them
				// even when a write fails.
				Assert.NotNull(EffectsCollection.Instance);
			}
			finally
			{
				File.Delete(saved);
				File.Delete(broken);
			}
		}

		[Fact]
		public void Collection_HoldsTheBuiltInsThenTheSavedItems()
		{
			var items = EffectsCollection.Instance.Items;
			// Built-ins come first and in this order, since LoadCustomItems appends saved items to
			// the list.
			Assert.Equal(new[] { "Blur", "Drop Shadow", "Glow" }, items.Take(3).Select(i => i.Description));
			Assert.Equal("Effects", EffectsCollection.Instance.Description);
			EffectsCollectionItem custom = items.Single(i => i.Description == Label);
			Assert.Equal(0.05, ((Glow)custom.Filter).Amount);
			// The broken file's name also starts with the label, yet only one item carries it, so
			// that file added nothing.
			Assert.Equal(1, items.Count(i => i.Description != null && i.Description.StartsWith(Label)));
		}

		[Fact]
		public void DrawItem_DrawsTheThumbnailAtOneOne()
		{
			using (Bitmap bitmap = new Bitmap(102, 42, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					CanvasNode canvas = new CanvasNode { Dimensions = new SizeF(102, 42) };
					// By the order checked above, Items[1] is the drop shadow; many drawn pixels
					// and a clear corner are expected.
					EffectsCollection.Instance.DrawItem(new GraphicsState(g), canvas, EffectsCollection.Instance.Items[1], 1.0);
				}
				int drawn = 0;
				for (int y = 0; y < bitmap.Height; y++)
				{
					for (int x = 0; x < bitmap.Width; x++)
					{
						drawn += bitmap.GetPixel(x, y).A > 0 ? 1 : 0;
					}
				}
				Assert.True(drawn > 50);
				Assert.Equal(0, bitmap.GetPixel(0, 0).A);
			}
		}

		[Fact]
		public void DisplayStrings_ComeFromTheResources()
		{
			Assert.Equal("Opacity", ResManager.GetDisplayString(typeof(Opacity), "_Opacity"));
			Assert.Equal("Drop Shadow", new DropShadow().ToString());
			Assert.Equal("HSL Adjust", new HslAdjust().ToString());
		}
	}
}
