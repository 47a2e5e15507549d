/*
 * A project-tree group node for digitized lines. Its context menu adds ungrouping and a join
 * command handed to the lines manager. For polyline tasks it reports editable boundary
 * capabilities and forwards the fetch and apply steps to its EDigitizedLine members.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Utils;
using Alvetro.Common.Model;

namespace NaviModel
{
    public class NMLineGroup : ENMSelectable
    {
        public static string s_GetTypeName() => "LineGroup";
        public override string GetTypeName() => s_GetTypeName();

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            ContextWrap r = new ContextWrap(this, items);
            r.add("Ungroup", onUngroup);
            r.add("Join lines...", onJoinLines);
        }

        void onJoinLines()
        {
            ProjectTree.LinesManager.onJoinLines(this);
        }

        void onUngroup()
        {
            // Children are taken from the end and each is inserted at the group's own index n,
            // which pushes earlier inserts to the right, so they keep their original order just
            // before the group. Example: a group at index 2 holding A, B, C yields C, then B C,
            // then A B C, followed by the now empty group.
            int n = m_Parent.m_Children.IndexOf(this);
            while (m_Children.Count > 0)
            {
                int i = m_Children.Count - 1;
                var c = m_Children[i] as ENMSelectable;
                m_Children.RemoveAt(i);
                m_Parent.m_Children.Insert(n, c);
                c.m_Parent = m_Parent;
            }

            m_Parent.Refresh();
            Refresh();
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = true;
                pcp.canChangeNumberOfPoints = true;
                pcp.isBoundary = true;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                // Fetch and apply both hand the same pcp object to each line in turn.
                var l = getSelectables<EDigitizedLine>();
                foreach (var x in l)
                    x.getPolylineCollection(pcp);
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                var l = getSelectables<EDigitizedLine>();
                foreach (var x in l)
                    x.getPolylineCollection(pcp);
                return true;
            }
            return false;
        }

        public override bool isGroup()
        {
            return true;
        }
    }
}
