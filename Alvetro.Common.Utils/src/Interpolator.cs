/*
 * Estimates a z value at (x, y) from scattered sample points, either by inverse distance weighting
 * or by kriging-style weights from an exponential variogram. The kriging path builds the
 * sample-to-sample variogram matrix, inverts it by Gauss-Jordan elimination, and multiplies the
 * inverse by the sample-to-target vector to get the weights. Both return a fixed value for an
 * empty list instead of dividing by zero.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.Utils
{
    public static class Interpolator
    {
        public static double InterpolateIDW(List<EVector3> points, double x, double y, double smoothPower)
        {
            if (points.Count == 0) return -2147483648.0;

            double sum = 0;
            double result = 0;

            foreach (var point in points)
            {
                // Weight is the distance raised to -smoothPower; with smoothPower 2 a point at
                // distance 2 weighs 0.25.
                double weight = Math.Pow(Math.Sqrt(Math.Pow(point.x - x, 2) + Math.Pow(point.y - y, 2)), -smoothPower);
                sum += weight;
                result += weight * point.z;
            }

            // Weighted mean: points z=10 at distance 1 and z=20 at distance 2 with power 1 give
            // weights 1 and 0.5, so (10 + 10) / 1.5 ≈ 13.33.
            return result / sum;
        }

        /// <summary>
        /// Builds the variogram matrix 1 - exp(-d/L) between samples and solves it against the
        /// target variogram values. The weights are normalised by their sum instead of using a Lagrange
        /// constraint. Duplicate sample positions make the matrix singular.
        /// </summary>
        public static double InterpolateKriging(List<EVector3> points, double x, double y, double correlationLength)
        {
            if (points.Count == 0) return -2147483648.0;

            double sumVariogram = 0;
            double result = 0;

            int n = points.Count;
            double[,] matrix = new double[n, n];
            double[] vector = new double[n];

            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    double dx = points[i].x - points[j].x;
                    double dy = points[i].y - points[j].y;
                    double distance = Math.Sqrt(dx * dx + dy * dy);
                    // At distance equal to correlationLength the entry is 1 - e^-1 ≈ 0.632; a
                    // point paired with itself gives 0, so the diagonal is all zeros.
                    matrix[i, j] = 1 - Math.Exp(-distance / correlationLength);
                }

                double dx_target = x - points[i].x;
                double dy_target = y - points[i].y;
                vector[i] = 1 - Math.Exp(-Math.Sqrt(dx_target * dx_target + dy_target * dy_target) / correlationLength);
            }

            // Each weight is one row of the inverse dotted with the target variogram vector.
            double[]? weights = MatrixVectorMultiply(MatrixInvert(matrix), vector);

            for (int i = 0; i < n; i++)
            {
                sumVariogram += weights[i];
                result += weights[i] * points[i].z;
            }

            return result / sumVariogram;
        }

        private static double[] MatrixVectorMultiply(double[,] a, double[] x)
        {
            int rows = a.GetLength(0);
            int cols = a.GetLength(1);

            if (cols != x.Length)
            {
                throw new ArgumentException("Matrix and vector dimensions do not match");
            }

            double[] result = new double[rows];
            for (int i = 0; i < rows; i++)
            {
                double sum = 0;
                for (int j = 0; j < cols; j++)
                {
                    sum += a[i, j] * x[j];
                }
                result[i] = sum;
            }

            return result;
        }
        static double[,]? MatrixInvert(double[,] matrix)
        {
            int n = matrix.GetLength(0);
            // The left half holds the input and the right half the identity; row operations that
            // turn the left half into the identity turn the right half into the inverse.
            double[,] augmentedMatrix = new double[n, 2 * n];
            //create augmentedMatrix
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                    augmentedMatrix[i, j] = matrix[i, j];
                augmentedMatrix[i, n + i] = 1;
            }
            //forward elimination
            for(int i = 0; i<n; i++)
            {
                //find max
                int maxRow = i;
                // Partial pivoting moves up the row with the largest absolute value in column i.
                // The kriging matrix has a zero diagonal, so without the swap the first pivot
                // would be 0.
                for (int j = i+1; j < n; j++)
                    if (Math.Abs(augmentedMatrix[j, i]) > Math.Abs(augmentedMatrix[maxRow, i]))
                        maxRow = j;
                //swap max
                if(maxRow != i) 
                    for (int j=0; j<2 * n; j++)
                    {
                        double temp = augmentedMatrix[i, j];
                        augmentedMatrix[i, j] = augmentedMatrix[maxRow, j];
                        augmentedMatrix[maxRow, j] = temp;
                        
                    }

                for (int j = i+1; j< n; j++)
                {
                    // Subtracts a multiple of the pivot row to clear column i below the pivot.
                    double factor = augmentedMatrix[j, i] / augmentedMatrix[i, i];
                    for (int k = i; k < 2 * n; k++)
                        augmentedMatrix[j, k] -= factor * augmentedMatrix[i, k];


                }
            }

            //backward substitution
            for (int i = n-1; i>=0; i--)
            {
                // Clears column i above the pivot; columns left of i in row i are already zero, so
                // k can start at i.
                for(int j = i-1; j>=0; j--)
                {
                    double factor = augmentedMatrix[j, i] / augmentedMatrix[i, i];
                    for (int k = i; k<2*n; k++)
                        augmentedMatrix[j, k] -= factor * augmentedMatrix[i, k];
                }
            }

            //normalize identity part
            for (int i=0; i<n; i++)
            {
                // Divides each row by its pivot so the left half becomes the identity.
                double divisor = augmentedMatrix[i, i];
                for(int j=0; j<2 * n; j++)
                    augmentedMatrix[i, j] /= divisor;
            }

            //extract inverted matrix
            double[,] invertedMatrix = new double[n, n];
            // The right half now holds the inverse.
            for (int i = 0; i < n; i++)
                for (int j=0;j < n; j++)
                    invertedMatrix[i, j] = augmentedMatrix[i, n + j];

            return invertedMatrix;
        }
    }
}
