/*
 * Paints a top view. It fills the background and draws the vehicle and fish bitmaps at their
 * lengths in metres. The vehicle is raised by the funnel location and dy, and the fish is shifted
 * sideways by dx. A bottom stripe holds a sideways scale with a box showing dx, and a solid trace
 * and a dashed line run from the vehicle to the fish. paint fixes the scale and an origin at the
 * horizontal centre, funnel_location_y above the bottom edge. px2m depends on these, so call paint
 * first.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace NaviModel.DorvitecView
{
    class TopPainter
    {
        public ERectangle r;
        double x0_px;
        double y0_px;
        double px_per_m;

        public EVector2D px2m(double x, double y)
        {
            double dx_px = x - x0_px;
            double dy_px = y - y0_px;

            // Both signs flip, so positive X is to the left and positive Y is up from the origin.
            double X_m = -dx_px / px_per_m;
            double Y_m = -dy_px / px_per_m;

            return new EVector2D(X_m, Y_m);
        }

        public void paint(GraphicsWrapper gw, ERectangle r, PainterArgs pa, Skin skin)
        {
            this.r = r;
            gw.DontDrawOutside(r.Left, r.Top, r.Width, r.Height);
            
            ERectangle bottomStripe = r.cutBottom(20);

            gw.FillRectangle(gw.CreateBrush(skin.bgcolor), r);

            var auvImage = ThemeManager.current.GetThemeBitmap("dorvitec_auv_top");
            var fishImage = ThemeManager.current.GetThemeBitmap("dorvitec_fish_top");

            // Here zoom_m is the vertical span and the horizontal span follows the aspect ratio;
            // zoom 10 m in an 800×400 view gives x_m 20 and px_per_m 40.
            double x_m = pa.zoom_m * r.Width / r.Height;
            double y_m = pa.zoom_m;
            px_per_m = r.Height / y_m;

            x0_px = r.CenterX;
            y0_px = r.Bottom - pa.funnel_location_y * px_per_m;

            double auvLength_px = pa.auv_Length_m  * auvImage.Width / auvImage.Height;
            double fishLength_px =pa.fish_Length_m;

            // Height is the vehicle length in pixels (length / y_m × height, the same as length ×
            // px_per_m) and width keeps the bitmap's ratio: 2 m at 40 px/m is 80 px tall, and 20
            // px wide for a 100×400 image.
            double auv_height_px = pa.auv_Length_m / y_m * r.Height;
            double auv_width_px  = auv_height_px * auvImage.Width / auvImage.Height;

            ERectangle auv_rect = new ERectangle(0, 0, auv_width_px, auv_height_px);


            // This equals fish length × px_per_m, since x_m / r.Width equals y_m / r.Height;
            // height then keeps the bitmap's ratio.
            double fish_width_px  = fishLength_px /x_m * r.Width;
            double fish_height_px = fish_width_px * fishImage.Height / fishImage.Width;

            ERectangle fish_rect = new ERectangle(0, 0, fish_width_px, fish_height_px);

            // Both rectangles start centred in x with their bottoms on r.Bottom, before the
            // offsets below.
            fish_rect = fish_rect.offset(r.CenterX - fish_rect.Width * .5, r.Bottom - fish_rect.Height);//Nose is right, at the nipple as if a child would see the drawing
            auv_rect  = auv_rect.offset(r.CenterX - auv_rect.Width * .5, r.Bottom - auv_rect.Height);//auv is centered

            auv_rect = auv_rect.offset(0, - pa.funnel_location_y * px_per_m);//Funnel
            auv_rect = auv_rect.offset(0, - pa.dy * px_per_m);//Pitch pivot to AUV/ROV center

            // The fish moves left for positive dx, the same way the dx box moves in the stripe.
            fish_rect = fish_rect.offset(- pa.dx * px_per_m, 0);

            gw.DrawBitmap(auvImage, auv_rect);
            gw.DrawBitmap(fishImage, fish_rect);

            gw.FillRectangle(gw.CreateBrush(Color.FromArgb(255, 16, 33, 37)), bottomStripe);

            //PlaySlider stripe backgrounds
            double max_vertical_marks = 50;
            double max_vertical_marks_px = r.Width / max_vertical_marks;
            // The step comes from the horizontal span spread over r.Width / 50 marks.
            double stepY = Geometry.FindNiceStep(x_m / max_vertical_marks_px, out int numdigs, 1);
            var font = gw.CreateFont("Roboto", 10);

            // Labels at +i·stepY go left and -i·stepY go right, matching px2m's sign; the loop
            // stops when both have passed the view's edges, or after 19.
            for (int i = 1; i < 20; i++)
            {
                double valu = i * stepY;
                double posy = valu * px_per_m;
                var R = bottomStripe.inflateTo(0, bottomStripe.Height);
                ERectangle r1 = R.offset(-posy, 0);
                ERectangle r2 = R.offset(posy, 0);

                if (r1.Right < r.Left && r2.Left > r.Right)
                    break;//Stripe pieces are out of the screen

                gw.DrawStringCentered(valu.ToString("F" + numdigs), font, gw.CreateBrush(Color.White), r1);
                gw.DrawStringCentered((-valu).ToString("F" + numdigs), font, gw.CreateBrush(Color.White), r2);
            }

            var startvalue = bottomStripe.inflateTo(0, bottomStripe.Height);
            gw.DrawStringCentered("0", font, gw.CreateBrush(Color.White), startvalue);


            //Play
            var dRect = bottomStripe.inflateTo(0, bottomStripe.Height);
            dRect = dRect.offset(- pa.dx * px_per_m, 0);
           
            // The dx box is 50 wide by three quarters of the stripe height, and it moves with the
            // fish.
            dRect = dRect.inflateTo(50, dRect.Height * 0.75);
            gw.FillRectangleRounded(gw.CreateBrush(Color.FromArgb(44, 87, 99)), dRect, 2);
            gw.DrawStringCentered(Geometry.formatSignificantDigits(pa.dx,2), font, gw.CreateBrush(Color.White), dRect);

            var lbl1 = new ERectangle(r.Left, r.Top, 100, 50);
            lbl1 = lbl1.offset(20,20);
            var statusfont = gw.CreateFont("Roboto", 8);
            var valuefont = gw.CreateFont("Roboto", 12, false, true);

            //Draw trace
            var pen = gw.CreatePen(Color.FromArgb(3, 214, 237));
            pen.Width = 2;

            // Solid trace from the vehicle's bottom centre to the centre column at y = r.Height.
            gw.DrawLine(pen, auv_rect.CenterX, auv_rect.Bottom, r.CenterX, r.Height); //Trace from the AUV

            var dashedpen = gw.CreatePen(Color.FromArgb(255, 0, 255));
            dashedpen.LineDashStyle = DashStyle.Dash;

            gw.DrawLine(dashedpen, auv_rect.CenterX, auv_rect.Bottom, fish_rect.CenterX, fish_rect.Bottom -pa.funnel_location_y * px_per_m);//Dashed line to the fish 

        }
    }
}
