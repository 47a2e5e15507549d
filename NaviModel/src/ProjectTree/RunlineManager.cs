/*
 * Holds the project's runline containers and routes as one tree node stored in the Runlines
 * folder, and serves as a route manager for other parts of the program. New runlines arrive from
 * dropped files, a VisualSoft sail line CSV, interactive digitizing, a star-line generator or
 * CreateNewRoute. Digitized lines sit in a private field, drawn and hit-tested until editing
 * finishes, then get wrapped in a new container and announced through OnUniqueRouteCreated.
 * Context-menu commands push default settings onto every runline, and when a remote service is in
 * use, a timer hash of child revisions sets a flag requesting details from the master.
 */
using static NaviModel.DropGeneration2_jek;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.MissionPlan.GeoFenceManagement;
using NaviModel.ProjectStyles;
using NaviModel.Runline;
using OpenTK.Graphics.OpenGL;
using ZenbeDex;

namespace NaviModel.ProjectTree
{
    public class RunlineManager : ProjectTreeManager, IRouteManager
    {
        public static string savefolder = "Runlines";
        public static new string fileExtension = ".rlxp";

        /// <summary>
        /// Runline being digitized; while set it is drawn in DrawGL and takes mouse touches in
        /// GetMouseTouchPoint. onNewRunlineDone clears it once it has become a stored runline.
        /// </summary>
        private DigitizedRunline _newRunline;
        /// <summary>
        /// 3D digitization polyline, drawn while set and released by Remove3DDigitizationPolyline.
        /// </summary>
        private DigitizationPolyline _new3DRunline;

        /// <summary>
        /// Raised for each runline or route this manager creates; the IRouteManager event forwards
        /// its subscriptions here.
        /// </summary>
        public event ChangeableRouteCreated OnUniqueRouteCreated;
        public event RouteManagerRemoved OnRunlineManagerRemoved;

        public RunlineManager() : base(savefolder)
        {
        }

        public static string GetFolderPath(bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            // Shows the number of direct children of this node, not of the runlines nested inside
            // containers.
            tni.sequenceMessage = m_Children.Count.ToString();
        }

        public new static string s_GetTypeName()
        {
            return "Runlines";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override string GetLabel()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Drop action built from files NMRunlineContainer can read; executing it loads each file
        /// and adds it to the data model's runline manager, created if needed.
        /// </summary>
        private class RunlineOption : DropOption
        {
            private readonly List<string> files;

            public RunlineOption(List<string> files)
            {
                this.files = files;
            }

            public override void executeOption()
            {
                foreach (var file in files)
                {
                    var fileToAdd = LoadFile(file);
                    // A file that fails to load is skipped so the rest still get added.
                    if (fileToAdd == null) continue;

                    GlobalSingleton.DataModel.GetRunlineManager(true).AddChild((ESelectable)fileToAdd, true);
                }

                // With a remote service in use, the flag asks for runline details again after the
                // load.
                if (SyncRoot.UsesRemoteService()) 
                {
                    Temp.setBool("RequestDetailsFromMaster", true);
                }
            }

            public override string getDescription()
            {
                return "Load Runline";
            }
        }

        /// <summary>
        /// Adds at most one RunlineOption covering every readable file; adds nothing for null or
        /// empty input, no readable file, or a failed LoadRunline feature check.
        /// </summary>
        internal static void getDropOptions(string[] vFiles, List<DropOption> options)
        {
            if (vFiles == null) return;
            if (vFiles.Length == 0) return;

            List<string> validFiles = new List<string>();
            foreach (var file in vFiles)
            {
                if (NMRunlineContainer.CanRead(file)) validFiles.Add(file);
            }
            if (validFiles.Count == 0) return;
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadRunline)) return;

            options.Add(new RunlineOption(validFiles));
        }

