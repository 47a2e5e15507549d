/*
 * Keeps two queues of ocean bottom node records, one for nodes to deploy and one for nodes to
 * recover. Each event added as a child takes the next node from the queue that matches its label,
 * and is stamped with the node id, the time, the vessel heading, the ROV name and a serial number
 * looked up in the database. Completing a deploy or recover turns every current child event into a
 * parameter DTO and sends them all in one blocking database call. Only after that call succeeds
 * are the events moved to a "Laid" or "Recovered" type in a shared completed collection. Removing
 * the type from the save first resets the status of all still-queued nodes in the database.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using NaviModel.ActionItems;
using NaviModel.Event;
using NaviModel.OceanBottomNode;
using NaviModel.ProjectTree;
using IxbeLia.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace NaviModel.MissionPlan.ManualMission
{
    public class ObnEventType : EventType
    {
        /// <summary>
        /// The keyword new hides the base static method; static members are not virtual, so the
        /// name returned depends on the type named at the call site.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "ObnEventType";
        }

        /// <summary>
        /// Nodes still to be deployed, taken in first-in first-out order, one per "Deploy" event;
        /// once this queue is empty, further Deploy events are rejected.
        /// </summary>
        public Queue<OceanBottomNodeDto> ObnsDeploy = new Queue<OceanBottomNodeDto>();
        /// <summary>
        /// Nodes still to be recovered, taken one per "Recover" event in the same order they were
        /// queued.
        /// </summary>
        public Queue<OceanBottomNodeDto> ObnsRecover = new Queue<OceanBottomNodeDto>();

        public ObnEventType() : base() { }
        public ObnEventType(string name) : base(name) { }

        /// <summary>
        /// The deploy list is written before the recover list, and loading reads them in that same
        /// order, so the two blocks must not be reordered independently.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            if (ser.IsSaving())
            {
                var dtoDeploy = ObnsDeploy.Select(o => new OceanBottomNodeDtoSerializer(o)).ToList();
                ser.SerializeList(ref dtoDeploy, "Dtos");
            }
            else
            {
                var dtoDeploy = new List<OceanBottomNodeDtoSerializer>();
                ser.SerializeList(ref dtoDeploy, "Dtos");
                // The Queue constructor enqueues in list order, so the node that was at the front
                // when saved is at the front again after loading.
                ObnsDeploy = new Queue<OceanBottomNodeDto>(dtoDeploy.Select(o => o.Dto).ToList());
            }

            if (ser.IsSaving())
            {
                var dtoRecover = ObnsRecover.Select(o => new OceanBottomNodeDtoSerializer(o)).ToList();
                ser.SerializeList(ref dtoRecover, "Dtos");
            }
            else
            {
                var dtoRecover = new List<OceanBottomNodeDtoSerializer>();
                ser.SerializeList(ref dtoRecover, "Dtos");
                ObnsRecover = new Queue<OceanBottomNodeDto>(dtoRecover.Select(o => o.Dto).ToList());
            }
        }

        /// <summary>
        /// Events are not handed to the base class; newEvent decides whether they become children
        /// at all.
        /// </summary>
        public override void AddChild(ESelectable sel)
        {
            Event.Event ev = sel as Event.Event;

            if (ev != null)
            {
                newEvent(ev);
            }
            else
            {
                base.AddChild(sel);
            }
        }

        /// <summary>
        /// Routes children the same way as AddChild, but non-event children go through the base
        /// AddChildNoLog instead.
        /// </summary>
        public override void AddChildNoLog(ESelectable sel)
        {
            Event.Event ev = sel as Event.Event;

            if (ev != null)
            {
                newEvent(ev);
            }
            else
            {
                base.AddChildNoLog(sel);
            }
        }

        /// <summary>
        /// An event labelled anything other than exactly "Deploy" or "Recover", or one that arrives
        /// while its queue is empty, triggers a message box, and the event is dropped without being
        /// added.
        /// </summary>
        private void newEvent(Event.Event ev)
        {
            // This default object is always replaced by a dequeued node on every path that gets
            // past the label checks.
            OceanBottomNodeDto nodeParams = new OceanBottomNodeDto();
            if (ev.Label == "Deploy")
            {
                if (ObnsDeploy.Count == 0)
                {
                    Alvetro.Utils.EMessageBox.Show("No nodes left", "Error");
                    return;
                }

                nodeParams = ObnsDeploy.Dequeue();
            }

            else if (ev.Label == "Recover")
            {
                if (ObnsRecover.Count == 0)
                {
                    Alvetro.Utils.EMessageBox.Show("No nodes left", "Error");
                    return;
                }

                nodeParams = ObnsRecover.Dequeue();
            }
            else
            {
                Alvetro.Utils.EMessageBox.Show("Invalid event type", "Error");
                return;
            }

            // The parent link is what ProcessCompletedEvent later uses to detach the event from
            // this type.
            ev.m_Parent = this;
            // The value of CreateAtModeAfterCreation is treated as the ROV name and matched
            // against vessel names; if no vessel matches, Heading is stored as "0".
            var rovName = CreateAtModeAfterCreation;
            var myVessel = GlobalSingleton.DataModel.MyNaviSuitConnectionNode.getSelectables<Vessel>().FirstOrDefault(o => o.Name == rovName);

            ev.AddStaticValue("ObnId", nodeParams.Id.ToString());
            // The "s" sortable format is read back later by DateTime.Parse when the completion
            // DTOs are built.
            ev.AddStaticValue("ObnTime", DateTime.Now.ToString("s"));
            // The gyro reading is written with three decimals, for example 12.3456 becomes
            // "12.346".
            ev.AddStaticValue("Heading", myVessel?.Gyro.ToString("F3") ?? "0");
            ev.AddStaticValue("RovName", rovName);

            // This must run after ObnId is stored, because the serial lookup matches on that
            // value.
            applySerialNumber(ev, rovName);
            EventChildren.Add(ev);
        }

        /// <summary>
        /// Fetches the deployment parameters for the ROV, blocking until the async call finishes.
        /// It then stores the serial number of the entry whose node id matches ObnId. An unknown
        /// ROV raises a database alert and leaves the list empty, so a null serial number is
        /// stored.
        /// </summary>
        private void applySerialNumber(Event.Event ev, string rovName)
        {
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            var dtoList = new List<DeploymentParametersDto>();
            if (databaseClient.GetVehicleID(rovName, out Guid vehicleGuid))
            {
                dtoList = Task.Run(async () => await databaseClient.GetDeployParametersForVehicleAsync(vehicleGuid)).Result;
            }
            else
            {
                Alvetro.Common.AlertCenter.AlertAbout.Alert(Alvetro.Common.AlertCenter.AlertAbout.AlertType.DatabaseError, "2438923498", "Rov not found");
            }


            // Both sides use the default Guid string format, so a node id stored by newEvent
            // compares equal to the same id in a DTO.
            var dto = dtoList.FirstOrDefault(o => o.OceanBottomNodeId.ToString() == ev.GetStaticValue("ObnId"));
            ev.AddStaticValue("SerialNumber", dto?.SerialNumber);
        }

        /// <summary>
        /// Finds or creates the completed collection and, inside it, the event type for eventType.
        /// Both lookups match by name prefix, so an existing type whose name merely starts with
        /// eventType is reused. The symbol colour is reapplied on every call, but only for
        /// "Recovered" and "Laid".
        /// </summary>
        public virtual EventType GetCompletedCollection(string eventType)
        {
            var evManager = GlobalSingleton.DataModel.GetEventManager(true);

            var obnEventCollection = evManager.getChildren<EventCollection>().FirstOrDefault(o => o.EModel.Name.StartsWith("OceanBottomNodeCompleted"));

            if (obnEventCollection == null)
            {
                obnEventCollection = new EventCollection();
                obnEventCollection.EModel.Name = "OceanBottomNodeCompleted";
                evManager.AddChild(obnEventCollection);
            }

            var completedEventType = obnEventCollection.getChildren<EventType>().FirstOrDefault(o => o.EModel.Name.StartsWith(eventType));
            if (completedEventType == null)
            {
                completedEventType = new EventType(eventType);
                obnEventCollection.AddEventType(completedEventType);
            }

            if (eventType == "Recovered")
            {
                completedEventType.m_EventGui.SymbolColor = System.Drawing.Color.FromArgb(96, 117, 126);
            }
            else if(eventType == "Laid")
            {
                completedEventType.m_EventGui.SymbolColor = System.Drawing.Color.FromArgb(0, 245, 131);
            }

            return completedEventType;
        }

        /// <summary>
        /// Sends the collected parameters of every current event to the database in one call, then
        /// moves the events into the completed type.
        /// </summary>
        private void ProcessCompletedEvent(string eventType, Func<Event.Event, object> parametersSelector, Func<List<object>, Task> eventAction)
        {
            var completedEventType = GetCompletedCollection(eventType);
            List<object> nodeData = new List<object>();
            var obnModule = GlobalSingleton.DataModel.getSelectable<OceanBottomNode>();
            var events = new List<Event.Event>();

            // This check runs only when the node module exists and has DoSerialCheck set; a dialog
            // result of 1 aborts before anything is sent.
            if ((obnModule?.DoSerialCheck ?? false) && EventChildren.ToList().Where(ev => string.IsNullOrEmpty(ev.GetStaticValue("SerialNumber"))).ToList().Any())
            {
                if (Alvetro.Utils.EMessageBox.Show("Serial number is missing for some events", $"{eventType} Completed Task", "Continue|Cancel Operation") == 1)
                    return;
            }

            // The events are copied into a separate list because the final loop removes them from
            // their parent, which would change EventChildren while it is being iterated.
            foreach (Event.Event ev in EventChildren)
            {
                nodeData.Add(parametersSelector(ev));
                events.Add(ev);
            }

            var error = "";
            var rovName = CreateAtModeAfterCreation;
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            // Blocks until the database work finishes. Only a TimeoutException is turned into an
            // error message; any other exception propagates out of GetResult.
            Task.Run(async () =>
            {
                try
                {
                    if (databaseClient.GetVehicleID(rovName, out Guid dummy))
                    {
                        await eventAction(nodeData);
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

            // On failure the events stay under this type, so the completion can be run again.
            if (!string.IsNullOrEmpty(error))
            {
                Alvetro.Utils.EMessageBox.ShowError(error, $"{eventType} Completed Task");
                return;
            }

            // Events are moved to the completed type only after the database call succeeds.
            foreach (Event.Event ev in events)
            {
                (ev.m_Parent as EventType)?.RemoveChild(ev);
                completedEventType.AddEvent(ev);
            }
        }


        /// <summary>
        /// Positions are multiplied by 100, so an X of 12.5 becomes 1250. The node id and time are
        /// parsed back from the strings stored by newEvent.
        /// </summary>
        public void OnRecoverComplete()
        {
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();

            ProcessCompletedEvent("Recovered", ev => new PickUpParametersDto
            {
                OceanBottomNodeId = Guid.Parse(ev.GetStaticValue("ObnId")),
                RecoverX = ev.Location_m.X * 100,
                RecoverY = ev.Location_m.Y * 100,
                RecoverZ = ev.Location_m.Z * 100,
                TimeStamp = DateTime.Parse(ev.GetStaticValue("ObnTime")),
                SerialNumber = ev.GetStaticValue("SerialNumber")
            }, async nodeData => await databaseClient.RecoverNodesAsync(nodeData.Cast<PickUpParametersDto>().ToList(), CreateAtModeAfterCreation));
        }

        /// <summary>
        /// Builds deployment DTOs with the same conversions as recovery, but fills the Actual*
        /// fields and calls DeployNodesAsync.
        /// </summary>
        public void OnDeployCompleted()
        {
            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            ProcessCompletedEvent("Laid", ev => new DeploymentParametersDto
            {
                OceanBottomNodeId = Guid.Parse(ev.GetStaticValue("ObnId")),
                ActualX = ev.Location_m.X * 100,
                ActualY = ev.Location_m.Y * 100,
                ActualZ = ev.Location_m.Z * 100,
                TimeStamp = DateTime.Parse(ev.GetStaticValue("ObnTime")),
                SerialNumber = ev.GetStaticValue("SerialNumber"),
            }, async nodeData => await databaseClient.DeployNodesAsync(nodeData.Cast<DeploymentParametersDto>().ToList(), CreateAtModeAfterCreation));
        }

        /// <summary>
        /// Only the RemoveFromSave mode resets node statuses; every other mode goes straight to the
        /// base handler.
        /// </summary>
        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            if (mode != RemoveEvents.RemoveFromSave)
            {
                base.OnRemoved(mode);

                return;
            }

            var databaseClient = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();

            var error = "";
            Task.Run(async () =>
            {
                try
                {
                    // Every node still waiting in either queue gets its status set to "None".
                    await databaseClient.UpdateOBNStatusForNodeByIdAsync("None", ObnsDeploy.Select(o => o.Id).ToList());
                    await databaseClient.UpdateOBNStatusForNodeByIdAsync("None", ObnsRecover.Select(o => o.Id).ToList());
                }
                catch (TimeoutException ex)
                {
                    error = ex.ToString();
                }
            }).GetAwaiter().GetResult();

            if (!string.IsNullOrEmpty(error))
            {
                Alvetro.Utils.EMessageBox.ShowError("Connection to Database timed-out  " + error, "Deploy Nodes");
                // After a timeout the queues are kept and the base removal is skipped.
                return;
            }

            // The queues are cleared only after both status updates have completed without a
            // timeout.
            ObnsDeploy.Clear();
            ObnsRecover.Clear();

            base.OnRemoved(mode);
        }
    }
}
