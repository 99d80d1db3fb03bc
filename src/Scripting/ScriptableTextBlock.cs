using System;
using System.Text;
using Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.Scripting
{
	/// <summary>
	/// Scriptable proxy for the MetaTextNode class in a Titler object.
	/// </summary>
	public class ScriptableTextBlock
	{
		/// <summary>
		/// Modification notification handler
		/// </summary>
		/// <param name="block">Modified block</param>
		public delegate void ModifyNotification(ScriptableTextBlock block);

		Titler titler;
		MetaTextNode node;
		string text;
		
		/// <summary>
		/// Event for notifications of all modifications.
		/// </summary>
		public event ModifyNotification Modified;

		/// <summary>
		/// Creates a new scriptable object to modify the text contents. This should only
		/// be called by the ScriptableTitler class.
		/// </summary>
		/// <param name="titler">Titler that owns the node</param>
		/// <param name="node">Text node to wrap</param>
		public ScriptableTextBlock(Titler titler, MetaTextNode node)
		{
			this.titler = titler;
			this.node = node;
			// Caches the full text. Only ReplaceSubstring refreshes it, so edits made elsewhere to
			// the node are not reflected in Text.
			this.text = this.node.TextSource.SubString(0, this.node.TextSource.TextLength);
		}

		/// <summary>
		/// Gets the text of the block.
		/// </summary>
		public string Text { get { return text; } }

		/// <summary>
		/// Replace a substring with another string throughout the whole animation.
		/// </summary>
		/// <param name="index">Substring index position</param>
		/// <param name="characters">Substring length</param>
		/// <param name="replacement">Replacement text</param>
		public void ReplaceSubstring(int index, int characters, string replacement)
		{
			// The range must be non-empty and lie inside the cached text. A zero length or an
			// overrun throws before anything is changed.
			if (index < 0 || characters <= 0 || index + characters > text.Length) 
				throw new ArgumentOutOfRangeException();

			// The edit context reports every sub-node insert, delete and move to
			// editContext_Edited, which keeps the keyframe rows in step.
			MetaTextNode.EditContext ec = new MetaTextNode.EditContext(node);
			ec.Edited += new MetaTextNode.EditContext.EditNotifyHandler(editContext_Edited);

			// The inserted text takes the span properties of the text it replaces, so styling
			// carries over.
			node.TextSource.ActiveSpanProperties = node.TextSource.GetEditSpan(index, characters).Properties.Clone();

			// The delete must come before the insert at the same index, so the replacement
			// occupies the freed position.
			node.Delete(index, characters, ec);
			node.Insert(index, replacement, ec, true);
			
			node.CascadingRenderStrength = 1.0;
			node.UpdateSubNodeMatrices();
			// Drops rows disabled by the delete that were not enabled again by the insert, then
			// refreshes the row labels.
			titler.AnimationTimeline.RowContainer.RemoveDisabledChildRows();
			titler.AnimationTimeline.RowContainer.UpdateDescriptions(true);

			// Re-reads the text from the node so Text matches the edited node.
			text = node.TextSource.SubString(0, node.TextSource.TextLength);
			if (Modified != null) Modified(this);
		}

		void editContext_Edited(MetaTextNode node, MetaTextNode.EditContext.EditOperation editOp)
		{
			Timeline timeline = titler.AnimationTimeline;
			// The sentinel only signals the end of a batch: the node's statistics are refreshed
			// and no row is touched.
			if (editOp.Type == MetaTextNode.EditContext.EditOperation.EditType.Sentinel)
			{
				node.UpdateInternalStats();
				return;
			}
			
			// Builds the binding path of the affected sub-node; for example, a node index leads to
			// "MetaTextNodes.<index>.<subnode>.<index>".
			string nodebinding = "MetaTextNodes." + DataBinding.IndexPropertyString(null, titler.MetaTextNodes.IndexOf(node));
			int index;
			string subNodeBinding = node.MetaTextSubNodeBinding(editOp.SubNode, editOp.LineIndex, editOp.WordIndex, editOp.CharacterIndex, true, out index);
			string binding = nodebinding + '.' + subNodeBinding;
			string bindingIndex = binding + '.' + DataBinding.IndexPropertyString(null, index);

			switch (editOp.Type)
			{
				case MetaTextNode.EditContext.EditOperation.EditType.Insert:
					// An insert shifts later rows up by one. A sub-node carrying an edit key gets
					// its earlier disabled row enabled again.
					timeline.RowContainer.RippleIndices(binding, index, 1);
					if (editOp.SubNode.EditKey > 0)
						timeline.RowContainer.EnableRow(editOp.SubNode.EditKey, bindingIndex);
					break;
				case MetaTextNode.EditContext.EditOperation.EditType.Delete:
					// A delete disables the row under its edit key and keeps it for a later
					// insert. Only rows after index are shifted down, because index itself is the
					// disabled one.
					if (editOp.SubNode.EditKey > 0) timeline.RowContainer.DisableRow(bindingIndex, editOp.SubNode.EditKey);
					timeline.RowContainer.RippleIndices(binding, index + 1, -1);
					break;
				case MetaTextNode.EditContext.EditOperation.EditType.Move:
					// For a move, the target binding is computed again from the destination line,
					// word and character. This overwrites index.
					string bindingTo = node.MetaTextSubNodeBinding(editOp.SubNode, editOp.LineIndexTo, editOp.WordIndexTo, 
						editOp.CharacterIndexTo, true, out index);
					bindingTo = nodebinding + '.' + bindingTo + '.' + DataBinding.IndexPropertyString(null, index);
					timeline.RowContainer.Move(titler, bindingIndex, bindingTo);
					break;
				default:
					throw new NotImplementedException("Text edit operation");
			}
		}

		//Find and replaces first instance of pattern:

		/// <summary>
		/// Replace the first substring in the text
		/// </summary>
		/// <param name="pattern">String to be replaced</param>
		/// <param name="replacement">Replacement string</param>
		/// <param name="caseInSensitiveSearch">true for case-insensitive search</param>
		public void ReplaceSubstring(string pattern, string replacement, bool caseInSensitiveSearch)
		{
			// The pattern is normalised to form C before the search. The match length is taken
			// from the normalised pattern, so the cached text is assumed to use the same form.
			pattern = pattern.Normalize(NormalizationForm.FormC);
			int index = text.IndexOf(pattern, caseInSensitiveSearch ?
				StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
			// When nothing matches, the block is left unchanged and no notification is sent.
			if (index >= 0) ReplaceSubstring(index, pattern.Length, replacement);
		}
	}
}
