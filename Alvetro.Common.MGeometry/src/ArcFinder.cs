/*
 * Finds the longest run of consecutive points, starting at a given index, that lies on a circle.
 * getCircleArcAt widens the window one entry at a time and asks getcircleq for an arc each time.
 * getcircleq first has getHealthyArcRange drop nulls and repeated points and reject uneven
 * spacing. It then fits a circle, checks every point against the radius, and derives the start,
 * stop and turning direction. Arc holds the result as an immutable centre, two end points and a
 * direction flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{

    public class ArcFinder
    {
        /// <summary>
        /// Fewest distinct points a window must keep to count as an arc; it is also the first
        /// window size tried.
        /// </summary>
        const int MINCOUNT = 4;

        public static Arc getCircleArcAt(List<EVector3D> v, int index, out int num)
        {
            num = 0;
            Arc res = null;
            // Stops at the first window that fails, so a larger window that might fit again is
            // never tried. num counts raw list entries, including skipped nulls and duplicates. If
            // index is negative or fewer than four entries follow it, the result is null with num
            // 0.
            for (int i = MINCOUNT; i <= v.Count; i++)
            {
                var arc = getcircleq(v, index, i);
                if(arc == null)
                {
                    break;
                }
                res = arc;
                num = i;
            }
            return res;
        }

        private static Arc getcircleq(List<EVector3D> points, int index, int num)
        {
            List<EVector3D> vals = getHealthyArcRange(points, index, num);
            if (vals == null)
            {
                return null;
            }
            var cc = Geometry.bestFitCircle(vals);
            if (cc == null)
            {
                return null;
            }
            EVector2D center = new EVector2D(cc.x, cc.y);

            { // angle check checking 
                EVector2D c1 = vals.First().to2D() - center;
                EVector2D c2 = vals.Last().to2D() - center;
                // Rejects fits whose first and last points sit at almost the same angle from the
                // centre (under 0.1 as given by angleDEG).
                var ad = c1.angleDEG(c2);
                if (ad < 0.1)
                {
                    return null;
                }
            }
            foreach (var v in vals)
            {
                // Every point must lie within 0.001 percent of the radius; for r = 100, its
                // distance must be between 99.999 and 100.001.
                var d = center.Distance(v)/cc.r;
                if (d > 1.00001)
                {
                    return null;
                }
                if (d < 0.99999)
                {
                    return null;
                }
            }
            EVector2D arcStart = new EVector2D(vals[0]);
            EVector2D arcm = new EVector2D(vals[1]) - arcStart;
            EVector2D mc = center - arcStart;
            // The flag comes from the sign of the first chord's unit direction dotted with the
            // start-to-centre vector, and is passed as Arc's cw argument.
            bool ccw = arcm.hat().dot(mc) < 0d;
            EVector2D arcStop = new EVector2D(vals.Last());
            return new Arc(center, arcStart, arcStop, ccw);
        }


        private static List<EVector3D> getHealthyArcRange(List<EVector3D> v, int index, int num)
        {

            int beg = index;
            int end = index + num;
            if (beg < 0)
            {
                return null;
            }
            if (end > v.Count)
            {
                return null;
            }
            List<EVector3D> res = new List<EVector3D>(num);
            double min = double.MaxValue;
            double max = double.MinValue;
            for (int i = beg; i < end; i++)
            {
                var vi = v[i];
                if (vi == null)
                {
                    continue;
                }
                if (res.Count > 0)
                {
                    var distance = res.Last().Distance(vi);
                    // Spacing is measured between consecutive kept points, so exact repeats are
                    // dropped here and can never make min zero.
                    if (distance == 0d)
                    { // skip double points 
                        continue;
                    }
                    if (distance < min)
                    {
                        min = distance;
                    }
                    if (distance > max)
                    {
                        max = distance;
                    }
                }
                res.Add(vi);
            }
            if (res.Count < MINCOUNT)
            {
                return null;
            }
            
            // Spacing must be roughly even: gaps of 1.0, 1.5 and 2.5 give a ratio of 2.5 and
            // reject the window. With at least four kept points there are three gaps, so min is
            // set and positive.
            if (max / min > 2d)
            {
                return null;
            }

            return res;
        }


    }
    public class Arc
    {
        public readonly EVector2D beg;
        public readonly EVector2D end;
        public readonly EVector2D center;
        public readonly bool cw;
        public Arc(EVector2D center, EVector2D beg, EVector2D end, bool cw)
        {
            this.center = center;
            this.beg = beg;
            this.end =  end;
            this.cw = cw;
        }
        /// <summary>
        /// Averages the distances from the centre to the two end points, since these may differ
        /// slightly.
        /// </summary>
        public double radius { get {


                double r1 = center.Distance(beg);
                double r2 = center.Distance(end);
                return (r1 + r2) * 0.5;
            } }

        public bool ccw { get { return !cw; } }

        public bool isMinor { get {return !isMajor;  } }

        public bool isMajor
        {
            get
            {
                var cb = beg - center;
                var cm = end - center;
                // angleCheck is true when the end radius lies within 90 degrees of the start
                // radius; the direction flag decides whether that means major or minor.
                var angleCheck = cb.hat().dot(cm) > 0d;
                if (cw)
                {
                    return angleCheck;
                }
                return !angleCheck;
            }
        }
        
        
    }
}
