using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// Finding nodes below this one in the project tree, and asking the user to pick one.
    /// </summary>
    public partial class ENMSelectable
    {
        /// <summary>The nearest node of type T below this one (breadth first), or null.</summary>
        public T getSelectable<T>() where T : class
        {
            return getSelectablesLazyBreadth<T>().FirstOrDefault();
        }

        /// <summary>The nodes of type T below this one, level by level, found as they are enumerated.</summary>
        public IEnumerable<T> getSelectablesLazyBreadth<T>() where T : class
        {
            var level = new Queue<ESelectable>();
            level.Enqueue(this);
            while (level.Count > 0)
            {
                ESelectable node = level.Dequeue();
                foreach (ESelectable child in node.m_Children.OfType<ESelectable>().ToList())
                {
                    if (child is T t)
                        yield return t;
                    level.Enqueue(child);
                }
            }
        }

        /// <summary>The nodes of type T below this one, each subtree in full before the next, found as they are enumerated.</summary>
        public IEnumerable<T> getSelectablesLazyDepth<T>() where T : class
        {
            var pending = new Stack<ESelectable>(m_Children.OfType<ESelectable>().Reverse().ToList());
            while (pending.Count > 0)
            {
                ESelectable node = pending.Pop();
                if (node is T t)
                    yield return t;
                foreach (ESelectable child in node.m_Children.OfType<ESelectable>().Reverse().ToList())
                    pending.Push(child);
            }
        }

        /// <summary>The index-th node of type T in getSelectables order, or null when there is none.</summary>
        public T getSelectableAtIndex<T>(int index) where T : class
        {
            List<T> all = getSelectables<T>();
            return index >= 0 && index < all.Count ? all[index] : null;
        }

        /// <summary>The position of item among getSelectables&lt;T&gt;(), -1 when it is not there.</summary>
        public int getIndexOfSelectableItem<T>(T item) where T : class
        {
            return getSelectables<T>().IndexOf(item);
        }

        /// <summary>
        /// The labels of the nodes of type T (only the visible ones when asked), with firstOption in
        /// front when it is not blank; getSelectableAtIndex takes the same order.
        /// </summary>
        public List<string> getListOfSelectables<T>(bool onlyVisible, string firstOption = "") where T : ENMSelectable
        {
            var v = new List<string>();
            if (!string.IsNullOrWhiteSpace(firstOption))
                v.Add(firstOption);
            v.AddRange(getSelectables<T>().Where(k => !onlyVisible || k.m_bVisible).Select(k => k.GetLabel()));
            return v;
        }

        /// <summary>
        /// Lets the user pick one of choices (default: every node of type T below this one); null on
        /// cancel or when there is nothing to pick.
        /// </summary>
        public T getSelectableFromUser<T>(string caption, IWin32Window owner, List<T> choices = null) where T : ESelectable
        {
            if (choices == null)
                choices = getSelectables<T>();
            int i = pickOne(caption, owner, choices.Select(k => k.GetLabel()).ToList());
            return i < 0 ? null : choices[i];
        }

        /// <summary>Lets the user pick one of this node's own children of type T; null on cancel.</summary>
        public T GetChildFromUser<T>(string caption, IWin32Window owner) where T : ESelectable
        {
            return getSelectableFromUser(caption, owner, getChildren<T>());
        }

        /// <summary>Lets the user pick one of the texts; null on cancel.</summary>
        public string GetSelectedChoiceFromUser(string caption, IWin32Window owner, List<string> choices)
        {
            int i = pickOne(caption, owner, choices);
            return i < 0 ? null : choices[i];
        }

        private static int pickOne(string caption, IWin32Window owner, List<string> labels)
        {
            if (labels.Count == 0)
                return -1;
            var rows = labels.Select(k => new List<string> { k }).ToList();
            using (var window = new ListSelectWindow(new List<string> { "Name" }, rows, false, caption))
            {
                if (window.ShowDialog(owner) != DialogResult.OK || window.selectedIndices.Count == 0)
                    return -1;
                return window.selectedIndices[0];
            }
        }

        /// <summary>
        /// nameroot followed by the lowest number from 1 up that no child is labelled with, e.g.
        /// "Line 1", then "Line 2".
        /// </summary>
        public string getUniqueChildName(string nameroot)
        {
            var used = new HashSet<string>(m_Children.OfType<ESelectable>().Select(k => k.GetLabel()));
            for (int i = 1; ; i++)
            {
                string name = (nameroot + " " + i).Trim();
                if (!used.Contains(name))
                    return name;
            }
        }
    }
}
