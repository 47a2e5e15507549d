/*
 * Runs the volume report through one of two generators, picked by a static switch that
 * s_onToggleVolumeReport flips.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel
{
    class VolumeReport
    {
        /// <summary>
        /// Shared by all callers: 0 selects GenerateVolumeReport, 1 selects GenerateVolumeReport2.
        /// </summary>
        static int method = 0;

        public static void onGenerateVolumeReport(string exportPath)
        {
            if (method == 0)
            {
                GenerateVolumeReport gvr = new GenerateVolumeReport();
                gvr.onGenerateVolumeReport(exportPath);
            }
            if (method == 1)
            {
                GenerateVolumeReport2 gvr = new GenerateVolumeReport2();
                gvr.onGenerateVolumeReport(exportPath);
            }
        }

        public static void s_onToggleVolumeReport()
        {
            //Toggle the method:
            method = (method + 1) % 2;
            // The log names 0 "old" and 1 "new", matching the generators chosen in
            // onGenerateVolumeReport.
            string msg = "Volume report method = ";
            if (method == 0) { msg += "old"; }
            if (method == 1) { msg += "new"; }
            GlobalSingleton.LogMessage(msg);
        }
    };
}
