/*
 * Computes the tide height at one user-entered time for a given calculator and mean sea level.
 * Each GUI pass parses the entered text through CheckStartTimeString, which fills both the UTC and
 * the local time according to the chosen mode. The Calculate button then always evaluates at the
 * UTC time. Changing the mode clears the shown result to NaN, and read-only properties let the
 * caller pick up the result, both times and the save choice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;

namespace NaviModel.Tide
{
	public class TideCalculatorAutoForm : Host
	{
		#region Variables

		private readonly string dateTimeFormatString;

		private TideCalculator tideCalculator;
		private double meanSealevel_m;
		private string startTime;
		private int timeMode;
		private int currentTimeMode;

		private DateTime calculatedTideTimeUtc;
		private DateTime calculatedTideTimeLocal;

		private bool saveTideCalculation;

		private TideHelper.UtcAndLocalTimeHelper utcAndLocalTimeHelper = new TideHelper.UtcAndLocalTimeHelper();
		private string localTimeUtcOffsetString = string.Empty;

		private double calculatedTide_m = double.NaN;

		#endregion Variables

		#region Constructor

		/// <summary>
		/// Defaults to a year-first format and the current time; the other constructor chains here
		/// and then overrides both.
		/// </summary>
		public TideCalculatorAutoForm()
		{
			this.dateTimeFormatString = "yyyy/MM/dd HH:mm:ss";
			this.startTime = DateTime.Now.ToString(dateTimeFormatString, CultureInfo.InvariantCulture);
        }

		public TideCalculatorAutoForm(string dateTimeFormatString, TideCalculator tideCalculator, double meanSealevel_m, TimeSpan utcTimeOffsetHours) : this()
		{
			this.dateTimeFormatString = dateTimeFormatString;
			this.startTime = DateTime.Now.ToString(dateTimeFormatString, CultureInfo.InvariantCulture);
			this.tideCalculator = tideCalculator;
			this.meanSealevel_m = meanSealevel_m;
			this.utcAndLocalTimeHelper = new TideHelper.UtcAndLocalTimeHelper(utcTimeOffsetHours);

			localTimeUtcOffsetString = string.Empty;
			// Labels the local-time option with the offset in whole hours, e.g. -5 gives (UTC-5)
			// and 0 gives (UTC+0).
			string offset = utcAndLocalTimeHelper.UtcOffset.TotalHours.ToString("F0", CultureInfo.InvariantCulture);
			if (utcAndLocalTimeHelper.UtcOffset.TotalHours < 0)
				localTimeUtcOffsetString = $"(UTC{offset})";
			else
				localTimeUtcOffsetString = $"(UTC+{offset})";
		}
		#endregion Constructor

		#region Expose Gui

		public void ExposeGui(Handler v)
		{
			// The validator argument runs before the radio below is read, so it converts using the
			// mode from the previous pass. It also refreshes both calculated times as a side
			// effect.
			v.String("Calculation time", ref this.startTime, CheckStartTimeString(startTime), true);

			List<string> timeModeList = new List<string>() { $"Local time {localTimeUtcOffsetString}", "UTC time"};
			v.Radio("Time Mode", ref timeMode, timeModeList);
			v.Check("Save tide calculation", ref saveTideCalculation, false, true, true);

			// A mode change clears the result so a height computed under the other reading of the
			// entered time is not shown.
			if (currentTimeMode != timeMode)
			{
				this.calculatedTide_m = double.NaN;
				currentTimeMode = timeMode;
			}

			string calculatedTideString = EUtil.FormatWithZUnit(calculatedTide_m);
			string calculatedTideTimeUtcString = calculatedTideTimeUtc.ToString(dateTimeFormatString,CultureInfo.InvariantCulture);
			string calculatedTideTimeLocalString = calculatedTideTimeLocal.ToString(dateTimeFormatString, CultureInfo.InvariantCulture);

			// These three fields are display-only; edits to their local copies are not stored
			// back.
			v.String("Calculated tide", ref calculatedTideString, null, false);
			v.String("UTC Time", ref calculatedTideTimeUtcString, null, false);
			v.String("Local Time", ref calculatedTideTimeLocalString, null, false);

			v.Button("Calculate Tide", CalculateTide);
		}

		#endregion Expose Gui

		#region Logic

		private void CalculateTide()
		{
			// Always evaluates at the UTC time derived from the entry, whichever mode is selected.
			this.calculatedTide_m = this.tideCalculator.GetTideAtTime(this.calculatedTideTimeUtc, this.meanSealevel_m);
		}

		#endregion Logic

		#region Properties
		public bool SaveTideCalculation => saveTideCalculation;
		public double CalculatedTide => calculatedTide_m;
		public DateTime CalculatedTideTimeUtc => calculatedTideTimeUtc;
		public DateTime CalculatedTideTimeLocal => calculatedTideTimeLocal;
		/// <summary>
		/// Index 1 of the radio list is the UTC option.
		/// </summary>
		public bool IsUtcTime => this.timeMode == 1;

		private string CheckStartTimeString(string ss)
		{
			// On success both times are set and null (no error) is returned. In local mode 12:00
			// with offset +2 h gives UTC 10:00, and in UTC mode 10:00 gives local 12:00. A failed
			// parse leaves the previous times untouched.
			if (DateTime.TryParseExact(ss, dateTimeFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
			{
				if (IsUtcTime)
				{
					calculatedTideTimeUtc = dt;
					calculatedTideTimeLocal = calculatedTideTimeUtc + utcAndLocalTimeHelper.UtcOffset;
				}
				else
				{
					calculatedTideTimeLocal = dt;
					calculatedTideTimeUtc = calculatedTideTimeLocal - utcAndLocalTimeHelper.UtcOffset;
				}
				return null;
			}
			return "Wrong date format. Please use: " + dateTimeFormatString + " formatting syntax.";
		}

		#endregion Properties
	}
}
