/*
 * Manages chart nodes stored in the "Charts" project folder as .cdf files, and adds a "New chart
 * series" context-menu entry after a separator that hands creation to NewThings.
 */
using System.Windows.Forms;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Charts belong to this class
    /// </summary>
    public class ChartManager : ProjectTreeManager
    {
        public static string savefolder = "Charts";
        public static string fileExtension = ".cdf";

        public static string s_GetTypeName()
        {
            return "Charts";
        }
        public override string GetTypeName()
        {
            return ChartManager.s_GetTypeName();
        }
        public ChartManager() : base(savefolder) { }
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // ContextWrap ties the entry to its handler, so no index handling in
            // OnContextMenuCommand is needed here.
            var cw = new ContextWrap(this, items);
            cw.addSeparator();
            cw.add("New chart series", onNewChartSeries);
        }

        void onNewChartSeries()
        {
            NewThings.onNewChartSeries();
        }
    }
}
