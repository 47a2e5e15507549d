/*
 * One-dimensional k-means: points get random starting labels, and the means are computed from
 * those labels. Fit then reassigns each point to its nearest mean and recomputes the means, until
 * the labels stop changing or ten rounds pass. Means holds the result.
 */
namespace Alvetro.Common.MGeometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static partial class Geometry
    {
        public class KMeans1D
        {
            int maxIterations = 10;

            public KMeans1D(int nComponents)
            {
                this.NComponents = nComponents;
                this.Means = new double[this.NComponents];
                Array.Clear(this.Means, 0, this.Means.Length);
            }

            public double[] Means { get; set; }

            public int NComponents { get; set; }

            /// <summary>
            /// Returns the first index of the smallest value, because the strict comparison keeps
            /// the earlier index on ties. An empty sequence throws.
            /// </summary>
            public static int ArgMin(IEnumerable<double> source)
            {
                if (source == null)
                    throw new ArgumentNullException("source");

                var min = double.MaxValue;
                var argmin = -1;
                var index = -1;
                foreach (var d in source)
                {
                    index++;
                    if (d < min)
                    {
                        min = d;
                        argmin = index;
                    }
                }

                if (index == -1)
                    throw new InvalidOperationException("Sequence was empty");
                return argmin;
            }

            public void Fit(double[] points)
            {
                // An unseeded Random picks the starting labels, so results can differ between runs
                // on the same data.
                var newLabels = this.InitiateMeans(points);
                for (var iter = 0; iter < this.maxIterations; iter++)
                {
                    var prevLabels = newLabels;
                    newLabels = this.Predict(points);

                    // The first round compares against the random starting labels. When labels
                    // repeat, the means already match them, because they were computed from the
                    // same labels.
                    if (prevLabels.SequenceEqual(newLabels))
                        break;

                    this.UpdateMeans(points, newLabels);
                }
            }

            private int[] InitiateMeans(double[] points)
            {
                var rng = new Random();
                var labels = new int[points.Length];
                for (var i = 0; i < labels.Length; i++)
                {
                    labels[i] = rng.Next(this.NComponents);
                }

                this.UpdateMeans(points, labels);

                return labels;
            }

            private void UpdateMeans(double[] points, int[] labels)
            {
                Array.Clear(this.Means, 0, this.Means.Length);
                var cnts = new int[this.NComponents];
                Array.Clear(cnts, 0, cnts.Length);

                for (var i = 0; i < points.Length; i++)
                {
                    this.Means[labels[i]] += points[i];
                    cnts[labels[i]]++;
                }

                for (var i = 0; i < this.NComponents; i++)
                {
                    // A component with no points gives 0/0, which is NaN in double arithmetic. Its
                    // distance is then NaN and never wins in ArgMin, so that component stays
                    // empty.
                    this.Means[i] /= cnts[i];
                }
            }

            public int[] Predict(double[] points)
            {
                var newLabels = new int[points.Length];
                for (var i = 0; i < newLabels.Length; i++)
                {
                    var errorDistances = new double[this.NComponents];
                    for (var j = 0; j < this.NComponents; j++)
                    {
                        errorDistances[j] = Math.Abs(points[i] - this.Means[j]);
                    }

                    // Each point goes to the mean with the smallest absolute difference, with ties
                    // going to the lower component index. For points 1, 2, 10 and 11 with means
                    // 1.5 and 10.5, the labels are 0, 0, 1 and 1.
                    newLabels[i] = ArgMin(errorDistances);
                }

                return newLabels;
            }
        }
    }
}
