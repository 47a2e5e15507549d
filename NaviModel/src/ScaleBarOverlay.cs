/*
 * Draws a scale bar in the bottom-right corner of the view. It takes the map distance covered by
 * 100 screen pixels, passes it to FindNiceStep, converts the result back to a pixel length, and
 * draws a translucent box holding a bracket line labelled "0" and the formatted distance. The
 * first call only measures the bar height from the font cap height and stores it in the height
 * field. It then asks all views to redraw and returns without drawing; later calls reuse the
 * stored height.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using System.Drawing;
using System.Drawing.Text;

namespace NaviModel
{
	class ScaleBarOverlay
	{
		/// <summary>
		/// Bar height in pixels; 0 means not yet measured, which makes drawScalebar measure and
		/// return on its next call.
		/// </summary>
		public int height = 0;
		public void drawScalebar(GraphicsWrapper g, GLParameters glp)
		{
			// default size & offsets
			int width = 8;
			int offsetWidth = 4;
			double fontSize = 10;

			// set size depending on screen & zoom
			double visToScr = glp.Camera.screenWidth_m / glp.Camera.m_nWindowSizeX_px;
			// visToScr is map metres per pixel and scrToVis is its inverse; for example 2000 m
			// over 1000 px gives 2 m/px, so 100 px spans 200 m before FindNiceStep adjusts it.
			double scrToVis = 1 / visToScr;

			// line length representing 100 units
			double xywidth_m = Geometry.FindNiceStep(100 * visToScr, GlobalUnitScheme.GetXYUnitScale());
			int length = (int)(xywidth_m * scrToVis);
			int fullWidth = length + 2 * width;
			GraphicsWrapper.GraphicsFont font = g.CreateFont("Roboto", fontSize);

			FontMetrics fm = g.getFontMetrics(font);
			if (height == 0)
			{
				// Stacks the top margin, the tick length, the text cap height and the bottom
				// margin.
				height = width + offsetWidth + (int)fm.caph + width;
				GlobalSingleton.updateAllViews();
				return;
			}
			// The box runs from left - width to left - width + fullWidth, which equals the window
			// width, so it touches the right edge, and top puts it against the bottom edge.
			int left = glp.Camera.m_nWindowSizeX_px - fullWidth + width;
			int right = left + length;
			int top = glp.Camera.m_nWindowSizeY_px - height;

			string text = EUtil.FormatDistanceHumanReadable(xywidth_m, 3, true);

			GraphicsWrapper.GraphicsBrush b = g.CreateBrush(Color.FromArgb(150, 0, 0, 0));
			g.FillRectangle(b, left - width, top, fullWidth, height);

			var pen = g.CreatePen(Color.White);
			pen.Width = 1;
			GraphicsWrapper.GraphicsBrush brush_transparent = g.CreateBrush(Color.White);

			int cy = top;
			// draw top line
			cy += width;
			g.DrawLine(pen, left, cy, right, cy);
			g.DrawLine(pen, left, cy, left, cy + offsetWidth);
			g.DrawLine(pen, right, cy, right, cy + offsetWidth);
			cy += offsetWidth;
			g.DrawString("0", font, brush_transparent, left, cy, (int)StringAlignment.Near, (int)StringAlignment.Near);
			// Far alignment makes the distance text end at the right tick, while "0" starts at the
			// left tick.
			g.DrawString(text, font, brush_transparent, right, cy, (int)StringAlignment.Far, (int)StringAlignment.Near);
		}
	}
}
