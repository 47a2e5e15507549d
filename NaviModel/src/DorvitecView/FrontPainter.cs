/*
 * Paints a front view of the vehicle against a funnel: background, a dark disc for the vehicle
 * that shrinks with forward distance and moves with the sideways and vertical offsets, four LED
 * dots on it, a crosshair with the funnel circle and a dotted vehicle-sized circle, and a distance
 * label. paint stores the view rectangle, its centre as origin and the pixel scale. px2m then uses
 * these to turn a pixel position back into metres, so px2m gives meaningful results only after
 * paint has run.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace NaviModel.DorvitecView
{
    class FrontPainter
    {
        public ERectangle r;
        double x0_px;
        double y0_px;
        double px_per_m;

        public EVector2D px2m(double x, double y)
        {
            double dx_px = x - x0_px;
            double dy_px = y - y0_px;

            double X_m = dx_px / px_per_m;
            // Screen y grows downward, so the sign flip makes upward positive in metres.
            double Y_m = -dy_px / px_per_m;

            return new EVector2D(X_m, Y_m);
        }

        public void paint(GraphicsWrapper gw, ERectangle r, PainterArgs pa, Skin skin)
        {
            this.r = r;
            x0_px = r.CenterX;
            y0_px = r.CenterY;
            // The view height spans 1.2 funnel diameters; with a 2 m funnel and a 480 px tall
            // view, y_m is 2.4 and px_per_m is 200.
            double y_m = pa.funnel_diameter_m * 1.2;
            px_per_m = r.Height / y_m;

            gw.DontDrawOutside(r.Left, r.Top, r.Width, r.Height);
            gw.FillRectangle(gw.CreateBrush(skin.bgcolor), r);

            // The divisor is at least 1, so it never divides by zero; at dy 3 the disc is a
            // quarter of its size at dy 0. The value computed next is already in pixels.
            double d_dy = Math.Max(0, pa.dy)+1;
            double frame_diameter_m = pa.auv_diameter_m / d_dy * px_per_m;
            ERectangle auv_r = r.inflateTo(frame_diameter_m);
            // The negated dz moves the disc up for positive dz.
            auv_r = auv_r.offset(pa.dx * px_per_m, (-pa.dz) * px_per_m);
            gw.FillEllipse(gw.CreateBrush(Color.FromArgb(180, 40, 40, 40)), auv_r);

            // Each LED is 10% of the disc width and sits 20% of the width diagonally from the disc
            // centre.
            ERectangle led0 = auv_r.inflateTo(auv_r.Width * 0.1);
            double d = auv_r.Width * 0.2;
            drawLed(gw, led0, -d, -d);
            drawLed(gw, led0, d, -d);
            drawLed(gw, led0, d, d);
            drawLed(gw, led0, -d, d);

            //CROSS
            var pen = gw.CreatePen(Color.FromArgb(80, 3, 214, 237));
            gw.DrawLine(pen, r.Left, r.CenterY, r.Right, r.CenterY);
            gw.DrawLine(pen, r.CenterX, r.Top, r.CenterX, r.Bottom);
            gw.DrawEllipse(pen, r.inflateTo(pa.funnel_diameter_m*px_per_m));
            var pen2 = gw.CreatePen(Color.FromArgb(80, 3, 214, 237));
            pen2.Width = 2;
            pen2.LineDashStyle = DashStyle.Dot; 
            gw.DrawEllipse(pen2, r.inflateTo(pa.auv_diameter_m*px_per_m));

            //Distance
            var lbl1 = new ERectangle(r.Left, r.Top, 100, 50);
            lbl1 = lbl1.offset(20, 20);
            var statusfont = gw.CreateFont("Roboto", 8);
            var valuefont = gw.CreateFont("Roboto", 12, false, true);
            gw.FillRectangle(gw.CreateBrush(Color.FromArgb(44, 87, 99)), lbl1);
            gw.DrawString("Distance", statusfont, gw.CreateBrush(Color.White.WithAlpha(100)), lbl1.Left + 3, lbl1.Top + 3);

            gw.DrawStringCentered(Geometry.formatSignificantDigits(pa.dy,2), valuefont, gw.CreateBrush(Color.White), lbl1);
        }
        
        private void drawLed(GraphicsWrapper gw, ERectangle led0, double dx, double dy)
        {
            ERectangle led1 = led0.offset(dx, dy);
            gw.FillEllipse(gw.CreateBrush(Color.FromArgb(30, 255, 255, 255)), led1);
            gw.FillEllipse(gw.CreateBrush(Color.FromArgb(150, 255, 255, 255)), led1.inflate(-led1.Height*0.3));
        }
    }
}
