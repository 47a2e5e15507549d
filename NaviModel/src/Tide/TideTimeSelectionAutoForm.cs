/*
 * Lets the user pick a start time, a window length in days, a sample resolution in minutes, and
 * local or UTC time mode for tide output. Each time the form is exposed, the start time text is
 * parsed with the configured format. The result is published through hasDate and offset. Callers
 * read those public fields together with fdays, resolution_minuts and IsUtcTime.
 */
using SelroNor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using static SelroNor.AutoControl;

namespace NaviModel.Tide
{

    public class TideTimeSelectionAutoForm : SelroNor.AutoForm.Host
    {
        public int fdays = 7;
        public int resolution_minuts = 15;
        private readonly String dateTimeFormatString;
        private readonly String localTimeUtcOffsetString;
        private String startTime;
        public DateTime offset;
        public bool hasDate;
        public int timemode;
        private bool updateStartTimeFlag;

        public TideTimeSelectionAutoForm()
        {
            this.dateTimeFormatString = TideHelper.DateTimeFormat;
        }

        public TideTimeSelectionAutoForm(String dateTimeFormatString, double utcOffsetTotalHours)
            : this()
        {
            // Overrides the default format set by the chained constructor; the start time text
            // begins as the current PC time in that format.
            this.dateTimeFormatString = dateTimeFormatString;
            this.startTime = GetStartTime(dateTimeFormatString);
            // The offset is shown with no decimals and an explicit plus for non-negative values,
            // so 2 gives (UTC+2) and -5 gives (UTC-5), where the minus comes from the number
            // itself.
            String offsetS = utcOffsetTotalHours.ToString("F0", CultureInfo.InvariantCulture);
            if (utcOffsetTotalHours < 0)
                this.localTimeUtcOffsetString = "(UTC" + offsetS + ")";
            else
                this.localTimeUtcOffsetString = "(UTC+" + offsetS + ")";
        }

        static String GetStartTime(String dateTimeFormatString)
        {
            return DateTime.Now.ToString(dateTimeFormatString, CultureInfo.InvariantCulture);
        }

        public void ExposeGui(Handler v)
        {
            // The Now button only raises a flag; the start time is replaced with the current time
            // on the next exposure that reports a final changed value.
            v.StringButton("Start time", ref this.startTime, "Now", () =>
            {
                updateStartTimeFlag = true;
            }, true);
            v.Int("Time window [days]", ref this.fdays, "days", invalidReason: fdays > 0 ? null : "Value must be > 0");
            v.Int("Time resolution [min]", ref this.resolution_minuts, "min", invalidReason: resolution_minuts > 0 ? null : "Value must be > 0");
            v.Radio("Time mode", ref this.timemode, new List<String>() { "Local time " + localTimeUtcOffsetString, "UTC time" });
            if (v.action == SelroNor.AutoControl.exposeaction.onchanged_finalvalue && updateStartTimeFlag)
            {
                updateStartTimeFlag = false;
                {
                    startTime = GetStartTime(dateTimeFormatString);
                }
            }
            // Parsing runs on every exposure so that hasDate and offset follow the text; text that
            // does not match the format exactly, including null, clears hasDate and leaves offset
            // unchanged.
            CheckStartTimeString(startTime);
        }

        public bool IsUtcTime
        {
            // Radio index 0 is local time and 1 is UTC.
            get { return (this.timemode == 1); }
        }

        private void CheckStartTimeString(String ss)
        {
            DateTime tmpTime;
            bool parsed = DateTime.TryParseExact(ss, dateTimeFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpTime);
            if (parsed)
            {
                hasDate = true;
                this.offset = tmpTime;
            }
            else hasDate = false;
        }
    }
}
