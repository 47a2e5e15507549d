/*
 * Self-checks for the shared parsing, formatting, path and time helpers. Each public static method
 * feeds fixed inputs to EUtil, ParsingTool, PathTool or an extension method and returns true only
 * if every expected result matches. Private helpers such as checkthat, checkRelative, testss and
 * testffs each compare one case, so the public methods stay as chains of calls. The methods take
 * no arguments and share no state, so they can run in any order. Several failure cases first put a
 * known value in a ref variable and then check that the call left it unchanged.
 */
#nullable enable
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace Alvetro.Utils
{
    /// <summary>
    /// Holds only static members, and none of them keeps data between calls, so one check cannot
    /// affect another.
    /// </summary>
    public class EUtilQuickTest
    {
        /// <summary>
        /// Every unit name must be such that no other unit name is a suffix of it, otherwise a
        /// trailing-unit match could pick the shorter unit.
        /// </summary>
        public static bool no_unit_ends_with_another_unit()
        {
            // The whole result comes from EUtil.unit_table_sanity; this wrapper adds no checks of
            // its own.
            return EUtil.unit_table_sanity();
        }

        /// <summary>
        /// Exact == is kept for conversions whose results are whole powers of ten or a fixed
        /// literal, such as 1 m giving 100 cm. The degree case goes through isApprox and the kp to
        /// sta case through isRoughly, because those results are not exact in floating point or are
        /// only expected to be near 33.
        /// </summary>
        public static bool convert()
        {
            // Non-short-circuit & is used so every conversion is evaluated even after one fails;
            // the result is true only if all hold.
            return true
                & EUtil.convert(1, "m", "cm") == 100
                & EUtil.convert(1, "m", "mm") == 1000
                & EUtil.convert(100, "cm", "m") == 1
                & EUtil.convert(1, "m", "usft") == 3.28083333333333333333
                & EUtil.convert(1, "s", "ms") == 1000
                & EUtil.convert(1, "ms", "s") == 0.001
                & EUtil.convert(180, "deg", "rad").isApprox(Math.PI)
                & EUtil.convert(1, "kp", "sta").isRoughly(33)
                ;
        }

        /// <summary>
        /// Covers three groups of input: text that must be rejected, plain and unit-suffixed
        /// distances read with the metric scheme, and plus notation read with both schemes. In the
        /// metric scheme "100 m" is expected to give 0.1 and "3000 ft" roughly 1, so the result is
        /// not in the unit of the input text.
        /// </summary>
        public static bool Parsekp()
        {
            // No later case expects 123456, so finding it after a rejected input can only mean x
            // was not written.
            double x = 123456;
            // The scheme argument decides how a bare number or plus notation is read. "10" is
            // expected to give 10 with the metric scheme but 0.3048 with the usft scheme, and
            // "30+90" gives 120 in the metric scheme while "30+10" gives roughly 1 in the usft
            // scheme.
            var m = UnitScheme.createMetricScheme();
            var u = UnitScheme.createUsftScheme();
            // Mixing & with && relies on precedence: & binds tighter, so each line groups as (call
            // && x == value) & next call. A failed parse must leave x unchanged, which is why x is
            // checked against its prior value.
            return true
                & EUtil.ParseWithKPUnit("", ref x, m) == false && x == 123456
                & EUtil.ParseWithKPUnit("X", ref x, m) == false && x == 123456
                & EUtil.ParseWithKPUnit("STA", ref x, m) == false && x == 123456

                & EUtil.ParseWithKPUnit("KP 0.1", ref x, m) && x == 0.1
                & EUtil.ParseWithKPUnit("KP 1", ref x, m) && x == 1
                & EUtil.ParseWithKPUnit("0.1 KP", ref x, m) && x == 0.1
                & EUtil.ParseWithKPUnit("100m", ref x, m) && x == 0.1
                & EUtil.ParseWithKPUnit("100 m", ref x, m) && x == 0.1
                & EUtil.ParseWithKPUnit("3000 ft", ref x, m) && x.isRoughly(1)

                & EUtil.ParseWithKPUnit("100+00 STA", ref x, m) && x.isRoughly(3)
                & EUtil.ParseWithKPUnit("100+99 STA", ref x, m) && x.RoundTo(4) == 3.0782
                & EUtil.ParseWithKPUnit("101+00 STA", ref x, m) && x.RoundTo(4) == 3.0785
                & EUtil.ParseWithKPUnit("0.1", ref x, m) && x == 0.1
                & EUtil.ParseWithKPUnit("10", ref x, m) && x == 10
                & EUtil.ParseWithKPUnit("100", ref x, m) && x == 100
                & EUtil.ParseWithKPUnit("30+90", ref x, m) && x == 120

                & EUtil.ParseWithKPUnit("30+10", ref x, u) && x.isRoughly(1)
                & EUtil.ParseWithKPUnit("30+00", ref x, u) && x.isRoughly(1)
                & EUtil.ParseWithKPUnit("300+00", ref x, u) && x.isRoughly(9)
                & EUtil.ParseWithKPUnit("1", ref x, u) && x.RoundTo(5) == 0.03048
                & EUtil.ParseWithKPUnit("0+99", ref x, u) && x.RoundTo(2) == 0.03
                & EUtil.ParseWithKPUnit("10", ref x, u) && x.RoundTo(5) == 0.3048
                ;
        }

        public static bool Parse1()
        {
            // Parse accepts either decimal mark, simple arithmetic, functions, spaces as thousand
            // separators and any trailing unit text, which it ignores when no target unit is
            // given.
            double d = 0;
            // Each case is wrapped in parentheses, so the && inside one case cannot join with the
            // next case. qq holds the first batch, and the next statement extends it with the same
            // non-short-circuit &.
            var qq = true
                & (EUtil.Parse("4", ref d) && d == 4)
                & (EUtil.Parse("1.2", ref d) && d == 1.2)
                & (EUtil.Parse("1,2", ref d) && d == 1.2)
                & (EUtil.Parse("6*2", ref d) && d == 12)
                & (EUtil.Parse(" 12", ref d) && d == 12)
                & (EUtil.Parse("(6+2)*2", ref d) && d == 16)
                & (EUtil.Parse("1.2 m", ref d) && d == 1.2)
                & (EUtil.Parse("1,2 m", ref d) && d == 1.2)
                & (EUtil.Parse(" 12 m", ref d) && d == 12)
                & (EUtil.Parse("1.2 j", ref d) && d == 1.2)
                & (EUtil.Parse("1,2 j", ref d) && d == 1.2)
                & (EUtil.Parse(" 12 j", ref d) && d == 12)
                & (EUtil.Parse("3 rrr", ref d) && d == 3)
                & (EUtil.Parse("3 rrr/q", ref d) && d == 3)
                & (EUtil.Parse("3rrr", ref d) && d == 3)

                & (EUtil.Parse("3 m3", ref d) && d == 3)
                & (EUtil.Parse("3 m/s", ref d) && d == 3)
                & (EUtil.Parse("-3 m3", ref d) && d == -3)
                & (EUtil.Parse("-3 m/s", ref d) && d == -3)
                & (EUtil.Parse("+3 m3", ref d) && d == 3)
                & (EUtil.Parse("+3 m/s", ref d) && d == 3)
                & (EUtil.Parse("-3 m3/s", ref d) && d == -3)
                & (EUtil.Parse("4+sqrt(9)", ref d) && d == 7)
                & (EUtil.Parse("4+sqrt(9)*2", ref d) && d == 10)
                & (EUtil.Parse("8/2", ref d) && d == 4)
                & (EUtil.Parse("10+2", ref d) && d == 12)
                ;
            // Exponent forms are read as one number even when there are spaces inside, so "1E -
            // 06" still gives 1E-6. In "1E-06m" the m is not taken as part of the exponent. Unary
            // signs are also covered: "-3" and "0-3" must both give -3.
            qq = qq
                & (EUtil.Parse("10-2", ref d) && d == 8)
                & (EUtil.Parse("3*1E3", ref d) && d == 3 * 1000)
                & (EUtil.Parse("2E3", ref d) && d == 2 * 1000)
                & (EUtil.Parse("(3+1)*2", ref d) && d == 8)
                & (EUtil.Parse("(3+1)*(2+2)", ref d) && d == 16)
                & (EUtil.Parse("1.4E-6", ref d) && d == 1.4E-6)
                & (EUtil.Parse("1E-6", ref d) && d == 1E-6)
                & (EUtil.Parse("1E-06", ref d) && d == 1E-6)
                & (EUtil.Parse("1 000", ref d) && d == 1000)
                & (EUtil.Parse(" 1 000 000 ", ref d) && d == 1000000)
                & (EUtil.Parse(" 1 000 000 tt", ref d) && d == 1000000)
                & (EUtil.Parse(" 1 000", ref d) && d == 1000)
                & (EUtil.Parse("3*3", ref d) && d == 9)
                & (EUtil.Parse("18/3", ref d) && d == 6)
                & (EUtil.Parse("18+3", ref d) && d == 21)
                & (EUtil.Parse("18-3", ref d) && d == 15)
                & (EUtil.Parse("sqrt(9)*2", ref d) && d == 6)
                & (EUtil.Parse("3^2", ref d) && d == 9)
                & (EUtil.Parse("cos(0)", ref d) && d == 1)
                & (EUtil.Parse("sin(0)", ref d) && d == 0)
                & (EUtil.Parse("-3", ref d) && d == -3)
                & (EUtil.Parse("0-3", ref d) && d == -3)
                & (EUtil.Parse("1E - 06", ref d) && d == 1E-6)
                & (EUtil.Parse("1E-06m", ref d) && d == 1E-6)
                & (EUtil.Parse("1E-06 m", ref d) && d == 1E-6)
                & (EUtil.Parse("1E-06 m2", ref d) && d == 1E-6)
                ;
            // Reset before the failure cases so each one can prove d is left untouched when
            // parsing fails.
            d = 123;
            // Any input without a digit is rejected. That includes null, the empty string, a lone
            // sign with or without spaces around it, and unit text alone such as "m/s".
            return qq
                // fail cases            
                & (EUtil.Parse("", ref d) == false && d == 123)
                & (EUtil.Parse("A", ref d) == false && d == 123)
                & (EUtil.Parse("m/s", ref d) == false && d == 123)
                & (EUtil.Parse(null, ref d) == false && d == 123)
                & (EUtil.Parse(" -", ref d) == false && d == 123)
                & (EUtil.Parse(" - ", ref d) == false && d == 123)
                & (EUtil.Parse("-", ref d) == false && d == 123)
                & (EUtil.Parse("+", ref d) == false && d == 123)
                & (EUtil.Parse("- ", ref d) == false && d == 123)
                & (EUtil.Parse(" ", ref d) == false && d == 123)
                ;
        }

        public static bool Parse2()
        {
            // d is reused across every case, and each successful parse overwrites it. Mixed units
            // are converted before they are added: "3m+ 20cm" in cm is 300 + 20 = 320. Volumes
            // also convert, so "2E3 L" is 2000 L, which is 2 m3, and "1000 cm3" is 1 L.
            double d = 0;
            // With a target unit the trailing unit is converted into it; an expression without a
            // unit is taken as already in the target unit. Mixed units such as "3m+ 20cm" are
            // summed after conversion.
            var it = true
                & EUtil.Parse("-123.5m/s", ref d, unit: "m/s") && d == -123.5
                & EUtil.Parse("3*4 m", ref d, unit: "m") && d == 12
                & EUtil.Parse("3*4 m", ref d, unit: "cm") && d == 1200
                & EUtil.Parse("1,5 m", ref d, unit: "m") && d == 1.5

                & EUtil.Parse("6 mm", ref d, unit: "m") && d == 6*0.001
                & EUtil.Parse("6mm ", ref d, unit: "m") && d == 6*0.001

                & EUtil.Parse("5 m/s", ref d, unit: "m/s") && d == 5
                & EUtil.Parse("100 cm", ref d, unit: "m") && d == 100*0.01
                & EUtil.Parse("1 m", ref d, unit: "cm") && d == 1*100
                & EUtil.Parse("2 m", ref d, unit: "mm") && d == 2*1000
                & EUtil.Parse("2 mm", ref d, unit: "mm") && d == 2
                & EUtil.Parse("2 mm", ref d, unit: "cm") && d == 0.2
                & EUtil.Parse("2mm", ref d, unit: "cm") && d == 0.2
                & EUtil.Parse("2s", ref d, unit: "ms") && d == 2000
                & EUtil.Parse("2.12 s", ref d, unit: "ms") && d == 2.12*1000
                & EUtil.Parse("3 m3", ref d, unit: "m3") && d == 3
                & EUtil.Parse("1000 L", ref d, unit: "m3") && d == 1
                & EUtil.Parse("1000 cm3", ref d, unit: "L") && d == 1


                & EUtil.Parse("180 deg", ref d, unit: "rad") && d.isApprox(180 * Math.PI / 180)
                & EUtil.Parse("180 deg", ref d, unit: "°") && d == 180
                & EUtil.Parse("180 °", ref d, unit: "deg") && d == 180
                & EUtil.Parse("180 °", ref d, unit: "rad") && d.isApprox(180 * Math.PI / 180)

                & EUtil.Parse("2*3", ref d, unit: "m") && d == 2 * 3
                & EUtil.Parse("(2*3)*2", ref d, unit: "m") && d == (2 * 3) * 2
                & EUtil.Parse("(9)", ref d, unit: "m") && d == 9
                & EUtil.Parse("sqrt(9)", ref d, unit: "m") && d == 3
                & EUtil.Parse("(8/2)", ref d, unit: "m") && d == 4
                & EUtil.Parse("4", ref d, unit: "m") && d == 4
                & EUtil.Parse("4", ref d, unit: "s") && d == 4
                & EUtil.Parse("7-2", ref d, unit: "m") && d == 5
                & EUtil.Parse("2-7", ref d, unit: "m") && d == -5
                & EUtil.Parse("-1-2", ref d, unit: "m") && d == -3

                & EUtil.Parse("-6", ref d, unit: "m") && d == -6
                & EUtil.Parse("+8", ref d, unit: "m") && d == 8

                & EUtil.Parse("3m+ 20cm", ref d, unit: "cm") && d == 320
                & EUtil.Parse("3m+ 20cm", ref d, unit: "m") && d == 3.2
                & EUtil.Parse("2E3 L", ref d, unit: "m3") && d == 2
                
                & EUtil.Parse("12", ref d, unit: "uu") && d == 12
                & EUtil.Parse("12 uu", ref d, unit: "uu") && d == 12
                ;
            // An unknown unit or one that cannot convert to the target (m/s to m) must fail and
            // leave d unchanged.
            d = 123;
            // "12 uu" succeeds with target "uu" but "12 k" fails. When a target unit is given, an
            // unrecognised trailing unit is rejected rather than ignored as it is in Parse1.
            return it
                & EUtil.Parse("12 k", ref d, unit: "uu") == false && d == 123
                & EUtil.Parse("12 m/s", ref d, unit: "m") == false && d == 123
                & EUtil.Parse("", ref d, unit: "uu") == false && d == 123
                & EUtil.Parse(null, ref d, unit: "uu") == false && d == 123
                & EUtil.Parse("A", ref d, unit: "uu") == false && d == 123
                & EUtil.Parse("-", ref d, unit: "uu") == false && d == 123
                ;
        }

        /// <summary>
        /// With input ".99", both the fff and the ffffff formats must give 990 ms. A fraction field
        /// wider than three digits therefore still reports milliseconds, not a larger unit.
        /// </summary>
        public static bool extractTimeTest()
        {
            bool ok = true;
            // Extra trailing digits beyond the format are ignored, and fractions shorter than the
            // fff field are scaled, so ".99" becomes 990 ms.
            return true
                & ok & checkthat("20121231235959999", "yyyyMMddHHmmssfff", 2012, 12, 31, 23, 59, 59, 999)
                & ok & checkthat("20121231235959999509", "yyyyMMddHHmmssfff", 2012, 12, 31, 23, 59, 59, 999)
                & ok & checkthat("235959.99", "HHmmss.fff", -1, -1, -1, 23, 59, 59, 990)
                & ok & checkthat("235959.99", "HHmmss.ffffff", -1, -1, -1, 23, 59, 59, 990)
                & ok & checkthat("142420.9", "HHmmss.fff", -1, -1, -1, 14, 24, 20, 900)
                ;
        }

        /// <summary>
        /// Fields the format does not contain stay at -1, so the expected values for date parts of
        /// a time-only format are -1.
        /// </summary>
        static bool checkthat(string time, string format, int year, int month, int day, int hour, int min, int sec, int ms)
        {
            // Fresh locals are created on each call, so no field value carries over from an
            // earlier case.
            int _year = -1;
            int _month = -1;
            int _day = -1;
            int _hour = -1;
            int _min = -1;
            int _sec = -1;
            int _ms = -1;
            // Results are read only from the ref arguments; nothing else from this call is used.
            ParsingTool.extractTime(time, format, ref _year, ref _month, ref _day, ref _hour, ref _min, ref _sec, ref _ms);
            // All seven fields must match, so one wrong field makes the whole case false.
            return true
                & _year == year
                & _month == month
                & _day == day
                & _hour == hour
                & _min == min
                & _sec == sec
                & _ms == ms
                ;
        }

        /// <summary>
        /// Worked cases: with format "yyyy-MM-dd HH:mm", the seconds in the input are dropped and
        /// the result is 23:59:00. With "HH:mm.ss.fff" against text that has no fraction, the
        /// seconds still parse and the milliseconds are 0. Trailing "XXXXX" where ".fff" is
        /// expected gives MinValue.
        /// </summary>
        public static bool parseTimeTest()
        {
            bool ok = true;

            // parseTime yields DateTime.MinValue when trailing text does not match; text longer
            // than the format is cut to it, and a missing trailing fraction is tolerated.
            return true
                & ok & check("2015-12-31 23:59:59.999", "yyyy-MM-dd HH:mm:ss.fff", new DateTime(2015, 12, 31, 23, 59, 59, 999))
                & ok & check("2015-12-31 23:59:59.999", "yyyy-MM-dd HH:mm:ss", new DateTime(2015, 12, 31, 23, 59, 59, 000))
                & ok & check("2015-12-31 23:59:59", "yyyy-MM-dd HH:mm:ss", new DateTime(2015, 12, 31, 23, 59, 59, 000))
                & ok & check("2015-12-31 23:59:59XXXXX", "yyyy-MM-dd HH:mm:ss.fff", DateTime.MinValue)
                & ok & check("2015-12-31 23:59:59.999", "yyyy-MM-dd HH:mm:ss", new DateTime(2015, 12, 31, 23, 59, 59, 000))
                & ok & check("2015-12-31 23:59:59.999", "yyyy-MM-dd HH:mm", new DateTime(2015, 12, 31, 23, 59, 00, 000))
                & ok & check("2015-12-31 23:59:59", "yyyy-MM-dd HH:mm.ss.fff", new DateTime(2015, 12, 31, 23, 59, 59, 000))
                ;
        }

        /// <summary>
        /// DateTime == compares ticks only and ignores Kind, so any sub-millisecond difference
        /// would fail the case but a difference in Kind would not.
        /// </summary>
        static bool check(string s, string format, DateTime expectedTime)
        {
            return ParsingTool.parseTime(s, format) == expectedTime;
        }

        /// <summary>
        /// Dashes, spaces and a dot all work as separators between digit groups. A fraction of one
        /// to five digits is scaled to milliseconds, so ".67900" gives 679 and ".9" gives 900.
        /// Seconds are optional but minutes are not: "yyyy MMdd HHmm" is the shortest accepted
        /// form, and anything shorter gives MinValue.
        /// </summary>
        public static bool parseTimeForgiving()
        {
            bool ok = true;
            // Digit groups must be complete: a partial hour, minute or second group gives
            // DateTime.MinValue, as does any out-of-range field.
            return true
                & ok & EUtil.parseTimeForgiving("2023-05-26 06-29-33.67900") == new DateTime(2023, 5, 26, 6, 29, 33, 679)

                & ok & EUtil.parseTimeForgiving("2024 1231 2359") == new DateTime(2024, 12, 31, 23, 59, 00, 0)
                & ok & EUtil.parseTimeForgiving("2024 1231 2359 59") == new DateTime(2024, 12, 31, 23, 59, 59, 0)
                & ok & EUtil.parseTimeForgiving("2024 1231 2359 59.999") == new DateTime(2024, 12, 31, 23, 59, 59, 999)
                & ok & EUtil.parseTimeForgiving("2024 1231 2359 59.99") == new DateTime(2024, 12, 31, 23, 59, 59, 990)
                & ok & EUtil.parseTimeForgiving("2024 1231 2359 59.9") == new DateTime(2024, 12, 31, 23, 59, 59, 900)
                & ok & EUtil.parseTimeForgiving("2024 1231 2359 5") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("2024 1231 235") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("2024 1231 23") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("2024 1231 2") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("2024 1231") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("2024 123") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("2024 12") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("2024 1") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("2024") == DateTime.MinValue
                & ok & EUtil.parseTimeForgiving("202") == DateTime.MinValue

                & ok & EUtil.parseTimeForgiving("2024 1231 2359 60.999") == DateTime.MinValue // invalid ss
                & ok & EUtil.parseTimeForgiving("2024 1231 2360 59.999") == DateTime.MinValue // invalid mm
                & ok & EUtil.parseTimeForgiving("2024 1231 2459 59.999") == DateTime.MinValue // invalid HH
                & ok & EUtil.parseTimeForgiving("2024 1232 2359 59.999") == DateTime.MinValue // invalid dd
                & ok & EUtil.parseTimeForgiving("2024 1331 2359 59.999") == DateTime.MinValue // invalid MM

                ;
        }

        /// <summary>
        /// Worked case: "c:\my\file.txt" against "c:\my\root" needs one step up, which gives
        /// "..\file.txt". The UNC group repeats the drive cases, then repeats them again with the
        /// server name in another case. The last two groups use a different drive or server, so the
        /// expected relative text is the input itself.
        /// </summary>
        public static bool TestRelativePath()
        {
            bool ok = true;
            // Drive letters and UNC server names compare case-insensitively; a different drive or
            // server gives back the absolute path unchanged. "rootFile" must not be treated as
            // inside "root".
            return true
                & ok & checkRelative("c:\\my\\root\\file.txt", "c:\\my\\root", "file.txt")
                & ok & checkRelative("c:\\my\\root\\tt\\file.txt", "c:\\my\\root", "tt\\file.txt")
                & ok & checkRelative("c:\\my\\file.txt", "c:\\my\\root", "..\\file.txt")
                & ok & checkRelative("c:\\my\\rootFile", "C:\\my\\root", "..\\rootFile")

                & ok & checkRelative("\\\\my\\root\\file.txt", "\\\\my\\root", "file.txt")
                & ok & checkRelative("\\\\my\\root\\tt\\file.txt", "\\\\my\\root", "tt\\file.txt")
                & ok & checkRelative("\\\\my\\file.txt", "\\\\my\\root", "..\\file.txt")

                & ok & checkRelative("\\\\MY\\root\\file.txt", "\\\\my\\root", "file.txt")
                & ok & checkRelative("\\\\MY\\root\\tt\\file.txt", "\\\\my\\root", "tt\\file.txt")
                & ok & checkRelative("\\\\MY\\file.txt", "\\\\my\\root", "..\\file.txt")

                & ok & checkRelative("p:\\my\\root\\file.txt", "c:\\my\\root", "p:\\my\\root\\file.txt")
                & ok & checkRelative("p:\\my\\root\\tt\\file.txt", "c:\\my\\root", "p:\\my\\root\\tt\\file.txt")
                & ok & checkRelative("p:\\my\\file.txt", "c:\\my\\root", "p:\\my\\file.txt")

                & ok & checkRelative("\\\\my\\root\\file.txt", "\\\\your\\my\\root", "\\\\my\\root\\file.txt")
                & ok & checkRelative("\\\\my\\root\\tt\\file.txt", "\\\\yoyr\\my\\root", "\\\\my\\root\\tt\\file.txt")
                & ok & checkRelative("\\\\my\\file.txt", "\\\\your\\my\\root", "\\\\my\\file.txt")
                ;
        }

        /// <summary>
        /// Besides the expected relative text, the round trip back to an absolute path must
        /// reproduce the input, compared without case.
        /// </summary>
        private static bool checkRelative(string abs, string refdir, string expected)
        {
            // getRelativePath takes the absolute path first and the reference directory second.
            // getAbsolutePath on the next line takes them the other way round.
            var relPath = PathTool.getRelativePath(abs, refdir);
            // For a path on another drive or server, relPath is already absolute. This call must
            // hand it back as it is for the comparison below to hold.
            var res = PathTool.getAbsolutePath(refdir, relPath);
            var isPathOk = relPath == expected;
            // Case is ignored because the rebuilt path starts from refdir, whose case can differ
            // from abs, as with "\\MY" against "\\my".
            var isFileOk = abs.ToLower() == res.ToLower();
            // Both results are computed before they are combined, so a mismatch in either one is
            // found no matter which is checked first.
            return isPathOk && isFileOk;
        }

        /// <summary>
        /// Worked cases: ",," with a comma separator gives three empty fields, because two
        /// separators mark the edges of three fields. " a  ,b, c," with only a space as separator
        /// keeps the commas inside the fields, giving ",b," and "c,". Quotes are removed from
        /// quoted fields.
        /// </summary>
        public static bool TestSplitString()
        {
            // Quoted fields keep separators and inner spaces; with a space among the separators
            // runs of spaces count as one, while a comma-only separator gives empty fields between
            // adjacent commas.
            var r = true
                & testss(",,", ",", new string[] {"","",""})
                & testss("\"1,2,3\",b,c", ",", new string[] {"1,2,3", "b","c"})
                & testss("\" 1,2,3\",b,c", ",", new string[] {" 1,2,3", "b","c"})
                & testss("\"1 2 3\"  b c", ", ", new string[] {"1 2 3", "b","c"})
                & testss("  \"1 2 3 \"  b c ", ", ", new string[] {"1 2 3 ", "b","c"})
                & testss(" a b c", ", ", new string[] {"a","b","c"})
                & testss(" a,b c", ",;", new string[] {"a","b c"})
                & testss(" a ,b, c", ",;", new string[] {"a","b","c"})
                & testss(" a  ,b, c,", " ", new string[] {"a",",b,","c,"})
                & testss(" a  b     \"c  d e\"  f g ", " ", new string[] {"a","b","c  d e","f","g"})
                ;
            return r;
        }

        /// <summary>
        /// A null result counts as a failure instead of throwing. Lengths are compared first, so
        /// the loop can index both arrays without going out of range.
        /// </summary>
        static bool testss(string line, string separators, string[] expected)
        {
            var actual = EUtil.SplitString(line, separators);
            if (actual == null) return false;
            if (actual.Length != expected.Length) return false;
            for (int i = 0; i < actual.Length; ++i)
            {
                // String != compares by value, so each field must match exactly and in the same
                // position.
                if (actual[i] != expected[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// The fraction times 100 becomes the two digits after the plus sign: -10.9 gives whole
        /// part 10 and fraction 0.9, shown as "-10+90". Rounding decides the carry case. 29.99
        /// gives 99, so the result is "29+99". 29.999 gives 99.9, which rounds to 100 and moves up
        /// to "30+00".
        /// </summary>
        public static bool TestKPFormater()
        {
            // The third argument sets the decimals after the plus part. -12.3456 with 2 gives
            // 0.3456 × 100 = 34.56, so the result is "-12+34.56". -0.001 gives 0.1, padded to
            // "00.10".
            var ok = true;
            // Negative stations keep the sign before the whole part and show the fraction as a
            // positive offset, so -0.1 is "-0+10". The remainder is rounded, carrying into the
            // next station: 29.999 gives "30+00".
            return true
                & ok & EUtil.formatStationPoint(-11.1, false, 0) == "-11+10"
                & ok & EUtil.formatStationPoint(-11, false, 0) == "-11+00"
                & ok & EUtil.formatStationPoint(-10.9, false, 0) == "-10+90"
                & ok & EUtil.formatStationPoint(-10.8, false, 0) == "-10+80"
                & ok & EUtil.formatStationPoint(-10.7, false, 0) == "-10+70"
                & ok & EUtil.formatStationPoint(-10.6, false, 0) == "-10+60"
                & ok & EUtil.formatStationPoint(-10.5, false, 0) == "-10+50"
                & ok & EUtil.formatStationPoint(-10.4, false, 0) == "-10+40"
                & ok & EUtil.formatStationPoint(-10.3, false, 0) == "-10+30"
                & ok & EUtil.formatStationPoint(-10.2, false, 0) == "-10+20"
                & ok & EUtil.formatStationPoint(-10.1, false, 0) == "-10+10"
                & ok & EUtil.formatStationPoint(-10, false, 0) == "-10+00"
                & ok & EUtil.formatStationPoint(-9.9, false, 0) == "-9+90"
                & ok & EUtil.formatStationPoint(-9.8, false, 0) == "-9+80"
                & ok & EUtil.formatStationPoint(-9.7, false, 0) == "-9+70"
                & ok & EUtil.formatStationPoint(-9.6, false, 0) == "-9+60"
                & ok & EUtil.formatStationPoint(-9.5, false, 0) == "-9+50"
                & ok & EUtil.formatStationPoint(-9.4, false, 0) == "-9+40"
                & ok & EUtil.formatStationPoint(-0.2, false, 0) == "-0+20"
                & ok & EUtil.formatStationPoint(-0.1, false, 0) == "-0+10"
                & ok & EUtil.formatStationPoint(0, false, 0) == "0+00"
                & ok & EUtil.formatStationPoint(0.1, false, 0) == "0+10"
                & ok & EUtil.formatStationPoint(0.2, false, 0) == "0+20"
                & ok & EUtil.formatStationPoint(41.4, false, 0) == "41+40"

                & ok & EUtil.formatStationPoint(-12.3456, false, 2) == "-12+34.56"
                & ok & EUtil.formatStationPoint(-10, false, 2) == "-10+00.00"
                & ok & EUtil.formatStationPoint(-1, false, 2) == "-1+00.00"
                & ok & EUtil.formatStationPoint(-0.1, false, 2) == "-0+10.00"
                & ok & EUtil.formatStationPoint(-0.01, false, 2) == "-0+01.00"
                & ok & EUtil.formatStationPoint(-0.001, false, 2) == "-0+00.10"
                & ok & EUtil.formatStationPoint(-0.0001, false, 2) == "-0+00.01"

                & ok & EUtil.formatStationPoint(29.9999999, false, 0) == "30+00"
                & ok & EUtil.formatStationPoint(29.999, false, 0) == "30+00"
                & ok & EUtil.formatStationPoint(29.99, false, 0) == "29+99"
                ;
        }

        /// <summary>
        /// The expected strings imply a divisor of 1000: 10000 gives "10.0 KB", and 9999 / 1000 =
        /// 9.999, which is cut to "9.9". 9000 gives "9.0", so the trailing zero is kept.
        /// </summary>
        public static bool TestFormatFileSize()
        {
            var ok = true;

            // One decimal is kept and truncated rather than rounded: 9999 gives "9.9 KB".
            return true
                & ok & testffs(10000, "10.0 KB")
                & ok & testffs(9999, "9.9 KB")
                & ok & testffs(9000, "9.0 KB")
                ;
        }

        /// <summary>
        /// Replace works on the whole string, so every comma in the output becomes a dot, not only
        /// the decimal mark.
        /// </summary>
        private static bool testffs(long length, string expected)
        {
            // The decimal mark depends on the current culture, so commas are normalised before
            // comparison.
            return EUtil.FormatFileSize(length).Replace(',', '.') == expected;
        }

        /// <summary>
        /// Only the given name exists, so the first free name adds _1 before the extension. Digits
        /// and underscores already in the stem are not read as an existing revision.
        /// </summary>
        public static bool getUniqueFilename_simple_examples()
        {
            var ok = true;

            return true
                & ok & getRevForFile("c:\\temp\\2022_1222_112712.db") == "c:\\temp\\2022_1222_112712_1.db"
                & ok & getRevForFile("c:\\temp\\text.txt") == "c:\\temp\\text_1.txt"
                ;
        }
        /// <summary>
        /// The list holds only fn, so every candidate name other than fn itself counts as free.
        /// </summary>
        private static string getRevForFile(string fn)
        {
            var files = new List<string>();
            files.Add(fn);
            // The callback reports which names already exist; the suffix counts up from _1 until a
            // free name is found.
            return EUtil.getUniqueFilename(files[0], k => files.Contains(k), EUtil.UniquePathType.Underscore);
        }

        /// <summary>
        /// With _1 and _2 already taken, the next free suffix is _3. The base name is passed in,
        /// not the highest revision.
        /// </summary>
        public static bool getUniqueFilename_check_rev_3()
        {
            var files = new List<string>();
            files.Add("c:\\temp\\2022_1222_112712.db");
            files.Add("c:\\temp\\2022_1222_112712_1.db");
            files.Add("c:\\temp\\2022_1222_112712_2.db");

            var ok = true;

            // The predicate reads this same list, so adding a name to files before this call would
            // change which suffix is free.
            var f = EUtil.getUniqueFilename(files[0], k => files.Contains(k), EUtil.UniquePathType.Underscore);

            return true
                & ok & f == "c:\\temp\\2022_1222_112712_3.db"
                ;
        }

        public static bool ToUnixTime_test_a_random_time()
        {
            // The value is built as UTC, so the expected number is the plain UTC second count with
            // no local offset involved.
            var d = new DateTime(2023, 9, 13, 12, 10, 41, DateTimeKind.Utc);
            var t = d.ToUnixTime();

            // Expects seconds since 1970-01-01 UTC for a UTC DateTime.
            return t == 1694607041;
        }

        /// <summary>
        /// Only the difference is checked, so any offset or Kind handling that applies to both
        /// values cancels out. 0.5 is exact in binary, and a ten-digit second count plus one half
        /// fits well within a double's precision, so == holds.
        /// </summary>
        public static bool ToUnixTime_inseconds_with_fraction()
        {
            var d = new DateTime(2023, 12, 31, 23, 59, 00, 000);
            var d05 = d.AddMilliseconds(500);
            var t = d.ToUnixTime();
            var d05ms = d05.ToUnixTime();

            // Unix time carries fractions of a second, so 500 ms adds exactly 0.5.
            return d05ms - t == 0.5;
        }

        public static bool DateTimeFromUnixTime_both_ways_work()
        {
            // Uses the same count as ToUnixTime_test_a_random_time, so the two checks together
            // cover the conversion in both directions.
            double t = 1694607041;
            // The result must be of UTC kind and convert back to the same number.
            var d = EUtil.DateTimeFromUnixTime(t);

            var ok = true;
            return true
                & ok & d.Year == 2023
                & ok & d.Month == 9
                & ok & d.Day == 13
                & ok & d.Hour == 12
                & ok & d.Minute == 10
                & ok & d.Second == 41
                & ok & d.Millisecond == 0
                & ok & d.Kind == DateTimeKind.Utc
                & ok & d.ToUnixTime() == t
                ;
        }

        public static bool iscsv()
        {
            // The data file is found relative to the source tree, so this only runs from a source
            // checkout.
            var fn = Geometry.getParentSourceCodeFolder("NaviModelTest") + "\\TestData\\is_csv_examples.txt";
            // File.ReadAllLines throws if the file is missing, so a missing data file shows up as
            // an exception rather than as false.
            var lines = File.ReadAllLines(fn);
            var tst = new List<string>();
            var ok = true;
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are gathered into a block until a marker line. A marker starting with
                // "==NO" expects iscsv to reject the block, and any other line starting with "=="
                // expects it to accept the block. The "==NO" test must come first because those
                // lines also start with "==". Two markers in a row pass an empty block, and lines
                // after the last marker are never checked.
                if (lines[i].StartsWith("==NO"))
                {
                    var okTest = EUtil.iscsv(tst.ToArray());
                    ok &= !okTest;
                    // The block is cleared after each marker, so each verdict covers only the
                    // lines since the previous marker.
                    tst.Clear();
                }
                else if (lines[i].StartsWith("=="))
                {
                    var notokTest = EUtil.iscsv(tst.ToArray());
                    ok &= notokTest;
                    tst.Clear();
                }
                else
                {
                    tst.Add(lines[i]);
                }
            }
            return ok;
        }
    }
}
