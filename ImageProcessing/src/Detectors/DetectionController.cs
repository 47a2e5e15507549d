/*
 * Tracks the last rectangle detection across frames and uses it to narrow the next search.
 * AddDetection stores each new candidate, feeds its center to the filter and flags colour channels
 * whose corners weakened. GetDetectionScales then returns the scales to search, widened once when
 * a flag is set. Predict sets the offset that GetRegionsOfInterest adds to every corner.
 * GetCroppedImage crops the frame to those regions and records the crop position, which
 * GetCorrectedPeaks adds back to peaks found in the crop. DoColdStart reports when the stored
 * detection is absent or older than the time threshold.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using ImageProcessing.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace ImageProcessing.Detectors
{
    public class DetectionController
    {
        private RectangleCandidate detection;       // Last detection
        private DateTime timestamp;                 // Last detection timestamp

        private bool _increaseScaleSpace;
        /// <summary>
        /// Per-channel flags (red, green, blue) set by AddDetection when a corner weakened between
        /// frames; the GetDetectionScales overloads read and clear them.
        /// </summary>
        private bool _increaseScaleSpaceR;
        private bool _increaseScaleSpaceG;
        private bool _increaseScaleSpaceB;

        private bool _useRGB;

        private double _thresholdTimeDelayMs = 300;                 // Threshold time delay for cold start
        private double _thresholdAmplitudeDeviation = 15;           // Threshold amplitude difference (abs)
        private double _thresholdScaleStandardDeviation = 1;        // Threshold for scale standard deviation (sigma_s)
        private double _thresholdMinScale = 0.5;                    // Threshold for lower scale
        /// <summary>
        /// About 1.414; subtracted from the smallest scale and added to the largest when the search
        /// range is widened.
        /// </summary>
        private double _scaleIncrement = Math.Sqrt(2);

        /// <summary>
        /// Floor for the half-width of each region of interest, in pixels; see
        /// GetRegionsOfInterest.
        /// </summary>
        private double _thresholdMinROIRadius = 10.0;               // Minimum radius for ROI

        BlobKF kf = new BlobKF();
        /// <summary>
        /// Offset added to every corner when regions of interest are built; Predict sets it, and it
        /// stays zero while filtering is off.
        /// </summary>
        EVector2D kalmanDir = new EVector2D();
        bool _useKalman = true;

        bool _applyCropping = true;
        /// <summary>
        /// Position of the last crop, set by GetCroppedImage and added back to peak positions by
        /// GetCorrectedPeaks, so the crop must be made before peaks are corrected.
        /// </summary>
        EVector2D _cropOffset = new EVector2D();

        public DetectionController() //Constructor
        {
            // With no detection stored yet, DoColdStart reports true regardless of this time.
            timestamp = DateTime.Now;
        }

        public bool UseRGB { get { return _useRGB; } }

        /// <summary>
        /// Stores the newest candidate and compares each colour corner with the previous one to
        /// decide whether that channel's search scales must be widened. The clock restarts on every
        /// call, including calls with a null candidate.
        /// </summary>
        public void AddDetection(RectangleCandidate d, bool isColdStart)
        {
            timestamp = DateTime.Now;
            // A null old or new candidate, or a cold start, replaces the detection outright with
            // no comparison: the flags are cleared, and the filter restarts at the new center or
            // is reset when the candidate is null.
            if ((detection == null || d == null) || isColdStart)
            {
                detection = d;
                Reset();
                if (_useKalman)
                {
                    if (d == null)
                        kf.Reset();
                    else
                        kf.Initiate(d.Center());
                }
                return;
            }

            // Corner properties are read by name from both candidates; Blue1 and Blue2 both map to
            // the blue flag.
            string[] channels = { "Red", "Green", "Blue1", "Blue2" };

            foreach (string c in channels)
            {
                var detA = detection.GetType().GetProperty(c)?.GetValue(detection);
                var detB = d.GetType().GetProperty(c)?.GetValue(d);

                if (detA.GetType() != typeof(PeakDetection) || detB.GetType() != typeof(PeakDetection))
                    continue;

                PeakDetection pa = (PeakDetection)detA;
                PeakDetection pb = (PeakDetection)detB;

                // A corner flags its channel when its amplitude is zero, or when it fell by more
                // than the threshold and its scale isn't already the minimum. With threshold 15, a
                // change from 50 to 30 (a drop of 20) flags; 50 to 40, or any rise, doesn't.
                if (pb.Amplitude != 0)
                {
                    double amplitudeDeviation = pb.Amplitude - pa.Amplitude;
                    // A scale within 0.001 of the minimum search scale counts as already at the
                    // floor.
                    bool isMinimumScale = Math.Abs(pb.Scale - _thresholdMinScale) < 0.001;

                    if (amplitudeDeviation >= 0 || Math.Abs(amplitudeDeviation) <= _thresholdAmplitudeDeviation || isMinimumScale)
                        continue;
                }

                if (c == "Red")
                    _increaseScaleSpaceR = true;
                else if (c == "Green")
                    _increaseScaleSpaceG = true;
                else
                    _increaseScaleSpaceB = true;
            }

            // Only this path updates the filter with the new center; the cold path re-initiates it
            // instead.
            if (_useKalman)
                kf.Update(d.Center());

            detection = d;
        }

        /// <summary>
        /// True when nothing is stored or more than _thresholdTimeDelayMs (300 by default) passed
        /// since the last AddDetection call; 350 ms gives true, 200 ms false.
        /// </summary>
        public bool DoColdStart()
        {
            if (detection == null)
                return true;

            return (DateTime.Now - timestamp).TotalMilliseconds > _thresholdTimeDelayMs;
        }

        /// <summary>
        /// Builds the scale list for a search over all channels from the stored detection, which
        /// must not be null here.
        /// </summary>
        public double[] GetDetectionScales()
        {
            List<double> scales = new List<double>();

            // Consistent corners (scale spread below 1) collapse to their mean; otherwise every
            // corner scale is searched.
            if (detection.ScoreScale < _thresholdScaleStandardDeviation)
            {
                scales.Add(detection.MeanScale);
            }
            else
            {
                scales.AddRange(detection.points.Select(p => p.Scale));
            }


            // Any flagged channel widens the range once by _scaleIncrement on both sides and then
            // clears all flags. {2.0} becomes {0.586, 2.0, 3.414}; for {1.0}, 1.0 − 1.414 falls
            // below 0.5, so the low end is clamped to 0.5.
            if (_increaseScaleSpaceR || _increaseScaleSpaceG || _increaseScaleSpaceB)
            {
                double min = scales.Min() - _scaleIncrement;
                double max = scales.Max() + _scaleIncrement;

                scales.Insert(0, min > _thresholdMinScale ? min : _thresholdMinScale);
                scales.Add(max);

                Reset();
            }

            // Distinct drops repeated scales, such as two corners at the same scale, keeping the
            // first-seen order.
            return scales.Distinct().ToArray();
        }

        /// <summary>
        /// Works like the parameterless overload but for one channel: 0 red, 1 green, 2 blue, as
        /// defined by GetChannelList. It returns an empty array when nothing is stored and clears
        /// only this channel's flag.
        /// </summary>
        public double[] GetDetectionScales(int channel)
        {
            List<double> scales = new List<double>();

            if (detection == null)
                return scales.ToArray();

            List<PeakDetection> l = detection.GetChannelList(channel);

            double channelMean = l.Average(x => x.Scale);
            // Population standard deviation of the channel's corner scales. Red and green hold at
            // most one corner, so it is 0 and their mean is always used; blue compares Blue1 and
            // Blue2.
            double channelVariance = Math.Sqrt(l.Select(v => (v.Scale - channelMean) * (v.Scale - channelMean)).Average());
            if (channelVariance < _thresholdScaleStandardDeviation)
            {
                scales.Add(channelMean);
            }
            else
            {
                scales.AddRange(l.Select(p => p.Scale));
            }


            if ((channel == 0 && _increaseScaleSpaceR) || (channel == 1 && _increaseScaleSpaceG) || (channel == 2 && _increaseScaleSpaceB))
            {
                double min = scales.Min() - _scaleIncrement;
                double max = scales.Max() + _scaleIncrement;

                scales.Insert(0, min > _thresholdMinScale ? min : _thresholdMinScale);
                scales.Add(max);

                Reset(channel);
            }

            return scales.Distinct().ToArray();
        }

        /// <summary>
        /// Passes kalmanDir by reference to the filter's Predict; with filtering off it is zeroed,
        /// so regions stay at the last corner positions. GetRegionsOfInterest reads it, so this
        /// must run first for the shift to apply.
        /// </summary>
        public void Predict ()
        {
            if (_useKalman)
                kf.Predict(ref kalmanDir);
            else
                kalmanDir = new EVector2D();
        }

        public void SetChannelMode(bool useRGB)
        {
            _useRGB = useRGB;
        }

        /// <summary>
        /// Builds one square box per stored corner, centred on the corner shifted by kalmanDir; it
        /// needs a stored detection. The half-width is twice the corner radius but at least
        /// _thresholdMinROIRadius: radius 3 gives 6, raised to 10 (a 20-pixel box), and radius 8
        /// gives 16 (a 32-pixel box).
        /// </summary>
        public List<EBoundingBox> GetRegionsOfInterest()
        {
            List<EBoundingBox> regions = new List<EBoundingBox>();

            foreach (var d in detection.points)
            {
                EBoundingBox box = new EBoundingBox();

                double radius = 2 * d.Radius;
                if (radius < _thresholdMinROIRadius)
                {
                    radius = _thresholdMinROIRadius;
                }

                double x = d.X + kalmanDir.x;
                double y = d.Y + kalmanDir.y;

                box.xmin = x - radius;
                box.xmax = x + radius;
                box.ymin = y - radius;
                box.ymax = y + radius;

                regions.Add(box);
            }

            return regions;
        }

        /// <summary>
        /// Moves peaks found in a cropped frame back to full-frame coordinates by adding the crop
        /// offset, truncated to whole pixels. Nothing changes when cropping is off, on a cold
        /// start, or when the offset is zero.
        /// </summary>
        public void GetCorrectedPeaks(ref List<PeakDetection> peaks, bool doColdStart)
        {
            if (!_applyCropping || doColdStart)
                return;

            if (_cropOffset.x == 0 && _cropOffset.y == 0)
                return;

            foreach (var p in peaks)
            {
                p.X += (int)(_cropOffset.x);
                p.Y += (int)(_cropOffset.y);
            }
        }

        public void GetFilteredPeaks(ref List<PeakDetection> peaks)
        {
            if (!UseRGB)
                return;

            // In RGB mode, every peak at a scale that produced 20 or more peaks is dropped; 25
            // peaks at scale 2.0 all go.
            foreach (var s in peaks.Select(x=>x.Scale).Distinct().ToList())
            {
                if (peaks.Count(x=>x.Scale == s) >= 20)
                    peaks.RemoveAll(x => x.Scale == s);
            }

            // Keeps one peak per position, the one with the highest amplitude; the list is
            // replaced, so the caller's reference changes.
            peaks = peaks.GroupBy(x => x.Point).Select(group => group.OrderByDescending(g => g.Amplitude).First()).ToList();
        }

        /// <summary>
        /// For each peak, samples pixel colours around it in a square spiral and stores the median
        /// hue of the qualifying samples in HValue. Pixels are read from an interleaved float
        /// image, channels 0–2 as red, green and blue, with the channel count derived from the
        /// array length.
        /// </summary>
        public void AssociatePeaks(float[] image, int iWidth, int iHeight, ref List<PeakDetection> peaks)
        {
            int nChannels = image.Length / (iWidth * iHeight);

            foreach (PeakDetection peak in peaks)
            {
                // The spiral runs up to patchSize² steps: radius 2.3 gives ceil 3 × 4 = 12, so up
                // to 144 steps.
                int patchSize = (int)Math.Ceiling(peak.Radius) * 4;

                //Spiral Pattern
                int posEND = (patchSize) / 2;
                int negEND = (patchSize) / 2;
                int j = 0; // x
                int k = 0; // y
                int dx = 0;
                int dy = -1;

                List<float> hues = new List<float>();
                // Sampling stops after 20 qualifying hues.
                int sampleSize = 20;

                for (int i = 0; i < patchSize * patchSize; i++)
                {
                    if ((-posEND < j || j <= posEND) && (-negEND < k || k <= negEND))
                    {
                        int x = peak.Y + j;
                        int y = peak.X + k;
                        int pixelPosition = y * iWidth * nChannels + x * nChannels;

                        if (x > 0 && x < iWidth && y > 0 && y < iHeight)
                        {
                            float r = image[pixelPosition];
                            float g = image[pixelPosition + 1];
                            float b = image[pixelPosition + 2];

                            // Color.FromArgb throws for components outside 0–255, so the float
                            // image must hold byte-range values.
                            Color color = Color.FromArgb((int)r, (int)g, (int)b);

                            float hue = color.GetHue();
                            float sat = color.GetSaturation();
                            bool valid = false;

                            // Only reddish (below 30 or above 330), greenish (90–170) and bluish
                            // (180–260) hues with saturation of at least 0.2 count. Hues below 30
                            // are raised by 360 so reds on both sides of 0 sort together: 340, 355
                            // and 5 become 340, 355 and 365, with median 355.
                            if (hue < 30)
                            {
                                valid = true;
                                hue += 360f;
                            }
                            else if (hue > 330)
                                valid = true;
                            else if (hue > 90 && hue < 170)
                                valid = true;
                            else if (hue > 180 && hue < 260)
                                valid = true;

                            if (sat < 0.2)
                                valid = false;

                            if (valid)
                                hues.Add(hue);
                        }

                        if (hues.Count >= sampleSize)
                            break;
                    }

                    // Square-spiral turn rule: the direction rotates at the diagonal corners,
                    // giving the steps (0,0), (1,0), (1,1), (0,1), (-1,1), (-1,0), (-1,-1),
                    // (0,-1), (1,-1), (2,-1) and so on.
                    if (j == k || (j < 0 && j == -k) || (j > 0 && j == 1 - k))
                    {
                        int tmp = dx;
                        dx = -dy;
                        dy = tmp;
                    }
                    j += dx;
                    k += dy;
                }

                // The median of up to 20 samples gives the corner's hue; with no valid samples the
                // peak keeps its current hue.
                if (hues.Count == 0)
                    continue;
                hues.Sort();
                int halfCount = hues.Count / 2;
                // Odd counts take the middle value; even counts average the two middle ones, so
                // 365 and 370 give 367.5.
                float hval = hues.Count % 2 != 0 ? hues[halfCount] : (hues[halfCount] + hues[halfCount - 1]) / 2;

                // Undoes the red shift: 367.5 becomes 7.5.
                if (hval > 360f)
                    hval -= 360f;

                peak.HValue = hval;
            }
        }

        #region Image Processing

        /// <summary>
        /// Turns an interleaved image into one float per pixel as a weighted sum of its first three
        /// bytes, with the channel count taken from the array length. Each pixel is computed in
        /// parallel and writes only its own slot.
        /// </summary>
        public float[] RGB2GRAY(byte[] image, int iWidth, int iHeight)
        {
            float[] res = new float[iWidth * iHeight];

            int channels = image.Length / (iWidth * iHeight);

            System.Threading.Tasks.Parallel.For(0, res.Length, (i) =>
            {
                int pixel = i * channels;
                byte B = image[pixel];
                byte G = image[pixel + 1];
                byte R = image[pixel + 2];

                res[i] = (float)(0.2125 * B + 0.7154 * G + 0.0721 * R);
            });

            return res;
        }

        /// <summary>
        /// Copies channel c of an interleaved image into a single-plane array: for a 3-channel
        /// image and c = 1, pixel i reads byte 3i + 1. When c exceeds the channel count, the
        /// zero-filled array is returned.
        /// </summary>
        public byte[] GetChannelFromImage(byte[] image, int iWidth, int iHeight, int c)
        {
            int nChannels = image.Length / (iWidth * iHeight);
            byte[] res = new byte[iWidth * iHeight];

            if (c > nChannels)
                return res;

            System.Threading.Tasks.Parallel.For(0, res.Length, (i) =>
            {
                int pixel = i * nChannels + c;
                res[i] = image[pixel];
            });

            return res;
        }

        /// <summary>
        /// Crops the frame to the box around the current regions of interest (see getAABB), so a
        /// stored detection is required, and records the crop position for GetCorrectedPeaks. The
        /// input is returned unchanged when cropping is off.
        /// </summary>
        public (byte[] croppedImage, int width, int height) GetCroppedImage(byte[] image, int iWidth, int iHeight)
        {
            if(!_applyCropping)
                return (image, iWidth, iHeight);

            int iLength = image.Length;
            int nChannels = iLength / (iWidth * iHeight);

            var (ymin, xmin, newW, newH) = getAABB(iHeight, iWidth);

            byte[] res = new byte[newW * newH *nChannels];

            Parallel.For(0, newH, (y) =>
            {
                Parallel.For(0, newW, (x) =>
                {
                    var indexSumX = (x + xmin) * nChannels;
                    var indexSumY = (y + ymin) * iWidth * nChannels;
                    var pixelIndex = indexSumX + indexSumY;

                    if (pixelIndex > iLength)
                        return;

                    // Only 1- and 3-channel images are copied; other channel counts leave the
                    // result zero-filled.
                    switch (nChannels)
                    {
                        case 1:
                            res[y * newW + x] = image[pixelIndex];
                            break;
                        case 3:
                            var index = y * newW * nChannels + x * nChannels;
                            res[index] = image[pixelIndex];
                            res[index + 1] = image[pixelIndex + 1];
                            res[index + 2] = image[pixelIndex + 2];
                            break;
                        default:
                            break;
                    }
                });
            });

            _cropOffset = new EVector2D (ymin, xmin);
            return (res, newW, newH);
        }

        #endregion

        #region From Grid

        /// <summary>
        /// Clears the widening flag of channel 0, 1 or 2; any other value, including the default
        /// -1, clears all three.
        /// </summary>
        private void Reset(int channel = -1)
        {
            switch (channel)
            {
                case 0:
                    _increaseScaleSpaceR = false;
                    break;
                case 1:
                    _increaseScaleSpaceG = false;
                    break;

                case 2:
                    _increaseScaleSpaceB = false;
                    break;
                default:
                    _increaseScaleSpaceR = false;
                    _increaseScaleSpaceG = false;
                    _increaseScaleSpaceB = false;
                    break;
            }
        }

        #endregion


        #region Get Region of Interest for PeakDetection Debug

        /// <summary>
        /// Takes the union of all region boxes, grows it by a 20-pixel margin and clamps it to the
        /// image edges; boxes spanning x 50–90 become 30–110 before clamping.
        /// </summary>
        private (int, int, int, int) getAABB(int iWidth, int iHeight)
        {
            List<EBoundingBox> box = GetRegionsOfInterest();

            int minX = (int)box.Min(x => x.xmin) - 20;
            int minY = (int)box.Min(y => y.ymin) - 20;
            int maxX = (int)box.Max(x => x.xmax) + 20;
            int maxY = (int)box.Max(y => y.ymax) + 20;

            if (minX < 0)
                minX = 0;

            if (minY < 0)
                minY = 0;

            if (maxX > iWidth)
                maxX = iWidth;

            if (maxY > iHeight)
                maxY = iHeight;

            return (minX, minY, maxY - minY, maxX - minX);
        }

        /// <summary>
        /// Exposes the thresholds and switches to a settings grid, naming each field by string;
        /// keep these strings in step with the field names.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.currentClientObject = this;
            dgc.addCategory("Detection Controller");
            dgc.addDouble("Time Delay Threshold", "_thresholdTimeDelayMs", "ms", 1, "");
            dgc.addDouble("Amplitude Deviation Threshold", "_thresholdAmplitudeDeviation", "", 1, "");
            dgc.addDouble("Scale Standard Deviation Threshold", "_thresholdScaleStandardDeviation", "", 1, "");
            dgc.addDouble("Minimum Search Scale", "_thresholdMinScale", "", 1, "");
            dgc.addDouble("Scale Increment", "_scaleIncrement", "", 1, "");
            dgc.addDouble("Minimum ROI Radius", "_thresholdMinROIRadius", "pixel", 1, "");
            dgc.addBool("Use RGB channels", "_useRGB", "");
            dgc.addBool("Use Kalman Filter", "_useKalman", "");
            dgc.addBool("Use Cropped Image", "_applyCropping", "");
            ((dynamicEntry)dgc.addBool("Increase Search Space", "_increaseScaleSpace", "")).setReadOnly(true);
        }
        #endregion

    }
}
