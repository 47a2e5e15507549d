/*
 * Draws a labelled grid onto a WPF DrawingContext covering a width-by-height pixel area. The area
 * shows a dSizex_cm by dSizey_cm region centred on orgx_cm, orgy_cm, all in centimetres. A rounded
 * spacing is chosen from the smaller side of the region. A white border is drawn first, then gray
 * vertical lines and then horizontal lines on whole multiples of that spacing, each with a text
 * label. Thicker lines mark positions that Geometry.isMultiple matches against five times the
 * spacing. All drawing is clipped to the area, and any exception is swallowed, leaving whatever
 * was already drawn.
 */
using System;
using System.Windows;
using System.Windows.Media;
using NaviModel.NaviPac.PositionFix.View.PositionFixUI.ViewModel;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel;
using NaviModel.NaviPac.PositionFix.BusinessLogic;
using NaviModel.NaviPac.PositionFix.Model;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using Geometry = Alvetro.Common.MGeometry.Geometry;

namespace NaviModel.NaviPac.PositionFix.View
{
    public class SurfaceGrid
    {

        public static void Draw(DrawingContext dc, double pixelsPerDip, double dSizex_cm, double dSizey_cm, double orgx_cm, double orgy_cm,
            PositionFixViewModel viewModel,
            Point? mousePosition, double width, double height)
        {
            try
            {
                double strip = 2.0;
                var white = System.Windows.Media.Color.FromRgb(255, 255, 255);
                // Border rect
                double x = width;
                double y = height;

                // The smaller extent is converted from centimetres to metres to display units. A
                // tenth of it goes to FindNiceStep, which returns a rounded step plus the exponent
                // pow later used to format labels. The step is then converted back to metres and
                // ×100 gives f, the grid spacing in cm. With metre display units, a 10000 cm
                // extent asks for a step of about 10 m.
                var SeabedRange = Math.Min(dSizex_cm, dSizey_cm);
                var zz = GlobalUnitScheme.GetXYValue(SeabedRange * 0.01);
                int pow = 0;
                var nicestep = Geometry.FindNiceStep(zz / 10, out pow);
                var f = GlobalUnitScheme.GetXYValueInMeter(nicestep) * 100;
                // Five times the spacing: lines at these multiples are drawn with the thicker pen.
                var lineCount = f * 5;
                var remx = Math.Floor(orgx_cm / f + 0.5);
                var remy = Math.Floor(orgy_cm / f + 0.5);


                // right and down hold the minimum x and y of the visible region, and left and up
                // the maximum. For example, orgx_cm 0 and dSizex_cm 1000 give right -500 and left
                // 500.
                var right = orgx_cm - dSizex_cm * 0.5;
                var left = orgx_cm + dSizex_cm * 0.5;
                var down = orgy_cm - dSizey_cm * 0.5;
                var up = orgy_cm + dSizey_cm * 0.5;
                
                // Pixels per centimetre on each axis. The point lambda uses them to map a world
                // position to a pixel position relative to the area's centre.
                var scaleX = (x / dSizex_cm);
                var scaleY = (y  / dSizey_cm);

                // Function for point calculation.
                Func<double, double, Point> point = (xin, yin) =>
                    new Point((xin - orgx_cm) * scaleX + width / 2,
                        (yin - orgy_cm) * scaleY + height / 2);

                // Set up clipping rectangle
                var rx = (0); // left
                // Clips everything that follows to the drawing area. The matching dc.Pop is at the
                // end of the try block.
                dc.PushClip(new RectangleGeometry(new Rect(rx, 0, x, y )));



                // Draw fence border
                var pen = new Pen(System.Windows.Media.Brushes.White, strip);
                dc.DrawLine(pen, new Point(0,0), new Point(x, 0));
                dc.DrawLine(pen, new Point(x, 0), new Point(x, y));
                dc.DrawLine(pen, new Point(x, y), new Point(0, y));
                dc.DrawLine(pen, new Point(0, y), new Point(0,0));

                double minstep = Math.Min(dSizex_cm, dSizey_cm) / 60.0;
                double textSize = minstep / 2;
                int textSizePixels = (int)Math.Ceiling(minstep);
                textSizePixels = 15;
                
                // Draw GridX
                var i = Math.Floor(right / f) * f;
                var j = Math.Floor(down / f) * f;
                while (i < right) i += f;
                while (j < down) j += f;
                var sx = i;
                strip = 0.5;
                var penx = new Pen(System.Windows.Media.Brushes.Gray, strip);
                while (sx < left)
                {
                    // For a position that Geometry.isMultiple matches, a 2.0 pen is used for this
                    // line only. It is reset to 0.5 after drawing.
                    bool bUp = Geometry.isMultiple(lineCount, sx);
                    if (bUp)
                    {
                        strip = 2.0;
                        penx = new Pen(System.Windows.Media.Brushes.Gray, strip);
                    }

                    
                    // The label converts the position from centimetres to metres to display units
                    // and is formatted with the pow exponent returned by FindNiceStep.
                    var text = EUtil.Format(GlobalUnitScheme.GetXYValue(sx * 0.01), "", 1, pow);
                    // Vertical-line labels are anchored at the lower y bound and drawn rotated.
                    var labelPoint = point(sx, down);
                    DrawLabel(dc, text, labelPoint, textSizePixels, pixelsPerDip, true);
                    dc.DrawLine(penx, point(sx, down), point(sx, up));
                    if (bUp)
                    {
                        strip = 0.5;
                        penx = new Pen(System.Windows.Media.Brushes.Gray, strip);
                    }
                    sx += f;
                }


                
                // Draw GridY
                var sy = j;
                strip = 0.5;
                var peny = new Pen(System.Windows.Media.Brushes.Gray, strip);             
                while (sy < up)
                {
                    bool bUp = Geometry.isMultiple(lineCount, sy);
                    if (bUp)
                    {
                        strip = 2.0;
                        peny = new Pen(System.Windows.Media.Brushes.Gray, strip);
                    }

                    var text = EUtil.Format(GlobalUnitScheme.GetXYValue(sy * 0.01), "", 1, pow);
                    var labelPoint = point(right, sy);
                    // The y value is flipped so that larger y values appear higher on screen. Both
                    // the label anchor and the line's far end use the flipped value.
                    labelPoint.Y = height - labelPoint.Y; // Flip the Y value vertically
                    DrawLabel(dc, text, labelPoint, textSizePixels, pixelsPerDip, false);
                     var yyy = point(left, sy);
                     yyy.Y = height - yyy.Y; // Flip the Y value vertically
                    dc.DrawLine(peny, labelPoint, yyy);
                    if (bUp)
                    {
                        strip = 0.5;
                        peny = new Pen(System.Windows.Media.Brushes.Gray, strip);
                    }
                    sy += f;
                }

                // Removes the clip pushed before the border.
                dc.Pop();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Draws text in white Verdana at the given pixel size. The vertical form is rotated 90°
        /// about the anchor point. Any exception is swallowed, so a failed label leaves the rest of
        /// the grid intact.
        /// </summary>
        private static void DrawLabel(DrawingContext dc, string text, Point position, int size, double pixelsPerDip, bool isVertical)
        {
            try{
            var font = new Typeface("Verdana");
            var textSize = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                isVertical ? FlowDirection.LeftToRight : FlowDirection.LeftToRight,
                font,
                size,
                Brushes.White,
                pixelsPerDip);
            if (isVertical) {
                // The rotation pivots on the anchor so the text starts there. Popping after
                // DrawText keeps later drawing unrotated.
                dc.PushTransform(new RotateTransform(90, position.X, position.Y));
                dc.DrawText(textSize, new Point(position.X, position.Y));
                dc.Pop();
            } else {
                dc.DrawText(textSize, new Point(position.X, position.Y));
            }} catch (Exception) {
            }
        }
    }
}
