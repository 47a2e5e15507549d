/*
 * A tree-view node type whose static entry points start mission control setups from the data
 * model. s_onMissionControl and StartMissionControl both lead to InitializeMissionControl, which
 * shows a settings dialog, adds a configured MissionVehicle under the MissionPlan manager and adds
 * a new numbered plan view to the views. StartOBNMissionControl skips the dialog: it fetches the
 * OceanBottomNode manager with a true flag and initializes it.
 */
using System.Linq;
using SelroNor;

namespace NaviModel.MissionPlan
{
    public class MissionControlViewNode : TreeViewViewNodeBase
    {
        public static string s_GetTypeName() { return "MissionControl"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public MissionControlViewNode() : base() {}
        public MissionControlViewNode(ENMSelectable m) : base(m) {}

        protected override string GetOwnerType()
        {
            return "MissionCoordinator";
        }

        public static void s_onMissionControl(NaviModel.ENMSelectable.logWindowParams p)
        {
            StartMissionControl();
        }

        public static void StartMissionControl()
        {
            var missionPlanSettings = new MissionVehicle.NewMissionPlanSettings();
            InitializeMissionControl(missionPlanSettings);
        }

        private static void InitializeMissionControl(MissionVehicle.MissionPlanSettings missionPlanSettings)
        {
            var setupForm = new AutoForm(missionPlanSettings, "New Vessel Configuration");
            var result = setupForm.ShowDialog();
            // When the dialog returns false the method ends before the manager is fetched, so no
            // vehicle or view is added.
            if (result == false) return;

            var missionPlan = GlobalSingleton.DataModel.GetManager<MissionPlan>(true);

            // Create a new MissionVehicle
            var missionVehicle = new MissionVehicle();
            // The vehicle takes its configuration from the settings' TempMissionManager and its
            // display name from the dialog's name field.
            missionVehicle.Initialize(missionPlanSettings.TempMissionManager.VesselConfiguration);
            missionVehicle.EModel.Name = missionPlanSettings.name;
            missionPlan.AddChild(missionVehicle);

            var ovNode = new OceanBottomNodeTreeViewViewNode(missionPlan);
            // This counts MissionPlan selectables, not views, so the view node just built does not
            // change it; with one plan in the data model the view is named "Mission Plan 1".
            var missionPlanCount = GlobalSingleton.DataModel.getSelectables<MissionPlan>().ToList().Count;
            ovNode.EModel.Name = "Mission Plan " + missionPlanCount;
            GlobalSingleton.DataModel.GetViews().AddChild(ovNode);
        }

        public static void StartOBNMissionControl()
        {
            var missionPlan = GlobalSingleton.DataModel.GetManager<OceanBottomNode>(true);
            missionPlan.Initialize();
        }
    }
}
