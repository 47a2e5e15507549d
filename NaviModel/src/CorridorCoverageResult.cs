/*
 * Holds a coverage graph of (KP, percent) samples with left, centre and right edge polylines that
 * share the graph's indices, and turns them into a text summary. getAnalysis reports the share of
 * samples that meet several coverage levels and the longest stretches below a few thresholds.
 * TrimToData drops leading and trailing samples with zero coverage and indexes all four lists with
 * the same index, so they must keep equal lengths.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel
{
    class CorridorCoverageResult
    {
        /// <summary>
        /// Taken from the first and last samples rather than a true minimum and maximum, and 0 when
        /// there are no samples.
        /// </summary>
        public double kpmin { get { if (graph.Count == 0) return 0; return this.graph.First().x; } }

        public double kpmax { get { if (graph.Count == 0) return 0; return this.graph.Last().x; } }

        public List<EVector2D> graph = new List<EVector2D>();
        public EPolyline3D polyline_left = new EPolyline3D();
        public EPolyline3D polyline_center = new EPolyline3D();
        public EPolyline3D polyline_right = new EPolyline3D();

        public CorridorCoverageResult() { }

        public CorridorCoverageResult(List<EVector2D> g, List<EVector3D> left, List<EVector3D> center, List<EVector3D> right)
        {
            this.graph = g;
            this.polyline_left = new EPolyline3D(left, 1);
            this.polyline_center = new EPolyline3D(center, 1);
            this.polyline_right = new EPolyline3D(right, 1);
        }

        public double getPercentAbove(double coverage)
        {
            if (graph.Count == 0) return 0;
            int num = 0;
            for (int i = 0; i < graph.Count; i++) if (graph[i].y >= coverage) num++;
            // Share of samples at or above the level: 3 of 4 samples gives 75.
            return 100.0 * num / graph.Count;
        }

        /// <summary>
        /// Extremes start at MaxValue and MinValue, so the first add sets both. length_m multiplies
        /// by 1000, treating KP as kilometres: 1.200 to 1.250 gives 50 m, and a range with a single
        /// sample has length 0.
        /// </summary>
        public class kprange
        {
            public double kpmin = double.MaxValue;
            public double kpmax = double.MinValue;

            public double kpcenter { get { return (kpmin + kpmax) * 0.5; } }
            public double length_m { get { return (kpmax - kpmin) * 1000; } }

            public void add(double kp)
            {
                if (kp < kpmin) kpmin = kp;
                if (kp > kpmax) kpmax = kp;
            }
        }

        /// <summary>
        /// Each unbroken run of samples below the threshold becomes one range, and the ranges are
        /// returned longest first. With y = 100, 40, 30, 100, 20 and a threshold of 50, samples 1
        /// to 2 form one range and sample 4 forms another.
        /// </summary>
        public List<kprange> getRangesBelow(double percentage)
        {
            var res = new List<kprange>();
            kprange kp = null;
            for (int i = 0; i < graph.Count; i++)
            {
                if (graph[i].y < percentage)
                {
                    if (kp == null)
                    {
                        kp = new kprange();
                        res.Add(kp);
                    }
                    kp.add(graph[i].x);
                }
                else
                {
                    kp = null;
                }
            }
            return res.OrderByDescending(k =>k.length_m).ToList();
        }

        internal CorridorCoverageResult TrimToData()
        {
            int kStart = 0;
            // kStart becomes the first sample with any coverage, and kEnd the last.
            for (; kStart < graph.Count; kStart++) if (graph[kStart].y > 0) break;
            int kEnd = graph.Count - 1;
            for (; kEnd >= 0; kEnd--) if (graph[kEnd].y > 0) break;
            // When no sample has coverage the whole graph is kept; for an empty graph kEnd is -1
            // and the copy loop does nothing.
            if (kStart == graph.Count)
            {
                kStart = 0;
                kEnd = graph.Count - 1;
            }
            var left = new List<EVector3D>();
            var center = new List<EVector3D>();
            var right = new List<EVector3D>();
            var gg = new List<EVector2D>();
            var lefts = polyline_left.m_vPoints;
            var centers = polyline_center.m_vPoints;
            var rights = polyline_right.m_vPoints;
            var g = this.graph;
            for (int i = kStart; i <= kEnd; i++)
            {
                left.Add(lefts[i]);
                center.Add(centers[i]);
                right.Add(rights[i]);
                gg.Add(g[i]);
            }
            return new CorridorCoverageResult(gg, left, center, right);
        }

        internal string getAnalysis()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Coverage analysis for the range from " + EUtil.FormatWithKPUnit(kpmin) + " to " + EUtil.FormatWithKPUnit(kpmax));
            logFrac(100, sb);
            logFrac(99, sb);
            logFrac(98, sb);
            logFrac(95, sb);
            logFrac(90, sb);
            logFrac(80, sb);
            sb.AppendLine("Ranges of bad coverage");
            logRanges(95, sb);
            logRanges(80, sb);
            logRanges(50, sb);
            return sb.ToString();
        }

        private void logRanges(int percentage, StringBuilder q)
        {
            var sb = new StringBuilder();
            // Ranges of a single sample have zero length and are dropped, and the count printed
            // below is taken after that filter.
            var ranges = this.getRangesBelow(percentage).Where(k =>k.length_m > 0).ToList();
            for (int i = 0; i < ranges.Count; i++)
            {
                // At most four ranges are listed, then "..." marks the rest.
                if (i == 4)
                {
                    sb.Append("...");
                    break;
                }
                var range = ranges[i];
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(EUtil.FormatWithKPUnit(range.kpcenter) + " (" + EUtil.FormatWithXYUnit(range.length_m, true) + ")");
            }
            string log = "Ranges below " + percentage + "% coverage (" + ranges.Count +"): " + sb.ToString();
            q.AppendLine(log);
        }

        private void logFrac(int n, StringBuilder sb)
        {
            // Produces lines such as "97.5% of the range has 95% coverage".
            string log = this.getPercentAbove(n).ToString("F1") + "% of the range has " + n + "% coverage";
            sb.AppendLine(log);
        }
    }
}
