/*
 * Models a rectangular patch of a plane, built either from four given corners or from a centre
 * point, a normal, a width and a height. Either constructor feeds the corners into an
 * EBoundingBox, which IsInsideBounds then uses for a containment test. Equality and hashing go by
 * the coordinates of the box, the corner array and the centre, so two separately built planes with
 * matching geometry compare equal.
 */
using System;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// A pannel that is representing 3D space
    /// in 2D, and represented in 3D space as a Plane
    /// </summary>
    public class ECynetecPlane : EPlane
    {
        #region Enums

        /// <summary>
        /// Profile Type, based on Orientation and Direction
        /// </summary>
        public enum ProfileType
        {
            /// <summary>
            /// Looking at using Top-Down 2D perspective
            /// </summary>
            TopDown = 0x0,

            /// <summary>
            /// Looking at using Side 2D perspective
            /// </summary>
            HeadOn = 0x1,

            /// <summary>
            /// Looking at using In-To-Page 2D perspective
            /// </summary>
            Along = 0x2
        }
        #endregion

        #region Member Variables

        public ProfileType m_Type;
        public EVector3D[] m_vCorners = new EVector3D[4];
        public double m_dWidth;
        public double m_dHeight;
        public EBoundingBox boundingbox;

        public EVector3D m_Centrum;

        private double dMaxDist;
        #endregion

        #region Constructors

        /// <summary>
        /// creates a corner definition
        /// </summary>
        public ECynetecPlane(EVector3D corner1, EVector3D corner2, EVector3D corner3, EVector3D corner4, double width, double height, ProfileType type)
            : base((corner1 + corner2 + corner3 + corner4) / 4, corner1, corner2)
        {
            m_dWidth = width;
            m_dHeight = height;
            m_Type = type;

            m_vCorners[0] = corner1;
            m_vCorners[1] = corner2;
            m_vCorners[2] = corner3;
            m_vCorners[3] = corner4;
            // Mean of the four corners, the same point that is passed to the base constructor as
            // its first argument.
            m_Centrum = (m_vCorners[0] + m_vCorners[1] + m_vCorners[2] + m_vCorners[3]) / 4;

            boundingbox = new EBoundingBox();
            boundingbox.Add(m_vCorners);

            dMaxDist = Math.Sqrt(m_dWidth * m_dWidth + m_dHeight * m_dHeight);
        }

        /// <summary>
        /// Create a generic cynetec plane
        /// </summary>
        public ECynetecPlane(EVector3D p0, EVector3D N, double width, double height)
            : base(p0, N)
        {
            m_dWidth = width;
            m_dHeight = height;

            EVector3D corner1;
            EVector3D corner2;
            EVector3D corner3;
            EVector3D corner4;
            boundingbox = new EBoundingBox();


            double hWidth = m_dWidth * 0.5;
            double hHeight = m_dHeight * 0.5;
            // Corners are offset along two axes lying in the plane; m_vCorners and the centre
            // are left unset here.
            double nx = m_N.x, ny = m_N.y, nz = m_N.z;
            // nLen is the normal's length. Dividing by it keeps v at unit length when N is not
            // normalized. A zero normal divides zero by zero here and gives NaN corners.
            double nLen = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            // h is the length of the normal projected onto the x/y plane.
            double h = Math.Sqrt(nx * nx + ny * ny);
            double ux = 1.0, uy = 0.0;
            // u = (-ny, nx, 0)/h is horizontal and perpendicular to N. When N is vertical or
            // nearly so, that projection vanishes and u falls back to the x axis.
            if (h > 1e-12)
            {
                ux = -ny / h;
                uy = nx / h;
            }
            // v = (N × u)/|N| is a unit vector in the plane, perpendicular to u. For N = (0,0,1):
            // u = (1,0,0) and v = (0,1,0), so width runs along x and height along y.
            double vx = -nz * uy / nLen;
            double vy = nz * ux / nLen;
            double vz = (nx * uy - ny * ux) / nLen;
            // The corners go around the rectangle in order: (-u,+v), (+u,+v), (+u,-v), (-u,-v),
            // each scaled by half the width and half the height and then shifted by p0. For
            // example, N = (0,0,1), width 4, height 2 and p0 at the origin give corner1 = (-2, 1,
            // 0).
            corner1 = new EVector3D(-hWidth * ux + hHeight * vx, -hWidth * uy + hHeight * vy, hHeight * vz) + p0;
            corner2 = new EVector3D(hWidth * ux + hHeight * vx, hWidth * uy + hHeight * vy, hHeight * vz) + p0;
            corner3 = new EVector3D(hWidth * ux - hHeight * vx, hWidth * uy - hHeight * vy, -hHeight * vz) + p0;
            corner4 = new EVector3D(-hWidth * ux - hHeight * vx, -hWidth * uy - hHeight * vy, -hHeight * vz) + p0;

            boundingbox.Add(corner1);
            boundingbox.Add(corner2);
            boundingbox.Add(corner3);
            boundingbox.Add(corner4);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Returns true if EVector3D vector is inside the profile bounds
        /// </summary>
        public bool IsInsideBounds(EVector3D vec)
        {
            // Only x and y are tested; z is ignored.
            if (boundingbox.IsInside(new EVector2D(vec.x, vec.y)))
                return true;
            return false;
        }

        /// <summary>
        /// Planes count as equal when box extents, corners and centre match; m_Type, width and
        /// height play no part.
        /// </summary>
        public bool Equals(ECynetecPlane other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // EVector3D and EBoundingBox compare by reference, so the box, the corners and the
            // centre are compared by their coordinates.
            return SameBox(other.boundingbox, boundingbox) && CornersEqual(other.m_vCorners, m_vCorners) && SameVector(other.m_Centrum, m_Centrum);
        }

        private static bool SameVector(EVector3D a, EVector3D b)
        {
            // Two null vectors match, and a null a never matches a non-null b.
            return ReferenceEquals(a, b) || (a != null && a.equalTo(b));
        }

        private static bool SameBox(EBoundingBox a, EBoundingBox b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            // Exact double comparison of all six extents, with no tolerance.
            return a.xmin == b.xmin && a.xmax == b.xmax && a.ymin == b.ymin && a.ymax == b.ymax && a.zmin == b.zmin && a.zmax == b.zmax;
        }

        private static bool CornersEqual(EVector3D[] x, EVector3D[] y)
        {
            if (ReferenceEquals(x, y)) return true;
            // Arrays of different length never match. Corners are compared position by position,
            // so the same corners in another order are unequal.
            if (x == null || y == null || x.Length != y.Length) return false;
            for (int i = 0; i < x.Length; i++)
                if (!SameVector(x[i], y[i])) return false;
            return true;
        }

        private static int VectorHash(EVector3D v)
        {
            if (v == null) return 0;
            // unchecked lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                // Each coordinate's hash is multiplied by the odd prime 397 before the next is
                // XORed in, so swapping x and y usually changes the result.
                return (((v.x.GetHashCode() * 397) ^ v.y.GetHashCode()) * 397) ^ v.z.GetHashCode();
            }
        }

        private static int CornersHash(EVector3D[] corners)
        {
            if (corners == null) return 0;
            int hash = 0;
            unchecked
            {
                // The running hash is multiplied before each XOR, so the same corners in a
                // different order usually hash differently.
                foreach (EVector3D c in corners)
                    hash = (hash * 397) ^ VectorHash(c);
            }
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type test, so an instance of a derived type is never equal to an ECynetecPlane
            // here.
            if (obj.GetType() != typeof(ECynetecPlane)) return false;
            return Equals((ECynetecPlane)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null box contributes 0; otherwise its min and max vectors are mixed in that
                // order.
                int result = (boundingbox != null ? (VectorHash(boundingbox.MinVector) * 397) ^ VectorHash(boundingbox.MaxVector) : 0);
                result = (result * 397) ^ CornersHash(m_vCorners);
                result = (result * 397) ^ VectorHash(m_Centrum);
                return result;
            }
        }

        #endregion
    }
}
