/*
 * Draws a square grid at height z around the camera target, with value labels where each line
 * enters and leaves the view frustum. DrawSurfaceGrid sizes the labels, saves GL state and runs
 * lines once per axis. lines styles each line through a shared GridStyler and places labels after
 * frustum and overlay checks. Every vertex is offset by the camera target.
 */
using Alvetro.Common.MGeometry;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using Alvetro.Utils;
using System.Drawing;


namespace CaltaTec {
    public class ToEdgeGridPainter {
        public static void DrawSurfaceGrid(double z, ECamera Camera, double step_cm) {

            double label_size_pct = 0.5;
            double min_label_size_px = 9;
            GridStyler styler = new GridStyler();
            EVector3D center = Camera.TargetENZ_cm;
            double dTextH = getLabelSize(Camera, label_size_pct, min_label_size_px, center);

            eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit, eGl.AttributeMask.ViewportBit });
            eGl.PushMatrix();
            eGl.DepthRange(10e-6, 1);


            // The step is converted to metres (×0.01) and passed through GlobalUnitScheme before
            // counting decimals, so labels use the same decimal count as the step.
            int numDecimals = Geometry.calcNumDecimals(GlobalUnitScheme.GetXYValue(step_cm * 0.01));

            // Snaps the origin to a step multiple, e.g. center.x 237 with step 50 gives
            // round(4.74)=5, so 250.
            double step0 = Math.Round(center.x / step_cm) * step_cm;
            double step1 = Math.Round(center.y / step_cm) * step_cm;

            EVector3D e3 = new EVector3D(step0, step1, z);

