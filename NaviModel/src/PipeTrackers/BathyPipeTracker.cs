/*
 * Finds a pipe in one bathymetric scan and reports the position of its top. Update searches for
 * windows where the scan's z values dip below their neighbours. It keeps candidates whose centre
 * points lie well below the surrounding edge points in z, fits a circle to each and accepts fits
 * whose radius and residual are close to the expected pipe. The accepted fit with the smallest
 * residual gives the result, taken either from the circle or from the beam at its peak. A small
 * ring buffer of chosen peak indices carries state between calls, so one tracker should receive
 * one scan sequence in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.PipeTrackers
{
    class BathyPipeTracker
    {
        /// <summary>
        /// Ring buffer of the beam indices chosen in the last fltr_size scans, written at idx. A 0
        /// marks a scan with no accepted fit and is skipped when the median is taken.
        /// </summary>
        int[] fltr;
        int idx;
        int fltr_size = 1;

        double pipe;
        double pipe_response;
        double pipe_radius;
        public double pipeRadiusMin;
        public double pipeRadiusMax;
        public double residualMax;
        int width;
        bool useCenterForTop;
        bool useFittedRadius;

        /// <summary>
        /// All thresholds derive from the diameter. For 0.5 the nominal radius is 0.25, so an
        /// accepted fit radius must lie strictly between 0.125 and 0.375, the residual must be
        /// below about 0.083, and pipe_response is -0.1. width is the sample count of each of the
        /// three peak-search windows.
        /// </summary>
        public BathyPipeTracker(double pipe_diameter, int width = 9, bool useCenterForTop = false, bool useFittedRadius = true)
        {
            fltr = new int[fltr_size];
            idx = 0;
            pipe = pipe_diameter;
            pipe_radius = pipe / 2;
            pipeRadiusMax = pipe_radius * 1.5;
            pipeRadiusMin = pipe_radius * 0.5;
            pipe_response = pipe / -5;
            residualMax = pipe_radius / 3;
            this.width = width;
            this.useCenterForTop = useCenterForTop;
            this.useFittedRadius = useFittedRadius;
        }

        /// Compatible with https://docs.scipy.org/doc/scipy/reference/generated/scipy.signal.find_peaks.html
        /// Unused arguments are interpolation and plateau size
        int[] FindPeaks(double[] array, int distance = 0, bool positive = true, bool negative = true)
        {
            List<int> peaks = new List<int>();
            List<double> prominence = new List<double>();

            // Three adjacent windows of width samples (left, center, right) are summed, with
            // center centred on the index being tested. With width 9 the first test is at index
            // 13, where left covers 0..8, center 9..17 and right 18..26. Each step slides all
            // three sums by one sample instead of re-summing, and the loop stops while the right
            // window still fits inside the array.
            double left = 0;
            double center = 0;
            double right = 0;
            for (int i = 0; i < width && i < array.Length; i++)
            {
                left += array[i];
            }
            for (int i = width; i < width * 2 && i < array.Length; i++)
            {
                center += array[i];
            }
            for (int i = width * 2; i < width * 3 && i < array.Length; i++)
            {
                right += array[i];
            }

            CheckForPeak(width + width / 2, left, center, right, distance, peaks, prominence, positive, negative);

            for (int i = width + width / 2 + 1; i < array.Length - (width + width / 2); i++)
            {
                left -= array[i - width - width / 2 - 1];
                left += array[i - width / 2 - 1];

                center -= array[i - width / 2 - 1];
                center += array[i - width / 2 + width - 1];

                right -= array[i - width / 2 + width - 1];
                right += array[i - width / 2 + 2 * width - 1];

                CheckForPeak(i, left, center, right, distance, peaks, prominence, positive, negative);
            }

            return peaks.ToArray();
        }

        /// <summary>
        /// A positive peak needs the center sum above both neighbours; a negative peak needs it
        /// below both. Prominence is the gap between twice the center and the two neighbours. Both
        /// kinds share one list, so with distance 9 a peak at 20 competes with one kept at 15, and
        /// only the more prominent stays.
        /// </summary>
        private void CheckForPeak(int i, double left, double center, double right, int distance, List<int> peaks, List<double> prominence, bool positive = true, bool negative = true)
        {
            if (positive)
            {
                if (left < center && right < center)
                {
                    double prom = center * 2 - (left + right);
                    if (peaks.Count > 0 && i - peaks[peaks.Count - 1] < distance)
                    {
                        // The current peak is within the distance of the previous
                        // If the current peak has a higher prominence, use this one and throw away the previous
                        // Otherwise, discard this peak
                        if (prominence[prominence.Count - 1] < prom)
                        {
                            peaks[peaks.Count - 1] = i;
                            prominence[prominence.Count - 1] = prom;
                        }
                    }
                    else
                    {
                        // Current peak is outside the distance of the previous or
                        // there is no previous peak, add this one
                        peaks.Add(i);
                        prominence.Add(prom);
                    }
                }
            }

            if (negative)
            {
                if (left > center && right > center)
                {
                    double prom = left + right - center * 2;
                    if (peaks.Count > 0 && (i - peaks[peaks.Count - 1]) < distance)
                    {
                        // The current peak is within the distance of the previous
                        // If the current peak has a higher prominence, use this one and throw away the previous
                        // Otherwise, discard this peak
                        if (prominence[prominence.Count - 1] < prom)
                        {
                            peaks[peaks.Count - 1] = i;
                            prominence[prominence.Count - 1] = prom;
                        }
                    }
                    else
                    {
                        // Current peak is outside the distance of the previous or
                        // there is no previous peak, add this one
                        peaks.Add(i);
                        prominence.Add(prom);
                    }
                }
            }
        }

        /// <summary>
        /// Estimates how many beams span one pipe diameter at the peak's range. The mean of the
        /// angle steps above 0.001 gives the beam spacing, so diameter 0.5 at range 10 with 0.01
        /// rad steps gives about 5. The last entry of subAngles stays 0 and drops out at that
        /// threshold. When no step exceeds it, 10 is returned.
        /// </summary>
        int GetPointsOnPipe(int peak, Scan scan)
        {
            double[] subAngles = new double[width * 2];
            for (int i = 0; i < subAngles.Length - 1; i++)
            {
                subAngles[i] = Math.Abs(scan.angles[peak - width + i + 1] - scan.angles[peak - width + i]);
            }
            double angleDelta = 0;
            int nonZeroAngleDeltas = 0;
            for (int i = 0; i < subAngles.Length; i++)
            {
                if (subAngles[i] > 0.001)
                {
                    angleDelta += subAngles[i];
                    nonZeroAngleDeltas++;
                }
            }
            if (nonZeroAngleDeltas == 0)
            {
                return 10;
            }
            angleDelta /= nonZeroAngleDeltas;
            double range = scan.ranges[peak];
            return (int)(pipe / (range * Math.Tan(angleDelta)));
        }

        /// <summary>
        /// Only dips in z are searched for, and peaks closer than width samples are merged into the
        /// most prominent one.
        /// </summary>
        public void Update(Scan scan, out double dx, out double dz, out double radius, out double residual, out int topIndex)
        {
            int[] peaks = FindPeaks(scan.z, distance: width, positive: false, negative: true);

            int zLen = scan.z.Length;

            List<double[]> fittedCircularArcs = new List<double[]> { };
            List<int> postPeaks = new List<int>();
            foreach (int peak in peaks)
            {
                // Skipping peaks within two windows of either end also keeps the beam indices read
                // by GetPointsOnPipe inside the array.
                if (peak < width * 2 || peak > zLen - width * 2)
                {
                    continue;
                }
                int width_extension = GetPointsOnPipe(peak, scan) / 2;
                scan.GetRange(peak, pipe_radius, out double[] xyPick, out double[] zPick, out double[] xyEdge, out double[] zEdge);

                if (xyPick.Length == 0 || zPick.Length == 0 || zEdge.Length == 0)
                {
                    continue;
                }

                // The picked points must average at least a fifth of the diameter lower in z than
                // the edge points. With diameter 0.5, a deltaZ of -0.05 is rejected and one of
                // -0.15 is kept.
                double deltaZ = zPick.Average() - zEdge.Average();
                if (deltaZ > pipe_response)
                {
                    continue;
                }

                if (xyPick.Length <= 1)
                {
                    continue;
                }

                List<EVector2D> points = new List<EVector2D>();
                for (int i = 0; i < xyPick.Length; i++)
                {
                    points.Add(new EVector2D { x = xyPick[i], y = zPick[i] });
                }

                // The Levenberg-Marquardt fit starts from half the nominal radius. It returns the
                // centre in x and y and the radius in z, with the residual through residual_l.
                double r = pipe_radius / 2;
                double residual_l = 0;
                EVector3D fittedCircularArc = ECircle.GetCircleLevenbergMarquardt(points, r, ref residual_l);
                double[] fittedCircularArcVal = { fittedCircularArc.x, fittedCircularArc.y };
                radius = fittedCircularArc.z;

                if (radius < pipeRadiusMax && radius > pipeRadiusMin && residual_l < residualMax)
                {
                    // Datum points for final orientation.
                    double[] datum_point = { fittedCircularArcVal[0], fittedCircularArcVal[1], radius, residual_l };
                    // Each accepted fit is stored as centre x, centre z, radius and residual, at
                    // the same list position as its peak in postPeaks, so minI indexes both lists.
                    fittedCircularArcs.Add(datum_point);

                    postPeaks.Add(peak);
                }
            }
            // When no candidate is accepted, the outputs stay 0 and topIndex stays -1.
            dx = 0;
            dz = 0;
            radius = 0;
            residual = 0;
            topIndex = -1;
            if (fittedCircularArcs.Count > 0)
            {
                // The accepted fit with the smallest residual wins; on a tie the earliest is kept.
                int minI = 0;
                for (int i = 1; i < fittedCircularArcs.Count; i++)
                {
                    if (fittedCircularArcs[i][3] < fittedCircularArcs[minI][3])
                    {
                        minI = i;
                    }
                }
                int peakIdx = -1;

                // With useCenterForTop, the top is the fitted centre moved one radius (fitted or
                // nominal) toward smaller z, and topIndex stays -1.
                if (useCenterForTop)
                {
                    dx = fittedCircularArcs[minI][0];
                    if (useFittedRadius)
                    {
                        dz = fittedCircularArcs[minI][1] - fittedCircularArcs[minI][2];
                    }
                    else
                    {
                        dz = fittedCircularArcs[minI][1] - pipe_radius;
                    }
                }
                else
                {
                    // Otherwise the winning peak goes into the ring buffer. With more than two
                    // non-zero entries their median beam is used, otherwise the current peak, and
                    // dx and dz are that beam's scan position.
                    fltr[idx] = postPeaks[minI];

                    List<int> peakList = new List<int>();
                    for (int i = 0; i < fltr.Length; i++)
                    {
                        if (fltr[i] != 0)
                        {
                            peakList.Add(fltr[i]);
                        }
                    }

                    if (peakList.Count > 2)
                    {
                        peakList.Sort();
                        peakIdx = peakList[peakList.Count / 2];
                    }
                    else
                    {
                        peakIdx = postPeaks[minI];
                    }

                    double[] XZ = scan.GetDXDZ(peakIdx);
                    dx = XZ[0];
                    dz = XZ[1];
                }
                radius = fittedCircularArcs[minI][2];
                residual = fittedCircularArcs[minI][3];
                topIndex = peakIdx;
            }
            else
            {
                // A scan without an accepted fit stores 0, so it drops out of later medians.
                fltr[idx] = 0;
            }

            // idx advances after every call, with or without a fit, and wraps at fltr_size.
            idx++;
            if (idx >= fltr_size)
            {
                idx = 0;
            }
        }
    }
}
