/*
 * Static helpers that find subclasses by reflection, load XML with retries, format and parse
 * numbers, lengths, stations, colours and file sizes, convert line endings, write point-cloud
 * headers and launch an editor or audio. Most numeric parsing goes through Parse(string, ref
 * double, double). It first tries a plain number, optionally followed by a trailing unit, and
 * otherwise evaluates the text as an expression with Calculator. The unit-aware Parse overload
 * first rewrites unit tokens into multiplication factors and then calls that same Parse. The unit
 * tables are shared state in the cached units list, built on first use by getUnitTable.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.Utils.Calculator;
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using System.Linq;


using System.Reflection;

namespace Alvetro.Utils
{
	public static partial class EUtil
	{
		/// <summary>
		/// Searches only the assembly that defines type and returns the classes assignable to it,
		/// excluding type itself; a null type gives an empty list. With onlyDirectClasses, any
		/// class that derives from another class in the found set is removed. For example, with A :
		/// Base and B : A, searching for Base gives [A, B], or [A] when only direct classes are
		/// wanted.
		/// </summary>
		public static List<Type> GetDerivativeClassesOfParentClass(Type type, bool onlyDirectClasses)
		{
			if (type == null) return new List<Type>();
			List<Type> children = Assembly.GetAssembly(type).GetTypesSafe().Where(t => t.IsClass && type.IsAssignableFrom(t) && t != type).ToList();
			if (onlyDirectClasses)
			{
				// When children[j] derives from children[i], j is removed and j-- re-examines the
				// element that slid into its slot.
				for (int i = 0; i < children.Count; i++)
				{
					for (int j = 0; j < children.Count; j++)
					{
						if (children[i] == children[j]) continue;
						if (children[i].IsAssignableFrom(children[j]))
						{
							children.Remove(children[j]);
							// Removing an entry before i shifts children[i] one slot left, so i is
							// decremented to keep pointing at the same type.
							if (j < i) i--;
							j--;
						}
					}
				}
				return children;
			}
			else return children;
		}











		/// <summary>
		/// Saves the element to sFile, replacing any existing file.
		/// </summary>
		public static void WriteXml(string sFile, System.Xml.Linq.XElement rootNode)
		{
			rootNode.Save(sFile);
        }
        /// <summary>
        /// Opens the file read-only and retries up to 100 times, sleeping 100 ms after each
        /// exception, so a file briefly locked by a writer can still be read within about ten
        /// seconds. Any failure, including malformed XML, is retried, and null is returned when
        /// every attempt fails.
        /// </summary>
        public static System.Xml.Linq.XElement LoadXml(string sFile)
        {
			System.Xml.Linq.XElement rootNode = null;
			for (int i = 0; rootNode == null && i < 100; i++)
            {
                try
                {
					using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read))
					{
						rootNode = System.Xml.Linq.XElement.Load(fs);
					}
				}
                catch (Exception)
                {
                    Thread.Sleep(100);
                }
			}
			return rootNode;
        }

		public static DateTime DateTimeFromUnixTime(double unixtime_s)
		{
			// Seconds are converted to whole milliseconds before conversion; for example, 1.5 s
			// becomes 1500 ms after the epoch, returned as UTC.
			return DateTimeOffset.FromUnixTimeMilliseconds((long)Math.Round(unixtime_s * 1000)).UtcDateTime;
		}

		public static string Format(float f, string sUnit, double dScale, int nNumDecimals)
		{
			// Rounding the widened float to 6 decimals hides widening noise; for example, 0.1f
			// widens to 0.100000001490116 and becomes 0.1.
			return Format(Math.Round(f, 6), sUnit, dScale, nNumDecimals);
		}
		/// <summary>
		/// Multiplies by dScale. An nNumDecimals of -1 means the default ToString after rounding to
		/// 10 decimals; any other value uses a fixed "F" format. Both paths use the current
		/// culture. Example: Format(1234567.891, "m", 1, 2) gives "1234567.89", then "1 234 567.89
		/// m" when '.' is the decimal separator.
		/// </summary>
		public static string Format(double dValue, string sUnit = null, double dScale = 1, int nNumDecimals = -1)
		{
			string s;
			if (nNumDecimals == -1)
			{
				double dVal = Math.Round(dValue * dScale, 10);
				s = dVal.ToString();
			}
			else
			{
				string sScale = "F" + nNumDecimals;
				s = (dValue * dScale).ToString(sScale);
			}
			if (!isScientific(s))
			{
				s = insertThousandSeparator(s);
			}
			if (!string.IsNullOrWhiteSpace(sUnit))
			{
				s = s + " " + sUnit;
			}

			return s;
		}

		/// <summary>
		/// Exponent notation is excluded from grouping, because inserting spaces into "1.5E+20"
		/// would split the exponent.
		/// </summary>
		private static bool isScientific(string s)
		{
			if (s.Contains("E")) return true;
			if (s.Contains("e")) return true;
			return false;
		}

		/// <summary>
		/// The integer part ends at the first '.', else the first ',', else the string end. Spaces
		/// are inserted every three digits leftwards from there, going right to left so that
		/// earlier indices stay valid. Example: "-123456.7" becomes "-123 456.7". The loop stops at
		/// index 1 after a leading '-', so "-123.5" does not become "- 123.5".
		/// </summary>
		public static string insertThousandSeparator(string s)
		{
			int ix = -1;

			if (ix == -1)
			{
				int dot = s.IndexOf('.');
				if (dot != -1) ix = dot;
			}

			if (ix == -1)
			{
				int comma = s.IndexOf(',');
				if (comma != -1) ix = comma;
			}

			if (ix == -1)
			{
				ix = s.Length;
			}

			for (int j = ix - 3; j > 0; j -= 3)
			{
				if (j == 1 && s[0] == '-') break;
				s = s.Insert(j, " ");
			}


			return s;
		}
		/// <summary>
		/// Fixed decimals, current culture, with an optional "KP " prefix.
		/// </summary>
		private static string formatDefaultKP(double kp, int numDecimals, bool includePreFixAnnotation)
		{
			StringBuilder sb = new StringBuilder();
			if (includePreFixAnnotation) sb.Append("KP ");
			sb.Append(kp.ToString("F" + numDecimals));
			return sb.ToString();
		}

		/// <summary>
		/// Writes sta as whole part '+' hundredths, rounded to numDecimals places of the
		/// hundredths. Example: 12.3456 with 0 decimals gives 1235 hundredths, so staReal is 12.35
		/// and the output is "12+35". With 2 decimals the output is "12+34.56". A fraction below 10
		/// gets a leading zero ("12+05"). A negative value puts '-' before the whole part.
		/// </summary>
		public static string formatStationPoint(double sta, bool includePreFixAnnotation, int numDecimals = 0)
		{
			double staReal = Math.Round(sta * 100.0, numDecimals) / 100.0;
			bool isNegative = staReal < 0;
			double absStaReal = Math.Abs(staReal);
			int bigPart = (int)Math.Floor(absStaReal);
			double floatingPoint = Math.Round((absStaReal - bigPart) * 100, numDecimals); // moved the decimal two places to the right
			StringBuilder sb = new StringBuilder();
			if (includePreFixAnnotation) sb.Append("STA ");
			if (isNegative) sb.Append("-");
			sb.Append(bigPart);
			sb.Append("+");
			if (floatingPoint < 10) sb.Append("0");
			sb.Append(floatingPoint.ToString("F" + numDecimals, System.Globalization.CultureInfo.InvariantCulture));
			return sb.ToString();
		}

		public static string FormatColor(int rgb)
		{
			return Alvetro.Common.Utils.ColorTool.FormatColor(rgb);
		}
		/// <summary>
		/// Writes "R G B" in decimal and drops alpha, the layout ParseColor(string, ref Color)
		/// reads back.
		/// </summary>
		public static string FormatColor(System.Drawing.Color rgb)
		{
			int r = rgb.R, g = rgb.G, b = rgb.B;
			return r.ToString() + " " + g.ToString() + " " + b.ToString();
		}

		/// <summary>
		/// Returns null if either part is null. Trailing backslashes on dir are trimmed so exactly
		/// one separator joins the parts: "C:\data\" plus "a.txt" gives "C:\data\a.txt". Forward
		/// slashes are left as they are.
		/// </summary>
		public static string combinePaths(string dir, string file)
		{
			if (dir == null) return null;
			if (file == null) return null;
			dir = dir.TrimEnd(new char[] { '\\' });
			return dir + @"\" + file;
		}

		/// <summary>
		/// Assume ipaddress:port like "127.0.0.1:54056"
		/// </summary>
		/// <param name="endPoint"></param>
		/// <returns></returns>
		public static IPEndPoint ParseIPEndPoint(string endPoint)
		{
			// The last ':'-separated part is the port. When there are more than two parts, every
			// part but the last is rejoined as the address, so "::1:8080" yields address "::1" and
			// port 8080.
			string[] ep = endPoint.Split(':');
			if (ep.Length < 2) throw new FormatException("Invalid endpoint format");
			IPAddress ip;
			if (ep.Length > 2)
			{
				if (!IPAddress.TryParse(string.Join(":", ep, 0, ep.Length - 1), out ip))
				{
					throw new FormatException("Invalid ip-adress");
				}
			}
			else
			{
				if (!IPAddress.TryParse(ep[0], out ip))
				{
					throw new FormatException("Invalid ip-adress");
				}
			}
			int port;
			// NumberStyles.None rejects signs, whitespace and separators in the port. Range
			// checking is left to the IPEndPoint constructor.
			if (!int.TryParse(ep[ep.Length - 1], System.Globalization.NumberStyles.None, System.Globalization.NumberFormatInfo.CurrentInfo, out port))
			{
				throw new FormatException("Invalid port");
			}
			return new IPEndPoint(ip, port);
		}

		/// <summary>
		/// Try to parse  strings like "7 23 56" into a color
		/// </summary>
		/// <returns></returns>
		public static bool ParseColor(string s, ref Color c)
		{
			// Requires exactly three parts split on single spaces, so a double space yields an
			// empty part and fails. Each component must be 0 to 255; c is changed only on success.
			if (s == null) return false;
			string[] p = s.Split(' ');
			if (p.Length != 3) return false;
			int r;
			if (!int.TryParse(p[0], out r)) return false;
			int g;
			if (!int.TryParse(p[1], out g)) return false;
			int b;
			if (!int.TryParse(p[2], out b)) return false;
			if (0 <= r && r <= 255 && 0 <= g && g <= 255 && 0 <= b && b <= 255)
			{
				c = Color.FromArgb(r, g, b);
				return true;
			}
			return false;
		}

		public static bool ParseColor(string sColor, ref int rgb)
		{
			return ParsingTool.ParseColor(sColor, ref rgb);
		}



		/// <summary>
		/// Parses as a double through the main Parse, then rounds to the nearest integer with
		/// Math.Round, which sends midpoints to even (2.5 becomes 2). nValue is untouched on
		/// failure.
		/// </summary>
		public static bool Parse(string sValue, ref int nValue, double dScale)
		{
			double dValue = 1.0E300;
			if (Parse(sValue, ref dValue, dScale))
			{
				nValue = (int)Math.Round(dValue);
				return true;
			}
			return false;
		}
		/// <summary>
		/// dValue is assigned only when parsing succeeds and the already-scaled result lies within
		/// the inclusive range.
		/// </summary>
		public static bool Parse(string sValue, ref double dValue, double dScale, double dAcceptMin, double dAcceptMax)
		{
			double d = 0.0;
			if (Parse(sValue, ref d, dScale) && dAcceptMin <= d && d <= dAcceptMax)
			{
				dValue = d;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tries an exact parse with the current culture first. On failure, if value and pattern
		/// split on '.', ':' and ',' into the same number of parts (more than two), each numeric
		/// part is added to Value. The unit added is chosen by a case-sensitive letter test on the
		/// pattern part, in the order y, M, d, H, m, s, f. Years and months are truncated to
		/// integers; the other units keep fractions.
		/// </summary>
		public static bool Parse(string sValue, string sParseText, out DateTime Value)
		{
			Value = DateTime.MinValue;
			bool bOk = DateTime.TryParseExact(sValue, sParseText, null, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out Value);
			if (!bOk)
			{
				string[] us = sValue.Split('.', ':', ',');
				string[] ds = sParseText.Split('.', ':', ',');
				if (us.Length == ds.Length && us.Length > 2)
				{
					double d;
					for (int i = 0; i < ds.Length; i++)
					{
						bOk = double.TryParse(us[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
						if (bOk)
						{
							if (ds[i].Contains("y")) Value = Value.AddYears((int)d);
							else if (ds[i].Contains("M")) Value = Value.AddMonths((int)d);
							else if (ds[i].Contains("d")) Value = Value.AddDays(d);
							else if (ds[i].Contains("H")) Value = Value.AddHours(d);
							else if (ds[i].Contains("m")) Value = Value.AddMinutes(d);
							else if (ds[i].Contains("s")) Value = Value.AddSeconds(d);
							else if (ds[i].Contains("f")) Value = Value.AddMilliseconds(d);
						}
					}
				}
			}
			return bOk;
		}

		/// <summary>
		/// Reads a plain number in the user's XY unit, rejects NaN, converts it to metres through
		/// GlobalUnitScheme, then multiplies by dScaleOutput.
		/// </summary>
		public static bool ParseWithXYUnit(string sValue, ref double dValue, double dScaleOutput = 1)
		{
			double d = 0.0;
			bool b = Parse(sValue, ref d, 1.0);
			if (!b || double.IsNaN(d)) return false;
			dValue = GlobalUnitScheme.GetXYValueInMeter(d) * dScaleOutput;
			return b;
		}

		/// <summary>
		/// Lower-cases the text. Text containing "sta" has '+' turned into '.', so "12+34" reads as
		/// 12.34. The first unit name from unit_name found anywhere in the text sets the scale and
		/// is removed, which is why longer names ending in a shorter one must precede it (see
		/// unit_table_sanity). With no unit, the scheme's KP unit applies instead.
		/// </summary>
		public static bool ParseWithKPUnit(string sValue, ref double kp, UnitScheme us = null)
		{
			if (us == null) us = GlobalUnitScheme.instance;

			string v = sValue.ToLower();
			double unitscale = double.NaN;
			if (v.Contains("sta")) v = v.Replace('+', '.');   // support station format
			for (int i = 0; i < EUtil.unit_name.Length; i++)
			{
				if (v.Contains(EUtil.unit_name[i]))
				{
					unitscale = EUtil.unit_length[i];
					v = v.Replace(EUtil.unit_name[i], "");
					break;
				}
			}
			if (double.IsNaN(unitscale))
			{
				if (us.GetKPUnit() == UnitScheme.LengthUnits.STA)
				{
					v = v.Replace('+', '.');   // support station format
				}
				// Chosen so that the final division by 1e6 gives value / GetKPUnitScale().
				unitscale = 1000000.0 / us.GetKPUnitScale();
			}

			double value = 0.0;
			bool b = EUtil.Parse(v, ref value, 1);
			if (!b) return false;
			if (double.IsNaN(value)) return false;
			else
			{
				// ParseDistance treats value × unit_length as millimetres, so dividing by 1e6
				// yields kilometres for an explicit unit.
				kp = value * unitscale;
				kp /= 1000000.0;
				return true;
			}
		}

		/// <summary>
		/// Same conversion as the double overload, rounded to an integer after scaling by
		/// nScaleOutput.
		/// </summary>
		public static bool ParseWithXYUnit(string sValue, ref int nValue, int nScaleOutput = 1)
		{
			double dValue = 0.0;
			bool ok = Parse(sValue, ref dValue, 1.0);
			if (!ok || double.IsNaN(dValue)) return false;
			nValue = (int)Math.Round(GlobalUnitScheme.GetXYValueInMeter(dValue) * nScaleOutput);
			return ok;
		}

		public static bool ParseWithSpeedUnit(string sValue, ref double d)
		{
			// The scheme's speed scale is passed as the divisor, so the result is the typed number
			// divided by that scale.
			return Parse(sValue, ref d, GlobalUnitScheme.GetSpeedUnitScale());
		}

		// this function changes units to meters - if the user is using units of something else
		// ej. the user scheme is kilometers, it will return the meter value instead !
		public static void convertToMetersFromUserSelectedUnit(EVector3D k)
		{
			k.x = GlobalUnitScheme.GetXYValueInMeter(k.x);
			k.y = GlobalUnitScheme.GetXYValueInMeter(k.y);
			k.z = GlobalUnitScheme.GetZValueInMeter(k.z);
		}

		public static bool ParseWithZUnit(string sValue, ref double dValue, double dScaleOutput = 1)
		{
			double d = 0.0;
			bool ok = Parse(sValue, ref d, 1.0);
			if (!ok || double.IsNaN(d)) return false;
			dValue = GlobalUnitScheme.GetZValueInMeter(d) * dScaleOutput;
			return ok;
		}

		/// <summary>
		/// Keeps digits and '-', maps ',' and '.' to '.', skips spaces and '+', and stops at the
		/// first other character. Example: "1 234,5 m" gives "1234.5".
		/// </summary>
		private static string trim(string s)
		{
			StringBuilder t = new StringBuilder(s.Length);
			string str = s;
			for (int i = 0; i < str.Length; i++)
			{
				char c = str[i];
				if ('0' <= c && c <= '9' || c == '-') t.Append(c);
				else if (c == ' ') continue;
				else if (c == '.' || c == ',') t.Append('.');
				else if (c == '+') continue;
				else break;
			}
			return t.ToString();
		}

		/// <summary>
		/// Uses the first series that contains both names and returns d × from-scale / to-scale. If
		/// no series has both names, d is returned unchanged. A zero scale is treated as not found.
		/// </summary>
		public static double convert(double d, string fromUnit, string toUnit)
		{
			foreach (var units in getUnitTable())
			{
				double from = 0.0;
				double to = 0.0;
				for (int i = 0; i < units.Count; i++)
				{
					if (units[i].u == fromUnit) from = units[i].scale;
					if (units[i].u == toUnit) to = units[i].scale;
				}
				if (from != 0.0 && to != 0.0)
				{
					return (d * from) / to;
				}
			}
			return d;
		}

		/// <summary>
		/// The value is parsed first; the main Parse ignores a trailing unit, and without one the
		/// value counts as metres. If the lower-cased text ends with a unit name, value ×
		/// unit_length is taken as millimetres and divided by 1000. Names are matched in table
		/// order, so suffix ordering matters.
		/// </summary>
		public static bool ParseDistance(string s, ref double d_m)
		{
			double a = 0.0;
			if (!Parse(s, ref a, 1)) return false;
			d_m = a;
			for (int i = 0; i < unit_name.Length; i++)
			{
				if (s.ToLower().EndsWith(unit_name[i]))
				{
					double u = unit_length[i];
					double d_mm = a * u;
					d_m = (d_mm / 1000.0);
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Picks the SI prefix G, M, k, none, c, m or µ from the magnitude, rescales, and prints up
		/// to three decimals in the current culture. Example: 0.0042 with "m" gives "4.2 mm", and
		/// 12500 gives "12.5 km". Zero, negatives and values below 1e-6 fall through every test and
		/// print unprefixed.
		/// </summary>
		public static string FormatUnit(double unitless, string unit)
		{
			string pfx = "";
			double d = unitless;
			if (d >= 1000000000.0)
			{
				pfx = "G";
				d /= 1000000000.0;
			}
			else if (d >= 1000000.0)
			{
				pfx = "M";
				d /= 1000000.0;
			}
			else if (d >= 1000.0)
			{
				pfx = "k";
				d /= 1000.0;
			}
			else if (d >= 1.0)
			{
				// all good
			}
			else if (d >= 0.01)
			{
				pfx = "c";
				d *= 100.0;
			}
			else if (d >= 0.001)
			{
				pfx = "m";
				d *= 1000.0;
			}
			else if (d >= 0.000001)
			{
				pfx = GreekLetters.mu.ToString();
				d *= 1000000.0;
			}
			return (d.ToString("0.###") + " " + pfx + unit);
		}

		public static string FormatLength(double dMeters)
		{
			return FormatUnit(dMeters, "m");
		}

		/// <summary>
		/// Uses 1000-based units. From 100 of a unit upwards the value is truncated to an integer.
		/// Between 1 and 100 one decimal is kept, truncated by integer division before the × 0.1.
		/// Example: 1 234 567 bytes gives 10 × 1234567 / 1000000 = 12, printed as "1.2 MB".
		/// </summary>
		public static string FormatFileSize(long nBytes)
		{
			if (nBytes >= 100000000000)
			{
				// >= 100 GB
				long gb = nBytes / 1000000000;
				return gb.ToString() + " GB";
			}
			if (nBytes >= 1000000000)
			{
				// >= 1 GB
				double d = (double)(10 * nBytes / 1000000000) * 0.1;
				return d.ToString("F1") + " GB";
			}
			if (nBytes >= 100000000)
			{
				// >= 100 MB
				long mb = nBytes / 1000000;
				return mb.ToString() + " MB";
			}
			if (nBytes >= 1000000)
			{
				// >= 1 MB
				double d = (double)(10 * nBytes / 1000000) * 0.1;
				return d.ToString("F1") + " MB";
			}
			if (nBytes >= 100000)
			{
				// >= 100 KB
				long kb = nBytes / 1000;
				return kb.ToString() + " KB";
			}
			if (nBytes >= 1000)
			{
				// >= 1 KB
				double d = (double)(10 * nBytes / 1000) * 0.1;
				return d.ToString("F1") + " KB";
			}
			return nBytes.ToString() + " Bytes";
		}

		/// <summary>
		/// Converts metres into the user's XY unit. Only when that unit scale is 1 is km, cm or m
		/// chosen automatically: km from 1000 m up, cm below 0.5 m (negatives included), and m
		/// otherwise. Trailing zeros and a dangling separator are trimmed only when a separator
		/// exists, so "2.50" becomes "2.5" and "3.00" becomes "3", while "100" stays intact.
		/// </summary>
		public static string FormatDistanceHumanReadable(double size_m, int significandigits = 3, bool trimzeros = true)
		{
			double unitscale = GlobalUnitScheme.GetXYUnitScale();
			double d = size_m * unitscale;
			string unitname = GlobalUnitScheme.GetXYUnitShortName();
			if (unitscale == 1)
			{
				if (size_m >= 1000)
				{
					d = size_m / 1000;
					unitname = "km";
				}
				else if (size_m < 0.5)
				{
					d = size_m * 100;
					unitname = "cm";
				}
				else
				{
					d = size_m;
					unitname = "m";
				}
			}
			string s = Geometry.formatSignificantDigits(d, significandigits);
			if (trimzeros)
			{
				if (s.Contains(',') || s.Contains('.'))
				{
					s = s.TrimEnd('0');
					s = s.TrimEnd('.');
					s = s.TrimEnd(',');
				}
			}
			return s + " " + unitname;
		}

		/// <summary>
		/// Floor(2.567, 2) gives 2.56 and Ceil(2.567, 2) gives 2.57. A negative decimalPlaces works
		/// on tens, hundreds and so on.
		/// </summary>
		public static double Floor(double value, int decimalPlaces)
		{
			double n = Math.Pow(10.0, decimalPlaces);
			return Math.Floor(value * n) / n;
		}
		public static double Ceil(double value, int decimalPlaces)
		{
			double n = Math.Pow(10.0, decimalPlaces);
			return Math.Ceiling(value * n) / n;
		}

		/// <summary>
		/// Writes an ASCII PCD header through EFileWriter, then appends the caller's
		/// already-formatted point lines. The writer must be disposed before AppendAllLines reopens
		/// the file. More than 7 columns returns false with an empty error, and any exception
		/// returns false with its message. x, y and z are declared as 8-byte floats. Extra fields
		/// are 4-byte floats: intensity for 4 columns, rgb for 6, and rgb plus intensity for 7. Any
		/// other count gets xyz only.
		/// </summary>
		public static bool WritePCDFile(string filepath, List<string> lines, int points, int columns, out string error)
		{
			error = "";
			if (columns > 7) return false;
			try
			{
				using (EFileWriter file = new EFileWriter(File.Create(filepath), ' '))
				{
					file.WriteOneLineWithTheseElements("# .PCD v.7 - Point Cloud Data file format");
					file.WriteOneLineWithTheseElements("VERSION .7");
					file.WriteOneLineWithTheseElements("FIELDS x y z" + GetExtraFields(columns));
					file.WriteOneLineWithTheseElements("SIZE 8 8 8" + WriteExtraChar(columns, '4'));
					file.WriteOneLineWithTheseElements("TYPE F F F" + WriteExtraChar(columns, 'F'));
					file.WriteOneLineWithTheseElements("COUNT 1 1 1" + WriteExtraChar(columns, '1'));
					file.WriteOneLineWithTheseElements($"WIDTH {points}");
					file.WriteOneLineWithTheseElements("HEIGHT 1");
					file.WriteOneLineWithTheseElements($"POINTS {points}");
					file.WriteOneLineWithTheseElements("DATA ascii");
				}
				File.AppendAllLines(filepath, lines);
			}
			catch (Exception e)
			{
				error = e.Message;
				return false;
			}

			return true;
		}
		/// <summary>
		/// Must stay in step with GetExtraFields: one token for 4 or 6 columns and two for 7.
		/// </summary>
		private static string WriteExtraChar(int columns, char ch)
		{
			string ret = "";
			switch (columns)
			{
				case 4:
				case 6: { ret = $" {ch}"; } break;
				case 7: { ret = $" {ch} {ch}"; } break;
			}
			return ret;
		}
		private static string GetExtraFields(int columns)
		{
			string ret = "";
			switch (columns)
			{
				case 4: { ret = " intensity"; } break;
				case 6: { ret = " rgb"; } break;
				case 7: { ret = " rgb intensity"; } break;
			}
			return ret;
		}


		/// <summary>
		/// Returns every file in the same folder whose name starts with the base name, including fn
		/// itself and names such as "scan_old.txt" for "scan.txt".
		/// </summary>
		public static string[] getFilesWithSameName(string fn)
		{
			string dir = Path.GetDirectoryName(fn);
			string name = Path.GetFileNameWithoutExtension(fn);
			string[] files = Directory.GetFiles(dir, name + "*");
			return files;
		}

		/// <summary>
		/// Copies each matching file into targetdir and returns the source paths.
		/// </summary>
		public static string[] copyFilesWithSameName(string fn, string targetdir)
		{
			string[] files = getFilesWithSameName(fn);
			foreach (string file in files)
			{
				copy(file, targetdir);
			}
			return files;
		}


		/// <summary>
		/// One notch of 120 gives 1 + 0.24 = 1.24, or 1.024 while Ctrl is held. A positive delta
		/// returns the reciprocal (about 0.806), so forward scrolling gives a factor below 1.
		/// </summary>
		public static double getScaleMagnitudeFromMouseWheelDelta(int delta_120)
		{
			double dZoom = Math.Abs(delta_120) * 0.002;
			if (KeyboardInfo.GetKeyState(Keys.ControlKey).IsPressed) dZoom *= 0.1;
			dZoom += 1.0;
			if (delta_120 > 0) dZoom = 1.0 / dZoom;
			return dZoom;
		}


		/// <summary>
		/// Uses the single MCI alias MediaFile, so closing it first stops any earlier track before
		/// the new file opens and plays. Returns null once the commands are sent, or the message of
		/// a thrown exception.
		/// </summary>
		public static string play(string pathmp3)
		{
			try
			{
				mciSendString("close MediaFile", null, 0, IntPtr.Zero);
				mciSendString("open \"" + pathmp3 + "\" type mpegvideo alias MediaFile", null, 0, IntPtr.Zero);
				mciSendString("play MediaFile", null, 0, IntPtr.Zero);
				return null;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Rewrites the file in place: each LF not already preceded by CR becomes CR LF, and
		/// existing CR LF pairs are copied unchanged. Example: "a\nb\r\nc" becomes "a\r\nb\r\nc".
		/// SetLength cuts the stream at the written end.
		/// </summary>
		public static void Unix2Dos(string fileName)
		{
			var cr = new byte[] { 0x0D, 0x0A };
			var file = File.ReadAllBytes(fileName);
			using (var stream = File.OpenWrite(fileName))
			{
				var writer = new BinaryWriter(stream);
				var i = 0;
				var index = 0;
				do
				{
					index = Array.IndexOf(file, (byte)0x0A, i);
					if (index >= 0)
					{
						if (index > 0 && file[index - 1] == 0x0D)
							writer.Write(file, i, index - i + 1);
						else
						{
							writer.Write(file, i, index - i);
							writer.Write(cr);
						}

						i = index + 1;
					}
				} while (index >= 0);
				writer.Write(file, i, file.Length - i);
				stream.SetLength(stream.Position);
			}
		}

		/// <summary>
		/// Drops a CR only when LF follows it; a lone CR is kept. The output is shorter, so
		/// SetLength is required, because OpenWrite does not truncate and old bytes would remain at
		/// the tail.
		/// </summary>
		public static void Dos2Unix(string fileName)
		{
			var file = File.ReadAllBytes(fileName);
			using (var stream = File.OpenWrite(fileName))
			{
				var writer = new BinaryWriter(stream);
				var i = 0;
				var index = 0;
				do
				{
					index = Array.IndexOf(file, (byte)0x0D, i);
					if (index >= 0)
					{
						if (index + 1 < file.Length && file[index + 1] == 0x0A)
							writer.Write(file, i, index - i);
						else
							writer.Write(file, i, index - i + 1);
						i = index + 1;
					}
				} while (index >= 0);
				writer.Write(file, i, file.Length - i);
				stream.SetLength(stream.Position);
			}
		}


		/// <summary>
		/// Uses sEditorPath if that file exists, else userTextEditor if it exists, else plain
		/// "notepad". The path is quoted so names with spaces survive. A failed start shows a
		/// message and returns. Exceptions while waiting are ignored.
		/// </summary>
		public static void StartTextEditor(string sFile, bool bWaitForExit, string sEditorPath = null)
		{
			if (!File.Exists(sEditorPath)) sEditorPath = userTextEditor;
			if (!File.Exists(sEditorPath)) sEditorPath = "notepad";
			EProcess proc = new EProcess();
			try
			{
				proc.StartInfo.FileName = sEditorPath;
				proc.StartInfo.UseShellExecute = false;
				proc.StartInfo.Arguments = ($"\"{sFile}\"");
				proc.Start();
			}
			catch (Exception)
			{
				EMessageBox.Show("Unable to open " + sFile);
				return;
			}

			if (bWaitForExit)
			{
				try { proc.WaitForExit(); }
				catch (Exception)
				{ }
			}
			proc.Dispose();
			proc.Close();
		}



		/// <summary>
		/// Returns the first series that contains the unit name, or null.
		/// </summary>
		private static List<UnitEntry> getUnitSeries(string series)
		{
			foreach (var ss in getUnitTable())
			{
				if (ss.Any(k => k.u == series)) return ss;
			}
			return null;
		}

		/// <summary>
		/// Builds the five unit series once from their parallel name and size arrays and caches
		/// them in units. Each series groups units that convert into one another.
		/// </summary>
		private static List<List<UnitEntry>> getUnitTable()
		{
			if (units == null)
			{
				units = new List<List<UnitEntry>> { getSeries(unit_name, unit_length),
			getSeries(u2_name, u2_size),
			getSeries(u3_name, u3_size),
			getSeries(u4_name, u4_size),
			getSeries(u5_name, u5_size),};
			}
			return units;
		}

		/// <summary>
		/// True only when every series passes the suffix-order check.
		/// </summary>
		public static bool unit_table_sanity()
		{
			bool ok = true;

			foreach (var series in getUnitTable())
			{
				ok &= unit_series_sorted_ok(series);
			}
			return ok;
		}
		/// <summary>
		/// Lookups stop at the first name found by Contains or EndsWith, so a name must not be
		/// followed by a longer name ending in it. With "m" before "mm", "5mm" would match "m"
		/// first, so this returns false.
		/// </summary>
		private static bool unit_series_sorted_ok(List<UnitEntry> v)
		{
			for (int i = 0; i < v.Count; i++)
			{
				string s = v[i].u;
				for (int j = i + 1; j < v.Count; j++)
				{
					if (v[j].u.EndsWith(s)) return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Pairs names with sizes by index; size must be at least as long as unit.
		/// </summary>
		private static List<UnitEntry> getSeries(string[] unit, double[] size)
		{
			List<UnitEntry> u = new List<UnitEntry>();
			for (int i = 0; i < unit.Length; i++)
			{
				u.Add(new UnitEntry(unit[i], size[i]));
			}

			return u;
		}




		/// <summary>
		/// Finds the series holding targetunit, rewrites unit tokens as factors relative to it, and
		/// evaluates the result with the main Parse. If km had a scale 1000 times that of m,
		/// "2km+300m" with target "m" would become "2*1000+300". An empty rewrite makes Parse
		/// return false.
		/// </summary>
		public static bool Parse(string userText, ref double dValue, double dScale, string targetunit)
		{
			if (string.IsNullOrWhiteSpace(userText)) return false;

			List<UnitEntry> ss = getUnitSeries(targetunit);
			string completetext = replaceUnitsWithScale(userText, ss, targetunit);
			return Parse(completetext, ref dValue, dScale);
		}
		/// <summary>
		/// Returns 0 when there is no series or the unit is not in it; callers read 0 as unknown.
		/// </summary>
		private static double getTargetScale(string unit, List<UnitEntry> units)
		{
			if (units == null) return 0;
			for (int i = 0; i < units.Count; i++)
			{
				if (unit == units[i].u) return units[i].scale;
			}
			return 0;
		}
		/// <summary>
		/// Strips spaces, turns ',' into '.', and splits the text into typed tokens. If the target
		/// scale is unknown, any unit other than the target makes the whole result empty. Otherwise
		/// each unit token is replaced by its factor: a factor of 1 removes it, and an unknown unit
		/// makes the result empty.
		/// </summary>
		private static string replaceUnitsWithScale(string userText, List<UnitEntry> units, string targetunit)
		{
			double targetscale = getTargetScale(targetunit, units);

			string s = userText.Replace(" ", "").Replace(',', '.');
			string t = getTypesString(s);
			List<string> tokens;
			string types;
			getTokens(s, t, out tokens, out types);

			// extract numbers and units ['-','123','mm2','+','34.5','m2']

			//Catch the units that do not match the targetunits.
			if (targetscale == 0)
			{
				for (int i = 0; i < tokens.Count; i++)
				{
					if (types[i] == 'U' && tokens[i] != targetunit)
					{
						return string.Empty;
					}
				}
			}

			for (int i = 0; i < tokens.Count; i++)
			{
				if (types[i] == 'U')
				{
					string ok = replaceUnitWithScale(tokens[i], targetscale, units);
					if (ok == null) return string.Empty;
					tokens[i] = ok;
				}
			}

			return string.Join("", tokens);
		}

		/// <summary>
		/// Each run of characters sharing one type becomes a token, and types gets one letter per
		/// token. '¤' is never a type, so the first character always opens a token. Example:
		/// "-123mm2+34.5m2" gives tokens "-123", "mm2", "+", "34.5", "m2" and types ".UO.U".
		/// </summary>
		private static void getTokens(string s, string ts, out List<string> tokens, out string types)
		{
			tokens = new List<string>();
			types = "";
			char current = '¤';
			for (int i = 0; i < ts.Length; i++)
			{
				if (ts[i] != current)
				{
					current = ts[i];
					tokens.Add("");
					types += current;
				}
				tokens[tokens.Count - 1] += s[i].ToString();
			}
		}

		/// <summary>
		/// Returns "*f" with f = unit scale / target scale in invariant format, an empty string
		/// when f is 1 or the target scale is 0, and null when the unit is not in the series.
		/// </summary>
		private static string replaceUnitWithScale(string unit, double toscale, List<UnitEntry> units)
		{
			if (toscale == 0) return string.Empty;
			for (int i = 0; i < units.Count; i++)
			{
				if (units[i].u == unit)
				{
					double f = units[i].scale / toscale;
					if (f == 1) return string.Empty;
					return unit.Replace(units[i].u, "*" + f.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			return null;
		}

		/// <summary>
		/// Fast path: a plain number, or a number followed by a unit, is read and the unit ignored.
		/// Otherwise the text is stripped of spaces, ',' becomes '.', at least three characters are
		/// required (as in "1+2"), and Calculator evaluates it. A NaN result is rejected.
		/// Successful results are divided by dScale, and dValue is untouched on failure.
		/// </summary>
		public static bool Parse(string sValue, ref double dValue, double dScale)   // This is so complicated mostly because of back compatibility with older ftw files
		{
			if (string.IsNullOrWhiteSpace(sValue)) return false;
			double dxxx;
			if (trySimple(sValue, out dxxx))
			{
				dValue = dxxx / dScale;
				return true;
			}

			sValue = sValue.Replace(" ", "")
				.Replace(',', '.');
			if (sValue.Length < 3) return false;

			Calculator c = new Calculator();
			double result;
			if (c.init(sValue) && c.calc(out result, null) && !double.IsNaN(result))
			{
				dValue = result / dScale;
				return true;
			}

			return false;
		}



		private static bool trySimple(string s, out double d)
		{
			// NumberStyles.Any with invariant culture also accepts forms such as thousands commas,
			// parentheses and currency symbols.
			return double.TryParse(getSimple(s), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d);
		}

		/// <summary>
		/// Tries the raw text, then the text without spaces and with ',' turned into '.', then a
		/// number-plus-unit split. Example: "1 234,5" gives "1234.5", and "12.5mm" gives "12.5".
		/// </summary>
		private static string getSimple(string s)
		{
			if (string.IsNullOrEmpty(s)) return null;
			if (isSimpleInvariantNumber(s)) return s;
			s = s.Replace(" ", "");
			s = s.Replace(",", ".");
			if (isSimpleInvariantNumber(s)) return s;
			string d, u;
			if (isSimpleWithUnit(s, out d, out u)) return d;
			return null;
		}

		/// <summary>
		/// The two minmax trackers collect the positions of number-typed and unit-typed characters.
		/// The test needs the number positions to start at 0 and the unit positions to follow
		/// straight on to the end with no other type. So "12.5mm" splits into "12.5" and "mm",
		/// while "2mm+3" fails.
		/// </summary>
		private static bool isSimpleWithUnit(string s, out string val, out string unit)
		{
			val = null;
			unit = null;
			string t = getTypesString(s);
			minmax a = new minmax();
			minmax c = new minmax();
			for (int i = 0; i < t.Length; i++)
			{
				if (t[i] == '.') a.add(i);
				if (t[i] == 'U') c.add(i);
			}
			a.max++;
			c.max++;
			if (a.min == 0 && a.max == c.min && c.max == s.Length && a.w + c.w == s.Length)
			{
				val = s.Substring(a.min, a.w);
				unit = s.Substring(c.min, c.w);
				return true;
			}
			return false;
		}

		// returns a string describing the input type chars:
		// the tokens in input string is then simply consequtive letters that are not space
		private static string getTypesString(string s)
		{
			// Type letters are '.' for number, 'O' for operator, '(' and ')' for brackets, 'U' for
			// unit text, and 'F' for function names.
			char[] r = new char[s.Length];
			for (int i = 0; i < s.Length; i++)
			{
				r[i] = getType(s[i]);
			}
			for (int i = 1; i < s.Length - 1; i++)
			{
				// An 'E' between a digit and a digit or sign is an exponent, so both characters
				// join the number.
				if (s[i] == 'E' && s[i - 1].isDigit())
				{
					if (s[i + 1].isDigit() || s[i + 1] == '-' || s[i + 1] == '+')
					{
						r[i] = '.';
						r[i + 1] = '.';
					}
				}
			}
			while (findFunctions(s, r)) { } // run finding functions until resolved all of them.
			// Runs left to right, so digits after a unit chain onward: "m23" stays one unit token.
			for (int i = 1; i < s.Length; i++)
			{
				if (r[i] == '.' && r[i - 1] == 'U') r[i] = 'U';
			}
			for (int i = 0; i < s.Length - 1; i++)
			{
				// A '/' before a unit joins it, so "m/s" stays one unit token.
				if (s[i] == '/' && r[i + 1] == 'U') r[i] = 'U';
			}
			// A leading sign belongs to the number, so "-12mm" reads as "-12" and "mm".
			if (s[0] == '-') r[0] = '.';
			if (s[0] == '+') r[0] = '.';
			return new string(r);
		}

		/// <summary>
		/// Marks one character per call: a unit character directly before '(' or before an 'F'
		/// becomes 'F'. Repeated calls spread leftwards, so "sqrt(4)" ends as "FFFF(.)".
		/// </summary>
		private static bool findFunctions(string s, char[] cc)
		{
			for (int i = 1; i < s.Length; i++)
			{
				if (cc[i - 1] == 'U') // the prev token is a unit string
				{
					if (cc[i] == '(' || cc[i] == 'F') // first char is not the unit
					{
						cc[i - 1] = 'F'; // i is a function
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 'E' and ',' map to 'U' here. The exponent case is corrected later, and callers turn ','
		/// into '.' first.
		/// </summary>
		private static char getType(char c)
		{
			if (c.isDigit()) return '.';
			if (c == '.') return '.';
			if (c == '+') return 'O';
			if (c == '-') return 'O';
			if (c == '/') return 'O';
			if (c == '*') return 'O';
			if (c == '^') return 'O';
			if (c == '(') return '(';
			if (c == ')') return ')';
			return 'U';
		}

		/// <summary>
		/// Accepts digits and '.' with an optional leading sign that is not the whole string, plus
		/// an 'E' that sits between digits. A sign anywhere else, such as in "1E-5", is rejected.
		/// Repeated dots pass this check and are left for TryParse to reject.
		/// </summary>
		private static bool isSimpleInvariantNumber(string s)
		{
			if (s.Length == 0) return false;
			int i = 0;
			for (; i < s.Length; i++)
			{
				var c = s[i];
				if (!c.isDigit() && c != '.')
				{
					if (c == '-' || c == '+')
					{
						if (i == 0)
						{
							if (s.Length != 1) continue;
							return false;
						}
					}
					if (c == 'E')
					{
						if (0 < i && i < s.Length - 1)
						{
							if (!s[i - 1].isDigit()) return false;
							if (!s[i + 1].isDigit()) return false;
						}
					}
					else return false;
				}
			}
			return true;
		}







		// returns the index pointing to the chosen item, or -1 if user cancelled
		public static int GetUserValue<T>(string sQuestion, string sCaption, List<T> vItems)
		{
			if (vItems == null || vItems.Count == 0)
			{
				EMessageBox.ShowError("No objects", sCaption);
				return -1;
			}
			T enteredT = vItems.First();
			if (EditBoxDialog.Show(sCaption, sQuestion, vItems, ref enteredT))
			{
				return vItems.IndexOf(enteredT);
			}
			return -1;
		}


	}

}
