/*
 * Represents a plane as a point m_P and a normal m_N. The plane can be built from a point and a
 * normal, from three points, or by fitting a list of points; a fit can leave both fields null,
 * which IsNull reports. Ray intersection, signed distance, projection and clip codes all work from
 * m_P and m_N, and distances come out true only when the normal has unit length. That holds after
 * the point-and-normal, three-point and SVD constructors, but the plain least-squares fit leaves
 * the normal unscaled.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Implements a plane in 3D space.
    /// </summary>
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("m_P={m_P},m_N={m_N}")]
    public class EPlane
    {
        #region Member Variables

        public EVector3D m_P;
        public EVector3D m_N;

        public enum FitMethod
        {
            LeastSquare = 0, WeightedLeastSquare = 1, LeastSquareSVD = 2, leastSquareFitSVD2DVertical = 3
        }

        #endregion


        #region Constructors 

        /// <summary>
        /// Constructor.
        /// </summary>
        public EPlane()
        {

        }

        /// <summary>
        /// Both inputs are copied into new vectors, so later changes to the caller's vectors do not
        /// move the plane.
        /// </summary>
        public EPlane(EVector3D p0, EVector3D N)
        {
            m_P = new EVector3D(p0.x, p0.y, p0.z);
            m_N = new EVector3D(N.x, N.y, N.z);
            m_N.normalize(1);
        }

        public EPlane(EVector3D p0, EVector3D p1, EVector3D p2)
        {
            m_P = new EVector3D(p0.x, p0.y, p0.z);
            // The normal's direction depends on vertex order: p0 at the origin, p1 = (1,0,0) and
            // p2 = (0,1,0) give (0,0,-1).
            m_N = (p2 - p0).cross(p1 - p0);
            m_N.normalize(1);
        }



        public bool IsNull
        {
            get { return (m_P == null || m_N == null); }
        }

        /// <summary>
        /// A method outside the switch leaves m_P and m_N null.
        /// </summary>
        public EPlane(List<EVector3D> points, FitMethod method)
        {
            switch (method)
            {
                case FitMethod.LeastSquare:
                case FitMethod.WeightedLeastSquare:
                    leastSquareFit(points, method);
                    break;
                case FitMethod.LeastSquareSVD:
                    leastSquareFitSVD(points, method);
                    break;
                case FitMethod.leastSquareFitSVD2DVertical:
                    leastSquareFitSVD2DVertical(points, method);
                    break;
            }
        }

        /// <summary>
        /// Fits z = c + a(x - x0) + b(y - y0) by normal equations, with the first point as origin
        /// (x0, y0). The weighted variant divides each row by the point's z. A singular system
        /// returns early, leaving m_P at the first point and m_N null.
        /// </summary>
        private void leastSquareFit(List<EVector3D> points, FitMethod method)
        {
            EMatrix3D A = new EMatrix3D();
            EVector3D B = new EVector3D();

            foreach (EVector3D p in points)
            {
                if (m_P == null) { m_P = new EVector3D(p.x, p.y, p.z); }
                double w = 1.0;
                if (method == FitMethod.WeightedLeastSquare)
                { w = p.z; }

                double fIW = 1.0 / w;
                double a = (p.x - m_P.x) / w;
                double b = (p.y - m_P.y) / w;

                A[0, 0] += fIW * fIW;
                A[0, 1] += fIW * a;
                A[0, 2] += fIW * b;
                A[1, 1] += a * a;
                A[1, 2] += a * b;
                A[2, 2] += b * b;

                B.x += fIW * p.z / w;
                B.y += a * p.z / w;
                B.z += b * p.z / w;
            }

            A[1, 0] = A[0, 1];
            A[2, 0] = A[0, 2];
            A[2, 1] = A[1, 2];

            A = A.Inverse();
            if (A == null)
            { return; }

            EVector3D X = A * B;

            // X holds (c, a, b), and (1,0,a) × (0,1,b) = (-a, -b, 1), so the normal is left
            // unnormalised.
            m_N = new EVector3D(1, 0, X.y).cross(new EVector3D(0, 1, X.z));
            m_P.z = X.x;
        }

        private void leastSquareFitSVD(List<EVector3D> points, FitMethod method)
        {
            EMatrix A = new EMatrix(points.Count, 4);
            for (int i = 0; i < points.Count; i++)
            {
                A[i, 0] = points[i].x;
                A[i, 1] = points[i].y;
                A[i, 2] = points[i].z;
                A[i, 3] = 1;
            }

            EMatrix U, V, D;
            A.SVD(out U, out D, out V);

            // Column 3 of V is read as (a, b, c, d) in ax + by + cz + d = 0, and m_P is the point
            // where that plane meets the z axis.
            m_P = new EVector3D(0, 0, -1 * V[3, 3] / V[2, 3]);
            m_N = new EVector3D(V[0, 3], V[1, 3], V[2, 3]);
            m_N = m_N.normalize();
        }

        private void leastSquareFitSVD2DVertical(List<EVector3D> points, FitMethod method)
        {
            EMatrix A = new EMatrix(points.Count, 3);
            for (int i = 0; i < points.Count; i++)
            {
                A[i, 0] = points[i].x;
                A[i, 1] = points[i].y;
                A[i, 2] = 1;
            }

            EMatrix U, V, D;
            A.SVD(out U, out D, out V);

            // Rows are (x, y, 1), so the plane has no z component in its normal. When the y
            // coefficient is zero there is no crossing with the y axis to use as m_P, and both
            // fields are left null.
            if (V[1, 2] != 0)
            {
                m_P = new EVector3D(0, -1 * V[2, 2] / V[1, 2], 0);
                m_N = new EVector3D(V[0, 2], V[1, 2], 0);
            }
            else
            {
                m_P = null;
                m_N = null;
            }
            if (m_N != null)
            {
                m_N = m_N.normalize();
            }

        }



        /// <summary>
        /// Intersect plane with ray.
        /// </summary>
        /// <param name="RayOffset">Ray offset.</param>
        /// <param name="RayDirection">Ray direction.</param>
        /// <param name="IntersectionPoint">Returns intersection point.</param>
        /// <returns>true if intersection point exists, false if not.</returns>
        public virtual bool RayIntersection3D(EVector3D RayOffset, EVector3D RayDirection, ref EVector3D IntersectionPoint)
        {
            // The vector * operator is a dot product here. A ray parallel to the plane returns
            // false and leaves IntersectionPoint unchanged; s may be negative, giving a point
            // behind RayOffset.
            double denominator = m_N * RayDirection;
            bool didFind = (denominator != 0);

            if (didFind)
            {
                double s = (m_N * (m_P - RayOffset)) / denominator;
                IntersectionPoint = RayOffset + (RayDirection * s);
            }

            return didFind;
        }

        /// <summary>
        /// A null ray defaults to +z. The ray is normalised unless its squared length is already
        /// within 0.999 to 1.001, so s is the distance along the ray. Returns null when the ray is
        /// parallel, or when s is not positive and points behind p are not allowed.
        /// </summary>
        public EVector3D rayIntersection(EVector3D p, EVector3D ray, bool allowIntersectionBehindPosition = true)
        {
            if (ray == null)
            {
                ray = new EVector3D(0, 0, 1);
            }
            double lenSqu = ray.squaredlen();
            if (!(0.999 <= lenSqu && lenSqu <= 1.001))
            {
                EVector3D m = new EVector3D(ray);
                m.normalize(1);
                ray = m;
            }
            double n_ray = m_N * ray;
            if (n_ray == 0) return null;

            double s = m_N * (m_P - p) / n_ray;
            if (s <= 0.0 && !allowIntersectionBehindPosition) return null;

            return p + ray * s;
        }



        /// <summary>
        /// The result is positive on the side the normal points to.
        /// </summary>
        public double DistanceToPoint(EVector3D p)
        {
            return (p - m_P) * m_N;
        }

        /// <summary>
        /// Returns the position vector of the orthogonal projection of p onto the plane.
        /// </summary>
        public EVector3D OrtogonalProjectionOntoPlane(EVector3D p)
        {
            EVector3D pMp0 = p - m_P;
            double d = (pMp0.x * m_N.x + pMp0.y * m_N.y + pMp0.z * m_N.z);
            return p - m_N * d;
        }

        /// <summary>
        /// Clip code calculation. Clip code is used to determine how a box intersect
        /// a plane, if at all.
        /// </summary>
        /// <param name="bb">Bounding box.</param>
        /// <returns>Clip code.</returns>
        public int CalculateClipCode(EBoundingBox bb)
        {
            // Returns 2 when the box lies wholly on the normal side, 1 when it lies wholly on the
            // other side, and 3 when it straddles the plane. BB is the corner with the lowest dot
            // product with the normal and TF is the one with the highest. With normal (0,0,1)
            // through the origin and a box spanning z 1 to 2, BB has z = 1, which is at least 0,
            // so the result is 2.
            double[] dx = { bb.xmin, bb.xmax };
            double[] dy = { bb.ymin, bb.ymax };
            double[] dz = { bb.zmin, bb.zmax };

            int f1 = (m_N.x < 0 ? 1 : 0);
            int f2 = (m_N.y < 0 ? 1 : 0);
            int f3 = (m_N.z < 0 ? 1 : 0);

            EVector3D BB = new EVector3D(dx[f1], dy[f2], dz[f3]);
            if ((BB - m_P) * m_N >= 0)
            {
                return 2;
            }

            EVector3D TF = new EVector3D(dx[(f1 + 1) & 1], dy[(f2 + 1) & 1], dz[(f3 + 1) & 1]);
            if ((TF - m_P) * m_N <= 0)
            {
                return 1;
            }

            return 3;
        }

        /// <summary>
        /// Calculate clip code of point based on relation between plane and point.
        /// </summary>
        /// <param name="p">Point.</param>
        /// <returns>Clip code.</returns>
        public int CalculateClipCode(EVector3D p)
        {
            double d = DistanceToPoint(p);
            // A point exactly on the plane sets both bits and gets 3, the same code as a box that
            // straddles the plane.
            return (0 | ((d >= 0) ? 2 : 0) | ((d <= 0) ? 1 : 0));
        }



        /// <summary>
        /// Flip plane normal.
        /// </summary>
        public void Flip()
        {
            // m_P is kept, so the plane stays in place while its sides swap, and clip codes 1 and
            // 2 trade meanings.
            m_N *= -1;
        }

        /// <summary>
        /// A zero dot product, where the direction is perpendicular to the normal, leaves the
        /// normal unchanged.
        /// </summary>
        public void Flip(EVector3D directionVector)
        {
            if (m_N.dot(directionVector) < 0.0)
            {
                Flip();
            }
        }
        #endregion
    }
}
