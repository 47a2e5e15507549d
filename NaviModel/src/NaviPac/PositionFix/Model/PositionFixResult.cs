/*
 * Holds the position fixed by a calibration run as per-axis median, average, minimum and maximum,
 * together with an error statistics object, and renders these as a fixed-width text report.
 * Technique chooses whether the median or the average counts as the fix, and Serialize stores that
 * choice along with every coordinate and the statistics. GetCalibrationReport resolves the fixed
 * position from _technique through GetPosition, then writes a header, the error table, the
 * observed-versus-required table, the geodesy text and one row per sample. Every table row is laid
 * out by AppendTableRow. The report throws if _technique is neither Average nor Median.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NaviModel.NaviPac.PositionFix.Model
{
    /// <summary>
    /// Contains the result of a calibration run, that is the result of a PositionFixRun.
    /// </summary>
    public class PositionFixResult : ESerializable
    {
        /// <summary>
        /// Statistical characteristics calculated from the related PositionFixRun.
        /// </summary>
        public PositionFixStatistics statistics = new PositionFixStatistics();

        /// <summary>
        /// Median coordinates; GetPosition returns them for the Median technique, and the report
        /// prints them in its Observed Med column.
        /// </summary>
        public double easting_median_m { get; set; }
        public double northing_median_m { get; set; }
        public double depth_median_m { get; set; }

        /// <summary>
        /// Average coordinates; GetPosition returns them for the Average technique, and the report
        /// prints them in its Observed Avg column.
        /// </summary>
        public double easting_average_m { get; set; }
        public double northing_average_m { get; set; }
        public double depth_average_m { get; set; }

        /// <summary>
        /// Minimum and maximum coordinates are only serialized; the report's minimum and maximum
        /// columns come from statistics instead.
        /// </summary>
        public double easting_minimum_m { get; set; }
        public double northing_minimum_m { get; set; }
        public double depth_minimum_m { get; set; }

        public double easting_maximum_m { get; set; }
        public double northing_maximum_m { get; set; }
        public double depth_maximum_m { get; set; }

        /// <summary>
        /// Read directly by GetCalibrationReport, so its value decides the report's fixed position
        /// whatever _isUsingDefaultTechnique says.
        /// </summary>
        public PositionalFixTechnique _technique;
        /// <summary>
        /// Starts true and is set again by ForceToUseDefaultTechnique or a null assignment to
        /// Technique; Serialize saves it and supplies true as its default.
        /// </summary>
        public bool _isUsingDefaultTechnique = true;

        /// <summary>
        /// Left pads the first column on the right so its text is left-aligned; Right right-aligns
        /// it. Every later column is right-aligned in either case.
        /// </summary>
        private enum FirstColumnAlignment { Left, Right };

        /// <summary>
        /// Marks the <see cref="PositionFixResult"/> as using the default <see cref="PositionalFixTechnique"/>.
        /// </summary>
        public void ForceToUseDefaultTechnique()
        {
            // Only the flag changes; _technique keeps its previous value, so GetPosition and the
            // report still use it.
            _isUsingDefaultTechnique = true;
        }

        /// <summary>
        /// The getter always wraps _technique and never returns null, so GetExportStatistics always
        /// reaches a concrete case.
        /// </summary>
        public Nullable<PositionalFixTechnique> Technique
        {
            get
            {
                return _technique;
            }
            set
            {
                // Assigning null marks the default as in use but leaves _technique untouched. For
                // example, after setting Median and then null, the getter still reports Median.
                if (value == null)
                {
                    _isUsingDefaultTechnique = true;
                    return;
                }

                // A concrete value clears the default flag before it is stored.
                _isUsingDefaultTechnique = false;
                _technique = value.Value;
            }
        }

        /// <summary>
        /// Picks one of the two stored coordinate triples and does no calculation.
        /// </summary>
        public EVector3D GetPosition(PositionalFixTechnique technique)
        {
            switch (technique)
            {
                case PositionalFixTechnique.Average:
                    return new EVector3D(
                        easting_average_m,
                        northing_average_m,
                        depth_average_m);

                case PositionalFixTechnique.Median:
                    return new EVector3D(
                        easting_median_m,
                        northing_median_m,
                        depth_median_m);

                // Any value other than Average or Median ends up here, including an undefined enum
                // value loaded from data. GetCalibrationReport therefore fails at this point
                // before writing anything.
                default:
                    throw new Exception("Unknown PositionalFixTechnique in GetPosition");
            }
        }

        /// <summary>
        /// The instance and static forms return the same constant name for the serializer.
        /// </summary>
        public String GetTypeName()
        {
            return PositionFixResult.s_GetTypeName();
        }

        public static String s_GetTypeName()
        {
            return "PositionFixResult";
        }

        public void Serialize(ESerializer ser)
        {
            // Each entry passes a getter, a setter, a key and the current value. The keys match
            // the member names, so renaming a member without keeping its key changes the stored
            // format.
            ser.SerializeDouble(() => { return easting_median_m; }, (double n) => { easting_median_m = n; }, "easting_median_m", easting_median_m);
            ser.SerializeDouble(() => { return northing_median_m; }, (double n) => { northing_median_m = n; }, "northing_median_m", northing_median_m);
            ser.SerializeDouble(() => { return depth_median_m; }, (double n) => { depth_median_m = n; }, "depth_median_m", depth_median_m);

            ser.SerializeDouble(() => { return easting_average_m; }, (double n) => { easting_average_m = n; }, "easting_average_m", easting_average_m);
            ser.SerializeDouble(() => { return northing_average_m; }, (double n) => { northing_average_m = n; }, "northing_average_m", northing_average_m);
            ser.SerializeDouble(() => { return depth_average_m; }, (double n) => { depth_average_m = n; }, "depth_average_m", depth_average_m);

            ser.SerializeDouble(() => { return easting_minimum_m; }, (double n) => { easting_minimum_m = n; }, "easting_minimum_m", easting_minimum_m);
            ser.SerializeDouble(() => { return northing_minimum_m; }, (double n) => { northing_minimum_m = n; }, "northing_minimum_m", northing_minimum_m);
            ser.SerializeDouble(() => { return depth_minimum_m; }, (double n) => { depth_minimum_m = n; }, "depth_minimum_m", depth_minimum_m);

            ser.SerializeDouble(() => { return easting_maximum_m; }, (double n) => { easting_maximum_m = n; }, "easting_maximum_m", easting_maximum_m);
            ser.SerializeDouble(() => { return northing_maximum_m; }, (double n) => { northing_maximum_m = n; }, "northing_maximum_m", northing_maximum_m);
            ser.SerializeDouble(() => { return depth_maximum_m; }, (double n) => { depth_maximum_m = n; }, "depth_maximum_m", depth_maximum_m);

            // The nested statistics object is serialized under its own key after all twelve
            // coordinates.
            ser.SerializeSerializable(statistics, "statistics");

            // If a load leaves statistics null, a fresh zeroed instance replaces it, so
            // AppendErrorSection can always read its properties.
            if ( ser.IsLoading() && statistics == null )
            {
                statistics = new PositionFixStatistics();
            }

            // The last argument of each call is the default value supplied to the serializer:
            // Average for the technique and true for the flag.
            ser.SerializeEnum<PositionalFixTechnique>(ref _technique, "_technique", PositionalFixTechnique.Average);
            ser.SerializeBool(ref _isUsingDefaultTechnique, "_isUsingDefaultTechnique", true);
        }

        /// <summary>
        /// No list members are held here, so the body is empty; everything goes through Serialize.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }

        /// <summary>
        /// Generates a report string from this <see cref="PositionFixResult"/> instance and the specified <see cref="PositionalFixDataContainer"/> and <paramref name="geodesy"/> parameters.
        /// </summary>
        /// <param name="container">The <see cref="PositionalFixDataContainer"/> instance containing all the information about the collected fix data.</param>
        /// <param name="geodesy">The geodesy of the calibration point.</param>
        /// <returns>A string containing the calibration report.</returns>
        public string GetCalibrationReport(PositionalFixDataContainer container, string geodesy)
        {
            // Invariant culture fixes the date patterns and the alignment formatting, so the
            // report's layout does not depend on the machine's locale.
            var culture = CultureInfo.InvariantCulture;

            // Uses _technique rather than the default flag. Because GetPosition throws for an
            // unknown value, it runs before any text is built.
            var fixedPosition = GetPosition(_technique);

            var sb = new StringBuilder();
            // The header takes the recording start, the object number padded to four digits with
            // D4 (an integer 7 prints as 0007) and the vessel name.
            sb.AppendLine(string.Format(culture, "ALVETRO XYZ calibration report: {0:dd.MM.yyyy HH:mm:ss} | Object being monitored: {1:D4} {2}",
                container.RecordingStart_UTC, container.ObjectNo, container.VesselName));

            // The sections appear in a fixed order: the error table, the observed statistics, then
            // the geodesy text and the raw samples between separator lines.
            AppendErrorSection(sb, culture, container.SamplesSelected, container.SamplesUsed);

            AppendObservedStatisticsSection(sb, culture, fixedPosition);

            sb.AppendLine("----------------------------------------------------------------------------------------------");
            sb.AppendLine("Geodesy:");
            // The geodesy text is appended as given, on its own line, with no formatting.
            sb.AppendLine(geodesy);
            AppendObservedDataSection(sb, culture, container.positionalFixData);
            sb.AppendLine("----------------------------------------------------------------------------------------------");

            return sb.ToString();
        }

        /// <summary>
        /// Prints a header row and one row for each axis, with the first column 15 characters wide
        /// and left-aligned and every other column 15 characters wide and right-aligned.
        /// </summary>
        private void AppendErrorSection(
            StringBuilder reportBuilder,
            CultureInfo culture,
            int samplesSelected, int samplesUsed)
        {
            // Prints samplesSelected first and samplesUsed second; the same string fills the Count
            // column of all three rows.
            var count = string.Format("{0} of {1}", samplesSelected, samplesUsed);

            // Easting and northing go through the XY-unit formatter and depth through the Z-unit
            // formatter, each given the argument 3.
            string eastingAvgError = EUtil.FormatWithXyUnit(statistics.EastingAverageError_m, 3, false);
            string eastingMedError = EUtil.FormatWithXyUnit(statistics.EastingMedianError_m, 3, false);
            string eastingMinError = EUtil.FormatWithXyUnit(statistics.EastingMinError_m, 3, false);
            string eastingMaxError = EUtil.FormatWithXyUnit(statistics.EastingMaxError_m, 3, false);
            string eastingStdDevError = EUtil.FormatWithXyUnit(statistics.EastingStdDevError_m, 3, false);
            string eastingErr95 = EUtil.FormatWithXyUnit(statistics.Easting95ErrRange_m, 3, false);

            string northingAvgError = EUtil.FormatWithXyUnit(statistics.NorthingAverageError_m, 3, false);
            string northingMedError = EUtil.FormatWithXyUnit(statistics.NorthingMedianError_m, 3, false);
            string northingMinError = EUtil.FormatWithXyUnit(statistics.NorthingMinError_m, 3, false);
            string northingMaxError = EUtil.FormatWithXyUnit(statistics.NorthingMaxError_m, 3, false);
            string northingStdDevError = EUtil.FormatWithXyUnit(statistics.NorthingStdDevError_m, 3, false);
            string northingErr95 = EUtil.FormatWithXyUnit(statistics.Northing95ErrRange_m, 3, false);

            string depthAvgError = EUtil.FormatWithZUnit(statistics.DepthAverageError_m, 3, false);
            string depthMedError = EUtil.FormatWithZUnit(statistics.DepthMedianError_m, 3, false);
            string depthMinError = EUtil.FormatWithZUnit(statistics.DepthMinError_m, 3, false);
            string depthMaxError = EUtil.FormatWithZUnit(statistics.DepthMaxError_m, 3, false);
            string depthStdDevError = EUtil.FormatWithZUnit(statistics.DepthStdDevError_m, 3, false);
            string depthErr95 = EUtil.FormatWithZUnit(statistics.Depth95ErrRange_m, 3, false);

            reportBuilder.AppendLine("------------------------------------------------------------------------------------------------------------------------");
            // The header has eight cells, matching the eight values in each data row below it.
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 15, "Error", "Average", "Median", "Minimum", "Maximum", "Std. dev.", "95%err.range", "Count");
            reportBuilder.AppendLine("------------------------------------------------------------------------------------------------------------------------");
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 15, "Easting", eastingAvgError, eastingMedError, eastingMinError, eastingMaxError, eastingStdDevError, eastingErr95, count);
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 15, "Northing", northingAvgError, northingMedError, northingMinError, northingMaxError, northingStdDevError, northingErr95, count);
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 15, "Depth", depthAvgError, depthMedError, depthMinError, depthMaxError, depthStdDevError, depthErr95, count);
        }

        /// <summary>
        /// Compares the observed average and median with the required position produced by
        /// GetExportStatistics, using 20-character columns.
        /// </summary>
        private void AppendObservedStatisticsSection(StringBuilder reportBuilder,
            CultureInfo culture, EVector3D fixedPosition)
        {
            // The tuple from GetExportStatistics has zeros for whichever range and bearing do not
            // apply to the current technique.
            var stats = GetExportStatistics(fixedPosition);
            var requiredEasting = stats.easting;
            var requiredNorthing = stats.northing;
            var requiredHeight = stats.height;
            var rangeToMedian = stats.rangeToMedian;
            var rangeToAverage = stats.rangeToAverage;
            var bearingToMedian = stats.bearingToMedian;
            var bearingToAverage = stats.bearingToAverage;

            string xAvgFormatted = EUtil.FormatWithXYUnit(easting_average_m, false);
            string xMedFormatted = EUtil.FormatWithXYUnit(easting_median_m, false);
            string xRequiredFormatted = EUtil.FormatWithXYUnit(requiredEasting, false);

            string yAvgFormatted = EUtil.FormatWithXYUnit(northing_average_m, false);
            string yMedFormatted = EUtil.FormatWithXYUnit(northing_median_m, false);
            string yRequiredFormatted = EUtil.FormatWithXYUnit(requiredNorthing, false);

            string zAvgFormatted = EUtil.FormatWithZUnit(depth_average_m, false);
            string zMedFormatted = EUtil.FormatWithZUnit(depth_median_m, false);
            string zRequiredFormatted = EUtil.FormatWithZUnit(requiredHeight, false);

            string rangeToAverageFormatted = EUtil.FormatWithXYUnit(rangeToAverage, false);
            string rangeToMedianFormatted = EUtil.FormatWithXYUnit(rangeToMedian, false);

            string bearingToAverageFormatted = EUtil.FormatWithAngleUnit(bearingToAverage, false);
            string bearingToMedianFormatted = EUtil.FormatWithAngleUnit(bearingToMedian, false);

            reportBuilder.AppendLine("----------------------------------------------------------------------------------------------");
            // The empty first cell is right-aligned, so it prints as 20 spaces that line up the
            // column titles over the data columns.
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Right, 20, "", "Observed Avg", "Observed Med", "Required");
            reportBuilder.AppendLine("----------------------------------------------------------------------------------------------");
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 20, "X", xAvgFormatted, xMedFormatted, xRequiredFormatted);
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 20, "Y", yAvgFormatted, yMedFormatted, yRequiredFormatted);
            // The row labelled H shows the depth values.
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 20, "H", zAvgFormatted, zMedFormatted, zRequiredFormatted);
            // The Range and Bearing rows have only two value cells, so the Required column is left
            // blank. Under Average, the range to average is 0 and the range to median is filled;
            // under Median it is the other way round.
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 20, "Range", rangeToAverageFormatted, rangeToMedianFormatted);
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Left, 20, "Bearing [°]", bearingToAverageFormatted, bearingToMedianFormatted);
        }

        /// <summary>
        /// Writes one row per recorded sample in list order, using 15-character right-aligned
        /// columns; a null list would throw at the foreach.
        /// </summary>
        private void AppendObservedDataSection(StringBuilder reportBuilder,
            CultureInfo culture, List<PositionalFixData> positionalFixData)
        {
            reportBuilder.AppendLine("----------------------------------------------------------------------------------------------");
            AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Right, 15, "Date", "Time", "Observed X", "Observed Y", "Observed Z");
            reportBuilder.AppendLine("----------------------------------------------------------------------------------------------");
            foreach (var row in positionalFixData)
            {
                string xFormatted = EUtil.FormatWithXYUnit(row.position_m.X, false);
                string yFormatted = EUtil.FormatWithXYUnit(row.position_m.Y, false);
                string zFormatted = EUtil.FormatWithZUnit(row.position_m.Z, false);
                // Used samples get an empty sixth cell, which still pads the row with 15 spaces;
                // rejected samples show Rejected there.
                var isRejectedFormatted = row.IsUsed ? "" : "Rejected";
                // The date prints as day/month/year and the time as 24-hour time with
                // milliseconds, both through the invariant culture.
                AppendTableRow(reportBuilder, culture, FirstColumnAlignment.Right, 15, row.TimeStamp.ToString("dd/MM/yyyy", culture), row.TimeStamp.ToString("HH:mm:ss.fff", culture), xFormatted, yFormatted, zFormatted, isRejectedFormatted);
            }
        }

        /// <summary>
        /// Appends the values as one line with no separators between cells. Alignment sets only a
        /// minimum width, so a value longer than columnWidth is not cut and pushes the later cells
        /// to the right.
        /// </summary>
        private void AppendTableRow(StringBuilder builder, IFormatProvider culture, FirstColumnAlignment firstColumnAlignment, int columnWidth, params object[] values)
        {
            // We are constructing a string with a number of format values.
            // eg. "|{0,-8}|{1,7}|"
            // The hyphen is used to left align text. A positive number is right align.	
            var mapIndexToFormatString = Enumerable.Range(0, values.Length)
                .Select(i =>
                {
                    // The doubled braces come out as literal braces. For example, Left alignment,
                    // width 15 and three values give {0,-15}{1,15}{2,15}.
                    return (i == 0 && firstColumnAlignment == FirstColumnAlignment.Left)
                        ? $"{{{i},-{columnWidth}}}"
                        : $"{{{i},{columnWidth}}}";
                });
            // With no values the format string is empty, and only a line break is appended.
            var formatString = string.Join(string.Empty, mapIndexToFormatString);
            builder
                .AppendFormat(culture, formatString, values)
                .AppendLine();
        }

        /// <summary>
        /// Calculates the required position for the current <see cref="Technique"/> and the range and bearing from the specified position to the other observed position.
        /// </summary>
        /// <returns>The required position and the range and bearing values.</returns>
        private (double easting, double northing, double height, double rangeToMedian, double rangeToAverage, double bearingToMedian, double bearingToAverage) GetExportStatistics(EVector3D pos)
        {
            // Every output starts at 0, so fields the chosen case does not set stay 0 in the
            // result.
            double easting = 0;
            double northing = 0;
            double height = 0;
            double rangeToMedian = 0;
            double rangeToAverage = 0;
            double bearingToMedian = 0;
            double bearingToAverage = 0;

            double eAvg = easting_average_m;
            double nAvg = northing_average_m;
            double hAvg = depth_average_m;

            double eMed = easting_median_m;
            double nMed = northing_median_m;
            double hMed = depth_median_m;

            // The Average case takes the averages as the required position and measures only from
            // pos to the median point; the Median case does the opposite. When pos came from
            // GetPosition with the same technique, it is the required point itself.
            switch (Technique)
            {
                case PositionalFixTechnique.Average:
                    easting = eAvg;
                    northing = nAvg;
                    height = hAvg;
                    var medianPoint = new EVector3D(eMed, nMed, hMed);
                    // The range is whatever pos.horizontalDistance returns for the other observed
                    // point, and the bearing is whatever pos.bearingTo returns.
                    rangeToMedian = pos.horizontalDistance(medianPoint);
                    bearingToMedian = pos.bearingTo(medianPoint);
                    break;

                case PositionalFixTechnique.Median:
                    easting = eMed;
                    northing = nMed;
                    height = hMed;
                    var averagePoint = new EVector3D(eAvg, nAvg, hAvg);
                    rangeToAverage = pos.horizontalDistance(averagePoint);
                    bearingToAverage = pos.bearingTo(averagePoint);
                    break;

                // Reached only by an enum value other than Average or Median; the result is then
                // all zeros.
                default:
                    break;
            }

            return (easting, northing, height, rangeToMedian, rangeToAverage, bearingToMedian, bearingToAverage);
        }
    }
}
