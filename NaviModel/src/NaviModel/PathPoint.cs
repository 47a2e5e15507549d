using System;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    /// <summary>
    /// A route point with its neighbours (null at the ends). Equal when the point and both
    /// neighbours have the same coordinates, so a cross profile cached for it is reused only while
    /// the local shape of the line is unchanged.
    /// </summary>
    public class PathPoint : IEquatable<PathPoint>
    {
        public EVector3D p;
        public EVector3D prev;
        public EVector3D next;

        /// <summary>
        /// Horizontal unit normal to the line at p, pointing to the right of the direction of
        /// travel (prev towards next); zero where the point has no extent (single point).
        /// </summary>
        public EVector3D getNormal()
        {
            EVector3D a = prev ?? p;
            EVector3D b = next ?? p;
            double tx = b.x - a.x, ty = b.y - a.y;
            double len = Math.Sqrt(tx * tx + ty * ty);
            if (len == 0)
                return new EVector3D(0, 0, 0);
            return new EVector3D(ty / len, -tx / len, 0);
        }

        public bool Equals(PathPoint o)
        {
            return o != null && Same(p, o.p) && Same(prev, o.prev) && Same(next, o.next);
        }

        public override bool Equals(object obj) => Equals(obj as PathPoint);

        public override int GetHashCode()
        {
            return (Hash(p) * 397 ^ Hash(prev)) * 397 ^ Hash(next);
        }

        private static bool Same(EVector3D a, EVector3D b)
        {
            if (a == null || b == null)
                return ReferenceEquals(a, b);
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        private static int Hash(EVector3D a)
        {
            if (a == null)
                return 0;
            return (a.x.GetHashCode() * 397 ^ a.y.GetHashCode()) * 397 ^ a.z.GetHashCode();
        }
    }
}
