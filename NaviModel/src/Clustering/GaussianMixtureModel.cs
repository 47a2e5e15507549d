/*
 * Clusters sample rows into k groups with a Gaussian mixture fitted by expectation-maximisation.
 * Fit copies the matrix into row arrays, seeds the parameters, then alternates the expectation
 * step (responsibilities and log-likelihood) with the maximisation step (new weights, means and
 * covariances). The loop stops after 100 rounds or once the log-likelihood changes by less than a
 * millionth of itself. The responsibilities field is written by Fit and read by Predict, so
 * Predict must follow a Fit. Every covariance has 1e-6 added to its diagonal so it can still be
 * inverted when the points are collinear.
 */
using System;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.Clustering
{
    /// <summary>
    /// Gaussian mixture of a given number of clusters, each with its own mean and full covariance, fitted by
    /// expectation-maximisation. Fit takes one sample per row; Predict gives the cluster of each fitted row (the one
    /// with the highest responsibility). Initial means are picked by k-means++ with a fixed seed, so a fit repeats.
    /// </summary>
    public class GaussianMixtureModel
    {
        /// <summary>
        /// Number of clusters; it sizes every array below.
        /// </summary>
        private readonly int k;
        private const int maxIterations = 100;
        private const double tolerance = 1e-6;
        private const double regularization = 1e-6;
        /// <summary>
        /// One row per sample and one column per cluster; each row sums to 1 after an expectation
        /// step.
        /// </summary>
        private double[,] responsibilities;

        /// <summary>
        /// Fitted parameters, public for reading; Weights sum to 1 across clusters.
        /// </summary>
        public double[] Weights;
        public double[][] Means;
        public double[][,] Covariances;

        public GaussianMixtureModel(int nClusters)
        {
            k = nClusters;
        }

        public void Fit(EMatrix X)
        {
            // X.Y is taken as the row count (samples) and X.X as the column count (dimensions).
            int n = X.Y, d = X.X;
            responsibilities = new double[n, k];
            // With no rows the responsibilities are empty, so Predict returns an empty array and
            // the parameters stay unset.
            if (n == 0)
                return;
            var data = new double[n][];
            for (int i = 0; i < n; i++)
            {
                data[i] = new double[d];
                for (int j = 0; j < d; j++)
                    data[i][j] = X[i, j];
            }
            initialize(data, d);
            double previous = double.NegativeInfinity;
            for (int iteration = 0; iteration < maxIterations; iteration++)
            {
                double logLikelihood = expectation(data);
                maximization(data, d);
                // The test is relative to the log-likelihood's size; on the first round previous
                // is negative infinity, so at least two rounds always run.
                if (Math.Abs(logLikelihood - previous) < tolerance * Math.Abs(logLikelihood))
                    break;
                previous = logLikelihood;
            }
        }

        /// <summary>The cluster of each row given to Fit.</summary>
        public double[] Predict()
        {
            // Predict returns one label per row that Fit was given.
            int n = responsibilities.GetLength(0);
            var labels = new double[n];
            for (int i = 0; i < n; i++)
            {
                int best = 0;
                // Strictly greater keeps the lower cluster index when responsibilities tie.
                for (int c = 1; c < k; c++)
                    if (responsibilities[i, c] > responsibilities[i, best])
                        best = c;
                labels[i] = best;
            }
            return labels;
        }

        /// <summary>
        /// k-means++ seeding: after a random first mean, each further mean is drawn with a
        /// probability proportional to the squared distance from a row to its nearest chosen mean.
        /// </summary>
        private void initialize(double[][] data, int d)
        {
            var rnd = new Random(0);
            int n = data.Length;
            Means = new double[k][];
            Means[0] = (double[])data[rnd.Next(n)].Clone();
            var nearest = data.Select(p => squaredDistance(p, Means[0])).ToArray();
            for (int c = 1; c < k; c++)
            {
                // Walks the cumulative distances: with nearest = [0, 4, 1] and r = 4.5, row 0
                // leaves r at 4.5, row 1 leaves 0.5, and the walk stops at row 2, the last row.
                double r = rnd.NextDouble() * nearest.Sum();
                int pick = 0;
                // The walk stops at n - 1, so rounding in r cannot step past the last row.
                for (; pick < n - 1 && r > nearest[pick]; pick++)
                    r -= nearest[pick];
                Means[c] = (double[])data[pick].Clone();
                for (int i = 0; i < n; i++)
                    nearest[i] = Math.Min(nearest[i], squaredDistance(data[i], Means[c]));
            }
            // Every cluster starts with the covariance of all the data.
            var mean = new double[d];
            foreach (var p in data)
                for (int j = 0; j < d; j++)
                    mean[j] += p[j] / n;
            var cov = new double[d, d];
            foreach (var p in data)
                for (int a = 0; a < d; a++)
                    for (int b = 0; b < d; b++)
                        cov[a, b] += (p[a] - mean[a]) * (p[b] - mean[b]) / n;
            for (int a = 0; a < d; a++)
                cov[a, a] += regularization;
            // Each cluster gets its own copy, since the maximisation step replaces covariances one
            // cluster at a time.
            Covariances = Enumerable.Range(0, k).Select(_ => (double[,])cov.Clone()).ToArray();
            Weights = Enumerable.Repeat(1.0 / k, k).ToArray();
        }

        /// <summary>Responsibilities from the current parameters; returns the log-likelihood of the data.</summary>
        private double expectation(double[][] data)
        {
            // Fit only calls this with at least one row.
            int d = data[0].Length;
            var inverses = new double[k][,];
            var logNorms = new double[k];
            for (int c = 0; c < k; c++)
            {
                inverses[c] = invert(Covariances[c], out double det);
                // Log of the weight times the Gaussian normalising constant, 1 / sqrt((2π)^d ·
                // det).
                logNorms[c] = Math.Log(Weights[c]) - 0.5 * (d * Math.Log(2 * Math.PI) + Math.Log(det));
            }
            double logLikelihood = 0;
            var logP = new double[k];
            for (int i = 0; i < data.Length; i++)
            {
                for (int c = 0; c < k; c++)
                    logP[c] = logNorms[c] - 0.5 * mahalanobis(data[i], Means[c], inverses[c]);
                // Log-sum-exp: for logP = [-1000, -1001], max = -1000 and sum = 1 + e^-1 ≈ 1.368,
                // so the responsibilities are 0.731 and 0.269 without any exponent underflowing to
                // zero.
                double max = logP.Max();
                double sum = logP.Sum(l => Math.Exp(l - max));
                for (int c = 0; c < k; c++)
                    responsibilities[i, c] = Math.Exp(logP[c] - max) / sum;
                // max + log(sum) is this row's log-likelihood under the whole mixture.
                logLikelihood += max + Math.Log(sum);
            }
            return logLikelihood;
        }

        private void maximization(double[][] data, int d)
        {
            int n = data.Length;
            for (int c = 0; c < k; c++)
            {
                // nk is the cluster's soft count of rows, the sum of its responsibilities.
                double nk = 0;
                var mean = new double[d];
                for (int i = 0; i < n; i++)
                {
                    nk += responsibilities[i, c];
                    for (int j = 0; j < d; j++)
                        mean[j] += responsibilities[i, c] * data[i][j];
                }
                // An emptied cluster keeps its last parameters.
                if (nk < 1e-12)
                    continue;
                for (int j = 0; j < d; j++)
                    mean[j] /= nk;
                var cov = new double[d, d];
                for (int i = 0; i < n; i++)
                    for (int a = 0; a < d; a++)
                        for (int b = 0; b < d; b++)
                            cov[a, b] += responsibilities[i, c] * (data[i][a] - mean[a]) * (data[i][b] - mean[b]) / nk;
                for (int a = 0; a < d; a++)
                    cov[a, a] += regularization;
                Means[c] = mean;
                Covariances[c] = cov;
                // The weights keep summing to 1, since every row's responsibilities sum to 1.
                Weights[c] = nk / n;
            }
        }

        private static double squaredDistance(double[] a, double[] b)
        {
            double s = 0;
            for (int j = 0; j < a.Length; j++)
                s += (a[j] - b[j]) * (a[j] - b[j]);
            return s;
        }

        /// <summary>
        /// Returns the squared Mahalanobis distance, with no square root taken.
        /// </summary>
        private static double mahalanobis(double[] p, double[] mean, double[,] inverse)
        {
            int d = p.Length;
            double s = 0;
            for (int a = 0; a < d; a++)
                for (int b = 0; b < d; b++)
                    s += (p[a] - mean[a]) * inverse[a, b] * (p[b] - mean[b]);
            return s;
        }

        /// <summary>Inverse by Gauss-Jordan elimination with partial pivoting; det is the determinant.</summary>
        private static double[,] invert(double[,] m, out double det)
        {
            int d = m.GetLength(0);
            // Works on a copy, so the stored covariance is left unchanged.
            var a = (double[,])m.Clone();
            var inv = new double[d, d];
            for (int i = 0; i < d; i++)
                inv[i, i] = 1;
            det = 1;
            for (int col = 0; col < d; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < d; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                if (pivot != col)
                {
                    // Each row swap flips the sign of the determinant.
                    det = -det;
                    for (int j = 0; j < d; j++)
                    {
                        (a[col, j], a[pivot, j]) = (a[pivot, j], a[col, j]);
                        (inv[col, j], inv[pivot, j]) = (inv[pivot, j], inv[col, j]);
                    }
                }
                double pv = a[col, col];
                // The determinant comes out as the product of the pivots, with the signs from the
                // swaps.
                det *= pv;
                for (int j = 0; j < d; j++)
                {
                    a[col, j] /= pv;
                    inv[col, j] /= pv;
                }
                // Clears the pivot column in every other row, above and below, so inv ends as the
                // full inverse with no back-substitution step.
                for (int r = 0; r < d; r++)
                {
                    if (r == col)
                        continue;
                    double f = a[r, col];
                    for (int j = 0; j < d; j++)
                    {
                        a[r, j] -= f * a[col, j];
                        inv[r, j] -= f * inv[col, j];
                    }
                }
            }
            return inv;
        }
    }
}
