/*
 * A selectable that reports itself as a group with the type name "Group". Its context menu lists
 * the base items and then the items added through ContextWrap.
 */
using SelroNor;

namespace NaviModel
{
    public class NMGroup : ENMSelectable
    {

        public static string s_GetTypeName()
        {
            return "Group";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();

        }

        public override void GetContextMenuItems(                System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            // The ContextWrap instance is not kept; its effect on items is what matters here.
            new ContextWrap(this, items);
        }

        public override bool isGroup()
        {
            return true;
        }
    }
}
