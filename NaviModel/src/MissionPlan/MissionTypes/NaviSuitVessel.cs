using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESelectable = SelroNor.ESelectable;
using static NaviModel.DataModel;

namespace NaviModel.MissionPlan.MissionTypes
{
    /// <summary>
    /// A mission class that sends the mission to the DPC (Dynamic Positioning System)
    /// </summary>
    public class NaviSuitVessel : Mission
    {
        /// <returns>This class's type name</returns>
        public new static string s_GetTypeName()
        {
            return "NaviSuitVessel";
        }

        /// <returns>This class's type name</returns>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Gets the node info to be displayed in the left side tree node
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (!HasSettings)
            {
                return;
            }
            // Warns only when the coordinator is a Vessel that is not in sequential surveying
            // mode.
            if (MissionCoordinator is Vessel vessel && vessel.SurveyingMode != SurveyingMode.Sequential)
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.WARNING, "Vehicle Control Surveying Mode should be Sequential");
            }
        }

        /// <summary>
        /// Returns a new NaviSuitVessel
        /// </summary>
        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new NaviSuitVessel();
        }

        /// <summary>
        /// Gets a list of export types ( <see cref="INaviPacBehavior"/> )
        /// </summary>
        /// <returns>A list of export types</returns>
        public override List<Type> GetExportTypes()
        {
            return new List<Type> { typeof(INaviPacBehavior) };
        }

        /// <summary>
        /// Adds an action item to export the mission by using <see cref="Mission.OnExport(ENMSelectable)"/>
        /// </summary>
        /// <param name="sel">The selectable object</param>
        /// <param name="ac">The collection of action items to add</param>
        protected override void GetUploadActions(ENMSelectable sel, ActionCollection ac)
        {
            string icon = "Export_darktheme_32";
            string localization = "Upload";
            ac.Add(localization, new Action(() => OnExport(sel)), icon)
                .SetVisible(true);
        }

        /// <summary>
        /// Exports the mission by using <see cref="MissionPlanExportNavipacGeoJson"/>
        /// </summary>
        public override IMissionPlanExport GetExport(ENMSelectable s)
        {
            return new MissionPlanExportNavipacGeoJson(s);
        }
        
        /// <summary>
        /// Gets the actions to be shown in the footfield of the GUI
        /// </summary>
        /// <param name="ac">The collection of action items used to set the foot</param>
        public override void GetFootActions(ActionCollection ac)
        {
            // Both actions are enabled only while the connection is ready.
            bool ready = ConnectionReady();

            ac.Add("Start Mission", programFeatures.General, (Action)(() => StartMission()))
                .SetEnabled(ready)
                .SetChecked(IsCurrent() && _missionPlanStates == MissionPlanStates.Started)
                .SetVisible(true);

            ac.Add("Abort Mission", programFeatures.General, (Action)(() => AbortMission()))
                .SetEnabled(ready);
        }

        /// <summary>
        /// Starts the mission by sending the mission, starting the mission and setting the mission plan state to awaiting acknowledge
        /// </summary>
        public override void StartMission()
        {
            if (!ConnectionReady())
            {
                return;
            }
            if (MissionsCoordinator == null)
            {
                EMessageBox.ShowError("No Connection Found", "Error Starting Mission");
                return;
            }
            // Unlike ArmadaVessel, send and start are issued together here, with no separate send
            // step.
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
            MissionsCoordinator.SendMission(this);
            MissionsCoordinator.StartMission(this);
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
        }

        /// <summary>
        /// Aborts the mission and sets the mission plan state to awaiting acknowledge
        /// </summary>
        public override void AbortMission()
        {
            if (!ConnectionReady())
            {
                return;
            }
            // This error text mentions starting even though it is reached during abort.
            if (MissionsCoordinator == null)
            {
                EMessageBox.ShowError("No Connection Found", "Error Starting Mission");
                return;
            }
            MissionsCoordinator.SendAbort();
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
        }

        /// <summary>
        /// Runs <see cref="Mission.OnNewMissionSettings"/> and empties vessel configuration in the vehicle
        /// </summary>
        public override void OnNewMissionSettings(SelroNor.AutoControl.Handler v)
        {
            base.OnNewMissionSettings(v);
            this.getParent<MissionVehicle>().VesselConfiguration = new VesselConfiguration()
                {
                    MissionType = GetType()
                };
        }
    }
} // namespace NaviModel.MissionPlan.MissionTypes
