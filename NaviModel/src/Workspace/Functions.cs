/*
 * Keeps one process-wide registry that maps lower-case keys to the entries menus and toolbars are
 * built from. Each entry pairs a label and category with an action, an optional icon and optional
 * enable or check predicates. Callers find entries by key through GetFunction or by label through
 * getFunctionFromText. The icon helpers create two kinds of icon: a HardIcon holding a bitmap
 * fetched once, or a ResourceIcon that looks the theme up on every request. The predicates read
 * global state (the current view, the survey, the selected point cloud) each time they are polled
 * and ignore the parameter dictionary.
 */
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.OnlineConnection;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Database;
using NaviModel.Pointcloud.Memory;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Windows.Forms;
using static WeifenLuo.WinFormsUI.Docking.DockPanel;

namespace NaviModel.Workspace
{
    public partial class Functions
    {
        /// <summary>
        /// Gets the icon from the icon list.
        /// </summary>
        /// <param name="name">The name of the Icon.</param>
        /// <returns></returns>
        public static IWorkspaceIcon getIconImage(string name)
        {
            // The bitmap is fetched from EUtil right here and held by the HardIcon. Later requests
            // get that same image whatever size they ask for, and a theme change does not affect
            // it. Every getIconImage call in the registry runs once, while the dictionary is being
            // built.
            return new HardIcon(EUtil.getIconImage(name));
        }

        /// <summary>
        /// Gets the theme icon.
        /// </summary>
        /// <param name="resource">Name of the icon.</param>
        /// <returns></returns>
        public static Bitmap GetThemeIcon(string resource)
        {
            // Returns a plain Bitmap rather than an IWorkspaceIcon, so the result cannot be passed
            // as a WorkspaceFunction icon. The size is whatever the theme manager's one-argument
            // overload gives.
            return ThemeManager.current.GetThemeBitmap(resource);
        }

        /// <summary>
        /// Gets a resized icon using the theme manager.
        /// </summary>
        /// <param name="resource">Name of the Icon.</param>
        /// <param name="size">Width and Height of the Icon in pixel.</param>
        /// <returns></returns>
        public static Bitmap GetThemeIcon(string resource, int size)
        {
            // Does the same lookup a ResourceIcon makes on each request, but once, with the size
            // fixed by this caller.
            return ThemeManager.current.GetThemeBitmap(resource, size);
        }

        /// <summary>
        /// Gets a 64x64 icon using the theme mananger but as a WorkspaceIcon.
        /// </summary>
        /// <param name="resource">Name of the theme icon.</param>
        /// <returns></returns>
        public static IWorkspaceIcon GetThemeIcon2(string resource)
        {
            // No bitmap is loaded here; the ResourceIcon only stores the resource name. The size
            // is picked later by whoever asks: the WorkspaceFunction.Icon property asks for 32,
            // and getIcon passes the caller's size. Because the lookup runs on each request, icons
            // made this way follow the current theme, unlike getIconImage ones.
            return new ResourceIcon(resource);
        }

        //
        //
        // BOOLEAN FUNCTIONS
        //
        //

        private static bool currentViewExists(System.Collections.Generic.Dictionary<string, string> pars)
        {
            // The parameters are ignored; enablement depends only on whether a view has been set
            // up.
            if (GlobalSingleton.glp != null)
            {
                // Serves as isEnabled for the view-dependent entries such as 2D, North Up,
                // bounding box, surface grid and the point toggles. Those stay disabled until glp
                // has been assigned.
                return true;
            }
            else
            {
                // Reached while glp is null, so every entry using this predicate reports disabled.
                return false;
            }
        }


        /// <summary>
        /// Returns the shared registry instance, not a copy, so a change to its properties is seen
        /// by every caller. A miss returns null, and callers must check for that. Example:
        /// "NewProject" becomes "newproject" and finds the New Project entry; "Foo" finds nothing
        /// and gives null.
        /// </summary>
        public static WorkspaceFunction GetFunction(string sKey)
        {
            // Keys are lowercased before lookup, so callers may pass any casing, but a key only
            // matches if it was stored in lowercase. A null key throws rather than returning null.
            return FunctionList.TryGetValue(sKey.ToLower(), out var value) ? value : null;
        }

