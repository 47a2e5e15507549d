/*
 * Keeps a project's missions as child nodes tied to one online connection, whose reference is
 * stored in the base class's _coordinatorRef and shown in the property grid. The static
 * s_onArmadaMissionControl handler creates a manager and attaches it to the current project.
 * CreateMission asks the user for a name and adds a new ArmadaVessel child. When a project
 * finishes loading, Notify replaces every plain Mission child with an ArmadaVessel built from it,
 * so afterwards the manager's children are ArmadaVessel instances.
 */
using NaviModel.MissionPlan.Datamodel;
using NaviModel.MissionPlan.MissionTypes;

using System.Linq;
using static SelroNor.ESelectable;
using static NaviModel.ENMSelectable;
using SelroNor;
using Alvetro.Utils;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;

namespace NaviModel.MissionPlan
{
    public class ArmadaMissionManager : MissionVehicle
    {
        public override string GetTypeName() { return s_GetTypeName(); }

        public static string s_GetTypeName() { return "ArmadaMissions"; }

        public ArmadaMissionManager() : base() { }

        public ArmadaMissionManager(ArmadaOnlineConnection armadaOnlineConnection) : base()
        {
            // The reference set here is the same one exposed as "Armada Connection" in
            // GetDynamicGrid.
            _coordinatorRef.Target = armadaOnlineConnection;
            // With a null connection, ?. yields null and the name becomes just "Missions ".
            EModel.Name = "Missions " + armadaOnlineConnection?.target;
        }

        public static void s_onArmadaMissionControl(logWindowParams p)
        {
            var nMM = new ArmadaMissionManager();
            // If the data model has no EProject, ?. skips AddChild and the new manager is never
            // attached.
            GlobalSingleton.DataModel.getSelectable<EProject>()?.AddChild(nMM);
        }

        public override void CreateMission()
        {
            // The default name counts existing children, so with two missions already present it
            // proposes "Mission 3".
            var defName = string.Format("Mission {0}", m_Children.Count + 1);
            var name = Alvetro.Utils.EUtil.GetUserString("Mission Name", "New Mission", defName);
            // An empty result, for example when the user gives no name, ends here without creating
            // a mission.
            if (string.IsNullOrEmpty(name))
                return;
            ArmadaVessel Nm = new ArmadaVessel();
            Nm.EModel.Name = name;
            AddChild(Nm);
            Refresh(this);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Armada Connection", _coordinatorRef, "");
            // Binds the NonEditRangeCm property by name, so renaming that property needs this
            // nameof to follow it.
            dgc.addDoubleWithXYUnit("Non-edit Radius", nameof(NonEditRangeCm), 0.01,"Mission waypoints that fall with in this range from current action waypoint in runline cannot be edited");
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            // Conversion runs only after a project load, and only after the base class has handled
            // the event.
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                foreach (Mission mission in getSelectables<Mission>())
                {
                    if (!(mission is ArmadaVessel))
                    {
                        // The replacement is built from the old mission and added before the old
                        // one is removed.
                        ArmadaVessel nm = new ArmadaVessel(mission);
                        AddChild(nm);
                        RemoveChild(mission);
                    }
                }
            }
        }
    }
}
