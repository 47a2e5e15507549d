/*
 * Holds the behavior shared by the node deploy and recover missions. The coordinator is looked up
 * through the parent OceanBottomNodeMissionManager on every read. Send, pause and abort set the
 * state to AwaitingAcknowledge and then hand off to that coordinator. Footer actions are enabled
 * or disabled from the coordinator's connection and control flags. Event links are limited to
 * undock followed by deploy or recover. SetNextAction moves the current action in the
 * coordinator's mission settings. getLocationFromLine turns a log line into an east/north position
 * for the subclasses' file parsing.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.RovMission;
using NaviModel.MissionPlan.BusinessLogic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using NaviModel.MissionPlan.Datamodel;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.OceanBottomNode;
using IxbeLia.Dto;
using Alvetro.Common.MGeometry;

namespace NaviModel.MissionPlan.MissionTypes
{
    public class OceanBottomNodeMission : SaberTooth
    {
        /// <summary>
        /// Re-evaluated on each access and null when there is no manager parent; _myVessel reads
        /// through it without a null check, so it throws in that case.
        /// </summary>
        protected OceanBottomNodeRov _myCoordinator => getParent<OceanBottomNodeMissionManager>()?.OceanBottomNodeRov;

        protected Vessel _myVessel => _myCoordinator.OceanBottomNodeVessel;

        public override IMissionPlanExport GetExport(ENMSelectable s)
        {
            return new MissionPlanExportSaberToothObn(s);
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            var addMenu = new ActionCollection("Add");
            GetMenu(addMenu);
            ac.Add(addMenu);
        }

        public override void GetFootActions(ActionCollection ac)
        {
            // This local shadows the property with the same value. Returning here leaves ac with
            // no footer actions at all.
            var _myCoordinator = getParent<OceanBottomNodeMissionManager>()?.OceanBottomNodeRov;
            if (_myCoordinator == null) return;

            bool isInternet = _myCoordinator.internetConnection;
            bool isAcoustic = _myCoordinator.AcousticState == AcousticState.Active;
            bool hasControl = _myCoordinator.MissionExecutionControlAllowed;

            GetUploadAction(this, ac);

            // Abort is always shown but enabled only with control allowed and at least one link.
            // For example, with internet off, acoustic active and control allowed, it is enabled.
            if (hasControl && (isAcoustic || isInternet))
            {
                ac.Add("Abort Mission", NaviModel.DataModel.programFeatures.General, AbortMission)
                    .SetEnabled(true);
            }
            else
            {
                ac.Add("Abort Mission", NaviModel.DataModel.programFeatures.General, AbortMission)
                    .SetEnabled(false);
            }

            // Request Data is enabled only with an internet connection. The base OnRequestData
            // does nothing; the deploy and recover subclasses override it.
            if (isInternet)
            {
                ac.Add("Request Data", NaviModel.DataModel.programFeatures.General, OnRequestData)
                    .SetEnabled(true);
            }
            else
            {
                ac.Add("Request Data", NaviModel.DataModel.programFeatures.General, OnRequestData)
                    .SetEnabled(false);
            }
        }

        /// <summary>
        /// Replaces SaberTooth's export-only upload with one that exports and then sends the
        /// mission.
        /// </summary>
        protected override void GetUploadActions(ENMSelectable sel, ActionCollection ac)
        {
            string iconName = "Upload_Mission";

            string uploadMissionName = "Upload Mission";
            ac.Add(uploadMissionName, () => { OnUpload(sel); }, iconName)
               .SetVisible(true)
               .SetEnabled(true);
        }
        private void OnUpload(ENMSelectable sel)
        {
            OnExport(sel);
            SendMission();
        }

        public void Upload()
        {
            OnUpload(this);
        }

        public virtual void OnRequestData()
        {

        }

        /// <summary>
        /// Returns v shifted by a value in [-0.5, 0.5); for example, 100 becomes something from
        /// 99.5 up to just under 100.5.
        /// </summary>
        public static double AddRandomValue(double v)
        {
            var random = new Random();
            var newMax = (double)(random.NextDouble() - 0.5);

            v = v + newMax;
            return v;
        }

        /// <summary>
        /// Only undock-to-deploy and undock-to-recover pairs reach SaberTooth.AddEvent, which
        /// attaches the finished event. Any other pair is dropped without a link.
        /// </summary>
        protected override void AddEvent(MissionControlItem lastBehavior, MissionControlItem currentBehavior)
        {
            if ((lastBehavior is RovUndockSabertooth && currentBehavior is RovDeploySabertooth)
                    || (lastBehavior is RovUndockSabertooth && currentBehavior is RovRecoverSabertooth))
            {
                base.AddEvent(lastBehavior, currentBehavior);
            }
        }

        public override void SendMission()
        {
            // The state changes even when there is no coordinator, in which case nothing is sent.
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
            _myCoordinator?.SendMission(this);
        }

        public override void StartMission()
        {
        }

        public override void PauseMission()
        {
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
            _myCoordinator?.PauseMission();
        }

        public override void AbortMission()
        {
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
            _myCoordinator?.SendAbort();
        }

        /// <summary>
        /// Moves the mission settings to the next current action. If GetNextAction finds one, its
        /// id becomes current. Otherwise GetNextBehavior may set one instead, and if the current
        /// action is then the last waypoint, that waypoint is completed and current is set to "-1".
        /// </summary>
        public void SetNextAction()
        {
            var nodeSettings = _myCoordinator.GetMissionSettings();

            var nextBehavior = GetNextAction(nodeSettings);

            if (nextBehavior == null)
            {
                //If there is not a behavior, set nextRelevantBehavior to currentbehavior and continue as normal. 
                MissionControlItem nextRelevantBehavior = GetNextBehavior(nodeSettings);

                if (nextRelevantBehavior != null)
                {
                    nodeSettings.SetCurrent(nextRelevantBehavior?.Id);
                }

                string currentActionID = GetCurrentActionIDFromMissionSettings();
                List<string> waypoints = nodeSettings.GetWaypointIds();
                string lastWaypointId = waypoints.LastOrDefault();
                bool isLastWaypointId = (currentActionID == lastWaypointId)
                    ? true
                    : false;
                if (isLastWaypointId)
                {
                    var lastwaypoint = GetMissionWaypoint(currentActionID);
                    lastwaypoint.SetCompleted();
                    nodeSettings.SetCurrent("-1");
                }
                return;
            }

            nodeSettings.SetCurrent(nextBehavior.Id);
        }

        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new OceanBottomNodeMission();
        }

        /// <summary>
        /// Extends SaberTooth's single export type with the Synefen behavior interface.
        /// </summary>
        public override List<Type> GetExportTypes()
        {
            var result = new List<Type>();

            result.Add(typeof(NaviModel.MissionPlan.Behaviors.iSaberToothBehavior));
            result.Add(typeof(NaviModel.MissionPlan.Behaviors.iSynefenBehavior));

            return result;
        }

        /// <summary>
        /// Regex groups that do not match give empty strings. Latitude and longitude are converted
        /// from degree-minute text to decimal degrees, and depth is parsed with the invariant
        /// culture. The geodesy object then maps the vector to east/north metres.
        /// </summary>
        public EVector3D getLocationFromLine(string line)
        {
            var latitude = Regex.Match(line, @"Latitude:\s+(N\s+\d+.\s+\d+,\d+)").Groups[1].Value.Trim();
            var longitude = Regex.Match(line, @"Longitude:\s(E\s\d+.\s\d+,\d+)").Groups[1].Value.Trim();
            var depth = Regex.Match(line, @"Depth:\s+(\d+.\d+)").Groups[1].Value.Trim();


            //Convert into lonlat:
            var lat = Geometry.parseDegreesMinutesSeconds_deg(latitude); //Converts from def"mm'ss,ss" to def,ddddd
            var lon = Geometry.parseDegreesMinutesSeconds_deg(longitude);
            var de = Convert.ToDouble(depth, CultureInfo.InvariantCulture);

            // Built as (lon, lat, depth) and passed to WGS84LonLat2EN_m as it stands.
            var lonlat = new EVector3D(lon, lat, de);
            //Convert to EN :
            var geodetic = GlobalSingleton.DataModel.GetGeodesy();
            return geodetic.WGS84LonLat2EN_m(lonlat);
        }
    }
}
