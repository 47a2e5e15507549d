using System;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Implements a triangle plane in 3D space. Inherits EPlane.
    /// </summary>
    public class ETrianglePlane : EPlane
    {
        #region Member Variables

        public EVector3D m_P1;
        public EVector3D m_P2;
        /// <summary>
        /// Holds three values per attribute, one for each vertex in the order p0, p1, p2.
        /// </summary>
        double[] m_aAttributes;

        #endregion

        #region Constructors

        /// <summary>
        /// Set the triangle vertices in counter clockwise order with P1 left of P2
        /// </summary>
        /// <param name="nNumAttributes">Number of attributes to allocate</param>
        public ETrianglePlane(EVector3D p0, EVector3D p1, EVector3D p2, int nNumAttributes)
            : base(p0, p1, p2)
        {
            m_P1 = new EVector3D(p1.x, p1.y, p1.z);
            m_P2 = new EVector3D(p2.x, p2.y, p2.z);
            if (nNumAttributes > 0)
            {
                m_aAttributes = new double[3 * nNumAttributes]; // attributes are 3D points. Used for attribute interpolation
            }
        }

        /// <summary>
        /// SetAttribute in an attribute array
        /// </summary>
        public void SetAttribute(int nAttribute, double a, double b, double c)
        {
            m_aAttributes[nAttribute * 3] = a;
            m_aAttributes[nAttribute * 3 + 1] = b;
            m_aAttributes[nAttribute * 3 + 2] = c;
        }
        #endregion

        #region Functions

        /// <summary>
        /// Intersect triangle plane with ray.
        /// </summary>
        /// <param name="RayOffset">Ray offset.</param>
        /// <param name="RayDirection">Ray direction.</param>
        /// <param name="IntersectionPoint">Returns intersection point.</param>
        /// <returns>true if intersection point exists, false if not.</returns>
        public override bool RayIntersection3D(EVector3D RayOffset, EVector3D RayDirection, ref EVector3D IntersectionPoint)
        {
            bool result = false;
            if (base.RayIntersection3D(RayOffset, RayDirection, ref IntersectionPoint))
            {
                EVector3D[] l = { m_P, m_P1, m_P2, m_P }; // Close the triangle
                result = true;
                for (int i = 0; i < 3; i++)
                {
                    // A point is rejected when it lies on the outer side of any edge with respect
                    // to the normal; points on an edge are accepted.
                    if ((m_N.cross(l[i + 1] - l[i])) * (IntersectionPoint - l[i]) > 0)
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Intersect triangle plane with ray and do attribute interpolations
        /// </summary>
        /// <param name="RayOffset">Ray offset.</param>
        /// <param name="RayDirection">Ray direction.</param>
        /// <param name="IntersectionPoint">Returns intersection point.</param>
        /// <param name="aAttributes">Array of interpolated 3D point attributes</param>
        /// <returns>true if intersection point exists, false if not.</returns>
        public bool RayIntersection3D(EVector3D RayOffset, EVector3D RayDirection, ref EVector3D IntersectionPoint, double[] aAttributes)
        {
            bool result = RayIntersection3D(RayOffset, RayDirection, ref IntersectionPoint);

            if (result && m_aAttributes != null && aAttributes != null)
            {
                EVector3D e1 = m_P1 - m_P;
                EVector3D e2 = m_P2 - m_P;
                EVector3D v1 = IntersectionPoint - m_P;

                // Barycentric weights are taken in 3D from cross products with the triangle normal,
                // so the triangle may have any orientation.
                EVector3D n = e1.cross(e2);
                double d = n * n;
                double w1 = (v1.cross(e2) * n) / d;
                double w2 = (e1.cross(v1) * n) / d;

                // The output length sets the attribute count and must not exceed the count
                // allocated in the constructor.
                int nNumberOfAttributes = aAttributes.Length;

                for (int i = 0; i < nNumberOfAttributes; i++)
                {
                    double p = m_aAttributes[i * 3];
                    double p1 = m_aAttributes[i * 3 + 1];
                    double p2 = m_aAttributes[i * 3 + 2];

                    // Linear interpolation: at p1 the weights are w1=1 and w2=0, which gives p1's
                    // value.
                    aAttributes[i] = ((p1 - p) * w1) + ((p2 - p) * w2) + p;
                }
            }
            return result;
        }

        #endregion
    }
}
