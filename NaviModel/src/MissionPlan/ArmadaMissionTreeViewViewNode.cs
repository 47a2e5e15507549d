
/*
 * Registers a tree view node under the type name "MissionControlCenter". The static handler
 * fetches the ArmadaMissionManager from the data model and adds a view node for that manager to
 * the data model's views.
 */
namespace NaviModel.MissionPlan
{
    public class ArmadaMissionTreeViewViewNode : TreeViewViewNodeBase
    {


        public override string GetTypeName() { return s_GetTypeName(); }

        public static string s_GetTypeName() { return "MissionControlCenter"; }

        public ArmadaMissionTreeViewViewNode() : base() { }

        public ArmadaMissionTreeViewViewNode(ENMSelectable m) : base(m)
        {
        }

        public static void s_onArmadaMissionControlCenter(ENMSelectable.logWindowParams p)
        {
            var missions = GlobalSingleton.DataModel.GetManager<ArmadaMissionManager>(true);
            var nMMtvn = new ArmadaMissionTreeViewViewNode(missions);
            GlobalSingleton.DataModel.GetViews().AddChild(nMMtvn);
        }


    }
}
