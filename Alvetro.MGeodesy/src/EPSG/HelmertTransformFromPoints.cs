/*
 * Fits three rotation angles, a translation and one scale that map local model points onto
 * measured points, using iterative least squares. AddPoint appends each matching pair as a column
 * of two 3-row matrices. CalculateTransform needs at least three pairs. Each pass rotates the
 * model points by the current angles, builds a linearised design matrix, solves the normal
 * equations and feeds back half of the rotation corrections. A successful calculation empties both
 * matrices, so points must be added again before the next call.
 */
using System;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public class HelmertTransformFromPoints
    {
        /// <summary>
        /// Column i of pr and column i of pm always form one pair, with rows 0 to 2 holding x, y
        /// and z. The column count X is the number of pairs added so far.
        /// </summary>
        private EMatrix pr = new EMatrix();     // Model coordinates
        private EMatrix pm = new EMatrix();     // Measured points

        /// <summary>
        /// Create helmerttransform from globalpoints and lokalpoints
        /// </summary>
        public HelmertTransformFromPoints()
        {
            pr = Zeros(0, 0);
            pm = Zeros(0, 0);
        }

        /// <summary>
        /// Add element to the calculation
        /// </summary>
        /// <param name="lokalPoints"></param>
        /// <param name="globalPoints"></param>
        public void AddPoint(double[] lokalPoints, double[] globalPoints)
        {
            int index = 0;
            // The current column count becomes the new column's index. For example, after two
            // points the index is 2 and both matrices grow to 3 columns.
            index = pr.X;
            pr.resize(3, index + 1);
            pm.resize(3, index + 1);
            pr[0, index] = lokalPoints[0];
            pr[1, index] = lokalPoints[1];
            pr[2, index] = lokalPoints[2];
            pm[0, index] = globalPoints[0];
            pm[1, index] = globalPoints[1];
            pm[2, index] = globalPoints[2];
        }

        /// <summary>
        /// Clear matrices to start again
        /// </summary>
        public void ClearPoints()
        {
            pr = Zeros(0, 0);
            pm = Zeros(0, 0);
        }

        /// <summary>
        /// Create a zero filled matrix with the wished length
        /// </summary>
        /// <param name="y">number of rows</param>
        /// <param name="x">number of columns</param>
        /// <returns>A zeros matrix</returns>
        private EMatrix Zeros(int y, int x)
        {
            EMatrix Zero = new EMatrix(y, x);
            Zero.fill(0);
            return Zero;
        }

        /// <summary>
        /// Calculate Abs-value
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private double dabs(double x)
        {
            if (x > 0)
                return (x);

            return (-x);
        }

        /// <summary>
        /// Calculate the Helmert transform.
        /// </summary>
        /// <param name="angles">Resulting angles</param>
        /// <param name="PCenter">Pcenter results</param>
        /// <param name="scale">Scale</param>
        /// <param name="residual">Residuals</param>
        /// <param name="stdv">The result error estimates</param>
        /// <returns></returns>
        public bool CalculateTransform(ref double[] angles, ref double[] PCenter, ref double scale, ref double[] residuals, ref double stdv)
        {
            // With fewer than three pairs the method returns false before any output or point
            // matrix is touched.
            if (pr.X < 3)
                return false;

            EMatrix A, N, X;
            EMatrix dX = new EMatrix();
            EMatrix RInv = new EMatrix();
            EMatrix angle = Zeros(3, 1);
            EMatrix angle1 = Zeros(3, 1);
            EMatrix angle2 = Zeros(3, 1);
            double temp;
            int loop;
            EMatrix P;
            int i;
            // The loop stops at 100 iterations, or earlier once a seven-parameter pass (the fourth
            // on) brings all three rotation corrections below the threshold.
            for (loop = 0; loop < 100; loop++)
            {
                //Reconstruct approimate model
                P = Zeros(3, 3);
                // P starts as a rotation about z by angle2, then is multiplied by the matrix
                // exponentials of the skew matrices of angle1 and angle, giving the current
                // rotation estimate.
                P[1, 0] = Math.Sin(angle2[2, 0]); P[0, 1] = -P[1, 0];
                P[0, 0] = P[1, 1] = Math.Cos(angle2[2, 0]);
                P[2, 2] = 1;
                P *= angle1.skew().ExpMatrix(10) * angle.skew().ExpMatrix(10);
                dX = P * pr;
                //Calc derivatives
                if (loop > 2)
                    A = Zeros(pm.X * 3, 7);          // With scale
                else
                    A = Zeros(pm.X * 3, 9);

                X = Zeros(pm.X * 3, 1);
                for (i = 0; i < pm.X; i++)
                {
                    // Three rows per point. Columns 0 to 2 hold the small-rotation derivatives
                    // (cross products with dX) and columns 3 to 5 the translation. In passes 0 to
                    // 2, columns 6 to 8 hold a separate scale per axis; from pass 3 on, one shared
                    // scale sits in column 6.
                    A[i * 3, 1] = dX[2, i];
                    A[i * 3, 2] = -dX[1, i];
                    A[i * 3 + 1, 0] = -dX[2, i];
                    A[i * 3 + 1, 2] = dX[0, i];
                    A[i * 3 + 2, 0] = dX[1, i];
                    A[i * 3 + 2, 1] = -dX[0, i];
                    A[i * 3, 3] = 1;
                    A[i * 3 + 1, 4] = 1;
                    A[i * 3 + 2, 5] = 1;
                    if (loop > 2)
                    {
                        A[i * 3, 6] = dX[0, i];
                        A[i * 3 + 1, 6] = dX[1, i];
                        A[i * 3 + 2, 6] = dX[2, i];
                    }
                    else
                    {
                        A[i * 3, 6] = dX[0, i];
                        A[i * 3 + 1, 7] = dX[1, i];
                        A[i * 3 + 2, 8] = dX[2, i];
                    }
                    X[i * 3, 0] = pm[0, i];
                    X[i * 3 + 1, 0] = pm[1, i];
                    X[i * 3 + 2, 0] = pm[2, i];
                }

                N = A.t() * A;
                try
                {
                    RInv = N.i();
                    N = RInv * A.t();
                    RInv = N * X;
                }
                catch
                {
                    return (false);
                }
                // The first pass only seeds the z angle, using atan2 of the z correction and the
                // sign of the y-axis scale. It is skipped when the square-root argument would be
                // negative. The continue statement bypasses the update and the convergence test.
                if (loop == 0)
                {
                    temp = 1 - RInv[2, 0] * RInv[2, 0] - RInv[1, 0] * RInv[1, 0];
                    if (!(temp < 0))
                        angle2[2, 0] = angle2[2, 0] + Math.Atan2(RInv[2, 0], Math.Sign(RInv[7, 0]) * Math.Sqrt(temp));
                    continue;
                }
                else
                {
                    // The x and y corrections are rotated by the current z angle before being
                    // added, and every correction is halved to damp the step.
                    angle[0, 0] += (Math.Cos(angle2[2, 0]) * RInv[0, 0] * 0.5 + Math.Sin(angle2[2, 0]) * RInv[1, 0] * 0.5);
                    angle1[1, 0] += Math.Cos(angle2[2, 0]) * RInv[1, 0] * 0.5 - Math.Sin(angle2[2, 0]) * RInv[0, 0] * 0.5;
                    angle2[2, 0] += RInv[2, 0] * 0.5;

                    // Because this test runs only from pass 3, the reported results always come
                    // from a single-scale, seven-column solve.
                    if (loop > 2 && dabs(RInv[0, 0]) < 0.000003490658503988659 && dabs(RInv[1, 0]) < 0.000003490658503988659 && dabs(RInv[2, 0]) < 0.000003490658503988659)
                    {
                        break;
                    }
                }
            }
            angles[0] = angle[0, 0] * (180 / Math.PI);
            angles[1] = angle1[1, 0] * (180 / Math.PI);
            angles[2] = -angle2[2, 0] * (180 / Math.PI);
            PCenter[0] = RInv[3, 0];
            PCenter[1] = RInv[4, 0];
            PCenter[2] = RInv[5, 0];
            // Scale is reported as the deviation from 1 in parts per million. For example, a
            // fitted factor of 1.000002 gives 2.
            scale = (RInv[6, 0] - 1) * 1E6;

            double resid = 0;
            for (i = 0; i < pr.X; i++)
            {
                // dX holds the points rotated at the start of the last pass, before that pass's
                // angle update. Each residual is the distance from the scaled, shifted point to
                // its measured point, so residuals needs one entry per point.
                double xv = RInv[6, 0] * dX[0, i] + RInv[3, 0] - pm[0, i];
                double yv = RInv[6, 0] * dX[1, i] + RInv[4, 0] - pm[1, i];
                double zv = RInv[6, 0] * dX[2, i] + RInv[5, 0] - pm[2, i];
                residuals[i] = Math.Sqrt(xv * xv + yv * yv + zv * zv);
                resid += Math.Pow(residuals[i], 2);
            }
            // Divides by the point count minus one. For example, three points with residuals 1, 1
            // and 0 give sqrt(2 / 2) = 1.
            stdv = (Math.Sqrt(resid / (pr.X - 1)));

            // Clear matrices and point arrays ready for another projection
            pr = Zeros(0, 0);
            pm = Zeros(0, 0);
            return true;
        }
    }
}
