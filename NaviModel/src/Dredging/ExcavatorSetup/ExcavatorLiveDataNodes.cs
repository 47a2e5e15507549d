/*
 * A tree node that gathers custom live data producers as its children; its context menu creates a
 * new producer, and the node cannot be deleted.
 */
using SelroNor;
using NaviModel.Live_Data;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace NaviModel.Dredging.ExcavatorSetup
{
    public class ExcavatorLiveDataNodes : ENMSelectable
    {
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("New Live Data...");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // 0 from the base call selects "New Live Data..."; the decremented index is returned.
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                AddNewLiveData();
            }
            
            return nIndex;
        }

        public override bool canBeDeleted()
        {
            return false;
        }

        public override string GetLabel()
        {
            return base.GetLabel();
        }

        public void AddNewLiveData()
        {
            // When the producer call returns null, nothing is added.
            var live = CustomLiveDataProducer.GetCustomLiveDataProducer();
            if (live != null)
            {
                this.AddChild(live, doRefresh: true);
            }
        }

        public static string s_GetTypeName() { return "ExcavatorLiveData"; }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
    }
}
