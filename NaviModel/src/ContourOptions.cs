/*
 * Holds the options for building contours and lists each one with a key name and a default value
 * through an ESettingsFile.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel
{
    public class ContourOptions : ISettingsObject
    {
        public double dCellSizeFactor = 1.0;
        public double dContourMinor_m, dContourMajor_m;
        public bool bRangeInterval;
        public double dContourFrom_m, dContourTo_m;
        public int nSmooth;
        public double dRemoveSmall_m = 1.0;
        public bool bFlipZ;

        /// <summary>
        /// Each field is passed by reference with its key and default. The initializers of
        /// dCellSizeFactor and dRemoveSmall_m equal the defaults given here, so a new object
        /// already matches them.
        /// </summary>
        public void ListSettings(ESettingsFile sf)
        {
            sf.Double(ref dCellSizeFactor, "CellSizeFactor", 1.0);
            sf.Double(ref dContourMinor_m, "ContourMinor", 1.0);
            sf.Double(ref dContourMajor_m, "ContourMajor", 5.0);
            sf.Boolean(ref bRangeInterval, "RangeInterval", false);
            sf.Double(ref dContourFrom_m, "ContourFrom", -10000.0);
            sf.Double(ref dContourTo_m, "ContourTo", 10000.0);
            sf.Int(ref nSmooth, "Smooth", 0);
            sf.Double(ref dRemoveSmall_m, "RemoveSmall", 1.0);
            sf.Boolean(ref bFlipZ, "FlipContoursZ", false);
        }
    }
}
