/*
 * Turns latitude and longitude in degrees into display strings in three styles: signed decimal
 * degrees, degrees with decimal minutes, and degrees-minutes-seconds with a hemisphere letter.
 * Each style derives from an abstract base that also carries the dynamic-grid and serializer
 * hooks, so a host can pick a style, let the user edit its settings and store them. The minute and
 * second styles scale the absolute angle to an integer count of the smallest shown unit and split
 * it with division and remainder, so rounding carries up into minutes and degrees. A static test
 * class compares each style's output with expected strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Common base for the three styles; a subclass supplies its grid fields, its serialized
    /// fields, a type name and the two format methods, and shares the zero-padding helper.
    /// </summary>
    public abstract class LatLonFormater : dynamicGridContent.IPropertyHost, ESerializable
    {
        public abstract string GetTypeName();
        public abstract void GetDynamicGrid(dynamicGridContent dgc);
        public abstract void Serialize(ESerializer ser);
        public abstract string formatlat(double deg);
        public abstract string formatlon(double deg);

        /// <summary>
        /// Has an empty body, so list serialization requests do nothing for every formatter.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        /// <summary>
        /// Pads number with 0 on left until we have numCaracters
        /// </summary>
        protected string pad(int number, int numcharacters)
        {
            // Builds a custom numeric format of numcharacters zeros, e.g. pad(7, 3) uses "000" and
            // gives "007". A longer number is not cut, so pad(1234, 2) gives "1234". With
            // numcharacters 0 the format string is empty, which means general formatting with no
            // padding.
            StringBuilder patstr = new StringBuilder();
            for (int i = 0; i < numcharacters; i++)
            {
                patstr.Append('0');
            }
            return number.ToString(patstr.ToString());
        }
    }

    public class DecimalFormater : LatLonFormater
    {
        /// <summary>
        /// Number of fixed-point digits after the decimal separator in both outputs.
        /// </summary>
        public int numDecimals = 8;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addInt("Decimals", "numDecimals", "", 1, "");
        }


        public override string GetTypeName()
        {
            return "DecimalFormater";
        }
        public override string ToString()
        {

            return "Decimal degrees (DD.DDDDDDDD°)";
        }
        public override void Serialize(ESerializer ser)
        {

            // numDecimals is stored under the key "NumDecimals", with 6 passed as the third
            // argument.
            ser.SerializeInt(ref numDecimals, "NumDecimals", 6);
        }
        public override string formatlat(double deg)
        {
            // Uses the "F" format with numDecimals digits, e.g. 51.9999999969 with 2 gives
            // "52.00°" and with 9 gives "51.999999997°". No hemisphere letter is added, so south
            // keeps its minus sign. Latitude is not wrapped. The separator follows the current
            // culture, which is why the tests replace ',' with '.'.
            return deg.ToString("F"+numDecimals.ToString()) + "°";
        }
        public override string formatlon(double deg)
        {
            // Longitude is wrapped into the ±180 range first, so 181 prints as "-179.00°" and -181
            // as "179.00°".
            deg = LocalGeometry.normalizeAngleToRange180(deg);

            return deg.ToString("F" + numDecimals.ToString()) + "°";
        }

    }

    public class DDMMSSFormater : LatLonFormater
    {
        /// <summary>
        /// Digits shown after the seconds; it also sets the scale 10^secDecimals used to turn the
        /// angle into an integer. It is not registered in the grid or serialized.
        /// </summary>
        public int secDecimals = 2;
        private bool showUnits = true;
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addBool("Show units", "showUnits", "Should the units be shown in the output: ° ' \"");
        }
        public override string ToString()
        {
            return "Degrees minutes seconds (DDD° MM' SS.SSS\")";
        }
        public override string GetTypeName()
        {
            return "DMSFormater";
        }
        public override void Serialize(ESerializer ser)
        {
            ser.SerializeBool(ref showUnits, "showUnits", true);// Backward compability, this should be true when loading
        }
        public override string formatlat(double deg)
        {
            // Latitude pads degrees to 2 digits and longitude to 3; both use the same conversion.
            return format(deg, 2, "S", "N");
        }
        public override string formatlon(double deg)
        {
            return format(deg, 3, "W", "E");
        }
        private string format(double deg, int numDegDigits, string negfix, string posfix)
        {
            if (Double.IsNaN(deg))
            {
                return "NaN";
            }
            try
            {
                // Wrapping happens here for both latitude and longitude, before the sign picks the
                // letter.
                deg = LocalGeometry.normalizeAngleToRange180(deg);
                // The letter comes from the sign before rounding, so -0.0 gets posfix. A tiny
                // negative value that rounds to zero still gets negfix.
                string fix = deg < 0 ? negfix : posfix;

                // One unit of the integer below is 1/exp of an arcsecond, e.g. exp = 1000 for
                // secDecimals 3.
                int exp = (int)Math.Pow(10, secDecimals);
                // Total arcseconds times exp, rounded first to one decimal and then away from
                // zero. The first rounding absorbs binary error just under a .5. For 51.9999999969
                // with secDecimals 5 the product is about 18719999998.884, which rounds to
                // 18719999998.9 and then 18719999999. With secDecimals 3 it is 187199999.98884,
                // which rounds to 187200000.
                long deg60 = (long)Math.Round(Math.Round(Math.Abs(deg * 60 * 60 * exp), 1), MidpointRounding.AwayFromZero);
                // Splits the count into parts. For 18719999999 with exp 100000: fraction 99999,
                // whole seconds 187199, seconds 59, whole minutes 3119, minutes 59, degrees 51.
                // That gives "51° 59' 59.99999\"". Any carry from rounding passes up through the
                // divisions.
                int secDeci = (int)(deg60 % exp);
                long deg3600 = deg60 / exp;
                int sec = (int)(deg3600 % 60);

                long deg3600min = deg3600 / 60;
                int min = (int)(deg3600min % 60);
                int deg1 = (int)(deg3600min / 60);
                StringBuilder sb = new StringBuilder();
                // Degrees, minutes and seconds are each zero-padded, and every part is followed by
                // a space whether or not unit symbols are shown.
                sb.Append(pad(deg1, numDegDigits));
                if (showUnits) sb.Append('°');
                sb.Append(" ");
                sb.Append(pad(min, 2));

                if (showUnits) sb.Append("'");
                sb.Append(" ");
                sb.Append(pad(sec, 2));
                // With secDecimals 0 no separator or fraction is written, e.g. "52° 00' 00\" N".
                if (secDecimals > 0)
                {
                    // The separator is always '.', whatever the culture.
                    sb.Append(".");
                    // Padding the fraction to secDecimals digits keeps its leading zeros, so
                    // fraction 1 at 3 digits prints ".001", not ".1".
                    sb.Append(pad(secDeci, secDecimals));
                }
                if (showUnits) sb.Append("\"");
                sb.Append(" ");
                sb.Append(fix);
                return sb.ToString();
            }
            catch (Exception) { }
            return "NaN";
        }

    }

    public class DecimalMinutesFormater : LatLonFormater
    {
        /// <summary>
        /// Public here and in the grid, and serialized under "showUnits".
        /// </summary>
        public bool showUnits = true;
        /// <summary>
        /// Digits after the minutes; it also sets the scale 10^mindecimals.
        /// </summary>
        public int mindecimals = 5;
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addInt("Decimals", "mindecimals", "", 1, "Number of decimals to use for the minute");
            dgc.addBool("Show units", "showUnits", "Shouw unit in output"); 
        }
        public override string ToString()
        {
            return "Degrees and decimal minutes (DDD° MM.MMM')";
        }
        public override string GetTypeName()
        {
            return "DecimalMinutes";
        }

        public override void Serialize(ESerializer ser)
        {
            ser.SerializeBool(ref showUnits, "showUnits", true);
            ser.SerializeInt(ref mindecimals, "MinDecimals", 5);
        }

        public override string formatlat(double deg)
        {
            return format(deg, 2, "S", "N");
        }
        public override string formatlon(double deg)
        {
            // Only longitude is wrapped; format itself does not wrap, so latitude is passed
            // through unchanged.
            deg = LocalGeometry.normalizeAngleToRange180(deg);
            return format(deg, 3, "W", "E");
        }

        private string format(double deg, int numDegDigits, string negfix, string posfix)
        {
            if (Double.IsNaN(deg))
            {
                return "NaN";
            }
            try
            {
                string fix = deg < 0 ? negfix : posfix;

                int expmindecimals = (int)Math.Pow(10, mindecimals);
                // Total minutes times 10^mindecimals, rounded to one decimal and then away from
                // zero. For 52.166666916666664 with 5 decimals the product is about
                // 313000001.49999998. It rounds to 313000001.5 and then 313000002, printing
                // "10.00002'". For 52.1666669 the product is 313000001.4, which gives "10.00001'".
                long deg60 = (long)Math.Round(Math.Round(Math.Abs(deg * 60 * expmindecimals), 1), MidpointRounding.AwayFromZero);

                int mindecimal = (int)(deg60 % expmindecimals);
                long deg3600min = deg60 / expmindecimals;
                // Despite its name, sec holds the whole minutes within the degree (count mod 60),
                // and deg1 holds the whole degrees.
                int sec = (int)(deg3600min % 60);
                int deg1 = (int)(deg3600min / 60);

                StringBuilder sb = new StringBuilder();
                sb.Append(pad(deg1, numDegDigits));
                if (showUnits) sb.Append('°');
                sb.Append(" ");
                sb.Append(pad(sec, 2));
                if (mindecimals > 0)
                {
                    sb.Append(".");
                    // Zero-padding keeps leading zeros in the minute fraction, e.g. 1 at 5 digits
                    // prints "00001".
                    sb.Append(pad(mindecimal, mindecimals));
                }
                if (showUnits) sb.Append("'");
                sb.Append(" ");
                sb.Append(fix);
                return sb.ToString();
            }
            catch (Exception) { }
            return "NaN";
        }
    }
    /// <summary>
    /// Static checks that build a formatter, set its fields directly and AND together string
    /// comparisons. Each method returns true only if every expected string matches.
    /// </summary>
    public class LatLonFormaterQuickTest
    {
        public static bool Decimal()
        {
            DecimalFormater ddf = new DecimalFormater();
            ddf.numDecimals = 2;
            bool res = true;
            // Swapping ',' for '.' makes the comparison independent of the culture's decimal
            // separator.
            string s = ddf.formatlon(-181).Replace(",", ".");
            res &= s == "179.00°";
            s = ddf.formatlon(181).Replace(",", ".");
            res &= s == "-179.00°";
            return res;
        }

        public static bool DecimalMinutes()
        {
            DecimalMinutesFormater dmf = new DecimalMinutesFormater();
            bool res = true;

            dmf.mindecimals = 5;
            dmf.showUnits = true;
            string s = dmf.formatlon(10).Replace(",",".");
            res &= s == "010° 00.00000' E";
            s = dmf.formatlon(10.5).Replace(",", ".");
            res &= s == "010° 30.00000' E"; 
            s = dmf.formatlon(10.016666666666667).Replace(",", ".");
            res &= s == "010° 01.00000' E";

            dmf.mindecimals = 4;
            dmf.showUnits = true;
            s = dmf.formatlon(10).Replace(",", ".");
            res &= s == "010° 00.0000' E";
            s = dmf.formatlon(10.5).Replace(",", ".");
            res &= s == "010° 30.0000' E";
            s = dmf.formatlon(10.016666666666667).Replace(",", ".");
            res &= s == "010° 01.0000' E";

            dmf.mindecimals = 3;
            dmf.showUnits = false;
            s = dmf.formatlon(10).Replace(",", ".");
            res &= s == "010 00.000 E";
            s = dmf.formatlon(10.5).Replace(",", ".");
            res &= s == "010 30.000 E";
            s = dmf.formatlon(10.016666666666667).Replace(",", ".");
            res &= s == "010 01.000 E";
            // 8.9999999999 rounds up through the minutes into the degree, giving "009 00.000 E"
            // and not 008 59.
            s = dmf.formatlon(8.9999999999).Replace(",", ".");
            res &= s == "009 00.000 E";

            s = dmf.formatlon(-1).Replace(",", ".");
            res &= s == "001 00.000 W";
            s = dmf.formatlon(-181).Replace(",", ".");
            res &= s == "179 00.000 E";
            s = dmf.formatlon(181).Replace(",", ".");
            res &= s == "179 00.000 W";

            dmf.mindecimals = 5;
            dmf.showUnits = true;
            // These inputs sit around the 10.000015' boundary. Up to 52.1666669 the result is
            // 00001; from the value whose product falls just under .5, the one-decimal
            // pre-rounding pushes it to 00002.
            s = dmf.formatlat(52.16666683333333).Replace(",", ".");
            res &= s == "52° 10.00001' N";
            s = dmf.formatlat(52.16666685).Replace(",", ".");
            res &= s == "52° 10.00001' N";
            s = dmf.formatlat(52.16666686666667).Replace(",", ".");
            res &= s == "52° 10.00001' N";
            s = dmf.formatlat(52.166666883333335).Replace(",", ".");
            res &= s == "52° 10.00001' N";
            s = dmf.formatlat(52.1666669).Replace(",", ".");
            res &= s == "52° 10.00001' N";
            s = dmf.formatlat(52.166666916666664).Replace(",", ".");
            res &= s == "52° 10.00002' N";
            s = dmf.formatlat(52.16666693333333).Replace(",", ".");
            res &= s == "52° 10.00002' N";
            s = dmf.formatlat(52.16666695).Replace(",", ".");
            res &= s == "52° 10.00002' N";
            s = dmf.formatlat(52.16666696666667).Replace(",", ".");
            res &= s == "52° 10.00002' N";
            s = dmf.formatlat(52.166666983333336).Replace(",", ".");
            res &= s == "52° 10.00002' N";

            dmf.mindecimals = 5;
            dmf.showUnits = true;
            s = dmf.formatlat(10).Replace(",", ".");
            res &= s == "10° 00.00000' N";
            s = dmf.formatlat(10.5).Replace(",", ".");
            res &= s == "10° 30.00000' N";
            s = dmf.formatlat(10.016666666666667).Replace(",", ".");
            res &= s == "10° 01.00000' N";

            dmf.mindecimals = 4;
            dmf.showUnits = true;
            s = dmf.formatlat(10).Replace(",", ".");
            res &= s == "10° 00.0000' N";
            s = dmf.formatlat(10.5).Replace(",", ".");
            res &= s == "10° 30.0000' N";
            s = dmf.formatlat(10.016666666666667).Replace(",", ".");
            res &= s == "10° 01.0000' N";

            dmf.mindecimals = 3;
            dmf.showUnits = false;
            s = dmf.formatlat(10).Replace(",", ".");
            res &= s == "10 00.000 N";
            s = dmf.formatlat(10.5).Replace(",", ".");
            res &= s == "10 30.000 N";
            s = dmf.formatlat(10.016666666666667).Replace(",", ".");
            res &= s == "10 01.000 N";
            s = dmf.formatlat(8.9999999999).Replace(",", ".");
            res &= s == "09 00.000 N";

            s = dmf.formatlat(-1).Replace(",", ".");
            res &= s == "01 00.000 S";



            return res;
        }
        public static bool DegMinSec()
        {
            DDMMSSFormater dms = new DDMMSSFormater();
            dms.secDecimals = 3;
            bool res = true;
            string s = dms.formatlon(10).Replace(",", ".");
            res &= s == "010° 00' 00.000\" E";
            s = dms.formatlon(10.5).Replace(",", ".");
            res &= s == "010° 30' 00.000\" E";
            s = dms.formatlon(10.016666666666667).Replace(",", ".");
            res &= s == "010° 01' 00.000\" E";
            s = dms.formatlon(10.016944444444444).Replace(",", ".");
            res &= s == "010° 01' 01.000\" E";
            s = dms.formatlon(-1).Replace(",", ".");
            res &= s == "001° 00' 00.000\" W";
            s = dms.formatlon(-0.5).Replace(",", ".");
            res &= s == "000° 30' 00.000\" W";

            s = dms.formatlon(-181).Replace(",", ".");
            res &= s == "179° 00' 00.000\" E";
            s = dms.formatlon(181).Replace(",", ".");
            res &= s == "179° 00' 00.000\" W";
            // 360 wraps to 0, which is not negative, so it prints "000° 00' 00.000\" E".
            s = dms.formatlon(360).Replace(",", ".");
            res &= s == "000° 00' 00.000\" E";


            s = dms.formatlat(10).Replace(",", ".");
            res &= s == "10° 00' 00.000\" N";
            s = dms.formatlat(10.5).Replace(",", ".");
            res &= s == "10° 30' 00.000\" N";
            s = dms.formatlat(10.016666666666667).Replace(",", ".");
            res &= s == "10° 01' 00.000\" N";
            s = dms.formatlat(10.016944444444444).Replace(",", ".");
            res &= s == "10° 01' 01.000\" N";
            s = dms.formatlat(-1).Replace(",", ".");
            res &= s == "01° 00' 00.000\" S";
            s = dms.formatlat(-0.5).Replace(",", ".");
            res &= s == "00° 30' 00.000\" S";

            // The first three check that one tenth, one hundredth and one thousandth of an
            // arcsecond keep their place in the padded fraction. The rest step toward the 0.0005"
            // boundary and check where the last digit turns from 000 to 001.
            s = dms.formatlat(52.01669444444445).Replace(",", ".");
            res &= s == "52° 01' 00.100\" N";
            s = dms.formatlat(52.016669444444446).Replace(",", ".");
            res &= s == "52° 01' 00.010\" N";
            s = dms.formatlat(52.016666944444445).Replace(",", ".");
            res &= s == "52° 01' 00.001\" N";
            s = dms.formatlat(52.016666666666666).Replace(",", ".");
            res &= s == "52° 01' 00.000\" N";
            s = dms.formatlat(52.016666694444446).Replace(",", ".");
            res &= s == "52° 01' 00.000\" N";
            s = dms.formatlat(52.01666672222222).Replace(",", ".");
            res &= s == "52° 01' 00.000\" N";
            s = dms.formatlat(52.01666675).Replace(",", ".");
            res &= s == "52° 01' 00.000\" N";
            s = dms.formatlat(52.01666677777778).Replace(",", ".");
            res &= s == "52° 01' 00.000\" N";
            s = dms.formatlat(52.01666680555555).Replace(",", ".");
            res &= s == "52° 01' 00.001\" N";
            s = dms.formatlat(52.01666683333333).Replace(",", ".");
            res &= s == "52° 01' 00.001\" N";
            s = dms.formatlat(52.01666686111111).Replace(",", ".");
            res &= s == "52° 01' 00.001\" N";
            s = dms.formatlat(52.016666888888885).Replace(",", ".");
            res &= s == "52° 01' 00.001\" N";
            s = dms.formatlat(52.016666916666665).Replace(",", ".");
            res &= s == "52° 01' 00.001\" N";

            
            
            return res;
        }

        /// <summary>
        /// Uses one value just below 52° at growing precision. At low precision rounding carries
        /// all the way into the degrees and gives 52; past a threshold digit each style shows 51
        /// and a string of nines. That threshold is 5 second decimals, 7 minute decimals or 9
        /// degree decimals.
        /// </summary>
        public static bool SexagesimalDisplay()
        {
            bool res = true;
            DDMMSSFormater dms = new DDMMSSFormater();
            dms.secDecimals = 0;
            string s = dms.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52° 00' 00\" N";
            dms.secDecimals = 3;
            s = dms.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52° 00' 00.000\" N";
            dms.secDecimals = 4;
            s = dms.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52° 00' 00.0000\" N";
            dms.secDecimals = 5;
            s = dms.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "51° 59' 59.99999\" N";
            dms.secDecimals = 6;
            s = dms.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "51° 59' 59.999989\" N";


            DecimalMinutesFormater dmf = new DecimalMinutesFormater();
            dmf.mindecimals = 5;
            s = dmf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52° 00.00000' N";
            dmf.mindecimals = 6;
            s = dmf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52° 00.000000' N";
            dmf.mindecimals = 7;
            s = dmf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "51° 59.9999998' N";



            DecimalFormater ddf = new DecimalFormater();
            ddf.numDecimals = 2;
            s = ddf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52.00°";
            ddf.numDecimals = 3;
            s = ddf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52.000°";
            ddf.numDecimals = 4;
            s = ddf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52.0000°";
            ddf.numDecimals = 5;
            s = ddf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52.00000°";
            ddf.numDecimals = 6;
            s = ddf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52.000000°";
            ddf.numDecimals = 7;
            s = ddf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52.0000000°";
            ddf.numDecimals = 8;
            s = ddf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "52.00000000°";
            ddf.numDecimals = 9;
            s = ddf.formatlat(51.9999999969).Replace(",", ".");
            res &= s == "51.999999997°";

            return res;
        }

    }
}
