/*
 * Builds one polyline from several point lists. compute copies the first non-empty list as the
 * chain. It then keeps taking the remaining list whose end lies nearest to either chain end,
 * attaches it there and drops it from the pool, until the pool is empty. Distance is squared x/y
 * distance with z ignored, and check only records the best candidate seen so far.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    /// <summary>The lines JoinLines chains together.</summary>
    public class DefaultLineCollection
    {
        public readonly List<List<EVector3D>> lines;

        public DefaultLineCollection(List<List<EVector3D>> lines)
        {
            this.lines = lines;
        }
    }

    /// <summary>
    /// Chains lines into one: starting with the first, the remaining line with the end nearest
    /// (horizontally) to either end of the chain is attached there, turned round when needed.
    /// </summary>
    public class JoinLines
    {
        private readonly DefaultLineCollection lc;

        public JoinLines(DefaultLineCollection lc)
        {
            this.lc = lc;
        }

        public List<EVector3D> compute()
        {
            var rest = new List<List<EVector3D>>();
            // Null and empty lists are dropped here, so l[0] and l[l.Count - 1] below always
            // exist; with nothing left the result is empty.
            foreach (var l in lc.lines) if (l != null && l.Count > 0) rest.Add(l);
            var chain = new List<EVector3D>();
            if (rest.Count == 0) return chain;
            chain.AddRange(rest[0]);
            rest.RemoveAt(0);
            while (rest.Count > 0)
            {
                int best = -1;
                bool atEnd = true, reverse = false;
                double bestd = double.MaxValue;
                for (int i = 0; i < rest.Count; i++)
                {
                    var l = rest[i];
                    // Four joins are tried per candidate: chain end to line start (append as is),
                    // chain end to line end (append reversed), chain start to line end (prepend as
                    // is) and chain start to line start (prepend reversed). For chain
                    // (0,0)-(10,0), line (12,0)-(20,0) scores d=4 and line (-5,0)-(-1,0) scores
                    // d=1, so the second is prepended first.
                    check(chain[chain.Count - 1], l[0], i, true, false, ref best, ref atEnd, ref reverse, ref bestd);
                    check(chain[chain.Count - 1], l[l.Count - 1], i, true, true, ref best, ref atEnd, ref reverse, ref bestd);
                    check(chain[0], l[l.Count - 1], i, false, false, ref best, ref atEnd, ref reverse, ref bestd);
                    check(chain[0], l[0], i, false, true, ref best, ref atEnd, ref reverse, ref bestd);
                }
                // Copied so that Reverse never changes the caller's list; the touching end points
                // of both lines are both kept.
                var line = new List<EVector3D>(rest[best]);
                rest.RemoveAt(best);
                if (reverse) line.Reverse();
                if (atEnd) chain.AddRange(line);
                else chain.InsertRange(0, line);
            }
            return chain;
        }

        private static void check(EVector3D a, EVector3D b, int i, bool end, bool rev, ref int best, ref bool atEnd, ref bool reverse, ref double bestd)
        {
            double dx = a.x - b.x, dy = a.y - b.y, d = dx * dx + dy * dy;
            // Strict less-than means that on equal distances the earlier line and the earlier join
            // win.
            if (d < bestd)
            {
                bestd = d;
                best = i;
                atEnd = end;
                reverse = rev;
            }
        }
    }
}
