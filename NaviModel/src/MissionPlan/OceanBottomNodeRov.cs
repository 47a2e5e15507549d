/*
 * Coordinates an ROV vessel's missions through a VehicleMissionSettings object and messages sent
 * via the OceanBottomNode selectable in the data model. StartMission records the mission id, its
 * waypoint ids and the current item in Settings, then starts it. Pausing and aborting share one
 * halt path that checks two preconditions and sends an "HLT" message. The Settings change for a
 * pause or an abort happens only in the acknowledgement callback. Each outgoing message is
 * addressed by the linked vessel's ObjectNo, so that vessel must be set first.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.OceanBottomNode;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.MissionPlan
{
    public class OceanBottomNodeRov : ENMSelectable, IMissionControlCoordinator
    {


        public Vessel OceanBottomNodeVessel
        {
            get
            {
                return VesselRef.Target;
            }
            set
            {
                VesselRef.Target = value;
            }
        }

        /// <summary>
        /// GetMissionSettings returns this instance. StartMission and the halt acknowledgement
        /// callbacks update it.
        /// </summary>
        public VehicleMissionSettings Settings = new VehicleMissionSettings();

        /// <summary>
        /// Indicate that no modification of missions are allowed
        /// </summary>
        public bool ModifyMissionsAllowed;

        /// <summary>
        /// sendHaltCommand checks this first. When it is false, neither pause nor abort sends
        /// anything, and a message box is shown instead.
        /// </summary>
        public bool MissionExecutionControlAllowed;

        public bool internetConnection;

        public OperationMode OperationMode;

        /// <summary>
        /// sendHaltCommand sends only when this equals AcousticState.Active.
        /// </summary>
        public AcousticState AcousticState;

        public string CurrentRouteID;

        public string CurrentMissionID;

        public string GarageID;
        public string GarageLatitude;
        public string GarageLongitude;
        public string GarageHeading;
        public double GarageAgeOfDataInMinutes;

        // No information is send to RovCoordinator when running missons, so a local list must be stored
        // to facilition full control of missions.
        public List<string> MissionsLoadedIDS = new List<string>();
        public List<string> MissionShortNames = new List<string>();
        public List<string> MissionFullNames = new List<string>();
        public List<bool> MissionOKs = new List<bool>();
        public Dictionary<string, string> MissionNameToId = new Dictionary<string, string>();

        /// <summary>
        /// Serialized under the key "Vessel". The halt and settings requests dereference its Target
        /// to get ObjectNo.
        /// </summary>
        private NMReference<Vessel> VesselRef = new NMReference<Vessel>();




        public OceanBottomNodeRov()
        {
        }


        /// <summary>
        /// Beyond the base data, this persists only the vessel reference.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(VesselRef, "Vessel");
        }

        public VehicleMissionSettings GetMissionSettings()
        {
            return this.Settings;
        }

        /// <summary>
        /// The pause is recorded in Settings only when SendMessageNMEA invokes the acknowledgement
        /// callback.
        /// </summary>
        public void PauseMission()
        {
            sendHaltCommand(OnPauseMissionAcknowledged);
        }

        private void OnPauseMissionAcknowledged()
        {
            this.Settings.PauseMission();
        }
        private void OnAbortAcknowledged()
        {
            this.Settings.AbortMission();
        }

        /// <summary>
        /// Start the mission to the coordinator
        /// </summary>
        /// <param name="m"></param>
        public void StartMission(MissionControlItem m)
        {
            // m must be a Mission, because its Id is read through an as-cast to Mission.
            this.Settings.SetCurrentMission((m as Mission).Id);

            // The waypoint list is the Ids of the MissionControlItem selectables under m, in the
            // order getSelectables returns them. The first of these becomes current, or null if
            // there are none.
            List<MissionControlItem> selectables = m.getSelectables<MissionControlItem>();
            this.Settings.SetWaypoints(selectables.Select(o => o.Id).ToList());

            string currentLineID = selectables.FirstOrDefault()?.Id;
            this.Settings.SetCurrent(currentLineID);

            // Runs last, after the mission id, the waypoints and the current item are already in
            // Settings.
            this.Settings.StartMission();

        }

        public void SendMission(MissionControlItem m)
        {
        }

        public void SetMissionSettings()
        {
            // Messages are sent through the OceanBottomNode selectable and addressed by the
            // vessel's ObjectNo.
            var g = GlobalSingleton.DataModel.getSelectable<OceanBottomNode>();
            string id = OceanBottomNodeVessel.ObjectNo.ToString();

            // Sends one request per code, four in all. Each carries the fields "RQV,<code>" and
            // the protocol version, with no callback or failure text.
            foreach (string messagecode in new[] { "VCS", "MLS", "SMS", "GLI" })
            {
                string str = "RQV," + messagecode;
                string[] parts = { str, RalnotraNetworkConnection.protocolVersion };
                g.SendMessageNMEA(parts, id, null, null);
            }
        }

        public void SendAbort()
        {
            sendHaltCommand(OnAbortAcknowledged);
        }

        /// <summary>
        /// PauseMission and SendAbort both use this. It checks the two preconditions in order and
        /// returns at the first one that fails. Otherwise it sends the halt message with the
        /// caller's callback and a failure text.
        /// </summary>
        private void sendHaltCommand(Action onAcknowledged)
        {
            if (!MissionExecutionControlAllowed)
            {
                EMessageBox.Show("Abort mission is not allowed because MissionExecutionControl is not allowed");
                return;
            }

            if (AcousticState != AcousticState.Active)
            {
                EMessageBox.Show("Abort mission is not possible because there is no Acoustic connection.");
                return;
            }

            var g = GlobalSingleton.DataModel.getSelectable<OceanBottomNode>();
            string id = OceanBottomNodeVessel.ObjectNo.ToString();

            string str = "HLT";
            string[] parts = { str, RalnotraNetworkConnection.protocolVersion };
            g.SendMessageNMEA(parts, id, onAcknowledged, "Halt command failed. Try again.");
        }
    }
}
