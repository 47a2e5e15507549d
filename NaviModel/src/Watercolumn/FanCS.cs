/*
 * Describes one sonar fan in world space: an origin and axes, an angle span in degrees and a
 * maximum range in metres, with world distances 100 units per metre. It turns mouse rays into fan
 * hits and fan UV coordinates into world points.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.Watercolumn
{
    internal class FanCS
    {
        public ECoordSystem3D cs;
        public double abeg;
        public double aend;
        public double maxrange;

        public FanCS(ECoordSystem3D cs, double abeg, double aend, double maxrange)
        {
            this.cs = cs;
            this.abeg = abeg;
            this.aend = aend;
            this.maxrange = maxrange;
        }

        internal void drawDebug(CaltaTec.GLParameters glp)
        {
            var x = glp.Camera.TargetENZ_cm;
            var org = cs.P;
            var pX = cs.P + cs.X * 2000;
            var pY = cs.P + cs.Y * 2000;
            var pZ = cs.P + cs.Z * 2000;

            OpenTK.Graphics.OpenGL.GL.Begin(OpenTK.Graphics.OpenGL.PrimitiveType.Lines);
            CaltaTec.eGl.glVertex(org - x);
            CaltaTec.eGl.glVertex(pX - x);
            CaltaTec.eGl.glVertex(org - x);
            CaltaTec.eGl.glVertex(pY - x);
            CaltaTec.eGl.glVertex(org - x);
            CaltaTec.eGl.glVertex(pZ - x);
            OpenTK.Graphics.OpenGL.GL.End();
        }

        /// <summary>
        /// Intersects the ray with the plane through cs.P whose normal comes from cs.Y, then
        /// measures angle and range in local coordinates; hits outside the angle span or beyond
        /// maxrange return null.
        /// </summary>
        internal MouseTouch GetMouseTouch(EVector3D pos, EVector3D dir)
        {
            var planeP = cs.P;
            var planeY = cs.Y;
            var plane = new EPlane(planeP, planeY); // planeY is only used to determine normal 
            var P = plane.rayIntersection(pos, dir);
            var lp = cs.TransformP2C(P);
            var xy = new EVector2D(lp.z, lp.x);
            var angle_deg = xy.angleDEG();
            var range_m = xy.Length * 0.01;

            if (angle_deg < abeg) return null;
            if (angle_deg > aend) return null;
            if (range_m > maxrange) return null;

            return new MouseTouch(P, angle_deg, range_m);
        }

        /// <summary>
        /// Maps u in [0, 1] linearly onto abeg..aend and v onto 0..maxrange metres, scaled by 100
        /// to world units; with abeg -45 and aend 45, u = 0.5 gives angle 0, straight along cs.Z.
        /// </summary>
        internal EVector3D uv2enz(double u, double v)
        {
            var angle = u * (aend - abeg) + abeg;
            var dist = maxrange * v;

            var dir = cs.Z.rotate(-angle, cs.Y);
            var pos = dir * (dist * 100) + cs.P;
            return pos;
        }
    }
}
