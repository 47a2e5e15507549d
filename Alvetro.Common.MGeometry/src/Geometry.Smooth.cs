/*
 * Builds a smooth piecewise cubic Bezier through a polyline. For each axis, GetCurveControlPoints
 * solves a tridiagonal system for the first control point of every segment. It then derives the
 * second control points from those. GetSpline_cm interleaves knots and control points into one
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {

        public static class BezierSpline
        {

            /// <summary>
            /// For n + 1 knots, the output is knot0, c1_0, c2_0, knot1, ..., knot_n, with no
            /// controls after the last knot. Three knots give seven points. With fewer than two
            /// knots the control arrays are null, and the output is just the knots.
            /// </summary>
            public static List<EVector3D> GetSpline_cm(List<EVector3D> polyPoints_cm)
            {
                var l = new List<EVector3D>();


                EVector3D[] firstControlPoints_cm, secondControlPoints_cm;
                GetCurveControlPoints(polyPoints_cm.ToArray(), out firstControlPoints_cm, out secondControlPoints_cm);
                for (var i = 0; i < polyPoints_cm.Count; i++)
                {
                    l.Add(polyPoints_cm[i]);
                    if (i >= 0 && firstControlPoints_cm != null && firstControlPoints_cm.Length > i)
                        if (firstControlPoints_cm != null)
                        {
                            l.Add(firstControlPoints_cm[i]);
                        }
                    if (i < 0 || secondControlPoints_cm == null || secondControlPoints_cm.Length <= i)
                        continue;
                    l.Add(secondControlPoints_cm[i]);
                }

                return l;
            }



            public static void GetCurveControlPoints(EVector3D[] knots, out EVector3D[] firstControlPoints, out EVector3D[] secondControlPoints)
            {
                if (knots == null) throw new ArgumentNullException("knots");
                int n = knots.Length - 1;
                if (n < 1)
                {
                    firstControlPoints = null;
                    secondControlPoints = null;
                    return;
                }
                if (n == 1)
                { // Special case: Bezier curve should be a straight line.
                    firstControlPoints = new EVector3D[1];
                    firstControlPoints[0] = new EVector3D();
                    // 3P1 = 2P0 + P3
                    firstControlPoints[0].X = (2 * knots[0].X + knots[1].X) / 3;
                    firstControlPoints[0].Y = (2 * knots[0].Y + knots[1].Y) / 3;
                    firstControlPoints[0].Z = (2 * knots[0].Z + knots[1].Z) / 3;
                    // P2 = 2P1 – P0
                    secondControlPoints = new EVector3D[1];
                    secondControlPoints[0] = new EVector3D();
                    secondControlPoints[0].X = 2 * firstControlPoints[0].X - knots[0].X;
                    secondControlPoints[0].Y = 2 * firstControlPoints[0].Y - knots[0].Y;
                    secondControlPoints[0].Z = 2 * firstControlPoints[0].Z - knots[0].Z;
                    return;
                }
                // The rhs array is reused for each axis, which works because every element is
                // rewritten before each solve. The end rows differ from the inner row 4K_i +
                // 2K_{i+1} because of the end conditions at the first and last knot.
                var rhs = new double[n];
                for (int i = 1; i < n - 1; ++i)
                {
                    rhs[i] = 4 * knots[i].X + 2 * knots[i + 1].X;
                }
                rhs[0] = knots[0].X + 2 * knots[1].X;
                rhs[n - 1] = (8 * knots[n - 1].X + knots[n].X) / 2.0;
                // Get first control points X-values
                double[] x = GetFirstControlPoints(rhs);
                for (int i = 1; i < n - 1; ++i)
                {
                    rhs[i] = 4 * knots[i].Y + 2 * knots[i + 1].Y;
                }
                rhs[0] = knots[0].Y + 2 * knots[1].Y;
                rhs[n - 1] = (8 * knots[n - 1].Y + knots[n].Y) / 2.0;
                // Get first control points Y-values
                double[] y = GetFirstControlPoints(rhs);
                for (int i = 1; i < n - 1; ++i)
                {
                    rhs[i] = 4 * knots[i].Z + 2 * knots[i + 1].Z;
                }
                rhs[0] = knots[0].Z + 2 * knots[1].Z;
                rhs[n - 1] = (8 * knots[n - 1].Z + knots[n].Z) / 2.0;
                // Get first control points Z-values
                double[] z = GetFirstControlPoints(rhs);

                // Each inner second control point mirrors the next segment's first control point
                // about the shared knot, so tangents run straight through each knot. The last one
                // is the midpoint of the end knot and the final first control point.
                firstControlPoints = new EVector3D[n];
                secondControlPoints = new EVector3D[n];
                for (int i = 0; i < n; ++i)
                {
                    firstControlPoints[i] = new EVector3D(x[i], y[i], z[i]);
                    if (i < n - 1)
                    {
                        secondControlPoints[i] = new EVector3D(2 * knots[i + 1].X - x[i + 1], 2 * knots[i + 1].Y - y[i + 1], 2 * knots[i + 1].Z - z[i + 1]);
                    }
                    else
                    {
                        secondControlPoints[i] = new EVector3D((knots[n].X + x[n - 1]) / 2, (knots[n].Y + y[n - 1]) / 2, (knots[n].Z + z[n - 1]) / 2);
                    }
                }
            }

            /// <summary>
            /// Tridiagonal solve (Thomas algorithm) with off-diagonals 1 and diagonal 2 in the
            /// first row, 4 in the inner rows and 3.5 in the last row, matching the rhs rows built
            /// above. tmp keeps the eliminated factors for the back pass. With two rows, b becomes
            /// 3.5 - 0.5 = 3.
            /// </summary>
            private static double[] GetFirstControlPoints(double[] rhs)
            {
                int n = rhs.Length;
                var x = new double[n]; // Solution vector.
                var tmp = new double[n]; // Temp workspace.
                double b = 2.0;
                x[0] = rhs[0] / b;
                for (int i = 1; i < n; i++) // Decomposition and forward substitution.
                {
                    tmp[i] = 1 / b;
                    b = (i < n - 1 ? 4.0 : 3.5) - tmp[i];
                    x[i] = (rhs[i] - x[i - 1]) / b;
                }
                for (int i = 1; i < n; i++)
                {
                    x[n - i - 1] -= tmp[n - i] * x[n - i]; // Backsubstitution.
                }
                return x;
            }
        }
    }
}
