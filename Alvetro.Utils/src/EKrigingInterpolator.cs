/*
 * Fits an exponential variogram to a set of distinct sample points and estimates z at any (x, y)
 * from them. The constructor builds the sample-to-sample variogram matrix and inverts it once by
 * Gauss-Jordan elimination. Each getz call then only builds the query's variogram vector,
 * multiplies it by that stored inverse and takes a normalised weighted mean of the sample z
 * values. The distance and result arrays are allocated once per instance and overwritten by every
 * getz call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvetro.Common.MGeometry;
namespace Alvetro.Utils
{
    public class EKrigingInterpolator
    {
        /// <summary>
        /// Samples after Distinct(); their order fixes the row and column order of matrix and the
        /// index of every weight.
        /// </summary>
        private List<EVector3D> known_points;
        /// <summary>
        /// After the constructor finishes this holds the inverse of the variogram matrix, not the
        /// matrix itself.
        /// </summary>
        private double[,] matrix;
        private double correlation;

        /// <summary>
        /// Scratch buffers sized to the sample count: getz refills distance, and
        /// MatrixVectorMultiply overwrites result on each call.
        /// </summary>
        private double[] distance;
        private double[] result;

        public EKrigingInterpolator(List<EVector3D> known_samples, double correlation)
        {
            // Duplicates are dropped as EVector3D equality defines them. Any two samples at the
            // same x and y would give identical rows and make the matrix singular.
            known_points = (from p in known_samples select p).Distinct().ToList();
            this.correlation = correlation;
            matrix = buildMatrix(known_points, correlation);
            // Inverting here means each query costs one n-by-n matrix-vector product instead of a
            // fresh solve.
            matrix = MatrixInvert(matrix);

            distance = new double[known_points.Count];
            result = new double[known_points.Count];
        }

        /// <summary>
        /// Variogram values of the distances from (x, y) to each sample, times the inverted matrix, give weights; z is
        /// their weighted mean, normalised by the weight sum. Shared buffers make this unsafe for
        /// concurrent calls.
        /// </summary>
        public double getz(double x, double y)
        {
            int n = known_points.Count;

            for (int i = 0; i < n; ++i)
            {
                double dx = x - known_points[i].x;
                double dy = y - known_points[i].y;
                // Same variogram as buildMatrix, 1 - exp(-h / correlation): h = 0 gives 0, h =
                // correlation gives about 0.632, and far points approach 1.
                distance[i] = 1.0 - Math.Exp(-Math.Sqrt(dx * dx + dy * dy) / correlation);
            }
            // The weights are the inverse matrix times the variogram vector. If (x, y) equals
            // sample k, this vector is column k of the symmetric matrix, so the weights are 1 at k
            // and 0 elsewhere and getz returns that sample's z exactly.
            MatrixVectorMultiply(matrix, distance, result);

            double sum1 = 0.0f;
            double sum2 = 0.0f;
            for (int i = 0; i < n; ++i)
            {
                sum1 += result[i];
                sum2 += result[i] * known_points[i].z;
            }

            // Dividing by the weight sum rescales the weights to total 1. With no samples both
            // sums are 0 and the result is NaN.
            double erg = sum2 / sum1;
            return erg;
        }

        /// <summary>
        /// Entry (i, j) is the variogram value of the planar distance between samples i and j, so
        /// the diagonal is 0 and the matrix is symmetric. Only x and y enter the matrix; z is used
        /// only in getz.
        /// </summary>
        static double[,] buildMatrix(List<EVector3D> known_points, double correlation)
        {
            int n = known_points.Count;
            double[,] matrix = new double[n, n];

            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    double dx = known_points[i].x - known_points[j].x;
                    double dy = known_points[i].y - known_points[j].y;
                    double distance = Math.Sqrt(dx * dx + dy * dy);
                    matrix[i, j] = 1.0 - Math.Exp(-distance / correlation);
                }
            }
            return matrix;
        }

        /// <summary>
        /// Writes a times b into target row by row. Only the column count is checked against b;
        /// target must already hold at least as many entries as a has rows.
        /// </summary>
        public static void MatrixVectorMultiply(double[,] a, double[] b, double[] target)
        {
            int a_rows = a.GetLength(0);
            int a_cols = a.GetLength(1);

            if (a_cols != b.Length)
                throw new ArgumentException("Matrix and vector dimensions do not match");

            for (int i = 0; i < a_rows; ++i)
            {
                double sum = 0;
                for (int j = 0; j < a_cols; ++j)
                {
                    sum += a[i, j] * b[j];
                }
                target[i] = sum;
            }
        }

        /// <summary>
        /// Inverts by Gauss-Jordan elimination on the augmented block [matrix | identity], using
        /// partial pivoting in the forward pass. Only the row count is read, so the input is taken
        /// as square. A zero pivot is not detected: double division then yields infinities or NaN
        /// rather than an exception.
        /// </summary>
        public static double[,] MatrixInvert(double[,] matrix)
        {
            int rows = matrix.GetLength(0);
            double[,] temp = new double[rows, 2 * rows];
            for (int r = 0; r < rows; ++r)
            {
                // build identity matrix bit
                for (int c = 0; c < rows; ++c)
                    temp[r, c] = matrix[r, c];
                temp[r, rows + r] = 1.0;
            }
            // forward pass
            for (int j = 0; j < rows; ++j)
            {
                // -------------------------------------------------
                // 1. Find the row with the biggest absolute pivot
                // -------------------------------------------------
                int pivotRow = j;                 // assume current row has the biggest value
                for (int i = j + 1; i < rows; ++i)   // search rows below current row for better pivot
                {
                    if (Math.Abs(temp[i, j]) > Math.Abs(temp[pivotRow, j]))
                    {
                        pivotRow = i;              // found a new best candidate
                    }
                }

                // -------------------------------------------------
                // 2. Swap rows j and pivotRow
                // -------------------------------------------------
                if (pivotRow != j)
                {
                    for (int c = 0; c < 2 * rows; ++c)          // **all** columns
                    {
                        double temp2 = temp[j, c];
                        temp[j, c] = temp[pivotRow, c];
                        temp[pivotRow, c] = temp2;
                    }
                }

                // -------------------------------------------------
                // 3. Eliminate below the pivot
                // -------------------------------------------------
                for (int i = j + 1; i < rows; ++i)
                {
                    // Work starts at column j because the entries left of j in these rows were
                    // already zeroed by earlier passes. The identity half receives the same row
                    // operations.
                    double factor = temp[i, j] / temp[j, j];
                    for (int k = j; k < 2 * rows; ++k)
                        temp[i, k] -= factor * temp[j, k];
                }
            }

            // The backward pass clears the entries above each pivot, from the last column up,
            // which leaves the left half diagonal.
            for (int j = rows - 1; j >= 0; --j)
            {
                for (int i = j - 1; i >= 0; --i)
                {
                    double factor = temp[i, j] / temp[j, j];
                    for (int k = j; k < 2 * rows; ++k)
                        temp[i, k] = temp[i, k] - factor * temp[j, k];
                }
            }

            // Dividing each row by its pivot turns the left half into the identity, so the right
            // half now holds the inverse.
            for (int j = 0; j < rows; ++j)
            {
                double x = temp[j, j];
                for (int k = 0; k < 2 * rows; ++k)
                    temp[j, k] = temp[j, k] / x;
            }

            // Copies the right half of the augmented block out as the result.
            double[,] result = new double[rows, rows];
            for (int i = 0; i < rows; ++i) for (int j = 0; j < rows; ++j)
                    result[i, j] = temp[i, rows + j];
            return result;
        }

    }
}
