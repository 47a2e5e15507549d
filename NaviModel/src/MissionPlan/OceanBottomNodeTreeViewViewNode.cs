using Alvetro.Common;
using Alvetro.Common.AlertCenter;
using SelroNor;
using ZenbeDex;
using NaviModel.MissionPlan.MissionTypes;
using System.Linq;

namespace NaviModel.MissionPlan
{
    /// <summary>
    /// Tree view node for ocean bottom node missions. Its type name "ObnTreeViewViewNode" differs
    /// from the class name.
    /// </summary>
    internal class OceanBottomNodeTreeViewViewNode : MissionControlViewNode
    {
        #region Methods
        public static string s_GetTypeName()
        {
            return "ObnTreeViewViewNode";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        #endregion
        #region Constructors
        public OceanBottomNodeTreeViewViewNode()
            : base()
        {

        }
        /// <summary>
        /// This constructor does not chain to a base constructor taking m. The owner becomes the
        /// first ENMSelectable child of m rather than m itself.
        /// </summary>
        public OceanBottomNodeTreeViewViewNode(ENMSelectable m)
        {
            Manager = m;
            ENMSelectable owner = m.getChild<ENMSelectable>();
            Initialize(owner);
        }

        /// <summary>
        /// Sets the owner node for this OceanBottomNodeTreeViewViewNode and handles the logic for selecting the appropriate tree view node.
        /// </summary>
        public override void SetOwner(ENMSelectable owner)
        {
            // The base owner is set first so that the selection made below applies to an owner the
            // view already holds.
            base.SetOwner(owner); // Calls the base class method to set the owner

            // The last child mission is taken as the current one. A null owner or an owner with no
            // missions falls through to the branch below.
            OceanBottomNodeMission lowestChildMissionTreeNode = owner?.getChildren<OceanBottomNodeMission>()?.LastOrDefault();
            if (lowestChildMissionTreeNode == null)
            {
                // special handling for OBN mission manager to ensure the right tree view node is selected after a OBN mission was closed
                // this ensures that after a OBN mission was closed, the OBN tree view still shows the new current OBN mission and not the mission manager node.
                OceanBottomNodeMissionManager missionManager = owner as OceanBottomNodeMissionManager;
                if (missionManager != null)
                {
                    Vessel rovVessel = missionManager.OceanBottomNodeRov?.OceanBottomNodeVessel;
                    if (rovVessel != null)
                    {
                        GlobalSingleton.DataModel.Select(rovVessel);
                    }
                    // A mission manager never selects itself. When its ROV vessel is missing,
                    // nothing is selected at all.
                    return;
                }
                // For other owners, select the owner itself
                GlobalSingleton.DataModel.Select(owner);
            }
            else
            {
                // Select the last OBN mission below the owner
                GlobalSingleton.DataModel.Select(lowestChildMissionTreeNode);
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Adds a plain TreeViewViewNode, not an OceanBottomNodeTreeViewViewNode, to the views.
        /// </summary>
        public static void s_onTreeViewCenter(ENMSelectable.logWindowParams p)
        {
            GlobalSingleton.DataModel.GetViews().AddChild(new TreeViewViewNode());
        }
        #endregion
    }
}