            EVector3D ss = new EVector3D(step_cm, 0, 0);
            // The first pass steps along x and labels x values with text rotated -90; the second
            // steps along y with rotation 0.
            lines(center, numDecimals, step_cm, dTextH, e3, ss, step0, -90, Camera, styler);
            ss = new EVector3D(0, step_cm, 0);
            lines(center, numDecimals, step_cm, dTextH, e3, ss, step1, 0 , Camera, styler);
            eGl.PopMatrix();
            eGl.PopAttributes();
        }


        private static double getLabelSize(ECamera Camera, double label_size_pct, double min_label_size_px, EVector3D c) {
            // The /100*100 cancels: the height is 0.5% of the screen width in cm, e.g. a 20 m wide
            // view gives 10 cm.
            double dTextHeight_cm = label_size_pct / 100 * 100 * Camera.screenWidth_m;
            // If that is under 9 px on screen, it is replaced by the size in cm that projects to 9
            // px at the target.
            if (Camera.ScreenSize_px(dTextHeight_cm, c) < min_label_size_px) {
                dTextHeight_cm = Camera.LogicSize_cm(min_label_size_px, c);
            }
            return dTextHeight_cm;
        }

        private static void lines(EVector3D center, int numDecimals, double step_cm, double dTextH, EVector3D c0, EVector3D ss, double step0, double textrotation, ECamera Camera, GridStyler styler) {

            EVector3D hor = ss.hatcw(); // horizontal slide direction

            int nlines = 30;

            double dTextH05 = dTextH / 2;
            double step05 = step_cm * 5;
            // 61 lines, each 60 steps long, centred on c0.
            for (int i = -nlines; i <= nlines; i++) {
                EVector3D a = c0 + ss * (double)i - hor * (double)nlines;
                EVector3D b = c0 + ss * (double)i + hor * (double)nlines;
                double dValur = step0 + i * step_cm;
                // Style 1 when Geometry.isMultiple accepts the value against five steps, otherwise
                // style 0.
                bool major = Geometry.isMultiple( step05, dValur);  // a major line
                styler.setStyle(major ? 1 : 0);   // major line
                eGl.BeginLines();
                eGl.glVertex(a.x-center.x, a.y - center.y, a.z - center.z);
                eGl.glVertex(b.x - center.x, b.y- center.y, b.z - center.z);
                eGl.End();

                // labels fade out as the camera tilts
                double xAngle_deg = Math.Abs(Camera.XAngle_deg);
                double fadeRate = 5.1;
                // Opacity drops 5.1 per degree of tilt: 20° gives 153, and from 50° on
                // (5.1×50=255) it is 0 and labels are skipped.
                double alpha = 255 - fadeRate * xAngle_deg;
                if (alpha < 0) {
                    alpha = 0;
                }
                byte labelAlpha = (byte)alpha;
                if (labelAlpha > 0) {
                    // now draw the digits
                    styler.setStyle(2);
                    List<double> distBB = new List<double>();
                    EVector3D hatcw = (b - a).normalize();
                    foreach (var ep in Camera.frustumPlanes) {
                        var intr = ep.rayIntersection(a, hatcw, true);
                        if (intr != null) {
                            double d = hatcw.dot(intr - a);
                            distBB.Add(d);
                        }
                    }
                    distBB.Sort();
                    int ind0 = 0;
                    int ind1 = 1;
                    int ind2 = distBB.Count - 2;
                    int ind3 = distBB.Count - 1;
                    double d1 = distBB[ind1] - distBB[ind0];
                    double d2 = distBB[ind3] - distBB[ind2];
                    // Extra points are added before the first crossing and after the last one,
                    // repeating the end gaps, so every real crossing bounds a segment on both
                    // sides.
                    distBB.Add(distBB[ind0] - d1);
                    distBB.Add(distBB[ind3] + d2);
                    distBB.Sort();
                    // The first segment whose midpoint is inside the frustum is the visible span;
                    // labels go at its start, left-aligned, and at its end, right-aligned.
                    for (int k=1; k<distBB.Count; k++) {
                        double dd1 = distBB[k-1];
                        double dd2 = distBB[k];
                        EVector3D half = a + hatcw * (0.5 * (dd1+dd2));
                        if (Camera.pointInsideFrustum(half)) {
                            EVector3D tab = a + hatcw * dd1;
                            EVector3D tne = a + hatcw * dd2;
                            string text = EUtil.Format(GlobalUnitScheme.GetXYValue(dValur*0.01), "", 1, numDecimals);
                            bool doleft = true;
                            bool doright = true;
                            // no labels in the first and the last ones
                            if (k == 1) {
                                doleft = false;
                            }
                            if (k == distBB.Count-1) {
                                doright = false;
                            }

                            // Labels sit 0.1% of the camera distance below the plane, e.g. 5 cm at
                            // 5000 cm.
                            double eps = Camera.CameraDistance_cm * 0.1 /100;
                            Color labelColor = Color.FromArgb(labelAlpha, 255, 255, 255);
                            if (doleft && acceptedByOverlays(tab, Camera)) {
                                eGl.DrawString(tab.x - center.x, tab.y - center.y, tab.z - eps - center.z, text, textrotation, 90, dTextH, dTextH05, eGl.xAlign.Left, eGl.yAlign.Bottom, labelColor, false);
                            }
                            if (doright && acceptedByOverlays(tne, Camera)) {
                                eGl.DrawString(tne.x - center.x, tne.y - center.y, tne.z - eps - center.z, text, textrotation, 90, dTextH, dTextH05, eGl.xAlign.Right, eGl.yAlign.Bottom, labelColor, false);
                            }
                            break;
                        }
                    }
                }

                dValur += step_cm;
            }
        }

        /// <summary>
        /// Rejects points that project into the top-left 100×100 px or within 160×130 px of the
        /// window's far corner; if projection throws, the point is accepted.
        /// </summary>
        private static bool acceptedByOverlays(EVector3D p, ECamera Camera) {
            try {
                EVector2D p2d = Camera.ProjectToScreen(p);

                if (p2d.x < 100 && p2d.y < 100) {
                    return false; // menu
                }

                if (p2d.x > Camera.m_nWindowSizeX_px - 160 && p2d.y > Camera.m_nWindowSizeY_px - 130) {
                    return false;   // compass
                }
            }catch(Exception) {
            }
            return true;
        }

    }
}
