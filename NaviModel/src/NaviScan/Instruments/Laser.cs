/*
 * A point-cloud instrument with one extra context menu item. Choosing that item attaches a new
 * LidarCableMonitor as a child and selects it.
 */
using SelroNor;
using System.Windows.Forms;
using NaviModel.Lidar;

namespace NaviModel.NaviScan.Instruments
{
    public class Laser : PointCloudInstrument
    {
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add(@"Add Cable Monitor");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            // Index zero, left after the base items, is this class's item.
            if (nIndex-- == 0)
            {
                onStartLidarCableTracking();
            }
            return nIndex;
        }

        private void onStartLidarCableTracking()
        {
            var cableMonitor = new LidarCableMonitor();
            AddChild(cableMonitor);
            cableMonitor.Select(cableMonitor);
        }
    }
}
