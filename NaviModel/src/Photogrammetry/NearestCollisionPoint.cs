/*
 * Keeps the points of a set that lie nearest to a reference point, and draws a measured line
 * between two points with a distance label. update keeps up to five points from the given source
 * that lie nearest to kf_0. DrawGL registers a callback for the transparent drawing pass. The
 * static drawTriangle draws one measurement: the segment, a yellow label with its length in
 * metres, and small spheres at both ends. Mover holds camera values taken when it is built and
 * moves each label position toward the viewer.
 */
using System.Collections.Generic;
using System.Linq;
using CaltaTec;
using System.Drawing;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Windows.Forms;
namespace NaviModel.Photogrammetry
{
    public partial class NearestCollisionPoint : ENMSelectable
    {
        /// <summary>
        /// Captures camera values once in its constructor, so a Mover reflects the camera as it was
        /// then and must be rebuilt after the camera changes.
        /// </summary>
        public class Mover
        {
            public Mover(ECamera cam)
            {
                is2d = cam.Display2D;
                if (is2d)
                {
                    var p = cam.TargetENZ_cm;
                    var p2 = cam.PositionENZ_cm;
                    // r lies one tenth of the way from the camera position to its target. For
                    // example, a camera at z 1000 looking at a target at z 0 gives z 900, so 2D
                    // labels are lifted to that height.
                    var r = (p - p2) * 0.1 + p2;
                    z = r.z;
                }
                else
                {
                    p0 = cam.PositionENZ_cm;
                    // In 3D the offset radius is 20% of the camera distance, measured from the
                    // camera position.
                    d = cam.CameraDistance_cm * 0.2;
                }
            }
            double z;
            private bool is2d;
            private EVector3D p0;
            private double d;

            /// <summary>
            /// In 2D only the height is replaced. In 3D the offset from the camera position is
            /// passed through normalize(d) and then added back to the camera position.
            /// </summary>
            public EVector3D movetofront(EVector3D gg)
            {
                if (is2d) { return new EVector3D(gg.x, gg.y, z); }
                var r1 = gg - p0;
                r1.normalize(d);
                return r1 + p0;
            }
        }
        public void update(EVector3D kf_0, IEnumerable<EVector3D> source)
        {
            // Keys are distances, so Values stay ordered nearest first.
            var list = new SortedList<double, EVector3D>(5);

            sourcePoint = kf_0;
            foreach (var item in source)
            {
                var d = (kf_0 - item).len();
                // SortedList.Add throws on a duplicate key, so a point at exactly the same
                // distance as one already kept is skipped.
                if (list.ContainsKey(d)) { continue; }
                list.Add(d, item);
                // Once a sixth entry arrives, the entry with the largest distance is dropped, so
                // at most the five nearest so far remain.
                if (list.Count > 5) { list.RemoveAt(list.Count - 1); }
            }

            // Replaced wholesale on each call. It holds fewer than five points if the source is
            // small, and none if the source is empty.
            this.targetPoints = list.Values.ToList();
        }

        List<EVector3D> targetPoints = new List<EVector3D>();
        EVector3D sourcePoint = new EVector3D(0, 0, 0);

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            Glp.transparentDraw.Add(DrawTransparentGL);
        }
        static public void drawTriangle(GLParameters Glp, Mover m, EVector3D p0, EVector3D p1, Color color_lines, Color color_text)
        {
            eGl.glColor(color_lines);

            // True when p1 lies below p0.
            bool isTop = p1.z < p0.z;
            // A vertical plane through the camera position and p0, used below only to decide
            // whether the label turns by 180 degrees.
            var p_plane = new EPlane(Glp.Camera.PositionENZ_cm, p0, new EVector3D(p0.x, p0.y, p0.z - 1000));


            var c = (p0 + p1) * 0.5;
            EPlane plane;
            EVector3D p;
            EVector3D tc1;
            // In both branches, plane is the vertical plane through the camera and the higher
            // endpoint, and p is the lower endpoint. The sign of dist1 therefore tells which side
            // of that plane the lower point is on, and that sign picks left or right text
            // alignment.
            if (isTop)
            {
                tc1 = new EVector3D(p0.x, p0.y, p1.z);
                plane = new EPlane(Glp.Camera.PositionENZ_cm, p0, tc1);
                p = p1;
            }
            else
            {
                tc1 = new EVector3D(p1.x, p1.y, p0.z);
                plane = new EPlane(Glp.Camera.PositionENZ_cm, p1, tc1);
                p = p0;
            }

            var targ = Glp.Camera.TargetENZ_cm;
            eGl.BeginLineLoop();
            // Vertices are given relative to the camera target, so the line is drawn in
            // target-centred coordinates.
            eGl.glVertex(p0 - targ);
            eGl.glVertex(p1 - targ);
            eGl.End();
            eGl.glColor(Color.Yellow);

            var dist1 = plane.DistanceToPoint(p);

            // distz is used only as a test: when both ends are at the same height, no label is
            // drawn.
            var distz = (p1.z - p0.z) * 0.01; // cm to m
            var dist0 = p0.Distance(p1) * 0.01;// cm to m

            // Turns the label along the segment's bearing, with a further half turn when p1 lies
            // on the negative side of p_plane.
            var rot = 90 - p0.bearingTo(p1);
            if (p_plane.DistanceToPoint(p1) < 0)
            {
                rot += 180;
            }
            if (distz != 0)
            {
                eGl.xAlign ttAlign = dist1 > 0 ? eGl.xAlign.Left : eGl.xAlign.Right;
                c = m.movetofront(c);
                // Text size is taken from LogicSize_cm at the moved label position.
                double scale = Glp.Camera.LogicSize_cm(20, c);

                Glp.DrawText(c, EUtil.FormatWithZUnit(dist0),
                    Color.Yellow, scale, rot, 0, ttAlign, eGl.yAlign.Top, scale * 0.5);
            }
            // Both endpoint spheres, of radius 1, are drawn between CameraLightBeg and
            // CameraLightEnd.
            Glp.CameraLightBeg();
            Glp.DrawSphereManip(p0, 1);
            Glp.DrawSphereManip(p1, 1);
            Glp.CameraLightEnd();
        }
    }
}
