using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using static NaviModel.DataModel;
using NaviModel.Event;
using NaviModel.Event.NMEventTablet;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.ManualMission;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.OceanBottomNode;
using NaviModel.ProjectTree;
using static NaviModel.Route;
using NaviModel.UI;
using IxbeLia.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.MissionPlan
{
    /// <summary>
    /// Responsible for handling ocean bottom nodes related missions
    /// Contains a list of mission templates,
    /// Creates a mission from the template
    /// Keeps a list of missions
    /// Upload mission to Rov Coordinator
    /// Handles Edit of Missions
    /// In short a mission manager
    /// </summary>
    public class OceanBottomNodeMissionManager : MissionVehicle
    {
        public int NumberOfNodes
        {
            get
            {
                return _numberOfNodes;
            }
            set
            {
                _numberOfNodes = value;
            }
        }

        //This should always be available, because the OceanBottomNodeMission Manager is always child of an OceanBottomNodeRov
        public OceanBottomNodeRov OceanBottomNodeRov
        {
            get
            {
                return _oceanBottomNodeRovRef.Target;
            }
        }

        public OceanBottomNodeMissionManager()
        {


        }

        public OceanBottomNodeMissionManager(ENMSelectable coordinator)
        {
            // The coordinator is stored both as a general selectable and as a typed ROV; the typed
            // reference is null if another type is passed.
            _coordinatorRef.Target = coordinator;
            _oceanBottomNodeRovRef.Target = coordinator as OceanBottomNodeRov;
            createVesselConfigurationIfNull();
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_oceanBottomNodeRovRef, "Rov");
            // Stored under "NodeCapacity" with 20 as the default, matching the field's initial
            // value.
            ser.SerializeInt(ref _numberOfNodes, "NodeCapacity", 20);
        }

        //Type Name
        //Return full type name. Perhaps always override. You can have same base class to different types
        //Type name is also used when creating items. DataModelTree when adding item for example
        public static string s_GetTypeName()
        {
            return "OceanBottomNodeMissionManager";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }



        public override void GetHeaderActions(ActionCollection ac)
        {
            ac.Add(new ActionItem("Design Mission", programFeatures.General, OnDesignMission, "Add_icon"));
            ac.Add(new ActionItem("Deploy Nodes Mission", programFeatures.General, OnDeployNodesMission, "Add_icon"));
            ac.Add(new ActionItem("Recover Nodes Mission", programFeatures.General, OnRecoverNodesMission, "Add_icon"));
        }

        private void OnRecoverNodesMission()
        {
            SynefenDatabaseClient client = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();
            RovRecoverSabertooth rovRecoverSabertooth = new RovRecoverSabertooth();
            // The count is taken before the new mission is added, so the first recover mission is
            // named "Recover Mission 1"; names can repeat after a mission is removed, while Id
            // comes from getNextid.
            int currentIndex = getChildren<OceanBottomNodeRecoverMission>().ToList().Count;

            int id = getNextid();

            OceanBottomNodeRecoverMission mi = new OceanBottomNodeRecoverMission()
            {
                Id = id.ToString()
            };

            mi.EModel.Name = string.Format("Recover Mission {0}", currentIndex + 1);
            // The mission is added to this manager before InitializeMission runs, so
            // initialization can already reach its parent.
            this.AddChild(mi);
            mi.InitializeMission();
            mi.OnCreateOceanBottomNodeRecoverSurveyMission(rovRecoverSabertooth);

            // add nodes to the final mission nodes
            // checks if there are no registered local nodes and gets nodes from the SyneFen database
            List<OceanBottomNodeDto> nodes = rovRecoverSabertooth.AddNodes(this.OceanBottomNodeRov.OceanBottomNodeVessel.EModel.Name, client);
            if (!nodes.Any())
            {
                return;
            }
            rovRecoverSabertooth.AddNodes(nodes);
        }

        private void OnDeployNodesMission()
        {
            SynefenDatabaseClient client = GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>();

            int currentIndex = getChildren<OceanBottomNodeDeployMission>().ToList().Count;
            int id = getNextid();
            Mission mi = new OceanBottomNodeDeployMission()
            {
                Id = id.ToString()
            };
            mi.EModel.Name = string.Format("Deploy Mission {0}", currentIndex + 1);
            this.AddChild(mi);

            (mi as OceanBottomNodeDeployMission).InitializeMission();

            //Find the survey mission and add it to the design mission.
            RovDeploySabertooth rovDeploySabertooth = new RovDeploySabertooth();
            (mi as OceanBottomNodeDeployMission).OnCreateOceanBottomNodeDeploySurveyMission(rovDeploySabertooth);

            // add nodes to the final mission nodes
            // checks if there are no registered local nodes and gets nodes from the SyneFen database
            List<OceanBottomNodeDto> nodes = rovDeploySabertooth.AddNodes(this.OceanBottomNodeRov.OceanBottomNodeVessel.EModel.Name, client, NumberOfNodes);
            // An empty node list ends here, so the deploy mission stays in the tree with no nodes
            // added.
            if (!nodes.Any())
            {
                return;
            }
            rovDeploySabertooth.AddNodes(nodes);
        }

        private void ConfigureEventCollection(string mission, string eventName, string rovName)
        {
            EventManager manager = GlobalSingleton.DataModel.GetEventManager(true);

            // Any event collection whose name starts with "OceanBottomNode" is reused, so this
            // setup runs only once per event manager.
            EventCollection nodeEvent = manager.getChildren<EventCollection>().FirstOrDefault(o => o.EModel.Name.StartsWith("OceanBottomNode"));
            EventType deployType, recoverType;
            if (nodeEvent == null) //if it is null we need to configure the event
            {
                //Create event configuration and add it to the EventManager
                nodeEvent = new EventCollection();
                nodeEvent.EModel.Name = "OceanBottomNode";
                //add static values
                nodeEvent.AddStaticValue("ObnId", string.Empty);
                nodeEvent.AddStaticValue("RovName", string.Empty);
                nodeEvent.AddStaticValue("ObnTime", string.Empty);
                nodeEvent.AddStaticValue("Heading", string.Empty);
                nodeEvent.AddStaticValue("SerialNumber", string.Empty);
                manager.AddChild(nodeEvent);

                //add event types
                deployType = new ObnEventTypeDeploy("Deploy");
                deployType.m_EventGui.SymbolColor = System.Drawing.Color.FromArgb(0, 114, 143);

                recoverType = new ObnEventTypeRecover("Recover");
                recoverType.m_EventGui.SymbolColor = System.Drawing.Color.FromArgb(0, 114, 143);

                nodeEvent.AddEventType(deployType, true);
                nodeEvent.AddEventType(recoverType, true);

                (nodeEvent as EventCollection).onOpenEventTablet();
                (nodeEvent as EventCollection).onOpenEventWindow();

                //remove the ShortcutGroupViewModel from the eventTablet, if it exists (this is a trick from the ACSU developers to avoid some data duplication)
                ShortcutGroupViewModel sg = nodeEvent.getSelectable<ShortcutGroupViewModel>();
                if (sg != null)
                {
                    sg.m_Parent.RemoveChild(sg, ENMSelectable.RemoveEvents.Remove);
                }
            }
            // The collection is made active on both paths, whether it was just created or already
            // existed.
            EventManager.ActiveChild = nodeEvent;

            //configure EventType
            deployType = nodeEvent.getChildren<EventType>().FirstOrDefault(o => o.EModel.Name.StartsWith("Deploy"));
            if (deployType == null)
            {
                deployType = new ObnEventTypeDeploy("Deploy");

                nodeEvent.AddEventType(deployType, true);

                //refresh the eventTablet
                RefreshEventTablet(nodeEvent);
            }

            //configure EventType
            recoverType = nodeEvent.getChildren<EventType>().FirstOrDefault(o => o.EModel.Name.StartsWith("Recover"));
            if (recoverType == null)
            {
                recoverType = new ObnEventTypeRecover("Recover");

                nodeEvent.AddEventType(recoverType, true);

                //refresh the eventTablet
                RefreshEventTablet(nodeEvent);
            }

            // Any mission value other than "Deploy" configures the recover type.
            if (mission == "Deploy")
            {
                deployType.CreateAtModeAfterCreation = rovName;
            }
            else
            {
                recoverType.CreateAtModeAfterCreation = rovName;
            }

            //configure EventLevel
            EventLevelViewModel el = (nodeEvent as ENMSelectable).getSelectables<EventLevelViewModel>().FirstOrDefault(o => o.Name == eventName);
            if (el != null)
            {
                el.CreateAtModeAfterCreation = rovName; //in this case the parameter is the rov name
            }
        }

        private static void RefreshEventTablet(EventCollection ec)
        {
            // This assumes the collection already holds a tablet node; the tablet is removed and
            // reopened to rebuild its contents.
            var tablet = ec.getChildren<EventTabletNode>().FirstOrDefault();
            ec.RemoveChild(tablet, ENMSelectable.RemoveEvents.Remove);
            ec.onOpenEventTablet();
        }

        public void OnDeployNodesManuallyMission(string rovName)
        {
            string mission = "Deploy";
            // The event collection must be configured first, because the lookup below finds the
            // deploy type by name.
            ConfigureEventCollection(mission, mission, rovName);

            //Add all Ocean Bottom Nodes to the General ENavigator Model
            List<OceanBottomNodeDto> nodes = RovDeploySabertooth.GetIntendedLocations(rovName, GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>(), NumberOfNodes);
            RovDeploySabertooth.StartDeploy(nodes.Select(o => o.Id).ToList());

            // Every step is null-conditional, so a missing collection or type only skips queueing
            // the nodes.
            ObnEventTypeDeploy obnEventTypeDeploy = GlobalSingleton.DataModel.GetEventManager(true)?
                .getChildren<EventCollection>()?
                .FirstOrDefault(o => o.EModel.Name.StartsWith("OceanBottomNode"))?
                .getChildren<ObnEventTypeDeploy>()?
                .FirstOrDefault(o => o.EModel.Name.StartsWith(mission));

            //Add the queue of Ocean Bottom Nodes to the event type for ease of use
            if (obnEventTypeDeploy != null)
            {
                foreach (OceanBottomNodeDto node in nodes)
                {
                    // Nodes are queued in the order returned from the database, one per expected
                    // deploy event.
                    obnEventTypeDeploy.ObnsDeploy.Enqueue(node);
                }
            }
        }

        public void OnRecoverNodesManuallyMission(string rovName)
        {
            string mission = "Recover";
            // The event collection must be configured first, because the lookup below finds the
            // recover type by name.
            ConfigureEventCollection(mission, mission, rovName);

            //Add all Ocean Bottom Nodes to the General ENavigator Model
            List<OceanBottomNodeDto> nodes = RovRecoverSabertooth.GetActualLocations(rovName, GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>(), NumberOfNodes);
            RovRecoverSabertooth.StartRecover(nodes.Select(o => o.Id).ToList());

            ObnEventTypeRecover obnEventTypeRecover = GlobalSingleton.DataModel.GetEventManager(true)?
                .getChildren<EventCollection>()?
                .FirstOrDefault(o => o.EModel.Name.StartsWith("OceanBottomNode"))?
                .getChildren<ObnEventTypeRecover>()?
                .FirstOrDefault(o => o.EModel.Name.StartsWith(mission));

            //Add the queue of Ocean Bottom Nodes to the event type for ease of use
            if (obnEventTypeRecover != null)
            {
                foreach (OceanBottomNodeDto node in nodes)
                {
                    // Nodes are queued in the order returned from the database, one per expected
                    // recover event.
                    obnEventTypeRecover.ObnsRecover.Enqueue(node);
                }
            }
        }

        private void OnDesignMission()
        {
            int id = getNextid();
            Mission mi = new OceanBottomNodeMission()
            {
                Id = id.ToString()
            };
            // The post-increment numbers custom missions 1, 2, 3 and so on. missionNumber is not
            // serialized, so numbering starts again at 1 after reload.
            mi.EModel.Name = $"Custom mission {missionNumber++}";
            this.AddChild(mi);
        }

        /// <summary>
        /// Create the vessel configuration which contains details as to how the xml 
        /// will be sent to the rov coordinator
        /// </summary>
        private void createVesselConfigurationIfNull()
        {
            //Configure a vessel configuration item for the scx design. 
            if (VesselConfiguration == null)
            {
                // These defaults are applied only when no configuration exists, so a loaded or
                // edited configuration is kept.
                VesselConfiguration = new VesselConfiguration()
                {
                    InstrumentConfigurationFileName = "SaberToothV1.xml",
                    IPAddress = "127.0.0.1",
                    Port = 1234,
                    MissionType = typeof(SaberTooth)
                };
            }
        }

        public override void GetFootActions(ActionCollection actionCollection)
        {
        }

        public void SelectStartNode(Vessel v)
        {
            if (v == null)
            {
                return;
            }

            // Does nothing if no database client is selected.
            GlobalSingleton.DataModel.getSelectable<SynefenDatabaseClient>()?.SetCurrentVehicleId(v.Name); //NOTE: hub connection has to be initialized.
        }

        /// <summary>
        /// The vessel argument is not used; the mission always comes from this manager's own ROV.
        /// </summary>
        public void Recover(Vessel v)
        {
            OnRecoverNodesMission();
        }

        public void Deploy(Vessel v)
        {
            OnDeployNodesMission();
        }

        public void Settings()
        {
            RovSettings rovSettings = new RovSettings();
            rovSettings.NodeCapacity = NumberOfNodes;

            // A cancelled dialog keeps the old capacity.
            if (!new AutoForm(rovSettings, "Settings", 300).ShowDialog(GlobalSingleton.MF))
            {
                return;
            }

            NumberOfNodes = rovSettings.NodeCapacity;
        }

        public void Upload(Vessel selectedObject)
        {
            findSelectedMission()?.Upload();
        }


        public void RequestData()
        {
            findSelectedMission()?.OnRequestData();
        }

        internal class RovSettings : AutoForm.Host
        {
            internal int NodeCapacity;
            internal RovSettings() { }
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Int("Node Capacity", ref NodeCapacity);
            }

        }

        /// <summary>
        /// Walks up from the selected item to its enclosing mission. If nothing is selected inside
        /// a mission, the most recently added child mission is used, or null if there are none.
        /// </summary>
        private OceanBottomNodeMission findSelectedMission()
        {
            ENMSelectable s = GlobalSingleton.DataModel.GetSelectedItem();
            // The null check stops the walk at the tree root.
            while (!(s is OceanBottomNodeMission) && s != null)
                s = s.m_Parent as ENMSelectable;
            if (s is OceanBottomNodeMission)
                return (OceanBottomNodeMission)s;
            return getChildren<OceanBottomNodeMission>().LastOrDefault();
        }

        public NMReference<OceanBottomNodeRov> _oceanBottomNodeRovRef = new NMReference<OceanBottomNodeRov>();

        /// <summary>
        /// Defaults to 20 nodes, the same default Serialize uses when no NodeCapacity is stored.
        /// </summary>
        private int _numberOfNodes = 20;//Can be changed in the properties dialog.

        //Mission id
        private int missionNumber = 1;
    }



}
