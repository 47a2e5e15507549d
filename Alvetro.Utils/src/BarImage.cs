/*
 * Draws a horizontal bar chart of named counts into a bitmap and saves it to a file.
 * buildAndSaveBarImage sorts the items by count, descending, and grows a font to fit the fixed
 * 20-pixel rows. It then lays out a name column, a running-percentage column and a bar area, and
 * draws the title through drawTitle. Each item then gets one bar with its count and share. Items
 * supply their label and value through the nested BarHost interface.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Drawing.Imaging;
using System.Globalization;
using Alvetro.Common.Utils;


namespace Alvetro.Utils
{
	public class BarImage
	{

		public interface BarHost
		{
			string getName();
			int getCount();
		}

		public static void buildAndSaveBarImage<T>(List<T> dd, string title, string imagefn, int width = 1400 , int height = 1800) where T : BarHost
{
    dd =dd.OrderByDescending(x => x.getCount()).ToList();

    int w = width, h = height;
    double lineH = 20;
    double borderW = lineH / 10;

    using (Bitmap b = new Bitmap(w, h, PixelFormat.Format32bppArgb))
    {
        Graphics g = Graphics.FromImage(b);
        FormGraphicsWrapper ggg = new FormGraphicsWrapper(g, new Rectangle(0, 0, w, h));

        GraphicsWrapper.GraphicsBrush blackBrush = ggg.CreateBrush(Color.Black);
        GraphicsWrapper.GraphicsBrush redBrush = ggg.CreateBrush(Color.FromArgb(200, 0, 0));
        GraphicsWrapper.GraphicsBrush whiteBrush = ggg.CreateBrush(Color.White);

        GraphicsWrapper.GraphicsFont font = ggg.CreateFont("verdana", 11);
        double fontH = font.Height;
        // The loop stops once a sample string with tall and descending glyphs measures taller than
        // 90% of the row height.
        while (true)
        {
            GraphicsWrapper.GraphicsFont f1 = ggg.CreateFont("verdana", fontH);
            var r = ggg.MeasureString("[|g", font);
            if (r.y > lineH * 0.9)
                break;
            fontH *= 1.1;
            font = f1;
        }

        int sumCount = dd.Sum(x=>x.getCount());

        int ccount = 0;
        List<string> lineCounts = new List<string>();
        for (int i = 0; i < dd.Count; i++)
        {
            ccount += dd[i].getCount();
            // Running share of the total: counts 5, 3, 2 give "50.0%", "80.0%", "100.0%".
            double perat = 100.0 * ccount / sumCount;
            lineCounts.Add(perat.ToString("F1", CultureInfo.InvariantCulture) + "%");
        }

        double maxNameX = dd.Max(x => ggg.MeasureString(x.getName(), font).x);
        double maxCountX = lineCounts.Max(x => ggg.MeasureString(x, font).x);
        // Bars get whatever width is left after the name and percentage columns.
        double lineWidth = w - (maxNameX + maxCountX);

        double fh = ggg.MeasureString("[", font).y;
        double ytextOffset = (lineH - fh) * 0.5;

        System.Drawing.StringFormat sf2 = new StringFormat();
        sf2.Alignment = StringAlignment.Far;

        ggg.FillRectangle(whiteBrush, 0, 0, w, h);

        double y = borderW;
        drawTitle(ggg, title, ref y, font);
        y += borderW;

        for (int i = 0; i < dd.Count; i++)
        {
            var x = dd[i];

            // Scaled so the largest count, which is first after the sort, spans the full bar area:
            // with lineWidth 1000, counts 5 and 3 give 1000 and 600.
            double lineW = x.getCount() * lineWidth / dd[0].getCount();
            ggg.FillRectangle(redBrush, maxNameX + maxCountX, y, lineW, lineH);


            double per = 100.0 * x.getCount() / sumCount;
            string addText = x.getCount().ToString() + " (" + per.ToString("F1", CultureInfo.InvariantCulture) + "%)";

            double addTextW = ggg.MeasureString(addText, font).x;

            System.Drawing.StringFormat sf1 = new StringFormat();
            sf1.Alignment = StringAlignment.Near;
            // When the label would overflow the image to the right of the bar, Far alignment ends
            // it at the bar's end instead.
            if (lineW + addTextW > lineWidth)
                sf1.Alignment = StringAlignment.Far;

            ggg.DrawString(x.getName(), font, blackBrush, 0, y + ytextOffset);
            // Right-aligned at the bar area's left edge, so it fills the column just left of the
            // bars.
            ggg.DrawString(lineCounts[i], font, blackBrush, maxNameX + maxCountX, y + ytextOffset, sf2);
            ggg.DrawString(addText, font, blackBrush, maxNameX + maxCountX + lineW, y + ytextOffset, sf1);
            y += lineH;
            y += borderW;

        }
        EUtil.saveAndKeepHistory(b, imagefn);
    }

}


		/// <summary>
		/// Centers the title at 1.5 times the font height and moves y below it so the rows start
		/// underneath.
		/// </summary>
		private static void drawTitle(GraphicsWrapper ggg, string title, ref double y, GraphicsWrapper.GraphicsFont f)
		{
			var cl = ggg.CreateBrush(Color.Black);

			var tf = ggg.CreateFont(f.Name, f.Height * 1.5);
			var s = ggg.MeasureString(title, tf);
			var sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;

			ggg.DrawString(title, tf, cl, ggg.Width * 0.5, y, sf );
			y+=s.y;

		}

	}
}
