/*
 * Plans a vehicle deploy step for ocean-bottom nodes: it reserves nodes in the Synefen database,
 * keeps them as IntendedLocations, and exports a Sabertooth XML route with one global waypoint per
 * node. GetIntendedLocations and StartDeploy block on async database calls and report failures in
 * a message box instead of throwing. StartTask marks the reserved nodes "DeployInProgress" in the
 * database and then locally. A mission cancel resets them to "None" in both places. Path length
 * over speed gives the duration, and the current node's index in the list gives the progress.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using static SelroNor.ESelectable;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.OceanBottomNode;
using NaviModel.RovMission;
using IxbeLia.Dto;
using IxbeLia.Dto.Communication;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace NaviModel
{
    public class RovDeploySabertooth : MissionBehavior, MissionPlan.Behaviors.iSynefenBehavior
    {
        public new RovDeploySabertoothModel EModel
        {
            get => (RovDeploySabertoothModel)base.EModel;
            set => base.EModel = value;
        }

        public RovDeploySabertooth()
        {
            // The defaults are 1 m/s with obstacle avoidance on and no nodes. CurrentNodeID starts
            // as Guid.Empty, so GetCompletionProgress returns 0 until a node id is set.
            EModel = new RovDeploySabertoothModel(base.EModel)
            {
                speed_mps = 1,
                obstacleAvoidance = true,
                IntendedLocations = new List<OceanBottomNodeDto>(),
                CurrentNodeID = Guid.Empty
            };
        }

        public static new string s_GetTypeName()
        {
            return "DeployBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static new string GetMenuName()
        {
            return "Deploy";
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItem(
                "Settings",
                DataModel.programFeatures.General,
                OnSettings,
                "Armada_settings_icon"
            ));

            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(Handler v)
        {
            v.JekDoubleSpeed("Speed", () => EModel.speed_mps, (newValue) => EModel.speed_mps = newValue);
            v.Check2("Obstacle Avoidance", () => EModel.obstacleAvoidance, (newValue) => EModel.obstacleAvoidance = newValue);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The fallback is 1.0 m/s when "Speed" is missing. The fields are read in the same
            // order they are written, so save and load must stay in step.
            ser.SerializeDouble(() => EModel.speed_mps, (newValue) => EModel.speed_mps = newValue, "Speed", 1.0);
            ser.SerializeBool(() => EModel.obstacleAvoidance, (newValue) => EModel.obstacleAvoidance = newValue, "ObstacleAvoidance");

            // Node DTOs are wrapped in serializer objects. When saving, the list is filled from
            // IntendedLocations; when loading, it starts empty, is filled by SerializeList, and is
            // unwrapped back into IntendedLocations.
            var nodes = new List<OceanBottomNodeDtoSerializer>();
            if (ser.IsSaving())
            {
                nodes = EModel.IntendedLocations.Select(o => new OceanBottomNodeDtoSerializer(o)).ToList();
            }
            ser.SerializeList(ref nodes, "Dtos");
            if (ser.IsLoading())
            {
                EModel.IntendedLocations = nodes.Select(o => o.Dto).ToList();
            }
        }

        public override bool isvalid()
        {
            // The behavior is valid only when at least one node is assigned; a null list counts as
            // invalid.
            return EModel.IntendedLocations?.Any() ?? false;
        }

        public XElement GetSaberToothExportString()
        {
            // The model stores speed in m/s, but the export is written in knots with two decimals
            // and invariant culture, so a comma decimal separator never appears.
            double speed_kt = EUtil.mps2knots(EModel.speed_mps);

            var result = new XElement("Deploy",
                new XAttribute("name", ""),
                new XElement("SpeedKnots", speed_kt.ToString("F2", CultureInfo.InvariantCulture)));

            result.Add(GetInstrumentsSettingsExportSaberTooth());

            result.Add(GetInstrumentsExportStringSaberToothPowerChannels());

            // The Deploy element sits inside a Route of type "Undock". Its children are added in
            // this order: Deploy, the node waypoints, events, ObstacleAvoidance, instrument
            // finished events, then power-channel finished events.
            var route = new XElement("Route",
                new XAttribute("id", Id),
                new XAttribute("type", "Undock"),
                new XAttribute("name", EModel.Name),
                result);

            UpdateSabertoothExportForNodes(route);

            // Base events are added only when the model's sabertoothEvents list has entries.
            var events = base.GetSaberToothEvents();

            if (EModel.sabertoothEvents.Any())
            {
                foreach (var eventItem in events)
                {
                    route.Add(eventItem);
                }
            }

            route.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
            route.Add(GetInstrumentsFinishedEventsExportSaberTooth());
            route.Add(base.GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());

            return route;
        }

        public override List<EVector3D> GetPoints_m()
        {
            return EModel.IntendedLocations.Select(o => new EVector3D(o.X, o.Y, o.Z)).ToList();
        }

        public override double GetTime()
        {
            // Duration is the open-path length divided by speed. For example, 300 m at 1 m/s gives
            // 300 s. A speed of 0 gives infinity or NaN from the double division, not an
            // exception.
            return Geometry.calculateLength(GetPoints_m(), false) / EModel.speed_mps;
        }

        public void AddNodes(List<OceanBottomNodeDto> nodes)
        {
            // Stores the given list itself, not a copy, so later changes to the caller's list show
            // up here.
            EModel.IntendedLocations = nodes;
        }
        /// <summary>
        /// Reserves nodes and returns them but does not assign them to EModel.
        /// </summary>
        public List<OceanBottomNodeDto> AddNodes(string rovName, SynefenDatabaseClient databaseClient, int numberOfNodes)
        {
            return GetIntendedLocations(rovName, databaseClient, numberOfNodes);
        }

        public static List<OceanBottomNodeDto> GetIntendedLocations(string rovName, SynefenDatabaseClient databaseClient, int numberOfNodes)
        {
            string error = "";
            var intendedlocations = new List<OceanBottomNodeDto> { };
            // The async reservation runs on a pool thread and the caller blocks until it ends.
            // Only TimeoutException is caught. Other exceptions surface through GetResult.
            Task.Run(async () =>
            {
                try
                {
                    if (databaseClient.GetVehicleID(rovName, out var vehicleId))
                    {
                        var startId = databaseClient.GetNextNodeId();

                        // An empty start id means no further node is available. The method then
                        // returns with no reservation and the error text set.
                        if (startId.Equals(Guid.Empty))
                        {
                            error = $"No Starting Node found for {rovName}.";
                            return;
                        }

                        // Reserves numberOfNodes nodes from startId for the vehicle with status
                        // "NotPlanned". On success, the database's next-node pointer moves to the
                        // id returned, so the next call starts after these nodes.
                        var response = await databaseClient.ReserveOBNsForVehicleAsync(startId, numberOfNodes, vehicleId, "NotPlanned");
                        if (response.Result.Success)
                        {
                            intendedlocations = databaseClient.GetNodesFromIds(response.Result.Ids);
                            databaseClient.SetNextNodeId(response.Result.NextId);
                        }
                        else
                        {
                            error += "Reservation fail";
                        }
                    }
                    else
                    {
                        error += "Vehicle not found";
                    }
                }
                catch (TimeoutException)
                {
                    error += "Timeout";
                }
            }
            ).GetAwaiter().GetResult();

            // Every failure path leaves the list empty, so one message box covers them all and
            // appends whichever error text was collected. A successful reservation that returns no
            // nodes also shows it.
            if (intendedlocations.Count == 0)
            {
                EMessageBox.ShowError("No Intended locations reserved, and no deploy in progress.  " + error, "Deploy Nodes");
            }

            return intendedlocations;
        }
        public override void StartTask()
        {
            base.StartTask();
            // StartDeploy returns true when the database update timed out. In that case local
            // statuses are left unchanged, so they do not claim a deploy the database never
            // recorded.
            if (StartDeploy(EModel.IntendedLocations.Select(o => o.Id).ToList()))
            {
                return;
            }
            EModel.IntendedLocations.ForEach(o => o.Status = "DeployInProgress");
        }

        /// <summary>
        /// Sets "DeployInProgress" for the given node ids in the database, blocking until done. It
        /// returns true only if a timeout was caught, after showing the error.
        /// </summary>
        public static bool StartDeploy(List<Guid> nodeIds)
        {
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            string error = "";
            Task.Run(async () =>
            {
                try
                {
                    await databaseClient.UpdateOBNStatusForNodeByIdAsync("DeployInProgress", nodeIds);
                }
                catch (TimeoutException ex)
                {
                    error = ex.ToString();
                }
            }
            ).GetAwaiter().GetResult();

            if (!string.IsNullOrEmpty(error))
            {
                EMessageBox.ShowError("Connection to Database timed-out  " + error, "Deploy Nodes");
                return true;
            }

            return false;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            switch (mode)
            {
                // On mission cancel, node statuses go back to "None" in the database first. If
                // that times out, the error is shown and the method stops before resetting local
                // statuses or calling base.OnRemoved.
                case RemoveEvents.OnMissionCancel:
                    {
                        var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
                        var parent = getParent<OceanBottomNodeMission>();

                        var missionCoordinatorDescription = parent.MissionCoordinator?.EModel.Name;
                        string error = "";
                        Task.Run(async () =>
                        {
                            try
                            {
                                await databaseClient.UpdateOBNStatusForNodeByIdAsync("None", EModel.IntendedLocations.Select(o => o.Id).ToList());
                            }
                            catch (TimeoutException ex)
                            {
                                error = ex.ToString();
                            }
                        }
                        ).GetAwaiter().GetResult();

                        if (!string.IsNullOrEmpty(error))
                        {
                            EMessageBox.ShowError("Connection to Database timed-out  " + error, "Deploy Nodes");
                            break;
                        }

                        EModel.IntendedLocations.ForEach(o => o.Status = "None");
                        base.OnRemoved(mode);
                        break;
                    }
                default:
                    {
                        base.OnRemoved(mode);
                        break;
                    }
            }
        }

        public override double GetCompletionProgress()
        {
            // Progress is the current node's index divided by the node count. With 4 nodes and the
            // current node at index 2 the result is 0.5, and the last node gives 0.75, not 1. An
            // unknown CurrentNodeID gives 0.
            var currentLocation = EModel.IntendedLocations.FirstOrDefault(o => o.Id.Equals(EModel.CurrentNodeID));
            if (currentLocation is null)
            {
                return 0;
            }

            if (EModel.IntendedLocations.Count == 0)
            {
                return 0;
            }

            double index = EModel.IntendedLocations.IndexOf(currentLocation);

            if (index == -1)
            {
                return 0;
            }

            return index / EModel.IntendedLocations.Count;
        }

        public void UpdateSabertoothExportForNodes(XElement route)
        {
            // Waypoint ids come from the parent mission manager, so ids are drawn from one source
            // across behaviors under that parent.
            var parent = getParent<OceanBottomNodeMissionManager>();
            for (int i = 0; i < EModel.IntendedLocations.Count; i++)
            {
                var o = EModel.IntendedLocations[i];
                var pos_en = new EVector3D(o.X, o.Y, o.Z);
                // Node positions are east/north/z values. They are converted to WGS84
                // longitude/latitude through the data model's geodesy, and x is written as
                // longitude and y as latitude with seven decimals.
                var lonlat = MissionPlanningUtils.EVector3dToWGS84_deg(GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pos_en));

                var id = parent.getNextid();
                var result = new XElement("GlobalWaypoint",
                    new XAttribute("id", id.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("name", id.ToString(CultureInfo.InvariantCulture)),
                    new XElement("Latitude", lonlat.y.ToString("F7", CultureInfo.InvariantCulture)),
                    new XElement("Longitude", lonlat.x.ToString("F7", CultureInfo.InvariantCulture)));

                route.Add(result);
            }
        }
    }
}
