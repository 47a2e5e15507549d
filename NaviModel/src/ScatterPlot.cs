/*
 * Renders lists of 2D points as a scatter plot bitmap. Both createScatterplot overloads end in
 * getScatterPainter, which turns each entry into one circle-drawn graph line. The painter is then
 * drawn onto a fresh 2400 by 1200 ARGB bitmap that is returned to the caller.
 */
using static NaviModel.DataModel;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq.Expressions;

namespace NaviModel
{
	class ScatterPlot
	{
		public class Entry
		{
			public List<EVector2D> v;
			public string name;
		}

		internal static Bitmap createScatterplot(List<EVector2D> v, string name)
		{
			var e = new Entry();
			e.v = v;
			e.name = name;

			// A single list becomes a one-entry list under the given name.
			return createScatterplot(new List<Entry> { e });
		}

		public static Bitmap createScatterplot(List<Entry> v)
		{

			// Title and axis labels are fixed here as Title, X and Y.
			GraphPainter gp = getScatterPainter(v, "Title", "X", "Y");

			int W = 2400, H = 1200;
			Bitmap bmp = new Bitmap(W, H, PixelFormat.Format32bppArgb);
			Graphics g = Graphics.FromImage(bmp);
			FormGraphicsWrapper gw = new FormGraphicsWrapper(g, new Rectangle(0, 0, W, H));

			gp.draw(gw, 100);

			return bmp;
		}

		public static GraphPainter getScatterPainter(List<Entry> v, string title, string x_axis_title, string y_axis_title)
		{
			GraphPainter r = new GraphPainter();

			for (int i = 0; i < v.Count; i++)
			{
				GraphPainter.GraphLine gl = new GraphPainter.GraphLine(v[i].v);

				gl.drawType = GraphPainter.GraphLine.DrawType.full;
				Color c = AlvetroWebColors.getColor(0);
				// Every entry gets colour 0 at alpha 20, so dense areas show as darker overlap
				// rather than as separate colours.
				gl.color = Color.FromArgb(20, c.R, c.G, c.B);
				gl.drawTypeCircleSize = 3;
				gl.Name = v[i].name;
				r.addLine(gl);
			}
			r.xNumberFormat = new GraphPainter.defaultNumberFormatter();
			r.XLabel = x_axis_title;
			r.YLabel = y_axis_title;
			r.Caption = title;

			Histogram hx = new Histogram();
			Histogram hy = new Histogram();
			foreach (Entry e in v)
			{
				e.v.ForEach(ggg => hx.add((int)ggg.x));
				e.v.ForEach(ggg => hy.add((int)ggg.y));
			}

			hx.getMedian(.99);
			hy.getMedian(.99);

			return r;
		}
	}
}
