using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	/// <summary>
	/// Item that needs work after XmlSerializer has read it.
	/// </summary>
	public interface IPostDeserialize
	{
		void PostDeserialize();
	}

	public interface ICollectionItem
	{
		string Description { get; }
		object InnerItem { get; }
	}

	/// <summary>
	/// Entry of a collection: a preset with its label.
	/// </summary>
	public abstract class CollectionItem : ICollectionItem, ICloneable
	{
		[XmlAttribute("description")]
		public string Description { get; set; }

		[XmlIgnore]
		public abstract object InnerItem { get; }

		public abstract object Clone();
	}

	/// <summary>
	/// Gallery of presets: the built-in items and the custom ones saved by the user.
	/// </summary>
	public abstract class Collection<T> where T : CollectionItem
	{
		private List<T> items = new List<T>();

		public string Description { get; set; }

		public List<T> Items
		{
			get { return items; }
		}

		/// <summary>
		/// The per-user folder that holds the saved items of a type, one XML file each.
		/// </summary>
		public static string CustomItemsFolder(Type itemType)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CoreGraphics", itemType.Name);
		}

		/// <summary>
		/// Adds the saved items of the type, in file name order. A missing folder, or a file that
		/// does not read as such an item, adds nothing.
		/// </summary>
		protected void LoadCustomItems(Type itemType)
		{
			string folder = CustomItemsFolder(itemType);
			if (!Directory.Exists(folder))
			{
				return;
			}
			string[] files = Directory.GetFiles(folder, "*.xml");
			Array.Sort(files, StringComparer.Ordinal);
			XmlSerializer serializer = SerializerCache.GetSerializer(itemType);
			foreach (string file in files)
			{
				try
				{
					using (FileStream stream = File.OpenRead(file))
					{
						T item = (T)serializer.Deserialize(stream);
						if (item is IPostDeserialize)
						{
							((IPostDeserialize)item).PostDeserialize();
						}
						items.Add(item);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Draws a preview of the item at the given progress onto the canvas.
		/// </summary>
		public abstract void DrawItem(GraphicsState gs, CanvasNode canvas, ICollectionItem item, double progress);
	}
}
