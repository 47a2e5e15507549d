/*
 * Self-checking static methods for the geometry helpers in LocalGeometry, Geometry and
 * DoubleExtensions; each returns true only if every expectation it checks holds. Each method
 * builds its own input, calls the routine under test and compares the result with hard-coded
 * expected values. Nothing is shared between methods, so they can run in any order. Small private
 * helpers build boxes and polygons or do a round trip and compare. Two styles combine results: `ok
 * = ok && ...` skips the remaining calls after the first failure, while `ok &= ...` still
 * evaluates every call.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    #region Alvetro.Mgeometry
    
    /// <summary>
    /// Holds the checks as public static bool methods that take no arguments, plus private helpers
    /// that build inputs or compare values.
    /// </summary>
    public class LocalGeometryQuickTest
    {
        /// <summary>
        /// Images are flat row-major int arrays. With row 0 drawn on top, 1 2 / 3 4 turned by 90 is
        /// expected as 2 4 / 1 3, which is a counter-clockwise turn in that view. 180 and 270
        /// follow the same direction.
        /// </summary>
        public static bool rotateImage_SimpleExamples()
        {
            bool ok = true;

            var input = new int[] { 1, 2,
                                    3, 4 };
            var rotated90 = new int[] { 2, 4,
                                        1, 3 };
            var rotated180 = new int[] { 4, 3,
                                         2, 1 };
            var rotated270 = new int[] { 3, 1,
                                         4, 2 };

            // The caller allocates each output array at the input length. A separate array per
            // angle keeps the results from overwriting each other.
            var output = new int[input.Length];
            var output2 = new int[input.Length];
            var output3 = new int[input.Length];

            LocalGeometry.RotateImage(input, output, 2, 2, 90);
            LocalGeometry.RotateImage(input, output2, 2, 2, 180);
            LocalGeometry.RotateImage(input, output3, 2, 2, 270);

            ok = ok && LocalGeometry.areSame(output, rotated90);
            ok = ok && LocalGeometry.areSame(output2, rotated180);
            ok = ok && LocalGeometry.areSame(output3, rotated270);

            return ok;
        }

        /// <summary>
        /// The input is 2 wide and 4 high. Read as rows of two, the expected output keeps that 2x4
        /// frame. A full 90 degree turn would give the 4x2 rows 2 4 6 8 / 1 3 5 6. Centred in the
        /// frame, only its middle two columns fit, giving rows 4 6 and 3 5 at frame rows 1 and 2.
        /// Frame rows 0 and 3 are expected to be 0.
        /// </summary>
        public static bool rotateImage_RectangularImage()
        {
            bool ok = true;

            var input = new int[] { 1, 2,
                                    3, 4,
                                    5, 6,
                                    6, 8, };
            var rotated90_borderzero = new int[] { 0, 0, 4, 6,
                                                   3, 5, 0, 0 };

            var output = new int[input.Length];
            LocalGeometry.RotateImage(input, output, 2, 4, 90);

            ok = ok && LocalGeometry.areSame(output, rotated90_borderzero);

            return ok;
        }

        /// <summary>
        /// The expectations match zones 6 degrees wide counted from -180: zone = floor((lon + 180)
        /// / 6) + 1. For -3, 177 / 6 = 29.5 gives 30. For 6.01, 186.01 / 6 ≈ 31.002 gives 32. 359
        /// and 361 are expected to wrap like -1 and 1.
        /// </summary>
        public static bool suggestUtmZone()
        {
            bool ok = true;

            ok &= LocalGeometry.suggestUTM_Zone(-3) == 30;
            ok &= LocalGeometry.suggestUTM_Zone(3) == 31;
            ok &= LocalGeometry.suggestUTM_Zone(9) == 32;
            ok &= LocalGeometry.suggestUTM_Zone(5.99) == 31;
            ok &= LocalGeometry.suggestUTM_Zone(6.01) == 32;
            ok &= LocalGeometry.suggestUTM_Zone(-179) == 1;
            ok &= LocalGeometry.suggestUTM_Zone(179) == 60;
            ok &= LocalGeometry.suggestUTM_Zone(360-1) == 30;
            ok &= LocalGeometry.suggestUTM_Zone(360+1) == 31;

            return ok;
        }



        /// <summary>
        /// Checks the four extreme corners first. The random pairs then use a fixed seed, 123, so
        /// every run repeats the same values. Random.Next() returns only non-negative values, so
        /// negative inputs are covered only by the corners.
        /// </summary>
        public static bool pack()
        {
            bool ok = true;

            ok = ok && trypack(int.MinValue, int.MinValue);
            ok = ok && trypack(int.MinValue, int.MaxValue);
            ok = ok && trypack(int.MaxValue, int.MinValue);
            ok = ok && trypack(int.MaxValue, int.MaxValue);

            System.Random r = new Random(123);
            for(int i = 0; i<1000; i++)
            {
                ok = ok && trypack(r.Next(), r.Next());
            }

            return ok;
        }
        /// <summary>
        /// Passes only if unpacking the packed value gives back both original integers exactly.
        /// </summary>
        private static bool trypack(int x, int y)
        {
            int x2, y2;
            Geometry.unpack(Geometry.pack(x, y), out x2, out y2);
            return x == x2 && y == y2;
        }



        /// <summary>
        /// Every expected value fits (month - 1) / 3 + 1 in integer division; for example, 5 gives
        /// 4 / 3 = 1, so quarter 2. Only months 1 to 12 are checked.
        /// </summary>
        public static bool month2quarter()
        {
            bool ok = true;

            ok &= LocalGeometry.month2quarter(1) == 1; // Q1
            ok &= LocalGeometry.month2quarter(2) == 1;
            ok &= LocalGeometry.month2quarter(3) == 1;
            ok &= LocalGeometry.month2quarter(4) == 2; // Q2
            ok &= LocalGeometry.month2quarter(5) == 2;
            ok &= LocalGeometry.month2quarter(6) == 2;
            ok &= LocalGeometry.month2quarter(7) == 3; // Q3
            ok &= LocalGeometry.month2quarter(8) == 3;
            ok &= LocalGeometry.month2quarter(9) == 3;
            ok &= LocalGeometry.month2quarter(10) == 4; // Q4
            ok &= LocalGeometry.month2quarter(11) == 4;
            ok &= LocalGeometry.month2quarter(12) == 4;

            return ok;
        }


        /// <summary>
        /// Covers signed degrees, a comma as the decimal separator, and hemisphere letters in
        /// either case placed before or after the number, with or without a space. It also covers
        /// degree, minute and second marks, and the word deg. W and S are expected to make the
        /// result negative. 359 is expected as -1, and ±32040 (89 × 360) as 0, so parsed values are
        /// expected to wrap into a ±180 range. The last two cases give degrees followed by decimal
        /// minutes.
        /// </summary>
        public static bool doTestParseDegMinSec()
        {
            bool ok = true;

            ok = ok && checkthat("70 30 0.0", 70.5);
            ok = ok && checkthat("-70 30 0.0", -70.5);
            ok = ok && checkthat("-70", -70.0);
            ok = ok && checkthat("0.5", 0.5);
            ok = ok && checkthat("0,5", 0.5);
            ok = ok && checkthat("0 0 1", 1.0 / 3600.0);
            ok = ok && checkthat("1 0 0 W", -1.0);
            ok = ok && checkthat("1 0 0 E", 1.0);
            ok = ok && checkthat("1 0 0 S", -1.0);
            ok = ok && checkthat("1 0 0 N", 1.0);
            ok = ok && checkthat("1 0 0 w", -1.0);
            ok = ok && checkthat("1 0 0 e", 1.0);
            ok = ok && checkthat("1 0 0 s", -1.0);
            ok = ok && checkthat("1 0 0 n", 1.0);
            ok = ok && checkthat("W 1 0 0", -1.0);
            ok = ok && checkthat("E 1 0 0", 1.0);
            ok = ok && checkthat("S 1 0 0", -1.0);
            ok = ok && checkthat("N 1 0 0", 1.0);
            ok = ok && checkthat("10.5W", -10.5);
            ok = ok && checkthat("01° 00' 00,000\" S", -1.0);
            ok = ok && checkthat("00° 00' 00,000\" S", 0.0);
            ok = ok && checkthat("00° 00' 00,000\" N", 0.0);
            ok = ok && checkthat("359", -1.0);
            ok = ok && checkthat((-32040).ToString(), 0.0);
            ok = ok && checkthat((32040).ToString(), 0.0);
            ok = ok && checkthat("56 deg 4' 3.58\" N", 56, 4, 3.58);
            ok = ok && checkthat("W003 19.8285", -3, 19.8285, 0);
            ok = ok && checkthat("S38 02.9938", -38, 2.9938, 0);

            return ok;
        }
        /// <summary>
        /// Builds the expected decimal value from degrees, minutes and seconds, taking the sign
        /// from the degrees alone. For example, -3, 19.8285, 0 gives 3 + 19.8285 / 60 = 3.330475,
        /// then -3.330475.
        /// </summary>
        private static bool checkthat(string s, double expected_deg, double expected_min, double expected_sec)
        {
            double expected_deg_abs = Math.Abs(expected_deg);
            expected_deg_abs += (expected_min / 60.0);
            expected_deg_abs += (expected_sec / 3600.0);
            if (expected_deg < 0.0) expected_deg_abs *= -1.0;
            return checkthat(s, expected_deg_abs);
        }
        /// <summary>
        /// Scales both values by 1e9 and rounds each to a long, so the parsed value must agree with
        /// the expected one to about nine decimal places of a degree, not bit for bit.
        /// </summary>
        private static bool checkthat(string s, double expected_deg)
        {
            double result_deg = LocalGeometry.parseDegreesMinutesSeconds_deg(s);

            double precision = 1e9;
            long result_deg_long = (long)Math.Round(result_deg * precision);
            long expected_deg_long = (long)Math.Round(expected_deg * precision);

            return result_deg_long == expected_deg_long;
        }






        /// <summary>
        /// The expected values put results in the half-open range [-180, 180): 180 and -180 both
        /// map to -180, while 179 and 181 map to 179 and -179. Large inputs such as 360180 (1000 ×
        /// 360 + 180) must wrap the same way. The comparisons use exact double equality, which is
        /// why every input is a whole number.
        /// </summary>
        public static bool normalizeAngleCheck()
        {
            bool ok = true;

            // Steps through one full turn and a bit more, from -360 to 390 in steps of 30.
            ok &= LocalGeometry.normalizeAngleToRange180(-360) == 0;
            ok &= LocalGeometry.normalizeAngleToRange180(-330) == 30;
            ok &= LocalGeometry.normalizeAngleToRange180(-300) == 60;
            ok &= LocalGeometry.normalizeAngleToRange180(-270) == 90;
            ok &= LocalGeometry.normalizeAngleToRange180(-240) == 120;
            ok &= LocalGeometry.normalizeAngleToRange180(-210) == 150;
            ok &= LocalGeometry.normalizeAngleToRange180(-180) == -180;
            ok &= LocalGeometry.normalizeAngleToRange180(-150) == -150;
            ok &= LocalGeometry.normalizeAngleToRange180(-120) == -120;
            ok &= LocalGeometry.normalizeAngleToRange180(-90) == -90;
            ok &= LocalGeometry.normalizeAngleToRange180(-60) == -60;
            ok &= LocalGeometry.normalizeAngleToRange180(-30) == -30;
            ok &= LocalGeometry.normalizeAngleToRange180(0) == 0;
            ok &= LocalGeometry.normalizeAngleToRange180(30) == 30;
            ok &= LocalGeometry.normalizeAngleToRange180(60) == 60;
            ok &= LocalGeometry.normalizeAngleToRange180(90) == 90;
            ok &= LocalGeometry.normalizeAngleToRange180(120) == 120;
            ok &= LocalGeometry.normalizeAngleToRange180(150) == 150;
            ok &= LocalGeometry.normalizeAngleToRange180(180) == -180;
            ok &= LocalGeometry.normalizeAngleToRange180(210) == -150;
            ok &= LocalGeometry.normalizeAngleToRange180(240) == -120;
            ok &= LocalGeometry.normalizeAngleToRange180(270) == -90;
            ok &= LocalGeometry.normalizeAngleToRange180(300) == -60;
            ok &= LocalGeometry.normalizeAngleToRange180(330) == -30;
            ok &= LocalGeometry.normalizeAngleToRange180(360) == 0;
            ok &= LocalGeometry.normalizeAngleToRange180(390) == 30;

            // Repeats the range in steps of 45 and then probes both sides of the 180 boundary.
            ok &= LocalGeometry.normalizeAngleToRange180(0) == 0;
            ok &= LocalGeometry.normalizeAngleToRange180(45) == 45;
            ok &= LocalGeometry.normalizeAngleToRange180(90) == 90;
            ok &= LocalGeometry.normalizeAngleToRange180(135) == 135;
            ok &= LocalGeometry.normalizeAngleToRange180(180) == -180;
            ok &= LocalGeometry.normalizeAngleToRange180(225) == -135;
            ok &= LocalGeometry.normalizeAngleToRange180(270) == -90;
            ok &= LocalGeometry.normalizeAngleToRange180(315) == -45;
            ok &= LocalGeometry.normalizeAngleToRange180(360) == 0;
            ok &= LocalGeometry.normalizeAngleToRange180(179) == 179;
            ok &= LocalGeometry.normalizeAngleToRange180(181) == -179;

            // Large multiples of a full turn, in both directions.
            ok &= LocalGeometry.normalizeAngleToRange180(360000) == 0;
            ok &= LocalGeometry.normalizeAngleToRange180(-360000) == 0;
            ok &= LocalGeometry.normalizeAngleToRange180(360180) == -180;

            return ok;
        }

        /// <summary>
        /// A single point at the origin is inflated by 10. The expected quadrant centres of ±5,
        /// each 10 wide, are consistent with a parent box spanning -10 to 10 in x and y.
        /// </summary>
        public static bool getquad()
        {
            EBoundingBox large = new EBoundingBox();
            large.Add(0, 0, 0);
            large.Inflate(10.0);

            bool ok = true;

            // The expected centres show the quadrant order: 0 is (-5,-5), 1 is (5,-5), 2 is (-5,5)
            // and 3 is (5,5). x changes before y.
            EBoundingBox r1 = LocalGeometry.getquad(large, 0);
            EBoundingBox r2 = LocalGeometry.getquad(large, 1);
            EBoundingBox r3 = LocalGeometry.getquad(large, 2);
            EBoundingBox r4 = LocalGeometry.getquad(large, 3);

            ok &= r1.Center.equalTo(-5, -5, 0);
            ok &= r2.Center.equalTo(5, -5, 0);
            ok &= r3.Center.equalTo(-5, 5, 0);
            ok &= r4.Center.equalTo(5, 5, 0);

            // Each quadrant is expected to be 10 in dx, dy and dz, and its centre is expected to
            // keep z at 0.
            ok &= r1.dx == 10.0;
            ok &= r2.dx == 10.0;
            ok &= r3.dx == 10.0;
            ok &= r4.dx == 10.0;

            ok &= r1.dy == 10.0;
            ok &= r2.dy == 10.0;
            ok &= r3.dy == 10.0;
            ok &= r4.dy == 10.0;

            ok &= r1.dz == 10.0;
            ok &= r2.dz == 10.0;
            ok &= r3.dz == 10.0;
            ok &= r4.dz == 10.0;

            return ok;
        }



        /// <summary>
        /// A unit square from 0 to 1, tiled at size 1, is expected to produce exactly one inside
        /// tile matching the square, and no outside tiles.
        /// </summary>
        public static bool getTilesInBoundary_simple()
        {
            List<EBoundingBox> inside;
            List<EBoundingBox> outside;
            LocalGeometry.getTilesInBoundary(createPolygonBox(0.5, 0.5, 0.5), 1.0, out inside, out outside);
            bool ok = inside.Count == 1 && outside.Count == 0;
            ok = ok && inside[0].Center.equalTo(0.5, 0.5, 0);
            ok = ok && inside[0].dx == 1.0;
            ok = ok && inside[0].dy == 1.0;
            return ok;
        }

        /// <summary>
        /// A square of side 3 centred on the origin spans -1.5 to 1.5, so it crosses zero on both
        /// axes. The expected counts, 12 inside and 4 outside, add up to 16 tiles.
        /// </summary>
        public static bool getTilesInBoundary_crossing_zero()
        {
            List<EBoundingBox> inside;
            List<EBoundingBox> outside;
            LocalGeometry.getTilesInBoundary(createPolygonBox(0.0, 0.0, 3.00), 1.0, out inside, out outside);
            bool ok = inside.Count == 12 && outside.Count == 4;
            return ok;
        }

        /// <summary>
        /// The square spans 1.5 to 4.5. The single outside entry is expected to measure 2 by 2 even
        /// though the tile size is 1, so the outside list can hold regions larger than one tile.
        /// </summary>
        public static bool getTilesInBoundary_big_inside()
        {
            List<EBoundingBox> inside;
            List<EBoundingBox> outside;
            LocalGeometry.getTilesInBoundary(createPolygonBox(3.0, 3.0, 3.00), 1.0, out inside, out outside);
            bool ok = inside.Count == 12 && outside.Count == 1;
            ok = ok && outside[0].dx == 2;
            ok = ok && outside[0].dy == 2;
            return ok;
        }

        /// <summary>
        /// Starts from one point and inflates it by half the size, so the tiling tests read the
        /// result as a square of side size centred on the point. That square is returned as a 2D
        /// polygon.
        /// </summary>
        private static EPolygon2D createPolygonBox(double centerx, double centery, double size)
        {
            EBoundingBox box = new EBoundingBox();
            box.Add(centerx, centery, 0);
            box.Inflate(size*0.5);
            return box.getPolygon();
        }

        /// <summary>
        /// The first box spans x 0 to 2 and y 2 to 4; the second spans x 1 to 3 and y 1 to 3.
        /// Taking the second away from the first leaves an L shape with six corners. Only
        /// membership is checked, not vertex order, so the test shows the first argument is the one
        /// kept and the second is removed.
        /// </summary>
        public static bool polygonDifference_simpleboxes()
        {
            List<EVector3D> clip = makeBox(1, 3, 2);
            List<EVector3D> subject = makeBox(2, 2, 2);
            
            var result = LocalGeometry.polygonDifference(clip, subject);
            bool ok = result.Count == 1 && result[0].Count == 6;
            ok = ok && result[0].contains(0, 2, 0);
            ok = ok && result[0].contains(0, 4, 0);
            ok = ok && result[0].contains(2, 4, 0);
            ok = ok && result[0].contains(2, 3, 0);
            ok = ok && result[0].contains(1, 3, 0);
            ok = ok && result[0].contains(1, 2, 0);
            return ok;
        }
        /// <summary>
        /// Returns the four corners of an axis-aligned square at z 0, starting at the lower left
        /// and going counter-clockwise with y up. The first point is not repeated at the end.
        /// </summary>
        private static List<EVector3D> makeBox(double x, double y, double size)
        {
            List<EVector3D> r = new List<EVector3D>();
            double sizehalf = size * 0.5;
            r.Add(new EVector3D(x - sizehalf, y - sizehalf, 0));
            r.Add(new EVector3D(x + sizehalf, y - sizehalf, 0));
            r.Add(new EVector3D(x + sizehalf, y + sizehalf, 0));
            r.Add(new EVector3D(x - sizehalf, y + sizehalf, 0));
            return r;
        }


        /// <summary>
        /// Two two-point lines are expected to join in their given order into four points. The y
        /// sequence 0, 5, 5, 0 shows that the distinct end (1,5) and start (2,5) are both kept.
        /// </summary>
        public static bool joinlines_basic()
        {
            List<EVector3D> l1 = new List<EVector3D>();
            l1.Add(new EVector3D(0, 0, 0));
            l1.Add(new EVector3D(1, 5, 0));

            List<EVector3D> l2 = new List<EVector3D>();
            l2.Add(new EVector3D(2, 5, 0));
            l2.Add(new EVector3D(3, 0, 0));

            List<List<EVector3D>> l = new List<List<EVector3D>>();
            l.Add(l1);
            l.Add(l2);

            int hashBefore = l.hash();
            var joined = LocalGeometry.joinlines(l);
            int hashAfter = l.hash();

            bool ok = hashBefore == hashAfter; // no change in original
            ok = ok && joined.Count == 4;
            ok = ok && joined[0].y == 0;
            ok = ok && joined[1].y == 5;
            ok = ok && joined[2].y == 5;
            ok = ok && joined[3].y == 0;

            return ok;
        }


        /// <summary>
        /// An empty list of lines is expected to give an empty result, not a failure.
        /// </summary>
        public static bool joinlines_none()
        {
            List<List<EVector3D>> l = new List<List<EVector3D>>();

            int hashBefore = l.hash();
            var joined = LocalGeometry.joinlines(l);
            int hashAfter = l.hash();

            bool ok = hashBefore == hashAfter; // no change in original
            ok = ok && joined.Count == 0;

            return ok;
        }




        /// <summary>
        /// Lines that hold no points contribute nothing, so the result is empty.
        /// </summary>
        public static bool joinlines_empty()
        {
            List<EVector3D> l1 = new List<EVector3D>();

            List<EVector3D> l2 = new List<EVector3D>();

            List<List<EVector3D>> l = new List<List<EVector3D>>();
            l.Add(l1);
            l.Add(l2);

            int hashBefore = l.hash();
            var joined = LocalGeometry.joinlines(l);
            int hashAfter = l.hash();

            bool ok = hashBefore == hashAfter; // no change in original
            ok = ok && joined.Count == 0;

            return ok;
        }




        /// <summary>
        /// A single one-point line passes through with all three coordinates unchanged.
        /// </summary>
        public static bool joinlines_one()
        {
            List<EVector3D> l1 = new List<EVector3D>();
            l1.Add(new EVector3D(6, 7, 8));

            List<List<EVector3D>> l = new List<List<EVector3D>>();
            l.Add(l1);

            int hashBefore = l.hash();
            var joined = LocalGeometry.joinlines(l);
            int hashAfter = l.hash();

            bool ok = hashBefore == hashAfter; // no change in original
            ok = ok && joined.Count == 1;
            ok = ok && joined[0].x == 6;
            ok = ok && joined[0].y == 7;
            ok = ok && joined[0].z == 8;

            return ok;
        }





        /// <summary>
        /// The end of each line differs from the start of the next (5 vs 6, 7 vs 8), so all 2 + 2 +
        /// 2 points are expected to remain.
        /// </summary>
        public static bool joinlines_three()
        {
            List<EVector3D> l1 = new List<EVector3D>();
            l1.Add(new EVector3D(4, 0, 0));
            l1.Add(new EVector3D(5, 0, 0));

            List<EVector3D> l2 = new List<EVector3D>();
            l2.Add(new EVector3D(6, 0, 0));
            l2.Add(new EVector3D(7, 0, 0));

            List<EVector3D> l3 = new List<EVector3D>();
            l3.Add(new EVector3D(8, 0, 0));
            l3.Add(new EVector3D(9, 0, 0));

            List<List<EVector3D>> l = new List<List<EVector3D>>();
            l.Add(l1);
            l.Add(l2);
            l.Add(l3);

            int hashBefore = l.hash();
            var joined = LocalGeometry.joinlines(l);
            int hashAfter = l.hash();

            bool ok = hashBefore == hashAfter; // no change in original
            ok = ok && joined.Count == 6;

            return ok;
        }



        /// <summary>
        /// Each line starts where the previous one ends, at x 5 and x 6. Those shared points are
        /// expected to appear once, so 6 points minus 2 duplicates gives 4.
        /// </summary>
        public static bool joinlines_three_close()
        {
            List<EVector3D> l1 = new List<EVector3D>();
            l1.Add(new EVector3D(4, 0, 0));
            l1.Add(new EVector3D(5, 0, 0));

            List<EVector3D> l2 = new List<EVector3D>();
            l2.Add(new EVector3D(5, 0, 0));
            l2.Add(new EVector3D(6, 0, 0));

            List<EVector3D> l3 = new List<EVector3D>();
            l3.Add(new EVector3D(6, 0, 0));
            l3.Add(new EVector3D(7, 0, 0));

            List<List<EVector3D>> l = new List<List<EVector3D>>();
            l.Add(l1);
            l.Add(l2);
            l.Add(l3);

            int hashBefore = l.hash();
            var joined = LocalGeometry.joinlines(l);
            int hashAfter = l.hash();

            bool ok = hashBefore == hashAfter; // no change in original
            ok = ok && joined.Count == 4;

            return ok;
        }




        /// <summary>
        /// Three distinct single points are expected to be kept as three points.
        /// </summary>
        public static bool joinlines_three_points()
        {
            List<EVector3D> l1 = new List<EVector3D>();
            l1.Add(new EVector3D(4, 0, 0));
            List<EVector3D> l2 = new List<EVector3D>();
            l2.Add(new EVector3D(5, 0, 0));
            List<EVector3D> l3 = new List<EVector3D>();
            l3.Add(new EVector3D(6, 0, 0));

            List<List<EVector3D>> l = new List<List<EVector3D>>();
            l.Add(l1);
            l.Add(l2);
            l.Add(l3);

            int hashBefore = l.hash();
            var joined = LocalGeometry.joinlines(l);
            int hashAfter = l.hash();

            bool ok = hashBefore == hashAfter; // no change in original
            ok = ok && joined.Count == 3;

            return ok;
        }


        
        /// <summary>
        /// Boxes come from makebb. The first two cases check a circle enclosing a box and a box
        /// enclosing a circle, and both count as touching.
        /// </summary>
        public static bool boxTouchCircle()
        {
            bool ok = true;

            ok = ok && LocalGeometry.boxTouchCircle(makebb(0,0,2), new EVector3D(0.0, 0.0, 0.0), 5);

            ok = ok && LocalGeometry.boxTouchCircle(makebb(0, 0, 5), new EVector3D(0.0, 0.0, 0.0), 1);

            // Each circle centre is 2 from the centre of a box of side 2, which leaves 1 to the
            // nearest edge. A radius of 1.01 reaches that edge; a radius of 0.99 in the next group
            // does not.
            ok = ok && LocalGeometry.boxTouchCircle(makebb(0,0,2), new EVector3D(-2, 0, 0), 1.01);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(0,0,2), new EVector3D(2, 0, 0), 1.01);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(0,0,2), new EVector3D(0, -2, 0), 1.01);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(0,0,2), new EVector3D(0, 2, 0), 1.01);
            
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(0, 0, 2), new EVector3D(-2, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(0, 0, 2), new EVector3D(2, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(0, 0, 2), new EVector3D(0, -2, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(0, 0, 2), new EVector3D(0, 2, 0), 0.99);
            
            // A 3 by 3 grid of side-2 boxes around a circle at the origin. With radius 0.99, only
            // the centre box is touched.
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(-2, -2, 2), new EVector3D(0, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(-2, 0, 2), new EVector3D(0, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(-2, 2, 2), new EVector3D(0, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(0, -2, 2), new EVector3D(0, 0, 0), 0.99);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(0, 0, 2), new EVector3D(0, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(0, 2, 2), new EVector3D(0, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(2, -2, 2), new EVector3D(0, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(2, 0, 2), new EVector3D(0, 0, 0), 0.99);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(2, 2, 2), new EVector3D(0, 0, 0), 0.99);
            
            // With radius 1.01, the four edge-adjacent boxes, whose nearest edge is 1 away, are
            // touched. The diagonal boxes stay untouched because their nearest corner at (±1,±1)
            // lies √2 ≈ 1.414 away. This means the test measures distance to the box, not to the
            // circle's bounding square.
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(-2, -2, 2), new EVector3D(0, 0, 0), 1.01);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(-2, 0, 2), new EVector3D(0, 0, 0), 1.01);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(-2, 2, 2), new EVector3D(0, 0, 0), 1.01);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(0, -2, 2), new EVector3D(0, 0, 0), 1.01);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(0, 0, 2), new EVector3D(0, 0, 0), 1.01);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(0, 2, 2), new EVector3D(0, 0, 0), 1.01);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(2, -2, 2), new EVector3D(0, 0, 0), 1.01);
            ok = ok && LocalGeometry.boxTouchCircle(makebb(2, 0, 2), new EVector3D(0, 0, 0), 1.01);
            ok = ok && !LocalGeometry.boxTouchCircle(makebb(2, 2, 2), new EVector3D(0, 0, 0), 1.01);

            return ok;
        }

        /// <summary>
        /// Builds the box from its two opposite corners at z 0, so it has no height, unlike the
        /// inflated boxes used by getquad.
        /// </summary>
        private static EBoundingBox makebb(double centerx, double centery, double size)
        {
            double sizehalf = size * 0.5;
            EBoundingBox box = new EBoundingBox();
            box.Add(centerx - sizehalf, centery - sizehalf, 0);
            box.Add(centerx + sizehalf, centery + sizehalf, 0);
            return box;
        }
        
        /// <summary>
        /// The expected values put headings in [0, 360). For -181 the result is 179. For -361 - 360
        /// × 999 = -360001, which is -1001 × 360 + 359, the result is 359. The value 360 itself is
        /// not checked.
        /// </summary>
        public static bool toHeading()
        {
            bool ok = true;

            ok = ok && DoubleExtensions.toHeading(-1) == 359;
            ok = ok && DoubleExtensions.toHeading(0) == 0;
            ok = ok && DoubleExtensions.toHeading(1) == 1;
            ok = ok && DoubleExtensions.toHeading(-181) == 179;
            ok = ok && DoubleExtensions.toHeading(359+360*999) == 359;
            ok = ok && DoubleExtensions.toHeading(-361-360*999) == 359;

            return ok;
        }


    }

    #endregion
}
