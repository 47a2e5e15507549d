/*
 * Tracks one vehicle's mission progress: the current mission ID, the current behavior (waypoint)
 * ID, the remaining behavior IDs, a ready-to-receive flag and a MissionPlanStates value. It is
 * filled either directly through SetSettings, SetCurrentMission and SetWaypoints or by parsing
 * prefixed text lines, and the Start, Pause and Abort methods move it between states. Throughout,
 * "0" means no mission and "-1" means no current behavior.
 */
using ArmadaProtocol;
using IxbeLia.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.MissionPlan
{
    public class VehicleMissionSettings
    {
        MissionPlanStates missionState;
        public MissionPlanStates MissionState
        {
            get => missionState;
            set => missionState = value;
        }

        private string CurrentMissionID = "0";
        private string CurrentBehaviorID = "-1";
        private bool ConnectionReady = true;
        private List<string> BehaviorIds = new List<string>();

        /// <summary>
        /// Resets to the no-mission defaults, except that the readiness flag becomes false (a new
        /// instance starts with true), and the ID list is replaced by a new one.
        /// </summary>
        public void Clear()
        {
            CurrentMissionID = "0";
            CurrentBehaviorID = "-1";
            ConnectionReady = false;
            BehaviorIds = new List<string>();
            MissionState = MissionPlanStates.None;
        }

        /// <summary>
        /// Stores the given list itself, so later changes by the caller show up here.
        /// </summary>
        public void SetSettings(string currentMissionId, string currentWaypointId, bool readyToReceive,
            List<string> waypointIDs,
            MissionPlanStates state)
        {
            this.CurrentMissionID = currentMissionId;
            this.CurrentBehaviorID = currentWaypointId;
            this.ConnectionReady = readyToReceive;
            this.BehaviorIds = waypointIDs;
            MissionState = state;
        }

        /// <summary>
        /// Each line is matched against the prefixes below, and the prefix is removed with Replace,
        /// which removes every occurrence in the line; unknown lines are ignored, and a continue
        /// skips only the rest of that line.
        /// </summary>
        public void SetSettings(List<string> settings)
        {
            string ConnectionReadyString = "USV_Ready_To_Receive_From_ALVETRO";
            foreach (string setting in settings)
            {
                var value = "";
                if (setting.StartsWith(ConnectionReadyString))
                {
                    value = setting.Replace(ConnectionReadyString, "").Trim();
                    // bool.Parse accepts True or False in any letter case and throws on anything
                    // else.
                    this.ConnectionReady = bool.Parse(value);
                }

                string missionState = "Mission_State";
                if (setting.StartsWith(missionState))
                {
                    value = setting.Replace(missionState, "");
                    // An unparsable state leaves MissionState unchanged; NextBehave and
                    // GotoBehaveN also keep it, and any parsed value without its own case maps to
                    // AwaitingAcknowledge.
                    if (!Enum.TryParse(value, true, out eActionListControl actionTypeEnum))
                    {
                        continue;
                    }

                    switch (actionTypeEnum)
                    {
                        case eActionListControl.NextBehave:
                        case eActionListControl.GotoBehaveN:
                            break;

                        case eActionListControl.StartMission:
                            MissionState = MissionPlanStates.None;
                            break;

                        case eActionListControl.PauseMission:
                            MissionState = MissionPlanStates.Paused;
                            break;

                        case eActionListControl.RecallMission:
                            MissionState = MissionPlanStates.None;
                            break;

                        case eActionListControl.Abort:
                            MissionState = MissionPlanStates.Aborted;
                            break;

                        case eActionListControl.MissionStarted:
                            MissionState = MissionPlanStates.Started;
                            break;

                        case eActionListControl.Accepted:
                            MissionState = MissionPlanStates.Accepted;
                            break;

                        case eActionListControl.Denied:
                            MissionState = MissionPlanStates.Denied;
                            break;

                        default:
                            MissionState = MissionPlanStates.AwaitingAcknowledge;
                            break;
                    }
                }

                string waypointsString = "Waypoint_IDs";
                if (setting.StartsWith(waypointsString))
                {
                    value = setting.Replace(waypointsString, "");
                    if (string.IsNullOrEmpty(value) || value.Trim(' ') == "-1")
                    {
                        continue;
                    }

                    // "Waypoint_IDs 3_0; 4_0" yields " 3_0; 4_0", which is split on ';' and
                    // trimmed to ["3_0", "4_0"]; an empty value or -1 keeps the old list.
                    BehaviorIds = value.Split(';').Select(p => p.Trim()).ToList();
                }

                string currentMissionId = "Current_Mission_ID";
                if (setting.StartsWith(currentMissionId))
                {
                    value = setting.Replace(currentMissionId, "");
                    // Empty or -1 becomes "0"; any other value is stored untrimmed.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = "0";
                    }

                    if (value.Trim(' ') == "-1")
                    {
                        value = "0";
                    }

                    CurrentMissionID = value;
                }

                string CurrentWaypointIDString = "Current_Waypoint_ID";
                if (setting.StartsWith(CurrentWaypointIDString))
                {
                    value = setting.Replace(CurrentWaypointIDString, "");
                    // Empty becomes "-1", and the stored value is trimmed.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = "-1";
                    }

                    if (value.Trim(' ') == "-1")
                    {
                        value = "-1";
                    }

                    CurrentBehaviorID = value.Trim();
                }
            }
        }

        /// <summary>
        /// Returns a new instance with fixed sample values; this instance is left unchanged.
        /// </summary>
        public VehicleMissionSettings GetMockSettings()
        {
            var state = new VehicleMissionSettings()
            {
                MissionState = MissionPlanStates.Started,
                CurrentMissionID = "61497",
                CurrentBehaviorID = "16_0",
                ConnectionReady = true,
                BehaviorIds = new List<string>() { "3_0", "4_0", "6_0", "7_0", "9_0", "10_0", "12_0", "13_0", "15_0", "16_0", "18_0", "19_0", "21_0", "22_0", "24_0", "25_0" },
            };
            return state;
        }

        public MissionPlanStates GetMissionState()
        {
            return MissionState;
        }

        public List<string> GetWaypointIds()
        {
            // Returns the internal list itself, so a caller's changes affect these settings.
            return BehaviorIds;
        }

        public string GetCurrentMissionID()
        {
            return CurrentMissionID;
        }

        public string GetCurrentWaypointID()
        {
            return CurrentBehaviorID;
        }

        public bool DPCReady()
        {
            return ConnectionReady;
        }

        /// <summary>
        /// Moving to a new behavior removes the previous one from the list, so the list shrinks as
        /// the vehicle advances: with ["3_0", "4_0"] and current "3_0", SetCurrent("4_0") leaves
        /// ["4_0"]. Setting the same ID does nothing, and null becomes "-1".
        /// </summary>
        public void SetCurrent(string wpId)
        {
            if (CurrentBehaviorID == wpId)
                return;

            if (BehaviorIds.Contains(CurrentBehaviorID))
                BehaviorIds.Remove(CurrentBehaviorID);

            CurrentBehaviorID = wpId ?? "-1";
        }

        public void StartMission()
        {
            MissionState = MissionPlanStates.Started;
        }

        public void PauseMission()
        {
            MissionState = MissionPlanStates.Paused;
        }

        /// <summary>
        /// Abort also drops all progress, returning the IDs to the no-mission defaults.
        /// </summary>
        public void AbortMission()
        {
            MissionState = MissionPlanStates.Aborted;
            CurrentBehaviorID = "-1";
            BehaviorIds.Clear();
            CurrentMissionID = "0";
        }

        public void SetCurrentMission(string missionMissionId)
        {
            CurrentMissionID = missionMissionId;
            MissionState = MissionPlanStates.Accepted;
        }

        public void SetWaypoints(List<string> s)
        {
            // Copies the list, unlike the five-argument SetSettings, so the caller's later changes
            // do not reach it.
            BehaviorIds = s.ToList();
        }
    }
}
