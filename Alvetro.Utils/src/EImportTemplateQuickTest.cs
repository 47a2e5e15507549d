/*
 * Self-checks for EImportTemplate's line parsing that return true only when every expected value
 * matches exactly. Each test builds a template, sets comma as the only separator with space
 * splitting off, splits a sample line and calls one parse method. Together the cases pin down the
 * column-spec syntax: 1-based column numbers, bracketed literals, chained [op n] arithmetic, and
 * {last column} with offsets. For date and time, parseDateTime takes the time spec before the date
 * spec.
 */
using System;
using Alvetro.Utils;

namespace Alvetro.Utils
{
    public class EImportTemplateQuickTest
    {

        public static bool parseEN()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            // With space splitting off, only commas separate fields, so "T U" in FindingColumns
            // stays one field.
            t.m_bSpace = false;
            t.m_sSeparators = ",";

            string[] si = t.SplitLine("500000, 6000000");

            double E, N;
            // Columns are 1-based: "1" reads " 500000", and the surrounding spaces are expected to
            // be ignored.
            ok &= t.ParseEN(si, "1", "2", out E, out N);
            ok &= E == 500000;
            ok &= N == 6000000;
            return ok;
        }
        public static bool parseEN_scaled()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";

            string[] si = t.SplitLine(" 400 , 500 ");

