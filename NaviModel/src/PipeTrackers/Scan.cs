/*
 * Holds one scan as beam angles and ranges, with each beam projected to xy = sin(angle)·range and
 * z = cos(angle)·range, optionally after median-filtering the ranges. BathyPipeTracker reads z and
 * angles for its peak search, gets the beams around a peak from GetRange and gets one beam's
 * position from GetDXDZ.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.PipeTrackers
{
    class Scan
    {
        int timestamp;
        int beam_num;
        double[] xy;
        public double[] z;
        public double[] angles;
        public double[] ranges;

        /// <summary>
        /// xy and z are sized by beam_num but filled for angles.Length beams, so beam_num must be
        /// at least that length. Angle 0 with range 10 gives xy 0 and z 10; angle 0.5 rad gives xy
        /// ≈ 4.79 and z ≈ 8.78.
        /// </summary>
        public Scan(int timestamp, int beam_num, double[] angles, double[] ranges, bool median = true)
        {
            this.timestamp = timestamp;
            this.beam_num = beam_num;
            this.angles = angles;
            if (median)
            {
                this.ranges = MedianFilter(ranges, 3);
            }
            else
            {
                this.ranges = ranges;
            }
            xy = new double[beam_num];
            z = new double[beam_num];
            // Positions use the filtered ranges when median is true.
            for (int i = 0; i < angles.Length; i++)
            {
                xy[i] = Math.Sin(angles[i]) * this.ranges[i];
                z[i] = Math.Cos(angles[i]) * this.ranges[i];
            }
        }

        /// <summary>
        /// Precomputed positions are taken as given, without filtering.
        /// </summary>
        public Scan(int timestamp, int beam_num, double[] angles, double[] ranges, double[] dxy, double[] dz)
        {
            this.timestamp = timestamp;
            this.beam_num = beam_num;
            this.angles = angles;
            this.ranges = ranges;
            this.xy = dxy;
            this.z = dz;
        }

        /// <summary>
        /// Each inner value becomes the median of itself and its two neighbours, while the first
        /// and last values are copied unchanged. A run 5, 100, 6 turns the 100 into 6.
        /// </summary>
        double[] MedianFilter(double[] array, int kernelSize = 3)
        {
            double[] result = new double[array.Length];
            List<double> buffer = new List<double>(new double[kernelSize]);
            int i = 0;
            int mid = kernelSize / 2;

            result[i] = array[i];

            for (i = 1; i < array.Length - 1; i++)
            {
                for (int j = 0; j < kernelSize; j++)
                {
                    buffer[j] = array[i + j - mid];
                }
                List<double> sortedBuffer = new List<double>(buffer);
                sortedBuffer.Sort();
                result[i] = sortedBuffer[mid];
            }

            result[i] = array[i];

            return result;
        }

        /// <summary>
        /// Returns a new two-element array holding the beam's xy and z.
        /// </summary>
        public double[] GetDXDZ(int idx)
        {
            double[] XZ = { xy[idx], z[idx] };
            return XZ;
        }

        /// <summary>
        /// Selects beams by how far their angle lies from the mid beam's angle. picks keeps the
        /// beams whose difference is below div, and edges is a second selection built from the same
        /// differences. Both selections come back as xy and z arrays in beam order, and as empty
        /// arrays when nothing matches.
        /// </summary>
        public void GetRange(int mid, double width, out double[] xyPick, out double[] zPick, 
            out double[] xyEdge, out double[] zEdge)
        {
            double[] deltas = new double[angles.Length];
            for (int i = 0; i < angles.Length; i++)
            {
                deltas[i] = Math.Abs(angles[i] - angles[mid]);
            }
            // div scales the mid angle by width over the mid beam's sin(angle)·range. Width 0.25,
            // mid angle 0.2 and range 10 give length ≈ 1.99, radian ≈ 0.126 and div ≈ 0.025 rad.
            double length = Math.Sin(angles[mid]) * ranges[mid];
            double radian = width / length;
            double div = angles[mid] * radian;

            bool[] picks = new bool[angles.Length];
            for (int i = 0; i < angles.Length; i++)
            {
                picks[i] = deltas[i] < div;
            }

            bool[] edges = new bool[angles.Length];
            for (int i = 0; i < angles.Length; i++)
            {
                edges[i] = (deltas[i] > div) == (deltas[i] < div * 2);
            }

            List<double> xyPickBuf = new List<double>();
            List<double> zPickBuf = new List<double>();

            List<double> xyEdgeBuf = new List<double>();
            List<double> zEdgeBuf = new List<double>();

            for (int i = 0; i < picks.Length; i++)
            {
                if (picks[i])
                {
                    xyPickBuf.Add(xy[i]);
                    zPickBuf.Add(z[i]);
                }
            }

            for (int i = 0; i < edges.Length; i++)
            {
                if (edges[i])
                {
                    xyEdgeBuf.Add(xy[i]);
                    zEdgeBuf.Add(z[i]);
                }
            }

            xyPick = xyPickBuf.ToArray();
            zPick = zPickBuf.ToArray();
            xyEdge = xyEdgeBuf.ToArray();
            zEdge = zEdgeBuf.ToArray();
        }
    }
}
