/*
 * Draws screen labels for 3D points and merges labels whose projections fall close together.
 * Callers register labels with add; text and colours are callbacks read on every draw. Each DrawGL
 * projects the stored labels, groups them greedily into clusters and draws each cluster: one label
 * as its text, two as a pair, three or more as a count.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CaltaTec {
    public class LabelClusterer {
        /// <summary>
        /// Compared with squared distances, so the cluster radius is 100 px.
        /// </summary>
        const double r2 = 10000; // in pixels

        private class Label {
            public EVector3D p_cm;
            public Func<string> getText;
            public Func<Color> getTextColor;
            public Func<Color> getBackgroundColor;
            public int yalign;
        }
        /// <summary>
        /// Registered labels; nothing in this class removes them, so every DrawGL draws them all
        /// again.
        /// </summary>
        List<Label> v = new List<Label>();

        public void add(EVector3D p_cm, Func<string> getTextFunc, Func<Color> getTextColorFunc, Func<Color> getBackgroundColorFunc, int yalign) {
            Label l = new Label();
            l.p_cm = p_cm;
            l.getText = getTextFunc;
            // Null colour callbacks are replaced with constants: white text and a dark grey
            // (20,20,20) background.
            l.getTextColor = getColorFunc(getTextColorFunc, Color.White);
            l.getBackgroundColor = getColorFunc(getBackgroundColorFunc, Color.FromArgb(20, 20, 20));
            l.yalign = yalign;
            v.Add(l);
        }

        private Func<Color> getColorFunc(Func<Color> getTextColorFunc, Color v) {
            if (getTextColorFunc != null) {
                return getTextColorFunc;
            } else {
                return () => {
                    return v;
                };
            }
        }

        private class Label2D {
            public EVector2D p_px;
            public Label label;
            public string getText() {
                return label.getText();
            }
        }


        private class LabelCluster {
            /// <summary>
            /// The anchor is the first label's position, not the centroid, so two members on
            /// opposite sides of it can be up to 200 px apart.
            /// </summary>
            public EVector2D p_px {
                get {
                    return labels[0].p_px;
                }
            }

            List<Label2D> labels = new List<Label2D>();

            internal void add(EVector2D p2d, Label label) {
                Label2D l2d = new Label2D();
                l2d.p_px = p2d;
                l2d.label = label;
                labels.Add(l2d);
            }

            public int numLabels {
                get {
                    return labels.Count;
                }
            }

            internal void drawGL(GLParameters glp) {
                if (labels == null) {
                    return;
                }
                if (labels.Count == 1) {
                    glp.DrawStringPost(labels[0].p_px, labels[0].getText(), 1, labels[0].label.yalign, true, false, labels[0].label.getTextColor(), labels[0].label.getBackgroundColor());
                    return;
                }
                if (labels.Count == 2) {
                    // Sorted by screen y; the first label gets vertical alignment 2 and the second
                    // 0, so the two are drawn with opposite alignments at their own points.
                    labels = labels.OrderBy(x => x.p_px.y).ToList();
                    Label2D la = labels[0];
                    Label2D lb = labels[1];
                    int xalign = 1;
                    int yalign = 1;
                    glp.DrawStringPost(la.p_px, la.getText(), xalign, 2, true, false, la.label.getTextColor(), la.label.getBackgroundColor());
                    glp.DrawStringPost(lb.p_px, lb.getText(), yalign, 0, true, false, lb.label.getTextColor(), lb.label.getBackgroundColor());
                    return;
                }

                // Three or more labels collapse into their count, drawn at the centre of their
                // pixel bounding box.
                EBoundingBox bb = new EBoundingBox();
                labels.ForEach(x => bb.Add(x.p_px));

                List<Color> colors = new List<Color>();
                labels.ForEach(x => colors.Add(x.label.getBackgroundColor()));

                int r = 0;
                int g = 0;
                int b = 0;
                int a = 0;
                // Background colours are averaged per channel with integer division, e.g. alphas
                // 255, 255 and 0 give 170; count is at least 3 here, so it cannot be zero.
                foreach (Color c in colors) {
                    r += c.R;
                    g += c.G;
                    b += c.B;
                    a += c.A;
                }
                int count = colors.Count();
                Color mcolor = Color.FromArgb(a / count, r / count, g / count, b / count);
                EVector2D c2 = new EVector2D(bb.Center);
                glp.DrawStringPost(c2, numLabels.ToString(), 1, 1, true, false, null, mcolor);
            }

            private static void drawOccupiedCircle(GLParameters glp, EVector2D pp) {
                glp.Camera.begin2D();
                GL.PushMatrix();
                eGl.glTranslate(new EVector3D(pp));
                glp.DrawCircle(100);
                GL.PopMatrix();
                glp.Camera.end2D();
            }

            private void sortx(Label2D aa, Label2D bb, out Label2D a, out Label2D b) {
                if (aa.p_px.x < bb.p_px.x) {
                    a = aa;
                    b = bb;
                } else {
                    b = aa;
                    a = bb;
                }
            }
        }

        /// <summary>
        /// Clusters are cleared and rebuilt from the labels on each DrawGL call.
        /// </summary>
        List<LabelCluster> clusters = new List<LabelCluster>();


        public void DrawGL(GLParameters glp) {
            clusters.Clear();
            // The projector is fetched once per frame and shared by every addLabel call.
            ECamera.ScreenProjector p2 = glp.Camera.getScreenProjecter();
            // Clustering depends on order: each label joins the first cluster in range, so the
            // order in which labels were added decides which cluster takes it.
            foreach (Label l in v) {
                addLabel(glp, l, p2);
            }
            foreach (LabelCluster l in clusters) {
                l.drawGL(glp);
            }
        }

        private void addLabel(GLParameters glp, Label l, ECamera.ScreenProjector projector) {
            // Points outside the frustum, or for which the projector returns null, join no
            // cluster.
            if (!insideFrustum(glp, l.p_cm)) return;

            EVector2D p2d = projector.projectToScreen(l.p_cm);

            if (p2d == null) {
                return;
            }

            // First match wins: a label 80 px from the first cluster's anchor joins it even if a
            // later anchor is 10 px away.
            for (int i = 0; i < clusters.Count; i++) {
                if (clusters[i].p_px.SquaredDistance(p2d) < r2) {
                    clusters[i].add(p2d, l);
                    return;
                }
            }
            LabelCluster lcluster = new LabelCluster();
            lcluster.add(p2d, l);
            clusters.Add(lcluster);
        }

        private bool insideFrustum(GLParameters glp, EVector3D p_cm) {
            return glp.Camera.pointInsideFrustum(p_cm);
        }
    }
}
