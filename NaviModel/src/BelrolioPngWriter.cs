/*
 * Renders points as a top-down colour image. writepoint bins each point's x and y into a QuadMap
 * cell of size cellsize and adds its colour to that cell's sums. close averages each occupied cell
 * into one pixel and saves a PNG under the file name kept by open.
 */
using System;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using static Alvetro.Common.MGeometry.Geometry;
using System.Drawing;

namespace NaviModel
{
    public class BelrolioPngWriter : ISomeWriter
    {
        /// <summary>
        /// Running colour sums and a count, so the mean needs no stored points; a cell exists only
        /// after its first add, so num is at least 1.
        /// </summary>
        private class cell
        {
            public double rsum, gsum, bsum;
            public int num;

            internal void add(EVector3D rgb)
            {
                rsum += rgb.x;
                gsum += rgb.y;
                bsum += rgb.z;
                num++;
            }
        }

        private QuadMap<cell> m = new QuadMap<cell>(null);
        private double cellsize;

       

        String fn;
        SimpleGeodesy simpleGeodesy;

        public BelrolioPngWriter( double cellsize, SimpleGeodesy simpleGeodesy)
        {
            this.cellsize = cellsize;
            this.simpleGeodesy = simpleGeodesy;
        }

        public void close(progressCallback cb)
        {
            int x0, y0, x1, y1;
            m.getBounds(out x0, out y0, out x1, out y1);
            int w = x1 - x0;
            int h = y1 - y0;
            using (Bitmap bitmap = new Bitmap(w, h))
            {

                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        cell cell = m.getPixel(x0 + x, y0 + y);
                        if (cell != null)
                        {
                            // Mean channel value, truncated; Color.FromArgb throws unless each
                            // value is within 0–255.
                            int r = (int)(cell.rsum / cell.num);
                            int g = (int)(cell.gsum / cell.num);
                            int b = (int)(cell.bsum / cell.num);
                            // Rows are flipped so that larger map y lands higher in the image;
                            // with h = 10, cell row y0 goes to pixel row 9.
                            bitmap.SetPixel(x, h-1-y, Color.FromArgb(r, g, b));
                        }
                    }
                }
                bitmap.Save(fn, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        public void open(string fn, BlobStats stats, SimpleGeodesy geo)
        {
            this.fn = fn;
        }

        public void writepoint(EVector3D xyz, EVector3D rgb, float intensity)
        {
            double x = xyz.x;
            double y = xyz.y;
            calculateMapCell_(x, y, cellsize, out int mx, out int my);
            cell c = m.getPixel(mx, my);
            if (c == null)
            {
                c = new cell();
                m.setPixel(mx, my, c);
            }
            c.add(rgb);
        }
    }
}
