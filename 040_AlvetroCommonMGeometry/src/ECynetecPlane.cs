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
            // Corners are offset in z by ±hWidth·N.z, so they lie on the plane only for some
            // orientations; m_vCorners and the centre are left unset here.
            double a = hWidth * m_N.z;
            double b = hWidth * -m_N.z;
            corner1 = new EVector3D(-1 * hWidth, hHeight, a) + p0;
            corner2 = new EVector3D(hWidth, hHeight, b) + p0;
            corner3 = new EVector3D(hWidth, -1 * hHeight, b) + p0;
            corner4 = new EVector3D(-1 * hWidth, -1 * hHeight, a) + p0;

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

        public bool Equals(ECynetecPlane other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equals on the arrays compares references, so two planes with separate but equal
            // corner arrays are not equal.
            return Equals(other.boundingbox, boundingbox) && Equals(other.m_vCorners, m_vCorners) && Equals(other.m_Centrum, m_Centrum);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(ECynetecPlane)) return false;
            return Equals((ECynetecPlane)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = (boundingbox != null ? boundingbox.GetHashCode() : 0);
                result = (result * 397) ^ (m_vCorners != null ? m_vCorners.GetHashCode() : 0);
                result = (result * 397) ^ (m_Centrum != null ? m_Centrum.GetHashCode() : 0);
                return result;
            }
        }

        #endregion
    }
}
