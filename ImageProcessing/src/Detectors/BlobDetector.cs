/*
 * Finds blob peaks in an image with a scale-normalized Laplacian of Gaussian, then searches those
 * peaks for point sets that form near-right angles and returns the rectangle candidate with the
 * lowest score. Detect is the entry point and keeps state across calls through the
 * DetectionController. On a cold start it derives scales from the diameter bounds and may pick the
 * channel mode with a blur test. Otherwise the controller supplies predicted scales, regions of
 * interest and a cropped image. Peaks come from the OpenCL engine when one was created, or from
 * the CPU path, and the controller corrects them and records the chosen rectangle for the next
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ImageProcessing.Utils;
using Alvetro.Common.MGeometry;
using ImageProcessing.Utils.Kernels;
using SelroNor;
using EOpenCL.OpenCL;

namespace ImageProcessing.Detectors
{
    public class BlobDetector : IDisposable
    {
        /// <summary>
        /// Set to true in Initialize only when OpenCL support is reported; when false, Detect takes
        /// the CPU path through DetectSequential.
        /// </summary>
        public bool useOpenCL { get; set; }
        /// <summary>
        /// When true, each cold start runs IsImageBlurry and passes the result to the controller's
        /// channel mode.
        /// </summary>
        public bool useAutoMode { get; set; } = true;

        private static double _SQRT05 = Math.Sqrt(0.5);
        /// <summary>
        /// Converts a blob radius to a Gaussian sigma (sigma = r / √2) in getAutoScaleSelection.
        /// </summary>
        private static double _SQRT20 = Math.Sqrt(2);

        ConvolutionOpenCl _convolutionEngine;
        DetectionController dC = new DetectionController();

        /// <summary>
        /// Results of the last Detect call, returned by the getters; candidates and ROIs are not
        /// refreshed when findOnlyPeaks stops Detect early.
        /// </summary>
        private List<RectangleCandidate> _detectionCandiates;
        private List<PeakDetection> _peaks;
        private List<EBoundingBox> _detectionROI;

        /// <summary>
        /// Bounds in pixels, stored as diameters and halved to radii in getAutoScaleSelection.
        /// </summary>
        private double minBlobDiameter = 2;
        private double maxBlobDiameter = 30;
        /// <summary>
        /// Peak thresholds: the grayscale and OpenCL paths use peakMinAmplitude, and each RGB
        /// channel uses peakMinAmplitudeRGB.
        /// </summary>
        private double peakMinAmplitude = -30;
        private double peakMinAmplitudeRGB = -10;
        private int peakMinNeighboorDistance = 10;

        private double minAngle_deg = 5;
        /// <summary>
        /// Derived from minAngle_deg and must be recomputed whenever that changes, as Initialize
        /// and the grid handler do.
        /// </summary>
        private double minAngle_dot;
        /// <summary>
        /// Upper bound on the variance of the Laplacian response below which IsImageBlurry reports
        /// a blurry image.
        /// </summary>
        private double thresholdBlurry = 10;

        /// <summary>
        /// Set only through the dynamic grid by its field name; when true, Detect caches peaks and
        /// returns null without building rectangles.
        /// </summary>
        private bool findOnlyPeaks;

        public BlobDetector()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (EOpenCLEngineBase.SupportsOpenCL())
            {
                _convolutionEngine = new ConvolutionOpenCl();
                useOpenCL = true;
            }

            // With the default 5°, cos(85°) ≈ 0.0872, so a corner counts as right when |cos θ| <
            // 0.0872, roughly 85° to 95°.
            minAngle_dot = GetDotProductThreshold(minAngle_deg);
        }

        public List<RectangleCandidate> GetCandidates() => _detectionCandiates;
        public List<PeakDetection> GetPeaks() => _peaks;
        public List<EBoundingBox> GetROIs() => _detectionROI;

        public bool UseRGB => dC.UseRGB;

        /// <summary>
        /// The values are stored as diameters despite the method name, so SetMinMaxRadius(2, 30)
        /// gives radii 1 to 15 in getAutoScaleSelection.
        /// </summary>
        public void SetMinMaxRadius(double min, double max)
        {
            minBlobDiameter = min;
            maxBlobDiameter = max;
        }

        /// <summary>
        /// Flattens the per-scale Gaussian and second-derivative kernels into two arrays and passes
        /// per-scale lengths so the engine can slice them; each length is taken from the
        /// second-derivative kernel.
        /// </summary>
        private List<PeakDetection> DetectOpenCL(byte[] image, int width, int height, float[] s)
        {
            List<float> scaleGaussians = new List<float>();
            List<float> scaleSecondDerivativeGaussians = new List<float>();
            var scaleGaussianLength = new int[s.Length];

            int k = 0;
            foreach (var scale in s)
            {
                var laplac = GaussianKernel.k1DLaplacianOfGaussian(scale);
                double[] tOfG = laplac.GaussianValues;
                double[] tOofG = laplac.SecondDerivativeOfGaussianValues;

                var tOfG_f = tOfG.Select(d => (float)d).ToArray();
                var tOofG_f = tOofG.Select(d => (float)d).ToArray();

                scaleGaussians.AddRange(tOfG_f);
                scaleSecondDerivativeGaussians.AddRange(tOofG_f);
                scaleGaussianLength[k++] = tOofG_f.Length;
            }

            var fScaleGaussian = scaleGaussians.ToArray();
            var fScaleSecondDerivativeGaussians = scaleSecondDerivativeGaussians.ToArray();

            var res = _convolutionEngine.BlobDetectionImagePeaks(image, fScaleGaussian, fScaleSecondDerivativeGaussians, width, height, s, scaleGaussianLength, peakMinNeighboorDistance, (float)peakMinAmplitude);

            // The engine returns a binary peak map whose dimensions may differ from the input, so
            // modifiedWidth and modifiedHeight are used to turn it into detections.
            return PeakLocalMax.FindFromBinaryImage(res.peaks, res.peakSize, res.laplacianMax, res.modifiedWidth, res.modifiedHeight, s);
        }

        /// <summary>
        /// In RGB mode each of the three channels is filtered and thresholded on its own, and the
        /// merged list is then filtered by the controller; otherwise the image is converted to
        /// grayscale first.
        /// </summary>
        private List<PeakDetection> DetectSequential(byte[] image, int width, int height, float[] s, bool doColdStart)
        {
            List<PeakDetection> detections = new List<PeakDetection>();

            if (dC.UseRGB)
            {
                for (int i = 0; i < 3; i++)
                {
                    var dS = dC.GetDetectionScales(i);
                    
                    // s is overwritten rather than copied, so a channel with no stored scales
                    // reuses the scales from the previous channel, or the incoming ones for the
                    // first.
                    if(dS.Length > 0 && doColdStart == false)
                        s = dS.Select(d => (float)d).ToArray();

                    var channel = dC.GetChannelFromImage(image, width, height, i);

                    var lfR = getNormalizedLaplacian(s, channel, width, height);

                    var ds = PeakLocalMax.Find(lfR, width, height, s, peakMinNeighboorDistance, peakMinAmplitudeRGB);

                    detections.AddRange(ds);
                }

                // Runs once on the merged peaks of all three channels, which gives the controller
                // peaks from every channel together.
                dC.GetFilteredPeaks(ref detections);
            }
            else
            {
                float[] imageGRAYscale = dC.RGB2GRAY(image, width, height);

                var lf = getNormalizedLaplacian(s, imageGRAYscale, width, height);

                // according to MATLAB scale.length should equal lf.length
                detections = PeakLocalMax.Find(lf, width, height, s, peakMinNeighboorDistance, peakMinAmplitude);
            }

            return detections;
        }

        /// <summary>
        /// A null image returns null before any controller state is touched; otherwise each call
        /// advances the controller.
        /// </summary>
        public RectangleCandidate Detect(byte[] image, int iWidth, int iHeight)
        {
            if (image == null)
                return null;

            bool doColdStart = dC.DoColdStart();

            double[] s;
            List<EBoundingBox> ROI = null;

            if (doColdStart)
            {
                // Step 1.5 is in radius pixels; NaN bounds make getAutoScaleSelection read the
                // current diameter fields.
                s = getAutoScaleSelection(Double.NaN, Double.NaN, 1.5);

                if(useAutoMode)
                {
                    var isBlurry = IsImageBlurry(image, iWidth, iHeight);
                    dC.SetChannelMode(isBlurry);
                }
            }
            else
            {
                // The controller is advanced with Predict before its scales, regions and crop are
                // read.
                dC.Predict();
                s = dC.GetDetectionScales();
                ROI = dC.GetRegionsOfInterest();
                var cI = dC.GetCroppedImage(image, iWidth, iHeight);
                // From here on the image and its size refer to the cropped region, so peaks are
                // found in cropped coordinates.
                image = cI.croppedImage;
                iWidth = cI.width;
                iHeight = cI.height;
            }

            var arrayS = s.Select(d => (float)d).ToArray();

            List<PeakDetection> detections;

            // Check if we use GPU
            if (useOpenCL)
            {
                detections = DetectOpenCL(image, iWidth, iHeight, arrayS);
            }
            else
            {
                detections = DetectSequential(image, iWidth, iHeight, arrayS, doColdStart);
            }

            // Corrects the detection list in place before it is cached and turned into rectangles.
            dC.GetCorrectedPeaks(ref detections, doColdStart);

            _peaks = detections;

            if (findOnlyPeaks == true)
                return null;

            var candidates = getRectangleCandidate(detections, ROI);
            RectangleCandidate aux = getBestFit(candidates);

            _detectionCandiates = candidates;
            _detectionROI = ROI;

            // aux may be null when no candidate was found; it is still passed to the controller.
            dC.AddDetection(aux, doColdStart);

            return aux;
        }

        private bool IsImageBlurry(byte[] image, int iWidth, int iHeight)
        {
            // Channel count comes from the size ratio, e.g. a 640×480 image of 921600 bytes gives
            // 3.
            int colorChannels = image.Length / (iWidth * iHeight);
            var imageGRAYscale = new float[image.Length];

            if (colorChannels != 1)
            {
                imageGRAYscale = dC.RGB2GRAY(image, iWidth, iHeight);
            }

            // A second-derivative kernel at scale 0.5 is applied along one axis and then along the
            // other; a sharp image gives a widely varying response.
            var kernel = GaussianKernel.k1DLaplacian(0.5);
            var kernelData = kernel.GetData();

            var data2 = Array.Empty<float>();

            if (colorChannels != 1)
            {
                data2 = Convolution.c1DParallel(imageGRAYscale, kernelData, iWidth, iHeight, false);
            }
            else
            {
                data2 = Convolution.c1DParallel(image, kernelData, iWidth, iHeight, false);
            }

            data2 = Convolution.c1DParallel(data2, kernelData, iWidth, iHeight, true);

            double mean = data2.Average();

            // Compute sum of squared differences seen above
            double sumsqdiff = data2.AsParallel().Select(v => ((v - mean) * (v - mean))).Average();

            return sumsqdiff < thresholdBlurry; //image is blurry
        }

        /// <summary>
        /// Builds the scale-normalized Laplacian t·(Lxx + Lyy) separably: Lxx applies the Gaussian
        /// along one axis and the second derivative along the other, and Lyy swaps them. Responses
        /// are stacked by scale, so scale i occupies res[i·N … i·N+N−1] where N is the pixel count.
        /// </summary>
        public float[] getNormalizedLaplacian(float[] t, float[] image, int iWidth, int iHeight)
        {
            float[] res = new float[image.Length * t.Length];

            for (int i = 0; i < t.Length; i++)
            {
                float scale = t[i];
                var k = GaussianKernel.k1DLaplacianOfGaussian(scale);

                double[] tOfG = k.GaussianValues;
                double[] tOofG = k.SecondDerivativeOfGaussianValues;

                float[] Lxx = Convolution.c1DParallel(image, tOfG, iWidth, iHeight, false);
                Lxx = Convolution.c1DParallel(Lxx, tOofG, iWidth, iHeight, true);

                float[] Lyy = Convolution.c1DParallel(image, tOofG, iWidth, iHeight, false);
                Lyy = Convolution.c1DParallel(Lyy, tOfG, iWidth, iHeight, true);

                int offset = i * image.Length;

                Parallel.For(0, Lxx.Length, j => {
                    // Multiplying by the scale t (a variance) normalizes the response so peaks at
                    // different scales can be compared.
                    res[j + offset] = (Lxx[j] + Lyy[j]) * scale;
                });
                
            }

            return res;
        }

        /// <summary>
        /// Same computation on raw bytes; each slice of the output is image.Length long, which
        /// includes every byte of the input.
        /// </summary>
        public float[] getNormalizedLaplacian(float[] t, byte[] image, int iWidth, int iHeight)
        {
            float[] res = new float[image.Length * t.Length];

            for (int i = 0; i < t.Length; i++)
            {
                float scale = t[i];
                var k = GaussianKernel.k1DLaplacianOfGaussian(scale);

                double[] tOfG = k.GaussianValues;
                double[] tOofG = k.SecondDerivativeOfGaussianValues;

                float[] Lxx = Convolution.c1DParallel(image, tOfG, iWidth, iHeight, false);
                Lxx = Convolution.c1DParallel(Lxx, tOofG, iWidth, iHeight, true);

                float[] Lyy = Convolution.c1DParallel(image, tOofG, iWidth, iHeight, false);
                Lyy = Convolution.c1DParallel(Lyy, tOfG, iWidth, iHeight, true);

                int offset = i * image.Length;

                Parallel.For(0, Lxx.Length, j => {
                    res[j + offset] = (Lxx[j] + Lyy[j]) * scale;
                });

            }

            return res;
        }

        /// <summary>
        /// Returns an empty list for no detections, or for more than 30 when limitSamples is true,
        /// because the nested search is quartic. With 30 points it checks 4060 triples, each with
        /// up to 27 fourth points.
        /// </summary>
        public List<RectangleCandidate> getRectangleCandidate(List<PeakDetection> detections, List<EBoundingBox> ROI = null, bool limitSamples = true)
        {
            List<RectangleCandidate> candidates = new List<RectangleCandidate>();

            // Optimization
            if (detections.Any() == false)
            {
                return candidates;
            }

            // Optimization
            if(limitSamples == true && detections.Count > 30)
            {
                return candidates;
            }

            // Counts detections per scale; a candidate's score input is the sum of these counts
            // over its points.
            List<double> scales = (detections.Select(x => x.Scale).Distinct()).ToList();
            Dictionary<double, int> scaleDetectionDict = new Dictionary<double, int>();

            foreach(double scale in scales)
            {
                int detectionsPerScale = detections.Count(x => x.Scale == scale);
                scaleDetectionDict.Add(scale, detectionsPerScale);
            }

            List<PeakDetection> listCandidates = new List<PeakDetection>();

            if (ROI != null)
            {
                // Sorting by Y then X fixes the scan order, and only points inside some ROI are
                // kept when ROIs are given.
                listCandidates = detections
                    .Where(x => ROI.Any(y => y.Contains(x.Point)))
                    .OrderBy(i => i.Y).ThenBy(i => i.X)
                    .ToList();
            }
            else
            {
                listCandidates = detections
                    .OrderBy(i => i.Y).ThenBy(i => i.X)
                    .ToList();
            }

            for (int i = 0; i < listCandidates.Count; i++)
            {
                var A = listCandidates[i];

                for (int j = i + 1; j < listCandidates.Count; j++)
                {
                    var B = listCandidates[j];

                    for (int k = j + 1; k < listCandidates.Count; k++)
                    {
                        var C = listCandidates[k];

                        // Returns the triple with the corner vertex first, or an empty list when
                        // no vertex is within the angle tolerance.
                        List<PeakDetection> bestFit = getBestRightAngle(A, B, C);

                        if (bestFit.Any()) // valid corner
                        {
                            int pixelSumScale = bestFit.Sum(t => scaleDetectionDict[t.Scale]);

                            bool is4PointsFound = false;
                            for (int n = k + 1; n < listCandidates.Count; n++)
                            {
                                var d = listCandidates[n];

                                // check if it is possible to make a rectangle with the 3 points just found
                                bool a1 = checkTripleDotProduct(bestFit[1].Point, bestFit[0].Point, d.Point).Item1;
                                // The check measures the angle at its first argument, so a1 and a2
                                // test right angles at the two outer points toward d, and aD tests
                                // the angle at d itself.
                                bool a2 = checkTripleDotProduct(bestFit[2].Point, bestFit[0].Point, d.Point).Item1;
                                bool aD = checkTripleDotProduct(d.Point, bestFit[1].Point, bestFit[2].Point).Item1;

                                if (a1 && a2 && aD)
                                {
                                    // Adds d's per-scale count to the three-point sum; the first
                                    // matching d is used and the search stops.
                                    double totalScale = pixelSumScale + scaleDetectionDict[d.Scale];
                                    // Built from A, B, C and d in scan order, not in the
                                    // vertex-first order of bestFit.
                                    RectangleCandidate rc = new RectangleCandidate(A, B, C, d, totalScale);
                                    rc.calculateUnionScore(detections);
                                    candidates.Add(rc);
                                    is4PointsFound = true;
                                    break;
                                }
                            }

                            if (is4PointsFound == false)
                            {
                                // Only three-point candidates are checked with Contains before
                                // being added; four-point ones are always added.
                                RectangleCandidate rc = new RectangleCandidate(bestFit, pixelSumScale);
                                if (candidates.Contains(rc) == false)
                                {
                                    rc.calculateUnionScore(detections);
                                    candidates.Add(rc);
                                }
                            }
                        }
                    }
                }
            }

            return candidates;
        }

        /// <summary>
        /// Picks the lowest Score; with equal scores the comparison yields the later candidate.
        /// </summary>
        public RectangleCandidate getBestFit(List<RectangleCandidate> candidates)
        {
            if (candidates.Any() == false)
                return null;

            return candidates.Aggregate((a, b) => a.Score < b.Score ? a : b);
        }

        /// <summary>
        /// Tries each of the three points as the vertex and keeps the one whose |cos| is smallest
        /// and within the threshold; on ties the earlier vertex wins.
        /// </summary>
        private List<PeakDetection> getBestRightAngle(PeakDetection A, PeakDetection B, PeakDetection C)
        {
            List<PeakDetection> res = new List<PeakDetection>();
            double minAngle = Double.MaxValue;

            // P2, P1, P3
            (bool isValid, double value) p2 = checkTripleDotProduct(A.Point, B.Point, C.Point);

            if (p2.isValid && p2.value < minAngle)
            {
                res = new List<PeakDetection>() { A, B, C };
                minAngle = p2.value;
            }

            // P1, P2, P3
            (bool isValid, double value) p1 = checkTripleDotProduct(B.Point, A.Point, C.Point);

            if (p1.isValid && p1.value < minAngle)
            {
                res = new List<PeakDetection>() { B, A, C };
                minAngle = p1.value;
            }

            // P1, P3, P2
            (bool isValid, double value) p3 = checkTripleDotProduct(C.Point, A.Point, B.Point);

            if (p3.isValid && p3.value < minAngle)
            {
                res = new List<PeakDetection>() { C, A, B };
                minAngle = p3.value;
            }

            return res;
        }

        /// <summary>
        /// Returns the cosine of the angle at a between a→b and a→c, and whether it is under
        /// minAngle_dot; with absolute, 85° and 95° count the same.
        /// </summary>
        private (bool, double) checkTripleDotProduct(EVector2D a, EVector2D b, EVector2D c, bool absolute = true)
        {
            EVector2D v1 = (b - a).normalize();
            EVector2D v2 = (c - a).normalize();
            double val = v1.dot(v2);
            double dValue = absolute ? Math.Abs(val) : val;

            return (dValue < minAngle_dot, dValue);
        }

        private double GetDotProductThreshold(double angle_deg)
        {
            // cos(90° − angle) equals sin(angle), so the threshold grows with the allowed
            // deviation: 10° gives about 0.174.
            double rad = (90 - angle_deg) * Math.PI / 180;
            return Math.Cos(rad);
        }

        public double[] getAutoScaleSelection(double minSize_dia = double.NaN, double maxSize_dia = double.NaN, double step = 1d)
        {
            // Do not use directly minBlobDiameter and maxBlobDiameter because they can be updated when used asynchronously by the commands
            if(Double.IsNaN(minSize_dia) || (Double.IsNaN(maxSize_dia)))
            {
                minSize_dia = minBlobDiameter;
                maxSize_dia = maxBlobDiameter;
            }

            // Radii are divided by √2 to get sigma, and squaring gives the variance t used as the
            // scale: radius 1 gives 0.5 and radius 15 gives 112.5.
            var arange = EMatrix.Arange(minSize_dia / 2, maxSize_dia / 2, step) / _SQRT20;
            var res = EMatrix.ElementMul(arange, arange);
            return res.GetData();
        }

        public void Dispose()
        {
            // The engine exists only when OpenCL was found in Initialize, hence the null check.
            _convolutionEngine?.Dispose();
        }

        /// <summary>
        /// Binds fields to the grid by their string names, so renaming a field breaks its entry.
        /// Only the angle entry needs a handler, because minAngle_dot is derived; other fields are
        /// read when used.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.currentClientObject = this;
            dgc.addCategory("Blob Detector");
            dgc.addBool("Detect Only Peaks", "findOnlyPeaks");
            dgc.addDouble("Minimum Blob Diameter", "minBlobDiameter", "pixel");
            dgc.addDouble("Maximum Blob Diameter", "maxBlobDiameter", "pixel");
            var d = dgc.addDouble("Rectangle Angle Deviation", "minAngle_deg", "deg");
            d.onChanged += delegate () { minAngle_dot = GetDotProductThreshold(minAngle_deg); };
            dgc.addDouble("Minimum Peak Amplitude", "peakMinAmplitude");
            dgc.addDouble("Minimum Peak Amplitude RGB", "peakMinAmplitudeRGB");
            dgc.addInt("Minimum Peak Distance", "peakMinNeighboorDistance", "Pixel");
            dC.GetDynamicGrid(dgc);
        }
    }
}
