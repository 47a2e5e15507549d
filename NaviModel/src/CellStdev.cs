using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel
{
    /// <summary>The survey's per-cell depth standard deviation statistics, collected as a command and shown as a histogram.</summary>
    public static class CellStdev
    {
        public static void onCellStdevStatistics(NaviModelBaseDB db)
        {
            var statistics = new CellStdevStatistics();
            GlobalSingleton.CmdManager.Add("Cell stdev statistics", (simpleCommand)((o, cb) =>
            {
                statistics.collecStats(db, cb);
                GlobalSingleton.MF_BeginInvoke(() => show(statistics));
            }));
        }

        private static void show(CellStdevStatistics statistics)
        {
            // The samples are the stddev in cm (see collecStats), so the labels scale them back to m.
            HistogramForm nhf = new HistogramForm();
            nhf.setup(statistics.cellVarianceHistogram, "Cell stdev " + System.IO.Path.GetFileName(statistics.dbfile), false, 0.01, false);
            MainForm.setDocking(nhf, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
            nhf.HideOnClose = false;
            nhf.Show(GlobalSingleton.MF.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
        }
    }
}
