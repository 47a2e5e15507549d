using Alvetro.Common.MGeometry;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// Four corners A, B, C, D: a face of a selection volume (corners in order around the face), or the corner
    /// coordinates of a selection box (see BoxContains).
    /// </summary>
    public class EQuad
    {
        private readonly EVector3D a, b, c, d;

        public EQuad(EVector3D a, EVector3D b, EVector3D c, EVector3D d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public EVector3D A() => a;
        public EVector3D B() => b;
        public EVector3D C() => c;
        public EVector3D D() => d;

        /// <summary>
        /// Whether p lies in the selection box these corners give, read as MPCSelectTool's volume test reads them:
        /// x from A.x to B.x, z from A.y to B.y, y from A.z to D.z.
        /// </summary>
        public bool BoxContains(EVector3D p)
        {
            return p.x >= a.x && p.x <= b.x && p.z >= a.y && p.z <= b.y && p.y >= a.z && p.y <= d.z;
        }

        /// <summary>Whether p lies on the same side of this face's plane (through A, B, C) as the point inside.</summary>
        public bool SameSide(EVector3D p, EVector3D inside)
        {
            var n = (b - a).cross(c - a);
            return n.dot(p - a) * n.dot(inside - a) >= 0;
        }
    }
}
