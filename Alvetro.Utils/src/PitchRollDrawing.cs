/*
 * Draws an attitude display from the public Roll and Pitch values. It shows a circle holding a
 * filled band whose edge is placed by Pitch and oriented by a vector built from Roll, white
 * outline and dots over it, and a text area listing both values. DrawHorizon is the entry point:
 * it stores the circle area in circleRectangle, which the band, the dots and the pitch scaling
 * read, so those helpers only work after that assignment. The band is drawn first so the outline
 * and dots paint on top of it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using System.Drawing.Imaging;

namespace Alvetro.Utils
{
    public class PitchRollDrawing
    {
        public double Roll, Pitch;

        public void DrawHorizon(GraphicsWrapper graphicsWrapper, ERectangle rectangle, GraphicsWrapper.GraphicsFont font)
        {
            // Splits off a first area, sized from the rectangle height, for the circle and a
            // second area for the text, with a gap of 0.2 times the height between them.
            ERectangle[] splitRect = rectangle.SplitHorizontal(new double[] { rectangle.Height, -1}, rectangle.Height * 0.2);
            circleRectangle = splitRect[0];
            ERectangle innerRect = circleRectangle.inflate(-circleRectangle.Height * 0.2);

            Drawhorizon(graphicsWrapper);
            DrawAimingCircles(graphicsWrapper, innerRect);
            DrawText(graphicsWrapper, splitRect[1], font);
        }

        /// <summary>
        /// Set by each DrawHorizon call before its helpers run; read by Drawhorizon,
        /// DrawAimingCircles and Pitch2dy_px.
        /// </summary>
        private ERectangle circleRectangle;

        private void DrawAimingCircles(GraphicsWrapper graphicsWrapper, ERectangle innerRectangle)
        {
            GraphicsWrapper.GraphicsPen white = graphicsWrapper.CreatePen(Color.White);
            white.Width = 1;
            graphicsWrapper.DrawEllipse(white, circleRectangle);
            graphicsWrapper.FillCircle(graphicsWrapper.CreateBrush(Color.White), circleRectangle.inflateTo(4));
            ERectangle p = innerRectangle.inflateTo(4);
            // Shifted by half the circle width toward negative y, which is upward in y-down
            // coordinates.
            p = p.offset(0, -circleRectangle.Width * 0.5);
            graphicsWrapper.FillCircle(graphicsWrapper.CreateBrush(Color.White), p);

        }
        private void DrawText(GraphicsWrapper graphicsWrapper, ERectangle rectangle, GraphicsWrapper.GraphicsFont font)
        {

            GraphicsWrapper.GraphicsBrush white = graphicsWrapper.CreateBrush(Color.FromArgb(255, 255, 255));
            // Of the returned rows, index 1 holds pitch and index 4 holds roll.
            ERectangle[] rows = rectangle.SplitVertical(6, 1);
            // The column widths are 40/90 and 50/90 of the width, so a 90-wide area gives 40 to
            // the letter and 50 to the value.
            double firstCol = rectangle.Width * 40 / 90;
            double secondCol = rectangle.Width * 50 / 90;
            double[] splits2 = new double[] { firstCol, secondCol };

            string rollStr = ToString(Roll);
            string pitchStr = ToString(Pitch);
            DrawRow(graphicsWrapper, "P", pitchStr, rows[1], splits2, white, font);
            DrawRow(graphicsWrapper, "R", rollStr, rows[4], splits2, white, font);
        }

        /// <summary>
        /// Rounds to whole numbers, so 12.6 shows as 13; NaN shows as a dash.
        /// </summary>
        private string ToString(double value)
        {
            if (double.IsNaN(value))
                return "-";
            return value.ToString("F0");
        }

        private void DrawRow(GraphicsWrapper graphicsWrapper, string text, string value, ERectangle rectangle, double[] splits, GraphicsWrapper.GraphicsBrush white, GraphicsWrapper.GraphicsFont font)
        {
            ERectangle[] cells = rectangle.SplitHorizontal(splits, 1);
            graphicsWrapper.DrawStringCentered(text, font, white, cells[0]);
            graphicsWrapper.DrawStringCentered(value, font, white, cells[1]);
        }

        private void Drawhorizon(GraphicsWrapper graphicsWrapper)
        {
            List<EVector2D> outer = new List<EVector2D>();
            // The clip circle is a 24-point polygon with a radius of 0.45 of the width, shifted by
            // half a unit in x and y.
            double r = circleRectangle.Width * 0.5 * 0.9;
            int N = 24;
            for (int i = 0; i < N; i++) {
                double ang = i * 2 * Math.PI / N;
                double x = Math.Cos(ang) * r;
                double y = Math.Sin(ang) * r;
                x += circleRectangle.CenterX + 0.5;
                y += circleRectangle.CenterY + 0.5;
                outer.Add(new EVector2D(x, y));
            }
            EVector2D R = new EVector2D(Roll);
            EVector2D R_perp = R.hat();
            double R_offset_px = Pitch2dy_px(Pitch);
            // innerRad, at 0.55 of the width, is larger than the 0.45 polygon radius, so the band
            // is wider than the circle on both sides.
            double innerRad = circleRectangle.Width * 0.5 * 1.1;
            double CenterX = circleRectangle.CenterX;
            double CenterY = circleRectangle.CenterY;
            var center = new EVector2D(CenterX, CenterY);
            // P1 and P2 lie on the horizon line, offset from the centre along R by the pitch
            // distance and spread along R_perp; P3 and P4 close the band further along R.
            var innerP1 = (R_perp * -innerRad + R * R_offset_px + center);
            var innerP2 = (R_perp * innerRad + R * R_offset_px + center);
            // The band extends along R from the horizon line past the far side of the circle,
            // so the fill always reaches the circle edge.
            var innerP3 = (R_perp * innerRad + R * (R_offset_px + Math.Abs(R_offset_px) + 2 * innerRad) + center);
            var innerP4 = (R_perp * -innerRad + R * (R_offset_px + Math.Abs(R_offset_px) + 2 * innerRad) + center);


            List<EVector2D> inner = new List<EVector2D>();
            inner.Add(innerP1);
            inner.Add(innerP2);
            inner.Add(innerP3);
            inner.Add(innerP4);

            // Clipping the band to the circle polygon returns a collection of pieces, each filled
            // with the same color; an empty result draws nothing.
            var intersected = Geometry.polygonIntersection(outer, inner);
            foreach (var o in intersected) {
                graphicsWrapper.FillPolygon(graphicsWrapper.CreateBrush(Color.FromArgb(43, 158, 197)), o);
            }
        }

        private double Pitch2dy_px(double pitch)
        {
            // Maps pitch linearly so that 90 reaches half the width. With width 100, pitch 45
            // gives 25 and pitch -90 gives -50.
            return circleRectangle.Width * 0.5 * pitch / 90;
        }
    }
}
