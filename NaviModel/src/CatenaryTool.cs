/*
 * Opens a graph window and a settings form for exploring a static catenary, and ties both to one
 * CatSettings instance. The form edits the catenary fields through ExposeGui. The graph window
 * calls drawOverlay to paint water and seafloor. When ExposeGui sees changed values, it refreshes
 * the catenary, samples it and swaps the plotted line for a new one.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.dynamicGridContent;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;
using System;
using System.Collections.Generic;
using System.Drawing;


namespace NaviModel
{
    class CatenaryTool
    {
        public static void s_onCatenaryTool(ENMSelectable.logWindowParams param)
        {
            EGraphWindow gpc = new EGraphWindow("Catenary");
            gpc.Show(GlobalSingleton.MF);
            CatSettings cs = new CatSettings();
            // gpc is assigned before the form is shown, because ExposeGui reaches the painter and
            // control through it.
            cs.gpc = gpc;
            gpc.control.setOverLayPaintMethod(cs.drawOverlay);

            AutoForm af = new AutoForm(cs, "Catenary");
            af.Show(GlobalSingleton.MF, true, null);
        }

        class CatSettings : SelroNor.AutoForm.Host
        {
            /// <summary>
            /// gl is the line currently added to the painter, kept so the next change can remove it
            /// before adding its replacement.
            /// </summary>
            GraphLine gl = new GraphLine();
            

            StaticCatenary cat = new StaticCatenary();
            public EGraphWindow gpc;

            /// <summary>
            /// Each ref argument binds a control directly to a field of cat, and the Result strings
            /// are read from cat on each call.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Section("Cable properties", false);
                v.Slider("Cable dry weight [kg/m]", ref cat.Wcd, 1, 200, false, true);
                v.Slider("Cable wet weight [kg/m]", ref cat.Wcw, 1, 200, false, true);

                v.Section("Environment", false);

                v.SliderWithXYUnit("Chute height", ref cat.hc, 0, 20, 1, false);
                v.Slider("Touch down tension [kg]", ref cat.Ht, 0, 1000, false, true);
                v.Slider("Seabed slope [deg]", ref cat.Bs_deg, -45, 45, false, true);
                v.SliderWithXYUnit("Touch down depth", ref cat.Dt, 1, 500, 1, false);


                v.Section("Result", false);
                v.String("Bending radius at touch down", cat.getBendingRadiusAtTouchDown_m().FormatWithXYUnit(true));
                v.String("Bending radius mimimum", cat.getBendingRadiusMinimum_m().FormatWithXYUnit(true));
                v.String("Angle at surface", EUtil.Format(cat.getCableAngleAtSurface_deg(), "deg", 1.0, 1));
                v.String("Tension at chute", EUtil.Format(cat.getForceAtChute_kg(), "kg", 1.0, 0));
                v.String("Catenary length", cat.getCatenaryLength_m().FormatWithXYUnit(true));
                v.String("Distance to touch down", cat.getHorizontalDistanceToChute_m().FormatWithXYUnit(true));


                if (v.varsChanged())
                {
                    // Constants are refreshed before hNet and the samples are read, so the plot
                    // uses the edited values.
                    cat.updateConstants();
                    var hNet = cat.getHorizontalDistanceToChute_m();
                    var hFirst = 0.0;

                    var pts = new List<EVector2D>();
                    var numpoints = 100;
                    for (int i = 0; i < numpoints; i++)
                    {
                        // Spaces 100 samples evenly from hFirst to hNet, both ends included; with
                        // hNet 99 the x values come out as 0, 1, …, 99.
                        var x = i * (hNet - hFirst) / (numpoints - 1) + hFirst;
                        // y is used as returned, unlike CatenaryCurveCalculator, which negates it.
                        var y = cat.gety(x);
                        pts.Add(new EVector2D(x, y));
                    }


                    // Removing the previous line before adding the new one keeps the plot from
                    // piling up old curves.
                    gpc.painter.removeLine(gl);
                    gl = new GraphLine(pts);
                    gl.color = Color.FromArgb(175, 190, 200);
                    gl.penSize = 2;
                    gpc.painter.addLine(gl);
                    if (gpc != null)
                        gpc.control.Invalidate();
                }
            }

            public void drawOverlay(GraphicsWrapper g, Transform t)
            {
                // The water colour has alpha 80, so both fills below stay see-through and the
                // plotted curve shows through them.
                Color cWater = Color.FromArgb(80, 85, 111, 127);
                Alvetro.Utils.GraphicsWrapper.GraphicsBrush waterbrush = g.CreateBrush(cWater);
                drawWater(g, t, waterbrush);
                drawSeafloor(g, t, waterbrush);
            }

            void drawWater(GraphicsWrapper g, Transform t, GraphicsWrapper.GraphicsBrush brush)
            {
                // The rectangle starts at the screen row of world y = 0 and is 10000 pixels wide
                // and tall, shading everything below the surface.
                var origo = t.transform(0, 0);
                g.FillRectangle(brush, 0, origo.y, 10000, 10000); 
            }

            void drawSeafloor(GraphicsWrapper g, Transform t, GraphicsWrapper.GraphicsBrush brush)
            {
                // The seabed line passes through the touch-down point at x = 0, depth Dt, and runs
                // in direction (1, 0) rotated by the slope angle.
                EVector2D pA = new EVector2D(0, -cat.Dt);
                
                EVector2D pDir = new EVector2D(1, 0);
                pDir.rotateDEG(cat.Bs_deg);
                EVector2D pB = pA + pDir;


                var a1 = t.transform(pA);
                var a2 = t.transform(pB);
                // slopeFactor is the seabed's slope in screen space, used to extend it to both
                // window edges. For example, slope 0.5 with a1 at (100, 300) gives y 250 at the
                // left edge.
                var slopeFactor = (a2.y-a1.y)/(a2.x-a1.x);
                double edgeX1 = 0.0;
                double edgeX2 = g.Width;


                double edgeA1 = (edgeX1 - a1.x) * slopeFactor + a1.y; ;
                double edgeA2 = (edgeX2 - a1.x) * slopeFactor + a1.y; ;


                // Quad from the seabed edge down to screen y 1000. It is painted over the water
                // fill with the same brush, so the seabed area shows denser.
                var tri = new List<EVector2D>();
                tri.Add(new EVector2D(edgeX1, edgeA1));
                tri.Add(new EVector2D(edgeX2, edgeA2));
                tri.Add(new EVector2D(edgeX2, 1000));
                tri.Add(new EVector2D(edgeX1, 1000));
                g.FillPolygon(brush, tri);

            }
        }
    }
}
