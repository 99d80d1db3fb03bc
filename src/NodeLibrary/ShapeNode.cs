using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary
{
	public delegate void DrawHandler(GraphicsState gs);

	/// <summary>
	/// The Graphics that a node draws with, and a stack of its text rendering hints.
	/// </summary>
	public class GraphicsState
	{
		private Stack<TextRenderingHint> hints = new Stack<TextRenderingHint>();

		public GraphicsState(Graphics graphics)
		{
			Graphics = graphics;
		}

		public Graphics Graphics { get; private set; }

		public void PushTextRenderingHint(TextRenderingHint hint)
		{
			hints.Push(Graphics.TextRenderingHint);
			Graphics.TextRenderingHint = hint;
		}

		public void PopTextRenderingHint()
		{
			Graphics.TextRenderingHint = hints.Pop();
		}
	}

	public class FillStyle
	{
		public Color Color { get; set; }
	}

	public class StrokeStyle
	{
		public Color Color { get; set; }
	}

	/// <summary>
	/// Fill and outline of a shape; a colour with zero alpha is not drawn.
	/// </summary>
	public class ShapeNodeStyle
	{
		public ShapeNodeStyle(Color fill, Color stroke, float strokeThickness)
		{
			Fill = new FillStyle { Color = fill };
			Stroke = new StrokeStyle { Color = stroke };
			StrokeThickness = strokeThickness;
		}

		public FillStyle Fill { get; private set; }
		public StrokeStyle Stroke { get; private set; }
		public float StrokeThickness { get; set; }
	}

	/// <summary>
	/// Node that draws in its rectangle through its Draw handlers.
	/// </summary>
	public class ShapeNode : Node
	{
		public event DrawHandler Draw;

		/// <summary>
		/// Raised when the node's look has changed.
		/// </summary>
		public event EventHandler Invalidated;

		public ShapeNode()
		{
			Visible = true;
			Style = new ShapeNodeStyle(Color.White, Color.Empty, 0f);
		}

		public ShapeNodeStyle Style { get; set; }
		public RectangleF RectangleF { get; set; }
		public bool ProportionalResizing { get; set; }
		public bool Visible { get; set; }

		public void Invalidate()
		{
			if (Invalidated != null)
			{
				Invalidated(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Draws the node, antialiased, into a PArgb32bpp image, with matrix taking node
		/// coordinates to pixels.
		/// </summary>
		public void DrawTo(ImageLock image, Matrix2D matrix)
		{
			if (Visible && Draw != null)
			{
				using (Bitmap bitmap = ImageManager.Instance.BitmapFromImageLock(image))
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.SmoothingMode = SmoothingMode.AntiAlias;
					graphics.Transform = matrix.Matrix;
					Draw(new GraphicsState(graphics));
				}
			}
		}

		protected void FillAndStroke(GraphicsState gs, GraphicsPath path)
		{
			if (Style.Fill.Color.A != 0)
			{
				using (Brush brush = new SolidBrush(Style.Fill.Color))
					gs.Graphics.FillPath(brush, path);
			}
			if (Style.Stroke.Color.A != 0)
			{
				using (Pen pen = new Pen(Style.Stroke.Color, Style.StrokeThickness))
					gs.Graphics.DrawPath(pen, path);
			}
		}
	}

	public class EllipseNode : ShapeNode
	{
		public EllipseNode()
		{
			Draw += new DrawHandler(EllipseNode_Draw);
		}

		void EllipseNode_Draw(GraphicsState gs)
		{
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddEllipse(RectangleF);
				FillAndStroke(gs, path);
			}
		}
	}

	/// <summary>
	/// Rectangle whose corners are rounded by XRadius and YRadius, in node coordinates.
	/// </summary>
	public class RectangleNode : ShapeNode
	{
		public RectangleNode()
		{
			Draw += new DrawHandler(RectangleNode_Draw);
		}

		public float XRadius { get; set; }
		public float YRadius { get; set; }

		void RectangleNode_Draw(GraphicsState gs)
		{
			RectangleF r = RectangleF;
			float rx = Math.Min(XRadius, r.Width / 2), ry = Math.Min(YRadius, r.Height / 2);
			using (GraphicsPath path = new GraphicsPath())
			{
				if (rx > 0 && ry > 0)
				{
					path.AddArc(r.Left, r.Top, 2 * rx, 2 * ry, 180, 90);
					path.AddArc(r.Right - 2 * rx, r.Top, 2 * rx, 2 * ry, 270, 90);
					path.AddArc(r.Right - 2 * rx, r.Bottom - 2 * ry, 2 * rx, 2 * ry, 0, 90);
					path.AddArc(r.Left, r.Bottom - 2 * ry, 2 * rx, 2 * ry, 90, 90);
					path.CloseFigure();
				}
				else
				{
					path.AddRectangle(r);
				}
				FillAndStroke(gs, path);
			}
		}
	}
}
