using System;
using System.Collections.Generic;
using System.Linq;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.Scripting
{
	/// <summary>
	/// Scriptable proxy for the Titler class.
	/// </summary>
	public class ScriptableTitler
	{
		/// <summary>
		/// Modification notification handler
		/// </summary>
		public delegate void ModifyNotification();

		Titler titler;
		List<ScriptableTextBlock> blocks;
		
		/// <summary>
		/// Event for notifications of all modifications.
		/// </summary>
		public event ModifyNotification Modified;

		/// <summary>
		/// Create a scriptable titler object
		/// </summary>
		/// <param name="titler">Titler object to modify</param>
		public ScriptableTitler(Titler titler)
		{
			this.titler = titler;

			// One proxy is built per MetaTextNode, in the same order. RemoveBlockAt relies on a
			// list index and a node index pointing at the same block.
			blocks = new List<ScriptableTextBlock>();
			foreach (MetaTextNode node in titler.MetaTextNodes)
			{
				ScriptableTextBlock stb = new ScriptableTextBlock(titler, node);
				// Each block change is forwarded through this titler's Modified event.
				stb.Modified += new ScriptableTextBlock.ModifyNotification(ScriptableBlockModified);
				blocks.Add(stb);
			}
		}

		/// <summary>
		/// Number of blocks in the title
		/// </summary>
		public int BlockCount
		{
			get { return blocks.Count; }
		}
		/// <summary>
		/// Get block at specified index. Throws exception if index is invalid.
		/// </summary>
		/// <param name="index">Block index</param>
		/// <returns>Scriptable text block.</returns>
		public ScriptableTextBlock GetBlock(int index) { return blocks[index]; }

		/// <summary>
		/// Removes the block at the specified index from the titler, modifying the titler object. Any 
		/// animation key frames for that block is also deleted.
		/// </summary>
		/// <param name="index">Block index</param>
		public void RemoveBlockAt(int index)
		{
			// Removes the proxy and the node at the same index so the two lists stay aligned.
			blocks.RemoveAt(index);
			titler.MetaTextNodes.RemoveAt(index);
			// Removes the timeline row bound to this node, which drops its animation keyframes.
			titler.AnimationTimeline.RowContainer.RemoveRow(titler, 
				"MetaTextNodes." + DataBinding.IndexPropertyString(null, index), true, false);
			// Later node rows shift down by one so their bindings follow the nodes that moved. For
			// example, after removing index 1, the row for index 2 becomes index 1.
			titler.AnimationTimeline.RowContainer.RippleIndices("MetaTextNodes", index, -1);
			if (Modified != null) Modified();
		}

		/// <summary>
		/// Find the first block that contains the specified text.
		/// </summary>
		/// <param name="text">Text to be found</param>
		/// <param name="caseInSensitive">true for case-insensitive search</param>
		/// <returns>First matching block</returns>
		public ScriptableTextBlock FindBlock(string text, bool caseInSensitive)
		{
			// A case-insensitive match compares whole lower-cased texts, so it finds equal text
			// and not a substring. A null text throws here.
			if (caseInSensitive) text = text.ToLower();
			foreach (ScriptableTextBlock stb in blocks)
			{
				if (caseInSensitive)
				{
					if (stb.Text.ToLower() == text) return stb;
				}
				else
				{
					if (stb.Text == text) return stb;
				}
			}
			// Returns null when no block's text is equal.
			return null;
		}

		void ScriptableBlockModified(ScriptableTextBlock block)
		{
			if (Modified != null) Modified();
		}
	}
}
