/*
 * Scores how evenly the transponders within range surround a point. The bearings from the point to
 * each in-range transponder are sorted, and each gap between neighbouring bearings adds the area
 * of a unit-radius triangle spanning that gap. The summed area over π, times 100, is the share of
 * the unit circle's area that is covered, so well-spread transponders score high and one-sided
 * ones score low.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace Alvetro.Utils
{
    public class GSUPCalculator
    {
        public interface ITransponderList
        {
            int getCount();
            void getTransponderPosition(int i, out Double e_cm, out Double n_cm);
        }

        private ITransponderList transponders;
        private int count;
        private double range_cm_squared;
        private List<double> angles;

        /// <summary>
        /// The transponder count is read once here, so getValue only visits the first count entries
        /// even if the list changes later. The range is squared in centimetres so it can be
        /// compared with squared distances without taking a square root.
        /// </summary>
        public GSUPCalculator(ITransponderList transponders, double range_m) {
            this.transponders = transponders;
            this.count = transponders.getCount();
            this.range_cm_squared = range_m * 100 * range_m * 100;
            this.angles = new List<double>(count);
        }


        /// <summary>
        /// Example: four transponders in range at bearings 0, 90, 180 and 270 give four 90-degree
        /// gaps of area 0.5 each, a total of 2, and 2 / π × 100 ≈ 63.66. A single transponder gives
        /// one 360-degree gap and so scores 0.
        /// </summary>
        public double getValue(long e, long n)
        {
            angles.Clear();

            int include_count = 0;
            for (int i = 0; i < count; i++)
            {
                double e_cm, n_cm;
                transponders.getTransponderPosition(i, out e_cm, out n_cm);
                var de = e_cm - e;
                var dn = n_cm - n;
                EVector2D v = new EVector2D(de, dn);

                // Only transponders within range are kept, so those beyond it fill no gap.
                if(v.SquaredLength<range_cm_squared)
                {
                    angles.Add(v.anglexDEG());
                    include_count++;
                }
            }

            if (include_count == 0)
                return 0.0;

            angles.Sort();

            double area = 0.0;
            for (int i = 0; i < angles.Count; i++)
            {
                var delta = 0.0;
                // The first gap wraps around from the largest bearing to the smallest, adding 360
                // so that all gaps together make a full turn.
                if (i == 0)
                    delta = angles[0] - angles[angles.Count - 1] + 360.0;
                else
                    delta = angles[i] - angles[i - 1];
                area += getArea(delta);
            }
            var PI = Math.PI;
            var value = (area / PI);
            return 100*value;
        }

        private double getArea(double da)
        {
            // Gaps wider than 180 degrees add nothing, and at exactly 180 degrees the sine below
            // is zero, so two opposite transponders score 0.
            if (da > 180)
                return 0.0;
            var r = 1.0;
            // z is the triangle's height and h its base, cos(da/2) and 2·sin(da/2), so the result
            // equals sin(da)/2; a 90-degree gap gives 0.5.
            var z = Math.Cos(da * (Math.PI / 180) * 0.5) * r;
            var h = Math.Sqrt(r * r - z * z) * 2;
            return z * h * 0.5;
        }
    }
}
