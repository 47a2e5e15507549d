/*
 * Draws the recent history of a GraphData as a line-and-dot graph that fills a rect, clipped to
 * it. The horizontal axis covers the last graph_length_s seconds up to dp.now. The vertical range
 * is centered on the samples in view and eased toward its new size on each call through lasth and
 * lastc, so one bgpainter should belong to one graph.
 */
using System;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Dashboard
{
    class bgpainter
    {
        /// <summary>
        /// The last vertical span and center used; 1e300 means no earlier draw, so the first draw
        /// takes the range directly.
        /// </summary>
        public double lasth = 1e300;
        public double lastc = 1e300;

        public void drawGraph(GraphicsWrapper gw, DrawParameters dp, int graph_length_s, GraphData gd, ERectangle r)
        {
            NMDashboardView.DebugFillRect(gw, r);

            double bigskip = 10;

            gw.DontDrawOutside(r.Left, r.Top, r.Width, r.Height);

            int pp = 0;
            r.Left += pp;
            r.Width -= pp * 2;
            DateTime now = dp.now;
            // The window ends are in seconds since gd.t0, matching GraphData's x values; xaspect
            // is pixels per second.
            double x0 = (now - new TimeSpan(0, 0, 0, graph_length_s) - gd.t0).TotalSeconds;
            double x1 = (now - gd.t0).TotalSeconds;
            
            double xaspect = (r.Width / (x1 - x0));
            double y0 = r.Top;
            double y1 = r.CenterY;
            double y2 = r.Bottom;

            // Finds the first sample index, starting from 1, whose time is inside the window.
            int i0 = 1;
            for (; i0 < gd.Count; i0++)
            {
                if (gd.xat(i0) > x0)
                    break;
            }
            double sum = 0;
            int number = 0;

            double y0v = 1e300;
            double y1v = -1e300;
            for (int i = i0; i < gd.Count; i++)
            {
                double yv = gd.yat(i);
                if (yv < y0v) y0v = yv;
                if (yv > y1v) y1v = yv;
                sum += yv;
                number++;
            }
            if (number > 0)
            {
                // The span is at least 1 and widened by 1.5 for margin; values 4..6 give center 5
                // and span 3.
                double smallestvariation = 1;

                y0 = (y0v + y1v) * 0.5;
                y1 = y1v - y0v;
                if (y1 < smallestvariation)
                    y1 = smallestvariation;
                y1 *= 1.5;
                if (lasth != 1e300 && lastc != 1e300)
                {
                    // Each draw moves only 5% toward the new center and span, e.g. from center 10
                    // toward a target of 20 gives 10.5, so the scale drifts instead of jumping.
                    y0 = (y0 - lastc) * 0.05 + lastc;
                    y1 = (y1 - lasth) * 0.05 + lasth;
                }
                lasth = y1;
                lastc = y0;

                double iy0 = y0 + y1 * 0.5;
                double iy1 = y0 - y1 * 0.5;
                // iy0 is the value at the top edge and iy1 the value at the bottom, so yaspect is
                // negative and larger values are drawn higher. With center 5 and span 3, 6.5 maps
                // to r.Top and 3.5 to r.Bottom.
                double yaspect = r.Height / (iy1 - iy0);

                for (int i = i0 + 1; i < gd.Count; i++)
                {
                    double x1_0 = gd.xat(i - 1);
                    double y1_0 = gd.yat(i - 1);
                    double x1_1 = gd.xat(i);
                    double y1_1 = gd.yat(i);

                    // Segments across a gap longer than bigskip seconds are not joined, though
                    // their dots are still drawn.
                    if (x1_1 - x1_0 > bigskip)
                        continue;
                    double xp = r.Left + (x1_0 - x0) * xaspect;
                    double yp = r.Left + (x1_1 - x0) * xaspect;
                    double xvp = r.Top + (y1_0 - iy0) * yaspect;
                    double yvp = r.Top + (y1_1 - iy0) * yaspect;
                    gw.DrawLine(dp.graphpen, xp, xvp, yp, yvp);

                }
                for (int i = i0; i < gd.Count; i++)
                {
                    double xd = gd.xat(i);
                    double yd = gd.yat(i);

                    double xp = r.Left + (xd - x0) * xaspect;
                    double yp = r.Top + (yd - iy0) * yaspect;

                    gw.FillEllipse(dp.dotbrush, xp - dp.graphdotwidth * 0.5, yp - dp.graphdotwidth * 0.5, dp.graphdotwidth, dp.graphdotwidth);
                }

                int rounding1 = 2;
                double step = Geometry.FindNiceStep(Math.Abs(iy0 - iy1) / 5, out rounding1);

                double wymin = Math.Floor(iy1 / step) * step;

                while (wymin < iy0)
                {
                    if (wymin >= iy1)
                    {
                        double v = r.Top + (wymin - iy0) * yaspect;
                        string str = wymin.ToString("F" + rounding1);
                    }
                    wymin += step;
                    if (wymin > iy0)
                        break;
                }

                double w = sum / number;

                string b = w.ToString("F" + (rounding1 + 1));
                gw.MeasureString(b, dp.graphAxisFont);


            }
            // Resets the clip to the whole surface for later drawing.
            gw.DontDrawOutside(0, 0, gw.Width, gw.Height);
        }
    }
}
