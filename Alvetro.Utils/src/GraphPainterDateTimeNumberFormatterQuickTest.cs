using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils
{
    /// <summary>
    /// Self-checks for the date axis; each method returns true when its expectation holds, and none
    /// throws on mismatch.
    /// </summary>
    public class GraphPainterDateTimeNumberFormatterQuickTest
    {

        public static bool DateTime_Tick_0_is_1st_january_year_1()
        {
            // DateTime ticks count 100 ns steps from 0001-01-01, so tick 0 is that date.
            var ticksWith_0_is_Year_1_month_1_day_1 = 0;
            var dateTime_2010_01_01 = new DateTime(ticksWith_0_is_Year_1_month_1_day_1);

            var test_1 =    (dateTime_2010_01_01.Year == 1) &&
                            (dateTime_2010_01_01.Month == 1) &&
                            (dateTime_2010_01_01.Day == 1);


            return test_1;
        }

        public static bool DateTime_AddYears()
        {
            var ticksWith_0_is_Year_1_month_1_day_1 = 0;
            var dateTime_2010_01_01 = new DateTime(ticksWith_0_is_Year_1_month_1_day_1);
            // Adding 2019 years to year 1 gives year 2020, still on the 1st of January.
            dateTime_2010_01_01 = dateTime_2010_01_01.AddYears(2019);

            var dateTimeAfter_AddYears_2019 = (dateTime_2010_01_01.Year == 2020) &&
                                              (dateTime_2010_01_01.Month == 1) &&
                                              (dateTime_2010_01_01.Day == 1);


            return dateTimeAfter_AddYears_2019;
        }

        public static bool DateTime_TotalDays_differs_with_leap_year()
        {
            DateTime begin_2020_01_01 = new DateTime(2020, 01, 1);
            DateTime end_2021_01_01 =   new DateTime(2021, 01, 1);
            DateTime end_2022_01_01 =   new DateTime(2022, 01, 1);

            var diffBetween_2020_2021 = (end_2021_01_01 - begin_2020_01_01).TotalDays;
            var diffBetween_2021_2022 = (end_2022_01_01 - end_2021_01_01).TotalDays;


            // 2020 is a leap year, so 2020 to 2021 spans 366 days and 2021 to 2022 spans 365.
            var test_1 =    (diffBetween_2020_2021 == (365.0+ 1.0) ) &&
                            (diffBetween_2021_2022 == (365.0+0.0) );

            return test_1;
        }


        public static bool DateTime_TotalDays_over_10_years()
        {
            DateTime begin_2020_01_01 = new DateTime(2020, 01, 1);
            DateTime end_2030_01_01 = new DateTime(2030, 01, 1);

            // Ten years from 2020 contain three leap years (2020, 2024, 2028): 3650 + 3 = 3653
            // days.
            var maximumNumberOfDaysBetween_2020_01_01_inThisCentury_is3653 = 3653.0;

            var diffBetween_2020_2021 = (end_2030_01_01 - begin_2020_01_01).TotalDays;
       

            var test_1 = (diffBetween_2020_2021 == (maximumNumberOfDaysBetween_2020_01_01_inThisCentury_is3653));
            return test_1;
        }

        /// <summary>
        /// Die einzelnen labels liegen auf jahren zwischen 2022...2032.
        /// </summary>
        public static bool DateTimeFormatter_Incrementer_step_through_10_year_labels()
        {
            DateTime begin_2020_01_01 = new DateTime(2020, 01, 1);
            // Axis values are seconds after this reference date; labels are formatted relative to
            // it.
            GraphPainter.numberFormatter timeFormatter = new GraphPainter.dateTimeNumberFormatter(begin_2020_01_01);

            DateTime beginScalingRange_2022_01_01 = new DateTime(2022, 01, 1);
            DateTime endScalingRange_2032_01_01 = new DateTime(2032, 01, 1);
            // The range 2022..2032 is expressed as seconds after 2020-01-01, matching the
            // formatter's reference.
            var scalingRangeBegin_sec = (beginScalingRange_2022_01_01 - begin_2020_01_01).TotalSeconds;
            var scalingRangeEnd_sec = (endScalingRange_2032_01_01 - begin_2020_01_01).TotalSeconds;
            var incrementerArguments = timeFormatter.calcSpacingX(scalingRangeBegin_sec, scalingRangeEnd_sec, 1000, 0);


            var step_through_labels_2022_2023_2024 = true;
            var expectlabelsToUpdateYear = 2022;

            // One label per year is expected, starting at 2022 and including the end point 2032.
            while (incrementerArguments.current <= scalingRangeEnd_sec)
            {
                var label_at_current_increment = timeFormatter.format_label(incrementerArguments.current);
                var label_at_current_year = expectlabelsToUpdateYear.ToString();

                step_through_labels_2022_2023_2024 &= (label_at_current_increment == label_at_current_year);

                expectlabelsToUpdateYear++;
                incrementerArguments.next();
            }


            //Check the rounding at the upper limit correct.
            step_through_labels_2022_2023_2024 &= (expectlabelsToUpdateYear == (2032+1));

            return step_through_labels_2022_2023_2024;
        }

        /// <summary>
        /// Der Zahlenwert wird batürlich nur gerundet.
        /// Das Problem liegt daran, das sich durch das teilen
        /// die x-Werte nach dem Komma ändern.
        /// 
        /// Es wird erwartet dass die Sekunden auf eine Millisekunde gerundet werden.
        /// </summary>
        public static bool DateTimeFormatter_Labels_Round_To_Milliseconds()
        {
            var first_test_passed = true;

            // The tick value and the range are fixed so that the first label must come out as
            // "03-14 12:00"; any change in rounding shows up here.
            var timeFormatter = new GraphPainter.dateTimeNumberFormatter(new DateTime(638775441764605562));

            // The range crosses zero, so the first tick lies in a negative offset from the
            // reference date.
            var graphIncrementer = timeFormatter.calcSpacingX(-33762.56015533954, 742707.9038446601,
                                                              2513.2, 0);
            var label_at_current_increment = timeFormatter.format_label(graphIncrementer.current);
            first_test_passed &= (label_at_current_increment == "03-14 12:00");

            return first_test_passed;
        }

        /// <summary>
        /// Der Zahlenwert wird batürlich nur gerundet.
        /// Das Problem liegt daran, das sich durch das teilen
        /// die x-Werte nach dem Komma ändern.
        /// 
        /// Es wird erwartet dass die Sekunden auf eine Millisekunde gerundet werden.
        /// </summary>
        public static bool DateTimeFormatter_Labels_Round_To_Milliseconds_Zoomed_In()
        {
            var first_test_passed = true;

            var timeFormatter = new GraphPainter.dateTimeNumberFormatter(new DateTime(638775590325566455));
            // A range of under a tenth of a second forces millisecond labels; the first one must
            // read "02:16:22.500".
            var graphIncrementer = timeFormatter.calcSpacingX(301949.9335065386, 301950.02435329405, 
                                                              2465.2, 0);
            var label_at_current_increment = timeFormatter.format_label(graphIncrementer.current);
            first_test_passed &= (label_at_current_increment == "02:16:22.500");

            return first_test_passed;
        }

        /// <summary>
        /// Der Zahlenwert wird batürlich nur gerundet.
        /// Das Problem liegt daran, das sich durch das teilen
        /// die x-Werte nach dem Komma ändern.
        /// 
        /// Es wird erwartet dass die Sekunden auf eine Millisekunde gerundet werden.
        /// </summary>
        public static bool DateTimeFormatter_Labels_Round_To_Milliseconds_Zoomed_In_2()
        {
            var first_test_passed = true;
            var timeFormatter = new GraphPainter.dateTimeNumberFormatter(new DateTime(638775605521834359));
            // A span of about seven seconds must start on a whole second, "02:41:39.000", despite
            // fractional seconds in the input.
            var graphIncrementer =      timeFormatter.calcSpacingX(301946.69144319894,301953.30855680106,
                                                              2480.4,0);
            var label_at_current_increment = timeFormatter.format_label(graphIncrementer.current);
            first_test_passed &= (label_at_current_increment == "02:41:39.000");

            return first_test_passed;
        }




        public static bool DateTimeIncrementer_stepping_through_10_years_creates_ticks_at_1st_january()
        {
            DateTime begin_2020_01_01 = new DateTime(2020, 01, 1);
            GraphPainter.dateTimeNumberFormatter timeFormatter = new GraphPainter.dateTimeNumberFormatter(begin_2020_01_01);

            DateTime end_2022_01_01 = new DateTime(2022, 01, 1);
            DateTime end_2032_01_01 = new DateTime(2032, 01, 1);
            var scalingRangeBegin_sec = (end_2022_01_01 - begin_2020_01_01).TotalSeconds;
            var scalingRangeEnd_sec = (end_2032_01_01 - begin_2020_01_01).TotalSeconds;
            var incrementerArguments = timeFormatter.calcSpacingX(scalingRangeBegin_sec, scalingRangeEnd_sec,
                                                                  1000, 0);


            var step_through_2022_2023_2024 = true;
            var expectlabelYearAt1stJanuary = 2022;

            while (incrementerArguments.current <= scalingRangeEnd_sec)
            {
                // Converts the axis value back to a date to check that each tick lies on 1st
                // January of successive years.
                DateTime dateTimeWhere_incrementer_has_stopped = begin_2020_01_01.AddSeconds(incrementerArguments.current);

                step_through_2022_2023_2024 &= (dateTimeWhere_incrementer_has_stopped.Year == expectlabelYearAt1stJanuary);
                step_through_2022_2023_2024 &= (dateTimeWhere_incrementer_has_stopped.Month == 1);
                step_through_2022_2023_2024 &= (dateTimeWhere_incrementer_has_stopped.Day == 1);

                expectlabelYearAt1stJanuary++;
                incrementerArguments.next();
            }

            //Check the rounding at the upper limit correct.
            step_through_2022_2023_2024 &= (expectlabelYearAt1stJanuary == (2032 + 1));

            return step_through_2022_2023_2024;
        }


        /// <summary>
        /// Der Test soll nachweisen,
        /// dass die Zeitwerte für die Achse in den richtigen Zeitpunkten generiert werden.
        /// 
        /// Die Anzeigedauer zwischen den label-Positionen wird gemessen und kontrolliert.
        /// </summary>
        public static bool DateTimeIncrementer_stepping_through_years_label_distance_differ_with_leap_year()
        {
            var step_through_labels_24_Hour_multiple_Year = true;

            DateTime begin_2010_01_01 = new DateTime(2010, 01, 1);
            GraphPainter.dateTimeNumberFormatter timeFormatter = new GraphPainter.dateTimeNumberFormatter(begin_2010_01_01);

            DateTime end_2020_01_01 = new DateTime(2020, 01, 1);
            DateTime end_2040_01_01 = new DateTime(2040, 01, 1);
            var scalingRangeBegin_sec = (end_2020_01_01 - begin_2010_01_01).TotalSeconds;
            var scalingRangeEnd_sec = (end_2040_01_01 - begin_2010_01_01).TotalSeconds;
            // Twenty years of range on 1000 pixels is expected to give yearly ticks.
            var incrementerArguments = timeFormatter.calcSpacingX(scalingRangeBegin_sec, scalingRangeEnd_sec, 1000, 0);

            //We need a list of all positions of the axis tick labels.
            //This labels are positioned at 1st January 00:00:00.
            var rangeScaleIncremented_calculatedTicks = calculateTicks(scalingRangeEnd_sec, incrementerArguments);
            //Calculate tick to tick distance in seconds.
            var distance_between_labels_sec = calculateDistanceBetweenLabels_sec(rangeScaleIncremented_calculatedTicks);
            //Get the distance in days.
            var distance_in_days = distance_between_labels_sec.Select(k => k / (24.0 * 3600.0)).ToList();

            // Both a 365 and a 366 day spacing must appear, so the ticks follow calendar years
            // rather than a fixed length.
            step_through_labels_24_Hour_multiple_Year &= we_have_years_with_365_and_366_days(distance_in_days);
            step_through_labels_24_Hour_multiple_Year &= leap_years_have_366_days(distance_in_days);

            return step_through_labels_24_Hour_multiple_Year;
        }


        /// <summary>
        /// Der Test soll nachweisen,
        /// dass die Zeitwerte für die Achse in den richtigen Zeitpunkten generiert werden.
        /// 
        /// Die Anzeigedauer zwischen den label-Positionen wird gemessen und kontrolliert.
        /// </summary>
        public static bool DateTimeIncrementer_stepping_through_one_year_month_label_distance_matches_number_of_days_in_month()
        {
            DateTime begin_2010_01_01 = new DateTime(2010, 01, 1);
            GraphPainter.dateTimeNumberFormatter timeFormatter = new GraphPainter.dateTimeNumberFormatter(begin_2010_01_01);

            DateTime end_2024_01_01 = new DateTime(2024, 01, 1);
            DateTime end_2025_01_01 = new DateTime(2025, 01, 1);
            var scalingRangeBegin_sec = (end_2024_01_01 - begin_2010_01_01).TotalSeconds;
            var scalingRangeEnd_sec = (end_2025_01_01 - begin_2010_01_01).TotalSeconds;
            // One year on 2000 pixels is expected to give monthly ticks: 13 ticks, 12 gaps.
            var incrementerArguments = timeFormatter.calcSpacingX(scalingRangeBegin_sec, scalingRangeEnd_sec,
                                                                  2000, 0);

            //We need a list of all positions of the axis tick labels.
            var rangeScaleIncremented_calculatedTicks = calculateTicks(scalingRangeEnd_sec, incrementerArguments);
            //Calculate tick to tick distance in seconds.
            var distance_between_labels_sec = calculateDistanceBetweenLabels_sec(rangeScaleIncremented_calculatedTicks);
            //Get the distance in days.
            var distance_in_days = distance_between_labels_sec.Select(k => k / (24.0 * 3600.0)).ToList();


            //Januar, February, März, April, ... , Dezember
            var test_1 = (distance_in_days.Count == 12) &&
                         (distance_in_days[0] == 31) && //Januar
                         (distance_in_days[1] == 29) && //Februar -- Schaltjahr 2024
                         (distance_in_days[2] == 31) && //März
                         (distance_in_days[3] == 30) && //April
                         (distance_in_days[4] == 31) && //Mai
                         (distance_in_days[5] == 30) && //Juni
                         (distance_in_days[6] == 31) && //Juli
                         (distance_in_days[7] == 31) && //August
                         (distance_in_days[8] == 30) && //September
                         (distance_in_days[9] == 31) && //Oktober
                         (distance_in_days[10] == 30) && //November
                         (distance_in_days[11] == 31);  //Dezember

            return test_1;
        }

        /// <summary>
        /// Der Test soll nachweisen,
        /// dass die Zeitwerte für die Achse in den richtigen Zeitpunkten generiert werden.
        /// 
        /// Die Anzeigedauer zwischen den label-Positionen wird gemessen und kontrolliert.
        /// </summary>
        public static bool DateTimeIncrementer_stepping_through_one_year_quater_label_distance_matches_number_of_days_in_quarter()
        {
            DateTime begin_2010_01_01 = new DateTime(2010, 01, 1);
            GraphPainter.dateTimeNumberFormatter timeFormatter = new GraphPainter.dateTimeNumberFormatter(begin_2010_01_01);

            DateTime end_2024_01_01 = new DateTime(2024, 01, 1);
            DateTime end_2025_01_01 = new DateTime(2025, 01, 1);
            var scalingRangeBegin_sec = (end_2024_01_01 - begin_2010_01_01).TotalSeconds;
            var scalingRangeEnd_sec = (end_2025_01_01 - begin_2010_01_01).TotalSeconds;
            // One year on 1000 pixels is expected to give quarterly ticks: 5 ticks, 4 gaps.
            var incrementerArguments = timeFormatter.calcSpacingX(scalingRangeBegin_sec, scalingRangeEnd_sec,
                                                                  1000, 0);

            //We need a list of all positions of the axis tick labels.
            var rangeScaleIncremented_calculatedTicks = calculateTicks(scalingRangeEnd_sec, incrementerArguments);
            //Calculate tick to tick distance in seconds.
            var distance_between_labels_sec = calculateDistanceBetweenLabels_sec(rangeScaleIncremented_calculatedTicks);
            //Get the distance in days.
            var distance_in_days = distance_between_labels_sec.Select(k => k / (24.0 * 3600.0)).ToList();

            //Januar, February, März, April, ... , Dezember
            var test_1 = (distance_in_days.Count == 4) &&
                         (distance_in_days[0] == 31 + 30 + 30) && //Januar + Februar + März; Schaltjahr 2024 beachten
                         (distance_in_days[1] == 31 + 30 + 30) && //April + Mai + Juni
                         (distance_in_days[2] == 31 + 31 + 30) && //Juli + August + September
                         (distance_in_days[3] == 31 + 31 + 30);   //Oktober + November + Dezember

            return test_1;
        }








        private static bool we_have_years_with_365_and_366_days(List<double> distance_in_days)
        {
            // Despite the name, the values are days; exactly two distinct gaps, 365 and 366, must
            // remain.
            var distinct_distance_in_seconds = distance_in_days.Distinct().OrderBy(k=>k).ToList();

            if (distinct_distance_in_seconds.Count != 2) { return false; }
            if (distinct_distance_in_seconds[0] != (365)) { return false; }
            if (distinct_distance_in_seconds[1] != (365 + 1)) { return false; }

            return true;
        }

        private static bool leap_years_have_366_days(List<double> distance_in_days)
        {
            var leapYearsWithOneDayMoreThanNormalYears = true;

            // The first gap is assumed to start in 2020, matching the range start of the caller.
            var continuousYearFrom_2020 = 2020;
            for (var tickAtIndex_i = 0;
                 tickAtIndex_i < distance_in_days.Count;
                 tickAtIndex_i++, continuousYearFrom_2020++)
            {
                var distance = distance_in_days[tickAtIndex_i];
                // Divisible by 4 suffices for 2020..2039; the century rules of the leap year never
                // apply in that span.
                var activeYearsLeapYear = ( (continuousYearFrom_2020 %4) == 0) ? (365 + 1) : (365);
                leapYearsWithOneDayMoreThanNormalYears &= (distance == activeYearsLeapYear);
            }

            return leapYearsWithOneDayMoreThanNormalYears;
        }

        /// <summary>
        /// Returns one difference per adjacent pair, so n labels give n-1 gaps; empty or
        /// single-item input gives an empty list.
        /// </summary>
        private static List<double> calculateDistanceBetweenLabels_sec(List<double> labels)
        {
            List<double> distance_between_labels_sec = new List<double>();
            var begin_i = 1;
            for (var pre_index_i = 0; begin_i < labels.Count; pre_index_i++, begin_i++)
            {
                var precedingLabelPosition_sec = labels[pre_index_i];
                var currentLabelPosition_sec = labels[begin_i];

                distance_between_labels_sec.Add(currentLabelPosition_sec - precedingLabelPosition_sec);
            }

            return distance_between_labels_sec;
        }

        /// <summary>
        /// Consumes the incrementer: it is advanced past scalingRangeEnd_sec and cannot be reused.
        /// </summary>
        private static List<double> calculateTicks(double scalingRangeEnd_sec, GraphPainter.incrementer graphIncrementer)
        {
            var rangeScaleIncremented_calculatedTicks = new List<double>();

            while (graphIncrementer.current <= scalingRangeEnd_sec)
            {
                rangeScaleIncremented_calculatedTicks.Add(graphIncrementer.current);
                graphIncrementer.next();
            }

            return rangeScaleIncremented_calculatedTicks;
        }
    }
}
