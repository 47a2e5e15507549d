using Alvetro.Common.ESerializer;
using System.Collections.Generic;

namespace NaviModel.NaviPac.PositionFix.Model
{
    /// <summary>
    /// Statistical characteristics calculated from a PositionFixRun.
    /// </summary>
    public class PositionFixStatistics : ESerializable
    {
        /// <summary>
        /// Standard deviation of the true heading.
        /// </summary>
        public double TrueHeadingStdDev { get; set; }

        /// <summary>
        /// Standard deviation of grid heading.
        /// </summary>
        public double GridHeadingStdDev { get; set; }

        /// <summary>
        /// Standard deviation of the chainage (KP).
        /// </summary>
        public double KPStdDev { get; set; }

        /// <summary>
        /// Standard deviation of the distance to the centerline (DCC).
        /// </summary>
        public double DCCStdDev_m { get; set; }

        /// <summary>
        /// Standard deviation of the distance to the End-of-Line (EOL).
        /// </summary>
        public double EOLStdDev_m { get; set; }

        /// <summary>
        /// Standard deviation of the distance to the Start-of-Line (SOL).
        /// </summary>
        public double SOLStdDev_m { get; set; }

        /// <summary>
        /// Average of absolute PositionFixResults from observed data points vs positionFixResult.easting_average_m
        /// </summary>
        public double EastingAverageError_m { get; set; }

        /// <summary>
        /// Average of absolute PositionFixResults from observed data points vs positionFixResult.northing_average_m
        /// </summary>
        public double NorthingAverageError_m { get; set; }

        /// <summary>
        /// Average of absolute PositionFixResults from observed data points vs positionFixResult.depth_average_m
        /// </summary>
        public double DepthAverageError_m { get; set; }

        /// <summary>
        /// Min PositionFixResult from observed data points vs positionFixResult.easting_minimum_m
        /// </summary>
        public double EastingMinError_m { get; set; }

        /// <summary>
        /// Min PositionFixResult from observed data points vs positionFixResult.northing_minimum_m
        /// </summary>
        public double NorthingMinError_m { get; set; }

        /// <summary>
        /// Min PositionFixResult from observed data points vs positionFixResult.depth_minimum_m
        /// </summary>
        public double DepthMinError_m { get; set; }

        /// <summary>
        /// Max PositionFixResult from observed data points vs positionFixResult.easting_maximum_m
        /// </summary>
        public double EastingMaxError_m { get; set; }

        /// <summary>
        /// Max PositionFixResult from observed data points vs positionFixResult.northing_maximum_m
        /// </summary>
        public double NorthingMaxError_m { get; set; }

        /// <summary>
        /// Max PositionFixResult from observed data points vs positionFixResult.depth_maximum_m
        /// </summary>
        public double DepthMaxError_m { get; set; }

        /// <summary>
        /// Median of absolute PositionFixResults from observed data points vs positionFixResult.easting_median_m
        /// </summary>
        public double EastingMedianError_m { get; set; }

        /// <summary>
        /// Median of absolute PositionFixResults from observed data points vs positionFixResult.northing_median_m
        /// </summary>
        public double NorthingMedianError_m { get; set; }

        /// <summary>
        /// Median of absolute PositionFixResults from observed data points vs positionFixResult.depth_median_m
        /// </summary>
        public double DepthMedianError_m { get; set; }

        /// <summary>
        /// Standard deviation of the easting errors of the observed data points.
        /// </summary>
        public double EastingStdDevError_m { get; set; }

        /// <summary>
        /// Standard deviation of the northing errors of the observed data points.
        /// </summary>
        public double NorthingStdDevError_m { get; set; }

        /// <summary>
        /// Standard deviation of the depth errors of the observed data points.
        /// </summary>
        public double DepthStdDevError_m { get; set; }

        /// <summary>
        /// 95% accuracy range. (1.96 x std. dev (observed easting)) + ((1.96 x std. dev (observed easting))^2 / N)^0.5
        /// </summary>
        public double Easting95ErrRange_m { get; set; }

        /// <summary>
        /// 95% accuracy range. (1.96 x std. dev (observed northing)) + ((1.96 x std. dev (observed northing))^2 / N)^0.5
        /// </summary>
        public double Northing95ErrRange_m { get; set; }

        /// <summary>
        /// 95% accuracy range. (1.96 x std. dev (observed depth)) + ((1.96 x std. dev (observed depth))^2 / N)^0.5
        /// </summary>
        public double Depth95ErrRange_m { get; set; }

        public string GetTypeName()
        {
            // The returned name is the type key used by the serializer. Changing it would stop
            // earlier saved data from being recognised.
            return PositionFixStatistics.s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "PositionFixStatistics";
        }

