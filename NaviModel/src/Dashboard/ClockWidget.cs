/*
 * Shows the current time as the main value, with the weekday and day of month, such as "Monday
 * 14", as the third line.
 */
using System;
using Alvetro.Utils;

namespace NaviModel.Dashboard
{
    class ClockWidget : ThreeLinesWidget
    {
        public override string asString()
        {
            return DateTime.Now.ToStringHH();
        }

        public override string getLine3(DrawParameters dp)
        {
            return dp.now.DayOfWeek.ToString() + " " + dp.now.Day;
        }
    }
}