            double E, N;
            // "[*2]" scales the column: 400 * 2 = 800 and 500 * 3 = 1500.
            ok &= t.ParseEN(si, "1[*2]", "2[*3]", out E, out N);
            ok &= E == 800;
            ok &= N == 1500;
            return ok;
        }
        public static bool parseDateTime_DateTimeInSameColumn()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string datetimes = "2";
            string datetimes_format = "yyyy.MM.dd.HH.mm.ss.fff";
            // The field separates time parts with colons while the format uses dots; the test
            // still expects the exact instant, down to 999 ms.
            string[] vals = t.SplitLine("X, 2021.12.31.23:59:59.999");
            DateTime should = new DateTime(2021,12,31,23,59,59,999);
            DateTime val = DateTime.MinValue;

            ok &= t.parseDateTime(vals, datetimes, datetimes_format, "", "", ref val);
            ok &= val == should;

            return ok;
        }
        public static bool parseDateTime_DateInOtherColumn()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string datetimes = "2";
            string datetimes_format = "yyyy.MM.dd";
            string dates = "3";
            string dates_format = "HH.mm.ss.fff";
            string[] vals = t.SplitLine("X, 2021.12.31  , 23:59:59.999");
            DateTime should = new DateTime(2021, 12, 31, 23, 59, 59, 999);
            DateTime val = DateTime.MinValue;

            // Here the variable named dates carries the time column and format (column 3), and
            // datetimes carries the date (column 2). This matches the time-first order used at the
            // call in parseDateTime_UseHardField.
            ok &= t.parseDateTime(vals, dates, dates_format, datetimes, datetimes_format,ref val);
            ok &= val == should;

            return ok;
        }
        public static bool parseDateTime_DateFixed()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            // A bracketed value is a literal date, not a column number, so no field of the line is
            // read for the date.
            string datetimes = "[2021.12.31]";
            string datetimes_format = "yyy.MM.dd";
            string dates = "2";
            string dates_format = "HH.mm.ss.fff";
            string[] vals = t.SplitLine("A, 23:59:59.999");
            DateTime should = new DateTime(2021, 12, 31, 23, 59, 59, 999);
            DateTime val = DateTime.MinValue;

            ok &= t.parseDateTime(vals, dates, dates_format, datetimes, datetimes_format, ref val);
            ok &= val == should;

            return ok;
        }

        public static bool parseDateTime_DateFixed_special()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            // Without brackets or a format, "20211231" is still expected to act as the literal
            // date 2021-12-31 rather than as a column index.
            string datetimes = "20211231";
            string datetimes_format = "";
            string dates = "2";
            string dates_format = "HH.mm.ss.fff";
            string[] vals = t.SplitLine("A, 23:59:59.999");
            DateTime should = new DateTime(2021, 12, 31, 23, 59, 59, 999);
            DateTime val = DateTime.MinValue;

            ok &= t.parseDateTime(vals, dates, dates_format, datetimes, datetimes_format, ref val);
            ok &= val == should;

            return ok;
        }

        public static bool parseDateTime_DateFixed_special_2()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            // Same as the previous case, but with a dotted literal date, which is expected to
            // parse without any format.
            string datetimes = "2021.12.31";
            string datetimes_format = "";
            string dates = "2";
            string dates_format = "HH.mm.ss.fff";
            string[] vals = t.SplitLine("A, 23:59:59.999");
            DateTime should = new DateTime(2021, 12, 31, 23, 59, 59, 999);
            DateTime val = DateTime.MinValue;

            ok &= t.parseDateTime(vals, dates, dates_format, datetimes, datetimes_format, ref val);
            ok &= val == should;

            return ok;
        }

        public static bool parseDateTime_UseHardField()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            DateTime should = new DateTime(2021, 12, 31, 23, 59, 59, 999);
            DateTime val = DateTime.MinValue;
            string[] vals = t.SplitLine(" 1 , 23.59.59.999 ");
            ok &= t.parseDateTime(vals, "2", "HH.mm.ss.fff", "[2021-12-31]", "yyyy-MM-dd", ref val);
            ok &= val == should;
            return ok;
        }

        public static bool parseDateTime_NoFormat_SeparateColumns()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            DateTime should = new DateTime(2021, 12, 31, 23, 59, 59, 999);
            DateTime val = DateTime.MinValue;
            string[] vals = t.SplitLine(" 1 , 2021 12 31 , 23.59.59.999 ");
            ok &= t.parseDateTime(vals, "3", "", "2", "", ref val);
            ok &= val == should;
            return ok;
        }

        public static bool parseDateTime_NoFormat_SameColumn()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            DateTime should = new DateTime(2021, 12, 31, 23, 59, 59, 999);
            DateTime val = DateTime.MinValue;
            string[] vals = t.SplitLine(" 1 , 2021 12 31 23.59.59.999 ");
            // Date and time share column 2 and the date spec is empty, so the single field must
            // yield the whole instant.
            ok &= t.parseDateTime(vals, "2", "", "", "", ref val);
            ok &= val == should;
            return ok;
        }
        public static bool parseDateTime_UnixTime()
        {
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            DateTime should_f  = new DateTime(2021, 07, 23, 16, 48, 57, 004);
            DateTime should    = new DateTime(2021, 07, 23, 16, 48, 57, 000);
            DateTime val       = DateTime.MinValue;
            string[] vals      = null;

            bool ok = true;
            // The value is Unix time in seconds. The fraction .004 is expected as 4 ms, and the
            // whole-second form below gives 0 ms.
            vals = t.SplitLine(" 1 , 1627058937.004  ");
            ok &= t.parseDateTime(vals, "2", "", "", "", ref val);
            ok &= val == should_f;

            vals = t.SplitLine(" 1 , 1627058937  ");
            // `val` is reused by ref, so this call must overwrite the previous result for the
            // check to pass.
            ok &= t.parseDateTime(vals, "2", "", "", "", ref val);
            ok &= val == should;

            return ok;
        }

        public static bool ParseDouble_NormalCase()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine(" X , 12.1 ");
            double val;
            ok &= t.ParseDouble(vals, "2", out val, 876);
            // Exact equality works because parsing "12.1" should produce the same double as the
            // literal 12.1.
            ok &= val == 12.1;
            return ok;
        }
        public static bool ParseDouble_Scale()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine(" X , 12 ");
            double val;
            ok &= t.ParseDouble(vals, "2[*3]", out val, 876);
            ok &= val == 36;
            return ok;
        }

        public static bool ParseDouble_lastcolumn()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine("A,B,C,D,12");
            double val;
            // "{last column}" picks the fifth field, "12", whatever the field count.
            ok &= t.ParseDouble(vals, "{last column}", out val, 876);
            ok &= val == 12;
            return ok;
        }

        public static bool ParseString_firstlaststring()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine("1,2,3,J,K,L,2");
            string val;
            string val1;
            // The fields are 1, 2, 3, J, K, L, 2. Skipping numeric fields, the first string is
            // expected to be "J" and the last "L".
            ok &= t.ParseString(vals, "{first string}",out val,"123");
            ok &= t.ParseString(vals, "{last string}",out val1,"123");
            ok &= val == "J";
            ok &= val1 == "L";
            return ok;
        }

        public static bool parseDouble_crazymath()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine(" Y , 10 ");
            double val;
            // Applied in sequence: 10 + 10 = 20, then 20 / 2 = 10, then 10 * 2 = 20.
            ok &= t.ParseDouble(vals, "2[+10][/2][*2]", out val, 5);
            ok &= val == 20;
            return ok;
        }
        public static bool parseDouble_various()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine(" Y , 10 , X ");

            ok &= checkthat("2[+10][/2][*2]", 20, vals, t);
            // The last column is " X " (column 3), and {-1} moves to column 2, " 10 ", giving the
            // same chain result of 20.
            ok &= checkthat("{last column}{-1}[+10][/2][*2]", 20, vals, t);
            // A bracketed number with no column is a constant, so it gives 14 whatever the fields
            // hold.
            ok &= checkthat("[14]", 14, vals, t);
            return ok;
        }
        public static bool ParseDouble_UseHardField()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine(" Y , 23 ");
            double val;
            // The literal 12 wins even though column 2 holds 23.
            ok &= t.ParseDouble(vals, "[12]", out val, 5);
            ok &= val == 12;
            return ok;
        }

        public static bool FindingColumns()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine(" Q,R,S,T U, V,W ,X, 44 , Z ");
            double val;
            // Of the nine comma fields, the last is " Z "; one step back lands on " 44 ".
            ok &= t.ParseDouble(vals, "{last column}{-1}", out val, 5);
            ok &= val == 44;
            return ok;
        }
        public static bool FindingColumns_and_scale()
        {
            bool ok = true;
            EImportTemplate t = new EImportTemplate(new UnitScheme());
            t.m_bSpace = false;
            t.m_sSeparators = ",";
            string[] vals = t.SplitLine(" Q,R,S,T U, V,W ,X, 44 , Z ");
            double val;
            // 44 * 2 = 88, then 88 - 10 = 78.
            ok &= t.ParseDouble(vals, "{last column}{-1}[*2][-10]", out val, 5);
            ok &= val == 78;
            return ok;
        }

        /// <summary>
        /// Shared check for ParseDouble cases: it parses `column` from `a` and requires an exact
        /// match with `expected`.
        /// </summary>
        private static bool checkthat(string column, double expected, string[] a, EImportTemplate t)
        {
            bool ok = true;
            double val;
            ok &= t.ParseDouble(a, column, out val, 5);
            ok &= val == expected;
            return ok;
        }

    }
}
