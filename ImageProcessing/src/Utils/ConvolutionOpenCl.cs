using System;
using EOpenCL.OpenCL;

namespace ImageProcessing.Utils
{
    /// <summary>
    /// Blob detection on the OpenCL device (device 0) through the EOpenCL engine's BlobDetector
    /// kernel: the scale-normalised Laplacian of Gaussian of the grey image and its peaks, as
    /// PeakLocalMax.Find computes them on the CPU.
    /// </summary>
    public class ConvolutionOpenCl : EOpenCLImageProcessingEngine, IDisposable
    {
        public ConvolutionOpenCl()
        {
            SetupCalculation(0, "BlobDetector");
        }

        /// <summary>
        /// peaks marks each peak at its pixel and scale (planes of peakSize = width x height
        /// pixels), laplacianMax holds each pixel's lowest response over the scales. Without a
        /// working kernel (the failure is logged) no peaks are marked.
        /// </summary>
        public (int[] peaks, int peakSize, float[] laplacianMax, int modifiedWidth, int modifiedHeight) BlobDetectionImagePeaks(
            byte[] image, float[] gaussians, float[] secondDerivativeGaussians, int width, int height, float[] scales,
            int[] kernelLengths, int minDistance, float minAmplitude)
        {
            int plane = width * height;
            if (!CalculationHasBeenInitialized)
                return (new int[plane * scales.Length], plane, new float[plane], width, height);

            var res = BlobDetector(image, gaussians, secondDerivativeGaussians, kernelLengths, scales, minDistance, minAmplitude,
                width, height, image.Length / plane);
            return (res.Item3, plane, res.Item1, width, height);
        }

        public void Dispose()
        {
            if (CalculationHasBeenInitialized)
                Release();
        }
    }
}
