/*
 * Describes a view that an owner can show: its caption, integer type and dock hint. Opening a view
 * adds an AFViewNode under the data model's views node, and closing it removes that node. A view
 * is identified only by owner and type, so the caption and hint matter only when a node is
 * created. A toggle first closes every matching view and opens a new one only if none was removed.
 */
using System.Linq;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class ViewDefinition
    {
        public ENMSelectable owner;
        public string caption;
        public int type;
        public DockState showhint;

        public ViewDefinition(ENMSelectable owner, string v, int type, DockState dockLeftAutoHide)
        {
            this.owner = owner;
            this.caption = v;
            this.type = type;
            this.showhint = dockLeftAutoHide;
        }
        public void onClick()
        {
            ToggleView(owner, caption, type, showhint);
        }

        public bool isOpen()
        {
            return viewIsOpen(owner, type);
        }

        public void Open()
        {
            ViewDefinition.openView(owner, caption, type, showhint);
        }
        public void Close()
        {
            ViewDefinition.closeView(owner, caption, type, showhint);
        }

        private static void ToggleView(ENMSelectable owner, string caption, int type , DockState showhint )
        {
            // A toggle clears all duplicates at once, and it opens a view only when nothing was
            // closed.
            if (closeViewOfType(owner, type)) return;
            openView(owner, caption, type, showhint);
        }

        private static void openView(ENMSelectable owner, string caption, int type, DockState showhint)
        {
            {
                var v = GlobalSingleton.DataModel.GetViews();
                if (v == null) return;
                // Nothing checks for an existing match, so calling Open twice adds two nodes.
                v.AddChild(new AFViewNode(caption, owner, type, showhint));
            }
        }
        private static void closeView(ENMSelectable owner, string caption, int type, DockState showhint)
        {
            var v = GlobalSingleton.DataModel.GetViews();
            if (v == null) return;
            AFViewNode f = null;
            // Searches every AFViewNode selectable in the data model rather than only the children
            // of v, and removes only the first match.
            foreach (AFViewNode d in GlobalSingleton.DataModel.getSelectables<AFViewNode>())
            {
                if (d.match(owner, type))
                {
                    f = d;
                    break;
                }
            }
            if (f == null) return;
            v.RemoveChild(f, ESelectable.RemoveEvents.RemoveSelf);
        }

        private static bool closeViewOfType(ENMSelectable owner, int t)
        {
            var ncnt = 0;
            var v = GlobalSingleton.DataModel.GetViews();
            // Removes items directly from m_Children, so it calls Refresh at the end instead of
            // going through RemoveChild.
            for (int i = 0; i < v.m_Children.Count; i++)
            {
                var d = v.m_Children[i] as AFViewNode;
                if (d != null && d.match(owner, t))
                {
                    // The i-- keeps the loop from skipping the element that shifts down. For
                    // example, with matches at 0 and 1, removing index 0 moves the second match to
                    // 0, i becomes -1, then 0 again.
                    v.m_Children.RemoveAt(i--);
                    ncnt++;
                }
            }
            if (ncnt == 0) return false;
            v.Refresh();
            return true;
        }

        private static bool viewIsOpen(ENMSelectable owner, int type)
        {
            foreach (AFViewNode d in GlobalSingleton.DataModel.GetViews().m_Children.OfType<AFViewNode>(false))
            {
                if (d.match(owner, type)) return true;
            }
            return false;
        }
    }
}
