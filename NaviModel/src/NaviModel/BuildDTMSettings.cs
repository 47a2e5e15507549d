using System.Collections.Generic;
using NaviModel.NaviScan.Instruments;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// The supervisor's choice for building online DTMs: the point cloud sources (all checked at first), the
    /// cell size in metres and whether only data logged from now on is used.
    /// </summary>
    public class BuildDTMSettings : AutoForm.Host
    {
        public List<CheckItem> checkItems;
        public double CellSize = 1.0;
        public bool onlyWhileLogging;

        public BuildDTMSettings(List<PointCloudInstrument> instruments)
        {
            checkItems = new List<CheckItem>(instruments.Count);
            foreach (var inst in instruments)
                checkItems.Add(new CheckItem(inst.Label, true, inst));
        }

        public void ExposeGui(AutoControl.Handler v)
        {
            v.CheckList("Select sources", ref checkItems, 30);
            v.DoubleWithXYUnit("Cell Size", ref CellSize, 1, CellSize >= 0.01 ? null : "Cell size must be larger than 0");
            v.Check("Only while logging", ref onlyWhileLogging, false, true, true);
        }
    }
}
