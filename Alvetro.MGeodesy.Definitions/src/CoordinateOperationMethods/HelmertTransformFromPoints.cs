/*
 * Fits rotation, translation and scale between paired local and global 3D points by iterative
 * least squares. AddPoint appends each pair as a new column of pr and pm, which are the only state
 * shared between calls. ClearPoints and a successful CalculateTransform both reset them to empty.
 * Each pass of CalculateTransform rotates the local points by the current angle estimate, solves a
 * linearised system against the global points, and feeds half of each rotation correction back
 * into the estimate.
 */
using System;
using W = Alvetro.Common.MGeometry;
using E = System;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    public class HelmertTransformFromPoints
    {
        /// <summary>
        /// pr holds the local points and pm the global points, one point per column with
        /// coordinates in rows 0 to 2, so a column index names the same pair in both.
        /// </summary>
        W.EMatrix pr = new W.EMatrix();
        W.EMatrix pm = new W.EMatrix();

        public HelmertTransformFromPoints()
        {
            pr = Zeros(0, 0);
            pm = Zeros(0, 0);
        }

        public void AddPoint(double[] lokalPoints, double[] globalPoints)
        {
            int j = 0;
            // The current pr.X becomes the new column index, and both matrices are resized
            // together so their columns stay paired. Only indexes 0 to 2 of each array are read.
            j = pr.X;
            pr.resize(3, j + 1);
            pm.resize(3, j + 1);
            pr[0, j] = lokalPoints[0];
            pr[1, j] = lokalPoints[1];
            pr[2, j] = lokalPoints[2];
            pm[0, j] = globalPoints[0];
            pm[1, j] = globalPoints[1];
            pm[2, j] = globalPoints[2];
        }

        public void ClearPoints()
        {
            pr = Zeros(0, 0);
            pm = Zeros(0, 0);
        }

        private W.EMatrix Zeros(int y, int x)
        {
            W.EMatrix I = new W.EMatrix(y, x);
            I.fill(0);
            return I;
        }

        private double dabs(double x)
        {
            if (x > 0)
                return x;
            else
                return -x;
        }

        /// <summary>
        /// Calculates the 7 parameters of the Helmert-transformation based upon list of building point-pairs
        /// </summary>
        /// <param name="angles">The rotation (in 3 dimentions) in degrees</param>
        /// <param name="PCenter">The displacement in 3 dimentions</param>
        /// <param name="scale">The scale</param>
        /// <returns>False if failure in calculation</returns>
        public bool CalculateTransform(ref double[] angles, ref double[] PCenter, ref double scale, ref double[] residuals, ref double stdv)
        {
            // A false return here or from the solve leaves the stored points in place. residuals
            // is written once per stored point, so the caller must size it to match.
            if (pr.X < 3) return false;

            W.EMatrix A = new W.EMatrix();
            W.EMatrix F = new W.EMatrix();
            W.EMatrix C = new W.EMatrix();
            W.EMatrix R = new W.EMatrix();
            W.EMatrix v0 = new W.EMatrix();

            // Only element 0 of tr_angle, element 1 of tr_W and element 2 of tr_P are ever
            // updated, and each becomes one output angle.
            W.EMatrix tr_angle = Zeros(3, 1);
            W.EMatrix tr_W = Zeros(3, 1);
            W.EMatrix tr_P = Zeros(3, 1);
            W.EMatrix weights;

            for (int itter = 0; itter < 100; itter++)
            {
                weights = Zeros(3, 3);
                weights[1, 0] = Math.Sin(tr_P[2, 0]); weights[0, 1] = -weights[1, 0];
                weights[0, 0] = weights[1, 1] = Math.Cos(tr_P[2, 0]);
                weights[2, 2] = 1.0;
                weights *= tr_W.skew().ExpMatrix(10) * tr_angle.skew().ExpMatrix(10);
                // Aplly angles to points, moves all points to a rotation center that varies for each itteration
                R = weights * pr;

                // Passes 0 to 2 solve nine unknowns, with one scale column per axis (6, 7 and 8).
                // Later passes use one common scale in column 6.
                if (itter > 2)
                {
                    A = Zeros(pm.X * 3, 7);
                }
                else
                {
                    A = Zeros(pm.X * 3, 9);
                }
                F = Zeros(pm.X * 3, 1);

                for (int k = 0; k < pm.X; k++)
                {
                    // Point k fills rows 3k to 3k+2. Columns 0 to 2 take linearised rotation terms
                    // from the already rotated point, and columns 3 to 5 take the translations.
                    A[k * 3, 1] = R[2, k]; A[k * 3, 2] = -R[1, k];
                    A[k * 3 + 1, 0] = -R[2, k]; A[k * 3 + 1, 2] = R[0, k];
                    A[k * 3 + 2, 0] = R[1, k]; A[k * 3 + 2, 1] = -R[0, k];
                    //tranlation
                    A[k * 3, 3] = 1.0;
                    A[k * 3 + 1, 4] = 1.0;
                    A[k * 3 + 2, 5] = 1.0;

                    if (itter > 2)
                    {
                        A[k * 3, 6] = R[0, k];
                        A[k * 3 + 1, 6] = R[1, k];
                        A[k * 3 + 2, 6] = R[2, k];
                    }
                    else
                    {
                        A[k * 3, 6] = R[0, k];
                        A[k * 3 + 1, 7] = R[1, k];
                        A[k * 3 + 2, 8] = R[2, k];
                    }

                    F[k * 3, 0] = pm[0, k]; F[k * 3 + 1, 0] = pm[1, k]; F[k * 3 + 2, 0] = pm[2, k];
                }
                C = A.t() * A;
                try
                {
                    v0 = C.i();
                    C = v0 * A.t();
                    v0 = C * F;
                }
                catch
                {
                    return false;
                }
                // Pass 0 only seeds the third-axis angle, reading v0[7,0], which exists because
                // the early passes use nine columns. A negative Denu skips the seed and leaves the
                // angle at zero.
                if (itter == 0)
                {
                    //Rotate around z to ease calculation
                    double Denu = 1.0 - v0[2, 0] * v0[2, 0] - v0[1, 0] * v0[1, 0];
                    if (Denu >= 0)
                        tr_P[2, 0] += Math.Atan2(v0[2, 0], Math.Sign(v0[7, 0]) * Math.Sqrt(Denu));//Z angle heuristic


                }
                else
                {
                    //rotational correction 
                    tr_angle[0, 0] += Math.Cos(tr_P[2, 0]) * v0[0, 0] * 0.5 + Math.Sin(tr_P[2, 0]) * v0[1, 0] * 0.5;
                    // The first two corrections are rotated by the current third-axis angle, and
                    // all three are applied at half size.
                    tr_W[1, 0] += Math.Cos(tr_P[2, 0]) * v0[1, 0] * 0.5 - Math.Sin(tr_P[2, 0]) * v0[0, 0] * 0.5;
                    tr_P[2, 0] += v0[2, 0] * 0.5;
                    // The loop ends early only from pass 3 on, and only when all three unhalved
                    // corrections are below the threshold.
                    if (itter > 2 && (dabs(v0[0, 0]) < 3.490658503988659e-06)
                        && (dabs(v0[1, 0]) < 3.490658503988659e-06)
                        && (dabs(v0[2, 0]) < 3.490658503988659e-06)
                        ) break; //stop iterations based on the change
                }
            }

            angles[0] = tr_angle[0, 0] * (180.0 / Math.PI);
            angles[1] = tr_W[1, 0] * (180.0 / Math.PI);
            angles[2] = -tr_P[2, 0] * (180.0 / Math.PI);

            PCenter[0] = v0[3, 0];
            PCenter[1] = v0[4, 0];
            PCenter[2] = v0[5, 0];
            // Scale is reported as its departure from one, in millionths: a v0[6,0] of 1.0000025
            // gives 2.5.
            scale = (v0[6, 0] - 1) * 1000000.0;
            double StdV = 0;
            for (int i = 0; i < pr.X; i++)
            {
                // Residuals use R from the final pass, which was built before that pass's rotation
                // correction, together with that pass's translation and scale.
                double dx = R[0, i] * v0[6, 0] + v0[3, 0] - pm[0, i];
                double dy = R[1, i] * v0[6, 0] + v0[4, 0] - pm[1, i];
                double dz = R[2, i] * v0[6, 0] + v0[5, 0] - pm[2, i];
                residuals[i] = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                StdV += Math.Pow(residuals[i], 2);
            }
            stdv = Math.Sqrt(StdV / (pr.X - 1));
            //Clears the points
            pr = Zeros(0, 0);
            pm = Zeros(0, 0);
            return true;
        }
    }
}
