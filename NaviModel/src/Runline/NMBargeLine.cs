/*
 * Derives two polylines from the current runline and draws them. The runline is sampled into
 * points, and each point is pushed ahead along its incoming segment by the "Lay distance" slider
 * value to form the barge line. A tow line then trails the barge line at that same distance.
 * DrawGL repeats these steps on each draw.
 */
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.Collections.Generic;
using System.Windows.Forms;
using static CaltaTec.eGl;

namespace NaviModel.Runline
{
    class NMBargeLine : ENMSelectable
    {
        public override void DrawGL(GLParameters Glp)
        {
            var runLine = GlobalSingleton.DataModel.GetKpProvider(null);
            if (runLine == null)
                return;

            // Sampling yields nothing when EndKP is not above StartKP, which leaves both derived
            // lines empty.
            var lineVertices = interpolateToPolyline(runLine); // interpolate the runline
            var offset = GlobalSingleton.DataModel.getSliderValue("Lay distance", 1, 500, 50, true);

            List<EVector3D> bargeLine = calculateBargeLine(lineVertices, offset);
            List<EVector3D> towLine = calculateTowLine(Glp, bargeLine, offset);

            // Saves the colour and enable state so the colours and stipple do not affect later
            // drawing, and PopAttributes restores it.
            PushAttributes(new AttributeMask[] { AttributeMask.CurrentBit, AttributeMask.EnableBit });
            glColor(System.Drawing.Color.Green);
            Glp.DrawPolyline(bargeLine, 100d);

            glColor(System.Drawing.Color.Yellow);
            LineStrippleAAAA();
            Glp.DrawPolyline(towLine, 100d);
            PopAttributes();

        }


        private static List<EVector3D> calculateBargeLine(List<EVector3D> targetline, double laydistance)
        {
            var result = new List<EVector3D>();
            // Gives one point per segment, so the result has one fewer point than the input. For
            // p1 (0,0), p2 (10,0) and distance 50, the point is (60,0).
            for (int i = 1; i < targetline.Count; i++)
            {
                // Get line segment
                EVector3D p1 = targetline[i - 1];
                EVector3D p2 = targetline[i];
                EVector3D line = (p2 - p1).normalize();
                EVector3D pt = p2 + (line * laydistance);

                result.Add(pt);
                
            }

            return result;
        }

        private static List<EVector3D> calculateTowLine(GLParameters Glp, List<EVector3D> bargeline, double laydistance)
        {
            var result = new List<EVector3D>();
            if (bargeline.Count < 2)
                return result;

            var p1 = bargeline[1];
            var p2 = bargeline[0];

            // Seeds the trailing point one lay distance beyond the first barge point, away from
            // the second.
            var start = ((p2 - p1).normalize() * laydistance) + p2;



            for (int i = 0; i < bargeline.Count; i++)
            {
                var next = bargeline[i];
               // Each tow point sits laydistance from its barge point, toward the previous tow
               // point, so the tow line lags around bends.
               start =  ((start - next).normalize() * laydistance) + next;

                result.Add(start);
                

            }
            return result;
        }

        /// <summary>
        /// Converts Runline to Polyline
        /// </summary>
        /// <param name="r">Runline to sample</param>
        /// <returns></returns>
        private static List<EVector3D> interpolateToPolyline(NMRunline r)
        {
            var result = new List<EVector3D>();
            double InterVal = 0.001;
            double kp = r.StartKP;
            // KP grows by a fixed 0.001 step, and EndKP itself is not sampled.
            while (kp < r.EndKP)
            {
                var vec = r.KpToPosition(kp);
                kp += InterVal;
                result.Add(vec);
            }

            return result;
        }

        public static void s_onBargeLine()
        {
            var tmp = new NMBargeLine();
            tmp.addToProject();
        }
    }
}
