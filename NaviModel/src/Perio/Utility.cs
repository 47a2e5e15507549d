/*
 * Shared Perio helpers: a natural-order string comparer, a licence lookup from the dongle key with
 * buoy-limit checks built on it, a task shutdown routine, an NMEA 0183 checksum, and validators
 * for buoy and group input fields. The validators share one convention: they return null when the
 * input is acceptable and an error message otherwise. The static lists hold the fixed choices for
 * buoy type, power and position accuracy.
 */
using SelroNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.Perio
{
	/// <summary>
	/// Source: https://stackoverflow.com/questions/3972842/sort-a-listt-of-numbers-mixed-with-characters-naturally
	/// </summary>
	public class NaturalStringComparer : IComparer<string>
	{
		/// <summary>
		/// Splits each string into alternating runs of digits and non-digits and compares them run
		/// by run. Runs that both parse as int compare numerically; all others compare as strings.
		/// For example, "item2" and "item10" split into ["item","2"] and ["item","10"]; the first
		/// runs tie, then 2 &lt; 10, so "item2" sorts first. When all shared runs tie, the string
		/// with more runs sorts after the other. A digit run too long for int falls back to string
		/// comparison.
		/// </summary>
		public int Compare(string a, string b)
		{
			var regex = new Regex("(\\D+|\\d+)"); // regex is similar to: s.split("(?=(\\D+))(?<=(\\d+))|(?=(\\d+))(?<=(\\D+))")
			var aParts = regex.Matches(a).Cast<Match>().Select(m => m.Value).ToArray();
			var bParts = regex.Matches(b).Cast<Match>().Select(m => m.Value).ToArray();
			int i = 0;

			for(; i < aParts.Length && i < bParts.Length; i++)
			{
				if(int.TryParse(aParts[i], out int an) && int.TryParse(bParts[i], out int bn))
				{
					// delegate to Integer.compare if both are ints
					int result = an.CompareTo(bn);
					if(result != 0) {
						return result;
					}
				}
				else
				{
					// otherwise, just compare strings
					int result = aParts[i].CompareTo(bParts[i]);
					if(result != 0) {
						return result;
					}
				}
			}

			if (i < aParts.Length) // more fields in aParts 
				return 1;

			if (i < bParts.Length) // more fields in bParts 
				return -1;

			return 0; // All fields sorted
		}
	}

	public static class Utility
	{
		/// <summary>
		/// Same as BuoyLimitExceeded but using &gt;=, so it is true once the count equals the
		/// allowance: with a Lite allowance of 10, 10 buoys counts as reached but not exceeded. Pro
		/// is never limited, and any other type, including Error, throws.
		/// </summary>
		public static bool BuoyLimitReached(int totalBuoysInPerio, out PerioLicense license)
		{
			license = GetPerioLicense();
			switch (license.Type)
			{
				case LicenseType.Pro:
					return false;
				case LicenseType.Lite:
				case LicenseType.Standard:
					if (totalBuoysInPerio >= license.BuoysAllowed)
						return true;
					else
						return false;
				default:
					{
						throw new Exception("Unexpected error occurred: Unhandled license.");
					}
			}
		}

		/// <summary>
		/// Uses a strict &gt;, so it is true only when the count goes beyond the allowance, for
		/// example 26 buoys with a Standard allowance of 25.
		/// </summary>
		public static bool BuoyLimitExceeded(int totalBuoysInPerio, out PerioLicense license)
		{
			license = GetPerioLicense();
			switch (license.Type)
			{
				case LicenseType.Pro:
					return false;
				case LicenseType.Lite:
				case LicenseType.Standard:
					if (totalBuoysInPerio > license.BuoysAllowed)
						return true;
					else
						return false;
				default:
				{
					throw new Exception("Unexpected error occurred: Unhandled license.");
				}
			}
		}

		/// <summary>
		/// Reads the licence from the dongle key on every call. For the Light variant, the buoy
		/// allowance comes from the key's flags: an allowance of 25 maps to Standard, while 10 and
		/// every other value map to Lite. Pro gets int.MaxValue. Any other variant yields an Error
		/// licence with -1, which makes both limit checks throw.
		/// </summary>
		public static PerioLicense GetPerioLicense()
		{
			var key = Alvetro.AlvetroLock.getLegalKey(Alvetro.AlvetroLock.Flags.ELICENSE_PERIODESK, System.Windows.Forms.Application.StartupPath);
			var donglePermissions = Alvetro.AlvetroLock.GetDonglePermissions(key);
			if (donglePermissions.Variant == Alvetro.AlvetroLock.TypeFlags.Light)
			{
				var nBuoys = key.flags[3];
				switch (nBuoys)
				{
					case 10:
						return new PerioLicense(nBuoys, LicenseType.Lite);
					case 25:
						return new PerioLicense(nBuoys, LicenseType.Standard);
					default:
						return new PerioLicense(nBuoys, LicenseType.Lite);
				}
			}

			if (donglePermissions.Variant == Alvetro.AlvetroLock.TypeFlags.Pro)
				return new PerioLicense(int.MaxValue, LicenseType.Pro);

			return new PerioLicense(-1, LicenseType.Error);
		}

		/// <summary>
		/// Cancels the token, then sets the signal so a task blocked on it wakes at once. It then
		/// polls IsCompleted up to 20 times at 100 ms, a wait of about 2 s at most. Disposal
		/// follows either way. Disposing a task that has not completed throws, and that exception,
		/// like any other here, is swallowed, so the source and signal are then not disposed.
		/// </summary>
		public static void KillTask(Task task, CancellationTokenSource cancelSource, AutoResetEvent signal = null)
        {
	        cancelSource.Cancel();
	        if(signal != null)
				signal.Set();

		    byte count = 0;
	        while (!task.IsCompleted)
	        {
		        if (count == 20)
					break;
		        count++;
				Thread.Sleep(100);
	        }

	        try
	        {
				task.Dispose();
				cancelSource.Dispose();
				if(signal != null)
					signal.Dispose();
	        }
	        catch (Exception)
	        {
	        }
        }

		/// <summary>
		/// Copies length elements starting at startIndex; Array.Copy throws if that range runs past
		/// the end of data.
		/// </summary>
		public static T[] SubArray<T>(T[] data, int startIndex, int length)
		{
			T[] result = new T[length];
			Array.Copy(data, startIndex, result, 0, length);
			return result;
		}

		/// <summary>
		/// XORs every character after an optional leading '$' or '!' and returns the result as two
		/// upper-case hex digits. For example, "AB" gives 0x41 ^ 0x42 = 0x03, so the result is
		/// "03". The whole remaining string is folded in, including any '*' and the text after it.
		/// Convert.ToByte throws for a character above 255.
		/// </summary>
		public static string NMEA0183StandardChecksum(string sentence) {
			if (sentence.Equals("", StringComparison.OrdinalIgnoreCase))
			{
				return "";
			}
			if (sentence[0].Equals('$') || sentence[0].Equals('!'))
			{
				sentence = sentence.Substring(1, sentence.Length - 1);
			}

			int checksum = 0;
			for (int index = 0, upper = sentence.Length; index < upper; index++) {
				checksum ^= Convert.ToByte(sentence[index]);
			}
			var result = checksum.ToString("X2");
			if (result.Length == 1)
			{
				result = $"0{result}";
			}

			return result;
		}

		// Asserts
		private static readonly Regex groupNameRegex =
			new Regex(@"^[A-Za-z 0-9]{0,20}$", RegexOptions.Compiled);

		/// <summary>
		/// Allows letters, digits and spaces, from 0 to 20 of them; an empty name matches and is
		/// accepted.
		/// </summary>
		public static string IsGroupNameValid(string input)
		{
			string errorMessage = "Name not allowed. Only letters and digits. Character limit is 20.";

			if (groupNameRegex.Match(input).Success)
				errorMessage = null;

			return errorMessage;
		}

		private static readonly Regex buoyNameRegex =
			new Regex(@"^[A-Z_0-9]{0,20}$", RegexOptions.Compiled);

		/// <summary>
		/// Allows only upper-case A-Z, digits and underscore, up to 20 characters; for example,
		/// "BUOY_1" passes and "Buoy1" fails.
		/// </summary>
		public static string IsBuoyNameValid(string input)
		{
			const string errorMessage = "Name not allowed. Only upper case letters, digits, and underscore allowed. Character limit is 20.";

			if (buoyNameRegex.Match(input).Success)
				return null;

			return errorMessage;
		}

		/// <summary>
		/// Requires exactly 9 characters that int.TryParse accepts; for example, "257123456" passes
		/// and "25712345" fails on length.
		/// </summary>
		public static string IsBuoyMMSIValid(string input)
		{
			if (string.IsNullOrEmpty(input))
				return "Invalid MMSI value.";

			if(input.Length != 9)
				return "Invalid MMSI value. Must contain 9 digits.";

			if (int.TryParse(input, out var mmsi))
				return null;

			return "Invalid MMSI value. Must contain only digits.";
		}

		/// <summary>
		/// Accepts anything double.TryParse accepts under the current culture, so the decimal
		/// separator follows the machine's culture settings.
		/// </summary>
		public static string IsPositionValid(string input)
		{
			if(string.IsNullOrEmpty(input))
				return "Invalid position value.";

			if (double.TryParse(input, out var position))
				return null;

			return "Invalid position value. Must be a decimal number.";
		}

		/// <summary>
		/// Each entry's index is the numeric type value that IsTypeValid checks; with 32 entries,
		/// the highest valid value is 31.
		/// </summary>
		public static List<string> TypeChoices = new List<string>
		{
			"Default", //0
			"Reference point", //1
			"RACON", //2
			"Fixed structures off-shore", //3
			"Emergency Wreck Marking Buoy", //4
			"Light, without sectors", //5
			"Light, with sectors", //6
			"Leading Light Front", //7
			"Leading Light Rear", //8
			"Beacon, Cardinal N", //9
			"Beacon, Cardinal E", // 10
			"Beacon, Cardinal S", // 11
			"Beacon, Cardinal W", // 12
			"Beacon, Port hand", // 13
			"Beacon, Starboard hand", // 14
			"Beacon, Preferred Channel port hand", // 15
			"Beacon, Preferred Channel starboard hand", // 16
			"Beacon, Isolated danger", // 17
			"Beacon, Safe water", // 18
			"Beacon, Special mark", // 19
			"Cardinal Mark N", // 20
			"Cardinal Mark E", // 21
			"Cardinal Mark S", // 22
			"Cardinal Mark W", // 23
			"Port hand Mark", // 24
			"Starboard hand Mark", // 25
			"Preferred Channel Port hand", // 26
			"Preferred Channel Starboard hand", // 27
			"Isolated danger", // 28
			"Safe Water", // 29
			"Special Mark", // 30
			"Light Vessel/LANBY/Rigs" // 31
		};

		public static string IsTypeValid(string input)
		{
			if (string.IsNullOrEmpty(input))
				return "Invalid type value.";

			if (!int.TryParse(input, out var type))
				return "Invalid type value. Must be an integer.";

			// Rejects values at or above TypeChoices.Count, so 32 fails and 31 passes.
			if(type >= TypeChoices.Count)
				return $"{"Invalid type value."} Must be between 0 and {TypeChoices.Count - 1}";

			return null;
		}

		public static string IsDimensionValid(string input)
		{
			if (string.IsNullOrEmpty(input))
				return "Invalid dimension value.";

			if (int.TryParse(input, out var dimension))
				return null;

			return "Invalid dimension value. Must be an integer.";
		}

		/// <summary>
		/// Display strings for transmit power; IsPowerValueValid accepts the same four values,
		/// ignoring case.
		/// </summary>
		public static List<string> PowerChoices = new List<string>()
		{
			"12.5W",
			"1W",
			"2W",
			"5W"
		};

		public static string[] PowerChoiceIndexing = new[]
		{
			"01",
			"2",
			"3",
			"0",
		};

		public static string IsPowerValueValid(string input)
		{
			if (string.IsNullOrEmpty(input))
				return "Invalid power value.";

			// The input is compared after lower-casing, so "12.5W" and "12.5w" both pass, while
			// "12,5W" fails.
			var choices = new List<string> { "1w", "2w", "5w", "12.5w" };
			if (!choices.Contains(input.ToLower()))
				return "Invalid power value. Must be 1w, 2w, 5w, or 12.5w.";

			return null;
		}

		public static List<string> PositionAccuracyChoices = new List<string>
		{
			">10m",
			"<10m"
		};

		/// <summary>
		/// A trailing lower-case 'm' is stripped before lower-casing. So "&gt;10m" and "&gt;10"
		/// pass, while "&gt;10M" becomes "&gt;10m" and fails.
		/// </summary>
		public static string IsAccuracyValueValid(string input)
		{
			if (string.IsNullOrEmpty(input))
				return "Invalid accuracy value.";

			var choices = new List<string>();
			choices.Add("<10");
			choices.Add(">10");

			if (input.Last() == 'm')
				input = input.Substring(0, input.Length - 1);

			if (!choices.Contains(input.ToLower()))
				return "Invalid accuracy value. Must be <10 or >10.";

			return null;
		}

		/// <summary>
		/// Accepts any string int.TryParse parses.
		/// </summary>
		public static string IsChannelSettingValid(string input)
		{
			if (string.IsNullOrEmpty(input))
				return "Invalid channel setting value.";

			if (int.TryParse(input, out var channelSetting))
				return null;

			return "Invalid channel setting value. Must be an integer.";
		}
    }
}
