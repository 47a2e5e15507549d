/*
 * Draws a round gauge centred in rect: a faint white ring, a triangular pointer turned by val, and
 * val rounded to a whole number as text. The transform is saved before centring and rotating and
 * restored before the text, so the label is placed in untransformed coordinates.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.Drawing;

namespace Alvetro.Utils {
	public class CompassDrawing {
		public static void DrawCompass(GraphicsWrapper gw, ERectangle rect, GraphicsWrapper.GraphicsBrush pointerbrush, double val) {
			// The radius is half the shorter side, so for a 200 by 100 rect size is 50, the
			// pointer length 30 and its width 15.
			double size = System.Math.Min(rect.Width * 0.5, rect.Height * 0.5);

			double pointerLength = size * 0.6;
			double pointerWidth = pointerLength * 0.5;
			double defWidth = 360;

			int res = 64;

			gw.SaveState();
			//centering	
			gw.Translate(rect.CenterX, rect.CenterY);

			GraphicsWrapper.GraphicsBrush b = gw.CreateBrush(Color.FromArgb(30, 255, 255, 255));
			{
				List<EVector2D> vertices = new List<EVector2D>();
				for (int i = 0; i < res; i++) {
					EVector2D p = new EVector2D(0, -size);
					// Dividing by res - 1 puts the last of the 64 outer points exactly at +180, so
					// the arc spans the full circle and meets its start.
					p.rotateDEG(-defWidth * 0.5 + defWidth * i / (res - 1));
					vertices.Add(p);
				}

				for (int i = res - 1; i >= 0; i--) {
					EVector2D p = new EVector2D(0, -size * 0.85);
					p.rotateDEG(-defWidth * 0.5 + defWidth * i / (res - 1));
					vertices.Add(p);
				}

				gw.FillPolygon(b, vertices);
			}

			//pointer
			gw.Rotate(val);


			double startY = -size * 0.85;

			gw.FillPolygon(pointerbrush, new EVector2D[] {
				new EVector2D( 0, startY),
				new EVector2D( pointerLength/3, startY+pointerWidth),
				new EVector2D(-pointerLength/3, startY+pointerWidth),
			});

			gw.RestoreState();

			double minsize = System.Math.Min(rect.Width, rect.Height);
			GraphicsWrapper.GraphicsFont f = gw.CreateFont("Roboto", minsize * 0.2);
			gw.DrawString(System.Math.Round(val).ToString(), f, pointerbrush, rect.CenterX, rect.CenterY, 1, 1);
		}
	}
}
