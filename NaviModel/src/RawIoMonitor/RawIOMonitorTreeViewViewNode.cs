/*
 * A tree-view node whose type name is "RawIOMonitor". When it is built from a manager, it records
 * that manager and initializes from it. The instrument monitor adds such a node to the data
 * model's views to open its display.
 */
using NaviModel.MissionPlan;

namespace NaviModel.RawIoMonitor
{
    public class RawIOMonitorTreeViewViewNode : TreeViewViewNodeBase
    {
        public new static string s_GetTypeName()
        {
            return "RawIOMonitor";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public RawIOMonitorTreeViewViewNode() { }

        public RawIOMonitorTreeViewViewNode(NaviModel.ENMSelectable m) : base(m)
        {
            Manager = m;
            Initialize(m);
        }
    }
}
