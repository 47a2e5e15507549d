/*
 * Gathers static geometry and numeric helpers: parsing coordinate strings into degrees, wrapping
 * angles, polygon intersection and union through ClipperLib on a fixed 1e-4 grid, closest points
 * between 3D lines, contour segments cut from a triangle, slope estimation from a fitted plane,
 * scaling and offsetting of point lists, and repeated three-point smoothing. The methods share no
 * state; only constants are shared. The Clipper converters must agree on the factor 10000 so that
 * coordinates survive the round trip. The contour code compares heights as fixed-point integers
 * produced by scalez. The Scale overloads change their input in place, while the scale, offset and
 * translate overloads build new lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ClipperLib;
using System.Globalization;
using System.Xml.Serialization;
using System.Security.Principal;

namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {
        public const double HALFPI = (Math.PI / 2.0);
        public const double RAD2DEG = 180.0 / Math.PI;
        public const double DEG2RAD = Math.PI / 180.0;
        public const double TWOPI = (2.0 * Math.PI);
        /// <summary>
        /// Multiply a speed in metres per second by this to get knots; Knot2Ms is its exact
        /// reciprocal, so converting one way and back returns the input up to rounding.
        /// </summary>
        public const double Ms2Knot = 1.94384449244;
        public const double Knot2Ms = 1 / Ms2Knot;

        /// <summary>
        /// Turns a coordinate string into a number in the given EPSG format, then multiplies by
        /// Factor. It returns 0 for formats not listed, for input that is empty once hemisphere
        /// letters and blanks are removed, and for any part that fails to parse, because each
        /// TryParse falls back to 0. All parsing uses the invariant culture, so the decimal
        /// separator is always '.'.
        /// </summary>
        public static double GetValueFromEPSGFormatString(EPSG_Format Format, double Factor, String inData)
        {
            decimal d1 = 0;
            decimal result = 0;

            if (Format == EPSG_Format.FloatingPoint)
            {
                // Plain decimal input: "12.5" with Factor 2 gives 25. No hemisphere letters are
                // handled here.
                d1 = Decimal.TryParse(inData, NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
                return (double)d1 * Factor;
            }
            else if (Format == EPSG_Format.Degree_H
                || Format == EPSG_Format.Degree_Minute
                || Format == EPSG_Format.Degree_Minute_H
                || Format == EPSG_Format.D_M_S
                || Format == EPSG_Format.D_M_S_H
                || Format == EPSG_Format.H_Degree
                || Format == EPSG_Format.H_Degree_Minute
                || Format == EPSG_Format.H_Degree_Minute_Second
                || Format == EPSG_Format.Sexagesimal_DM
                || Format == EPSG_Format.Sexagesimal_DMS
                || Format == EPSG_Format.Sexagesimal_DMSss)
            {
                // Hemisphere letters are stripped before parsing. An S or W makes the sign -1, so
                // "12.5W" parses the same as -12.5.
                double sign = ProcessHemiSphere(ref inData);
                inData = inData.Trim();
                while (inData.Contains("  ")) inData = inData.Replace("  ", " ");

                if (inData.Length == 0)
                    return 0;

                switch (Format)
                {
                    case EPSG_Format.Degree_H:
                    case EPSG_Format.Sexagesimal_DM:
                    case EPSG_Format.Sexagesimal_DMS:
                    case EPSG_Format.Sexagesimal_DMSss:
                        d1 = Decimal.TryParse(inData, NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;

                        // Degree_H is plain decimal degrees with a hemisphere letter, so it skips
                        // the sexagesimal decoding below.
                        if (Format == EPSG_Format.Degree_H)
                            return (double)d1 * sign * Factor;

                        // The minus sign is moved into sign so that the minutes packed in the
                        // fraction add to the magnitude. "-12.30" as Sexagesimal_DM gives 12.5,
                        // then -12.5.
                        if (d1 < 0)
                        {
                            sign = -1;
                            d1 = Math.Abs(d1);
                        }

                        if (Format == EPSG_Format.Sexagesimal_DM
                            || Format == EPSG_Format.Sexagesimal_DMS)
                        {
                            // Sexagesimal forms pack minutes and seconds into the fraction.
                            // "12.30" as DM gives deg1 = 12 and d1 = 30, so 12 + 30/60 = 12.5.
                            decimal deg1 = Math.Floor(d1);
                            d1 = (d1 % 1) * 100;

                            if (Format == EPSG_Format.Sexagesimal_DM)
                            {
                                return (double)(deg1 + d1 / 60) * sign * Factor;
                            }
                            else
                            {
                                // DMS example: "12.3045" gives deg1 = 12 and d1 = 30.45, so minute
                                // = 30 and second = 45, and the result is 12 + 0.5 + 0.0125 =
                                // 12.5125.
                                decimal minute = Math.Floor(d1);
                                decimal second = (d1 % 1) * 100; //Take the min fraction, multiply it with 100 to get the seconds (note devided by 3600 bellow)
                                return (double)(deg1 + minute / 60 + second / 3600) * sign * Factor;
                            }
                        }
                        else
                        {
                            // Sexagesimal_DMSss packs the fields as DDDMMSS.ss in the integer
                            // part. 123045.5 gives deg2 = 12 and d1 = 3045.5, so minute = 30 and
                            // second = 45.5.
                            decimal deg2 = Math.Floor(d1 * (decimal)0.0001);
                            d1 = d1 - (deg2 * 10000);
                            decimal minute = Math.Floor(d1 * (decimal)0.01);
                            decimal second = d1 - (minute * 100);
                            return (double)(deg2 + (minute / 60) + (second / 3600)) * sign * Factor;
                        }
                    case EPSG_Format.Degree_Minute:
                    case EPSG_Format.Degree_Minute_H:
                    case EPSG_Format.D_M_S:
                    case EPSG_Format.D_M_S_H:
                    case EPSG_Format.H_Degree:
                    case EPSG_Format.H_Degree_Minute:
                    case EPSG_Format.H_Degree_Minute_Second:
                        // Space-separated fields: degrees, then optional minutes and optional
                        // seconds. A missing field counts as 0, and a field that fails to parse
                        // also counts as 0.
                        String[] values = inData.Split(' ');
                        decimal deg = Decimal.TryParse(values[0], NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
                        // A leading minus sign is moved into sign, as above, so the minutes and
                        // seconds add to the magnitude: "-12 30" gives -12.5.
                        if (values[0].StartsWith("-"))
                        {
                            sign = -1;
                            deg = Math.Abs(deg);
                        }
                        decimal min = 0;
                        decimal sec = 0;
                        if (values.Length > 1) min = Decimal.TryParse(values[1], NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
                        if (values.Length > 2) sec = Decimal.TryParse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
                        return (double)(deg + (min / 60) + (sec / 3600)) * sign * Factor;
                    default:
                        break;
                }
            }
            return 0;
        }
        /// <summary>
        /// Removes hemisphere letters from the text, which is passed by ref, and returns the sign
        /// they imply. S is checked before W. If neither is found, N and E are removed and 1 is
        /// returned. Whenever a letter is removed, the text comes back upper-cased.
        /// </summary>
        private static double ProcessHemiSphere(ref String inData)
        {
            if (inData.ToUpper().IndexOf("S") >= 0)
            {
                inData = inData.ToUpper().Replace("S", "");
                return -1;
            }
            else if (inData.ToUpper().IndexOf("W") >= 0)
            {
                inData = inData.ToUpper().Replace("W", "");
                return -1;
            }
            if (inData.ToUpper().IndexOf("N") >= 0)
                inData = inData.ToUpper().Replace("N", "");
            if (inData.ToUpper().IndexOf("E") >= 0)
                inData = inData.ToUpper().Replace("E", "");
            return 1;
        }

        /// <summary>
        /// Wraps a radian angle into [-PI, PI]. For example 4.0 gives k1 = floor(7.14 / 6.28) = 1,
        /// so the result is 4.0 - 6.283 = -2.283. Inputs already in range, including exactly PI,
        /// are returned untouched.
        /// </summary>
        public static double Adjust2Pi(double angle_rad)
        {
            if (angle_rad >= -Math.PI && angle_rad <= Math.PI)
                return angle_rad;
        
            int k1 = (int)System.Math.Floor((angle_rad + Math.PI) / TWOPI);
            angle_rad -= k1 * TWOPI;
            // Corrects a result that rounding in the division can leave just below -PI.
            if (angle_rad < -Math.PI) angle_rad += TWOPI;

            return angle_rad;


        }
        /// <summary>
        /// Swaps the two values when needed so that afterwards min &lt;= max.
        /// </summary>
        public static void Sort(ref double min, ref double max)
        {
            if (min > max)
            {
                double v = min;
                min = max;
                max = v;
            }
        }

        //! Like "x % m", but ensures that the output is non-negative.
        // http://stackoverflow.com/questions/3753632/how-to-obtain-the-true-modulo-of-a-negative-number-in-c-sharp
        public static int Mod(int x, int m)
        {
            // C# % takes the sign of x. For example -7 % 3 is -1, and the last line turns that
            // into 2.
            int r = x % m;
            // M and b have the same sign, both negative
            if (x < 0 && m < 0) return r;
            // M is negative only
            if (m < 0) return r + m;
            // b is non-negative
            return r >= 0 ? r : r + m;
        }

        /// <summary>
        /// Gamma-encodes a linear 0-255 intensity with exponent 1/2.2. For example 128 gives
        /// (0.502)^0.4545, about 0.731, times 255, which rounds to 186.
        /// </summary>
        public static Int32 intensity_to_eye(Int32 linearval)
        {
            return (Int32)Math.Round(Math.Pow((Double)linearval / 255.0, 1.0 / 2.2) * 255.0);
        }

        /// <summary>
        /// Same gamma 2.2 encoding on a 0-1 fraction; screen_to_frac below is its inverse.
        /// </summary>
        public static Double frac_to_screen(Double intensity_frac)
        {
            Double G = 2.2;
            return Math.Pow(intensity_frac, 1.0 / G);
        }
        public static Double screen_to_frac(Double screen)
        {
            Double G = 2.2;
            return Math.Pow(screen, G);
        }

        /// <summary>
        /// Searches for a directory named exactly folderName (case-sensitive) among the children of
        /// the application base directory, then among the children of each parent in turn, looking
        /// at ten levels in total. The full path of the first match is returned.
        /// </summary>
        public static String getParentSourceCodeFolder(String folderName)
        {
            String basedir = AppDomain.CurrentDomain.BaseDirectory.ToString();
            try
            {
                DirectoryInfo di = new DirectoryInfo(basedir);

                //maximum 10 iterations
                for (int i = 0; i < 10; i++)
                {
                    DirectoryInfo found = di.GetDirectories().FirstOrDefault(k => k.Name == folderName);
                    if (found != null)
                    {
                        return found.FullName;
                    }
                    else
                    {
                        // Past the file-system root Parent becomes null, and the next
                        // GetDirectories call throws. That exception ends up in the catch below.
                        di = di.Parent;
                    }
                }
                throw new Exception("678H412G Source code folder not found, AppDomain.CurrentDomain.BaseDirectory={" + basedir + "}.");
            }
            catch (Exception ex)
            {
                // Every failure inside the try is rewrapped here, including the not-found
                // exception thrown just above. Callers therefore always see this message, with the
                // base directory and the inner exception's type and message appended.
                throw new Exception("HK6T8ID2 Source code folder not found, AppDomain.CurrentDomain.BaseDirectory={" + basedir + "}. Exception=" + ex.GetType().ToString() + ", Message=" + ex.Message);
            }
        }

        /// <summary>
        /// Scales every vertex in place. Each array must hold at least three entries, and only the
        /// first three are multiplied.
        /// </summary>
        public static void Scale(List<List<double[]>> allVertices, double value)
        {
            foreach (var v in allVertices)
                foreach (var ijk in v)
                {
                    ijk[0] = ijk[0] * value;
                    ijk[1] = ijk[1] * value;
                    ijk[2] = ijk[2] * value;
                }
        }
        public static void Scale(List<EVector3D> allVertices, double value)
        {
            for (int i = 0; i < allVertices.Count; i++)
            {
                // Writes the product back into each list slot, so the caller's list itself is
                // changed.
                allVertices[i] *= value;
            }
        }
        /// <summary>
        /// Computes the intersection of two closed polygons with Clipper. It may return no
        /// polygons, one polygon, or several. Coordinates are snapped to a 1e-4 grid on the way in,
        /// so finer detail is lost.
        /// </summary>
        public static List<List<EVector2D>> polygonIntersection(List<EVector2D> a, List<EVector2D> b)
        {
            var x = toclipper(a);
            var y = toclipper(b);
            var res = new List<List<IntPoint>>();
            Clipper c = new Clipper();
            c.AddPaths(x, PolyType.ptSubject, true);
            c.AddPaths(y, PolyType.ptClip, true);
            c.Execute(ClipType.ctIntersection, res);
            return to2D(res);
        }

        /// <summary>
        /// Unions one subject polygon with a set of clip polygons. Z values are discarded by the
        /// conversion, and every result vertex has z = 0.
        /// </summary>
        public static List<List<EVector3D>> polygonUnion(List<EVector3D> a, List<List<EVector3D>> b )
        {
            var x = toclipper(a);
            var y = toclipper(b);
            var res = new List<List<IntPoint>>();
            Clipper c = new Clipper();
            c.AddPaths(x, PolyType.ptSubject, true);
            c.AddPaths(y, PolyType.ptClip, true);
            c.Execute(ClipType.ctUnion, res);
            return fromclipper(res);
        }

        public static List<List<EVector3D>> fromclipper(List<List<IntPoint>> polygon)
        {
            var res = new List<List<EVector3D>>();
            foreach (var a in polygon)
            {
                // Inverse of toclipper: divides by 10000, so the IntPoint 12346 becomes 1.2346,
                // and sets z to 0.
                var p = a.Select(x => new EVector3D(x.X * (1.0 / 10000), x.Y * (1.0 / 10000), 0)).ToList();
                res.Add(p);
            }
            return res;
        }

        static List<List<EVector2D>> to2D(List<List<IntPoint>> polygon)
        {
            var res = new List<List<EVector2D>>();
            foreach (var a in polygon)
            {
                var p = a.Select(x => new EVector2D(x.X * (1.0 / 10000), x.Y * (1.0 / 10000))).ToList();
                res.Add(p);
            }
            return res;

        }

        static List<List<IntPoint>> toclipper(List<EVector3D> a)
        {
            // Wraps a single polygon in a one-element list so that the multi-polygon overload does
            // the work.
            return toclipper(new List<List<EVector3D>> { a });
        }
        static List<List<IntPoint>> toclipper(List<EVector2D> a)
        {
            return toclipper(new List<List<EVector2D>> { a });
        }

      static List<List<IntPoint>> toclipper(List<List<EVector3D>> pp )
        {
            var result = new List<List<IntPoint>>();
            foreach (var p in pp)
            {
                result.Add(
                    p.Select(x => new IntPoint(Math.Round(x.x * 10000), Math.Round(x.y * 10000))).ToList());
            }
            return result;
        }


        static List<List<IntPoint>> toclipper(List<List<EVector2D>> pp)
        {
            var result = new List<List<IntPoint>>();
            foreach (var p in pp)
            {
                result.Add(
                    p.Select(x => new IntPoint(Math.Round(x.x * 10000), Math.Round(x.y * 10000))).ToList());
            }
            return result;
        }

        /// <summary>
        /// Returns the next multiple of |step| strictly beyond d, in the direction of step's sign.
        /// With step 5: d = 7 gives 10, and d = 10 gives 15. With step -5: d = 7 gives 5, and d = 5
        /// gives 0.
        /// </summary>
        public static double naturalStep(double d, double step)
        {
            double ss = Math.Abs(step);
            double v = step < 0 ? Math.Floor(d / ss) : Math.Ceiling(d / ss);

            v *= ss;
            // When d already sits on a multiple, one more step is added so that the result always
            // moves away from d.
            if (v == d) v += step;

            return v;
        }

        /// <summary>
        /// Finds the closest points between two infinite 3D lines, each given by two points. sa and
        /// sb are the parameters along line1 and line2, where 0 is the first point and 1 the
        /// second. The two returned points are equal only when the lines actually meet. The method
        /// returns false, with null points, when either line is degenerate or the lines are near
        /// parallel.
        /// </summary>
        public static bool CalculateLineLineIntersection(
    EVector3D line1Point1, EVector3D line1Point2,
    EVector3D line2Point1, EVector3D line2Point2,
    out EVector3D resultSegmentPoint1, out EVector3D resultSegmentPoint2, out double sa, out double sb)
        {
            resultSegmentPoint1 = null;
            resultSegmentPoint2 = null;
            sa = 0;
            sb = 0;

            double EPS = 1.0E-07;

            EVector3D p1 = line1Point1;
            EVector3D p2 = line1Point2;
            EVector3D p3 = line2Point1;
            EVector3D p4 = line2Point2;

            EVector3D D13 = p1 - p3;
            EVector3D D43 = p4 - p3;
            // The squared length is compared with EPS, so a defining segment shorter than about
            // 3.2e-4 counts as degenerate.
            if (D43.squaredlen() < EPS)
            {
                return false;
            }
            
            EVector3D D21 = p2 - p1;
            if (D21.squaredlen() < EPS)
            {
                return false;
            }

            double r1 = D13.x * D43.x + D13.y * D43.y + D13.z * D43.z;
            double r2 = D43.x * D21.x + D43.y * D21.y + D43.z * D21.z;
            double r3 = D13.x * D21.x + D13.y * D21.y + D13.z * D21.z;
            double r4 = D21.x * D21.x + D21.y * D21.y + D21.z * D21.z;
            double r5 = D43.x * D43.x + D43.y * D43.y + D43.z * D43.z;
            double denom = r4 * r5 - r2 * r2;

            // Parallel lines have no single closest point
            if (Math.Abs(denom) < EPS)
            {
                return false;
            }
            double numer = r1 * r2 - r3 * r5;

            // sa and sb define where along the two lines (respectively) the closest
            // points lie.
            sa = numer / denom;
            // sb comes from sa, so it depends on the parallel check above having already ruled out
            // a near-zero denom.
            sb = (r1 + r2 * sa) / r5;

            // the point on the first line that is closest to the second line
            resultSegmentPoint1 = new EVector3D(p1.x + sa * D21.x, p1.y + sa * D21.y,
                                            p1.z + sa * D21.z);

            // this is the same other than using line2
            resultSegmentPoint2 = new EVector3D(p3.x + sb * D43.x, p3.y + sb * D43.y,
                                            p3.z + sb * D43.z);
            return true;
        }


        public static double rad2sec(double rad)
        {
            // Converts radians to arc-seconds; sec2rad below is the exact inverse.
            return rad*3600*180/Math.PI;
        }

        public static double sec2rad(double sec)
        {
            return sec *  Math.PI / 180 / 3600;
        }
        /// <summary>
        /// True when largeValue / smallValue is within 1e-9 of a whole number, so 0.3 and 0.9 match
        /// despite binary rounding. If smallValue is 0, the quotient is infinite or NaN and the
        /// test yields false.
        /// </summary>
        public static bool isMultiple(double smallValue, double largeValue)
        {
            double d = (largeValue / smallValue);
            double r = Math.Round(d);
            return Math.Abs(d - r) < 0.000000001;
        }

        /// <summary>
        /// Recursive factorial that returns 1 for every i &lt;= 1, including negative i. The int
        /// result exceeds its range for i above 12.
        /// </summary>
        public static int Factorial(int i)
        {
            if (i <= 1)
                return 1;
            return i * Factorial(i - 1);
        }

        //Take a desired step and make the step fromthe desired set: (1, 2 or 5)x n^x  
        // 1 -  eg: 0.1,   1,    10, 100, 1000 
        // 2 -  eg: 0.2,   2,    20, 200, 2000 
        // 5 -  eg: 0.5,   5,    50, 500, 5000 

        public static double FindNiceStep(double dOptimalStep, double unitScale = 1)
        {
            int i;
            // The out value from the overload is discarded; only the step is returned.
            return FindNiceStep(dOptimalStep, out i, unitScale);
        }

        //create a list of 3D vectors
        public static  List<EVector3D> scale(List<double[]> points, double scale)
        {
            if (points == null)
                return null;

            List<EVector3D> result = new List<EVector3D>(points.Count);

            foreach (double[] xyz in points)
            {
                result.Add(new EVector3D(xyz[0] * scale, xyz[1] * scale, xyz[2] * scale));
            }

            return result;
        }

        //create a list of 2D vectors
        public static List<EVector2D> scale(List<EVector2D> v, double scale)
        {
            if (v == null)
                return null;

            List<EVector2D> result = new List<EVector2D>(v.Count);
            foreach (EVector2D m in v)
            {
                result.Add(new EVector2D(m.x * scale, m.y * scale));
            }

            return result;
        }

        //create a list of vectors
        public static  List<EVector3D> scale(List<EVector3D> v, double scalex, double scaley, double scalez)
        {
            if (v == null)
                return new List<EVector3D>();
            
            List<EVector3D> result = new List<EVector3D>(v.Count);
            foreach (EVector3D m in v)
            {
                if(m == null) 
                    result.Add(null);
                else
                    result.Add(new EVector3D(m.x* scalex, m.y* scaley, m.z*scalez));
            }

            return result;
        }

        /// <summary>
        /// Shifts every point by (dx, dy, dz) into a new list. Null entries are kept as null. The
        /// list itself must not be null, since Select is called on it.
        /// </summary>
        public static List<EVector3D> offset(List<EVector3D> v, double dx, double dy, double dz)
        {
            return v.Select(k => (k != null) ? new EVector3D(k.x + dx, k.y + dy, k.z + dz) : null).ToList();
        }
        public static List<EVector2D> offset(List<EVector2D> v, double dx, double dy)
        {
            return v.Select(k => (k != (EVector2D)null) ? new EVector2D(k.x + dx, k.y + dy) : null).ToList();
        }

        /// <summary>
        /// Splits a flat point sequence into closed loops. A loop ends at the first point that
        /// equalTo matches the loop's first point. For example A B C A D E D gives [A B C A] and [D
        /// E D]. Trailing points that never close a loop are dropped.
        /// </summary>
        public static List<List<EVector3D>> getLoops(List<EVector3D> v)
        {
            var result = new List<List<EVector3D>>();
            if (v == null)
                return result;

            List<EVector3D> temp = new List<EVector3D>();

            for (int k = 0; k < v.Count; k++)
            {
                temp.Add(v[k]);

                // The Count > 1 check stops a single point from closing a loop with itself.
                if (temp.Count > 1 && (temp.First().equalTo(temp.Last())))
                {
                    result.Add(temp);
                    temp = new List<EVector3D>();
                }
            }

            return result;
        }

        /// <summary>
        /// Parses free-form degree text. Commas become decimal points. W or S anywhere makes the
        /// result negative. Any other character that is not a digit, '.' or '-' becomes a single
        /// separating space. For example "12°30'45\"W" becomes "12 30 45" with polaritet -1. The
        /// result is NaN unless parseLine reports one, two or three numbers.
        /// </summary>
        public static double parseDegreesMinutesSeconds_deg(string deg_min_sec)
        {
            double polaritet = 1;

            StringBuilder cleaned = new StringBuilder();
            foreach (char ch in deg_min_sec)
            {
                if (ch == ',')
                    cleaned.Append('.');
                else if (ch == 'W' || ch == 'S' || ch == 'w' || ch == 's')
                {
                    polaritet = -1;
                    cleaned.Append(' ');
                }
                else if ('0' <= ch && ch <= '9' || ch == '.' || ch == '-')
                    cleaned.Append(ch);
                else if (cleaned.Length != 0 && cleaned[cleaned.Length - 1] != ' ')
                    cleaned.Append(' ');
            }

            double[] results = new double[3];

            int ii = parseLine(cleaned.ToString().Trim(), results, 1);

            if (results.Length != 0)
            {
                // The degree field is wrapped into (-180, 180] before minutes and seconds are
                // combined with it.
                results[0] = normalizeAngleToRange180(results[0]);
            }

            if (ii == 3)
                return polaritet * toDegrees(results[0], results[1], results[2]);

            if (ii == 2)
                return polaritet * toDegrees(results[0], results[1], 0);

            if (ii == 1)
                return polaritet * results[0];

            return Double.NaN;
        }

        /// <summary>
        /// Wraps degrees into (-180, 180]. For example 190 gives k = 1 and -170. 540 gives k = 2
        /// and -180, which the second loop turns into 180.
        /// </summary>
        private static double normalizeAngleToRange180(double a)
        {
            int k = (int)Math.Round(a / 360);
            double aa = a - k * 360;
            while (aa > 180)
            {
                aa -= 360;
            }
            while (aa <= -180)
            {
                aa += 360;
            }

            return aa;
        }

        public static List<EVector3D> scale(List<EVector3D> v, double k)
        {
            // Uniform scale on all three axes, delegating to the per-axis overload, so null
            // entries are kept there as well.
            return scale(v, k, k, k);
        }

        /// <summary>
        /// Unlike offset, a null list here gives an empty list, while a null element makes k.x
        /// throw.
        /// </summary>
        public static List<EVector3D> translate(List<EVector3D> v, double dx, double dy, double dz)
        {
            if (v == null)
                return new List<EVector3D>();

            List<EVector3D> result = new List<EVector3D>(v.Count);
            foreach (EVector3D k in v)
                result.Add(new EVector3D(k.x  + dx, k.y + dy, k.z + dz));

            return result;
        }

        /// <summary>
        /// A null input gives an empty list; otherwise each value is multiplied into a new list.
        /// </summary>
        public static List<double> scale(List<double> v, double scale)
        {
            if (v == null)
                return new List<double>();

            List<double> result = new List<double>(v.Count);
            foreach (double d in v)
                result.Add(d * scale);

            return result;
        }

        public static double SphereVolume(double r)
        {
            // 4/3 * PI * r^3. A negative r gives a negative volume.
            return Math.PI * ((r * r * r) * 4) / 3;
        }
        /// <summary>
        /// Builds numLabels evenly spaced labels from 'from' to 'to', both ends included. Fewer
        /// than two labels gives just 'from'. Two decimals are used when jump, from or to is not
        /// whole after rounding to two places. For example 0 to 10 with five labels gives jump 2.5
        /// and "0.00", "2.50" ... "10.00". Formatting uses the current culture.
        /// </summary>
        public static List<string> calcLabels(double from, double to, int numLabels)
        {
            List<string> labels = new List<string>(numLabels);
            if (numLabels < 2)
            {
                labels.Add(from.ToString());
                return labels;
            }
            int gaps = numLabels - 1;
            double jump = (to - from) / gaps;

            int jumpD = calcNumDecimals(jump);
            int fromD = calcNumDecimals(from);
            int numDecimals = Math.Max(jumpD, fromD);
            numDecimals = 0;

            if (Math.Round(jump, 2) != Math.Round(jump))
                numDecimals = 2;
            if (Math.Round(from, 2) != Math.Round(from))
                numDecimals = 2;
            if (Math.Round(to, 2) != Math.Round(to))
                numDecimals = 2;

            for (int i = 0; i < numLabels; i++)
            {
                // Each label is computed from i directly, not by adding jump repeatedly, so the
                // last label is exactly 'to'.
                double d = (double)i * (to - from) / gaps + from;
                string s = d.ToString("F" + numDecimals);
                labels.Add(s);
            }
            return labels;
        }


        /// <summary>
        /// Passes the angles in order through a single ContinuousAngle instance shared across the
        /// whole list, so each output can depend on the inputs before it. The list must not be
        /// null.
        /// </summary>
        public static List<double> continuousAngle(List<double> v)
        {
            ContinuousAngle continuousAngle = new ContinuousAngle();

            List<double> listOfAngles = new List<double>(v.Count);

            foreach (var angle in v)
            {
                listOfAngles.Add(continuousAngle.getContinuousAngle(angle));
            }
            return listOfAngles;
        }

        /// <summary>
        /// Assigns each input point a distance-along-route value. It builds a smoothed copy of the
        /// route, computes cumulative values along that copy, and projects each original point onto
        /// it. The output has one entry per input point. Null input gives null, empty input gives
        /// an empty list, and a single point gives [0].
        /// </summary>
        public static List<double> calculateReasonableKpLine(List<EVector3D> allPoints_cm)
        {
            if(allPoints_cm == null)
                return null;

            if(allPoints_cm.Count == 0)
                return new List<double>();

            if(allPoints_cm.Count == 1)
                return new List<double>() { 0 };

            // scale builds new vectors, so zeroing z below changes only the copy and leaves the
            // caller's points intact.
            List<EVector3D> allPoints_m  = scale(allPoints_cm, 1);
            foreach(var m in allPoints_m)
                m.z = 0;

            // Two rounds of interpolation at 100 followed by ten smoothing passes with mask 7.
            for(int gg = 0; gg < 2; gg++)
            {
                allPoints_m = interpolatePolyline(allPoints_m, 100, false, false);
                allPoints_m = Smooth(allPoints_m, 7, 10, null);
            }

             

            List<double> kpLine_m = scale(calculateDal( allPoints_m), 0.00001);
            List<double> result_cm = new List<double>(allPoints_cm.Count);

            if (kpLine_m.Count > 1)
            {
                ETouchTree bostufftree = new ETouchTree(allPoints_m, 0.01);

                foreach (EVector3D p in allPoints_cm)
                {
                    int segIndex;
                    double bulk;
                    // Finds the segment of the smoothed line nearest to p, and the fraction bulk
                    // along that segment.
                    bostufftree.FindNearestAlong(p, null, out segIndex, out bulk, false);

                    // Linear interpolation between the values at the segment's two ends. For
                    // example values 2.0 and 2.5 with bulk 0.4 give 2.2.
                    double bostuff = kpLine_m[segIndex] + (kpLine_m[segIndex + 1] - kpLine_m[segIndex]) * bulk;
                    result_cm.Add(bostuff);
                }
            }
            else
            {
                for (int i = 0; i < allPoints_cm.Count; i++)
                    result_cm.Add(0);
            }
            return result_cm;
        }

        /// <summary>
        /// Turns a height into a fixed-point integer: 1.23456 becomes 123456. Contour levels are
        /// then compared exactly, with no floating-point drift.
        /// </summary>
        private static long scalez(double cm)
        {
            return (long)(Math.Round(cm * 100000));
        }

        /// <summary>
        /// Appends contour segments, as consecutive point pairs, where the planes z = level cross
        /// the triangle. Levels are whole multiples of Step, and only those in [From, To) are
        /// emitted. When ignore_iso_cm is non-zero, levels that are multiples of it are skipped. A
        /// triangle spanning more than 100 levels, or a Step that scales below 1, produces nothing.
        /// </summary>
        public static void getIsoLinesForTriangle(EVector3D[] triangle, double From, double To, double Step, List<EVector3D> isoSegments, double ignore_iso_cm = 0)
        {
            long s_from = scalez(From);
            long s_to = scalez(To);
            long s_step = scalez(Step);
            // The offset is a large negative multiple of the step. It keeps (z - s_offset)
            // positive, so integer division rounds down instead of toward zero for negative
            // heights. Level k stands for the height k * s_step + s_offset.
            long s_offset = -s_step * 1000000;

            if (s_step < 1)
                return;

            long z0 = scalez(triangle[0].z);
            long z1 = scalez(triangle[1].z);
            long z2 = scalez(triangle[2].z);
            long minz = long.MaxValue;
            long maxz = long.MinValue;

            if (z0 < minz) minz = z0;
            if (z0 > maxz) maxz = z0;
            if (z1 < minz) minz = z1;
            if (z1 > maxz) maxz = z1;
            if (z2 < minz) minz = z2;
            if (z2 > maxz) maxz = z2;


            if (maxz < s_from) return;
            if (minz > s_to) return;


            // Index of the lowest level at or above minz (a rounded-up division), and of the
            // highest level at or below maxz. For example, Step 1 with z from 2.5 to 5.2 gives the
            // levels for heights 3, 4 and 5, so numStepse = 3.
            long minLevel = (minz - s_offset + s_step - 1)/ s_step;
            long maxLevel = (maxz - s_offset )/ s_step;
            long numStepse = maxLevel - minLevel + 1;

            if (numStepse == 0)
                return;

            if (numStepse > 100)
                return;

            // Two slots per level, because a level plane that cuts the triangle crosses exactly
            // two of its edges.
            EVector3D[] cutPoints = new EVector3D[numStepse * 2];


            // The edges are walked in cyclic order. Around a closed loop, a level is crossed once
            // going up and once going down. Rising edges write slot 0 and falling edges (after the
            // swap, arrayOffset 1) write slot 1, so the two crossings never overwrite each other.
            for (int k = 0; k < 3; k++)
            {
                EVector3D basePoint = triangle[k];
                EVector3D neighbourPoint = triangle[(k + 1) % 3];
                long baseZ = scalez(basePoint.z);
                long neighbourZ = scalez(neighbourPoint.z);
                long arrayOffset = 0;

                if (baseZ > neighbourZ)
                {
                    arrayOffset++;
                    EVector3D temp = basePoint;
                    basePoint = neighbourPoint;
                    neighbourPoint = temp;
                    long v1 = baseZ;
                    baseZ = neighbourZ;
                    neighbourZ = v1;
                }
                // k1 is the level at or just below the lower end of the edge, so the first zValue
                // may lie under baseZ. That is why the check below skips it.
                long k1 = (baseZ - s_offset) / s_step;
                arrayOffset += (k1 - minLevel) * 2;

                long zValue = k1 * s_step + s_offset;
                while (zValue < neighbourZ) 
                {
                    if (zValue >= baseZ) //zValue may be smaller
                    {
                        // Linear interpolation along the edge. Crossings are taken over [baseZ,
                        // neighbourZ), so a level that passes exactly through the upper vertex is
                        // not counted on this edge.
                        EVector3D v1 = ((neighbourPoint - basePoint) * (zValue - baseZ) / (double)(neighbourZ - baseZ)) + basePoint;
                        cutPoints[arrayOffset] = v1;
                    }

                    arrayOffset += 2;
                    zValue += s_step;
                }
            }
            int k2 = 0;
            for (long k3 = minLevel; k3 <= maxLevel; k3++)
            {
                long currentZ = k3 * s_step + s_offset;
                bool b = (s_from <= currentZ && currentZ < s_to);
                bool b3 = true;
                if (ignore_iso_cm != 0)
                {
                    long s_ignore_iso_cm = scalez(ignore_iso_cm);
                    // currentZ is a true scaled height. With Step 0.5 and ignore_iso_cm 5, the
                    // levels at 0, 5, 10 and so on are left out.
                    b3 = !(currentZ % s_ignore_iso_cm == 0);
                }
                if (b && b3)
                {
                    var a = cutPoints[k2];
                    var b1 = cutPoints[k2 + 1];
                    // A slot can stay null when a level only touches a vertex. Equal endpoints
                    // would give a zero-length segment, so such pairs are skipped.
                    if (a != null && b1 != null && !a.equalTo(b1)) //though it could be at a corner of a triangle...
                    {
                        isoSegments.Add(a);
                        isoSegments.Add(b1);
                    }
                }
                k2 += 2;
            }
        }

        /// <summary>
        /// Estimates terrain slope and its direction by fitting a plane to the samples. slope and
        /// direction are written only when the method returns true, which needs at least three
        /// samples both before and after filtering. A null refDir defaults to (0, 1).
        /// </summary>
        public static bool GetSlopeFromSamples(EVector2D pos_cm, double ignoreWidth, EVector2D refDir, ref double slope, ref double direction, List<EVector3D> samples)
        {
            if(samples == null || samples.Count < 3)
            {
                // Not enough data 
                return false;
            }
            if(refDir == null)
                refDir = new EVector2D(0, 1);

            if(ignoreWidth > 0)
            {
                // Samples whose distance from pos_cm, measured along this normalized hat() of
                // refDir, is less than half of ignoreWidth are removed before fitting.
                EVector2D pointingToPos = new EVector2D(refDir).hat();
                pointingToPos.normalize(1);
                List<EVector3D> newSamples = new List<EVector3D>();
                foreach(EVector3D p in samples)
                {
                    if (!(Math.Abs(pointingToPos.dot(new EVector2D(p) - pos_cm)) < ignoreWidth * 0.5))
                    {
                        newSamples.Add(p);
                    }
                }
                samples = newSamples;
                if (samples.Count < 3)
                {
                    return false;
                }
            }

            EPlane plane = new EPlane(samples, EPlane.FitMethod.WeightedLeastSquare);
            EVector3D northPole = new EVector3D(0, 0, 1);

            // Slope is the angle between the fitted plane's normal and vertical, so a flat plane
            // gives zero.
            slope = northPole.Angle(plane.m_N);
            
            // The negated horizontal part of the normal is used. Direction is the signed angle
            // from refDir to it.
            EVector2D dir2 = new EVector2D(-plane.m_N.x, -plane.m_N.y);
            direction = refDir.angleSigned(dir2);
            return true;
        }
        public static double slope_degrees_to_percent(double slope_deg)
        {
            // Returns the tangent as a ratio: 45 degrees gives 1.0.
            return Math.Tan(slope_deg* Math.PI/180);
        }

        /// <summary>
        /// Smooths each inner list independently with the same strength and progress callback.
        /// </summary>
        public static List<List<double>> Smooth(List<List<double>> a, int nStrength, geometryProgress progress = null)
        {
            List<List<double>> r = new List<List<double>>();
            foreach(var l in a)
            {
                r.Add(Smooth(l, nStrength, progress));
            }
            return r;
        }
        /// <summary>
        /// Applies nStrength passes of three-point averaging. Progress reports the fraction
        /// (i+1)/nStrength before each pass. With nStrength &lt;= 0 the same list instance is
        /// returned unchanged.
        /// </summary>
        public static List<double> Smooth(List<double> a, int nStrength, geometryProgress progress = null)
        {
           
            for (int i = 0; i < nStrength; i++)
            {
                if (progress != null)
                    progress((i + 1.0) / nStrength);

                a = doSmooth(a);
            }
            return a;
        }
        /// <summary>
        /// Smooth this list.  The edges will be flat.
        /// Smoothed value = average of the neighbours and itself.
        /// </summary>
        private static List<double> doSmooth(List<double> v)
        {
            if(v == null)
                return null;
            if(v.Count == 0)
                return new List<double>();

            // Results go to a new list, so each average uses the previous pass's values and not
            // ones already smoothed in this pass. For example [0, 3, 6, 0] becomes [0, 3, 3, 0].
            List<double> result = new List<double>(v.Count);
            // Lists shorter than three have no interior points, so they are copied as they are.
            if(v.Count < 3)
            {
                result.AddRange(v);
                return result;
            }
           
            result.Add(v[0]);

            for (int i = 1; i <= v.Count - 2; i++)
            {
                double val = 0;
                for (int j = i - 1; j <= i + 1; j++)
                {
                    val += v[j];
                }
                result.Add(val / 3);
            }
            result.Add(v[v.Count - 1]);
            return result;
        }

        /// <summary>
        /// Runs nStrength passes of the per-axis vector smoothing and reports progress as in the
        /// scalar overload. A null list gives null.
        /// </summary>
        public static List<EVector3D> Smooth(List<EVector3D> v, int nAxisMask, int nStrength, geometryProgress progress = null)
        {
            if(v == null)
                return null;

            for (int i = 0; i < nStrength; i++)
            {
                if(progress != null)
                    progress((i+1.0)/nStrength);

                v = doSmooth(v, nAxisMask);
            }

            return v;
        }

    }
}
