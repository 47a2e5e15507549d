/*
 * Double helpers that pass validity checks and heading conversion on to the geometry classes,
 * round values, and compare numbers at a resolution of one millionth.
 */
using Alvetro.Common.MGeometry;
using System;

namespace Alvetro.Utils
{
    public static partial class DoubleExtensions
    {
        public static bool isValid(this double m)
        {
            return Geometry.isValidDouble(m);
        }

        public static double RoundTo(this double d,int n)
        {
            return Math.Round(d,n);
        }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 counts as roughly 2 and 3.5 counts
        /// as roughly 4.
        /// </summary>
        public static bool isRoughly(this double d,int n)
        {
            return Math.Round(d) == n;
        }

        public static double toHeading(this double m)
        {
            return LocalGeometry.toHeading(m);
        }

        /// <summary>
        /// Both sides are scaled by 1e6 and cut toward zero, which hides differences below about
        /// 1e-6. For example, 1.0000004 and 1.0 both become 1000000, so gt returns false. Only m is
        /// checked for validity, and lt works the same way.
        /// </summary>
        public static bool gt(this double m, double n)
        {
            if (!isValid(m))
                return false;

            long a = (long)(m * 1000000.0);
            long b = (long)(n * 1000000.0);
            return a > b;
        }
        public static bool lt(this double m,double n)
        {
            if (!isValid(m))
                return false;
            long a = (long)(m*1000000.0);
            long b = (long)(n*1000000.0);
            return a < b;
        }
    }
}
