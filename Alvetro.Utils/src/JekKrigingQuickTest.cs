/*
 * Two sanity checks for the exact kriging interpolator, built from small text drawings. buildGrid
 * turns each digit in a drawing into a sample point whose height is that digit. Each test builds
 * an EKrigingInterpolator from those points, asks for heights at grid positions with getz, and
 * returns true only if every checked value, rounded to six decimals, matches the expected number.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils
{
    /// <summary>
    /// Tests for the Kriging - Exact interpolator, just a sanit check level quick tests
    /// </summary>
    public class JekKrigingQuickTest
    {
        /// <summary>
        /// A test
        /// </summary>
        /// <returns>seems to work: 20180411 </returns>
        public static bool A()
        {
            string ss = @"
+
|
+   0       2
|
+---+---+---+---+---+
"; //<= interpolated values are 0,1,2
            // Samples from buildGrid are (1,1,0) and (3,1,2), so the checks ask for the two sample
            // points and the midpoint x=2 between them.
            EKrigingInterpolator i = new EKrigingInterpolator(buildGrid(ss), 1000 * 1000d);

            double z000 = i.getz(1, 1);
            double z001 = i.getz(2, 1);
            double z002 = i.getz(3, 1);

            // Rounding to six decimals lets tiny floating-point error pass while still requiring
            // the samples back exactly and a midpoint of 1.
            bool ok1 =
                (Math.Round(z000, 6) == 0) &&
                (Math.Round(z001, 6) == 1) &&
                (Math.Round(z002, 6) == 2);

            bool ok = ok1;

            return ok;
        }

        /// <summary>
        /// A test
        /// </summary>
        /// <returns>seems to work; 20180411 </returns>
        public static bool C()
        {
            string ss = @"
+
|
+   2       2
|
+
|
+   0       0
|
+---+---+---+---+---+
"; //<= interpolated values are 0,1,2
            // Samples are 0 at (1,1) and (3,1) and 2 at (1,3) and (3,3), so the row y=2 halfway
            // between them is expected to be 1 throughout.
            EKrigingInterpolator i = new EKrigingInterpolator(buildGrid(ss), 1000 * 1000d);

            double z000 = i.getz(1, 1);
            double z001 = i.getz(2, 1);
            double z002 = i.getz(3, 1);

            double z010 = i.getz(1, 2);
            double z011 = i.getz(2, 2);
            double z012 = i.getz(3, 2);

            double z020 = i.getz(1, 3);
            double z021 = i.getz(2, 3);
            double z022 = i.getz(3, 3);

            bool ok1 =
                (Math.Round(z000, 6) == 0) &&
                (Math.Round(z002, 6) == 0) &&
                (Math.Round(z020, 6) == 2) &&
                (Math.Round(z022, 6) == 2) &&
                (Math.Round(z010, 6) == 1) &&
                (Math.Round(z011, 6) == 1) &&
                (Math.Round(z012, 6) == 1)
                ;

            bool ok = ok1;

            return ok;
        }

        private static List<EVector3D> buildGrid(string ss)
        {
            List<EVector3D> ret = new List<EVector3D>();

            // Reversing puts the bottom axis line at y=0, so y grows upward as in the drawing;
            // Trim also strips any trailing carriage returns.
            string[] rows = ss.Trim().Split(new char[] { '\n' }).Reverse().ToArray();

            for (int y = 0; y < rows.Length; y++)
            {
                string row = rows[y].Trim();

                for (int x = 0; x < row.Length; x++)
                {
                    char c = row[x];

                    if ('0' <= c && c <= '9')
                    {
                        int z = (int)(c - '0');
                        // A digit four characters past the row's first character gets x=1, and
                        // every second row is one unit of y. In test A the row "+   0       2" is
                        // index 2, giving (1,1,0) and (3,1,2).
                        ret.Add(new EVector3D(1.0 * x / 4, 1.0 * y / 2, z));
                    }
                }
            }

            return ret;
        }
    }
}
