using System;
using System.Drawing;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel.MOVE3.Helper
{
    public partial class GlpHelper
    {
        private const int EllipseSegments = 64;

        /// <summary>
        /// Arrow head on the line from posFrom_cm to posTo_cm (centimetres) at fraction of its
        /// length (0.5: the middle), pointing towards posTo_cm: two strokes 10 pixels long, in the
        /// horizontal plane (in a vertical plane for a vertical line).
        /// </summary>
        public static void DrawDirectionArrow(GLParameters glp, EVector3D posFrom_cm, EVector3D posTo_cm, double fraction, Color color)
        {
            EVector3D d = posTo_cm - posFrom_cm;
            double length = d.Length;
            if (length <= 0) return;
            EVector3D u = d * (1.0 / length);
            EVector3D tip = posFrom_cm + d * fraction;
            double size_cm = glp.Camera.LogicSizeFast_cm(10, tip);
            EVector3D side = new EVector3D(-u.y, u.x, 0);
            if (side.Length < 1e-6) side = new EVector3D(1, 0, 0);
            side = side * (0.5 * size_cm / side.Length);
            glp.DrawLine(tip, tip - u * size_cm + side, color, 1.0);
            glp.DrawLine(tip, tip - u * size_cm - side, color, 1.0);
        }

        /// <summary>
        /// Error ellipse at pos (metres): the horizontal ellipse of the two axes turned by the
        /// orientation (as DrawEllipse3DAxis turns them), and, with a vertical axis, the vertical
        /// ellipse through the major axis.
        /// </summary>
        public static void DrawEllipse3D(GLParameters Glp, EVector3D pos, double dMajorAxis_m, double dMinorAxis_m, double dAxisOrientation, double dZAxis_m, Color color)
        {
            var up = new EVector3D(0, 0, 1);
            EVector3D prevH = null, prevV = null;
            for (int i = 0; i <= EllipseSegments; i++)
            {
                double a = i * 2 * Math.PI / EllipseSegments;
                var h = new EVector3D(Math.Cos(a) * dMajorAxis_m * 0.5, Math.Sin(a) * dMinorAxis_m * 0.5, 0).rotate(dAxisOrientation, up) + pos;
                if (prevH != null)
                    Glp.DrawLine(prevH * 100, h * 100, color, 1.0);
                prevH = h;
                if (dZAxis_m > 0)
                {
                    var v = new EVector3D(Math.Cos(a) * dMajorAxis_m * 0.5, 0, Math.Sin(a) * dZAxis_m * 0.5).rotate(dAxisOrientation, up) + pos;
                    if (prevV != null)
                        Glp.DrawLine(prevV * 100, v * 100, color, 1.0);
                    prevV = v;
                }
            }
        }

        /// <summary>
        /// Half a sphere of latitude rings around center (metres): the upper half, or the lower one
        /// when southern is set. The angles are those of the symbol table in DrawNorthern/SouthernHemisphere.
        /// </summary>
        public static void DrawHemisphere(GLParameters glp, EVector3D center_m, double size_m, Color color, double dAngle, double dDirection, double dHead, bool southern)
        {
            double r = size_m * 0.5;
            for (int lat = 0; lat < 90; lat += 15)
            {
                double z = (southern ? -1 : 1) * r * Math.Sin(lat * Math.PI / 180);
                double rr = r * Math.Cos(lat * Math.PI / 180);
                EVector3D prev = null;
                for (int i = 0; i <= EllipseSegments; i++)
                {
                    double a = i * 2 * Math.PI / EllipseSegments;
                    var p = center_m + new EVector3D(Math.Cos(a) * rr, Math.Sin(a) * rr, z);
                    if (prev != null)
                        glp.DrawLine(prev * 100, p * 100, color, 1.0);
                    prev = p;
                }
            }
        }

        /// <summary>A see-through sphere (8 pixels) at pos (metres) with a label: a position shown beside the adjusted one.</summary>
        public static void DrawGhostSphere(GLParameters glp, EVector3D pos_m, Color color, string label)
        {
            EVector3D pos_cm = pos_m * 100;
            double size_cm = glp.Camera.LogicSizeFast_cm(8, pos_cm);
            glp.DrawSphere(pos_cm, size_cm, Color.FromArgb(96, color));
            glp.DrawText(pos_cm, label, color);
        }
    }
}