        /// <summary>
        /// This static readonly initializer runs once, when Functions is first used. A repeated key
        /// would make Dictionary throw during type initialization. Building it also subscribes the
        /// four recent-list containers to RecentMenu's update delegates through their ref
        /// constructors. The Toolbars container builds new entries each time its sub items are
        /// requested, and each entry captures its toolbar t, so its check state always reads that
        /// toolbar's current Visible. The NaviScan entry has no icon, so its Icon is null.
        /// </summary>
        private static readonly Dictionary<string, WorkspaceFunction> FunctionList = new Dictionary<string, WorkspaceFunction>()
        {
            // One entry per element name of the default menus (Menus.GetDefault) and toolbars (Toolbars.GetDefault), keyed in
            // lower case. Text, description and icon are the method's own [Caption]/[WindowsTarget]/[Icon]/[BigButton] where it
            // has them, else made from the key. Keys with no method in the program (ReleaseNotes, newGeoRef, fadeButton,
            // PointCloudEdgeDetection, PCRegionToolButton) have no entry, so the menus leave them out.
            { "separator", new WorkSpaceSeparator() },

            // File menu
            { "newproject", new WorkspaceFunction("New Project", "File", p => GlobalSingleton.MF.onNewProject(), null, getIconImage("newproject")) },
            { "opentoolstripbutton", new WorkspaceFunction("Open Project", "File", p => GlobalSingleton.DataModel.onOpenProject(), "Open DataModel", GetThemeIcon2("Open_32")) },
            { "addfiletoproject", new WorkSpaceContainer("Add File to Project", () => GlobalSingleton.DataModel.getAddFilesToProjectMenu()) },
            { "import", new WorkspaceFunction("Import", "File", p => GlobalSingleton.DataModel.onImport(), null, getIconImage("import")) },
            { "dropmerge", new WorkspaceFunction("Drop Merge", "File", p => GlobalSingleton.DataModel.onDropMultiple(), null, getIconImage("dropmerge")) },
            { "connecttonaviedit", new WorkspaceFunction("Connect to NaviEdit", "File", p => GlobalSingleton.DataModel.onConnectToNaviEdit(), null, getIconImage("connecttonaviedit")) },
            { "connecttocariships", new WorkspaceFunction("Connect to CARIS HIPS", "File", p => GlobalSingleton.DataModel.onConnectToCaris(), null, getIconImage("connecttocariships")) },
            { "connecttostarfix", new WorkspaceFunction("Connect to Starfix", "File", p => GlobalSingleton.DataModel.onConnectToStarfix(), null, getIconImage("connecttostarfix")) },
            { "connecttowmts", new WorkspaceFunction("Connect to WMTS", "File", p => GlobalSingleton.DataModel.onConnectToWMTS(), null, getIconImage("connecttowmts")) },
            { "savetoolstripbutton", new WorkspaceFunction("Save Project", "File", p => GlobalSingleton.DataModel.onSaveProject(), null, getIconImage("savetoolstripbutton")) },
            { "saveprojectas", new WorkspaceFunction("Save Project As", "File", p => GlobalSingleton.DataModel.OnSaveAs(), null, getIconImage("saveprojectas")) },
            { "autosaveproject", new WorkspaceFunction("Auto Save Project", "File", p => GlobalSingleton.DataModel.OnAutoSave(), null, getIconImage("autosaveproject")) },
            { "zipproject", new WorkspaceFunction("Zip Project", "File", p => GlobalSingleton.DataModel.onZipProject(), null, getIconImage("zipproject")) },
            { "recentproject", new WorkSpaceContainer("Recent Projects", () => GlobalSingleton.DataModel.getRecentProjectsMenu(), ref RecentMenu.OnRecentProjectsUpdate) },
            { "recentterrain", new WorkSpaceContainer("Recent Terrains", () => GlobalSingleton.DataModel.getRecentTerrainsMenu(), ref RecentMenu.OnRecentTerrainsUpdate) },
            { "recentfolders", new WorkSpaceContainer("Recent Folders", () => GlobalSingleton.DataModel.getRecentFoldersMenu(), ref RecentMenu.OnRecentFoldersUpdate) },
            { "recentfiles", new WorkSpaceContainer("Recent Files", () => GlobalSingleton.DataModel.getRecentFilesMenu(), ref RecentMenu.OnRecentFilesUpdate) },
            { "exit", new WorkspaceFunction("Exit", "File", p => GlobalSingleton.MF.onExit(), null, getIconImage("exit")) },

            // View menu
            { "projecttree", new WorkspaceFunction("Project Tree", "View", p => GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._TreeForm), null, getIconImage("projecttree")) },
            { "objectproperties", new WorkspaceFunction("Object Properties", "View", p => GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._PropForm), null, getIconImage("objectproperties")) },
            { "joblist", new WorkspaceFunction("Job List", "View", p => GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._JobListForm), null, getIconImage("joblist")) },
            { "logwindow", new WorkspaceFunction("Log Window", "View", p => GlobalSingleton.MF.showLogWindow(), null, getIconImage("logwindow")) },
            { "undoredohistory", new WorkspaceFunction("Undo Redo History", "View", p => GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._HistoryWindow), null, getIconImage("undoredohistory")) },
            { "kpaxis", new WorkspaceFunction("KP Axis", "View", p => GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._KpAxisWindow), null, getIconImage("kpaxis")) },
            { "longprofile", new WorkspaceFunction("Long Profile", "View", p => GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._LongProfileWindow), null, getIconImage("longprofile")) },
            { "videowindow", new WorkspaceFunction("Video Window", "View", p => GlobalSingleton.MF.toggleForm(VideoWindow.Instance), null, getIconImage("videowindow")) },
            { "eventwindow", new WorkspaceFunction("Event Window", "View", p => GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._EventWindow), null, getIconImage("eventwindow")) },
            { "pointcleaningtoolbox", new WorkspaceFunction("Point Cleaning Toolbox", "View", p => GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._PointCleaningToolbox), null, getIconImage("pointcleaningtoolbox")) },
            // One item per toolbar of the window, switching it on and off as the toolbar panel's context menu does (ToolbarTools)
            { "toolbars", new WorkSpaceContainer("Toolbars", () => GlobalSingleton.MF.GetToolbars().Select(t => new WorkspaceFunction(WorkspaceXML.GetStringFromXml(t.Text), "View",
                p => { t.Visible = !t.Visible; GlobalSingleton.updateAllViews(); }, isChecked: p => t.Visible)).ToList()) },
            { "lightsettings", new WorkspaceFunction("Light Settings", "View", p => GlobalSingleton.DataModel.onLightSettings(), null, getIconImage("lightsettings")) },
            { "resetwindowpositions", new WorkspaceFunction("Reset Window Positions", "View", p => GlobalSingleton.MF.onResetWindowLayout(), null, getIconImage("resetwindowpositions")) },

            // Tools menu
            { "setupgeodesy", new WorkspaceFunction("Setup Geodesy", "Tools", p => GlobalSingleton.DataModel.onSetupGeodesyProjection(), null, getIconImage("setupgeodesy")) },
            { "measurebutton", new WorkspaceFunction("Measure", "Tools", p => GlobalSingleton.DataModel.onMeasure(), null, getIconImage("measurebutton")) },
            { "recordingpanel", new WorkspaceFunction("Recording Panel", "Tools", p => CameraPathManager.onOpenRecordingPanel(), null, getIconImage("recordingpanel")) },
            { "visualworksxpchecker", new WorkspaceFunction("VisualWorks XP Checker", "Tools", p => GlobalSingleton.DataModel.onVisualWorksCrossProfileChecker(), null, getIconImage("visualworksxpchecker")) },
            { "nedmonitor", new WorkspaceFunction("Ned Monitor", "Tools", p => GlobalSingleton.DataModel.onNedMonitor(), null, getIconImage("nedmonitor")) },
            { "sbdsplitter", new WorkspaceFunction("SBD Splitter", "Tools", p => GlobalSingleton.DataModel.onSbdSplitter(), null, getIconImage("sbdsplitter")) },
            { "textfilecomparer", new WorkspaceFunction("Text File Comparer", "Tools", p => GlobalSingleton.DataModel.onTextFileComparer(), null, getIconImage("textfilecomparer")) },
            { "llzxyzconverter", new WorkspaceFunction("LLZ XYZ Converter", "Tools", p => GlobalSingleton.DataModel.onLLZtoXYZConverter(), null, getIconImage("llzxyzconverter")) },
            { "fileassociations", new WorkspaceFunction("File Associations", "Tools", p => GlobalSingleton.DataModel.onFileAssociations(), null, getIconImage("fileassociations")) },
            { "workspace", new WorkspaceFunction("Workspace", "Tools", p => GlobalSingleton.MF.onWorkspace(), null, getIconImage("workspace")) },
            { "projectsettings", new WorkspaceFunction("Project Settings", "Tools", p => GlobalSingleton.DataModel.onProjectSettings(), "Project Settings", getIconImage("projectsettings")) },
            { "createprojectbundle", new WorkspaceFunction("Create Project Bundle", "Tools", p => GlobalSingleton.DataModel.onCreateProjectBundle(), null, getIconImage("createprojectbundle")) },
            { "options", new WorkspaceFunction("General Settings...", "Tools", p => GlobalSingleton.DataModel.onOptions(), "Options", getIconImage("options")) },

            // Help menu
            { "graphics", new WorkspaceFunction("Graphics Properties", "Help", p => GlobalSingleton.DataModel.onGraphics(), "Diagnostics about the OpenGL driver of your computer", getIconImage("graphics")) },
            { "manual", new WorkspaceFunction("Manual", "Help", p => Goto.onManual(), null, getIconImage("manual")) },
            { "showusaproblem", new WorkspaceFunction("Show us a Problem", "Help", p => GlobalSingleton.DataModel.onShowUsProblem(), null, getIconImage("showusaproblem")) },
            { "fixprogramresolution", new WorkspaceFunction("Fix Program Resolution", "Help", p => GlobalSingleton.DataModel.onProgramResolution(), null, getIconImage("fixprogramresolution")) },
            { "searchforhelp", new WorkspaceFunction("Search for Help", "Help", p => GlobalSingleton.DataModel.onSearchHelp(), null, getIconImage("searchforhelp")) },
            { "downloadsite", new WorkspaceFunction("Download Site", "Help", p => Goto.onDownloadSite(), null, getIconImage("downloadsite")) },
            { "compatibilitymatrix", new WorkspaceFunction("Compatibility Matrix", "Help", p => GlobalSingleton.DataModel.onNaviEditCompatibilityMatrix(), null, getIconImage("compatibilitymatrix")) },
            { "licenceactivator", new WorkspaceFunction("License Activator", "Help", p => GlobalSingleton.DataModel.onLicenceActivator(), "Activate NaviSuite license", getIconImage("licenceactivator")) },
            { "about", new WorkspaceFunction("About NaviModel...", "Help", p => GlobalSingleton.DataModel.onAbout(), "About NaviModel3", getIconImage("about")) },

            // File and View toolbars
            { "onconnect", new WorkspaceFunction("Connect", "File", p => GlobalSingleton.DataModel.onConnect(), null, getIconImage("onconnect")) },
            { "toggle2dbutton", new WorkspaceFunction("2D", "View", p => DataModel.s_onToggle2D(), null, GetThemeIcon2("Toggle2D_32"), isEnabled: currentViewExists) },
            { "ontoggleboundingbox", new WorkspaceFunction("Toggle Bounding Box", "View", p => GlobalSingleton.DataModel.onDrawBoundingBox(), null, getIconImage("ontoggleboundingbox"), isEnabled: currentViewExists) },
            { "togglesurfacegrid", new WorkspaceFunction("Toggle Surface Grid", "View", p => GlobalSingleton.DataModel.onToggleSurfaceGrid(), null, getIconImage("togglesurfacegrid"), isEnabled: currentViewExists) },
            { "onnorthup", new WorkspaceFunction("North Up", "View", p => GlobalSingleton.DataModel.onNorthUp(), null, getIconImage("onnorthup"), isEnabled: currentViewExists) },
            { "toggleprofilebutton", new WorkspaceFunction("Toggle Profile", "View", p => GlobalSingleton.DataModel.onToggleProfile(), null, getIconImage("toggleprofilebutton")) },
            { "addcamerakey", new WorkspaceFunction("Add Camera Key", "View", p => GlobalSingleton.DataModel.onAddCameraKey(), "Add key to camera path", getIconImage("addcamerakey")) },

            // DTM toolbar
            { "selectpalette", new WorkspaceFunction("Select Palette", "DTM", p => GlobalSingleton.DataModel.onPalette(), null, getIconImage("selectpalette"), isEnabled: HasSurvey) },
            { "fillsecondarybutton", new WorkspaceFunction("Fill secondary map", "DTM", p => GlobalSingleton.DataModel.onFillSecondary(), "Toggle fill 'secondary' map", getIconImage("fillsecondarybutton"), isEnabled: currentViewExists) },
            { "opacitybutton", new WorkspaceFunction("Adjust Opacity", "DTM", p => GlobalSingleton.DataModel.onOpacity(), null, getIconImage("opacitybutton"), isEnabled: HasSurvey) },
            { "showpoints", new WorkspaceFunction("Toggle Points", "DTM", p => GlobalSingleton.DataModel.onTogglePoints(), null, GetThemeIcon2("Points_32"), isEnabled: currentViewExists) },
            { "showaccepted", new WorkspaceFunction("Show Accepted", "DTM", p => GlobalSingleton.DataModel.onToggleAccepted(), null, getIconImage("showaccepted"), isEnabled: currentViewExists) },
            { "showrejected", new WorkspaceFunction("Show Rejected", "DTM", p => GlobalSingleton.DataModel.onToggleRejected(), null, getIconImage("showrejected"), isEnabled: currentViewExists) },
            { "bigger", new WorkspaceFunction("Bigger", "DTM", p => GlobalSingleton.DataModel.onBiggerPoints(), null, getIconImage("bigger"), isEnabled: currentViewExists) },
            { "smaller", new WorkspaceFunction("Smaller", "DTM", p => GlobalSingleton.DataModel.onSmallerPoints(), null, getIconImage("smaller"), isEnabled: currentViewExists) },

            // Tools, Video and KP toolbars
            { "digitizebutton", new WorkspaceFunction("Digitize", "Tools", p => GlobalSingleton.DataModel.onNewDigitizedLine(), null, getIconImage("digitizebutton")) },
            { "newwaypointbutton", new WorkspaceFunction("New Waypoint", "Tools", p => GlobalSingleton.DataModel.onNewWaypoint(), null, getIconImage("newwaypointbutton")) },
            { "newchartbutton", new WorkspaceFunction("New Chart", "Tools", p => GlobalSingleton.DataModel.onNewChart(), null, getIconImage("newchartbutton")) },
            { "bringvideo", new WorkspaceFunction("Bring Video", "Video", p => GlobalSingleton.DataModel.onBringVideo(), "Bring Video to picked position", GetThemeIcon2("BringVideo_32")) },
            { "videobackward", new WorkspaceFunction("Small Jump Backward", "Video", p => GlobalSingleton.DataModel.onVideoSmallJumpBackward(), "Jump back by 10 seconds", GetThemeIcon2("SmallJumpBackward_32")) },
            { "videoforward", new WorkspaceFunction("Small Jump Forward", "Video", p => GlobalSingleton.DataModel.onVideoSmallJumpForward(), "Jump ahead by 10 seconds", GetThemeIcon2("SmallJumpForward_32")) },
            { "videoplay", new WorkspaceFunction("Video Play", "Video", p => GlobalSingleton.DataModel.onTogglePlayPause(), null, getIconImage("videoplay")) },
            { "videodecrease", new WorkspaceFunction("Decrease Play Speed", "Video", p => GlobalSingleton.DataModel.onVideoDecreasePlaySpeed(), "Decrease play speed", GetThemeIcon2("DecreasePlaySpeed_32")) },
            { "videoincrease", new WorkspaceFunction("Increase Play Speed", "Video", p => GlobalSingleton.DataModel.onVideoIncreasePlaySpeed(), "Increase play speed", GetThemeIcon2("IncreasePlaySpeed_32")) },
            { "stepkpback", new WorkspaceFunction("Step KP Back", "KP", p => GlobalSingleton.DataModel.onStepKPBack(), null, getIconImage("stepkpback")) },
            { "stepkpforward", new WorkspaceFunction("Step KP Forward", "KP", p => GlobalSingleton.DataModel.onStepKPForward(), null, getIconImage("stepkpforward")) },
            { "gotokp", new WorkspaceFunction("Go to KP", "KP", p => GotoKp.onGotoKP(), null, getIconImage("gotokp")) },

            // Pipe and FlyMode toolbars
            { "newpipe", new WorkspaceFunction("New Pipe", "Pipe", p => GlobalSingleton.DataModel.onNewPipe(), null, getIconImage("newpipe")) },
            { "newdigitizedpipe", new WorkspaceFunction("New Digitized Pipe", "Pipe", p => GlobalSingleton.DataModel.onNewDigitizedPipe(), null, getIconImage("newdigitizedpipe")) },
            { "newdigitizedcover", new WorkspaceFunction("New Digitized Cover", "Pipe", p => GlobalSingleton.DataModel.onNewDigitizedCover(), null, getIconImage("newdigitizedcover")) },
            { "snappipe", new WorkspaceFunction("Snap Pipe", "Pipe", p => GlobalSingleton.DataModel.onSnapPipe(), "Snap picking to positions in recent read file or runline", getIconImage("snappipe")) },
            { "autoforward", new WorkspaceFunction("Auto Forward", "Pipe", p => GlobalSingleton.DataModel.onAutoForward(), "Toggle Auto Forward", getIconImage("autoforward")) },
            { "toggleflymodebutton", new WorkspaceFunction("Toggle Fly Mode", "FlyMode", p => GlobalSingleton.DataModel.onToggleFlyMode(), null, getIconImage("toggleflymodebutton")) },

            // Point cloud toolbar (the operations a DatabasePointcloud does not support need a memory point cloud)
            { "exportxyzbutton", new WorkspaceFunction("Export XYZ", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudExportXYZ(), "Export point cloud in XYZ format", getIconImage("exportxyzbutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },
            { "optimizepointcloudbutton", new WorkspaceFunction("Optimize", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudOptimize(), "Optimize Point Cloud", getIconImage("optimizepointcloudbutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },
            { "toggleaxisprofilebutton", new WorkspaceFunction("X+Y Profiles", "Point Cloud", p => GlobalSingleton.DataModel.onToggleAxisProfile(), "Show X-Axis and Y-Axis profiles", GetThemeIcon2("AxisProfile_32")) },
            { "pointsizeplusbutton", new WorkspaceFunction("Larger Points", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudLargerPoints(), null, getIconImage("pointsizeplusbutton"), isEnabled: AnySelectedPointCloud) },
            { "pointsizeminusbutton", new WorkspaceFunction("Smaller Points", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudSmallerPoints(), null, getIconImage("pointsizeminusbutton"), isEnabled: AnySelectedPointCloud) },
            { "alignpointcloudbutton", new WorkspaceFunction("Point Cloud Align", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudAlign(), "Point Cloud Align", getIconImage("alignpointcloudbutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },
            { "pointclouddetail", new WorkspaceFunction("Point Cloud Detail", "Point Cloud", p => (DataModel.getSelectedPointCloud() as MemoryPointCloud)?.onDetailSlider(), null, getIconImage("pointclouddetail"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },
            { "pcselecttoolbutton", new WorkspaceFunction("Select Tool", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudSelectTool(), null, getIconImage("pcselecttoolbutton"), isEnabled: AnySelectedPointCloud, isChecked: p => IsPointCloudToolEqual(PointCloudTools.Selector)) },
            { "pctransformtoolbutton", new WorkspaceFunction("Transform tool", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudTransformTool(), "Point Cloud Transform Tool", getIconImage("pctransformtoolbutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p), isChecked: p => IsPointCloudToolEqual(PointCloudTools.Manipulator)) },
            { "pcregiondeletebutton", new WorkspaceFunction("Region Delete", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudDeleteSelection(), null, getIconImage("pcregiondeletebutton"), isEnabled: AnySelectedPointCloud) },
            { "pcregionremovenoisebutton", new WorkspaceFunction("Region Remove Noise", "Point Cloud", p => { var pc = DataModel.getSelectedPointCloud() as MemoryPointCloud; pc?.onEC3DRemoveNoise(!(pc.m_Parent is MemoryPointCloud), null); }, null, getIconImage("pcregionremovenoisebutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },
            { "pcregioncutoutbutton", new WorkspaceFunction("Region Cutout", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudCutoutSelection(), null, getIconImage("pcregioncutoutbutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },
            { "pcregioncopybutton", new WorkspaceFunction("Region Copy", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudCopySelection(), null, getIconImage("pcregioncopybutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },
            { "pcregioninvertbutton", new WorkspaceFunction("Region Invert", "Point Cloud", p => GlobalSingleton.DataModel.onPointCloudInvertSelection(), null, getIconImage("pcregioninvertbutton"), isEnabled: AnySelectedPointCloud) },
            { "pcregionradiusbutton", new WorkspaceFunction("Region Radius", "Point Cloud", p => GlobalSingleton.DataModel.onPointPointCloudRadiusRegion(), null, getIconImage("pcregionradiusbutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },
            { "pcregionregisterbutton", new WorkspaceFunction("Region Register", "Point Cloud", p => GlobalSingleton.DataModel.onPointPointCloudAutoRegister(), null, getIconImage("pcregionregisterbutton"), isEnabled: p => AnySelectedPointCloud(p) && CheckPointcloudType(p)) },

            // The menu button MainForm.insertMenuToolbar puts on the toolbars in the new-menu mode
            { "mainmenu", new WorkspaceFunction("Main Menu", "View", p => GlobalSingleton.MF.onShowMainMenu(), null, getIconImage("mainmenu")) },

            // The NaviScan client's buttons (NMOnlineConnection), one per remote property: pars hold "group" and "groupval"
            { "naviscancommand", new WorkspaceFunction("NaviScan Command", "NaviScan", NaviScanToolbar.onNaviScanToolbarClick, isEnabled: NaviScanToolbar.IsCmdCAvailable, isChecked: NaviScanToolbar.IsCmdChecked) },
        };

        /// <summary>
        /// readonly only stops the field from being reassigned; the entries themselves can still be
        /// changed. An entry added with capital letters in its key can never be reached through
        /// GetFunction, because lookups are lowercased.
        /// </summary>
        public static Dictionary<string, WorkspaceFunction> getFunctions()
        {
            // Returns the live dictionary, so callers that add or remove entries change the
            // registry that lookups use.
            return FunctionList;
        }

        /// <summary>
        /// Drives isChecked for the select and transform tool buttons; their lambdas discard the
        /// parameter dictionary. Example: if the selected cloud's current tool is Selector, Select
        /// Tool shows checked and Transform tool unchecked.
        /// </summary>
        private static bool IsPointCloudToolEqual(PointCloudTools tool)
        {
            // The selection is read once into a local, so the null test and GetCurrentTool act on
            // the same object.
            var cloud = DataModel.getSelectedPointCloud();
            // A missing selection counts as a different tool, so the check is false rather than
            // throwing.
            return cloud != null && cloud.GetCurrentTool() == tool;
        }

        /// <summary>
        /// Enables Select Palette and Adjust Opacity. GlobalSingleton.DataModel is dereferenced
        /// directly, so it must be set whenever this predicate is polled.
        /// </summary>
        private static bool HasSurvey(System.Collections.Generic.Dictionary<string, string> pars)
        {
            // The parameters are ignored.
            return GlobalSingleton.DataModel.getDbSurvey() != null;
        }

        /// <summary>
        /// Used on its own for entries that also work on a database cloud (point size, select tool,
        /// region delete and invert). It is combined with CheckPointcloudType for the rest.
        /// </summary>
        private static bool AnySelectedPointCloud(System.Collections.Generic.Dictionary<string, string> pars)
        {
            // Unlike most actions, which go through GlobalSingleton.DataModel, the selection here
            // is read through DataModel's static accessor.
            return DataModel.getSelectedPointCloud() != null;
        }
        /// <summary>
        /// Only this predicate tells the cloud kinds apart. Example: a MemoryPointCloud selected
        /// gives true, so Export XYZ is enabled; a DatabasePointcloud selected gives false, so
        /// Export XYZ is disabled while Larger Points, which checks only the selection, stays
        /// enabled.
        /// </summary>
        private static bool CheckPointcloudType(Dictionary<string, string> pars)
        {
            // Also true when nothing is selected, since null is never a DatabasePointcloud.
            return DataModel.getSelectedPointCloud() is DatabasePointcloud ? false : true;
        }
        /// <summary>
        /// Gives true only for a selected cloud whose child list exists and is empty. Example: a
        /// cloud with two children gives false, and one with an empty list gives true.
        /// </summary>
        private static bool AnySelectedPointCloudLeaf(System.Collections.Generic.Dictionary<string, string> pars)
        {
            var ptc = DataModel.getSelectedPointCloud();
            // The null-conditional makes a null child list compare unequal to zero, so a cloud
            // with no child list counts as not a leaf.
            return ptc != null && ptc.GetChildren()?.Count == 0;
        }

        /// <summary>
        /// The child list and select tool are each fetched twice, and the &amp;&amp; chain stops at
        /// the first failed test, so a missing list or tool never reaches Count or
        /// SomethingSelected. Example: three children but nothing selected gives false.
        /// </summary>
        private static bool MultiplePointCloudsSelected(System.Collections.Generic.Dictionary<string, string> pars)
        {
            var ptc = DataModel.getSelectedPointCloud();
            // True only when the selected cloud has more than one child and its select tool
            // reports a selection; a cloud with zero or one child never qualifies.
            return ptc != null && ptc.GetChildren() != null && ptc.GetChildren().Count > 1 && ptc.GetSelectTool() != null && ptc.GetSelectTool().SomethingSelected();
        }

        /// <summary>
        /// Scans every entry on each call. A null text matches an entry whose Text was never set,
        /// such as the separator. Labels are compared as they are now, so an entry whose Text was
        /// changed after construction is found under its new label.
        /// </summary>
        internal static WorkspaceFunction getFunctionFromText(string text)
        {
            // Matches display text exactly and case-sensitively, returning the first match in
            // dictionary order, or null if none matches.
            return FunctionList.Values.FirstOrDefault(x => x.Text == text);
        }
    }
}
