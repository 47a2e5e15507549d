using System.Collections.Generic;

namespace ImageProcessing.Utils
{
    /// <summary>
    /// Peaks of a scale-normalised Laplacian stack (one width x height plane per scale). A bright
    /// blob gives a negative response, so a peak is a pixel whose best (lowest) response over all
    /// scales is below the amplitude threshold and is the lowest within minDistance pixels; the
    /// first pixel wins on a tie. Amplitude is the negated response.
    /// </summary>
    public static class PeakLocalMax
    {
        public static List<PeakDetection> Find(float[] laplacian, int width, int height, float[] scales, int minDistance, double minAmplitude)
        {
            int plane = width * height;
            var best = new float[plane];
            var bestScale = new int[plane];
            for (int i = 0; i < plane; i++)
            {
                best[i] = laplacian[i];
                for (int s = 1; s < scales.Length; s++)
                {
                    if (laplacian[s * plane + i] < best[i])
                    {
                        best[i] = laplacian[s * plane + i];
                        bestScale[i] = s;
                    }
                }
            }

            var peaks = new List<PeakDetection>();
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int i = row * width + col;
                    if (best[i] < minAmplitude && IsWindowMinimum(best, width, height, row, col, minDistance))
                        peaks.Add(new PeakDetection(row, col, -best[i], scales[bestScale[i]], -1));
                }
            }
            return peaks;
        }

        /// <summary>
        /// The same peaks from the OpenCL blob kernel's output: peaks marks (1) the pixel and scale
        /// of each peak in planes of peakSize pixels, laplacianMax holds each pixel's best response.
        /// </summary>
        public static List<PeakDetection> FindFromBinaryImage(int[] peaks, int peakSize, float[] laplacianMax, int width, int height, float[] scales)
        {
            var result = new List<PeakDetection>();
            for (int s = 0; s < scales.Length; s++)
            {
                for (int i = 0; i < peakSize; i++)
                {
                    if (peaks[s * peakSize + i] != 0)
                        result.Add(new PeakDetection(i / width, i % width, -laplacianMax[i], scales[s], -1));
                }
            }
            result.Sort((a, b) => (a.X * width + a.Y).CompareTo(b.X * width + b.Y));
            return result;
        }

        private static bool IsWindowMinimum(float[] best, int width, int height, int row, int col, int d)
        {
            int i = row * width + col;
            for (int r = System.Math.Max(0, row - d); r <= System.Math.Min(height - 1, row + d); r++)
            {
                for (int c = System.Math.Max(0, col - d); c <= System.Math.Min(width - 1, col + d); c++)
                {
                    int j = r * width + c;
                    if (best[j] < best[i] || (best[j] == best[i] && j < i))
                        return false;
                }
            }
            return true;
        }
    }
}
