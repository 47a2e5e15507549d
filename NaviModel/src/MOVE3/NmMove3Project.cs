/*
 * Wraps one geodetic network project in a model-tree node and builds its standard children in a
 * fixed order: configuration, sound velocity, survey points, observations and calculations. Every
 * computation, the export and the network import first refill the wrapped project from the point
 * and observation nodes through InitializeConfigurationSurveyPointsAndObservations, which clears
 * older survey data. Each computation then runs its step, refreshes the statistics shown on the
 * point and observation managers, and wraps the result with the iteration criterion; if the refill
 * fails, an error report is written to a temporary file and null is returned. Static handlers
 * export every project under the project manager and create a sample network of five stations on a
 * circle.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using Alvetro.GeodeticNetworks.Readers;
using NaviModel.MOVE3.Helper;
using NaviModel.MOVE3.SoundVelocity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.MOVE3
{
    /// <summary>
    /// Tree node wrapping one Move3Project; it owns the project and creates the configuration,
    /// sound velocity, point, observation and calculation child nodes.
    /// </summary>
    public class NmMove3Project : ENMSelectable
    {
        /// <summary>
        /// Input form for a new sample network: point type and circle radius in metres.
        /// </summary>
        private class K : SelroNor.AutoForm.Host
        {
            /// <summary>
            /// Holds the enum's default value until the user picks another option on the form.
            /// </summary>
            public SurveyPoint.PointTypes type;
            /// <summary>
            /// Binds both fields by reference, so values edited on the form are written straight
            /// back into this instance.
            /// </summary>
            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.RadioEnum("Type", ref type, false);
                v.DoubleWithXYUnit("Radius", ref this.radius_m);
            }
            /// <summary>
            /// Default radius shown on the form; a 100 value yields stations 100 units from the
            /// target in getStationCircle.
            /// </summary>
            public double radius_m = 100f;
        }

        /// <summary>
        /// The single wrapped project; set once in the constructor and disposed only on a full
        /// removal from the tree.
        /// </summary>
        Move3Project _m3Project;

        /// <summary>
        /// Starts from an empty project, so the node name comes from that project's default name.
        /// </summary>
        public NmMove3Project() : this(new Move3Project()) { }
        public NmMove3Project(Move3Project project)
        {
            // Rejected before any child is built, because every member below dereferences the
            // project.
            if (project == null) { throw new ArgumentNullException("project"); }

            _m3Project = project;
            // The node name is initialised from the project here, and Serialize later copies it
            // back the other way.
            EModel.Name = _m3Project.ProjectName;

            // Children are added in a fixed order; Notify relies on the configuration node being
            // the first child.
            PopulateProjectViews();

            // Hack-fix to ensure that Move3 global observations have access to node server definition for
            // geodesic calculations and docs.
            Move3Helper.UpdateMove3GeodesyFromNaviModelGeodesy(_m3Project.GetConfig(), GlobalSingleton.DataModel);
        }

        public Move3Project GetProject() { return _m3Project; }
        public Guid GetProjectGuid() { return _m3Project.ProjectGuid; }

        /// <summary>
        /// Passed to every NmMove3Statistics built below, so all result views use the configured
        /// criterion.
        /// </summary>
        double GetIterationCriterion_m() { return GetProject().GetConfig().IterationCriterion; }

        public override string GetTypeName() { return s_GetTypeName(); }
        public static string s_GetTypeName()
        {
            return "NmMove3Project";
        }

        void PopulateProjectViews()
        {
            NmMove3Configuration cfgModel = new NmMove3Configuration();
            // The sound velocity node, added next, is the one child added without the second
            // argument.
            AddChild(cfgModel, true);

            NmSoundVelocityModel svModel = new NmSoundVelocityModel();
            AddChild(svModel);

            NmSurveyPointManager spManager = new NmSurveyPointManager();
            AddChild(spManager, true);

            NmSurveyObservationManager mgManager = new NmSurveyObservationManager();
            AddChild(mgManager, true);

            NmMove3Calculations calcManager = new NmMove3Calculations();
            AddChild(calcManager, true);
        }

        /// <summary>
        /// The whole project node may be deleted, which triggers OnRemoved.
        /// </summary>
        public override bool canBeDeleted() { return true; }

        /// <summary>
        /// Returns false for every child, so single children cannot be removed, which keeps the
        /// fixed child set intact.
        /// </summary>
        public override bool CanRemoveChild(ESelectable child) { return false; }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The second arguments match the ProjectName and UseDepthInReports properties of this
            // class; ProjectName has only a getter.
            dgc.addString("Project Name", "ProjectName", "Name of geodetic network project.");
            dgc.addBool("Marine Survey", "UseDepthInReports", "Toggle to true for marine survey settings, i.e. depth values are positive down. For terrestrial network project settings toggle to false for height values as positive up. Setting affect statistical reports and sign convension for depth/height inputs.");
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            // Only the base class items are added here.
            base.GetContextMenuItems(items);
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base consumes its own commands and returns the index relative to the items after
            // them.
            nIndex = base.OnContextMenuCommand(nIndex);

            // Index left after the base menu items; zero selects the export item.
            if (nIndex-- == 0)
            {
                OnExportToMove3ProjectFiles();
                // The post-decrement has already run, so both branches return one less than the
                // remaining index: 0 exports and returns -1, 2 skips the export and returns 1.
                return nIndex;
            }

            return nIndex;
        }

        public static void s_onexportmove3()
        {
            // With no manager present there is nothing to export.
            NmMove3ProjectManager manager = GlobalSingleton.DataModel.GetMove3ProjectManager(false);
            if(manager == null) { return; }
            
            foreach(NmMove3Project project in manager.getSelectables<NmMove3Project>())
            {
                // Each project opens its own folder dialog, so the user chooses a folder once per
                // project.
                project.OnExportToMove3ProjectFiles();
            }
        }

        public void OnExportToMove3ProjectFiles()
        {
            // Select export folder
            FolderBrowserDialog pathDlg = new FolderBrowserDialog();
            pathDlg.ShowNewFolderButton = true;
            pathDlg.Description = "Project " + EModel.Name + " - Select export folder for MOVE3 project files.";
            // Cancelling the dialog ends the export before the engine is touched.
            if (pathDlg.ShowDialog(GlobalSingleton.MF) != DialogResult.OK) { return; }

            string folderPath = pathDlg.SelectedPath;
            // Files go into a subfolder named after the project inside the chosen folder, while
            // the success message shows the chosen folder.
            string projectFolderPath = Path.Combine(folderPath, ProjectName);
            
            try
            {
                // The engine is refilled from the tree nodes first so the exported files match the
                // current points and observations.
                InitializeConfigurationSurveyPointsAndObservations(GetProject());
                
            }
            catch (Exception e)
            {
                // Only refill failures are reported here; the exception message is added to the
                // dialog text.
                EMessageBox.ShowError("Error exporting MOVE3 project files from project " + ProjectName + ". " + e.Message, "Error Exporting MOVE3 Project files");
                return;
            }
            
            // Runs outside the try block, so an exception from CreateProject is not caught by this
            // method.
            GetProject().GetEMOVE3().GetMove3Engine().CreateProject(projectFolderPath, null);
            
            // Reply index 1 is the second button, "Open containing folder", which opens the chosen
            // folder rather than the project subfolder.
            if (EMessageBox.Show("MOVE3 project files generated successfully in folder: " + folderPath, "Export MOVE3 Project files",
                "OK|Open containing folder",
                MessageIcon.Information) == 1)
            {
                EUtil.OpenFolder(folderPath);
            }
        }

        public bool UseDepthInReports
        {
            // The marine setting maps directly to the project's UseDepthAsHeight flag.
            get { return GetProject().UseDepthAsHeight; }
            set
            {
                // Changing the depth sign convention alters reported values, so both statistics
                // views are refreshed.
                GetProject().UseDepthAsHeight = value;
                getChild<NmSurveyPointManager>()?.RefreshStatistics();
                getChild<NmSurveyObservationManager>()?.RefreshStatistics();
            }
        }

        public string ProjectName { get { return GetProject().ProjectName; } }

        /// <summary>
        /// Counts the travel time observation nodes that getSelectables returns for this node.
        /// </summary>
        public int NumberOfTraveltimeObservations { get { return getSelectables<NmAlvetroLblTravelTimeObservation>().Count; } }

        public bool HasActiveSoundVelProvider()
        {
            // Delegates to the sound velocity child, which Notify adds to older files that lack
            // one.
            return getChild<NmSoundVelocityModel>().HasActiveSoundVelocityProviders();
        }

        public List<string> GetSurveyPointNameList()
        {
            NmSurveyPointManager spManager = getChild<NmSurveyPointManager>();
            if (spManager != null)
            {
                return spManager.GetSurveyPointNameList();
            }
            // An empty list stands in when there is no point manager, so callers need no null
            // check.
            return new List<string>();
        }

        public List<Tuple<Guid, string>> GetSurveyPointGuidNameList()
        {
            NmSurveyPointManager spManager = getChild<NmSurveyPointManager>();
            if (spManager != null)
            {
                return spManager.GetSurveyPointGuidNameList();
            }
            // Same fallback as the name list: an empty list instead of null.
            return new List<Tuple<Guid, string>>();
        }

        public ISoundVelocityConverter GetSoundVelocityConverter()
        {
            return getChild<NmSoundVelocityModel>().GetSvConverter();
        }

        public NmSurveyObservationManager GetNmSurveyObservationManager()
        {
            return getChild<NmSurveyObservationManager>();
        }

        public NmSurveyPointManager GetNmSurveyPointManager()
        {
            return getChild<NmSurveyPointManager>();
        }

        public bool SurveyPointNameInUse(String pointName, Guid pointGuid)
        {
            NmSurveyObservationManager ObsManager = getChild<NmSurveyObservationManager>();
            if (ObsManager != null)
            {
                // pointName is not used; only the GUID decides whether a point is referenced by an
                // observation.
                return ObsManager.GetSurveyPointGuidInUseByObservationsList().Contains(pointGuid);
            }
            // Reached only when the observation manager child is absent; points cannot be checked
            // against observations without it.
            throw new NullReferenceException("Fatal error, SurveyPointManager instance must exist.");
        }

        public NmSurveyPoint GetSurveyPointFromGuid(Guid surveyPointGuid)
        {
            // Null when the point manager is missing or it finds no point for the GUID.
            return getChild<NmSurveyPointManager>()?.GetSurveyPointFromGuid(surveyPointGuid);
        }

        public void GenerateErrorReport (String fileName)
        {
            GetProject().GenerateErrorReport(fileName);
        }

        public void GenerateReport(String fileName)
        {
            GetProject().GenerateReport(fileName);
        }

        /// <summary>
        /// Shared pattern of all computation methods: refill the engine, run one computation,
        /// refresh the statistics, wrap the result with a title. A refill failure yields an error
        /// report and null.
        /// </summary>
        public NmMove3Statistics CalculateProvisionalCoordinates()
        {
            try
            {
                InitializeConfigurationSurveyPointsAndObservations(GetProject());
            }
            catch
            {
                GenerateErrorReportAndPromptForAction("Error Calculating Provisional Coordinates.");
                return null;
            }

            // Runs only after a successful refill, so it works on the current tree data.
            Move3Statistics stat = GetProject().CalculateProvisionalCoordinates();
            RefreshStatistics();
            return new NmMove3Statistics(stat, GetIterationCriterion_m(), "Provisional Coordinates Statistics");
        }

        public NmMove3Statistics AdjustNetwork()
        {
            try
            {
                // The mode check is inside the try block, so declining it returns null before any
                // refill takes place.
                if (GetProject().GetConfig().IsDesignModeSet())
                {
                    // Reply index 1 is "No", so the adjustment is cancelled and null is returned
                    // to the caller.
                    if (EMessageBox.Show("You are trying to perform a Adjustment computation when in Design Mode (see Geodetic Network Project Configuration).\nDo you want to proceed?", "Wrong Adjustment Mode",
                    "Yes|No",
                    MessageIcon.Warning) == 1)
                    {
                        return null;
                    }
                }

                InitializeConfigurationSurveyPointsAndObservations(GetProject());
            }
            catch
            {
                GenerateErrorReportAndPromptForAction("Error Adjusting Network.");
                return null;
            }

            // Statistics are refreshed after the adjustment so the managers show its results.
            Move3Statistics stat = GetProject().AdjustNetwork();
            RefreshStatistics();
            return new NmMove3Statistics(stat, GetIterationCriterion_m(), "Adjustment Statistics");
        }

        public NmMove3Statistics DesignNetwork()
        {
            try
            {
                // Mirrors the check in AdjustNetwork with the two modes swapped.
                if (GetProject().GetConfig().IsAdjustmentModeSet())
                {
                    // Reply index 1 is "No", so the design computation is cancelled and null is
                    // returned.
                    if (EMessageBox.Show("You are trying to perform a Design computation when in Adjustment Mode (see Geodetic Network Project Configuration).\nDo you want to proceed?", "Wrong Adjustment Mode",
                    "Yes|No",
                    MessageIcon.Warning) == 1)
                    {
                        return null;
                    }
                }

                InitializeConfigurationSurveyPointsAndObservations(GetProject());
            }
            catch
            {
                GenerateErrorReportAndPromptForAction("Error Designing Network.");
                return null;
            }

            Move3Statistics stat = GetProject().DesignNetwork();
            RefreshStatistics();
            return new NmMove3Statistics(stat, GetIterationCriterion_m(), "Design Statistics");
        }

        public NmMove3Statistics VerifyInput()
        {
            try
            {
                InitializeConfigurationSurveyPointsAndObservations(GetProject());
            }
            catch
            {
                GenerateErrorReportAndPromptForAction("Error Verifying Input.");
                return null;
            }

            // Verification also refills the project first, so it checks what is currently in the
            // tree.
            Move3Statistics stat = GetProject().VerifyInput();
            RefreshStatistics();
            return new NmMove3Statistics(stat, GetIterationCriterion_m(), "Input Verification");
        }

        public NmMove3Statistics PreAnalyses()
        {
            try
            {
                InitializeConfigurationSurveyPointsAndObservations(GetProject());
            }
            catch
            {
                GenerateErrorReportAndPromptForAction("Error performing Pre-analysis.");
                return null;
            }

            // Same sequence as the other computations, with only the engine call and the title
            // changed.
            Move3Statistics stat = GetProject().PreAnalyses();
            RefreshStatistics();
            return new NmMove3Statistics(stat, GetIterationCriterion_m(), "Pre-analysis");
        }

        public NmMove3Statistics LoopDetection()
        {
            try
            {
                InitializeConfigurationSurveyPointsAndObservations(GetProject());
            }
            catch
            {
                GenerateErrorReportAndPromptForAction("Error performing Loop Detection.");
                return null;
            }

            // Loop detection follows the same refill, run and refresh sequence.
            Move3Statistics stat = GetProject().LoopDetection();
            RefreshStatistics();
            return new NmMove3Statistics(stat, GetIterationCriterion_m(), "Loop Detection");
        }

        public NmMove3Statistics GeoidInterpolation()
        {
            try
            {
                InitializeConfigurationSurveyPointsAndObservations(GetProject());
            }
            catch
            {
                GenerateErrorReportAndPromptForAction("Error performing Geoid Interpolation.");
                return null;
            }

            // The geoid interpolation result is wrapped like the others, with its own title.
            Move3Statistics stat = GetProject().GeoidInterpolation();
            RefreshStatistics();
            return new NmMove3Statistics(stat, GetIterationCriterion_m(), "Geoid Interpolation");
        }

        void RefreshStatistics()
        {
            // Null-conditional calls make this a no-op for any manager child that is absent.
            getChild<NmSurveyPointManager>()?.RefreshStatistics();
            getChild<NmSurveyObservationManager>()?.RefreshStatistics();
        }

        /// <summary>
        /// Clears previous survey data in the engine, then adds points before observations, since
        /// observations refer to points.
        /// </summary>
        void InitializeConfigurationSurveyPointsAndObservations(Move3Project proj)
        {
            // Clearing is skipped when the project holds no survey data objects.
            if (proj.NumberOfSurveyDataObjects > 0)
            {
                proj.ClearSurveyDataObjects();
            }

            NmSurveyPointManager pointsMan = getChild<NmSurveyPointManager>();
            // Without a point manager no points are added, and observations are still attempted.
            if (pointsMan != null)
            {
                pointsMan.AddSurveyPointsToProject(proj);
            }

            NmSurveyObservationManager obsMan = getChild<NmSurveyObservationManager>();
            if (obsMan != null)
            {
                // Observations are added last so the points they refer to already exist in the
                // project.
                obsMan.AddSurveyObservationsToProject(proj);
            }
        }

        void GenerateErrorReportAndPromptForAction(String errorCaption)
        {
            // The report goes to a new uniquely named temporary file whose path is shown to the
            // user.
            String tempFileName = Path.GetTempFileName();
            // The project writes its report into the temporary file created just before.
            GenerateErrorReport(tempFileName);
            EMessageBox.ShowError("Error occured. Error log generated: " + tempFileName, errorCaption);
        }

        public override void Serialize(ESerializer ser)
        {
            // The base runs first, so EModel.Name is already restored when the loading branch
            // reads it.
            base.Serialize(ser);

            // When saving, the project's GUID is written; when loading, a missing value falls back
            // to a fresh GUID.
            Guid projectGuid = Guid.Empty;
            if (ser.IsSaving())
            {
                // On loading this stays Guid.Empty until SerializeGuid fills it in.
                projectGuid = _m3Project.ProjectGuid;
            }

            // Guid.NewGuid() is evaluated on every call, including saves, where the value is not
            // used.
            ser.SerializeGuid(ref projectGuid, "ProjectGuid", Guid.NewGuid());

            if (ser.IsLoading())
            {
                _m3Project.ProjectGuid = projectGuid;
                // The project name is taken from the node name restored by the base serializer.
                _m3Project.ProjectName = EModel.Name;
            }
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            // The base notification runs before this node's own handling.
            base.Notify(nEvent, o);

            switch (nEvent)
            {
                case NotificationType.OnNewProjectLoaded:
                    // Files saved without a sound velocity node get one inserted right after the
                    // configuration node, keeping the standard child order.
                    if(getChild<NmSoundVelocityModel>() == null)
                    {
                        // Relies on the configuration node being the first child, as
                        // PopulateProjectViews adds it first.
                        NmMove3Configuration cfgMod = (m_Children[0] as NmMove3Configuration);
                        NmSoundVelocityModel sv = new NmSoundVelocityModel();
                        InsertChildAfter(cfgMod, sv);
                    }
                    break;
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            switch (mode)
            {
                case RemoveEvents.FullRemove:
                    // The engine project is released only on a full removal, not on other removal
                    // modes.
                    _m3Project.Dispose();
                    break;
            }
        }

        bool IsActiveProject()
        {
            // Without a manager parent or an active GUID the project is never treated as active.
            Guid? activeProjectGuid = getParent<NmMove3ProjectManager>()?.GetActiveProjectGuid();
            Guid projectGuid = GetProjectGuid();
            // Nullable comparison: true only when the manager's active GUID equals this project's
            // GUID.
            if (activeProjectGuid != null) { return activeProjectGuid == projectGuid; }
            return false;
        }

        public override bool OnTimer(int ticks)
        {
            // Only defers to the base timer handling.
            return base.OnTimer(ticks);
        }

        public override bool IsBold()
        {
            // The tree shows the active project in bold.
            return IsActiveProject();
        }

        public void ImportGeodeticNetwork(IGeodeticNetworkReader networkReader, int projectNumber, string projectName)
        {
            // Stations are imported before sound velocity, because the sound velocity import uses
            // the stations' bounding box.
            AddStations(networkReader, projectNumber, projectName);
            AddSoundVelocity(networkReader, projectNumber, projectName);
            AddObservations(networkReader, projectNumber, projectName);

            // The engine project is refilled after the import so that it matches the new nodes.
            InitializeConfigurationSurveyPointsAndObservations(GetProject());
        }

        void AddObservations(IGeodeticNetworkReader networkReader, int projectNumber, string projectName)
        {
            NmSurveyObservationManager obsManager = getChild<NmSurveyObservationManager>();
            if (obsManager != null)
            {
                // Each import step is skipped if its manager child is absent.
                obsManager.ImportGeodeticNetwork(networkReader, projectNumber, projectName);
            }
        }

        void AddStations(IGeodeticNetworkReader networkReader, int projectNumber, string projectName)
        {
            NmSurveyPointManager spManager = getChild<NmSurveyPointManager>();
            if (spManager != null)
            {
                spManager.ImportGeodeticNetwork(networkReader, projectNumber, projectName);
            }
        }

        void AddSoundVelocity(IGeodeticNetworkReader networkReader, int projectNumber, string projectName)
        {
            EVector3D geoidOffset_m = new EVector3D();

            // The bounding box comes from the stations imported just before in
            // ImportGeodeticNetwork.
            EBoundingBox bb = getChild<NmSurveyPointManager>().GetBoundingBox();
            if (bb.IsValid == true)
            {
                // The box centre is scaled by 0.01 and only its horizontal part is kept; with no
                // valid box the offset stays zero.
                EVector3D bbc_m = new EVector3D(bb.Center * 0.01);
                // With centre (123400, 567800, 20), bbc_m is (1234, 5678, 0.2) and the offset
                // becomes (1234, 5678, 0).
                geoidOffset_m.set(bbc_m.x, bbc_m.y, 0);
            }

            NmSoundVelocityModel svModel = getChild<NmSoundVelocityModel>();
            // The import is skipped when there is no sound velocity child.
            svModel?.ImportGeodeticNetwork(networkReader, projectNumber, projectName, geoidOffset_m);
        }

        #region Signal Handlers
        public static void s_onNewNetwork(logWindowParams parms)
        {
            // A null result means the form was cancelled, so no project is created.
            K k = SelroNor.AutoForm.getFromUser<K>("New network");
            if (k == null) { return; }

            NmMove3ProjectManager manager = GlobalSingleton.DataModel.GetManager<NmMove3ProjectManager>(true);

            // Five stations are placed evenly around the current target, 72 degrees apart, at the
            // entered radius.
            List<EVector3D> v_m = getStationCircle(k.radius_m);

            // The constructor builds all the children, so the point manager exists before stations
            // are added.
            NmMove3Project p = new NmMove3Project();
            p.AddStations(v_m, k.type);

            manager.AddChild(p);
        }

        static List<EVector3D> getStationCircle(double radius_m)
        {
            List<EVector3D> v_m = new List<EVector3D>();

            int n = 5;
            // All stations are placed around the current target position taken from the global
            // state.
            EVector3D t_m = GlobalSingleton.getTargetENZ_m(null);

            for (int i = 0; i < n; i++)
            {
                // Angle for station i is 360*i/n degrees, e.g. 0, 72, 144, 216, 288 for n = 5.
                EVector3D v = new EVector3D(360d * i / n);
                // Each station is the target plus the direction vector scaled by the radius.
                v_m.Add(t_m + v * radius_m);
            }

            return v_m;
        }

        void AddStations(List<EVector3D> v_m, SurveyPoint.PointTypes type)
        {
            // Stations are named S1, S2, … in list order.
            int id = 1;
            // Reached through getSelectable, unlike the getChild lookups used elsewhere.
            NmSurveyPointManager mgr = getSelectable<NmSurveyPointManager>();
            foreach (EVector3D v in v_m)
            {
                String name = "S";
                name += id.ToString();

                // The third vector in the list, for example, becomes station "S3".
                mgr.addStation(v, name, type);
                id++;
            }
        }
        #endregion //Signal Handlers
    }
}
