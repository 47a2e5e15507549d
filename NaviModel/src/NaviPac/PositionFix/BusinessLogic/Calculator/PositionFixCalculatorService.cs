/*
 * Turns the recorded samples of one fix into a result. Only samples flagged IsUsed are split into
 * parallel per-quantity lists. Medians and averages are then computed from those lists, each
 * sample's deviation from the centre picked by the technique is found, and heading, KP and
 * line-distance spreads and the error summaries go into a statistics object attached to the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using NaviModel.NaviPac.PositionFix.Model;

namespace NaviModel.NaviPac.PositionFix.BusinessLogic.Calculator
{
    public class PositionFixCalculatorService : IPositionFixCalculatorService
    {
        protected IPositionFixCalculatorHelper _helper;

        public PositionFixCalculatorService(IPositionFixCalculatorHelper helper)
        {
            _helper = helper;
        }
        
        /// <summary>
        /// Each list applies the same IsUsed filter in the same order, so one index refers to the
        /// same sample in all nine lists.
        /// </summary>
        public PositionalFixSplitLists CalculatePositionFixData(PositionalFixDataContainer data, PositionalFixTechnique positionalFixTechnique)
        {
            var eastings_m = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.position_m.X).ToList();
            var northings_m = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.position_m.Y).ToList();
            var depths_m = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.position_m.Z).ToList();
            var TrueHeadings = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.TrueHeading).ToList();
            var GridHeadings = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.GridHeading).ToList();
            var KPs = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.KP).ToList();
            // DCC, EOL and SOL are multiplied by each sample's own m_per_u_xy factor, so samples
            // taken under different unit settings still combine.
            var DCCs = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.DCC * o.npu.m_per_u_xy ).ToList();
            var EOLs = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.EOL * o.npu.m_per_u_xy).ToList();
            var SOLs = data.positionalFixData.Where(u => u.IsUsed).Select(o => o.SOL * o.npu.m_per_u_xy).ToList();

            var splitList = new PositionalFixSplitLists()
            {
                eastings_m = eastings_m,
                northings_m = northings_m,
                depths_m = depths_m,
                GridHeadings = GridHeadings,
                TrueHeadings = TrueHeadings,
                KPs = KPs,
                DCCs = DCCs,
                EOLs = EOLs,
                SOLs = SOLs
            };

            return splitList;
        }

        /// <summary>
        /// Average throws on empty lists, so at least one used sample is required. Helper methods
        /// called with an empty list also throw.
        /// </summary>
        public PositionFixResult CalculatePositionFixFromList(PositionalFixSplitLists pfLists, PositionalFixTechnique technique)
        {
            var result = new PositionFixResult
            {
                _technique = technique,
                easting_median_m = _helper.Median(pfLists.eastings_m),
                northing_median_m = _helper.Median(pfLists.northings_m),
                depth_median_m = _helper.Median(pfLists.depths_m),
                easting_average_m = pfLists.eastings_m.Average(),
                northing_average_m = pfLists.northings_m.Average(),
                depth_average_m = pfLists.depths_m.Average()
            };

            var stat = new PositionFixStatistics();

            // Headings are unwrapped first. With 359 and 1, the second becomes 361, so the spread
            // is 2 degrees, not 358.
            stat.TrueHeadingStdDev = _helper.SampleStdDev(UnwrapHeadings(pfLists.TrueHeadings));
            stat.GridHeadingStdDev = _helper.SampleStdDev(UnwrapHeadings(pfLists.GridHeadings));
            // The KP spread goes through the KP conversion, while the DCC, EOL and SOL spreads are
            // multiplied by the XY unit scale.
            stat.KPStdDev = _helper.GetKPValue(_helper.SampleStdDev(pfLists.KPs));
            stat.DCCStdDev_m = _helper.SampleStdDev(pfLists.DCCs) * _helper.GetXYUnitScale();
            stat.EOLStdDev_m = _helper.SampleStdDev(pfLists.EOLs) * _helper.GetXYUnitScale();
            stat.SOLStdDev_m = _helper.SampleStdDev(pfLists.SOLs) * _helper.GetXYUnitScale();
            
            // Deviations from the average are the default and are replaced below when the
            // technique is Median.
            var eastings_errors = pfLists.eastings_m.Select(v => v - result.easting_average_m).ToList();
            var northings_errors = pfLists.northings_m.Select(v => v - result.northing_average_m).ToList();
            var depths_errors = pfLists.depths_m.Select(v => v - result.depth_average_m).ToList();

            if (technique == PositionalFixTechnique.Median) //If technique is median, then use median as errors
            {
                eastings_errors = pfLists.eastings_m.Select(v => v - result.easting_median_m).ToList();
                northings_errors = pfLists.northings_m.Select(v => v - result.northing_median_m).ToList();
                depths_errors = pfLists.depths_m.Select(v => v - result.depth_median_m).ToList();
            }

            // The minimum and maximum on the result are of the deviations, not of the raw
            // coordinates. Eastings 10, 12 and 14 with an average of 12 give deviations −2, 0 and
            // 2, so the minimum is −2 and the maximum is 2.
            result.easting_minimum_m = eastings_errors.Min();
            result.northing_minimum_m = northings_errors.Min();
            result.depth_minimum_m = depths_errors.Min();
            result.easting_maximum_m = eastings_errors.Max();
            result.northing_maximum_m = northings_errors.Max();
            result.depth_maximum_m = depths_errors.Max();

            // This is the RMS of the deviations from the chosen centre, so it differs from the
            // plain standard deviation when the centre is the median.
            stat.EastingStdDevError_m = _helper.SampleStdDevErrorRange(eastings_errors);
            stat.NorthingStdDevError_m = _helper.SampleStdDevErrorRange(northings_errors);
            stat.DepthStdDevError_m = _helper.SampleStdDevErrorRange(depths_errors);
            // These take the raw coordinates, because Sample95ErrRange computes its own mean-based
            // standard deviation.
            stat.Easting95ErrRange_m = _helper.Sample95ErrRange(pfLists.eastings_m);
            stat.Northing95ErrRange_m = _helper.Sample95ErrRange(pfLists.northings_m);
            stat.Depth95ErrRange_m = _helper.Sample95ErrRange(pfLists.depths_m);
            stat.EastingAverageError_m = _helper.SampleAverageErrorRange(eastings_errors);
            stat.NorthingAverageError_m = _helper.SampleAverageErrorRange(northings_errors);
            stat.DepthAverageError_m = _helper.SampleAverageErrorRange(depths_errors);
            stat.EastingMinError_m = _helper.SampleMinErrorRange(eastings_errors);
            stat.NorthingMinError_m = _helper.SampleMinErrorRange(northings_errors);
            stat.DepthMinError_m = _helper.SampleMinErrorRange(depths_errors);
            stat.EastingMaxError_m = _helper.SampleMaxErrorRange(eastings_errors);
            stat.NorthingMaxError_m = _helper.SampleMaxErrorRange(northings_errors);
            stat.DepthMaxError_m = _helper.SampleMaxErrorRange(depths_errors);
            stat.EastingMedianError_m = _helper.Median(eastings_errors);
            stat.NorthingMedianError_m = _helper.Median(northings_errors);
            stat.DepthMedianError_m = _helper.Median(depths_errors);


            result.statistics = stat;

            return result;
        }

        /// <summary>
        /// Maps headings (degrees) to within +/-180 of the first sample so the 0/360 wrap does not inflate the spread.
        /// </summary>
        private static List<double> UnwrapHeadings(List<double> headings)
        {
            // An empty list gives a reference of 0 and an empty result. Otherwise every heading is
            // placed within ±180 of the first one.
            var reference = headings.FirstOrDefault();
            return headings.Select(h => reference + Alvetro.Utils.LocalGeometry.normalizeAngleToRange180(h - reference)).ToList();
        }

        /// <summary>
        /// Parallel lists, one per quantity, all filled from the same filtered samples. Their
        /// lengths always match when filled by CalculatePositionFixData.
        /// </summary>
        public class PositionalFixSplitLists
        {
            public List<double> eastings_m = new List<double>();
            public List<double> northings_m = new List<double>();
            public List<double> depths_m = new List<double>();
            public List<double> TrueHeadings = new List<double>();
            public List<double> GridHeadings = new List<double>();
            public List<double> KPs = new List<double>();
            public List<double> DCCs = new List<double>();
            public List<double> EOLs = new List<double>();
            public List<double> SOLs = new List<double>();
        }
    }
}
