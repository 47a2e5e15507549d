/*
 * Keeps a vehicle's missions as child nodes in the data model tree, creates new missions from the
 * vessel configuration's mission type or from template files, and offers static entry points that
 * act on the single accepted mission. Initialize must run after a configuration is chosen: it
 * builds a template mission under a separate local vehicle and one template behavior for each
 * concrete type that mission exports. Serialize stores the ID counter, display flags, coordinator
 * and template references. On load it reads the configuration into a fresh object. Nested settings
 * classes build the mission choices shown when a new plan is created, preselecting the type that
 * CreateMission last recorded.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using NaviModel.RovMission;
using NaviModel.ActionItems;
using Newtonsoft.Json;
using System.Xml.Linq;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.MissionTypes;
using Alvetro.Common.BasicStructure;
using NaviModel.WPF;

namespace NaviModel.MissionPlan
{
    public class MissionVehicle : ENMSelectable, IHeaderActions
    {
        /// <summary>
        /// Reads and writes go through templateMissionRef, so after a load this returns whatever
        /// mission the restored reference points to.
        /// </summary>
        public Mission templateMission { get { return templateMissionRef.Target; } set { templateMissionRef.Target = value; } }
        /// <summary>
        /// Holds one instance of each concrete behavior type the template mission exports, each
        /// flagged as a template. Initialize fills it and Serialize restores it.
        /// </summary>
        internal List<MissionBehavior> templateBehaviors = new List<MissionBehavior>();
        public NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations.VesselConfiguration VesselConfiguration = new NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations.VesselConfiguration();
        internal NMReference<Mission> templateMissionRef = new NMReference<Mission>();
        public bool ShowAnnotation = true;
        public eGLLineStyle TrackStyle;
        public bool ShowTransitTrack = true;
        /// <summary>
        /// The value is in centimetres. GetDynamicGrid shows it scaled by 0.01, so the default 1000
        /// appears as 10.
        /// </summary>
        public double NonEditRangeCm = 1000.0;
        /// <summary>
        /// Counter behind getNextid. It is serialized, so IDs keep counting up after a project is
        /// reloaded instead of restarting at 1.
        /// </summary>
        protected int nextID = 1;
        /// <summary>
        /// Target of the Coordinator property, saved under the key "Owner".
        /// </summary>
        protected NMReference<ENMSelectable> _coordinatorRef = new NMReference<ENMSelectable>();

        public MissionVehicle()
        {
          
        }

        /// <summary>
        /// The configuration must be assigned before the templates are built, because both the
        /// mission type and the instrument file name are read from it.
        /// </summary>
        public void Initialize(VesselConfiguration vesselConfiguration)
        {
            VesselConfiguration = vesselConfiguration;
            initializeTemplateBehaviors();
        }

        private void initializeTemplateBehaviors()
        {
            createTemplateBehaviorsForMissionType(VesselConfiguration.MissionType);
        }

        /// <summary>
        /// Creates the template mission and parents it to a local vehicle rather than to this one.
        /// It then expands each export type of that mission into its behavior types and
        /// instantiates every concrete one as a template.
        /// </summary>
        private void createTemplateBehaviorsForMissionType(Type missionType)
        {
            var missionVehicle = new MissionVehicle();
            missionVehicle.VesselConfiguration = VesselConfiguration;
            // The reference is marked as not required in the tree because the mission it targets
            // hangs under the local vehicle, not under this node.
            templateMissionRef.RequiredInTree = false;
            templateMission = (Mission)Activator.CreateInstance(missionType);
            missionVehicle.AddChild(templateMission);
            // When the mission reports no export types, no template behaviors are created.
            if (templateMission.GetExportTypes() == null)
                return;
            List<Type> exportTypes = new List<Type>();
            foreach (var exportType in templateMission.GetExportTypes())
            {
                var missionBehaviorTypes = NaviModel.MissionPlan.BusinessLogic.MissionPlanningUtils.GetTypesOfType(exportType);
                exportTypes.AddRange(missionBehaviorTypes);
            }
            foreach (var type in exportTypes)
            {
                // Abstract classes and interfaces cannot be created by Activator.CreateInstance,
                // so they are skipped.
                if (type.IsAbstract || type.IsInterface)
                    continue;
                createTemplateBehavior(type, templateMission);
            }
        }

        private void createTemplateBehavior(System.Type missionBehaviorType, Mission mission)
        {
            var templateBehavior = (NaviModel.RovMission.MissionBehavior)Activator.CreateInstance(missionBehaviorType);
            mission.AddChild(templateBehavior);
            // InitializeInstruments is only called when the configuration names an instrument
            // file, and it uses the mission's predefined instruments.
            if (VesselConfiguration.InstrumentConfigurationFileName != null)
                templateBehavior.InitializeInstruments(mission.PredefinedInstruments);
            templateBehavior.EModel.IsTemplateBehavior = true;
            templateBehaviors.Add(templateBehavior);
        }

        public int getNextid()
        {
            // Post-increment returns the current value and then advances it. Starting from 1,
            // successive calls give 1, 2, 3.
            return nextID++;
        }

        /// <summary>
        /// This could be a DRS that is running the mission assuming that this has a subscription.
        /// </summary>
        public ENMSelectable Coordinator
        {
            get
            {
                return _coordinatorRef.Target;
            }
            set
            {
                _coordinatorRef.Target = value;
            }
        }

        public static string s_GetTypeName()
        {
            return "Missions";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static void s_onAlvetroMissionControl(ENMSelectable.logWindowParams p)
        {
            MissionControlViewNode.StartMissionControl();
        }

        public override void addToProject()
        {
            EProject p = GlobalSingleton.DataModel.getSelectable<EProject>();
            if (p != null)
            {
                p.AddChild(this);
            }
        }
        public Mission GetAcceptedMission()
        {
            // Picks the first child mission that is both connection-ready and accepted. It returns
            // null when there is none, and the static wrappers below then do nothing.
            return GetChildren<Mission>().FirstOrDefault(o => o.ConnectionReady() && o.IsAccepted());
        }

        public virtual void CreateMission()
        {
            // The name is based on all children, not only missions. With two children the new
            // mission is "Mission 3".
            string missionTemplateFilename = string.Format("Mission {0}", m_Children.Count + 1);
            // When this workspace setting is on, a mission of the fixed type is created instead,
            // and the vessel mode and recent-type steps below are skipped.
            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("ISMOBULA", false))
            {
                CreateMobulaMission(missionTemplateFilename);
                return;
            }
            // Only the vessel with ObjectNo 0 is switched to sequential surveying. If no such
            // vessel exists, the null-conditional call skips the switch.
            var vessel = GlobalSingleton.DataModel.getSelectables<Vessel>().FirstOrDefault(o => o.ObjectNo == 0);
            Mission mission = (Mission)Activator.CreateInstance(VesselConfiguration.MissionType);
            vessel?.SetSurveyingMode(SurveyingMode.Sequential);
            // Records the type name so MissionPlanSettings preselects this type the next time its
            // form opens.
            Recent.setString("MissionVesselType", mission.GetType().Name);

            if (string.IsNullOrEmpty(missionTemplateFilename))
                return;
            mission.EModel.Name = missionTemplateFilename;
            AddChild(mission);
            mission.InitializeMission();
            Refresh(this);
        }

        private void CreateMobulaMission(string name)
        {
            var mission = new NaviModel.MissionPlan.MissionTypes.MobulaMission();
            mission.EModel.Name = name;
            mission.InitializeMission();
            AddChild(mission);
            Refresh(this);
        }

        public override void GetActions(ActionCollection actionCollection)
        {
            base.GetActions(actionCollection);
            // The robot test actions and header actions appear only in test builds or while the
            // test robot is playing.
            if (NaviModel.DataModel.IsTestVersion() || TestRobotForm.playing)
            {
                GetHeaderActions(actionCollection);
                actionCollection.AddSeparator();
                actionCollection.Add("Load Template", LoadTemplate_Robot);
                actionCollection.Add("Remove in view", ClickingDeleteRovCommandInWPFWindow_Robot);
                actionCollection.Add("Edit in view", ClickingEditRovCommandInWPFWindow_Robot);
            }
        }

        public void LoadTemplate_Robot()
        {          
            string fn = EFile.openFileDialog("AlvetroMission (*.EM)|*.EM", GlobalSingleton.DataModel.GetProjectFolder("Missions", true), "Open Mission");
            LoadTemplate(fn);
        }

        /// <summary>
        /// Rewrites the template file in place, replacing each GUID that already exists in the data
        /// model with a new one. It then picks the Mission subtype whose class name equals the XML
        /// root name, deserializes the file into a new instance and adds that instance as a child.
        /// </summary>
        public void LoadTemplate(string fn)
        {
            if (string.IsNullOrEmpty(fn))
                return;
            Type missionType = null;
            XDocument document = null;
            try
            {
                document = XDocument.Load(fn); // XDocument file: Meta-data of Mission.EM
                var guidEs = document?.Descendants("GUID");
                foreach (var guidE in guidEs)
                {
                    var missionWaypointE = guidE.Parent;
                    // The GUID is read from the parent of the GUID element, so the check covers
                    // the object that element belongs to.
                    var guid = SyncRoot.GetElementGuid(missionWaypointE);
                    if (GlobalSingleton.DataModel.GetSelectableByGUID(guid) != null)
                    {
                        var newGuid = Guid.NewGuid();
                        guidE.SetValue(newGuid.ToString());
                        // Every MissionWaypoint element below that object that carries the old
                        // GUID gets the same new value, so links inside the file keep matching.
                        foreach (var missionBehaviorE in missionWaypointE.Descendants("MissionWaypoint"))
                        {
                            XElement guidInWavepointE = missionBehaviorE.Element("GUID");
                            if (guidInWavepointE != null && guidInWavepointE.Value == guid.ToString())
                                guidInWavepointE.SetValue(newGuid.ToString());
                        }
                    }
                }
                // The rewritten GUIDs are saved back to the template file, so the file on disk
                // changes even when loading later stops.
                document.Save(fn);
            }
            catch (Exception e)
            {
                // If XDocument.Load failed, document stays null, rootName becomes empty and the
                // method returns. If only Save failed, loading continues with the document in
                // memory.
                GlobalSingleton.LogError("Couldn't load file " + fn + ". " + e.Message);
            }
            var rootName = document?.Root?.Name.ToString() ?? "";
            if (string.IsNullOrEmpty(rootName))
                return;
            // The root element name must exactly match a Mission subtype's class name, otherwise
            // nothing is loaded.
            missionType = NaviModel.MissionPlan.BusinessLogic.MissionPlanningUtils.GetTypesOfType(typeof(Mission))?.FirstOrDefault(o => o.Name == rootName);
            if (missionType == null)
                return;

            //New Mission Instance
            Mission mission = (Mission)Activator.CreateInstance(missionType);
            var ser = new Alvetro.Common.ESerializer.ESerializer(fn);
            var templateSer = new ExternalFileSerializer(mission.Serialize, mission.SerializeList, mission.GetTypeName);
            //Create a RefManager
            var refmanager = Temp.get("refmanager", false) as RefManager;
            var removeLater = false;
            if (refmanager == null)
            {
                refmanager = new RefManager();
                Temp.set("refmanager", refmanager);
                removeLater = true;
            }
            //Load the serializable object into the new mission
            ser.Load(templateSer, "Mission", GetDataModel());
            if (removeLater)
            {
                Temp.remove("refmanager");
                refmanager.apply();
            }           
            // Unlike CreateMission, the loaded mission is not passed to InitializeMission and
            // Refresh is not called.
            AddChild(mission);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            base.OnContextMenuCommand(nIndex);
            return nIndex;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addIntReadOnly("Next behavior ID", nextID);
            // A factor of 0.01 converts the stored centimetres into the displayed unit.
            dgc.addDoubleWithXYUnit("Non-edit Radius", "NonEditRangeCm", 0.01, "Mission waypoints that fall with in this range from current action waypoint in runline cannot be edited");
            dgc.addCategory("Map View");
            dgc.addBool("Show Transit Track", "ShowTransitTrack");
            dgc.addBool("Show Annotation", "ShowAnnotation");
            dgc.addClass(TrackStyle);
        }

        /// <summary>
        /// The same calls both read and write, keyed by the string names, which differ from some
        /// field names. The third arguments are the defaults used when a key is absent from the
        /// file.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref nextID, "nextID", 1);
            ser.SerializeDouble(ref NonEditRangeCm, "NonEditRange", 1000.0);
            ser.SerializeReference(_coordinatorRef, "Owner");
            ser.SerializeList(ref templateBehaviors, "templateBehaviors");
            ser.SerializeReference(this.templateMissionRef, "templateMission");
            ser.SerializeClass(TrackStyle, "TransitTrack", true);
            ser.SerializeBool(ref ShowTransitTrack, "ShowTransitTrack", true);
            ser.SerializeBool(ref ShowAnnotation, "ShowAnnotation", true);

            if (ser.IsLoading())
            {
                // On load the configuration is read into a new object. The instance that
                // Initialize may have received, which is shared with the template vehicle, is left
                // unchanged.
                VesselConfiguration = new NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations.VesselConfiguration();
            }
            ser.SerializeClass(VesselConfiguration, "VesselConfiguration", false);
        }

        /// <summary>
        /// Api wrapper.
        /// </summary>
        public static bool HasAcceptedMission()
        {
            // Returns false when no manager is returned or the manager has no accepted mission.
            var mm = GlobalSingleton.DataModel.GetManager<MissionVehicle>(false);
            var m = mm?.GetAcceptedMission();
            if (m == null)
                return false;
            return true;
        }

        public static void StartMission()
        {
            // This wrapper and the ones that follow quietly do nothing when there is no manager or
            // no accepted mission.
            MissionVehicle mm = GlobalSingleton.DataModel.GetManager<MissionVehicle>(false);
            Mission m = mm?.GetAcceptedMission();
            m?.StartMission();
        }

        public static void PauseMission()
        {
            MissionVehicle mm = GlobalSingleton.DataModel.GetManager<MissionVehicle>(false);
            Mission m = mm?.GetAcceptedMission();
            m?.PauseMission();
        }

        public static void AbortMission()
        {
            MissionVehicle mm = GlobalSingleton.DataModel.GetManager<MissionVehicle>(false);
            Mission m = mm?.GetAcceptedMission();
            m?.AbortMission();
        }

        public static void AddMissionLineToAcceptedMission()
        {
            MissionVehicle mm = GlobalSingleton.DataModel.GetManager<MissionVehicle>(false);
            Mission m = mm?.GetAcceptedMission();
            m?.AddMissionLine();
        }

        public static void AddWaypointToAcceptedMission()
        {
            MissionVehicle mm = GlobalSingleton.DataModel.GetManager<MissionVehicle>(false);
            Mission m = mm?.GetAcceptedMission();
            m?.AddLoiterOrbit();
        }

        public static void AddMission()
        {
            // This wrapper passes true to GetManager, unlike the other wrappers, and then creates
            // a mission through the overridable CreateMission.
            MissionVehicle mm = GlobalSingleton.DataModel.GetManager<MissionVehicle>(true);
            mm?.CreateMission();
        }

        #region IHeaderActions
        public virtual void GetHeaderActions(ActionCollection ac)
        {
            ac.Add(new ActionItem("Add Mission", NaviModel.DataModel.programFeatures.General, CreateMission, "Add_icon" ));
        }

        public virtual void GetFootActions(ActionCollection actionCollection)
        {
        }

        #endregion

        private string _missionPath;

        public string MissionPath()
        {
            // The path is taken from ExportPath once and cached, and its directory is created if
            // it is missing. Later changes to ExportPath are not seen.
            if(string.IsNullOrEmpty(_missionPath))
            {
                _missionPath = GlobalSingleton.DataModel.ExportPath;
                if (!System.IO.Directory.Exists(_missionPath))
                    System.IO.Directory.CreateDirectory(_missionPath);
            }
            return _missionPath;
        }

        private void ClickingDeleteRovCommandInWPFWindow_Robot()
        {           
            var tvv = GlobalSingleton.DataModel.GetViews().GetChild<TreeViewViewNodeBase>(false);
            if (tvv == null)
                return;
            // Only the first manager group is checked, and only when it is a RovGroupViewModel.
            // ToList copies the collection so that deleting entries does not change the collection
            // being looped over.
            if (tvv.ManagerGroup.First() is RovGroupViewModel rovGroup)
            {
                foreach (var rv in rovGroup.Rovs.ToList())
                {
                    if (rv.ownerRef.Target == this)
                    {
                        rv.DeleteRovCommand.Execute(null);
                    }
                }
            }
        }

        private void ClickingEditRovCommandInWPFWindow_Robot()
        {           
            var tvv = GlobalSingleton.DataModel.GetViews().GetChild<TreeViewViewNodeBase>(false);
            if (tvv == null)
                return;
            if (tvv.ManagerGroup.First() is RovGroupViewModel rovGroup)
            {
                foreach (var rv in rovGroup.Rovs.ToList())
                {
                    if (rv.ownerRef.Target == this)
                    {
                        rv.EditRovCommand.Execute(null);
                    }
                }
            }
        }

        /// <summary>
        /// Offers every concrete Mission subtype, sorted by class name, except the excluded types
        /// listed below. Each choice is a fresh instance.
        /// </summary>
        public class NewMissionPlanSettings : MissionPlanSettings
        {
            protected override List<Mission> GetVesselTypes()
            {
                List<Mission> vesselTypes = new List<Mission>();
                {
                    var missionTypes = NaviModel.MissionPlan.BusinessLogic.MissionPlanningUtils.GetTypesOfType(typeof(Mission)).OrderBy(o => o.Name).ToList();
                    foreach (var missionType in missionTypes)
                    {
                        if (missionType.IsInterface || missionType.IsAbstract || missionType == typeof(ArmadaVessel) || missionType == typeof(Mission) ||
                             missionType == typeof(OceanBottomNodeMission) || missionType == typeof(OceanBottomNodeDeployMission) || missionType == typeof(OceanBottomNodeRecoverMission))
                            continue;
                        Mission v = (Mission)Activator.CreateInstance(missionType);
                        vesselTypes.Add(v);
                    }
                }
                return vesselTypes;
            }
        }

        public class NewSaberToothMissionPlanSettings : MissionPlanSettings
        {
            protected override List<Mission> GetVesselTypes()
            {
                return new List<Mission>() { new SaberTooth() };
            }
        }

        public abstract class MissionPlanSettings : SelroNor.AutoForm.Host
        {
            protected abstract List<Mission> GetVesselTypes();

            public MissionVehicle TempMissionManager = new MissionVehicle();
            public string name = "";
            public List<Mission> Choices = new List<Mission>();
            internal MissionPlanSettings()
            {
                {
                    Choices = GetVesselTypes();

                    foreach (var c in Choices)
                    {
                        // The choices are parented to a temporary vehicle, so they stay out of the
                        // project's vehicles.
                        TempMissionManager.AddChild(c);
                    }
                    var lastMission = Recent.getString("MissionVesselType", "NaviSuitVessel");
                    // Resolves the recorded type name across all loaded assemblies and then finds
                    // the choice of exactly that type. For example, with choices A, B, C and B
                    // recorded, option becomes 1.
                    System.Type mt = AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypesSafe()).Where(typeof(Mission).IsAssignableFrom).FirstOrDefault(o => o.Name == lastMission);
                    Mission mission = Choices.FirstOrDefault(o => o.GetType() == mt);
                    
                    // Falls back to the first choice when the name matches no type or that type is
                    // not among the choices.
                    option = mt == null || mission == null ? 0 : Choices.IndexOf(mission);
                }
            }

            public int option;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.String("Vessel Name", ref name);
                // The radio labels are the choice type names in list order, so option indexes
                // Choices directly.
                v.Radio("Vessel Type", ref option, Choices.Select(o => o.GetType().Name).ToList());
                // The selected mission adds its own type-specific fields below the common ones.
                Choices[option].OnNewMissionSettings(v);
            }
        }

        
    }
}
