using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static NaviModel.DataModel;
using ENMSelectable = NaviModel.ENMSelectable;
using NaviModel.MissionPlan.BusinessLogic;

namespace NaviModel.MissionPlan.MissionTypes
{
    /// <summary>
    /// A mission class that sends the mission to the DPC (Dynamic Positioning System)
    /// </summary>
    public class ArmadaVessel : Mission
    {
        /// <summary>
        /// Always returns True
        /// </summary>
        protected override bool IsArmada { get { return true; } }
        
        /// <returns>This class's type name</returns>
        public static new string s_GetTypeName() { return "ArmadaVessel"; }
        
        /// <returns>This class's type name</returns>
        public override string GetTypeName() { return s_GetTypeName(); }
        
        /// <summary>
        /// A constructor copying children from the <paramref name="mission"/>
        /// </summary>
        /// <param name="mission">A mission to copy children from</param>
        public ArmadaVessel(Mission mission):this()
        {
            // The child list is shared, not copied, so changes through either mission show up in
            // both.
            m_Children = mission.m_Children;
        }
        
        /// <summary>
        /// An empty default constructor
        /// </summary>
        public ArmadaVessel() : base()
        {

        }
        
        /// <summary>
        /// Gets the node info to be displayed in the left side tree node
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            // Without settings the node shows only what the base class adds, with no connection or
            // state bulbs.
            if (!HasSettings)
            {
                return;
            }

            // The connection bulb is added before the disabled check, so disabled missions still
            // show whether the DPC is reachable.
            if (ConnectionReady())
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.OFF, "DPC is Ready For Mission Plans");
            }
            else
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.WARNING, "Local DPC Control");
            }
            if (IsDisabled())
            {
                return;
            }
            // These checks are independent, so one node can carry several bulbs at once, such as
            // "Acknowledge Accepted" and "Started".
            if (IsWarning())
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.WARNING, "Awaiting Acknowledge");
            }
            if (IsEnabled())
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.ON, "Acknowledge Accepted");
            }
            if (IsCurrent())
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.ON, "Started");
            }
            if (_missionPlanStates == MissionPlanStates.Denied)
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.WARNING, "Denied");
            }
            if (IsCompleted())
            {
                tni.status_bulps.Add(SelroNor.StatusBulbs.Type.OFF, "Completed");
            }
        }
        
        /// <summary>
        /// Returns a new ArmadaVessel
        /// </summary>
        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new ArmadaVessel();
        }

        /// <summary>
        /// Returns an empty list of types
        /// </summary>
        public override List<Type> GetExportTypes()
        {
            return new List<Type>();
        }
        
        /// <summary>
        /// Adds no upload actions
        /// </summary>
        protected override void GetUploadActions(ENMSelectable sel, ActionCollection ac)
        {
        }

        /// <summary>
        /// Gets the actions to be shown in the foot field of the GUI
        /// </summary>
        public override void GetFootActions(ActionCollection ac)
        {
            bool ready = ConnectionReady();
            
            // Send mission action
            ac.Add("Send Mission", programFeatures.General, (Action)(() => SendMission()))
                .SetEnabled(ready && IsLocalOrNone())
                .SetVisible(true);
            ac.Add("Start Mission", programFeatures.General, (Action)(() => StartMission()))
                .SetEnabled(ready && !IsLocalOrNone())
                .SetChecked(IsCurrent() && _missionPlanStates == MissionPlanStates.Started)
                .SetVisible(true);
            // Abort is enabled whenever the connection is ready, whatever the mission state.
            ac.Add("Abort Mission", programFeatures.General, (Action)(() => AbortMission()))
                .SetEnabled(ready);
        }

        /// <summary>
        /// Aborts the mission and sets the mission plan state to awaiting acknowledge
        /// </summary>
        public override void AbortMission()
        {
            // With no connection the call returns silently; the error box appears only when a
            // connection is ready but there is no coordinator.
            if (!ConnectionReady())
            {
                return;
            }
            if (MissionsCoordinator == null)
            {
                EMessageBox.ShowError("No Connection Found", "Error Starting Mission");
                return;
            }
            MissionsCoordinator.SendAbort();
            // After abort the state goes back to awaiting acknowledge, so the node shows a warning
            // until the vessel replies.
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
        }

        /// <summary>
        /// Checks whether the status is warning
        /// </summary>
        public override bool IsWarning()
        {
            // Apart from awaiting acknowledge, a warning is also shown when any child control item
            // is still local, that is, not yet sent.
            if(_missionPlanStates != MissionPlanStates.AwaitingAcknowledge)
            {
                var children = GetChildren<MissionControlItem>();
                if (children == null) return false;
                return children.Any(o => o.IsLocal());
            }
            return true;
        }
    }
} // namespace NaviModel.MissionPlan.MissionTypes
