/*
 * Visual check of SquareBucketsRingFinder's ring spacing. Each draw reads the "Points per ring"
 * and "First ring" sliders, plots evenly spaced points on rings 1 to 100, and when a mouse
 * position is known draws the two circles bounding the ring that contains the mouse's horizontal
 * distance from the origin.
 */
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Common.DTM.Maps.Indexers;
using CaltaTec;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;


namespace NaviModel.RangeBearingTool
{
    internal class RingSamplingDensityTest : ENMSelectable
    {
        public static void s_onRingSampling()
        {
            new RingSamplingDensityTest().addToProject();
        }

        

        public override void DrawGL(GLParameters Glp)
        {

            base.DrawGL(Glp);

            int pointsperring = (int)GetDataModel().getSliderValue("Points per ring", 3, 360, 60, false);
            double firstring = GetDataModel().getSliderValue("First ring", 1, 100, 10, false);

            List<EVector3D> allrings = getRings(pointsperring, firstring);

            Glp.DrawPointList(allrings, null, Color.White, 3);

            EVector3D mousef = MouseTouchInfo.PositionAlways_cm;
            

            if (mousef != null)
            {
                SquareBucketsRingFinder bb = new SquareBucketsRingFinder(pointsperring, firstring);
                double h0 = mousef.horizontalDistance(0, 0);
                // The ring index is cut to an int, so ring and ring+1 give the inner and outer
                // range of the ring holding the mouse.
                int ring = (int)bb.range2ring(h0);

                double r0 = bb.ring2range_m(ring);
                double r1 = bb.ring2range_m(ring + 1);

                Glp.DrawCircle(r0);
                Glp.DrawCircle(r1);

            }

        }


        static List<EVector3D> getRings(int pointsperring, double firstring)
        {

            SquareBucketsRingFinder bb = new SquareBucketsRingFinder(pointsperring, firstring);
            

            int numberofrings = 100;

            List<EVector3D> ret = new List<EVector3D>();


            // Rings start at 1, so ring 0 is not drawn.
            for (int r = 1; r <= numberofrings; r++)
            {
                double r0 = bb.ring2range_m(r);

                for (int i = 0; i < pointsperring; i++)
                {
                    // Points are 360/pointsperring degrees apart, e.g. 60 per ring gives 6° steps.
                    EVector3D p = new EVector3D(360 * i / (double)pointsperring ) * r0;
                    ret.Add(p);
                }
            }

            return ret;
        }


    }
}
