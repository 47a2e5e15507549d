/*
 * Converts a range in metres to a fractional ring number and back, either with rings of fixed
 * width or with rings whose radii grow geometrically; in each finder the two methods are inverses
 * of each other.
 */
using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Indexers;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    public class LinearRingFinder : IRingFinder
    {
        public double ringsize_m = 0.15;
        public LinearRingFinder(double ringsize_m)
        {
            this.ringsize_m = ringsize_m;
        }
        public double range2ring(double range_m)
        {
            // Rings of equal width: with ringsize_m 0.15, a range of 0.3 m is ring 2.
            return range_m / ringsize_m;
        }
        public double ring2range_m(double y)
        {
            return y * ringsize_m;
        }
    }

    public class SquareBucketsRingFinder : IRingFinder
    {
        private readonly double bucketw_rad;
        private readonly double radius_of_first_ring;
        public SquareBucketsRingFinder(int points_per_ring, double radius_of_first_ring)
        {
            // Angular width w of one bucket in radians; each ring's radius is (1 + w) times the
            // previous one, so at radius r a bucket's radial step r·w equals its arc length r·w.
            bucketw_rad = 2*Math.PI / (double)points_per_ring;
            this.radius_of_first_ring = radius_of_first_ring;
        }

        public double ring2range_m(double ring)
        {
            // Ring 0 lies at radius_of_first_ring and ring 1 at radius_of_first_ring·(1 + w);
            // fractional rings fall on the same curve.
            return radius_of_first_ring * Math.Pow(bucketw_rad + 1, ring);
        }

        public double range2ring(double range_m)
        {
            // Logarithmic inverse of ring2range_m; ranges below radius_of_first_ring give negative
            // ring numbers.
            return (Math.Log(range_m / radius_of_first_ring) / Math.Log(bucketw_rad + 1));
        }
    }

    public class LinearRangerQuickTest
    {
        /// <summary>
        /// Returns true only when 0.3 m maps to exactly ring 2.0 and back to exactly 0.3 under
        /// exact double comparison.
        /// </summary>
        public static bool aa()
        {
            LinearRingFinder ring = new LinearRingFinder(0.15);
            double y = ring.range2ring(0.3);
            double r = ring.ring2range_m(y);
            bool c1 = y == 2.0;
            bool c2 = r == 0.3;
            return c1 && c2;
        }
    }
}
