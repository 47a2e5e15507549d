/*
 * Three behavior menus that differ only in where a chosen behavior is placed relative to the
 * anchor node: before it or after it among its parent's children, or as a child of the anchor
 * itself.
 */
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel
{
    internal class addbefore : BehaviorMenu
    {
        public addbefore(ENMSelectable anchor) : base(anchor)
        {
        }

        public override void add(RovMission.MissionBehavior newBehavior)
        {
            anchor.m_Parent.InsertChildBefore(anchor, newBehavior);
            // The parent is refreshed after insertion so its display shows the new order.
            anchor.m_Parent.Refresh();
        }
    }


    internal class addafter : BehaviorMenu
    {
        public addafter(ENMSelectable sel) : base(sel)
        {
        }

        public override void add(RovMission.MissionBehavior newBehavior)
        {
            anchor.m_Parent.InsertChildAfter(anchor, newBehavior);
            anchor.m_Parent.Refresh();
        }
    }


    internal class addunder : BehaviorMenu
    {
        public addunder(ENMSelectable sel) : base(sel)
        {
        }

        public override void add(RovMission.MissionBehavior newBehavior)
        {
            // Adding under the anchor triggers no refresh here.
            anchor.AddChild(newBehavior);
        }
    }
}
