/*
 * Animates scan echoes while the option is enabled. On every 100th frame, the latest scan (xyz
 * triples in metres) and the head center become a new echo. Each point in an echo travels out from
 * that center at a fixed step per call until it reaches the point, then moves toward the current
 * head position. The echo finishes once every point has returned. Turning the option off clears
 * all echoes.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel.NaviScan.Instruments
{
    class DrawEchos
    {
        public void draw (GLParameters glp, double[] xyz, EVector3D center_m, bool drawEchos)
        {
            // Discards echoes still in flight, so they do not resume when the option is turned
            // back on.
            if (drawEchos == false) {
                echos.Clear ();
                return;
            }
                
            // Needs at least six values, which is two points.
            if (xyz == null || xyz.Length < 6 || center_m == null) {
                return;
            }

            // The i-- after RemoveAt keeps the index on the element that shifted into the removed
            // slot.
            for (int i = 0; i < echos.Count; i++) {
                if (echos [i].done) {
                    echos.RemoveAt (i--);
                }
            }

            // Starts a new echo on each frame count divisible by 100.
            if (glp.DynamicPar.m_nFrameCount % 100 == 0) {
                echo e = new echo (xyz, center_m);
                echos.Add (e);
            }

            // Saves the current attributes, because the echo points set their own colour and point
            // size.
            eGl.PushAttributes (eGl.AttributeMask.CurrentBit);

            foreach (echo e in echos) {
                // The head position is passed in centimetres to match the echo coordinates.
                e.draw (glp, center_m * 100);
            }

            eGl.PopAttributes ();
        }

        List<echo> echos = new List<echo> ();

        class echo
        {
            /// <summary>
            /// Set once every point has returned, and the next DrawEchos.draw call removes the
            /// echo.
            /// </summary>
            public bool done;

            readonly EVector3D center;
            readonly double[] a;
            readonly int numPoints;
            /// <summary>
            /// Per point state: 0 means outbound, 1 means returning and 2 means finished.
            /// </summary>
            readonly int[] state;
            readonly double[] beampos;

            /// <summary>
            /// Centimetres added to each point's travelled distance on every draw call.
            /// </summary>
            static double speed = 250;

            public echo (double[] xyz, EVector3D center_m)
            {
                a = xyz;
                center = center_m * 100;
                // Integer division drops a trailing partial triple.
                numPoints = a.Length / 3;
                beampos = new double[numPoints];
                state = new int[numPoints];
            }

            public void draw (GLParameters glp, EVector3D headposnow)
            {
                if (done) {
                    return;
                }
                EVector3D viewTarget = glp.Camera.TargetENZ_cm;
                drawEchoPoints (viewTarget, headposnow);
            }

            void drawEchoPoints (EVector3D c, EVector3D headposnow)
            {
                int[] at = new int[numPoints];
                for (int i = 0; i < numPoints; i++) {
                    at [i] = i;
                }

                // Draw order follows the shuffled indices, while each point's state stays keyed by
                // its original index.
                Geometry.shufflePoints (at);

                eGl.glColor (.2, .9, 1, 0.5);
                eGl.PointSize (3);
                eGl.BeginPoints ();
                int drawn = 0;
                for (int i = 0; i < numPoints; i++) {
                    int atj = at [i];
                    EVector3D pt = getPoint (atj, a);
                    EVector3D diff = pt - center;
                    double beamlengthm = diff.normalize (1);

                    EVector3D diff2 = headposnow - pt;
                    double beamlengthm2 = diff2.normalize (1);

                    // Finished points are counted but not drawn.
                    if (state [atj] == 2) {
                        drawn++;
                        continue;
                    }

                    beampos [atj] += speed;
                    if (state [atj] == 0) {
                        // Passing the target switches the point to returning within the same call,
                        // so the return block below also runs for it.
                        if (beampos [atj] > beamlengthm) {
                            state [atj] = 1;
                        }

                        pt = center + (diff * beampos [atj]);
                    }

                    if (state [atj] == 1) {
                        // Travel beyond the target is applied toward the current head position.
                        // For example, a length of 1000 with beampos at 1250 moves the point 250
                        // back.
                        double overdrive = (beampos [atj] - beamlengthm);
                        pt = pt + diff2 * overdrive;

                        // With 1000 out and 800 back, the point finishes once beampos passes 1800,
                        // which at 250 per call happens on the eighth call.
                        if (beampos [atj] > (beamlengthm + beamlengthm2)) {
                            state [atj] = 2;
                            continue;
                        }
                    }
                    // Vertices are drawn relative to the camera target.
                    eGl.glVertex (pt - c);
                }
                eGl.End ();
                // drawn counts only points already finished before this call, so done turns true
                // one call after the last point finishes.
                done = drawn == numPoints;
            }

            private EVector3D getPoint (int i, double[] a)
            {
                // Scan values are metres, and they are scaled to centimetres.
                return new EVector3D (a [i * 3] * 100, a [i * 3 + 1] * 100, a [i * 3 + 2] * 100);
            }
        }
    }
}
