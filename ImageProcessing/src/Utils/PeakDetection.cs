using System;
using Alvetro.Common.MGeometry;

namespace ImageProcessing.Utils
{
    /// <summary>
    /// One blob found in scale space. X is the image row and Y the column (the detectors and the
    /// view swap them back for drawing); Scale is the scale-space variance t = sigma², Amplitude
    /// the strength of the (negated) normalised Laplacian, zero for a corner that was
    /// reconstructed rather than measured.
    /// </summary>
    public class PeakDetection
    {
        public int X { get; set; }
        public int Y { get; set; }
        public double Amplitude { get; set; }
        public double Scale { get; set; }

        /// <summary>Colour channel the peak was found in, -1 for the grey image or none.</summary>
        public int Channel { get; set; }

        /// <summary>Median hue around the peak, set by DetectionController.AssociatePeaks.</summary>
        public float HValue { get; set; }

        public PeakDetection(int x, int y, double amplitude, double scale, int channel)
        {
            X = x;
            Y = y;
            Amplitude = amplitude;
            Scale = scale;
            Channel = channel;
        }

        public EVector2D Point => new EVector2D(X, Y);

        /// <summary>Blob radius of a Laplacian-of-Gaussian peak: sigma * sqrt(2) = sqrt(2 t).</summary>
        public double Radius => Math.Sqrt(2 * Scale);
    }
}