        public void Serialize(ESerializer ser)
        {
            // The string keys are the names written to saved data. Renaming a key, or a property
            // without keeping its key, breaks loading of existing files.
            ser.SerializeDouble(() => { return TrueHeadingStdDev; }, (double n) => { TrueHeadingStdDev = n; }, "TrueHeadingStdDev", TrueHeadingStdDev);
            ser.SerializeDouble(() => { return GridHeadingStdDev; }, (double n) => { GridHeadingStdDev = n; }, "GridHeadingStdDev", GridHeadingStdDev);
            ser.SerializeDouble(() => { return KPStdDev; }, (double n) => { KPStdDev = n; }, "KPStdDev", KPStdDev);
            ser.SerializeDouble(() => { return DCCStdDev_m; }, (double n) => { DCCStdDev_m = n; }, "DCCStdDev_m", DCCStdDev_m);
            ser.SerializeDouble(() => { return EOLStdDev_m; }, (double n) => { EOLStdDev_m = n; }, "EOLStdDev_m", EOLStdDev_m);
            ser.SerializeDouble(() => { return SOLStdDev_m; }, (double n) => { SOLStdDev_m = n; }, "SOLStdDev_m", SOLStdDev_m);
            ser.SerializeDouble(() => { return EastingAverageError_m; }, (double n) => { EastingAverageError_m = n; }, "EastingAverageError_m", EastingAverageError_m);
            ser.SerializeDouble(() => { return NorthingAverageError_m; }, (double n) => { NorthingAverageError_m = n; }, "NorthingAverageError_m", NorthingAverageError_m);
            ser.SerializeDouble(() => { return DepthAverageError_m; }, (double n) => { DepthAverageError_m = n; }, "DepthAverageError_m", DepthAverageError_m);
            ser.SerializeDouble(() => { return EastingMinError_m; }, (double n) => { EastingMinError_m = n; }, "EastingMinError_m", EastingMinError_m);
            ser.SerializeDouble(() => { return NorthingMinError_m; }, (double n) => { NorthingMinError_m = n; }, "NorthingMinError_m", NorthingMinError_m);
            ser.SerializeDouble(() => { return DepthMinError_m; }, (double n) => { DepthMinError_m = n; }, "DepthMinError_m", DepthMinError_m);
            ser.SerializeDouble(() => { return EastingMaxError_m; }, (double n) => { EastingMaxError_m = n; }, "EastingMaxError_m", EastingMaxError_m);
            ser.SerializeDouble(() => { return NorthingMaxError_m; }, (double n) => { NorthingMaxError_m = n; }, "NorthingMaxError_m", NorthingMaxError_m);
            ser.SerializeDouble(() => { return DepthMaxError_m; }, (double n) => { DepthMaxError_m = n; }, "DepthMaxError_m", DepthMaxError_m);
            ser.SerializeDouble(() => { return EastingMedianError_m; }, (double n) => { EastingMedianError_m = n; }, "EastingMedianError_m", EastingMedianError_m);
            ser.SerializeDouble(() => { return NorthingMedianError_m; }, (double n) => { NorthingMedianError_m = n; }, "NorthingMedianError_m", NorthingMedianError_m);
            ser.SerializeDouble(() => { return DepthMedianError_m; }, (double n) => { DepthMedianError_m = n; }, "DepthMedianError_m", DepthMedianError_m);
            ser.SerializeDouble(() => { return EastingStdDevError_m; }, (double n) => { EastingStdDevError_m = n; }, "EastingStdDevError_m", EastingStdDevError_m);
            ser.SerializeDouble(() => { return NorthingStdDevError_m; }, (double n) => { NorthingStdDevError_m = n; }, "NorthingStdDevError_m", NorthingStdDevError_m);
            ser.SerializeDouble(() => { return DepthStdDevError_m; }, (double n) => { DepthStdDevError_m = n; }, "DepthStdDevError_m", DepthStdDevError_m);
            // The 95% ranges are stored values and are not recomputed on load. For the formula in
            // the property comments, a standard deviation of 0.1 m with N = 4 gives 0.196 +
            // sqrt(0.038416 / 4) = 0.196 + 0.098 = 0.294 m.
            ser.SerializeDouble(() => { return Easting95ErrRange_m; }, (double n) => { Easting95ErrRange_m = n; }, "Easting95ErrRange_m", Easting95ErrRange_m);
            ser.SerializeDouble(() => { return Northing95ErrRange_m; }, (double n) => { Northing95ErrRange_m = n; }, "Northing95ErrRange_m", Northing95ErrRange_m);
            ser.SerializeDouble(() => { return Depth95ErrRange_m; }, (double n) => { Depth95ErrRange_m = n; }, "Depth95ErrRange_m", Depth95ErrRange_m);
        }

        /// <summary>
        /// Statistics hold no lists, so there is nothing to serialize here.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
    }
}
