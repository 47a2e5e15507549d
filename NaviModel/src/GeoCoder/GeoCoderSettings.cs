using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel.GeoCoder
{
    /// <summary>
    /// The questions asked before GeoCoder makes a mosaic: the cell size (or GeoCoder's own), the
    /// intensity normalization and how overlapping pings are combined in a cell.
    /// </summary>
    public class GeoCoderSettings : AutoForm.Host
    {
        /// <summary>
        /// How the intensities of overlapping pings are combined in one mosaic cell. The values
        /// start at 2; less 2 they are GeoCoder's calculation index (0, 1, 2).
        /// </summary>
        public enum GeoCoderCalculationType
        {
            Average = 2,
            Median = 3,
            Maximum = 4,
        }

        /// <summary>The survey's cell size (m), shown for reference.</summary>
        public double dbCellSize;
        /// <summary>The mosaic cell size (m).</summary>
        public double cellSize;
        public bool useDefaultCellsize;
        public bool useNormalization;
        public GeoCoderCalculationType CalculationType = GeoCoderCalculationType.Average;

        public void ExposeGui(Handler v)
        {
            v.Label("Survey cell size", dbCellSize.ToString("F2") + " m");
            v.Check("Use GeoCoder's cell size", ref useDefaultCellsize);
            v.Double("Mosaic cell size", ref cellSize, "m", 1, cellSize > 0 || useDefaultCellsize ? null : "Value must be > 0", !useDefaultCellsize);
            v.Check("Normalize intensities", ref useNormalization);
            v.Combo("Calculation", ref CalculationType);
        }
    }
}
