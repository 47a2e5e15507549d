using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.RovMission;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System;
using static NaviModel.DataModel;

namespace NaviModel.MissionPlan.MissionTypes
{
    /// <summary>
    /// A mission class sending the mission to a Mobula ROV
    /// </summary>
    public class MobulaMission : Mission, IMissionControlCoordinator
    {
        /// <summary>
        /// The mission settings kept by this mission
        /// </summary>
        private VehicleMissionSettings _settings = new VehicleMissionSettings();

        /// <summary>
        /// Event to call the mission started event handler
        /// </summary>
        public event MissionStartedEventHandler MissionStarted;

        /// <returns>This class's type name</returns>
        public new static string s_GetTypeName() { return "MobulaMission"; }

        /// <returns>This class's type name</returns>
        public override string GetTypeName() { return s_GetTypeName(); }

        /// <summary>
        /// Adds a warning to the tree node info when the vehicle control surveying mode is not sequential
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            if (!HasSettings)
            {
                return;
            }
            // Warns only when the coordinator is a Vessel; once the controller form makes the
            // mission its own coordinator, this check never fires.
            if (MissionCoordinator is Vessel vessel && vessel.SurveyingMode != SurveyingMode.Sequential)
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.WARNING, "Vehicle Control Surveying Mode should be Sequential");
            }
        }

        /// <summary>
        /// Returns a new MobulaMissions
        /// </summary>
        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new MobulaMission();
        }

        /// <summary>
        /// Gets a list of export types ( <see cref="IMobulaBehavior"/> )
        /// </summary>
        /// <returns>A list of export types</returns>
        public override List<Type> GetExportTypes()
        {
            return new List<Type> { typeof(IMobulaBehavior) };
        }

        /// <summary>
        /// Export the given selectable <paramref name="sel"/>
        /// </summary>
        protected override void GetUploadActions(ENMSelectable sel, ActionCollection ac)
        {
            string icon = "Export_darktheme_32";
            string localization = "Export";
            ac.Add(localization, new Action(() => OnExport(sel)), icon)
                .SetVisible(true);
        }

        /// <summary>
        /// Does the export by <see cref="MissionPlanExportNavipacGeoJson"/>
        /// </summary>
        public override IMissionPlanExport GetExport(ENMSelectable s)
        {
            return new MissionPlanExportNavipacGeoJson(s);
        }

        /// <summary>
        /// These foot actions are always enabled, with no connection check; readiness is checked
        /// only inside StartMission.
        /// </summary>
        public override void GetFootActions(ActionCollection ac)
        {
            ac.Add("Start Mission", programFeatures.General, (Action)(() => StartMission())).SetVisible(true);
            ac.Add("Abort Mission", programFeatures.General, (Action)(() => AbortMission())).SetEnabled(true);
            ac.Add("Mission Controller", programFeatures.General, (Action)(() => OnStartMissionController())).SetEnabled(true);
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            ac.Add("Start Mobula Mission Controller", programFeatures.General, (Action)(() => OnStartMissionController()));
        }

        private void OnStartMissionController()
        {
            // The controller form's constructor makes this mission its own coordinator, so after
            // it opens, SendMission and StartMission go to this class's own settings.
            AutoForm af = new AutoForm(new MobulaMissionController(this), "Mobula Mission Controller", 300, false, null, null, 600);
            af.Show(GlobalSingleton.MF, true);
        }

        /// <summary>
        /// Starts the mission by sending the mission, starting the mission and setting the mission plan state to awaiting acknowledge
        /// </summary>
        public override void StartMission()
        {
            // The controller is opened only when no coordinator is set yet, so a configured
            // vehicle coordinator is kept.
            if (MissionsCoordinator == null)
            {
                OnStartMissionController();
            }
            if (!ConnectionReady())
            {
                return;
            }
            if (MissionsCoordinator == null)
            {
                EMessageBox.ShowError("No Connection Found", "Error Starting Mission");
                return;
            }

            // Both calls go through the coordinator interface, so the work done depends on which
            // object is the current coordinator.
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;

            MissionsCoordinator.SendMission(this);
            MissionsCoordinator.StartMission(this);
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;

            // Subscribers are notified only when the start path got past both checks above.
            OnMissionStarted(new MissionEventArgs { Mission = this, Settings = _settings });
        }

        protected virtual void OnMissionStarted(MissionEventArgs e)
        {
            MissionStarted?.Invoke(this, e);
        }

        /// <summary>
        /// Aborts the mission
        /// </summary>
        public override void AbortMission()
        {
            // Works through whatever settings the coordinator gives back; without a coordinator or
            // settings, nothing happens.
            var settings = MissionsCoordinator?.GetMissionSettings();
            settings?.AbortMission();
        }

        /// <summary>
        /// Runs <see cref="Mission.OnNewMissionSettings"/>
        /// </summary>
        public override void OnNewMissionSettings(SelroNor.AutoControl.Handler v)
        {
            base.OnNewMissionSettings(v);
            this.getParent<MissionVehicle>().VesselConfiguration = new Datamodel.MissionPlanning.VesselConfigurations.VesselConfiguration()
            {
                MissionType = GetType()
            };
        }

        /// <summary>
        /// Moves the current pointer forward one step; after the last waypoint it marks that
        /// waypoint completed and sets the current ID to "-1".
        /// </summary>
        public void setNextAction()
        {
            // A null coordinator throws here, since no null check comes first.
            VehicleMissionSettings settings = MissionsCoordinator.GetMissionSettings();
            MissionControlItem nextMissioninMy = GetNextAction(settings);
            if (nextMissioninMy == null)
            {
                MissionControlItem nextBehavior = GetNextBehavior(settings);
                if (nextBehavior != null)
                {
                    settings.SetCurrent(nextBehavior?.Id);
                }
                string currentActionId = GetCurrentActionIDFromMissionSettings();
                // Completion is detected only when the current ID equals the last waypoint ID sent
                // to the vehicle.
                List<string> lastBehaviors = settings.GetWaypointIds();
                if (currentActionId != null && currentActionId == lastBehaviors.LastOrDefault())
                {
                    RovMission.MissionBehavior currentMissionBehavior = GetMissionWaypoint(currentActionId);
                    currentMissionBehavior.SetCompleted();
                    settings.SetCurrent("-1");
                }
            }
            else
            {
                settings.SetCurrent(nextMissioninMy.Id);
            }
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        public void SetMissionSettings()
        {
        }

        /// <summary>
        /// Gets the mission settings
        /// </summary>
        /// <returns>The mission settings</returns>
        public VehicleMissionSettings GetMissionSettings()
        {
            return _settings;
        }

        /// <summary>
        /// Pauses the mission
        /// </summary>
        public override void PauseMission()
        {
            _settings.PauseMission();
        }

        /// <summary>
        /// Aborts the mission
        /// </summary>
        public void SendAbort()
        {
            _settings.AbortMission();
        }

        /// <summary>
        /// Starts the mission by first setting the current mission with the id if the given mission control item. Then extract the not-completed mission behaviors and its IDs to send to the vehicle.
        /// Finally starts the mission with the requested mission behaviors and current first mission behavior.
        /// </summary>
        /// <param name="m">A mission control item</param>
        public void StartMission(MissionControlItem m)
        {
            _settings.SetCurrentMission(((Mission)m).Id);
            // Only unfinished leaf behaviors are sent, those with no child behaviors, so finished
            // legs are skipped when a mission is restarted.
            List<MissionBehavior> lst = m.getSelectables<MissionBehavior>().Where(o => !o.IsCompleted() && !o.getSelectables<MissionBehavior>().Any()).ToList();
            _settings.SetWaypoints(lst.Select(o => o.Id).ToList());
            // With no unfinished leaves, the current ID is set to null before the mission is
            // started.
            string firstMissionBehaviorId = lst.FirstOrDefault()?.Id;
            _settings.SetCurrent(firstMissionBehaviorId);
            _settings.StartMission();
        }

        /// <summary>
        /// Sends the mission from the mission control item, but it does nothing.
        /// </summary>
        /// <param name="m">A mission control item</param>
        public void SendMission(MissionControlItem m)
        {
        }

        /// <summary>
        /// Small form with a single button that advances the mission by one action, in place of a
        /// live vehicle.
        /// </summary>
        public class MobulaMissionController : Host
        {
            /// <summary>
            /// The mission is held through a reference, and the button does nothing once the target
            /// is gone.
            /// </summary>
            private NMReference<MobulaMission> mRef = new NMReference<MobulaMission>();

            public MobulaMissionController(MobulaMission m)
            {
                mRef.Target = m;
                // Makes the mission its own coordinator, so the controller drives the settings
                // held inside that mission.
                m.MissionCoordinator = m;
            }

            public void ExposeGui(Handler v)
            {
                v.Button("Complete Action", OnCompleteAction);
            }

            private void OnCompleteAction()
            {
                mRef.Target?.setNextAction();
            }
        }

        public delegate void MissionStartedEventHandler(object sender, MissionEventArgs e);
    }
} // namespace NaviModel.MissionPlan.MissionTypes
