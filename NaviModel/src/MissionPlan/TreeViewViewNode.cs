/*
 * Tree view node type registered under the name "TreeViewViewNode"; its constructors defer to the
 * base class, and s_onTreeViewCenter adds a new instance to the data model's views.
 */
using Alvetro.Common;
using SelroNor;
using ZenbeDex;

namespace NaviModel.MissionPlan
{
    internal class TreeViewViewNode : TreeViewViewNodeBase
    {

        #region Methods
        public static string s_GetTypeName()
        {
            return "TreeViewViewNode";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        #endregion
        #region Constructors
        public TreeViewViewNode()
            : base()
        {

        }
        public TreeViewViewNode(ENMSelectable m)
        : base(m)
        {

        }
        #endregion
        #region Events
        /// <summary>
        /// Ignores its parameter; each call adds another fresh node as a child of GetViews().
        /// </summary>
        public static void s_onTreeViewCenter(ENMSelectable.logWindowParams p)
        {
            GlobalSingleton.DataModel.GetViews().AddChild(new TreeViewViewNode());
        }
        #endregion
    }
}
