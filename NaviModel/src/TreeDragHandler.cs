/*
 * Checks and performs drag-and-drop moves of ENMSelectable nodes within a tree. ItemIsMovable and
 * CanMove use the dragged node's ableToMoveTo option to decide whether a drag may start and
 * whether it may land on a target. Move turns both nodes' parents and positions into a MoveInfo.
 * It then either adds the dragged node to the target as a child or places it at the target's slot
 * in the target's parent. Both paths edit the parents' m_Children lists directly and then refresh
 * both parents, and Move catches and discards any exception raised along the way.
 */
using SelroNor;
using System;
using System.Collections;

namespace NaviModel
{
    public static class TreeDragHandler
    {
        /// <summary>
        /// Records both nodes, their parents and their positions in those parents' child lists, all
        /// taken before any list is changed.
        /// </summary>
        private class MoveInfo
        {
            public ENMSelectable drag;
            public ENMSelectable target;

            public ENMSelectable dragParent;
            public ENMSelectable targetParent;

            /// <summary>
            /// The value -1 means no position, and GetMoveInfo builds an instance only when both
            /// indices are in range.
            /// </summary>
            public int dragIdx = -1;
            public int targetIdx = -1;

            public MoveInfo(ENMSelectable drag, ENMSelectable target, ENMSelectable dragParent, ENMSelectable targetParent, int dragIdx, int targetIdx)
            {
                this.drag = drag; this.target = target;
                this.dragParent = dragParent; this.targetParent = targetParent;
                this.dragIdx = dragIdx; this.targetIdx = targetIdx;
            }
        }

        /// <summary>
        /// A node can be dragged only if its parent is an ENMSelectable, its move option is not
        /// none, and that parent allows its removal through CanRemoveChild.
        /// </summary>
        public static bool ItemIsMovable(ENMSelectable drag)
        {
            var dragParent = drag?.m_Parent as ENMSelectable;
            if (dragParent == null) return false;
            if (drag.ableToMoveTo() == ENMSelectable.moveToOptions.none) return false;
            return dragParent.CanRemoveChild(drag);
        }
        /// <summary>
        /// withinMyParentType accepts a target whose parent has the same type as drag's parent, or
        /// a target that is itself of that type. toAll refuses only when target lies under drag. A
        /// null target passes under toAll, because ?. yields null and null != true.
        /// </summary>
        public static bool CanMove(ENMSelectable drag, ENMSelectable target)
        {
            if (drag == target) return false;
            switch (drag.ableToMoveTo())
            {

                case ENMSelectable.moveToOptions.none:
                    return false;

                case ENMSelectable.moveToOptions.withinMyParentOnly:
                    return hasSameParent(drag, target);

                case ENMSelectable.moveToOptions.withinMyParentType:
                    return hasSameParentType(drag, target) || target.GetType() == drag.m_Parent.GetType();

                case ENMSelectable.moveToOptions.toAll:
                    return target?.HasAncestor(drag) != true;

                default: return false;
            }

        }

        /// <summary>
        /// The group path is taken when drag is toAll and target is a group, or when drag is
        /// limited to its parent or parent type and target has the type of drag's parent. For
        /// example, dropping onto a node of that type makes drag its child, and otherwise drag
        /// takes target's index in target's parent.
        /// </summary>
        public static void Move(ENMSelectable drag, ENMSelectable target)
        {
            try
            {
                var moveInfo = GetMoveInfo(drag, target);
                if (moveInfo == null) return;

                var isDdragableMovingToGroup = isDragableMovingToGroup(drag, target);
                var isDragableMovingWithinSameParentType = TreeDragHandler.isDragableMovingWithinSameParentType(drag, target);

                if (isDdragableMovingToGroup ||isDragableMovingWithinSameParentType )
                {
                    MoveToGroup(moveInfo);
                    return;
                }

                MoveToDestinationPlace(moveInfo);
            }
            catch (Exception)
            {
            }
        }

        private static bool hasSameParentType(ENMSelectable drag, ENMSelectable target)
        {
            var dragParentType = drag?.m_Parent;
            var targetParentType = target?.m_Parent;

            if (dragParentType == null) return false;
            if (targetParentType == null) return false;

            return dragParentType.GetType() == targetParentType.GetType();
        }
        private static bool hasSameParent(ENMSelectable drag, ENMSelectable target)
        {
            return target.m_Parent == drag.m_Parent;
        }

        private static bool isDragableMovingToGroup(ENMSelectable drag, ENMSelectable target)
        {
            return
                drag.ableToMoveTo() == ENMSelectable.moveToOptions.toAll &&
                target.isGroup();
        }
        private static bool isDragableMovingWithinSameParentType(ENMSelectable drag, ENMSelectable target)
        {
            var movingWithinParent = drag.ableToMoveTo() == ENMSelectable.moveToOptions.withinMyParentOnly;
            var movingWithinParentType = drag.ableToMoveTo() == ENMSelectable.moveToOptions.withinMyParentType;
            var sameParentType = target.GetType() == drag.m_Parent.GetType();

            return (movingWithinParent || movingWithinParentType) && sameParentType;
        }


        /// <summary>
        /// Returns null when either node lacks an ENMSelectable parent or is missing from its
        /// parent's m_Children, where IndexOf returns -1.
        /// </summary>
        private static MoveInfo GetMoveInfo(ENMSelectable drag, ENMSelectable target)
        {
            var dragParent = drag?.m_Parent as ENMSelectable;
            var targetParent = target?.m_Parent as ENMSelectable;

            if (dragParent == null || targetParent == null) return null;

            var dragIdx = dragParent.m_Children.IndexOf(drag);
            var targetIdx = targetParent.m_Children.IndexOf(target);

            if (!IndexOK(dragIdx, dragParent.m_Children) || !IndexOK(targetIdx, targetParent.m_Children)) return null;

            return new MoveInfo(drag, target, dragParent, targetParent, dragIdx, targetIdx);
        }
        /// <summary>
        /// The node is removed first and then inserted at the targetIdx recorded before removal. In
        /// [a,b,c,d], moving b onto d removes index 1 and inserts at 3, giving [a,c,d,b], after the
        /// target. Moving d onto b gives [a,d,b,c], before the target.
        /// </summary>
        private static void MoveToDestinationPlace(MoveInfo selectablesInfo)
        {
            if (selectablesInfo == null) return;
            selectablesInfo.dragParent?.m_Children.RemoveAt(selectablesInfo.dragIdx);
            selectablesInfo.targetParent?.m_Children.Insert(selectablesInfo.targetIdx, selectablesInfo.drag);
            selectablesInfo.drag.m_Parent = selectablesInfo.targetParent;
            selectablesInfo.dragParent.Refresh();
            selectablesInfo.targetParent.Refresh();
        }
        /// <summary>
        /// m_Parent is not assigned here, so attaching drag is left to target.AddChild.
        /// targetParent is refreshed because target is one of its children.
        /// </summary>
        private static void MoveToGroup(MoveInfo selectablesInfo)
        {
            if (selectablesInfo == null) return;
            selectablesInfo.dragParent.m_Children.RemoveAt(selectablesInfo.dragIdx);
            selectablesInfo.target.AddChild(selectablesInfo.drag);
            selectablesInfo.dragParent.Refresh();
            selectablesInfo.targetParent.Refresh();
        }

        /// <summary>
        /// Rejects the -1 that IndexOf returns for a missing item.
        /// </summary>
        private static bool IndexOK(int i, ArrayList v) { return (0 <= i) && (i < v.Count); }
    }
}
