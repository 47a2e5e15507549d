/*
 * Draws a fixed diagnostic overlay: red axis marks and a diagonal from the top-left corner, a red
 * line from the centre that moves with TickCount, blue marks at the other corners, a blue cross at
 * the mouse position, and large red text.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using static CaltaTec.Overlay;
using System;
using System.Drawing;
using System.Drawing.Text;

namespace NaviModel
{
    internal class TestOverlay
	{
		public void drawoverlaytest(GraphicsWrapper g, Parameters vi)
		{
			var width = g.Width;
			var height = g.Height;
			int mousex = vi.mousex;
			int mousey = vi.mousey;

			GraphicsWrapper.GraphicsPen redPen = g.CreatePen(Color.Red);
			GraphicsWrapper.GraphicsPen bluePen = g.CreatePen(Color.Blue);
			g.DrawLine(redPen, 0, 0, 400, 400);
			// t grows by 100 per second, because TickCount counts milliseconds, and the line ends
			// 100 units along the vector built from t.
			var t = Environment.TickCount * 0.1;
			var center = new EVector2D(0.5 * g.Width, 0.5 * g.Height);
			var v = new EVector2D(t);
			var end = center + v * 100;
			g.DrawLine(redPen, center.x, center.y, end.x, end.y);

			g.DrawLine(redPen, 0, 0, 100, 0);
			g.DrawLine(redPen, 0, 0, 0, 100);
			// width - 1 and height - 1 address the last pixel column and row, so these marks show
			// whether the far edges are drawn.
			g.DrawLine(bluePen, width - 5, 0, width - 1, 0);
			g.DrawLine(bluePen, width - 1, height - 5, width - 1, height - 1);
			g.DrawLine(bluePen, width - 5, height - 1, width - 1, height - 1);
			// The two diagonals form a 60-pixel cross centred on the mouse.
			g.DrawLine(bluePen, mousex - 30, mousey - 30, mousex + 30, mousey + 30);
			g.DrawLine(bluePen, mousex - 30, mousey + 30, mousex + 30, mousey - 30);

			var test_font = g.CreateFont("Verdana", 80);
			g.DrawString("Some text", test_font, g.CreateBrush(Color.Red), 0, 0);
		}
	}
}
