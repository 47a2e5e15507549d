/*
 * Abstract base for one vehicle's mission in the selectable tree. It polls the vehicle
 * coordinator's mission settings on each timer tick, copies the backend mission state into
 * _missionPlanStates, and marks child behaviors as current, accepted, completed, local or none. It
 * also redraws the affected mission lines. User commands (Start, Send, Pause) set the state to
 * AwaitingAcknowledge, and later ticks replace it with what the backend reports. The same class
 * builds the context menus: behaviors found by reflection, templates, export, abort and clone. It
 * also flattens the uncompleted children into USV actions for the Armada RPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.MissionPlan.MissionItems;
using NaviModel.RovMission;

namespace NaviModel
{
    // This is the mission base for all using mission of all vehicles
    public abstract class Mission : MissionPlan.MissionControlItem
    {
        /// <summary>
        /// Read from the owning MissionVehicle on every access, so it always reflects that
        /// vehicle's current configuration.
        /// </summary>
        public VesselConfiguration vesselConfiguration => this.getParent<MissionVehicle>().VesselConfiguration;

        protected List<RovInstrument> _instruments;
        /// <summary>
        /// Local view of the mission state. Send, Start and Pause write it, and the timer
        /// overwrites it from backend settings. IsEnabled, IsAccepted and IsLocalOrNone read it,
        /// and GetDynamicGrid refers to it by its name string.
        /// </summary>
        protected MissionPlanStates _missionPlanStates;

        protected abstract Mission returnSpecificInstanceOfMyself();

        //This method takes care of upwards injection. Mission will set sub item.id = this.nextId
        public string getNextid()
        {
            // The id counter lives on the parent MissionVehicle, so this mission and the items it
            // creates all draw from that vehicle's one sequence.
            MissionVehicle parent = this.getParent<MissionVehicle>();
            return (parent.getNextid()).ToString();
        }
        #region ESelecatble

        /// <summary>
        /// Order per tick: refresh the coordinator's settings on every 50th tick, raise refresh and
        /// notifications on change, apply the backend state, mark the current action, clean up if
        /// this is not the current mission, then update states and lines only when the current
        /// waypoint changed.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            var exists = base.OnTimer(ticks);

            base.OnTimer(ticks);
            // Throttled to ticks divisible by 50 (0, 50, 100, and so on); every later step in this
            // method still runs on every tick.
            if (ticks % 50 == 0)
            {
                if (MissionCoordinator == null)
                {
                    VehicleMissionStateSettings?.Clear();
                }
                else
                {
                    (MissionCoordinator as IMissionControlCoordinator)?.SetMissionSettings();
                }
            }

            // The named entries "readyState", "Completion" and "CurrentWaypoint" serve as change
            // detectors, so Refresh and the property notification fire only when the tracked value
            // is reported dirty.
            DirtyCheck.DirtyList dirtyCheck = DirtyCheck.getList(this);

            if (dirtyCheck.begin("readyState").add(ConnectionReady()).isDirty())
            {
                Refresh(this);
            }

            if (dirtyCheck.begin("Completion").add(this.Completion).isDirty())
            {
                OnPropertyChanged(nameof(Completion));
            }

            MissionPlan.VehicleMissionSettings settings = VehicleMissionStateSettings;
            // Without settings no backend state is applied, and behaviors keep whatever states
            // they already have.
            if (settings == null)
            {
                return exists;
            }

            MissionPlanStates missionPlanStates = settings.GetMissionState();
            // Runs before CleanupNonCompletedWaypoints, which may then reset the state just
            // applied to None when this is not the backend's current mission.
            ActOnMissionState(missionPlanStates);

            string currentActionIdFromMissionSettings = GetCurrentActionIDFromMissionSettings();
            // Null when the backend id is "-1" or matches no behavior; otherwise that behavior is
            // marked current again on every tick.
            RovMission.MissionBehavior currentMissionAction = SetCurrentActionWaypoint(currentActionIdFromMissionSettings);

            CleanupNonCompletedWaypoints();

            // UpdateWaypointStatesFromBackendSettings and UpdateLinePolylines run only on the tick
            // where the current id or the completed count changes.
            if (CurrentIsDirty(dirtyCheck))
            {
                UpdateWaypointStatesFromBackendSettings(currentMissionAction);
                UpdateLinePolylines();
            }

            return exists;


        }

        /// <summary>
        /// Folds the current action id and the number of completed behaviors on that action's
        /// MissionLine into one hash. For example, with current id "7" and 3 completed siblings,
        /// finishing a fourth sibling changes the count to 4 and marks the entry dirty although the
        /// id is unchanged. When the current action is not on a MissionLine, the count stays 0.
        /// </summary>
        private bool CurrentIsDirty(DirtyCheck.DirtyList dirtyCheck)
        {
            string currentActionIdFromMissionSettings = GetCurrentActionIDFromMissionSettings();
            RovMission.MissionBehavior currentMissionAction = GetMissionWaypoint(currentActionIdFromMissionSettings);
            List<RovMission.MissionBehavior> missionWaypoints = new List<RovMission.MissionBehavior>();
            if (currentMissionAction != null && currentMissionAction.m_Parent is MissionPlan.MissionItems.MissionLine line)
            {
                missionWaypoints = line.getSelectables<RovMission.MissionBehavior>()
                    .Where(o => o.IsCompleted())
                    .ToList();
            }

            Hash varResp = default(Hash);
            varResp.add(currentActionIdFromMissionSettings);
            varResp.add(missionWaypoints.Count);
            return dirtyCheck.begin("CurrentWaypoint").add(varResp.val).isDirty();
        }


        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The State enum entry names the _missionPlanStates field by string, so that string
            // must match the field's name.
            dgc.addCategory("External");
            dgc.addStringReadOnly("Vessel Type", GetType().Name).setReadOnly(true);
            ((dynamicEntry)dgc.addEnum("State", "_missionPlanStates", "")).setReadOnly(true);
            DisplayMissionDetails(dgc);
        }

        /// <summary>
        /// Collects every child behavior's points into one list for the length and sums their
        /// times. Children returning null points are skipped for length but still add their time;
        /// for example, times of 120 and 45 show as a total of 165 seconds.
        /// </summary>
        private void DisplayMissionDetails(dynamicGridContent dgc)
        {
            List<EVector3D> waypoints = new List<EVector3D>();
            List<double> times = new List<double>();
            foreach (RovMission.MissionBehavior item in this.getChildren<RovMission.MissionBehavior>())
            {
                List<EVector3D> points = item.GetPoints_m();
                if (points != null)
                    waypoints.AddRange(points);

                double time = item.GetTime();
                times.Add(time);
            }
            var length_m = Geometry.calculateLength(waypoints, false);
            double totalTime = times.Sum();
            dgc.addCategory("Mission Details");
            dgc.addStringReadOnly("Time", EUtil.Format(totalTime) + "s");
            dgc.addStringReadOnly("Length", EUtil.FormatWithXYUnit(length_m));
        }




        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            string id = Id;
            if (ser.IsLoading())
                Id = id;
        }

        #endregion ESelecatble

        public void SaveTemplate()
        {
            // The dialog opens in the project's Missions folder and saves with the .EM filter.
            String fileName = EFile.saveFileDialog("AlvetroMission (*.EM)|*.EM", GlobalSingleton.DataModel.GetProjectFolder("Missions"), "alvetroMission");
            // A new RefManager is stored in Temp under "refmanager" before the save;
            // onCloneMission sets the same key, so each operation starts from a fresh one.
            RefManager refs = new RefManager();
            Temp.set("refmanager", refs);
            var fileSerializer = new ESerializer(fileName);
            var targetSerializer = new ExternalFileSerializer(Serialize, SerializeList, this.GetTypeName);

            fileSerializer.Save(targetSerializer, GetTypeName());
        }

        /// <summary>
        /// Clones by round-tripping this mission through an in-memory serializer with GUIDs
        /// ignored. The stream is rewound to position 0 so Load reads from the start. The clone's
        /// own fresh Id is saved before Load and restored afterwards because Load overwrites it.
        /// The copy is renamed, for example "Survey A" becomes "Survey A - Clone", and is added
        /// under the same parent. The type needs a parameterless constructor, or
        /// Activator.CreateInstance throws.
        /// </summary>
        protected void onCloneMission()
        {
            RefManager refs = new RefManager();
            Temp.set("refmanager", refs);
            MemoryStream ms = new MemoryStream();
            ESerializer ser = new ESerializer(ms);
            ser._ignoreGUID = true;
            ser.Save(this, "M");
            ms.Position = 0;
            Mission clone = (Mission)Activator.CreateInstance(GetType()); // Only works if the mission have an empty constructor
            String stringID = clone.Id;
            ser.Load(clone, "M", new SimpleObjectFactory());
            clone.Id = stringID;
            clone.EModel.Name = this.EModel.Name + " - Clone";
            this.m_Parent.AddChild(clone);
            Temp.remove("refmanager");
        }


        /// <summary>
        /// Null when there is no coordinator, when the coordinator is not an
        /// IMissionControlCoordinator, or when it returns no settings.
        /// </summary>
        public MissionPlan.VehicleMissionSettings VehicleMissionStateSettings
        {
            get
            {
                MissionPlan.VehicleMissionSettings missionStateSettings =
                    (MissionCoordinator as IMissionControlCoordinator)?.GetMissionSettings();
                if (missionStateSettings == null)
                    return null;
                return missionStateSettings;
            }
        }

        /// <summary>
        /// Stored on the parent vehicle, so every mission under one MissionVehicle shares the same
        /// coordinator. The getter tolerates a missing parent; the setter does not.
        /// </summary>
        public ENMSelectable MissionCoordinator
        {
            get
            {
                return getParent<MissionVehicle>()?.Coordinator;
            }
            set
            {
                getParent<MissionVehicle>().Coordinator = value;
            }
        }

        public bool HasSettings => VehicleMissionStateSettings != null;

        /// <summary>
        /// Average completion of the Line
        /// </summary>
        public double Completion => GetCompletionProgress(this);


        protected IMissionControlCoordinator MissionsCoordinator => MissionCoordinator as IMissionControlCoordinator;

        /// <summary>
        /// Subclasses return true to show the Export entry in GetActions and to add
        /// IArmadaOiBehavior to the type lists scanned for menus.
        /// </summary>
        protected virtual bool IsArmada => false;
        public virtual List<RovMission.RovInstrument> PredefinedInstruments => new List<RovMission.RovInstrument>();

        /// <summary>
        /// The id is drawn from the vehicle before SetInstruments runs; the base SetInstruments
        /// does nothing.
        /// </summary>
        public void InitializeMission()
        {
            Id = getNextid();
            SetInstruments();
        }

        public virtual void SetInstruments()
        {

        }


        public virtual void DoExtraCommandsOnStartSurveying(Vessel vessel)
        {

        }

        /// <summary>
        /// Base missions offer every type that implements IAlvetroRovBehavior. Subclasses can
        /// widen or replace this list.
        /// </summary>
        public virtual List<Type> GetExportTypes()
        {
            // GetMenu and GetEditTemplate_Robot expand each listed type through
            // MissionPlanningUtils.GetTypesOfType. Only concrete results that expose a GetMenuName
            // returning a non-empty string become menu entries.
            List<Type> export = new List<Type> { typeof(MissionPlan.Behaviors.IAlvetroRovBehavior) };

            return export;
        }

        /// <summary>
        /// Adds the item to the mission and shows the settings dialog of the mission item.
        /// </summary>
        protected virtual void AddMissionItem(MissionControlItem item, bool showSettings = true)
        {
            //The mission items of each vehicle might need different defaults (If a template for default behaviors exist, apply that template behavior)
            item = applyTemplateBehavior(item);
            // The template is applied before AddChild, so the item enters the tree already holding
            // the template values; it is then optionally shown for settings and finally selected.
            AddChild(item);
            if (showSettings)
            {
                item.showSettings();
            }
            item.Select(item);
        }

        /// <summary>
        /// Looks up a template whose runtime type is exactly the item's type; subclasses do not
        /// match. The deep copy also overwrites the item's EModel Guid, so that Guid is restored
        /// afterwards. A fresh MCI_id is then drawn from the vehicle, and IsTemplateBehavior is
        /// cleared so the copy is treated as an ordinary behavior. When a template exists, the
        /// item's EModel must be a MissionBehaviorModel, or the explicit cast throws
        /// InvalidCastException.
        /// </summary>
        MissionControlItem applyTemplateBehavior(MissionControlItem item)
        {
            dynamic template = getParent<MissionVehicle>().templateBehaviors.FirstOrDefault(mb => mb.GetType() == item.GetType());
            if (template != null)
            {
                Guid tempId = item.EModel.Id;
                MissionPlanningUtils.DeepCopyESerializable(template, item, "TemplateBehavior");

                item.EModel.Id = tempId;
                item.EModel.MCI_id = getNextid(); // Override the mission control item id each time a template behavior has been applied

                ((NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.MissionBehaviorModel)item.EModel).IsTemplateBehavior = false;
            }
            return item;
        }

        /// <summary>
        /// Completed children are skipped. fromId is passed by ref through each remaining child in
        /// order, so every child sees the value left by the one before; a child returning null
        /// contributes nothing.
        /// </summary>
        public override List<ArmadaProtocol.UsvAction> GetUSVActions(ref string fromId)
        {
            List<ArmadaProtocol.UsvAction> usvActions = new List<ArmadaProtocol.UsvAction>();
            foreach (MissionControlItem item in this.GetChildren<MissionControlItem>())
            {
                if (!item.IsCompleted())
                {
                    List<ArmadaProtocol.UsvAction> actions = item?.GetUSVActions(ref fromId) ?? new List<ArmadaProtocol.UsvAction>();
                    usvActions.AddRange(actions);
                }
            }
            return usvActions;
        }


        public override bool IsWarning() { return false; }


        public override bool IsEnabled()
        {
            // Combined with IsAccepted this means: enabled in every state except
            // AwaitingAcknowledge, Aborted and Denied; None is let back in here explicitly.
            return IsAccepted() || _missionPlanStates == MissionPlanStates.Started || _missionPlanStates == MissionPlanStates.None;
        }


        public override bool IsDisabled()
        {
            return false;
        }

        public override bool IsLocalOrNone()
        {
            // True if any direct child reports local-or-none, or if this mission is None or
            // Denied; a null child list counts as no local children.
            bool anyLocal = this.GetChildren<MissionControlItem>()?.Any(o => o.IsLocalOrNone()) ?? false;
            return anyLocal || _missionPlanStates == MissionPlanStates.None || _missionPlanStates == MissionPlanStates.Denied;
        }

        public override bool IsAccepted()
        {
            // Any state outside None, AwaitingAcknowledge, Aborted and Denied counts as accepted,
            // for example Started, Paused, Accepted and AwaitingConnection.
            bool acceptedState = _missionPlanStates != MissionPlanStates.None && _missionPlanStates != MissionPlanStates.AwaitingAcknowledge && _missionPlanStates != MissionPlanStates.Aborted && _missionPlanStates != MissionPlanStates.Denied;
            return acceptedState;
        }

        /// <summary>
        /// Plain average over the direct children that implement IMissionItem; for example,
        /// progress values of 1.0, 0.5 and 0 give 0.5. The empty case returns 0 because LINQ
        /// Average throws InvalidOperationException on an empty sequence.
        /// </summary>
        public static double GetCompletionProgress(ENMSelectable source)
        {
            List<IMissionItem> items = source.GetChildren<ENMSelectable>().OfType<IMissionItem>().ToList();
            if (items.Any() == false)
            {
                return 0;
            }

            return items.Average(o => o.GetCompletionProgress());
        }

        #region Mission Tools

        public void AddMissionLine()
        {
            // A null selection leaves the mission unchanged; otherwise each chosen line becomes
            // its own MissionLine, and Refresh runs once after all are added.
            List<EDigitizedLine> lines = GlobalSingleton.DataModel.getSelectablesFromUser<EDigitizedLine>("New Mission Runlines");
            if (lines == null)
            {
                return;
            }
            foreach (EDigitizedLine line in lines)
            {
                AddLine(line);
            }
            Refresh(this);
        }

        //This is only used in/for the editor, when actions are wiped out of the database.
        public void AddMissionAction()
        {
            // Follows the same steps as AddMissionLine: pick digitized lines, add one MissionLine
            // per line, then refresh once.
            List<EDigitizedLine> lines = GlobalSingleton.DataModel.getSelectablesFromUser<EDigitizedLine>("New Mission Runlines");
            if (lines == null)
            {
                return;
            }
            foreach (EDigitizedLine line in lines)
            {
                AddLine(line);
            }
            Refresh(this);
        }

        private void AddLine(EDigitizedLine line)
        {
            MissionLine targetLine = new MissionLine();
            targetLine.EModel.Name = $"Mission Line {getSelectables<MissionLine>().Count + 1}";
            AddMissionItem(targetLine);

            targetLine.AddActions(line);
        }

        public void AddLoiterOrbit()
        {
            AddWaypoint();
            Refresh(this);
        }

        private void AddWaypoint()
        {
            // The id comes from this mission, which takes it from its vehicle.
            MissionWaypoint wp = new MissionWaypoint(getNextid());
            // Numbered in the same way, from the count of MissionWaypoints already present.
            wp.EModel.Name = $"Mission Waypoint {getSelectables<MissionWaypoint>().ToList().Count + 1}";
            AddMissionItem(wp);
        }

        #endregion

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            GetFootActions(ac);
            GetHeaderActions(ac);

            ac.AddSeparator();

            ac.Add("Save Template", SaveTemplate);
            ac.AddSeparator();
            ac.Add("Export Geojson", DataModel.programFeatures.General, ExportGeoJson);
            // The lambda receives this mission, so the whole mission is exported; it is shown only
            // when IsArmada is true.
            ac.Add("Export", () => OnExport(this), "Export_darktheme_32").SetVisible(IsArmada);

            ac.AddSeparator();

            ac.Add("Clone mission", onCloneMission);

        }

        public override void GetHeaderActions(ActionCollection actionCollection)
        {
            var addMenu = new ActionCollection("Add");
            GetMenu(addMenu);
            actionCollection.Add(addMenu);

            GetUploadAction(this, actionCollection);

            // The "Edit template" submenu appears only in a test version or while TestRobotForm is
            // playing.
            if (IsDebugOrRobotTest())
            {
                var editTemplate = new ActionCollection("Edit template");
                GetEditTemplate_Robot(editTemplate);
                actionCollection.Add(editTemplate);
            }
        }

        #region Mission tool actions

        /// <summary>
        /// The mission is the selectable itself or its nearest Mission ancestor; with neither,
        /// nothing is added. The selectable is passed on, so the export targets it rather than
        /// always the whole mission.
        /// </summary>
        public static void GetUploadAction(ENMSelectable sel, ActionCollection ac)
        {
            // Try to find the mission so we can add our actions
            var mission = ((sel as Mission) ?? sel?.getParent<Mission>());
            if (mission == null)
                return;
            mission.GetUploadActions(sel, ac);
        }

        protected virtual void GetUploadActions(ENMSelectable sel, ActionCollection ac)
        {
            string iconName = "";
            string ecmacroName = "Export";
            ac.Add(ecmacroName, () => OnExport(sel), iconName).SetVisible(true);
        }

        /// <summary>
        /// Gathers concrete types from GetExportTypes and sorts them by type name. Each type needs
        /// a public static parameterless GetMenuName, invoked here by reflection; a type without
        /// one, or returning null or an empty string, gets no entry. Each entry creates a new
        /// instance through its parameterless constructor, and its second action opens that type's
        /// template. Each lambda captures its own t because foreach variables are fresh per
        /// iteration.
        /// </summary>
        public void GetMenu(ActionCollection ae)
        {
            List<Type> menuTypes = new List<Type>();
            foreach (Type t in GetExportTypes())
            {
                List<Type> list = MissionPlanningUtils.GetTypesOfType(t);
                menuTypes.AddRange(list);
            }
            //Manually add Armada behavior for now
            if (IsArmada)
                menuTypes.Add(typeof(MissionPlan.Behaviors.IArmadaOiBehavior));

            if (menuTypes.Count == 0)
                return;

            menuTypes = menuTypes.OrderBy(o => o.Name).ToList(); ;
            foreach (Type t in menuTypes)
            {
                if (t.IsInterface || t.IsAbstract)
                    continue;

                object resObj = t.GetMethod("GetMenuName")?.Invoke(null, null);
                string menuName = resObj as string ?? "";

                if (!string.IsNullOrEmpty(menuName))
                {
                    ae.Add(menuName, () => AddBehaviorAction(Activator.CreateInstance(t)),
                        () => openTemplateMenu(t), "Add_icon");
                }
            }
        }

        /// <summary>
        /// Expects the vehicle to hold a template of exactly type t. The template is serialized
        /// into memory before the form is shown, so the cancel handler receives its state from
        /// before editing.
        /// </summary>
        void openTemplateMenu(Type t)
        {
            var behavior = getParent<MissionVehicle>().templateBehaviors.FirstOrDefault(mb => mb.GetType() == t);

            AutoForm af = new AutoForm(behavior, $"Template settings: {behavior.GetName()}", 300, false, null, null, 600);
            MemoryStream ms = new MemoryStream();
            ESerializer ser = new ESerializer(ms);
            ser.Save(behavior, "M");
            ms.Position = 0;
            af.Show(GlobalSingleton.MF,
                OnOkClicked, host => OnCancelClicked(host, ser));


        }


        /// <summary>
        /// Adds a behavior action to the last behavior
        /// </summary>
        protected void AddBehaviorAction<T>(T behaviorAction)
        {

            // The last behavior is read before the new item is added, so the item is never linked
            // to itself; the base AddEvent does nothing. An object that is both a
            // MissionControlItem and an IChangeableRoute goes through both blocks, and an object
            // that is neither is ignored.
            if (behaviorAction is MissionControlItem missionControlItem)
            {
                var lastBehavior = getChildren<RovMission.MissionBehavior>()?.LastOrDefault();
                AddMissionItem(missionControlItem);
                if (lastBehavior != null)
                {
                    AddEvent(lastBehavior, missionControlItem);
                }
            }

            if (behaviorAction is MissionPlan.GeoFenceManagement.IChangeableRoute changeableRoute)
            {
                // The MissionPlan manager is notified only when the data model has one.
                var missionPlan = GlobalSingleton.DataModel.GetManager<MissionPlan.MissionPlan>();
                missionPlan?.NewChangeableRouteCreated(changeableRoute);
            }
        }


        protected virtual void AddEvent(MissionControlItem lastBehavior, MissionControlItem currentBehavior)
        {
        }

        #endregion Mission tool actions

        #region Toolbar Actions

        public override void GetFootActions(ActionCollection ac)
        {
            ac.Add("Abort Mission", DataModel.programFeatures.General, AbortMission).SetEnabled(true);
        }

        /// <summary>
        /// Default exporter for the selectable; subclasses override this to change the export
        /// format.
        /// </summary>
        public virtual IMissionPlanExport GetExport(ENMSelectable s)
        {
            return new MissionPlanExportAlvetroRov(s);
        }

        public static IMissionPlanExport GetMissionPlanExport(ENMSelectable sel)
        {
            // Uses the same lookup as GetUploadAction and returns null when the selectable has no
            // Mission.
            var mission = ((sel as Mission) ?? sel?.getParent<Mission>());
            if (mission == null)
                return null;
            return mission.GetExport(sel);
        }

        public static void OnExport(ENMSelectable sel)
        {
            GetMissionPlanExport(sel)?.OnExport();
        }

        public virtual void PauseMission()
        {
            // Does nothing unless the backend settings report DPCReady.
            if (!ConnectionReady())
                return;
            if (MissionsCoordinator == null)
            {
                EMessageBox.ShowError("No Connection Found", @"Error Starting Mission");
                return;
            }

            MissionsCoordinator.PauseMission();
            // Set after the request is sent; the timer later replaces it with the state the
            // backend reports.
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
        }

        public virtual void SendMission()
        {
            if (!ConnectionReady())
                return;
            if (MissionsCoordinator == null)
            {
                EMessageBox.ShowError("No Connection Found", @"Error Starting Mission");
                return;
            }
            // Unlike in PauseMission, the state is set before the coordinator is called.
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;
            MissionsCoordinator.SendMission(this);
        }

        public virtual void AbortMission()
        {
            Abort();
        }

        private void Abort()
        {
            // The abort goes through this mission's exporter rather than the coordinator.
            Mission.GetMissionPlanExport(this).Abort();
        }

        /// <summary>
        /// Writes a file holding a single empty line to the chosen path. A null writer ends the
        /// method, and the success message appears only when a file name was returned.
        /// </summary>
        public static void AbortWithEmptyFile(string[] filters, string recentKey)
        {
            string fileName = EFile.saveFileDialog(string.Join("|", filters), null, recentKey, "upload");

            StreamWriter sw = EFile.writeFile(fileName);
            if (sw == null)
                return;

            sw.WriteLine("");
            sw.Close();
            if (!string.IsNullOrEmpty(fileName))
                EUtil.showFileReadyMessage(fileName, "Abort Successful");
        }


        public virtual void StartMission()
        {
            // Unlike PauseMission and SendMission, this does not check ConnectionReady.
            if (MissionsCoordinator == null)
            {
                EMessageBox.ShowError("No Connection Found", @"Error Starting Mission");
                return;
            }

            MissionsCoordinator.StartMission(this);
            _missionPlanStates = MissionPlanStates.AwaitingAcknowledge;

        }

        /// <summary>
        /// Runs on every tick while the backend reports Aborted, resetting all behaviors'
        /// completion and returning the mission to None.
        /// </summary>
        private void OnAbortAccepted()
        {
            foreach (RovMission.MissionBehavior wp in getSelectables<RovMission.MissionBehavior>())
            {
                wp.ResetCompletionStatus();
            }

            this._missionPlanStates = MissionPlanStates.None;
        }


        private void UpdateLinePolylines()
        {
            foreach (MissionLine line in getSelectables<MissionLine>())
            {
                line.OnStateChangeEditControlPoints();
            }
        }

        /// <summary>
        /// Earlier actions are completed first, then accepted or local states are set. If the
        /// current id is "-1", which is also what GetCurrentActionIDFromMissionSettings returns
        /// without settings, the behavior still flagged current is marked completed.
        /// </summary>
        private void UpdateWaypointStatesFromBackendSettings(RovMission.MissionBehavior currentAction)
        {
            MarkAllPreviousActionWaypointsCompleted(currentAction);
            MarkWaypointsAcceptedOrLocal();

            // Mark the last waypoint as completed
            if (GetCurrentActionIDFromMissionSettings() != "-1")
                return;

            MarkLastWaypointAsCompleted();
        }

        private void MarkWaypointsAcceptedOrLocal()
        {
            var missionStateSettings = VehicleMissionStateSettings;
            if (missionStateSettings == null)
                return;

            // Make sure the current waypoints states are correct
            var waypoints = getSelectables<RovMission.MissionBehavior>().Where(o => o.CanBeEdited()).ToList();
            foreach (var wp in waypoints)
            {
                var foundId = missionStateSettings.GetWaypointIds().IndexOf(wp.Id.ToString());
                bool foundIndex = foundId >= 0;
                if (wp.CanBeEdited() && foundIndex)
                {
                    wp.SetAccepted();
                }
                else if (!foundIndex)
                {
                    wp.SetLocal();
                }
            }
        }

        /// <summary>
        /// Mark not completed waypoints as non visited / anything but completed.
        /// </summary>
        private void CleanupNonCompletedWaypoints()
        {
            // The backend's current mission is left untouched.
            if (IsCurrentMission())
                return;

            // Denied persists, while every other state falls back to None. For a mission that is
            // not current, this also replaces AwaitingAcknowledge on the next tick.
            if (_missionPlanStates != MissionPlanStates.Denied)
                _missionPlanStates = MissionPlanStates.None;

            var notCompltedWaypoints = getSelectables<RovMission.MissionBehavior>().Where(o => !o.IsCompleted()).ToList();

            List<MissionLine> linesToUpdate = new List<MissionLine>();
            // Uncompleted behaviors not already None become None; completed ones keep their state.
            // Each parent MissionLine is collected once so it is redrawn only once.
            foreach (var missionWaypoint in notCompltedWaypoints.Where(missionWaypoint => missionWaypoint.CurrentActionState != MissionPlan.ActionState.None).ToList())
            {
                missionWaypoint.SetNone();
                if (missionWaypoint.m_Parent is MissionLine line && !linesToUpdate.Contains(line))
                {
                    linesToUpdate.Add(line);
                }
            }

            if (!linesToUpdate.Any())
                return;

            foreach (var line in linesToUpdate)
            {
                line.OnStateChangeEditControlPoints();
            }
        }

        private void ActOnMissionState(MissionPlanStates missionPlanStates)
        {
            // AwaitingAcknowledge, Paused and AwaitingConnection keep the local state unchanged,
            // and any unlisted enum value throws.
            switch (missionPlanStates)
            {
                case MissionPlanStates.Started:
                    OnStarted();
                    break;

                case MissionPlanStates.None:
                    this.OnNone();
                    break;

                case MissionPlanStates.Aborted:
                    OnAbortAccepted();
                    break;

                case MissionPlanStates.Accepted:
                    OnAccepted();
                    break;
                case MissionPlanStates.Denied:
                    _missionPlanStates = MissionPlanStates.Denied;
                    break;

                case MissionPlanStates.AwaitingAcknowledge:
                case MissionPlanStates.Paused:
                case MissionPlanStates.AwaitingConnection:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnNone()
        {
            // Affects only MissionWaypoint items, and only the first one flagged current.
            this.getSelectables<MissionWaypoint>().FirstOrDefault(o => o.CurrentActionState == MissionPlan.ActionState.Current)?.SetNone();
        }

        private void OnStarted()
        {
            this._missionPlanStates = MissionPlanStates.Started;
        }

        private void MarkAllPreviousActionWaypointsCompleted(RovMission.MissionBehavior currentAction)
        {
            // Position in the flattened behavior list. A null or missing current action gives -1,
            // so the loop does not run. An earlier behavior is completed only if it is current or
            // Accepted and all of its own nested behaviors are completed; a behavior with no
            // nested behaviors passes. For example, with [A, B, C] and C current, only A and B are
            // checked.
            var missionWaypoints = getSelectables<RovMission.MissionBehavior>();
            int endIndex = missionWaypoints.IndexOf(currentAction);

            for (int i = 0; i < endIndex && i < missionWaypoints.Count; i++)
            {
                RovMission.MissionBehavior missionWaypoint = missionWaypoints[i];
                if (!missionWaypoint.IsCurrent() && missionWaypoint.CurrentActionState != MissionPlan.ActionState.Accepted)
                    continue;
                if (!missionWaypoint.getSelectables<RovMission.MissionBehavior>().All(o => o != null && o.IsCompleted()))
                    continue;

                missionWaypoint?.SetCompleted();
            }
        }

        private RovMission.MissionBehavior SetCurrentActionWaypoint(string g)
        {
            RovMission.MissionBehavior currentActionWaypoint = GetMissionWaypoint(g);
            currentActionWaypoint?.SetCurrent();
            return currentActionWaypoint;
        }

        protected RovMission.MissionBehavior GetMissionWaypoint(string g)
        {
            // The first behavior whose Id equals the given string; "-1" or an unknown id gives
            // null.
            var currentMissionAction = this.getSelectables<RovMission.MissionBehavior>().FirstOrDefault(o => o.Id == (g));
            return currentMissionAction;
        }

        private void MarkLastWaypointAsCompleted()
        {
            // Mark the last waypoint as completed
            var retval = this.getSelectables<RovMission.MissionBehavior>().FirstOrDefault(o => o.IsCurrent());

            if (retval != null)
            {
                retval?.SetCompleted();
            }
        }

        private void OnAccepted()
        {
            // Waypoints are set to accepted whenever the local state is not already Accepted. A
            // Started mission keeps Started after that, so Refresh runs only when the state
            // actually becomes Accepted.
            if (_missionPlanStates != MissionPlanStates.Accepted)
            {
                SetActionWaypointsToAccepted();
            }

            if (this._missionPlanStates == MissionPlanStates.Started)
                return;
            _missionPlanStates = MissionPlanStates.Accepted;
            Refresh(this);

        }

        /// <summary>
        /// True if the current mission (only one works at a time), false if not.
        /// </summary>
        /// <returns></returns>
        private bool IsCurrentMission()
        {
            // Without settings no mission counts as current, so CleanupNonCompletedWaypoints
            // resets this one.
            var missionStateSettings = VehicleMissionStateSettings;
            if (missionStateSettings == null)
                return false;
            return Id == missionStateSettings.GetCurrentMissionID();
        }

        /// <summary>
        /// Runs in three passes over the editable behaviors. The first pass pairs each backend id
        /// with the first behavior whose Id occurs inside it. The second pass sets the final state
        /// by exact match, accepted or None, so a behavior accepted only in the first pass ends as
        /// None. The third pass groups by parent and passes each group to its MissionLine.
        /// </summary>
        private void SetActionWaypointsToAccepted()
        {
            var missionStateSettings = VehicleMissionStateSettings;
            if (missionStateSettings == null)
                return;
            var waypoints = getSelectables<RovMission.MissionBehavior>().Where(o => o.CanBeEdited()).ToList();
            List<string> levels = missionStateSettings.GetWaypointIds();

            foreach (string id in levels)
            {

                if (id != null)
                {
                    var objLast = waypoints.FirstOrDefault(o => id.Contains(o.Id));
                    if (objLast != null && objLast.CanBeEdited())
                        objLast.SetAccepted();
                }

            }

            foreach (RovMission.MissionBehavior item in waypoints)
            {

                bool contains = levels.IndexOf(item.Id.ToString()) >= 0;
                if (item.CanBeEdited() && contains)
                {
                    item.SetAccepted();
                }
                else
                {
                    item.SetNone();
                }
            }

            // Queried afresh after the state changes above, so CanBeEdited is evaluated on the
            // updated states.
            List<IGrouping<ESelectable, RovMission.MissionBehavior>> waypointGroups =
                getSelectables<RovMission.MissionBehavior>().Where(o => o.CanBeEdited()).GroupBy(o => o.m_Parent).ToList();
            foreach (var wpGroup in waypointGroups)
            {
                if (wpGroup.Key is MissionPlan.MissionItems.MissionLine line)
                {
                    List<RovMission.MissionBehavior> wpInGroup = wpGroup.ToList();
                    line.UpdateControlPointsOnAccepted(wpInGroup);
                }
            }
        }

        #endregion Toolbar Actions

        private EVector3D GetVesselPosition_cm()
        {
            // Takes connection object number 0 and falls back to the origin when there is no
            // connection node or object.
            EVector3D position =
                 (GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>())
                 ?.getSelectables<NaviModel.NaviPac.NaviPacConnectionObject>()
                 .FirstOrDefault(o => o.ObjectNo == 0)
                 ?.GetCenterPositionENZ_cm();

            if (position == null)
            {
                position = new EVector3D(0, 0, 0);
            }

            return position;
        }

        protected string GetCurrentActionIDFromMissionSettings()
        {
            MissionPlan.VehicleMissionSettings missionStateSettings = VehicleMissionStateSettings;
            if (missionStateSettings == null)
            {
                // "-1" is the id meaning no current action, used throughout the waypoint updates.
                return "-1";
            }

            var retval = missionStateSettings.GetCurrentWaypointID();
            return retval;
        }

        //Communication - Armada


        public ArmadaProtocol.UsvActionList PrepareMissionForRPC()
        {
            // fromId starts at "-1" and passes through GetUSVActions; the value it ends with
            // becomes FromIDForUpdate.
            string id = "-1";
            var usvActions = GetUSVActions(ref id);
            ArmadaProtocol.UsvActionList missionUsvActions = new ArmadaProtocol.UsvActionList() { Id = Id };
            missionUsvActions.UsvActions.Add(usvActions.ToArray());
            missionUsvActions.FromIDForUpdate = id.ToString();
            return missionUsvActions;
        }


        public void ExportGeoJson()
        {
            MissionPlanExportGeoJSON x = new MissionPlanExportGeoJSON(this);
            x.OnExport();
        }

        public bool ConnectionReady()
        {
            // False whenever there are no settings, so a mission without a coordinator is never
            // ready.
            return VehicleMissionStateSettings?.DPCReady() ?? false;
        }

        internal void SendStartOfLine(string name)
        {
            // Only an ArmadaOnlineConnection coordinator is told about run lines; any other
            // coordinator is ignored.
            if (MissionCoordinator is ArmadaOnlineConnection aoc)
            {
                aoc.SendStartRunline(name);
            }
        }

        internal void SendEndOfLine(string name)
        {
            if (MissionCoordinator is ArmadaOnlineConnection aoc)
            {
                aoc.SendEndRunline(name);
            }
        }

        public virtual BehaviourEvents GetBehaviorEvents()
        {
            return null;
        }

        public virtual void OnNewMissionSettings(Handler v)
        {

        }

        #region Robot test methods & actions

        private static bool IsDebugOrRobotTest()
        {
            // The same check gates the "Edit template" submenu in GetHeaderActions.
            return DataModel.IsTestVersion() || TestRobotForm.playing;
        }

        /// <summary>
        /// Finds types in the same way as GetMenu, but each entry only opens the template settings
        /// for that type and adds nothing to the mission.
        /// </summary>
        private void GetEditTemplate_Robot(ActionCollection actionCollection)
        {
            List<Type> menuTypes = new List<Type>();
            foreach (Type t in GetExportTypes())
            {
                List<Type> list = MissionPlanningUtils.GetTypesOfType(t);
                menuTypes.AddRange(list);
            }
            //Manually add Armada behavior for now
            if (IsArmada)
                menuTypes.Add(typeof(MissionPlan.Behaviors.IArmadaOiBehavior));

            if (menuTypes.Count == 0)
                return;

            menuTypes = menuTypes.OrderBy(o => o.Name).ToList(); ;
            foreach (Type t in menuTypes)
            {
                if (t.IsInterface || t.IsAbstract)
                    continue;

                object resObj = t.GetMethod("GetMenuName")?.Invoke(null, null);
                string menuName = resObj as string ?? "";

                if (!string.IsNullOrEmpty(menuName))
                {
                    actionCollection.Add(menuName, () => openTemplateMenu(t));
                }
            }

        }
        #endregion
    }
}
