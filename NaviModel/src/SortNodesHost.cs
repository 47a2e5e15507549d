/*
 * Offers a small panel that moves the node selected in the project tree one place up or down among
 * its parent's children. ExposeGui shows the selected node's label, or a notice when nothing is
 * selected or the node cannot be deleted, plus two buttons. onButtonClick re-reads the selection
 * at the moment of the press and moves the node by removing and reinserting it.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.GeneralObject;
using System;

namespace NaviModel
{
    /// <summary>
    /// This class demonstrates how to create mini-apps
    /// </summary>
    public class SortNodesHost : Host
    {
        public void ExposeGui(Handler v)
        {
            ENMSelectable host = GlobalSingleton.DataModel.GetSelectedItem();
            var labelTxt = host == null ? "<No object selected in project tree>" : (host.canBeDeleted() ? host.GetLabel() : "<Selected object can not be moved>");
            v.Label("a", labelTxt, false);
            v.Buttons("", new String[] { "Move Up", "Move Down" }, onButtonClick, null, true);
        }

        /// <summary>
        /// i is the button index: 0 is Move Up, and any other value is Move Down.
        /// </summary>
        private void onButtonClick(int i)
        {
            ENMSelectable host = GlobalSingleton.DataModel.GetSelectedItem();
            if (host == null) return;
            // Nodes that cannot be deleted are also kept in place, matching the notice shown by
            // ExposeGui.
            if (!host.canBeDeleted()) return;
            ESelectable parent = host.m_Parent;
            if (parent == null) return;

            int index = parent.m_Children.IndexOf(host);
            if (index < 0) return;
            if (index >= parent.m_Children.Count) return;

            // Example: with children [A, B, C] and B at index 1, Move Up removes B and inserts it
            // at 0, giving [B, A, C]. The first item cannot move up and the last cannot move down.
            if (i == 0)
            {
                // move up
                if (index == 0) return;
                parent.m_Children.RemoveAt(index);
                parent.m_Children.Insert(index - 1, host);
            }
            else
            {
                // move down
                if (index == parent.m_Children.Count - 1) return;
                parent.m_Children.RemoveAt(index);
                parent.m_Children.Insert(index + 1, host);
            }

            // Reached only when the order actually changed, since every other case returns early.
            parent.Refresh();
        }
    }
}
