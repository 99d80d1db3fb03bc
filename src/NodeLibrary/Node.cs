using System.Drawing;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	/// <summary>
	/// Base of the scene nodes.
	/// </summary>
	public class Node
	{
		/// <summary>
		/// The smallest box that holds both boxes.
		/// </summary>
		public static RectangleF MergeBoundingBox(RectangleF a, RectangleF b)
		{
			return RectangleF.Union(a, b);
		}
	}

	/// <summary>
	/// The surface that nodes are drawn on.
	/// </summary>
	public class CanvasNode : Node
	{
		public SizeF Dimensions { get; set; }
	}
}
