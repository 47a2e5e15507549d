/*
 * Writes a volume table for two surveys to the log and can show a summary dialog offering to open
 * the log window. Areas and volumes arrive in square and cubic metres and are converted to the
 * current unit scheme before formatting.
 */
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class VolumeMessage
    {
        /// <summary>
        /// Returns without output when there is no result or the VolumeCalculation feature check
        /// fails. Each side's average height is its volume divided by its area, shown as a
        /// right-aligned "N/A" when that area is zero.
        /// </summary>
        public static void showVolumeInfo(BaseSurvey k, BaseSurvey otherSurvey, VolumeReportResult difInfo, bool showDialog = false)
        {
            if (difInfo == null)
                return;

            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.VolumeCalculation))
                return;

            string sections = k + "/" + otherSurvey;
            const string tableFormat = "F5";
            string aboveAverageHeight = difInfo.aAbove == 0 ? rightAlign("N/A") : formatAH(difInfo.vAbove / difInfo.aAbove);
            string belowAverageHeight = difInfo.aBelow == 0 ? rightAlign("N/A") : formatAH(difInfo.vBelow / difInfo.aBelow);
            string overAllAverageHeight = getOverAllAverageHeight(difInfo, tableFormat);
            string areaUnit = GlobalUnitScheme.GetAreaUnitShortName();
            string volumeUnit = GlobalUnitScheme.GetVolumeUnitShortName();
            string zUnit = GlobalUnitScheme.GetZUnitShortName();

            GlobalSingleton.LogMessage("");
            GlobalSingleton.LogMessage("Volume table: " + sections );
            GlobalSingleton.LogMessage("Section             Area [" + areaUnit + "]           Volume [" + volumeUnit + "]     Average Height [" + zUnit + "]");
            GlobalSingleton.LogMessage("Above   " + formatArea(difInfo.aAbove) + " " + formatVolume(difInfo.vAbove) + "    " + aboveAverageHeight);
            GlobalSingleton.LogMessage("Below   " + formatArea(difInfo.aBelow) + " " + formatVolume(difInfo.vBelow) + "    " + belowAverageHeight);
            GlobalSingleton.LogMessage("Equal   " + formatArea(difInfo.aEqual));
            GlobalSingleton.LogMessage("Overall Average Height: (Va-Vb) / (Aa+Ab) = " + overAllAverageHeight);

            GlobalSingleton.LogMessage("");

            // Only the two volumes are passed on to the dialog.
            VolumneResult vr = new VolumneResult();
            vr.above = difInfo.vAbove;
            vr.below = difInfo.vBelow;
            if (showDialog)
                onCreateDifferenceFinished(vr); 
        }

        private class VolumneResult
        {
            public double above;
            public double below;
        }

        /// <summary>
        /// A result of 1 returns without further action, and any other result opens the log window.
        /// </summary>
        private static void onCreateDifferenceFinished(VolumneResult vr)
        {
            double dAbove = vr.above;
            double dBelow = vr.below;
            int nMsgRes = EMessageBox.Show("" +
                "Above: " + EUtil.FormatWithVolumeUnit(dAbove) +
                 "\nBelow: " + EUtil.FormatWithVolumeUnit(dBelow) +
                 "\n" + "\n" + "More information in the Log window", "Volume", "Open Log Window|OK", MessageIcon.Information);
            if (nMsgRes == 1)
                return;
            GlobalSingleton.DataModel.showLogWindow();
        }

        /// <summary>
        /// Net average height is (vAbove − vBelow) / (aAbove + aBelow); for example, 30 m³ above
        /// and 10 m³ below over 15 + 5 m² gives 1.0 m. A zero total area gives "N/A".
        /// </summary>
        private static string getOverAllAverageHeight(VolumeReportResult difInfo, string format)
        {
            string averageHeight =  "N/A";
            if (difInfo == null)
                return averageHeight;
            double dTotalArea = difInfo.aAbove + difInfo.aBelow;
            if (dTotalArea == 0)
                return averageHeight;

            return EUtil.FormatWithZUnit((difInfo.vAbove - difInfo.vBelow) / dTotalArea);
        }

        /// <summary>
        /// Areas use two decimals, volumes three and heights two, all right-aligned by
        /// EUtil.rightAlign so the table columns line up.
        /// </summary>
        private static string formatArea(double dd_m2)
        {
            const string format = "F2";
            return rightAlign(GlobalUnitScheme.GetAreaValue(dd_m2).ToString(format));
        }
        private static string formatVolume(double dd_m3)
        {
            const string format = "F3";
            return rightAlign(GlobalUnitScheme.GetVolumeValue(dd_m3).ToString(format));
        }
        private static string formatAH(double dd_m)
        {
            const string format = "F2";

            return rightAlign(GlobalUnitScheme.GetZValue(dd_m).ToString(format));
        }

        private static string rightAlign(string g)
        {
            return Alvetro.Utils.EUtil.rightAlign(g);
        }
    }
}
