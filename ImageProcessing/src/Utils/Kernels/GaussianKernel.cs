using System;
using System.Linq;

namespace ImageProcessing.Utils.Kernels
{
    /// <summary>
    /// Sampled 1D Gaussian and its second derivative, cut at 4 sigma, for separable filtering with
    /// Convolution.c1DParallel (or the OpenCL blob kernel): filtering one axis with the Gaussian and
    /// the other with its second derivative, both ways, gives the Laplacian of Gaussian.
    /// </summary>
    public class GaussianKernel
    {
        public double Sigma { get; }
        public double[] GaussianValues { get; }
        public double[] SecondDerivativeOfGaussianValues { get; }

        private GaussianKernel(double sigma)
        {
            Sigma = sigma;
            int radius = Math.Max(1, (int)Math.Ceiling(4 * sigma));
            var x = Enumerable.Range(-radius, 2 * radius + 1).Select(i => (double)i).ToArray();
            var g = x.Select(v => Math.Exp(-v * v / (2 * sigma * sigma))).ToArray();
            double sum = g.Sum();
            GaussianValues = g.Select(v => v / sum).ToArray();
            SecondDerivativeOfGaussianValues = x.Select((v, i) => (v * v / Math.Pow(sigma, 4) - 1 / (sigma * sigma)) * GaussianValues[i]).ToArray();
        }

        /// <summary>Kernels for scale-space variance t (sigma = sqrt(t)), as the blob scales are given.</summary>
        public static GaussianKernel k1DLaplacianOfGaussian(double t) => new GaussianKernel(Math.Sqrt(t));

        /// <summary>The second-derivative kernel of the given sigma (GetData returns it).</summary>
        public static GaussianKernel k1DLaplacian(double sigma) => new GaussianKernel(sigma);

        /// <summary>The second-derivative values.</summary>
        public double[] GetData() => SecondDerivativeOfGaussianValues;
    }
}
