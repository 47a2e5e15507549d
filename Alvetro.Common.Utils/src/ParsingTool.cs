/*
 * Turns text into values: three numbers into a packed RGB integer, and a time string into a
 * DateTime. parseTime drives extractTime, which either matches characters against a format by
 * position or, for an empty or "unix" format, tries a unix time and then re-enters itself with a
 * fixed 14- or 17-digit format.
 */
using System;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.Utils
{

public static class ParsingTool
{
	public static bool ParseColor(string sColor, ref int rgb)
	{
		double[] d = new double[3];
		if (Geometry.parseLine(sColor,d,1)!=3) { return false; }
		// Each channel must lie in 0..255; fractional values are then truncated, so 12.7 becomes
		// 12.
		for (int i=0; i<3; i++) { if (!(0<=d[i] && d[i]<=255)) { return false; }}
		int r = (int) d[0];
		int g = (int) d[1];
		int b = (int) d[2];
		rgb = (r<<16) + (g<<8) + (b);
		// Sets the top byte to all ones, alpha 255 in ARGB packing; r=255, g=128, b=0 gives
		// 0xFF8000 and then 0xFFFF8000.
		rgb = rgb | -0x1000000;
		return true;
	}

		public static DateTime parseTime(string time, string format)
		{
			int year, month, day, hour, min, sec, ms;
			// -1 marks a date field as not seen, so a format lacking y, M or d yields MinValue;
			// time fields default to 0.
			year = month = day = -1;
			hour = min = sec = ms = 0;
			try
			{
				var ok = extractTime(time, format, ref year, ref month, ref day, ref hour, ref min, ref sec, ref ms);
				if (!ok)
					return DateTime.MinValue;
				if (year == -1)
					return DateTime.MinValue;
				if (month == -1)
					return DateTime.MinValue;
				if (day == -1)
					return DateTime.MinValue;

				// Out-of-range fields such as month 13 make the constructor throw, and the catch
				// turns that into MinValue.
				return new DateTime(year, month, day, hour, min, sec, ms);
			}
			catch (Exception)
			{
			}
			return DateTime.MinValue;
		}

		public static bool extractTime(string time, string format,
			ref int year, ref int month, ref int day, ref int hour, ref int min, ref int sec, ref int ms)
		{
			if (format == "" || format == "unix")
			{
				var dt = Geometry.parseUnixTime(time);
				if (dt != DateTime.MinValue) {
					year = dt.Year;
					month = dt.Month;
					day = dt.Day;
					hour = dt.Hour;
					min = dt.Minute;
					sec = dt.Second;
					ms = dt.Millisecond;
					return true;
				}
				var ss = Geometry.getDigits(time);
				if (ss.Length == 14)
					return extractTime(ss.ToString(), "yyyyMMddHHmmss", ref year, ref month, ref day, ref hour, ref min, ref sec, ref ms);
				if (ss.Length == 17)
					return extractTime(ss.ToString(), "yyyyMMddHHmmssfff", ref year, ref month, ref day, ref hour, ref min, ref sec, ref ms);
				return false;
			}
			if (time == null) { return false; }
			if (format == null) { return false; }
			format = format.Replace("'", "");
			int threedigitmsec;
			threedigitmsec = 100;
			int twodigityear = 0;
			// Characters are matched by position and non-field characters are skipped, so
			// separators must line up: time "07:05" with format "HH:mm" gives hour 7 and minute 5.
			int len = Math.Min(time.Length, format.Length);
			for (int i = 0; i < len; i++)
			{
				int k = ((int)time[i]) - ((int)'0');
				if (format[i] == 'y') { if (!isDigit(k)) { return false; } if (year == -1) { year = 0; } year *= 10; year += k; twodigityear++; continue; }
				if (format[i] == 'M') { if (!isDigit(k)) { return false; } if (month == -1) { month = 0; } month *= 10; month += k; continue; }
				if (format[i] == 'd') { if (!isDigit(k)) { return false; } if (day == -1) { day = 0; } day *= 10; day += k; continue; }
				if (format[i] == 'H') { if (!isDigit(k)) { return false; } if (hour == -1) { hour = 0; } hour *= 10; hour += k; continue; }
				if (format[i] == 'm') { if (!isDigit(k)) { return false; } if (min == -1) { min = 0; } min *= 10; min += k; continue; }
				if (format[i] == 's') { if (!isDigit(k)) { return false; } if (sec == -1) { sec = 0; } sec *= 10; sec += k; continue; }
				// Fraction digits weigh 100, 10 and 1 in turn, so "25" gives 250 ms; a fourth
				// digit weighs 0.
				if (format[i] == 'f') { if (!isDigit(k)) { return false; } if (ms == -1) { ms = 0; } ms += k * threedigitmsec; threedigitmsec /= 10; continue; }
			}
			if (twodigityear == 2)
			{
				year += year < 80 ? 2000 : 1900;
			}
			return true;
		}

		public static bool isDigit(int k) { return 0 <= k && k <= 9; }

}
}
