/*
 * Draws a polyline of sampled (s, t) values into a pixel rectangle, either as a filled terrain
 * profile, a thick filled pipe band or thin lines. The public draw methods choose a Renderer, and
 * drawOpt checks the inputs and has getSections convert the samples to pixels through View.
 * Samples whose pixel x rounds to the same column are merged into one pixelColumn that keeps the
 * first, last, minimum and maximum y. A t value of int.MinValue breaks the curve into separate
 * sections, and the renderer draws each section on its own.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils
{
    public class GraphRenderer
    {
        public static void drawTerrain(GraphicsWrapper g, List<double> vs, List<double> vt, View view, System.Drawing.Color c)
        {
            // The fill reaches down to the bottom edge of the pixel rectangle, so the area under
            // the profile is filled.
            Renderer renderer = getTerrainRenderer(g, c, view.rpx.Bottom);
            drawOpt(g, vs, vt, renderer, view);
        }

        public static void drawPipe(GraphicsWrapper g, List<double> vs, List<double> vt, View view, System.Drawing.Color c,
                                    double pipeh_px)
        {
            // Pipes thinner than about 2 px fall back to plain lines, as decided in
            // getPipeRenderer.
            Renderer renderer = getPipeRenderer(g, pipeh_px, c);
            drawOpt(g, vs, vt, renderer, view);
        }

        /// <summary>
        /// Maps the data rectangle rst onto the pixel rectangle rpx by linear scaling on each axis.
        /// </summary>
        public class View
        {
            public ERectangle rpx;
            public ERectangle rst;
            private double s0 => rst.Left;
            private double s1 => rst.Right;
            private double t0 => rst.Top;
            private double t1 => rst.Bottom;
            private double x0_px => rpx.Left;
            private double y0_px => rpx.Top;
            private double w_px => rpx.Width;
            private double h_px => rpx.Height;

            /// <summary>
            /// Linear map from s to pixel x. For example, with rst Left 0 and Right 100 and rpx
            /// Left 10 and Width 200, s = 50 gives 200 * 50 / 100 + 10 = 110.
            /// </summary>
            internal double s2x(double s) { return w_px * (s - s0) / (s1 - s0) + x0_px; }
            /// <summary>
            /// Same mapping for t onto y: rst.Top maps to rpx.Top and rst.Bottom maps to rpx.Top
            /// plus the height.
            /// </summary>
            internal double t2y(double y0) { return h_px * (y0 - t0) / (t1 - t0) + y0_px; }
        }

        private abstract class Renderer
        {
            /// <summary>
            /// numLines is shared by reference across sections so that drawOpt gets a running
            /// count. Only Line increments it.
            /// </summary>
            public abstract void drawSection(GraphicsWrapper g, List<pixelColumn> vpc, ref int numLines, bool solid);
        }

        private class Line : Renderer
        {
            private GraphicsWrapper.GraphicsPen pen;

            public Line(GraphicsWrapper g, System.Drawing.Color c)
            {
                pen = g.CreatePen(c);
            }

            public override void drawSection(GraphicsWrapper g, List<pixelColumn> vpc, ref int numLines, bool solid)
            {
                for (int i = 0; i < vpc.Count; i++)
                {
                    pixelColumn currPoint = vpc[i];
                    if (i > 0)
                    {
                        pixelColumn prevPoint = vpc[i - 1];
                        // Joins the exit point of the previous column to the entry point of this
                        // one, which bridges the gap between adjacent columns.
                        g.DrawLine(pen, prevPoint.x1, prevPoint.y1, currPoint.x0, currPoint.y0);
                        numLines++;
                    }

                    // A vertical stroke covers the y range of samples merged into this column, and
                    // only when that range is more than 1 px tall.
                    if ((currPoint.maxy - currPoint.miny) > 1)
                    {
                        g.DrawLine(pen, currPoint.column, currPoint.miny, currPoint.column, currPoint.maxy);
                        numLines++;
                    }
                }
            }
        }

        private class Solid : Renderer
        {
            private System.Drawing.Color c;
            private double ybottom_px;

            public Solid(GraphicsWrapper g, System.Drawing.Color c, double ybottom_px)
            {
                this.c = c;
                this.ybottom_px = ybottom_px;
            }

            public override void drawSection(GraphicsWrapper g, List<pixelColumn> vpc, ref int numLines, bool solid)
            {
                GraphicsWrapper.PathSolid polyline = new GraphicsWrapper.PathSolid(g, c, ybottom_px);

                for (int i = 0; i < vpc.Count; i++)
                {
                    pixelColumn currPoint = vpc[i];
                    // Only each column's maxy becomes a vertex. The path is then closed to
                    // ybottom_px to form the filled area.
                    polyline.add(currPoint.column, currPoint.maxy);
                }

                polyline.draw();
            }
        }

        private class Pipe : Renderer
        {
            private double h_px;
            private System.Drawing.Color c;

            public Pipe(GraphicsWrapper g, System.Drawing.Color c, double pipesize_px)
            {
                h_px = pipesize_px;
                this.c = c;
            }

            public override void drawSection(GraphicsWrapper g, List<pixelColumn> vpc, ref int numLines, bool solid)
            {
                List<EVector2D> poly = new List<EVector2D>();
                for (int i = 0; i < vpc.Count; i++)
                {
                    pixelColumn currPoint = vpc[i];
                    // Builds the lower edge column by column: the entry point, then miny, then
                    // maxy, then the exit point. A point is skipped when its y equals the previous
                    // vertex, which avoids duplicate vertices on flat runs.
                    poly.Add(new EVector2D(currPoint.x0, currPoint.y0));
                    if (currPoint.miny != poly.Last().y)
                    {
                        poly.Add(new EVector2D(currPoint.x0, currPoint.miny));
                    }
                    if (currPoint.maxy != poly.Last().y)
                    {
                        poly.Add(new EVector2D(currPoint.x1, currPoint.maxy));
                    }
                    if (currPoint.y1 != poly.Last().y)
                    {
                        poly.Add(new EVector2D(currPoint.x1, currPoint.y1));
                    }
                }

                // Walks the lower edge backwards, appending each vertex shifted up by h_px. This
                // closes a band h_px thick above the curve into one polygon.
                for (int i = poly.Count - 1; i >= 0; i--)
                {
                    EVector2D vmax = new EVector2D(poly[i]);
                    vmax.y -= h_px;
                    poly.Add(vmax);
                }

                g.FillPolygon(g.CreateBrush(c), poly);
            }
        }

        private static int drawOpt(GraphicsWrapper g, List<double> vs, List<double> vt, Renderer renderer, View view)
        {
            // Null or unequal-length inputs draw nothing and report zero lines.
            if (vs == null)
            {
                return 0;
            }

            if (vt == null)
            {
                return 0;
            }

            if (vt.Count != vs.Count)
            {
                return 0;
            }

            List<List<pixelColumn>> sections = getSections(vs, vt, view);
            int numLines = 0;

            for (int i = 0; i < sections.Count; i++)
            {
                renderer.drawSection(g, sections[i], ref numLines, false);
            }
            return numLines;
        }

        private static List<List<pixelColumn>> getSections(List<double> vs, List<double> vt, View view)
        {
            pixelColumn currPoint = null;
            List<pixelColumn> currSection = null;
            List<List<pixelColumn>> sections = new List<List<pixelColumn>>();
            // Each iteration handles the segment from sample i-1 to i, so fewer than two samples
            // produce no sections.
            for (int i = 1; i < vs.Count; i++)
            {
                double S0 = vt[i - 1];
                double S1 = vt[i];
                // A segment that touches an int.MinValue t marks a gap. Clearing both currSection
                // and currPoint makes the next valid segment start a new section.
                if ((S0 == int.MinValue) || (S1 == int.MinValue))
                {
                    currSection = null;
                    currPoint = null;
                    continue;
                }

                if (currSection == null)
                {
                    currSection = new List<pixelColumn>();
                    sections.Add(currSection);
                }

                double s0 = vs[i - 1];
                double s1 = vs[i];

                double x0_px = view.s2x(s0);
                double x1_px = view.s2x(s1);
                double y0_px = view.t2y(S0);
                double y1_px = view.t2y(S1);

                if (currPoint == null)
                {
                    // The first segment of a section also records its start point, so the
                    // section's first column holds the start point.
                    currPoint = new pixelColumn((int)Math.Round(x0_px), x0_px, y0_px);
                    currSection.Add(currPoint);
                }

                int column = (int)Math.Round(x1_px);
                // The endpoint opens a new column when its rounded x differs and is otherwise
                // merged. For example, x values 10.2, 10.4 and 11.6 give column 10 holding the
                // first two points and column 12 holding the third.
                if (column != currPoint.column)
                {
                    currPoint = new pixelColumn(column, x1_px, y1_px);
                    currSection.Add(currPoint);
                }
                else
                {
                    currPoint.add(x1_px, y1_px);
                }
            }

            return sections;
        }

        public GraphRenderer()
        {
        }

        /// <summary>
        /// Summarizes all samples that fall in one pixel column: (x0, y0) is where the curve
        /// enters, (x1, y1) is where it leaves, and miny and maxy bound it vertically.
        /// </summary>
        private class pixelColumn
        {
            public int column = int.MinValue;
            public double x0;
            public double y0;
            public double x1;
            public double y1;
            public double miny;
            public double maxy;

            public pixelColumn(int x, double firstx, double firsty)
            {
                column = x;
                x0 = firstx;
                y0 = firsty;
                x1 = firstx;
                y1 = firsty;
                miny = firsty;
                maxy = firsty;
            }

            /// <summary>
            /// Moves the exit point forward and widens the y extent. The entry point stays fixed.
            /// </summary>
            public void add(double x, double y)
            {
                x1 = x;
                y1 = y;
                if (y < miny)
                {
                    miny = y;
                }
                if (y > maxy)
                {
                    maxy = y;
                }
            }
        }

        private static GraphRenderer.Renderer getTerrainRenderer(GraphicsWrapper g, System.Drawing.Color c, double ybot_px)
        {
            return new GraphRenderer.Solid(g, c, ybot_px);
        }

        private static GraphRenderer.Renderer getPipeRenderer(GraphicsWrapper g, double pipeh_px, System.Drawing.Color c)
        {
            // Above 2 px the pipe is drawn as a filled band; at 2 px or below it is drawn as a
            // single line.
            if (pipeh_px > 2)
            {
                return new GraphRenderer.Pipe(g, c, pipeh_px);
            }
            return new GraphRenderer.Line(g, c);
        }
    }
}
