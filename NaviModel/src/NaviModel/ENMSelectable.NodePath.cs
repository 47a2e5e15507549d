using System.Linq;
using SelroNor;

namespace NaviModel
{
    public partial class ENMSelectable
    {
        /// <summary>The node's place in the project tree: its labels from below the root down to it, joined by '/'.</summary>
        public string getNodePath() => GetTreePath_withoutbuggyendingslash();
    }

    public partial class DataModel
    {
        /// <summary>The node at a path made by getNodePath (the first child with each label in turn); null when there is none.</summary>
        public ENMSelectable getNodeObject(string path)
        {
            ESelectable node = this;
            foreach (var label in path.Split('/'))
            {
                node = node.m_Children.OfType<ESelectable>().FirstOrDefault(c => c.GetLabel() == label);
                if (node == null)
                    return null;
            }
            return node as ENMSelectable;
        }
    }
}
