/*
 * Models a recovery mission over a list of ocean bottom nodes reserved from a database. The node
 * list in EModel.ActualLocations drives everything: it is filled through AddNodes and persisted by
 * Serialize. It is also turned into points and a time estimate, exported as a SaberTooth Route of
 * global waypoints, and used to measure progress. Database calls reserve the nodes, mark them
 * RecoverInProgress when the task starts, and reset them to Laid when the behavior is deleted.
 * These calls run asynchronously on the thread pool while the caller blocks for the result, and
 * timeouts are reported in message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvetro;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.Xml.Linq;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.Behaviors;
using System.Windows.Forms;
using Alvetro.Utils;
using System.Linq;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using Alvetro.Common.Model;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.OceanBottomNode;
using IxbeLia.Dto.Communication;
using System.Threading.Tasks;

namespace NaviModel
{
    public class RovRecoverSabertooth : RovMission.MissionBehavior, iSynefenBehavior
    {
        public RovRecoverSabertoothModel EModel
        {
            get => ((RovRecoverSabertoothModel)base.EModel);
            set => base.EModel = value;
        }
        public RovRecoverSabertooth()
        {
            // These defaults match the Serialize defaults: speed 1.0 and obstacle avoidance on.
            // The node list starts empty rather than null, and no node is current.
            EModel = new RovRecoverSabertoothModel(base.EModel)
            {
                speed_mps = 1.0,
                obstacleAvoidance = true,
                ActualLocations = new List<IxbeLia.Dto.OceanBottomNodeDto>(),
                CurrentNodeID = Guid.Empty
            };
        }

        public static string s_GetTypeName() { return "RecoverBehavior"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public static string GetMenuName()
        {
            return "Recover";
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);
            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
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
            ser.SerializeDouble(() => EModel.speed_mps, (newValue) => EModel.speed_mps = newValue, "Speed", 1);
            ser.SerializeBool(() => EModel.obstacleAvoidance, (newValue) => EModel.obstacleAvoidance = newValue, "ObstacleAvoidance", true);
            
            // The DTOs are wrapped in serializer objects for saving and unwrapped after loading;
            // on load the list starts empty and is read back through the ref argument.
            var dtoList = new List<OceanBottomNodeDtoSerializer>();
            if (ser.IsSaving())
            {
                dtoList = EModel.ActualLocations.Select(o => new OceanBottomNodeDtoSerializer(o)).ToList();
            }
            ser.SerializeList(ref dtoList, "Dtos");
            if (ser.IsLoading())
            {
                EModel.ActualLocations = dtoList.Select(o => o.Dto).ToList();
            }
        }

        public override bool isvalid()
        {
            var recover = EModel.ActualLocations;

            // The behavior is valid only with at least one node; a null list counts as invalid
            // rather than throwing.
            return recover != null && recover.Any();
        }

        public XElement GetSaberToothExportString()
        {
            double speed_kn = EUtil.mps2knots(EModel.speed_mps);
            var recover = new XElement("Recover",
                new XAttribute("name", ""),
                new XElement("SpeedKnots", speed_kn.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));

            recover.Add(GetInstrumentsSettingsExportSaberTooth());
            recover.Add(GetInstrumentsExportStringSaberToothPowerChannels());
            var behaviorRoute = new XElement("Route",
             new XAttribute("id", Id.ToString(System.Globalization.CultureInfo.InvariantCulture)),
             new XAttribute("type", "Undock"),
             new XAttribute("name", EModel.Name),
             recover);

            // Node waypoints are added right after the Recover element, so the child order is
            // Recover, waypoints, events, ObstacleAvoidance, then the finished events.
            UpdateSabertoothExportForNodes(behaviorRoute);

            var events = GetSaberToothEvents();
            // Events are always fetched, but they are added only when the model's sabertoothEvents
            // list has entries.
            if (EModel.sabertoothEvents.Any())
            {
                foreach (var behaviorEvent in events)
                {
                    behaviorRoute.Add(behaviorEvent);
                }
            }

            // The bool is written as the text true or false.
            behaviorRoute.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
            behaviorRoute.Add(this.GetInstrumentsFinishedEventsExportSaberTooth());
            behaviorRoute.Add(this.GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());
            return behaviorRoute;
        }

        public override List<EVector3D> GetPoints_m()
        {
            return EModel.ActualLocations.Select(o => new EVector3D(o.ActualX, o.ActualY, o.ActualZ)).ToList();
        }

        public override double GetTime()
        {
            // Travel time is path length divided by speed, e.g. 300 at 1.5 gives 200; a zero speed
            // gives an infinite or NaN result rather than an exception.
            return Geometry.calculateLength(GetPoints_m(), false) / EModel.speed_mps;
        }

        public void AddNodes(List<IxbeLia.Dto.OceanBottomNodeDto> nodes)
        {
            EModel.ActualLocations = nodes;
        }

        public List<IxbeLia.Dto.OceanBottomNodeDto> AddNodes(string rovName, SynefenDatabaseClient databaseClient)
        {
            // Reserves as many nodes as the parent mission manager asks for, or 20 when there is
            // no such parent; the result is returned but not stored in EModel.
            var nodeCount = this.getParent<MissionPlan.OceanBottomNodeMissionManager>()?.NumberOfNodes ?? 20;
            var actualLocations = GetActualLocations(rovName, databaseClient, nodeCount);
            return actualLocations;
        }

        public static List<IxbeLia.Dto.OceanBottomNodeDto> GetActualLocations(string rovName, SynefenDatabaseClient databaseClient,  int numberOfNodes)
        {
            var error = "";
            List<IxbeLia.Dto.OceanBottomNodeDto> actualLocations = new List<IxbeLia.Dto.OceanBottomNodeDto>();
            // The async work runs on the thread pool and the caller blocks on GetResult, so this
            // method is synchronous and its continuations do not need the blocked calling thread.
            Task.Run(async () =>
            {
                try
                {
                    if (databaseClient.GetVehicleID(rovName, out Guid vehicleId))
                    {
                        // Reservation begins at the database's stored next node id; an empty id
                        // aborts with an error before any reservation is made.
                        var nodeId = databaseClient.GetNextNodeId();
                        if (nodeId.Equals(Guid.Empty))
                        {
                            error = "No Starting Node found for " + rovName + ".";
                            return;
                        }
                        var response = await databaseClient.ReserveOBNsForVehicleAsync(nodeId, numberOfNodes, vehicleId, "Laid");
                        
                        if (response.Result.Success)
                        {
                            // On success the stored next id becomes the one the reservation
                            // returned, so a later call starts from there.
                            databaseClient.SetNextNodeId(response.Result.NextId);
                            actualLocations = databaseClient.GetNodesFromIds(response.Result.Ids);
                            return;
                        }
                        else
                        {
                            // Messages are appended without separators. Only TimeoutException is
                            // caught, so other failures propagate out of GetResult.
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
            }).GetAwaiter().GetResult();
            // An empty result, whether from a failure or from a reservation that returned no
            // nodes, shows one error box with any collected message, and the empty list is still
            // returned.
            if (actualLocations.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No Intended locations reserved, and no deploy in progress.  " + error, "Deploy Nodes");
            }
            return actualLocations;
        }
        public override void StartTask()
        {
            base.StartTask();
            // Every node in the list is marked RecoverInProgress after the base task start.
            StartRecover(EModel.ActualLocations.Select(o => o.Id).ToList());
        }

        public static void StartRecover(List<Guid> nodeIds)
        {
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            var error = "";
            Task.Run(async () =>
            {
                try
                {
                    await databaseClient.UpdateOBNStatusForNodeByIdAsync("RecoverInProgress", nodeIds);
                }
                catch(TimeoutException e)
                {
                    error = e.Message;
                }
            }).GetAwaiter().GetResult();
            // Only a timeout fills error, and the message asks the user to start the task again.
            if(!string.IsNullOrEmpty(error))
            {
                Alvetro.Utils.EMessageBox.ShowError("Connection to Database timed-out, please start task again. " + error, "Recover Nodes");
            }
        }
        public override void OnRemoved(SelroNor.ESelectable.RemoveEvents mode)
        {
            // Only a static_delete resets the nodes; other removal modes go straight to the base
            // handler.
            if (mode != SelroNor.ESelectable.RemoveEvents.static_delete)
            {
                base.OnRemoved(mode);
                return;
            }
                
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            var missionName = this.getParent<MissionPlan.MissionTypes.OceanBottomNodeMission>().MissionCoordinator?.EModel.Name;
            var error = "";
            Task.Run(async () =>
            {
                try
                {
                    // The database is updated first; local statuses change only after that
                    // succeeds.
                    await databaseClient.UpdateOBNStatusForNodeByIdAsync("Laid", EModel.ActualLocations.Select(o=>o.Id).ToList());
                }
                catch(TimeoutException e)
                {
                    error = e.ToString();
                }
            }).GetAwaiter().GetResult();
            // On timeout the method returns early, so base.OnRemoved is skipped and local node
            // statuses stay as they were.
            if(!string.IsNullOrEmpty(error))
            {
                Alvetro.Utils.EMessageBox.ShowError("Connection to Database timed-out  " + error, "Deploy Nodes");
                return;
            }
            EModel.ActualLocations.ForEach(o => o.Status = "Laid");
            base.OnRemoved(mode);
        }

        public override double GetCompletionProgress()
        {
            // Progress is the current node's index divided by the node count. With four nodes and
            // the third one current it is 2/4 = 0.5, the last node gives 0.75, and an unknown
            // current id gives 0.
            var node = EModel.ActualLocations.FirstOrDefault(o => o.Id.Equals(EModel.CurrentNodeID));
            if (node == null)
            {
                return 0;
            }
            if (EModel.ActualLocations.Count == 0)
            {
                return 0;
            }
            var progress = EModel.ActualLocations.IndexOf(node);
            if(progress == -1)
            {
                return 0;
            }
            return (double)progress / EModel.ActualLocations.Count;
        }

        public void UpdateSabertoothExportForNodes(XElement route)
        {
            var manager = this.getParent<NaviModel.MissionPlan.OceanBottomNodeMissionManager>();
            // Each node becomes a GlobalWaypoint whose id and name both take the next id from the
            // parent mission manager.
            for (int i = 0; i < EModel.ActualLocations.Count; i++)
            {
                var node = EModel.ActualLocations[i];
                // Uses the node's Actual* values, the same as the time estimate.
                var pp = new EVector3D(node.ActualX, node.ActualY, node.ActualZ);
                // The node position goes through EN2LonLat_deg and then the WGS84 helper; Latitude
                // is taken from y and Longitude from x, each with seven decimals.
                var pp_LatLonDeg = MissionPlanningUtils.EVector3dToWGS84_deg(GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pp));
                var globalWaypoint = "GlobalWaypoint";
                var wpId = manager.getNextid();
                var nodeElement = new XElement(globalWaypoint,
                    new XAttribute("id", wpId.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    new XAttribute("name", wpId.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    new XElement("Latitude", pp_LatLonDeg.y.ToString("F7",System.Globalization.CultureInfo.InvariantCulture)),
                    new XElement("Longitude", pp_LatLonDeg.x.ToString("F7", System.Globalization.CultureInfo.InvariantCulture)));
                route.Add(nodeElement);
            }
        }
    }
}
