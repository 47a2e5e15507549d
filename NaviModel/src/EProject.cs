/*
 * Root node of the project tree: it builds the project's context menu and runs the chosen command
 * by its position, keeps child nodes in a fixed order by type name, and drives loading and saving
 * of the project file. Serialize brackets base.Serialize: settings and geodesy are read before the
 * children pass, and window config or settings files, the active runline and the data model are
 * handled after it. A load can be abandoned before anything is read when the file is from a newer
 * version. The export command seeds a template project in a chosen folder, copies this project's
 * side folder into it, and then merges the Events, Videos and TOPPINGS sections into the
 * template's CHILDREN. Shared state goes through GlobalSingleton's data model, main form and
 * workspace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.ESerializer;
using System.Drawing;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using System.IO;
using Alvetro.MGeodesy;
using static SelroNor.AutoControl;
using NaviModel.ProjectStyles;
using NaviModel.Photogrammetry;
using NaviModel.Dredging;
using NaviModel.AIS.SyntheticBuoyInformation;
using NaviModel.AIS.VirtualBuoyInformation;
using System.Data.Common;
using NaviModel;
using NaviModel.AIS;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using NaviModel.Tools;
using NaviModel.MOVE3;
using NaviModel.ROV_Protocols.BLUEROVPROTOCOL;
using NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender;
namespace NaviModel
{
    /// <summary>
    /// Top node of the tree; its children are re-sorted on every AddChild, and its Serialize is the
    /// entry point for the whole project file.
    /// </summary>
    public class EProject : ENMSelectable
    {
        public bool HasChanged { get; internal set; }
        public EProject() : base()
        {
            // Only a placeholder; Serialize replaces it with the project style's tree name after
            // each load or save.
            EModel.Name = "Project";
        }

        public static string s_GetTypeName() { return "Project"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public override void Create()
        {
            base.Create();
            // UpdateTitle does nothing while GetDataModel returns null.
            UpdateTitle();
        }
        /// <summary>
        /// The list holds only application-specific types, so it is empty for every application
        /// type except the one checked in GetApplicationSpecificChildren.
        /// </summary>
        public override string[] GetDefaultChildren()
        {
            List<string> types = new List<string>();
            types.AddRange(GetApplicationSpecificChildren());
            return types.ToArray();
        }

        private List<string> GetApplicationSpecificChildren()
        {
            List<string> toReturn = new List<string>();

            // For this one application type the project starts with a VSLAM manager child.
            if (GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.DiscoveryPoweredbyNaviSuite)
            {
                toReturn.Add(VSLAMManager.s_GetTypeName());
            }
            return toReturn;
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            string ppath = GetDataModel()._ProjectFilePath;
            // A null or empty path is shown as a placeholder, so the read-only grid row is never
            // blank.
            if (ppath == null || ppath == "") ppath = "<NO PATH>";
            dgc.add<string>("Path", ppath).setReadOnly(true).setDescription("Path of the project file.");
        }

        /// <summary>
        /// The order of the command items here must match the test sequence in OnContextMenuCommand
        /// exactly. That sequence skips separators, so, for example, "Open containing folder" is
        /// index 1 even though a separator comes before it.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            items.Add("Project settings...");
            items.Add(new ToolStripSeparator());

            items.Add("Open containing folder").Image = EUtil.getIconImage("folder", Size.Empty);
            items.Add("Open data folder").Image = EUtil.getIconImage("folder", Size.Empty);
            items.Add("Open export folder").Image = EUtil.getIconImage("folder", Size.Empty);
            items.Add("Open program data folder").Image = EUtil.getIconImage("folder", Size.Empty);
            items.Add("Open diagnostics folder").Image = EUtil.getIconImage("folder", Size.Empty);
            items.Add("Open workspace folder").Image = EUtil.getIconImage("folder", Size.Empty);
            items.Add("Open project in text editor").Image = EUtil.getIconImage(".txt", Size.Empty);
            items.Add("Edit toolbars").Image = EUtil.getIconImage(".txt", Size.Empty);
            items.Add("Start ContextMenu Picker");
            items.Add(new ToolStripSeparator());
            items.Add("New Graph View");
            items.Add("New Data View");
            items.Add("New Bulls eye View");
            items.Add("New chart series...");
            items.Add("New waypoint group...");
            items.Add("New TIN Along Line...");
            items.Add(new ToolStripSeparator());
            items.Add("Enable Video Manager");

            // Same condition as the one in OnContextMenuCommand; both must stay identical, or
            // every later index shifts by one.
            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false) || GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.Mobula)
            {
                items.Add(new ToolStripSeparator());
                items.Add("Export to NaviModel");
                items.Add(new ToolStripSeparator());
            }
            // Test-only items; OnContextMenuCommand guards them with the same condition so they
            // are counted only when shown.
            if (DataModel.IsTestVersion() || TestRobotForm.playing)
            {
                items.Add("acskin");
                items.Add("AutoControlTest");
                items.Add("LiveData report");
            }
            // The theme menu comes after every indexed item, so OnContextMenuCommand has no test
            // for it, and its index is left in the returned value.
            if (DataModel.IsTestVersion())
                ThemeManager.addThemeMenu(new ContextWrap(this, items));
        }
        /// <summary>
        /// The base class handles its own items first and returns the index relative to this
        /// class's items. Each "nIndex-- == 0" test compares and then decrements, so at most one
        /// handler runs. For example, a remaining index of 2 fails the first two tests (2, then 1)
        /// and matches the third, which calls onOpenDataFolder. The return value is the index less
        /// the items counted here, which is negative once a handler has matched.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) onProjectSettings();
            if (nIndex-- == 0) onOpenContainingFolder();
            if (nIndex-- == 0) onOpenDataFolder();
            if (nIndex-- == 0) onOpenExportFolder();
            if (nIndex-- == 0) onOpenProgramDataFolder();
            if (nIndex-- == 0) onOpenDiagnosticsFolder();
            if (nIndex-- == 0) onOpenWorkspaceFolder();
            if (nIndex-- == 0) onOpenNmpInTextEditor();
            if (nIndex-- == 0) onEditToolbars();
            if (nIndex-- == 0) onStartContextMenuPicker();
            if (nIndex-- == 0) onNewGraphView();
            if (nIndex-- == 0) onNewDataView();
            if (nIndex-- == 0) onNewBullsEyeView();
            if (nIndex-- == 0) onNewChartSeries();
            if (nIndex-- == 0) onNewWaypointGroup();
            if (nIndex-- == 0) onNewTinAlongLine();
            if (nIndex-- == 0) onEnableVideoManager();
            // Counted only under the condition that added the export item, so the test items after
            // it keep their indices.
            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false) || GlobalSingleton.RenriNixApplication.GetApplicationType() == ApplicationType.Mobula)
                if (nIndex-- == 0) onExportProjectToNavimodelFormat();
            if (DataModel.IsTestVersion() || TestRobotForm.playing)
            {
                if (nIndex-- == 0) AutoFormTests.s_onAcSkin();
                if (nIndex-- == 0) AutoFormTests.s_onAutoControlTest();
                if (nIndex-- == 0) onLiveDataReport();
            }
            return nIndex;
        }

        private void onLiveDataReport()
        {

                // Each line of the live-data report goes to the log as a separate message.
                foreach (var item in GlobalSingleton.LiveDataHandler.getReport())
                {
                    GlobalSingleton.LogMessage(item);
                }
        }

        /// <summary>
        /// Export runs in a fixed order. The template is seeded first, then the side folder is
        /// copied, and only then is the template project file opened, edited and saved over itself.
        /// </summary>
        private void onExportProjectToNavimodelFormat()
        {
            // A null result means no folder was chosen, and the export ends with nothing created.
            string DestinationPath = EUtil.GetUserFolder("Export as Navimodel Project to ...", "Export", "ExportFolder", @"c:\temp\");
            if (DestinationPath == null) return;

            Directory.CreateDirectory(DestinationPath);
            
            CopyNewNaviModelProject(DestinationPath);
            
            String MyProjectPath = GlobalSingleton.DataModel._ProjectFilePath;
            // This is the template file that CopyNewNaviModelProject has just copied, so that call
            // must come before EditNewProjectWithMyProject opens it.
            string Destinationprojectfilepath = DestinationPath + "\\ProjectExport.nmp";
            // A true result means building the copy paths threw, which ends the export before the
            // project file is edited.
            if (CopyThisToppingsToDestination(MyProjectPath, DestinationPath))
                return;

            XDocument y = EditNewProjectWithMyProject(MyProjectPath, Destinationprojectfilepath);
            {
                y.Save(Destinationprojectfilepath);
            }

            EUtil.showFileReadyMessage(Destinationprojectfilepath, "Project Exported", true, true);
        }

        /// <summary>
        /// Merges the current project into the copied template. The first Events, Videos and
        /// TOPPINGS elements are taken from the source. In the template, every SURVEYS, Runlines,
        /// Pipes and DigitizedLines element is removed, the first NAME is set, and the three
        /// sections are appended to the first CHILDREN. The caller must save the returned document.
        /// </summary>
        private static XDocument EditNewProjectWithMyProject(string projectFilePath, string destinationProjectFilePath)
        {
            string PoejctName = Path.GetFileName(destinationProjectFilePath);
            XElement XMLevents = null;
            XElement XMLCameras = null;
            XElement XMLToppings = null;

            string xmlPath = projectFilePath;
            // FileShare.ReadWrite lets the open project file be read even while another handle has
            // it open for writing.
            using (StreamReader sr = new StreamReader(new FileStream(xmlPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                XDocument x = XDocument.Load(sr);

                // FirstOrDefault yields null when a section is missing; Root is null-checked for a
                // document without a root.
                XMLevents = x.Root?.Descendants("Events")?.FirstOrDefault();
                XMLCameras = x.Root?.Descendants("Videos")?.FirstOrDefault();
                XMLToppings = x.Root?.Descendants("TOPPINGS")?.FirstOrDefault();
            }

            string xmlPath2 = destinationProjectFilePath;
            using (var sr2 = new StreamReader(new FileStream(xmlPath2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                XDocument x2 = XDocument.Load(sr2);
                x2.Root?.Descendants("SURVEYS")?.Remove();
                x2.Root?.Descendants("Runlines")?.Remove();
                x2.Root?.Descendants("Pipes")?.Remove();
                x2.Root?.Descendants("DigitizedLines")?.Remove();

                // The name is the file name with its extension, for example "ProjectExport.nmp".
                x2.Root?.Descendants("NAME")?.FirstOrDefault()?.SetValue(PoejctName);

                XElement XMLChildren = x2.Descendants("CHILDREN")?.FirstOrDefault();

                // XContainer.Add ignores a null argument, so a section missing from the source is
                // simply not added. Elements that already have a parent are cloned by Add.
                XMLChildren?.Add(XMLToppings);
                XMLChildren?.Add(XMLCameras);
                XMLChildren?.Add(XMLevents);
                return x2;

            }
        }

        /// <summary>
        /// Copies the folder that sits next to the project file and is named after it into the
        /// export's ProjectExport folder. For example, C:\jobs\A.nmp gives the source C:\jobs\A. It
        /// returns true only when building the paths throws. A missing source folder returns false,
        /// so the export goes on without it. Exceptions during the copy itself are not caught.
        /// </summary>
        private static bool CopyThisToppingsToDestination(string projectFilePath,string DestinationPath)
        {
            string SourcePath;
            try
            {
                string ProjectName = Path.GetFileNameWithoutExtension(projectFilePath);
                DestinationPath = Path.Combine(DestinationPath, "ProjectExport");
                Directory.CreateDirectory(DestinationPath);
                SourcePath = Path.Combine(Path.GetDirectoryName(projectFilePath), ProjectName);
            }
            catch
            {
                return true;
            }

            if (!Directory.Exists(SourcePath))
                return false;

            //Now Create all of the directories
            foreach (string dirPath in Directory.GetDirectories(SourcePath, "*", SearchOption.AllDirectories))
            {
                // String.Replace maps the source prefix onto the destination, so
                // C:\jobs\A\Toppings becomes <dest>\ProjectExport\Toppings, and the whole tree
                // exists before any file is copied.
                Directory.CreateDirectory(dirPath.Replace(SourcePath, DestinationPath));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string newPath in Directory.GetFiles(SourcePath, "*.*", SearchOption.AllDirectories))
            {
                // Overwrite is on, so a file with the same name, such as a settings file seeded
                // from the template, is replaced by this project's copy.
                File.Copy(newPath, newPath.Replace(SourcePath, DestinationPath), true);
            }
            return false;
        }

        /// <summary>
        /// Seeds the export from the install's NewProject template. The windows and settings
        /// templates are copied into the export's ProjectExport folder under the style's file
        /// names, where the template project file reads them (settings in its Toppings folder),
        /// not into this project's own mandatory-files folder.
        /// </summary>
        private static void CopyNewNaviModelProject(string DestinationPath)
        {
            ProjectStyle myprojectstyle = GlobalSingleton.DataModel.ProjectStyle;
            string BasicProjectFolder = EUtil.GetInstallFolder() + "\\NewProject";
            string Destinationfoldersettings = DestinationPath + "\\ProjectExport";
            string DestinationToppings = Path.Combine(Destinationfoldersettings, "Toppings");

            //Copying Project File
            Directory.CreateDirectory(DestinationToppings);
            Directory.CreateDirectory(Destinationfoldersettings);
            
            // The target names come from the current project style, so they match the names its
            // project file refers to.
            File.Copy(Path.Combine(BasicProjectFolder, "windows.xml"), Path.Combine(Destinationfoldersettings, myprojectstyle.GetWindowsFileNameWithExt()),true);
            File.Copy(Path.Combine(BasicProjectFolder, "Settings.xml"), Path.Combine(DestinationToppings, myprojectstyle.GetSettingsFileNameWithExt()), true);
            // The template project file is placed in the export root, beside the ProjectExport
            // folder, under the name the export code later opens.
            File.Copy(Path.Combine(BasicProjectFolder, "NewProject.nmp"), Path.Combine(DestinationPath, "ProjectExport.nmp"), true);
        }

        void onEditToolbars()
        {
            // Opens the workspace's toolbars file in the data model's text editor.
            string tFile = GlobalSingleton.CurrentWorkspace.GetToolbarsFile();
            GetDataModel().StartTextEditor(tFile, false);
        }
        void onStartContextMenuPicker()
        {
            // Shows a non-modal picker window owned by the main form; its buttons toggle the
            // workspace's menu-filter recording.
            new AutoForm(new ContextPickerSettings(), "Menu Remover", 300).Show(GlobalSingleton.MF, false);
        }
        void onEnableVideoManager()
        {
            GetDataModel().onEnableVideoManager();
        }
        void onOpenNmpInTextEditor()
        {
            GetDataModel().StartTextEditor(GetDataModel()._ProjectFilePath, false);
        }
        void onProjectSettings()
        {
            GetDataModel().onProjectSettings();
        }

        void onOpenContainingFolder()
        {
            EUtil.OpenFolder(GetDataModel()._ProjectFilePath);
        }

        void onOpenProgramDataFolder()
        {
            EUtil.OpenFolder(EUtil.GetProgramDataFolder());
        }
        void onOpenDiagnosticsFolder()
        {
            // The diagnostics folder is the Diagnostics subfolder of the program data folder.
            EUtil.OpenFolder(EUtil.GetProgramDataFolder() + "/Diagnostics");
        }
        void onOpenWorkspaceFolder()
        {
            EUtil.OpenFolder(GlobalSingleton.CurrentWorkspace.Folder.FullName);
        }
        void onOpenExportFolder()
        {
            EUtil.OpenFolder(GlobalSingleton.DataModel.ProjectStyle.GetExportFolderPath());
        }
        void onOpenDataFolder()
        {
            EUtil.OpenFolder(GlobalSingleton.DataModel.ProjectStyle.GetDataFolderPath(null));
        }


        /// <summary>
        /// Both the normal and the selected state use image index 0.
        /// </summary>
        public override int GetImage()
        {
            return 0;
        }
        public override int GetSelectedImage()
        {
            return 0;
        }

        void UpdateTitle()
        {
            var dm = GetDataModel();
            if (dm == null)
                return;
            dm.updateTitle();
        }

        /// <summary>
        /// The same method runs for both load and save, depending on the serializer's direction. It
        /// returns at once when there is no global data model, and on load also when
        /// stopAtNewProject abandons the file, so nothing is read in either case.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            var dataModel = GlobalSingleton.DataModel;
            if (dataModel == null)
                return;
            if (ser.IsLoading())
            {
                if (stopAtNewProject(ser))
                    return;
                GlobalSingleton.LogMessage("Project version " + ser.m_sVersion);
            }


            // Serialized in both directions under "ShownKpAxisStrips", before any settings or
            // child nodes.
            ser.SerializeStringList(ref GlobalSingleton.DataModel.m_vShownStripsTable, "ShownKpAxisStrips");


            var mf = GlobalSingleton.MF;



            // The style is derived from the serializer's file path and supplies the tags and file
            // paths for the settings, geodesy and windows files.
            ProjectStyle projectStyle = ProjectStyle.fromExistingPath(ser.m_sFile);
            // Does work only on load; the matching save happens in SaveSettings after the
            // children.
            LoadUnitsAndGeodesyBeforeSerializingChildren(ser, dataModel, projectStyle);


            base.Serialize(ser);


            // Runs after base.Serialize, so on load the node named by the saved active-runline
            // path has already been created by the children pass.
            SerializeSettingsAfterSerializingChildren(ser, dataModel, projectStyle);


            // The tree name is taken from the project style after each load or save.
            EModel.Name = dataModel.ProjectStyle.GetProjectNameForProjectTree();
            UpdateTitle();

            Refresh(this);

            // On load, the reference manager stored in Temp under "refmanager" is applied only
            // after every child node exists.
            if (ser.IsLoading())
                (Temp.get("refmanager", false) as ENMSelectable.RefManager).apply();
        }

        

        

        
        // What happens when Serializing Handled By an Object
        private void LoadUnitsAndGeodesyBeforeSerializingChildren(ESerializer serializer, DataModel dataModel, ProjectStyle projectStyle)
        {
            // Saving returns here; settings and geodesy are written from SaveSettings instead.
            if (serializer.IsSaving())
                return;

            // Settings are read first, and they also set the main form's lock state before any
            // child node loads.
            SerializeSettingsLoadUnits(serializer, dataModel, projectStyle);

            SerializeSettingsLoadGeodesy(serializer, dataModel, projectStyle);
        }

        private void SerializeSettingsAfterSerializingChildren(ESerializer serializer, DataModel dataModel, ProjectStyle projectStyle)
        {
            // Loading reads only the window config at this point. Saving writes the settings and
            // geodesy files and then the windows and toolbars. Both directions then handle the
            // active runline and the data model, in that order.
            if (serializer.IsLoading()) {
                SerializeSettingLoadWindowConfig(serializer, projectStyle);
            }
            else {
                SaveSettings(serializer, dataModel, projectStyle);
            }
            serializeActiveRunline(serializer, dataModel);
            dataModel.Serialize(serializer);
        }

        /// <summary>
        /// Always reported as expanded, so the root's children stay visible in the tree.
        /// </summary>
        public override bool IsExpanded()
        {
            return true;
        }

        internal void onNewGraphView()
        {
            // Graph, data and bulls-eye views all go under the data model's Views container, not
            // directly under this node.
            Views v = GetDataModel().GetViews();

            GraphWindowNode n = new GraphWindowNode();
            v.AddChild(n, true);
        }
        internal void onNewDataView()
        {
            Views v = GetDataModel().GetViews();

            DataViewWindowNode n = new DataViewWindowNode();
            v.AddChild(n, true);
        }
        internal void onNewBullsEyeView()
        {
            Views v = GetDataModel().GetViews();

            BullsEyeWindowNode n = new BullsEyeWindowNode();
            v.AddChild(n, true);


        }
        public void onNewChartSeries()
        {
            GetDataModel().onNewChartSeries();
        }
        public void onNewWaypointGroup()
        {
            GetDataModel().onNewWaypointGroup();
        }
        void onNewLevelAdjuster()
        {
            GetDataModel().onNewLevelAdjuster();
        }

        void onNewTinAlongLine()
        {
            GetDataModel().onNewTinAlongLine();
        }

        /// <summary>
        /// Every addition re-sorts the children, so tree order always follows the rank list in
        /// sortChildren.
        /// </summary>
        public override void AddChild(ESelectable sel)
        {
            base.AddChild(sel);
            sortChildren();
        }

        /// <summary>
        /// A node's rank is its type name's index in this list. The first block takes indices 0 to
        /// 49. Empty strings pad the list to 100 entries, so the second block starts at index 100,
        /// with LiveFolderManager at 100 up to SyncRoot at 111. Types not in the list rank 99,
        /// which falls between the two blocks, or 100 when hasVisible is false, which ties with
        /// LiveFolderManager.
        /// </summary>
        public override void sortChildren()
        {
            List<string> typeOrder = new List<string>();
            typeOrder.Add(MapsManager.s_GetTypeName());
            typeOrder.Add(RunlineManager.s_GetTypeName());
            typeOrder.Add(SurveysManager.s_GetTypeName());
            typeOrder.Add(TinManager.s_GetTypeName());
            typeOrder.Add(EToppingManager.s_GetTypeName());
            typeOrder.Add(GraphsManager.s_GetTypeName());
                typeOrder.Add(TrackManager.s_GetTypeName());
            typeOrder.Add(EventManager.s_GetTypeName());
            typeOrder.Add(WaypointManager.s_GetTypeName());
            typeOrder.Add(obsolete_E3DModelList.s_GetTypeName());
            typeOrder.Add(BlueROV.s_GetTypeName());
            typeOrder.Add(VideoRayDefender.s_GetTypeName());
            typeOrder.Add(LevelAdjustersManager.s_GetTypeName());
            typeOrder.Add(EPipesManager.s_GetTypeName());
            typeOrder.Add(BarSweepManager.s_GetTypeName());
            typeOrder.Add(LinesManager.s_GetTypeName());
            typeOrder.Add(FivePointsManager.s_GetTypeName());
            typeOrder.Add(DisplayLinesManager.s_GetTypeName());
            typeOrder.Add(GeneralPolylineManager.s_GetTypeName());
            typeOrder.Add(AttributedLinesManager.s_GetTypeName());
            typeOrder.Add(PointCloudManager.s_GetTypeName());
            typeOrder.Add(MemPontcloudsManager.s_GetTypeName());
            typeOrder.Add(DrawingManager.s_GetTypeName());
            typeOrder.Add(ContoursManager.s_GetTypeName());
            typeOrder.Add(PipetrackerManager.s_GetTypeName());
            typeOrder.Add(P5PipesManager.s_GetTypeName());
            typeOrder.Add(ImagingSeriesManager.s_GetTypeName());
            typeOrder.Add(GeoImagingSeriesManager.s_GetTypeName());
            typeOrder.Add(MeasuresManager.s_GetTypeName());
            typeOrder.Add(FlagsManager.s_GetTypeName());
            typeOrder.Add(CrossProfManager.s_GetTypeName());
            typeOrder.Add(EOnline.s_GetTypeName());
            typeOrder.Add(NaviPacConnectionNode.s_GetTypeName());
            typeOrder.Add(VectorHierarchy.s_GetTypeName());
            typeOrder.Add(RoutesFolder.s_GetTypeName());
            typeOrder.Add(NMKml.s_GetTypeName());
            typeOrder.Add(CoverageAssist.s_GetTypeName());
            typeOrder.Add(SegYManager.s_GetTypeName());
            typeOrder.Add(ExcavatorSetupNode.s_GetTypeName());
            typeOrder.Add(BuoyManager.s_GetTypeName());
            typeOrder.Add(VirtualBuoyManager.s_GetTypeName());
            typeOrder.Add(SyntheticBuoyManager.s_GetTypeName());
            typeOrder.Add(WellManager.s_GetTypeName());
            typeOrder.Add(TrenchingRoute.s_GetTypeName());
            typeOrder.Add(NaviModel.Tide.Tide.s_GetTypeName());
            typeOrder.Add(RovMissionManager.s_GetTypeName());
            typeOrder.Add(CorridorCoverage.s_GetTypeName());
            typeOrder.Add(RovControl.s_GetTypeName());
            typeOrder.Add(StatisticalGraphs.s_GetTypeName());
            typeOrder.Add(WaterfallManager.s_GetTypeName());

            // The padding keeps the second block's ranks fixed at 100 and above however long the
            // first block grows, as long as it stays under 100 entries.
            while (typeOrder.Count < 100)
                typeOrder.Add("");

            typeOrder.Add(LiveFolderManager.s_GetTypeName());
            typeOrder.Add(NmMove3ProjectManager.s_GetTypeName());
            typeOrder.Add(VideoManager.s_GetTypeName());
            typeOrder.Add(LiveDataManager.s_GetTypeName());
            typeOrder.Add(E3DModelManager.s_GetTypeName());
            typeOrder.Add(CameraPathManager.s_GetTypeName());
            typeOrder.Add(Views.s_GetTypeName());
            // These three types are listed by literal name rather than through s_GetTypeName.
            typeOrder.Add("BASEMAP");
            typeOrder.Add("Profiles");
            typeOrder.Add("Camera");
            typeOrder.Add(StarfixRoot.s_GetTypeName());
            typeOrder.Add(SyncRoot.s_GetTypeName());
            m_Children.Sort(new SelectableNodeSorter(typeOrder.ToArray()));
        }

        /// <summary>
        /// Reads the geodesy file path stored under the style's tag, with an empty default, and
        /// resolves it against the project folder. An empty tag, a missing file or any load
        /// exception leaves the data model's current geodesy unchanged.
        /// </summary>
        private void SerializeSettingsLoadGeodesy(ESerializer ser, DataModel dm, ProjectStyle projectStyle)
        {
            string GeodesyFilePathFromMain = "";
            ser.SerializeString(ref GeodesyFilePathFromMain, projectStyle.GetGeodesyProjectFileTag(), "");
            if (string.IsNullOrEmpty(GeodesyFilePathFromMain))
                return;
            string geoPath = Alvetro.Common.Utils.PathTool.getAbsolutePath(dm.getProjectFolder(), GeodesyFilePathFromMain);
            if (!File.Exists(geoPath))
                return;
            try
            {
                SimpleGeodesy geodesy = SimpleGeodesy.Load(EFile.ReadAllText(geoPath, true));
                dm.setGeodesy(geodesy);
            }

            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Builds a fresh ProjectSettings from the file named under the style's settings tag,
        /// resolved against the project folder, and replaces the data model's settings with it.
        /// </summary>
        private void SerializeSettingsLoadUnits(ESerializer serializer, DataModel dataModel, ProjectStyle projectStyle)
        {

            string ProjectSettingsPathPath = "";
            serializer.SerializeString(ref ProjectSettingsPathPath, projectStyle.GetSettingsProjectFileTag());
            string ProjectLoadPath = PathTool.getAbsolutePath(dataModel.getProjectFolder(), ProjectSettingsPathPath);

            ProjectSettings tempSettings = new ProjectSettings(true);
            tempSettings.LoadXMLSettings(ProjectLoadPath);

            dataModel.projectSettings = tempSettings;

            //provides at least some measure of uniform behaviour on lock/unlock when loading
            if (String.IsNullOrEmpty(tempSettings.generalSettings.ProjectPassword) == GlobalSingleton.MF.IsLocked)
                GlobalSingleton.MF.LockUnlock();
        }

        private void SerializeSettingLoadWindowConfig(ESerializer serializer, ProjectStyle projectStyle)
        {


            string LoadPath = "";
            serializer.SerializeString(ref LoadPath, projectStyle.GetWindowsProjectFileTag());
            // The file loaded is the one the project style names. The value just read from the tag
            // is replaced by the out value, and the load is skipped when there is no main form.
            string MyFile = projectStyle.GetWindowsFilePath(out LoadPath);
            GlobalSingleton.MF?.loadWindowConfig(MyFile);


        }
        /// <summary>
        /// The settings file is written before its path tag is serialized, and the geodesy tag is
        /// written even when no geodesy exists and no geodesy file is written.
        /// </summary>
        private void SaveSettings(ESerializer serializer, DataModel dataModel, ProjectStyle projectStyle)
        {

            string SavePath, MyFile;
            // The returned path is where the file is written; the out value is what gets stored in
            // the project file under the tag.
            MyFile = projectStyle.GetSettingsFilePath(out SavePath);
            dataModel.projectSettings.SaveXMLSettings(MyFile);

            serializer.SerializeString(ref SavePath, projectStyle.GetSettingsProjectFileTag());


            //GEODESY SETTINGS
            string geoPath, geoFile;
            geoPath = projectStyle.GetGeodesyFilePath(out geoFile);
            SimpleGeodesy geodesy = dataModel.GetGeodesy();
            if (geodesy != null)
                EFile.WriteAllText(geoPath, geodesy.Save());
            serializer.SerializeString(ref geoFile, projectStyle.GetGeodesyProjectFileTag());

            // Windows and toolbars are saved last, through the data model with the same
            // serializer.
            dataModel.saveWindowsAndToolbars(serializer);
        }



        /// <summary>
        /// While the test robot is playing, a load is never abandoned.
        /// </summary>
        static bool stopAtNewProject(ESerializer ser)
        {
            bool abandonLoad = false;
            if (TestRobotForm.playing)
                return false;
            abandonLoad |= StopOnLoadNewerProjectVersion(ser);
            return abandonLoad;
        }
        /// <summary>
        /// Returns false when the file is not newer than the running application. Otherwise it sets
        /// the save-extra confirmation request first, so later saves ask again even if loading goes
        /// on. Any answer other than No continues the load.
        /// </summary>
        private static bool StopOnLoadNewerProjectVersion(ESerializer ser)
        {
            if (!ser.LoadingVersionNewerThan(EUtil.GetApplicationVersionSVNRevCompensated()))
                return false;


            GlobalSingleton.DataModel.setSaveExtraYesRequest($"Project was from a future version of {GlobalSingleton.RenriNixApplication.GetApplicationType()}, and may not have loaded properly.\nAre you sure you want to save, and potential loose data this version of NaviModel don't know of?");
            if (EMessageBox.Show("" +
                                      "" + "The project you are opening was saved with a newer version of NaviModel and may not load properly.\n" +
                                      "\n" +
                                      "" + "An attempt can be made to load the project, but you will not be allowed to save changes you make to it.\n" +
                                      "\n" +
                                      "" + "It is recommended that you update your software.\n" +
                                      "\n" +
                                      "" + "Your version:     " + EUtil.GetApplicationVersionSVNRevCompensated() + "\n" +
                                      "" + "Project version: " + ser.m_sVersion + "\n" +
                                      "\n" +
                                      "" + "Proceed?",
                                      "Opening future project...", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.No)
                return false;


            // On No, creating a new project is queued with BeginInvoke, so it runs on the UI
            // thread after this load has unwound; returning true makes Serialize stop at once.
            GlobalSingleton.MF.BeginInvoke(new voiddel(GlobalSingleton.MF.onCreateNewProject));
            return true;
        }

        /// <summary>
        /// Parameterless delegate used only for the BeginInvoke call above.
        /// </summary>
        private delegate void voiddel();


        /// <summary>
        /// On save it stores the current kp provider's node path, or an empty string when there is
        /// none. On load it looks the path up as an NMRunline and sets it as kp provider when
        /// found. Exceptions during the lookup are logged, not thrown.
        /// </summary>
        static void serializeActiveRunline(ESerializer ser, DataModel dm)
        {
            string runlinepath = "";
            if (ser.IsSaving())
            {
                NMRunline r = GlobalSingleton.DataModel.GetKpProvider();
                if (r != null)
                    runlinepath = r.getNodePath();
            }
            ser.SerializeString(ref runlinepath, "ActiveRunline");
            if (ser.IsLoading())
            {
                // Try load kp provider
                try
                {
                    if (runlinepath == null)
                        return;
                    var rl = dm?.getNodeObject(runlinepath) as NMRunline;
                    if (rl != null)
                        dm?.SetKpProvider(rl);
                }
                catch (Exception ex)
                {

                    ECrashLog.writeLogLine("Expected in HMD Remote " + ex.ToString());

                }
            }

            // Force kp provider at load-time
            var ro = Temp.get("SetActiveRunline") as NMRunline;
            // This check sits outside the IsLoading block, so a runline stored in Temp under
            // "SetActiveRunline" also replaces the kp provider during a save.
            if (ro != null)
            {
                dm?.SetKpProvider(ro);
            }
        }


        /// <summary>
        /// Returns the existing Views child, or creates one. AddChild re-sorts the children, so a
        /// new Views lands at rank 106.
        /// </summary>
        public Views GetViews()
        {
            Views v = getChild<Views>();//use extension method
            if (v != null)
                return v;
            v = new Views();
            AddChild(v);
            return v;
        }


        /// <summary>
        /// Three buttons: Start (index 0) is enabled only when recording is off, Stop (index 1)
        /// only when it is on, and Save (index 2) always.
        /// </summary>
        private class ContextPickerSettings : AutoForm.Host
        {
            public void ExposeGui(AutoControl.Handler v)
            {

                v.LabelHeader("ContextMenu Picking");
                v.Label("After clicking start, select the context menu items " +
                     "which should be removed. The context menu item will not trigger in this mode, but will just be removed.");
                v.Buttons("", new[] { "Start", "Stop", "Save" }, HandleButtonClick, new[] { !GlobalSingleton.CurrentWorkspace.MenuFilterRecording, GlobalSingleton.CurrentWorkspace.MenuFilterRecording, true });
            }

            private void HandleButtonClick(int index)
            {
                // Save writes the workspace's context menu filter without changing the recording
                // state.
                if (index == 2)
                {
                    GlobalSingleton.CurrentWorkspace.SaveContextMenuFilter();
                    return;
                }
                // Start sets recording on and Stop sets it off. The tree's SkipContextClick
                // mirrors it, so while recording, a chosen menu item is removed instead of run.
                GlobalSingleton.CurrentWorkspace.MenuFilterRecording = index == 0;
                TreeViewStrategy.SkipContextClick = GlobalSingleton.CurrentWorkspace.MenuFilterRecording;
            }
        }

        /// <summary>
        /// Orders nodes by their rank in the given list; equal ranks compare as equal.
        /// </summary>
        public class SelectableNodeSorter : IComparer
        {
            private string[] typeOrder;
            public SelectableNodeSorter(string[] typeOrder)
            {
                this.typeOrder = typeOrder;
            }
            public int Compare(object x, object y)
            {
                int xi = getIndex(x);
                int yi = getIndex(y);
                return xi.CompareTo(yi);
            }

            private int getIndex(object o)
            {
                var n = o as ENMSelectable;
                // Objects that are not ENMSelectable rank -1 and sort before every known type.
                if (n == null)
                    return -1;
                string type = n.GetTypeName();
                // Linear search on each comparison; the first matching entry gives the rank.
                for (int i = 0; i < typeOrder.Length; i++)
                {
                    if (typeOrder[i] == type)
                        return i;
                }
                // Fallback for types not in the list: hidden-capable nodes rank 99, and those
                // without a visible property rank 100.
                if (!n.hasVisible())
                    return 100;
                return 99;
            }
        }
    }
}
