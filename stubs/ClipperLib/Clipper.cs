// Stand-in for ClipperLib, the integer polygon clipping library (Clipper 6 API) whose source was
// not shipped with 040. Only what 040 calls: IntPoint, the clip/poly/fill enums, and
// Clipper.AddPaths/Execute. The clipping itself is done by the Clipper2 package.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }
    }

    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }

    public enum PolyType { ptSubject, ptClip }

    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }

    public class Clipper
    {
        readonly Paths64 m_Subject = new Paths64();
        readonly Paths64 m_OpenSubject = new Paths64();
        readonly Paths64 m_Clip = new Paths64();

        /// <summary>
        /// Clipper 6 reads InitOptions to set ReverseSolution, StrictlySimple and
        /// PreserveCollinear, but this stub ignores the argument.
        /// </summary>
        public Clipper(int InitOptions = 0)
        {
        }

        public bool AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
        {
            bool added = false;
            foreach (List<IntPoint> pg in ppg)
            {
                Path64 path = new Path64(pg.Count);
                foreach (IntPoint p in pg)
                    path.Add(new Point64(p.X, p.Y));
                if (path.Count < (closed ? 3 : 2))
                    continue;
                // Clipper 6 throws when an open path is added as a clip path, but here such a path
                // simply joins the closed clip paths.
                if (polyType == PolyType.ptClip)
                    m_Clip.Add(path);
                else if (closed)
                    m_Subject.Add(path);
                else
                    m_OpenSubject.Add(path);
                added = true;
            }
            return added;
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution,
            PolyFillType subjFillType = PolyFillType.pftEvenOdd, PolyFillType clipFillType = PolyFillType.pftEvenOdd)
        {
            solution.Clear();
            Clipper64 c = new Clipper64();
            c.AddSubject(m_Subject);
            c.AddOpenSubject(m_OpenSubject);
            c.AddClip(m_Clip);
            Paths64 closed = new Paths64();
            Paths64 open = new Paths64();
            // Only the subject fill type reaches Clipper2, so clipFillType has no effect. Clipper
            // 6 throws here if open paths were added without a PolyTree, but this stub drops the
            // open results.
            if (!c.Execute(toClipType(clipType), toFillRule(subjFillType), closed, open))
                return false;
            foreach (Path64 path in closed)
            {
                List<IntPoint> pg = new List<IntPoint>(path.Count);
                foreach (Point64 p in path)
                    pg.Add(new IntPoint(p.X, p.Y));
                solution.Add(pg);
            }
            return true;
        }

        static Clipper2Lib.ClipType toClipType(ClipType ct)
        {
            switch (ct)
            {
                case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
                case ClipType.ctDifference: return Clipper2Lib.ClipType.Difference;
                case ClipType.ctXor: return Clipper2Lib.ClipType.Xor;
                default: return Clipper2Lib.ClipType.Intersection;
            }
        }

        static FillRule toFillRule(PolyFillType ft)
        {
            switch (ft)
            {
                case PolyFillType.pftNonZero: return FillRule.NonZero;
                case PolyFillType.pftPositive: return FillRule.Positive;
                case PolyFillType.pftNegative: return FillRule.Negative;
                default: return FillRule.EvenOdd;
            }
        }
    }
}
