/*
 * Models a session as a leaf node: both child factories return null instead of a node, and the
 * context menu gets the base items unless the name is Tide.
 */
using System.Windows.Forms;

namespace NaviModel
{
    public class StarfixSession : StarfixBaseNode
    {
        public StarfixSession(string directoryName, string name) :
            base(directoryName, name)
        {
        }

        protected override StarfixBaseNode createChild(string name, bool isSession = true)
        {
            return null;
        }

        protected override StarfixBaseNode createChild(string name, string directory, bool isSession = true)
        {
            return null;
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            // Comparison is exact and case-sensitive.
            if (GetName() != "Tide")
                base.GetContextMenuItems(items);
        }
    }
}
