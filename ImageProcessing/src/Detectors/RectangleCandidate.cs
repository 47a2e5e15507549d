/*
 * Holds three or four corner peaks that form one rectangle candidate, and scores it. Construction
 * computes scale spread, aspect ratio and mean amplitude from the corners as given. It then
 * completes a three-corner set with a fourth corner, sorts the corners by Y then X, and assigns
 * them to the Red, Blue2, Blue1 and Green roles in that order. Score sums these terms with
 * ScoreUnion, which stays zero until calculateUnionScore counts other peaks inside the candidate.
 * Candidates compare equal when they share at least three corner positions.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using ImageProcessing.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageProcessing.Detectors
{
    public class RectangleCandidate
    {
        public List<PeakDetection> points { get; private set; }       // Corners

        #region Scores

        public double MeanScale { get; private set; }                 // Candidate Scale (Mean)
        public double MeanAmplitude { get; private set; }             // Candidate Amplitude
        public double ScoreScale { get; private set; }                // Score - Corner Scale Consistency
        /// <summary>
        /// Per-corner share of the score passed in, set once in the constructor; a three-corner
        /// candidate divides by 3 even though it later gains a fourth corner.
        /// </summary>
        public double ScoreDetection { get; }               // Score - amplitude of all corners
        public double ScoreSquarity { get; private set; }             // Score - aspect ratio of the detection
        public double ScoreUnion { get; private set; }                // Score - Corners that lie in the square formed by candidate points
        public double ScoreAmplitude { get; private set; }            // Score - Mean of the amplitude of all corners

        /// <summary>
        /// ScoreScale 0.2, ScoreDetection 5, ScoreSquarity 0.9, ScoreUnion 1 and ScoreAmplitude 50
        /// give 0.2 + 5 + 3 + 10 + 2 = 20.2.
        /// </summary>
        public double Score
        {
            get => ScoreScale + ScoreDetection + (1 - ScoreSquarity) * 30 + ScoreUnion * 10 + (1 / ScoreAmplitude) * 100;                    // Evaluation Score Function
        }

        #endregion

        #region Static Corner Variables

        public PeakDetection Red { get; private set; } = null;
        public PeakDetection Blue1 { get; private set; } = null;
        public PeakDetection Blue2 { get; private set; } = null;
        public PeakDetection Green { get; private set; } = null;

        #endregion

        public RectangleCandidate(PeakDetection A, PeakDetection B, PeakDetection C, PeakDetection D, double scoreDetection)
        {
            points = new List<PeakDetection> { A, B, C, D };
            ScoreDetection = scoreDetection / 4;
            Initialize();
        }
        public RectangleCandidate(PeakDetection A, PeakDetection B, PeakDetection C, double scoreDetection)
        {
            points = new List<PeakDetection> { A, B, C };
            ScoreDetection = scoreDetection / 3;
            Initialize();
        }

        public RectangleCandidate(List<PeakDetection> detections, double scoreDetection)
        {
            points = new List<PeakDetection>(detections);
            ScoreDetection = scoreDetection / points.Count;
            Initialize();
        }

        #region Public Methods

        /// <summary>
        /// Adds one to ScoreUnion for each detection that isn't one of this candidate's corners and
        /// whose offset from corner 0 projects onto both edges, to corners 1 and 2, within their
        /// lengths, so it lies in the parallelogram they span. With edges (10,0) and (0,10), a peak
        /// at (5,5) has both projections at 50 ≤ 100 and counts. Repeated calls keep adding.
        /// </summary>
        public void calculateUnionScore(List<PeakDetection> detections)
        {
            EVector2D p1 = points.ElementAt(1).Point - points.ElementAt(0).Point;
            EVector2D p2 = points.ElementAt(2).Point - points.ElementAt(0).Point;
            double p1p1 = p1.dot(p1);
            double p2p2 = p2.dot(p2);
            foreach (var p in detections)
            {
                if (!points.Contains(p))
                {
                    EVector2D p3 = p.Point - points[0].Point;
                    double p3p1 = p3.dot(p1);
                    if (p3p1 > p1p1 || p3p1 < 0)
                        continue;

                    double p3p2 = p3.dot(p2);
                    if (p3p2 > p2p2 || p3p2 < 0)
                        continue;

                    ScoreUnion++;
                }
            }
        }

        /// <summary>
        /// Corners (1,2) and (3,4) give np.array([[1,2],[3,4],]).
        /// </summary>
        public string GetNumpyString()
        {
            return points.Aggregate("np.array([", (current, p) => current + string.Format("[{0},{1}],", p.X, p.Y)) + "])";
        }

        public string GetScoreString()
        {
            return $"sScale: {ScoreScale} | sDetection: {ScoreDetection} | sSquarity: {ScoreSquarity} | sUnion: {ScoreUnion} | sAmplitude {ScoreAmplitude} | Total: {Score}";
        }

        /// <summary>
        /// Takes the corner farthest from the first as its diagonal opposite and returns the
        /// midpoint: (0,0) and (10,6) give (5,3). AddDetection feeds this to the filter.
        /// </summary>
        public EVector2D Center()
        {
            EVector2D p1 = points.First().Point;
            EVector2D p2 = points.Skip(1).MaxBy(x => x.Point.Distance(p1)).Point;

            EVector2D dir = (p2 - p1);

            return p1 + dir * 0.5;
        }

        /// <summary>
        /// Uses the vector from corner 2 to corner 0: atan(dx/−dy), plus π/2 when dy is negative,
        /// otherwise plus π when dx is negative. A delta of (1,−1) gives π/4 + π/2 = 3π/4.
        /// </summary>
        public double Angle()
        {
            EVector2D delta = points.ElementAt(0).Point - points.ElementAt(2).Point;

            double angle = Math.Atan(delta.x / -delta.y);

            if (delta.y < 0)
                angle += Math.PI / 2;
            else if (delta.x < 0)
                angle += Math.PI;

            return angle;
        }

        #endregion

        /// <summary>
        /// Order matters: the three scores use the corners as passed in, before
        /// ReconstructRemainder adds a fourth corner and re-sorts, and Associate needs that sorted
        /// list of four.
        /// </summary>
        private void Initialize()
        {
            ScoreScale = ScaleStandardDeviation();
            ScoreSquarity = AspectRatio();
            ScoreAmplitude = AmplitudeMean();
            MeanAmplitude = ScoreAmplitude;
            ReconstructRemainder();
            Associate();
        }

        /// <summary>
        /// Population standard deviation of the corner scales; it also sets MeanScale. Scales 1, 2
        /// and 3 give a mean of 2 and about 0.816.
        /// </summary>
        private double ScaleStandardDeviation()
        {
            MeanScale = points.Sum(x => x.Scale) / points.Count;
            return Math.Sqrt(points.Sum(x => Math.Pow(x.Scale - MeanScale, 2)) / points.Count);
        }

        /// <summary>
        /// Shorter over longer of the edges from corner 0 to corners 1 and 2, so 1 means equal
        /// lengths; lengths 10 and 8 give 0.8.
        /// </summary>
        private double AspectRatio()
        {
            double a = (points[0].Point - points[1].Point).Length;
            double b = (points[0].Point - points[2].Point).Length;

            return a > b ? b / a : a / b;
        }

        private double AmplitudeMean()
        {
            return points.Sum(x => x.Amplitude) / points.Count;
        }

        /// <summary>
        /// Completes a three-corner set as a parallelogram: the new corner is corner 1 + corner 2 −
        /// corner 0, so (0,0), (10,0) and (0,8) give (10,8), truncated to ints and given the
        /// largest existing scale.
        /// </summary>
        private void ReconstructRemainder()
        {
            if (points.Count == 4)
                return;

            EVector2D R = points[1].Point + (points[2].Point - points[0].Point);
            var scale = points.Max(x => x.Scale);
            points.Add(new PeakDetection((int)R.x, (int)R.y, 0, scale, -1));

            Rearrange();
        }

        private void Rearrange()
        {
            points = points.OrderBy(i => i.Y).ThenBy(i => i.X).ToList();
        }

        /// <summary>
        /// Roles follow position in the sorted list only: corners (10,8), (0,0), (10,0), (0,8) sort
        /// to (0,0), (10,0), (0,8), (10,8), making Red (0,0), Blue2 (10,0), Blue1 (0,8) and Green
        /// (10,8).
        /// </summary>
        private void Associate()
        {
            Red = points[0];
            Blue1 = points[2];
            Blue2 = points[1];
            Green = points[3];
        }

        /// <summary>
        /// Returns the non-null corners in the order Red, Blue1, Blue2, Green.
        /// </summary>
        public List<PeakDetection> GetValidList()
        {
            List<PeakDetection> l = new List<PeakDetection>();

            if (Red != null)
                l.Add(Red);

            if (Blue1 != null)
                l.Add(Blue1);

            if (Blue2 != null)
                l.Add(Blue2);

            if (Green != null)
                l.Add(Green);

            return l;
        }
        /// <summary>
        /// Channel 0 gives Red, 1 gives Green and 2 gives both blue corners; other values and null
        /// corners yield nothing. These indices match DetectionController's per-channel flags.
        /// </summary>
        public List<PeakDetection> GetChannelList(int channel)
        {
            List<PeakDetection> l = new List<PeakDetection>();

            switch (channel)
            {
                case 0:
                    l.Add(Red);
                    break;

                case 1:
                    l.Add(Green);
                    break;

                case 2:
                    l.Add(Blue1);
                    l.Add(Blue2);
                    break;

                default:
                    // Invalid Channel
                    break;

            }

            l.RemoveAll(x => x == null);

            return l;
        }

        #region Equality

        /// <summary>
        /// Equality ignores scores and corner order. It counts this candidate's corners whose
        /// position matches any corner of the other, so candidates sharing three corners but
        /// differing in a reconstructed fourth are equal. The exact-type check excludes subclasses.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj.GetType() != typeof(RectangleCandidate))
                return false;

            RectangleCandidate r2 = (RectangleCandidate)obj;

            var common = points.Count(p => r2.points.Any(pobj => p.Point == pobj.Point));

            return common >= 3;
        }

        /// <summary>
        /// Equal candidates need share only three corners in any order, so no corner can feed the
        /// hash; all candidates hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return typeof(RectangleCandidate).GetHashCode();
        }
        #endregion

    }
}
