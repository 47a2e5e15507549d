/*
 * Paints a side view. It fills the background and draws the vehicle and fish bitmaps scaled to
 * their lengths in metres, placed by the funnel location and the dy and dz offsets. A right-hand
 * stripe holds a depth scale with a box that moves with dz, and a solid trace and a dashed line
 * run from the vehicle toward the funnel point on the fish. paint sets the scale and an origin at
 * the funnel location measured in from the right edge; px2m reads both, so conversions hold only
 * after a paint.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace NaviModel.DorvitecView
{
    class SidePainter
    {
        public ERectangle r;
        double x0_px;
        double y0_px;
        double px_per_m;

        public EVector2D px2m(double x, double y)
        {
            double dx_px = x - x0_px;
            double dy_px = y - y0_px;

            // Positive X points left and positive Y points down, matching the negative labels
            // above and positive labels below the stripe's centre.
            double X_m = -dx_px/px_per_m;
            double Y_m = dy_px/px_per_m;

            return new EVector2D(X_m, Y_m);
        }

        public void paint(GraphicsWrapper gw, ERectangle r, PainterArgs pa, Skin skin)
        {
            this.r = r;
            gw.DontDrawOutside(r.Left, r.Top, r.Width, r.Height);

            // The right stripe is 40 px wide and carries the depth scale.
            ERectangle rightstripe = r.cutRight(40);

            gw.FillRectangle(gw.CreateBrush(skin.bgcolor), r);

            var auvImage = ThemeManager.current.GetThemeBitmap("dorvitec_auv_side");
            var fishImage = ThemeManager.current.GetThemeBitmap("dorvitec_fish_side");

            // zoom_m is the horizontal span and the vertical span keeps the aspect ratio, so
            // px_per_m equals r.Width / zoom_m; with zoom 10 m and an 800×400 view, y_m is 5 and
            // px_per_m is 80.
            double x_m = pa.zoom_m;
            double y_m = pa.zoom_m * r.Height / r.Width;
            px_per_m = r.Height / y_m;

            // auvLength_px holds metres: the length times the image's height-to-width ratio, so
            // the drawn height keeps the bitmap's proportions; a 2 m vehicle with a 400×100 image
            // gives 0.5 m, or 40 px at 80 px/m.
            double auvLength_px = pa.auv_Length_m * auvImage.Height / auvImage.Width;
            double fishLength_px = pa.fish_Length_m * fishImage.Height / fishImage.Width;

            double auv_width_px =  pa.auv_Length_m*px_per_m;
            double auv_height_px = auvLength_px * px_per_m;
            ERectangle auv_rect = new ERectangle(0, 0, auv_width_px, auv_height_px);

            double fish_width_px = pa.fish_Length_m * px_per_m;
            double fish_height_px = fishLength_px * px_per_m;
            ERectangle fish_rect = new ERectangle(0, 0, fish_width_px, fish_height_px);

            auv_rect = r.alignInside(auv_rect,2,1);
            auv_rect = auv_rect.offset(-pa.funnel_location_y * px_per_m, 0);
            auv_rect = auv_rect.offset(-pa.dy * px_per_m, 0);

            fish_rect = r.alignInside(fish_rect, 2, 1);
            fish_rect = fish_rect.offset(0, - pa.funnel_location_z * px_per_m);
            fish_rect = fish_rect.offset(0, pa.dz * px_per_m); //Funnel depth

            // Origin for px2m sits funnel_location_y in from the right edge, at mid-height.
            x0_px = r.Right - pa.funnel_location_y * px_per_m;
            y0_px = r.CenterY;

            gw.DrawBitmap(auvImage, auv_rect);
            gw.DrawBitmap(fishImage, fish_rect);

            gw.FillRectangle(gw.CreateBrush(Color.FromArgb(255, 16, 33, 37)), rightstripe);
            //PlaySlider stripe backgrounds
            double max_vertical_marks = 40;
            double max_vertical_marks_px = r.Width / max_vertical_marks;
            double stepY = Geometry.FindNiceStep(x_m / max_vertical_marks_px, out int numdigs, 1);
            var font = gw.CreateFont("Roboto", 10);
            
            // Up to 19 labels go on each side, at ±i·stepY metres from the stripe centre; the loop
            // ends early once the labels have left the view.
            for (int i = 1; i < 20; i++)
            {
                double valu = i * stepY;
                double posy = valu * px_per_m;
                var R = rightstripe.inflateTo(0, 0);
                ERectangle r1 = R.offset(0, -posy);
                ERectangle r2 = R.offset(0,  posy);

                if (r1.Bottom < r.Top && r2.Top > r.Top)
                    break; //Stripe pieces are out of the screen

                gw.DrawStringCentered((-valu).ToString("F" + numdigs), font, gw.CreateBrush(Color.White), r1);
                gw.DrawStringCentered(( valu).ToString("F" + numdigs), font, gw.CreateBrush(Color.White), r2);
            }
            var startvalue = rightstripe.inflateTo(0, 0);
            gw.DrawStringCentered("0", font, gw.CreateBrush(Color.White), startvalue);

            //Play
            var dRect = rightstripe.inflateTo(0, rightstripe.Height);
            dRect = dRect.offset(0,  pa.dz * px_per_m);

            dRect = dRect.inflateTo(36, 15);
            gw.FillRectangleRounded(gw.CreateBrush(Color.FromArgb(44, 87, 99)), dRect, 2);
            gw.DrawStringCentered(Geometry.formatSignificantDigits(pa.dz,2), font, gw.CreateBrush(Color.White), dRect);

            var lbl1 = new ERectangle(r.Left, r.Top, 100, 50);
            lbl1 = lbl1.offset(20, 20);
            var statusfont = gw.CreateFont("Roboto", 8);
            var valuefont = gw.CreateFont("Roboto", 12, false, true);

            //Draw trace
            var pen = gw.CreatePen(Color.FromArgb(3, 214, 237));
            pen.Width = 2;

            gw.DrawLine(pen, auv_rect.Right, auv_rect.CenterY, r.Right, r.CenterY); //Trace from the AUV

            var dashedpen = gw.CreatePen(Color.FromArgb(255, 0, 255));
            dashedpen.LineDashStyle = DashStyle.Dash;

            // The target is the fish rectangle's right-middle shifted left by funnel_location_y
            // and down by funnel_location_z, undoing the fish's earlier funnel offset.
            gw.DrawLine(dashedpen, auv_rect.Right, auv_rect.CenterY, fish_rect.Right - pa.funnel_location_y*px_per_m, fish_rect.CenterY + pa.funnel_location_z * px_per_m);
        }
    }
}