        private static ESelectable LoadFile(string file)
        {
            return NMRunlineContainer.LoadFile(file);
        }

        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);

            if (_newRunline != null) _newRunline.DrawGL(glp);

            if (_new3DRunline != null) _new3DRunline.DrawGL(glp);
        }

        public override bool canBeDeleted()
        {
            // One container that refuses deletion keeps the whole manager from being deleted.
            if (m_Children.OfType<NMRunlineContainer>().Any(x => !x.canBeDeleted())) return false;
            return base.canBeDeleted();
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Import VisualSoft Sail Line");

            items.Add(new ToolStripSeparator());

            items.Add("Apply Default RunIn/RunOut To All Runlines");
            items.Add("Apply Default Attributes To All Runlines");
            items.Add("Apply Default Draw Options To All Runlines");

            items.Add(new ToolStripSeparator());

            items.Add("Show/Hide Runlines");
        }

        /// <summary>
        /// The base consumes its items and returns the index relative to the five text items added
        /// here, in the same order. Example: 2 fails the first two tests (2 to 1, 1 to 0) and runs
        /// onAttributesToAllRunlines. Separators are not counted here.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            //import VisualSoft Sail Line
            if (nIndex-- == 0) onImportVisualSoftSailLine();

            if (nIndex-- == 0) onRunInRunOutToAllRunlines();

            if (nIndex-- == 0) onAttributesToAllRunlines();

            if (nIndex-- == 0) onDrawOptionsToAllRunlines();

            if (nIndex-- == 0) onShowHideRunlines();

            // Leftover index for a subclass to keep counting; a value of 7 on entry to this chain
            // comes out as 2.
            return nIndex;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            NMRunline.GetMultiProperties(dgc, this);
        }
        public override bool OnTimer(int ticks)
        {
            // The hash mixes the child count with every selectable's revision number, so a change
            // in either alters it.
            List<ENMSelectable> selectables = getSelectables<ENMSelectable>();
            Hash dirtyHash = new Hash();
            dirtyHash.add(selectables.Count);
            foreach (var selectable in selectables)
                dirtyHash.add(selectable.RevisionNumber);

            // Because of &&, the dirty check is only evaluated with a remote service, so the
            // stored hash is only updated then; a changed hash sets the request flag.
            if (NaviModel.SyncRoot.UsesRemoteService() && DirtyCheck.begin(this, "RunlineCheck").add(dirtyHash.val).isDirty()) 
            {
                Temp.setBool("RequestDetailsFromMaster", true);
            }

            return base.OnTimer(ticks);
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // Capability query: runlines are reported as single lines that cannot take changes
            // back.
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.canApplyChanges = false;
                pcp.isSingleLine = true;
                return true;
            }
            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                // Each runline returned appends its own polylines to pcp.
                foreach (NMRunline runline in this.getSelectables<NMRunline>(true))
                {
                    runline.getPolylineCollection(pcp);
                } 
                return true;
            }
            // Any other task is not handled here.
            return false;
        }

        private void onImportVisualSoftSailLine()
        {
            // The dialog starts in the runline folder, created when missing, filtered to CSV; a
            // cancelled dialog gives null or empty and nothing happens.
            string csvFile = EUtil.showOpenFileDialog(GetFolderPath(true), "SailLine", ".csv");
            if (String.IsNullOrEmpty(csvFile)) return;

            NMRunlineContainer container = new NMRunlineContainer();
            // The container joins the tree only when the CSV was read.
            if (container.LoadFromVisualSoftSailLineCSV(csvFile))
            {
                AddChild(container);
                Refresh(this);
            }
        }

        private void onShowHideRunlines()
        {
            var toMulti = GlobalSingleton.DataModel.getSelectablesFromUser<NMRunline>("Show/Hide", null, r => r.m_bVisible);
            // A cancelled chooser returns null and leaves visibility untouched.
            if (toMulti == null) return;

            // Every runline ends up visible exactly when the user picked it, so unpicked ones are
            // hidden.
            foreach (var runline in getSelectables<NMRunline>())
            {
                runline.m_bVisible = toMulti.Contains(runline);
            }
        }

        private void onDrawOptionsToAllRunlines()
        {
            // Overwrites each runline's draw options with the global runline defaults, replacing
            // any per-line values.
            var settings = GlobalSingleton.NaviModelOptions.GetRunlineSettings();
            foreach (var runline in getSelectables<NMRunline>())
            {
                runline.drawName = settings.drawName;
                runline.drawAttributeDirection = settings.drawAttributeDirection;
                runline.drawAttributeWhenClose = settings.drawAttributeWhenClose;
                runline.drawSegmentIDs = settings.drawSegmentIDs;
                runline._showProjectionPoint = settings._showProjectionPoint;
                runline.showKPAtWaypoints = settings.showKPAtWaypoints;
            }
        }

        private void onAttributesToAllRunlines()
        {
            // Colour, weight and point size of every runline are reset to the global defaults.
            var settings = GlobalSingleton.NaviModelOptions.GetRunlineSettings();
            foreach (var runline in getSelectables<NMRunline>())
            {
                runline.color = settings.runlinecolor;
                runline.weight = settings.runlineweight;
                runline.pointSize_m = settings.runlinepointSize_m;
            }
        }

        private void onRunInRunOutToAllRunlines()
        {
            // Run-in and run-out lengths of every runline are reset to the global defaults.
            var settings = GlobalSingleton.NaviModelOptions.GetRunlineSettings();
            foreach (var runline in getSelectables<NMRunline>())
            {
                runline.Runin_m = settings.m_dRunin;
                runline.Runout_m = settings.m_dRunout;
            }
        }

        /// <summary>
        /// Runs when digitizing ends. An invalid line, or segments that GetRunline cannot turn into
        /// a runline, leave _newRunline in place, so it stays drawn and editable.
        /// </summary>
        private void onNewRunlineDone()
        {
            if (_newRunline != null && _newRunline.IsValid())
            {
                var runline = NMRunlineContainer.GetRunline(_newRunline.GetSegments(false));

                if (runline != null)
                {
                    runline.EModel.Name = _newRunline.EModel.Name;
                    // Digitized lines are stored as virtual runlines, not survey runlines.
                    runline.SetRunlineType(Alvetro.GeneralObject.GRunline.RunlineTypes.VIRTUAL_RUNLINE);

                    // Each digitized runline gets its own container, named after it.
                    NMRunlineContainer container = new NMRunlineContainer();
                    container.EModel.Name = runline.EModel.Name;
                    container.AddChild(runline);
                    AddChild(container);
                    Refresh(this);

                    // Cleared only after the runline is in the tree, so DrawGL and mouse hit tests
                    // stop using the draft.
                    _newRunline = null;

                    // The new runline becomes the KP provider and the selection before listeners
                    // hear about it.
                    GetDataModel().SetKpProvider(runline);
                    GlobalSingleton.DataModel.Select(runline);

                    NewUniqueRouteCreated(runline);
                }
            }
        }

        public void NewUniqueRouteCreated(IChangeableRoute uniqueRoute)
        {
            OnUniqueRouteCreated?.Invoke(uniqueRoute);
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // Registers this manager so route consumers can find it.
            RouteManagerManager.Instance.RouteManagerCreated(this);
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);

            // Listeners are told for every removal mode, but RouteManagerManager only when the
            // mode is None.
            OnRunlineManagerRemoved?.Invoke(this);

            if (mode == RemoveEvents.None) RouteManagerManager.Instance.RouteManagerDone();
        }

        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            if (_newRunline != null) return _newRunline.GetMouseTouchPoint(glp);
            return base.GetMouseTouchPoint(glp);
        }

        public void CreateNewRunline(string name)
        {
            // Digitizing starts with no points; completion goes through onNewRunlineDone.
            _newRunline = new DigitizedRunline
            {
                EditingDone = onNewRunlineDone
            };
            _newRunline.EModel.Name = name;
        }

        public void CreateNewRunline(string name, List<EVector3D> initialPoints, double arcRadius, bool startDigitizing, bool showArcRadius)
        {
            _newRunline = new DigitizedRunline(name, initialPoints, arcRadius, startDigitizing, showArcRadius)
            {
                EditingDone = onNewRunlineDone
            };
            // Calling EditingDone at once finalizes the line from the initial points straight
            // away, provided they form a valid runline.
            _newRunline.EditingDone();
        }

        public void CreateNew3DDigitizationPolyline(string name, Guid guid, EVector3D initialPoint, EVector3D wantedEndPoint, Action<IRoute> OnFinishedCallback, bool startDigitizing)
        {
            _new3DRunline = new DigitizationPolyline(name, guid, initialPoint, wantedEndPoint, OnFinishedCallback, true);

            // The polyline is selected and stays in _new3DRunline until
            // Remove3DDigitizationPolyline.
            GlobalSingleton.DataModel.SetSelectedItem(_new3DRunline);

            if (startDigitizing) _new3DRunline.StartDigitizing();
        }

        public void CreateNewRunlineFromExisting(DigitizedRunline existing)
        {
            existing.EditingDone = onNewRunlineDone;
            existing.StartDigitizing();
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so results run from 1000 to 9998; a new Random is
        /// made on every call.
        /// </summary>
        public int GenerateRandomNo()
        {
            int _min = 1000;
            int _max = 9999;
            Random _rdm = new Random();
            return _rdm.Next(_min, _max);
        }

        /// <summary>
        /// Asks for length, step, start and end bearing and centre offset, then lays out straight
        /// survey runlines radiating from the target position, all in one new container. Exceptions
        /// are logged and swallowed, and in that case no container is added.
        /// </summary>
        public void CreateStarRunline()
        {
            var results = AutoForm.GetDoublesFromUser(null, "Create star lines", 
                "Length of star lines{XY;100}|Step between star lines{°;30}|Start Bearing{°;0}|End Bearing{°;0}|Offset from center{XY;0}", true);
            if (results == null) return;

            try {
                // Target position in the centimetre frame used for every coordinate below.
                EVector3D targetPositionCM = GlobalSingleton.getTargetENZ_cm(new EVector3D(0, 0, 0));

                double start = results[2];
                double end = results[3];
                // An end not past the start wraps by a full turn. Example: start 350, end 10 gives
                // end 370 and totalAngle 20; equal bearings, such as both 0, give a full 360.
                if (start >= end) end += 360;
                double totalAngle = end > start ? end - start : (360 - start + end);

                // A zero or negative step would never advance the loop.
                if (results[1] <= 0) return;

                NMRunlineContainer container = new NMRunlineContainer();
                // The random suffix makes repeated star containers unlikely to share a name,
                // though repeats remain possible.
                container.EModel.Name = "Star" + GenerateRandomNo();

                // XY inputs are multiplied by 100 to match the centimetre target position.
                double innerLength = results[0] * 100;
                double angle = results[1];
                double spaceAngle = angle;
                double offset = results[4] * 100;

                // The b < 360 test stops a full circle from repeating its first bearing. Example:
                // 0 to 0 with step 30 gives totalAngle 360 and bearings 0, 30 … 330, twelve lines;
                // 350 to 370 with step 10 gives 350, 0 and 10.
                for(double b = 0; b <= totalAngle && b < 360; b += angle)
                {
                    if (container != null)
                    {
                        double brng = (start + b) % 360;
                        // Sine feeds X and cosine feeds Y, so bearing 0 points along +Y and 90
                        // along +X; each line starts offset from the centre along its own bearing.
                        double startX = targetPositionCM.X + offset * Math.Sin(brng * Math.PI / 180);
                        double startY = targetPositionCM.Y + offset * Math.Cos(brng * Math.PI / 180);
                        double endX = startX + innerLength * Math.Sin(brng * Math.PI / 180);
                        double endY = startY + innerLength * Math.Cos(brng * Math.PI / 180);

                        EVector3D startPoint = new EVector3D(startX, startY, 0);
                        EVector3D endPoint = new EVector3D(endX, endY, 0);

                        List<EVector3D> vertices = new List<EVector3D>() { startPoint, endPoint };

                        double length = endPoint.Distance(startPoint);
                        GRunline.RunlineTypes type = GRunline.RunlineTypes.SURVEY_RUNLINE;
                        // length is in centimetres; times 0.01 and 0.001 it becomes kilometres, so
                        // a 100 m input gives 10000 cm and then 0.1.
                        container.AddNewRunlineFromPoints(vertices, 0, length * 0.01 * 0.001, type, spaceAngle, string.Format("Brg {0:0,00}°", brng));
                    }
                }
                AddChild(container);
                Refresh(this);
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine(ex.ToString());
            }
        }

        public NMRunlineContainer AddNewContainer(string name)
        {
            var container = new NMRunlineContainer();
            container.EModel.Name = name;
            AddChild(container);
            return container;
        }

        private void AddRouteToTree(Route3D route)
        {
            var manager = GlobalSingleton.DataModel.GetRunlineManager(true);
            if (manager == null) return;

            manager.AddChild(route);
        }

        public Guid CreateNewRoute(string name, IList<EVector3D> newRoute, Guid guid)
        {
            Route3D route = RouteManagerUtility.CreateNewRoute(name, newRoute);

            // The caller's guid replaces the id the route was created with, so the returned id
            // equals that guid.
            route.EModel.Id = guid;

            // Goes to the data model's runline manager, which may be created here and need not be
            // this instance.
            AddRouteToTree(route);

            NewUniqueRouteCreated(route);

            return route.EModel.Id;
        }

        public IList<IChangeableRoute> GetChangeableRoutes()
        {
            return RouteManagerUtility.GetChangeableRoutes(this);
        }

        #region RouteManager implementation

        /// <summary>
        /// The interface events share the public events' invocation lists, so subscribing either
        /// way receives the same raises.
        /// </summary>
        event ChangeableRouteCreated IRouteManager.OnChangeableRouteCreated
        {
            add => OnUniqueRouteCreated += value;
            remove => OnUniqueRouteCreated -= value;
        }
        event RouteManagerRemoved IRouteManager.OnRouteManagerRemoved
        {
            add => OnRunlineManagerRemoved += value;
            remove => OnRunlineManagerRemoved -= value;
        }

        public void MakeRouteInvisible(IRoute route)
        {
            // Routes that do not resolve to a selectable of this manager are ignored.
            ENMSelectable selectableRoute = RouteManagerUtility.ConvertRouteToSelectable(route, this);
            if (selectableRoute == null) return;

            selectableRoute.m_bVisible = false;
        }

        public void RemoveRoute(IRoute route)
        {
            // As with visibility, a route not found under this manager leaves the tree unchanged.
            var selectable = RouteManagerUtility.ConvertRouteToSelectable(route, this);
            if (selectable == null) return;

            RemoveChild(selectable, RemoveEvents.All);
        }

        #endregion

        #region DigitizationPolyline

        public void Remove3DDigitizationPolyline()
        {
            // Notifies the polyline of its removal before dropping the reference that DrawGL uses.
            if (_new3DRunline != null) _new3DRunline.OnRemoved(RemoveEvents.All);
            _new3DRunline = null;
        }

        #endregion
    }
}
