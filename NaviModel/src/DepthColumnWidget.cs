/*
 * Draws a vertical water column with a vehicle marker placed by its depth below the surface and
 * its altitude above the bottom, plus depth and altitude readouts. paint splits the box into a
 * column and a text area and chooses which metre range of the column to show. It maps metres to
 * pixels through the nested View class. It then draws the vehicle as a pitched polygon or, when
 * too small, as a dot. Depth, altitude and pitch come from linked live values; vehicle length and
 * height are plain settings.
 */
using System.Collections.Generic;
using System.Drawing;
using SelroNor;
using Alvetro.Utils;
using  Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
    class DepthColumnWidget : BaseWidget
    {
        LinkedDouble ddepth = new LinkedDouble();
        LinkedDouble dalt = new LinkedDouble();
        LinkedDouble dpitch = new LinkedDouble();

        public double vehicleL = 0.7516;
        public double vehicleH = 0.2667;

        public DepthColumnWidget()
            : this(null, null)
        {
        }

        public DepthColumnWidget(DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV)
            : base(alignH, alignV, new GlobalSingletonWrapper())
        {
            this.WidgetName = "DepthColumn";
        }

        public DepthColumnWidget(DepthColumnWidget dcw)
            : base(dcw, new GlobalSingletonWrapper())
        {
            this.ddepth = dcw.ddepth;
            this.dalt = dcw.dalt;
            this.dpitch = dcw.dpitch;
            this.vehicleL = dcw.vehicleL;
            this.vehicleH = dcw.vehicleH;
        }

        public override void prepare(GraphicsWrapper g, DrawInfo di)
        {
            base.prepare(g, di);

            w_px = g.MeasureString("WWWWWWWWW", di.f1).x;
        }

        public override void paint(GraphicsWrapper g, double x, double y, DrawInfo di)
        {
            base.paint(g, x, y, di);

            var depth = ddepth.val;
            var alt = dalt.val;
            var pitch = dpitch.val;

            var drawRect = new ERectangle(x, y, this.w_px, this.h_px).inflate(-di.margin_px);
            drawRect.SplitInTwoHorizontal(-1, -1, 1, out ERectangle colrect, out ERectangle textrect);

            // By default the view spans the whole column from surface to bottom: the depth above
            // the vehicle, its height, and the altitude below it.
            double viewh_m = depth + (vehicleH) + alt;
            double viewtop_m = 0;

            
            bool drawAlt = true;
            bool drawDepth = true;
            var totalh = depth + (vehicleH) + alt;
            // When the column exceeds ten vehicle heights, a side shorter than 30% of it is cut
            // away. Example: depth 20, alt 1 and vehicleH 0.2667 give a total of 21.27. Since 1 <
            // 6.38, the view shows 2.07 m starting at 19.20 m, from just above the vehicle down to
            // the bottom.
            if (totalh > vehicleH * 10.0)
            {

                if (alt < totalh * 0.3)
                {
                    drawAlt = false;
                    viewh_m = alt + 4.0 * vehicleH;
                    viewtop_m = totalh  - alt -4.0 * vehicleH;
                }

                // A shallow vehicle gets a view of depth + 4 vehicle heights measured from the
                // surface. viewtop_m stays 0.
                if (depth < totalh * 0.3)
                {
                    drawDepth = false;
                    viewh_m = depth + 4.0 * vehicleH;
                }
            }

            


            var waterColor = Color.White;
            waterColor = waterColor.WithAlpha((byte)90);

            var altColor = Color.White;
            altColor = altColor.WithAlpha((byte)60);

            var depthColor = Color.White;
            depthColor = depthColor.WithAlpha((byte)30);

            // The top band (alpha 90) is drawn only when the view starts at the surface. The
            // bottom band (alpha 30) is drawn only when the view reaches the bottom. The whole
            // column is then filled with alpha 60 over both.
            if(drawAlt)
            {
                var depthShadowRect = colrect.cutTop(drawRect.Height *0.1);
                g.FillRectangle(g.CreateBrush(waterColor), depthShadowRect);
            }

            if(drawDepth)
            {
                var altShadowRect = colrect.cutBottom(drawRect.Height * 0.1);

                g.FillRectangle(g.CreateBrush(depthColor), altShadowRect);
            }
           
            g.FillRectangle(g.CreateBrush(altColor), colrect);

            var cv = new View(colrect, viewh_m, viewtop_m);



            var vpos = cv.depth2px(depth + vehicleH * 0.5);

            // A vehicle shorter than 3 px at this scale is drawn as a small yellow circle instead
            // of an outline.
            if (vehicleL * cv.px_per_m < 3)
            { 
                var r = new ERectangle(colrect.CenterX, vpos, 0, 0);
                r = r.inflateTo(3);
                g.FillCircle(g.CreateBrush(Color.Yellow), r);
            }
            else
            {
                List<EVector2D> v = new List<EVector2D>();
                v.Add(new EVector2D(-1, -1));
                v.Add(new EVector2D(0.8, -1));
                v.Add(new EVector2D(1, -0.8));
                v.Add(new EVector2D(0.5, 1));
                v.Add(new EVector2D(-1, 1));
                for (int i = 0; i < v.Count; ++i)
                {
                    // Unit outline points are scaled to half the vehicle's length and height in
                    // pixels and rotated by minus the pitch in degrees. They are then moved to the
                    // column's centre x at the vehicle's mid-height.
                    v[i].scale(vehicleL * 0.5 * cv.px_per_m, vehicleH * 0.5 * cv.px_per_m);
                    v[i].rotateDEG(-pitch);
                    v[i].add(colrect.CenterX, vpos);
                }
                g.FillPolygon(g.CreateBrush(Color.Yellow), v);
            }

            var textrect_split = textrect.SplitVertical(2, 1);
            g.DrawStringCentered("D " + depth.ToString("F1"), di.f1, g.CreateBrush(Color.White), textrect_split[0]);
            g.DrawStringCentered("A " + alt.ToString("F1"), di.f1, g.CreateBrush(Color.White), textrect_split[1]);
            
        }

        /// <summary>
        /// Maps metres in the column to screen y for one paint. y0_m is the depth shown at the top
        /// edge of waterrect, and px_per_m spreads viewh_m metres over its height.
        /// </summary>
        class View
        {

            public readonly double px_per_m;
            public readonly double y0_m;

            //screen rect in pixels of water
            public readonly ERectangle waterrect;

            public View(ERectangle waterrect, double viewh_m, double viewtop_m)
            {
              

                this.px_per_m = waterrect.Height / viewh_m;
                this.y0_m = viewtop_m;
                this.waterrect = waterrect;
            }


            public double depth2px(double depth_m)
            {
                // Example from above: a 200 px column over 2.07 m gives 96.8 px/m. The vehicle's
                // centre at 20.13 m is 0.93 m below 19.20 m, so it lands about 90 px below the
                // top.
                return (depth_m - y0_m) * this.px_per_m + waterrect.Top;
            }
        };


        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory(Label + " Widget Measures");
            dgc.addDoubleLiveDataLinkedWithZUnit("Depth", ddepth);
            dgc.addDoubleLiveDataLinkedWithZUnit("Altitute", dalt);
            dgc.addDoubleLiveDataLinked("Pitch", dpitch, "deg");

            dgc.addCategory(Label + " Widget Vehicle dimensions");
            dgc.addDoubleWithXYUnit("Length", "vehicleL");
            dgc.addDoubleWithXYUnit("Height", "vehicleH");
        }

       

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.LinkedDouble(ddepth, "Depth", 0.0);
            ser.LinkedDouble(dalt, "Altitude", 0.0);
            ser.LinkedDouble(dpitch, "Pitch", 0);

            // The default arguments 0.75 and 0.26 differ slightly from the field initializers
            // 0.7516 and 0.2667.
            ser.SerializeDouble(ref vehicleL, "VehicleLength", 0.75);
            ser.SerializeDouble(ref vehicleH, "VehicleHeight", 0.26);
        }
    }
}
