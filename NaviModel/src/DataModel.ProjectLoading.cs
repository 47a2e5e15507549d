/*
 * Opens a project file, first unpacking it when it is a zipped project, and loads it into a fresh
 * EProject under this model. It then runs a fixed chain of upgrade steps that move managers out of
 * the toppings container, convert obsolete nodes and copy legacy settings read straight from the
 * project XML. Small XML readers walk slash-separated element paths and report a missing element
 * through a ref flag. CloseProject must succeed before the old tree is replaced, and the
 * "refmanager" Temp entry exists only while the file is read. The file also covers screen
 * snapshots, background thumbnails, creating serializable objects by type name or GUID,
 * install-folder lookups and two settings dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using DataIO;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.GDAL;
using ZenbeDex;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using static Alvetro.Utils.ECrashLog.Method;
using Alvetro.Utils.LiveData;
using CaltaTec;
using static CaltaTec.GLParameters;
using Google.Protobuf.WellKnownTypes;
using MetadataExtractor;
using Models3D;
using NaviModel.Background;
using NaviModel.Dashboard;
using NaviModel.Photogrammetry;
using NaviModel.ProjectStyles;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using NaviModel.Serialization;
using NaviModel.UI;
using NaviModel.Workspace;
using ESerializable = Alvetro.Common.ESerializer.ESerializable;
using Directory = System.IO.Directory;
using Type = System.Type;
using Enum = System.Enum;

namespace NaviModel
{
    /// <summary>
    /// Root for the Scantools.
    /// </summary>
    public partial class DataModel : ENMSelectable, SelroNor.IDocument, CaltaTec.IDrawRoot, Alvetro.Common.ESerializer.IObjectFactory, CaltaTec.GLParameters.IGraphicsErrorListener, CaltaTec.ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// A null path means the user picks one in a file dialog. The method returns with the
        /// current project untouched if that dialog is cancelled, the zip can't be unpacked, no
        /// project style is found, or CloseProject refuses.
        /// </summary>
        public void OpenProject(string projectFile)
        {
            string title = "Open Project";
            if (projectFile == null)
            {
                projectFile = EUtil.showOpenFileDialog(null, "RecentProject", ProjectFilter);
                if (projectFile == null)
                {
                    return;
                }
            }

            // Only a zip whose name ends with one of Program.ProjectExtensions followed by ".zip"
            // is unpacked. Any other zip path is passed unchanged to the project style lookup
            // below.
            if (projectFile.ToLower().EndsWith(".zip"))
            {
                bool isNaviSuiteProject = false;
                foreach (string extension in Program.ProjectExtensions)
                {
                    if (projectFile.ToLower().EndsWith($"{extension}.zip"))
                    {
                        isNaviSuiteProject = true;
                        break;
                    }
                }

                if (isNaviSuiteProject)
                {
                    try
                    {
                        // The target folder sits next to the zip and is named after it without the
                        // ".zip" part. For example, "D:\Jobs\Harbor.abc.zip" extracts into
                        // "D:\Jobs\Harbor.abc".
                        var dir = System.IO.Path.GetDirectoryName(projectFile);
                        var name = System.IO.Path.GetFileNameWithoutExtension(projectFile);
                        dir = System.IO.Path.Combine(dir, name);
                        EFile.CreateDirectory(dir);

                        bool wasZippedWithZipPacker = false;
                        using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(projectFile))
                        {
                            // An entry named "[Content_Types].xml" is taken as the sign that
                            // ZipPacker produced the archive, so its own unpacker is used instead
                            // of a plain extract.
                            wasZippedWithZipPacker = archive.Entries.Any(x => x.FullName == "[Content_Types].xml");
                        }

                        if (wasZippedWithZipPacker)
                        {
                            new ZipPacker().UncompressFile(dir, projectFile, true);
                        }
                        else
                        {
                            // This overload throws if an extracted file already exists in the
                            // folder, for example when the same zip is opened twice. The catch
                            // below then reports the zip as invalid.
                            System.IO.Compression.ZipFile.ExtractToDirectory(projectFile, dir);
                        }

                        // The inner extension decides which file to open. In the "Harbor.abc.zip"
                        // example it is ".abc", so the first "*.abc" file at the top of the folder
                        // is used. If there is none, indexing [0] throws and the catch shows the
                        // error.
                        var extension = Path.GetExtension(Path.GetFileNameWithoutExtension(projectFile));
                        projectFile = Directory.GetFiles(dir, "*" + extension)[0];
                    }
                    catch (Exception ex)
                    {
                        EMessageBox.ShowError("Invalid zipped project. " + ex.Message, title);
                        return;
                    }
                }
            }



            // ProjectStyle turns the chosen path into the .nmp file path and the project folder.
            // Null means the path isn't a project, which is only logged and shows no message box.
            ProjectStyle pstl = ProjectStyle.fromExistingPath(projectFile);
            if (pstl == null)
            {
                GlobalSingleton.LogMessage("Error opening project " + projectFile + ": Project not found");
                return;
            }

            string nmpfullPath = pstl.GetNMPfullpath();
            string projectFolder = pstl.GetProjectPath();

            FileInfo fi = Alvetro.Utils.EFile.GetFileInfo(nmpfullPath);
            // From here on the old project is closed. A missing .nmp file below therefore ends
            // with an empty model and the load-error box.
            if (!CloseProject(true))
            {
                return;
            }

            // Robot test projects are kept out of the recent list and out of the "RecentProject"
            // key, the same key the open dialog is given.
            if (!TestRobotForm.IsRobotProject(projectFile))
            {
                RecentMenu.AddRecent(RecentMenu.RecentMenuTypes.RecentProjects, projectFolder, false);
                Recent.setString("RecentProject", projectFile);
            }

            bool success = false;
            if (fi.Exists)
            {
                GlobalSingleton.LogMessage("Opening file: " + projectFile + " (" + EUtil.FormatFileSize(fi.Length) + ")");

                // Listeners are told before the tree is replaced, and they still receive the old
                // _Project.
                this.Notify(NotificationType.OnOpeningNewProject, _Project);


                //read File
                ESerializer es = new ESerializer(nmpfullPath);
                es.m_bNotifyProblems = true;
                _ProjectFilePath = fi.FullName;
                // The old project node is detached and a new EProject is inserted at index 0, so
                // the loaded tree is always the model's first child.
                if (_Project != null)
                {
                    RemoveChild(_Project, 0);
                }
                _Project = new EProject();
                AddChildAt(_Project, 0);

                // The RefManager is reachable through Temp only while the file is loaded and
                // upgraded, and is removed afterwards. The GL id counter restarts at 0 for the
                // objects created by the load.
                ENMSelectable.RefManager rm = new ENMSelectable.RefManager();
                Alvetro.Common.Utils.Temp.set("refmanager", rm);
                CaltaTec.GLParameters.ResetIdCounter(0);

                // The flag stays set through Load and the whole upgrade chain. It is cleared
                // whether Load succeeds or returns false.
                loadingProject = true;
                if (es.Load(_Project, "PROJECT", this))
                {
                    Notify(NotificationType.SerializationLoadingDone, this);

                    success = true;
                    GlobalSingleton.MF?.ResetToolbars();
                    if (GlobalSingleton.glp != null)
                    {
                        // The workspace can force the camera into 2D, except when a VSLAM is
                        // present.
                        if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("SET2D", false) && !NaviModel.Photogrammetry.VSLAMManager.HasVSLAM())
                        {
                            GlobalSingleton.glp.Camera.set2D(false);
                        }

                        if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("NOEDL", false))
                        {
                            GlobalSingleton.glp.StaticPar.EdlEnabled = false;
                        }
                    }

                    // Upgrade steps only run after a successful Load, once the tree is complete.
                    updateToMostRecentVersion();
                }

                loadingProject = false;

                if (TestRobotForm.IsRobotProject(projectFile))
                {
                    _Project.EModel.Name = "Project";
                }
                Alvetro.Common.Utils.Temp.remove("refmanager");

                // LockUnlock is called when the project has no password but the UI is locked, or
                // has a password but the UI is unlocked.
                if (string.IsNullOrEmpty(projectSettings.generalSettings.ProjectPassword) == GlobalSingleton.MF.IsLocked)
                {
                    GlobalSingleton.MF.LockUnlock();
                }
                Refresh(this);
            }

            if (success)
            {
                GlobalSingleton.LogMessage("File loaded successfully!");
                // The finished notification is deferred until the command queue is empty, by
                // setting this flag instead of notifying now.
                tryLockProject();
                notifyProjectFinishedWhenCommandQueueEmpty = true;
            }
            else
            {
                // This box covers both a missing .nmp file and a Load that returned false.
                EMessageBox.Show("" +
                                 "Couldn't load project\n" +
                                 "\n" +
                                 $"{projectFile}", "Load error!");
            }
        }

        /// <summary>
        /// Uses the same workspace flags as OpenProject plus SETMEASUREON. Each flag is checked on
        /// its own, and the camera and EDL steps are skipped when no GL view exists.
        /// </summary>
        public static void ApplyWorkspaceSettings()
        {
            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("SETMEASUREON", false)) PluginActions.onRbMeasure();
            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("SET2D", false) && GlobalSingleton.glp != null) GlobalSingleton.glp.Camera.set2D(false);
            if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("NOEDL", false) && GlobalSingleton.glp != null) GlobalSingleton.glp.StaticPar.EdlEnabled = false;
        }

        /// <summary>
        /// Resolution order: a set objfac handles every request and its result is returned as is.
        /// Otherwise five legacy type names yield null, then an existing selectable with the same
        /// GUID is reused so it keeps its identity. Only after that is a new instance made by the
        /// type service.
        /// </summary>
        public Alvetro.Common.ESerializer.ESerializable CreateSerializable(string serializedTypeName, string guid)
        {
            if (this.objfac != null)
            {
                return this.objfac.CreateSerializable(serializedTypeName, guid);
            }
            else
            {
                // These names produce no object here. COLORMODES content is instead read straight
                // from the project XML by update14.
                if (serializedTypeName == "EProfile")
                    return null;
                if (serializedTypeName == "COLORMODES")
                    return null;
                if (serializedTypeName == "Palettes")
                    return null;
                if (serializedTypeName == "COLORMODE_VIDEODRAPING")
                    return null;
                if (serializedTypeName == "DynamicObjects")
                    return null;

                if (guid != null)
                {
                    ENMSelectable selectable = GetSelectableByGUID(guid);
                    if (selectable != null) return selectable;
                }
            }
            return _typeSerializationService.CreateSerializable(serializedTypeName);
        }

        public string[] getTypeNamesOfType(Type t)
        {
            return _typeSerializationService.GetCustomTypeNamesOfType(t);
        }

        /// <summary>
        /// The main form's bounds are read here, on the calling thread. They are passed with the
        /// path and sleep flag as an object array in the order wGenerateThumbnail unpacks them.
        /// </summary>
        private void startGenerateProjectThumbnail(string projectFile, bool sleep)
        {
            Rectangle r = new Rectangle(GlobalSingleton.MF.Location, GlobalSingleton.MF.Size);
            Thread my_new_thread = new Thread(wGenerateThumbnail)
            {
                Name = "GenerateProjectThumbnail",
                Priority = ThreadPriority.Lowest
            };
            Object[] args = new Object[] { projectFile, r, sleep };
            my_new_thread.Start(args);
        }

        /// <summary>
        /// Copies the screen area under the main form into a PNG named after the current time. It
        /// returns the target path even if saving fails, and an empty string only when the failure
        /// happens before the path is built.
        /// </summary>
        public string TakeSnapShot(string path = null)
        {
            string result = string.Empty;
            // The bitmap is seven pixels narrower than the copied bounds, so the rightmost strip
            // of the copy is clipped away.
            Bitmap bmp = new Bitmap(GlobalSingleton.MF.Width - 7, GlobalSingleton.MF.Height, PixelFormat.Format32bppArgb);
            Rectangle bounds = new Rectangle(GlobalSingleton.MF.Location, GlobalSingleton.MF.Size);

            Graphics gmain = Graphics.FromImage(bmp);
            gmain.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
            string fileName = DateTime.Now.ToISO8601File() + ".png";
            try
            {
                if (path == null)
                {
                    // An empty project folder sends snapshots to the user's Pictures folder.
                    // Otherwise they go into a "Snapshots" subfolder of the project, created if
                    // needed.
                    path = GlobalSingleton.DataModel.getProjectFolder() == "" ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) : GlobalSingleton.DataModel.getProjectFolder() ?? "";
                    path += "\\Snapshots\\";
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    result = path + fileName;
                }
                else
                {
                    // A caller-supplied folder only gets a backslash and the file name appended.
                    // No directory is created for it.
                    result = path + "\\" + fileName;
                }

                bmp.Save(result);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError(e.ToString());
            }
            finally
            {
                bmp.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Generate a thumbnail in a separate thread.
        /// </summary>
        /// <param name="args">object[] with project path, rectangle, and boolean sleep</param>
        static private void wGenerateThumbnail(Object args)
        {
            try
            {
                Object[] argArr = (Object[])args;
                ProjectStyle pstl = ProjectStyle.fromExistingPath((string)argArr[0]);
                Rectangle bounds = (Rectangle)argArr[1];
                bool sleep = (bool)argArr[2];
                const int MAX_THUMB_WIDTH = 64;
                const int MAX_THUMB_HEIGHT = 32;

                // When asked, the worker waits two seconds before capturing the screen.
                if (sleep)
                {
                    Thread.Sleep(2000);
                }

                int width = bounds.Width;
                int height = bounds.Height;

                Bitmap bmp = new Bitmap(width, height);
                Graphics gmain = Graphics.FromImage(bmp);
                gmain.CopyFromScreen(bounds.Location, new Point(0, 0), bounds.Size);

                // The smaller of the two ratios keeps the aspect ratio within 64x32. For
                // 1920x1080: scaleh = 32/1080 ≈ 0.0296 and scalew = 64/1920 ≈ 0.0333, so 0.0296 is
                // used, giving 57x32.
                double scaleh = Convert.ToDouble(MAX_THUMB_HEIGHT) / height;
                double scalew = Convert.ToDouble(MAX_THUMB_WIDTH) / width;

                double scale = Math.Min(scaleh, scalew);

                width = (int)Math.Round(width * scale);
                height = (int)Math.Round(height * scale);

                Bitmap bmp2 = bmp.resizeImage(width, height);

                string path = RecentMenu.GetThumbnailFolder(RecentMenu.RecentMenuTypes.RecentProjects);
                EFile.CreateDirectory(path);
                string thumbFile = pstl.GetThumbnailFileName();
                string filePath = path + "\\" + thumbFile;
                bmp2.Save(filePath);
                bmp2.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The steps run in this fixed order after every successful load. update15 comes after the
        /// steps that move managers out of the toppings container, so it can drop that container
        /// once it is empty. Sorting runs last, over the final tree.
        /// </summary>
        private void updateToMostRecentVersion()
        {
            update1();
            update2();
            update3();
            update4();
            update5();
            update6();
            update7();
            update8();
            update9();
            update10();
            update11();
            update12();
            update13();
            update14();
            update15();
            sortProject();
        }

        public void sortProject()
        {
            getChild<EProject>().sortChildren();
        }
        /// <summary>
        /// Removes the toppings container straight from its parent's list, without remove events,
        /// but only when it has no children left.
        /// </summary>
        private void update15()
        {
            EToppingManager toppings = GetToppingManager(false);
            if (toppings == null)
            {
                return;
            }

            if (toppings.m_Children.Count == 0)
            {
                toppings.m_Parent.m_Children.Remove(toppings);
            }
        }

        /// <summary>
        /// Reads the project file again as XML, from _projectFilePath. Each DBSurvey takes its
        /// color modes from the CHILDREN/COLORMODES element, and nothing happens when that element
        /// is absent.
        /// </summary>
        private void update14()
        {
            XElement colorModesContainer = XDocument.Load(_projectFilePath)?.Root?.getElement("CHILDREN/COLORMODES", false);
            if (colorModesContainer == null)
            {
                return;
            }

            List<DBSurvey> surveys = this.getSelectables<DBSurvey>();

            foreach (DBSurvey survey in surveys)
            {
                DataModel.Update14.updateSurveyColorModes(survey, colorModesContainer);
            }
        }

        /// <summary>
        /// Replaces each DataViewWindowNode with a DataViewViewNode. Each stored series is matched
        /// to a live object by type name and label, taking the first match. Series with no match
        /// are dropped.
        /// </summary>
        private void update13()
        {
            List<DataViewWindowNode> oldView = getSelectables<DataViewWindowNode>();
            if (oldView.Count > 0)
            {
                foreach (var view in oldView)
                {
                    DataViewViewNode newView = new DataViewViewNode();

                    List<LiveDataSerializeObject> vLiveDataSerializeObjects = view.getSelectables<DataViewWindowNode.LiveDataSerie>().Select(x => x.RecreateObject).ToList();

                    List<TimeSeriesKey> liveData = new List<TimeSeriesKey>();

                    foreach (LiveDataSerializeObject old in vLiveDataSerializeObjects)
                    {
                        ENMSelectable source = GetSelectables(old.typename).FirstOrDefault(x => x.Label == old.label);
                        if (source != null)
                        {
                            liveData.Add(new TimeSeriesKey(source, old.DataName));
                        }
                    }

                    newView.AddLiveData(liveData);
                    view.m_Parent.RemoveChild(view, SelroNor.ESelectable.RemoveEvents.OnItems);
                    GlobalSingleton.DataModel.GetViews().AddChild(newView, true);
                }
            }
        }

        /// <summary>
        /// Only acts when the weak reference to the current track is empty. It then takes the first
        /// ETrack found in the tree.
        /// </summary>
        private void update12()
        {
            // current track
            if (m_CurrentTrack_wr.Target != null)
            {
                // current track is fine
                return;
            }

            // retrieve a track
            ETrack track = this.getSelectable<ETrack>();

            if (track == null)
            {
                return;
            }

            setTrack(track);
        }

        /// <summary>
        /// Moves each EventManager sitting in a toppings container directly under a project up to
        /// that project. When there are several, the one already directly under the project is
        /// removed first. For example, with one manager in the project and one in the toppings, the
        /// toppings one is kept.
        /// </summary>
        private void update11()
        {
            var eventCentral = this.getSelectables<NaviModel.ProjectTree.EventManager>();
            if (eventCentral == null) return;

            NaviModel.ProjectTree.EventManager firstInRoot = null;
            if (eventCentral.Count > 1) firstInRoot = eventCentral.FirstOrDefault(o => o.m_Parent is EProject);

            foreach (var manager in eventCentral)
            {
                if (!(manager.m_Parent is EToppingManager eToppingManager)) continue;
                if (!(eToppingManager.m_Parent is EProject project)) continue;
                eToppingManager.m_Children.Remove(manager);
                if (firstInRoot != null) project.RemoveChildNoLog(firstInRoot, ESelectable.RemoveEvents.OnItems | ESelectable.RemoveEvents.OnSelectMgr);

                project.AddChild(manager);
            }
        }

        /// <summary>
        /// The pipes manager is moved only when its parents are exactly toppings and then project.
        /// Any other placement is left as is.
        /// </summary>
        private void update10()
        {
            var pipesManager = this.getSelectable<NaviModel.ProjectTree.EPipesManager>();
            if (pipesManager == null) return;
            if (!(pipesManager.m_Parent is EToppingManager eToppingManager)) return;
            if (!(eToppingManager.m_Parent is NaviModel.EProject project)) return;

            eToppingManager.m_Children.Remove(pipesManager);
            project.AddChild(pipesManager);
        }

        /// <summary>
        /// Converts the old model list into a WaypointFile with the same name under the waypoint
        /// manager. The old list is removed even when it is empty, and in that case no file is
        /// added.
        /// </summary>
        private void update9()
        {
            var eproject = this.getSelectable<NaviModel.EProject>();
            if (eproject == null) return;
            var waypoints = eproject.getSelectable<obsolete_E3DModelList>();

            if (waypoints == null)
                return;

            var wm = GlobalSingleton.DataModel.GetWaypointManager(true);
            eproject.RemoveChild(waypoints, ESelectable.RemoveEvents.OnItems | ESelectable.RemoveEvents.OnSelectMgr);
            if(waypoints.m_Children.Count == 0)
                return;
            var waypointsfile = new NaviModel.WaypointFile();
            waypointsfile.EModel.Name = waypoints.EModel.Name;
            foreach (var waypoint in waypoints.getSelectables<Waypoint>())
            {
                waypointsfile.AddWayPointFromLoop(waypoint);
                waypointsfile.Refresh();
            }
            wm.AddChild(waypointsfile,true);
        }

        private void update8()
        {
            MovePipeTrackerManagerOutOfToppings();
            MoveDigitizedLinesOutOfToppings();
        }

        /// <summary>
        /// Only when no survey is current, the last survey under the surveys manager becomes
        /// current.
        /// </summary>
        private void update7()
        {
            if (m_CurrentSurvey != null)
            {
                return;
            }


            NaviModel.ProjectTree.SurveysManager surveysManager = this.getSelectable<NaviModel.ProjectTree.SurveysManager>();
            if (surveysManager == null)
            {
                return;
            }

            List<BaseSurvey> surveys = surveysManager.getSelectables<BaseSurvey>();
            if (surveys.Count == 0)
            {
                return;
            }

            SetSurvey(surveys.Last());
        }

        /// <summary>
        /// Detaches the obsolete profiles container and moves its EProfile children to the views.
        /// Children of any other type are dropped with the container.
        /// </summary>
        private void update6()
        {
            NaviModel.EProject project = this.getChild<NaviModel.EProject>();
            if (project is null) return;
            NaviModel.ProjectTree.obsolete_EProfiles profiles = project.getChild<NaviModel.ProjectTree.obsolete_EProfiles>();
            if (profiles is null) return;

            project.m_Children.Remove(profiles);

            List<EProfile> newProfiles = new List<EProfile>();

            for (int i = 0; i < profiles.m_Children.Count; i++)
            {
                if (profiles.m_Children[i] is EProfile profile)
                {
                    // The decrement keeps the index on the element that slid into the removed
                    // slot. For example, with [P, X, P], both P are taken and X is stepped over.
                    profiles.m_Children.RemoveAt(i--);
                    newProfiles.Add(profile);
                }
            }

            if (newProfiles.Count == 0)
            {
                return;
            }

            var views = GetViews();

            foreach (var profile in newProfiles)
            {
                views.AddChildNoLog(profile);
            }
        }

        /// <summary>
        /// Every background map directly under the project is removed. Only maps whose server isn't
        /// "NO MAP" are re-added under the maps manager.
        /// </summary>
        private void update4()
        {
            try
            {
                NaviModel.EProject project = this.getSelectable<NaviModel.EProject>();
                if (project == null)
                {
                    return;
                }
                List<NaviModel.Background.NMBackgroundMap> backgroundmapstodelete = new List<NMBackgroundMap>();
                List<NaviModel.Background.NMBackgroundMap> activebackgroundmaps = new List<NMBackgroundMap>();

                foreach (var obj in project.m_Children)
                {
                    if (obj is NaviModel.Background.NMBackgroundMap bm)
                    {
                        backgroundmapstodelete.Add(bm);
                        if (bm.getSelectedServer() != "NO MAP")
                            activebackgroundmaps.Add(bm);
                    }
                }

                foreach (var bm in backgroundmapstodelete)
                {
                    project.m_Children.Remove(bm);
                }

                if (activebackgroundmaps.Count > 0)
                {
                    NaviModel.ProjectTree.MapsManager mapsManager = this.GetMaps(true);
                    foreach (var bm in activebackgroundmaps)
                    {
                        mapsManager.AddChildNoLog(bm);
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Copies legacy 3D display settings stored as PROJECT child elements into the first 3D
        /// view. This only happens when FillSecondary exists. Other missing elements take the
        /// defaults given here.
        /// </summary>
        private void update5()
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // With no resolver, the load resolves no external resources.
                xdoc.XmlResolver = null;

                xdoc.Load(_ProjectFilePath);
                if (!nodeExists(xdoc, "PROJECT/FillSecondary"))
                {
                    return;
                }

                List<NM3DViewNode> view = this.getSelectables<NM3DViewNode>();
                if (view.Count == 0)
                {
                    return;
                }

                bool ok = true;
                view[0].glp.StaticPar.m_bFillSecondary = getBool(xdoc, "PROJECT/FillSecondary", false, ref ok);
                view[0].glp.StaticPar.m_bLinearFiltering = getBool(xdoc, "PROJECT/LinearFiltering", true, ref ok);
                view[0].glp.StaticPar.m_bDrawTarget = getBool(xdoc, "PROJECT/DrawTarget3D", true, ref ok);
                view[0].glp.StaticPar.m_bDrawSurfaceGrid = getBool(xdoc, "PROJECT/DrawSurfaceGrid", false, ref ok);
                view[0].glp.StaticPar.m_dSurfaceGridDepth_cm = getDouble(xdoc, "PROJECT/SurfaceGridDepth", 0.0, ref ok);
                view[0].glp.StaticPar.EnvironmentType = this.getEnum<EStaticParameters.efog>(xdoc, "PROJECT/Atmosphere", EStaticParameters.efog.Fog, ref ok);
                view[0].glp.StaticPar.FogColorType = this.getEnum<EStaticParameters.efogcolor>(xdoc, "PROJECT/FogColor", EStaticParameters.efogcolor.LightGray, ref ok);
                view[0].glp.StaticPar.m_BackgroundColor = getColor(xdoc, "PROJECT/BackgroundColor", Color.Black, ref ok);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Is true only when every segment of the path is found.
        /// </summary>
        private bool nodeExists(XmlNode root, string path)
        {
            bool ok = true;
            getString(root, path, null, ref ok);
            return ok;
        }

        /// <summary>
        /// Each segment selects the first child element with that name. For example,
        /// "PROJECT/FillSecondary" goes from the document to PROJECT and then to its FillSecondary
        /// child, and returns that node's text.
        /// </summary>
        private string getString(XmlNode root, string path, string defaultValue, ref bool ok)
        {
            XmlNode current = root;

            string[] split = path.Split('/');
            foreach (var val in split)
            {
                current = current[val];

                if (current == null)
                {
                    ok = false;
                    return defaultValue;
                }
            }

            return current.InnerText;
        }

        /// <summary>
        /// Expects four parsed numbers, used in alpha, red, green, blue order, so 255, 0, 0, 255
        /// gives opaque blue. Any other count returns the default and leaves ok unchanged.
        /// </summary>
        private Color getColor(XmlNode root, string path, Color defaultvalue, ref bool ok)
        {
            bool success = true;
            string data = getString(root, path, null, ref success);

            if (!success)
            {
                ok = false;
                return defaultvalue;
            }

            var values = Alvetro.Common.MGeometry.Geometry.parseLine(data, 1.0);
            if (values.Count != 4)
                return defaultvalue;

            return Color.FromArgb((int)values[0], (int)values[1], (int)values[2], (int)values[3]);
        }

        /// <summary>
        /// Enum.TryParse matches names case-sensitively and also accepts numeric strings. Text that
        /// won't parse returns the default and leaves ok unchanged.
        /// </summary>
        private T getEnum<T>(XmlNode root, string path, T defaultvalue, ref bool ok)
            where T : struct
        {
            bool success = true;
            string data = getString(root, path, null, ref success);

            if (!success)
            {
                ok = false;
                return defaultvalue;
            }

            T result;
            if (Enum.TryParse(data, out result))
                return result;

            return defaultvalue;
        }

        /// <summary>
        /// Any text other than "true", in any letter case, yields false rather than the default.
        /// </summary>
        private bool getBool(XmlNode root, string path, bool defaultvalue, ref bool ok)
        {
            bool success = true;
            string data = getString(root, path, null, ref success);
            if (!success)
            {
                ok = false;
                return defaultvalue;
            }

            return data.ToLower() == "true";
        }


        /// <summary>
        /// Parses with the invariant culture, and ok is set to the parse result. If parsing fails
        /// the method returns 0, not defaultvalue.
        /// </summary>
        private double getDouble(XmlNode root, string path, double defaultvalue, ref bool ok)
        {
            bool success = true;
            string data = getString(root, path, null, ref success);
            if (!success)
            {
                ok = false;
                return defaultvalue;
            }

            ok = double.TryParse(data, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);
            return value;
        }

        /// <summary>
        /// Same rule as getDouble: ok takes the parse result, and a failed parse returns 0.
        /// </summary>
        private int getInt(XmlNode root, string path, int defaultvalue, ref bool ok)
        {
            bool success = true;
            string data = getString(root, path, null, ref success);
            if (!success)
            {
                ok = false;
                return defaultvalue;
            }

            ok = int.TryParse(data, NumberStyles.Any, CultureInfo.InvariantCulture, out int value);
            return value;
        }

        /// <summary>
        /// Every obsolete camera node is removed, even when no 3D view exists. Only the first
        /// node's settings are applied to the first view.
        /// </summary>
        private void update3()
        {
            List<obsolete_ECameraNode> nodes = this.getSelectables<obsolete_ECameraNode>();
            if (nodes.Count == 0)
            {
                return;
            }

            obsolete_ECameraNode node = nodes[0];
            for (int i = 0; i < nodes.Count; i++) node.m_Parent.m_Children.Remove(nodes[i]);

            List<NM3DViewNode> view = this.getSelectables<NM3DViewNode>();
            if (view.Count == 0)
            {
                return;
            }

            view[0].glp.Camera.PositiveUp = node.PositiveUp;
            view[0].glp.Camera.Display2D = node.Display2D;
            view[0].glp.Camera.SetupCamera(node.target, node.position);

            // The node's child list is handed over whole to the camera path manager. Each child is
            // then re-parented so its parent link matches its new list.
            if (node.m_Children.Count > 0)
            {
                NaviModel.ProjectTree.CameraPathManager camPathManager = GetCameraPathManager(true);
                camPathManager.m_Children = node.m_Children;

                foreach (var child in camPathManager.m_Children)
                {
                    ((ENMSelectable)child).m_Parent = camPathManager;
                }
            }
        }

        private void update2()
        {
            moveNMRunlineContainerOutOfToppings();
        }

        /// <summary>
        /// Moves the video manager from the toppings container to the project only when it has
        /// video folders. An empty one is simply dropped.
        /// </summary>
        private void update1()
        {
            EToppingManager toppings = GetToppingManager(false);

            if (toppings == null)
            {
                return;
            }

            NaviModel.ProjectTree.VideoManager videoManager = toppings.getSelectable<NaviModel.ProjectTree.VideoManager>();
            if (videoManager == null)
            {
                return;
            }

            toppings.m_Children.Remove(videoManager);
            toppings.Refresh();

            if (videoManager.m_vVideoFolders is null || videoManager.m_vVideoFolders.Count == 0) { return; }

            this.getChild<EProject>().AddChildNoLog(videoManager);
        }

        /// <summary>
        /// Moves every runline container in the toppings container to the runline manager.
        /// </summary>
        private void moveNMRunlineContainerOutOfToppings()
        {
            EToppingManager toppings = GetToppingManager(false);

            if (toppings == null)
            {
                return;
            }

            // move to end of project
            EProject project = this.getSelectable<EProject>();
            if (project == null)
            {
                return;
            }

            List<NMRunlineContainer> containers = toppings.getSelectables<NMRunlineContainer>();
            if (containers.Count == 0)
            {
                return;
            }

            RunlineManager runlineManager = GetRunlineManager(true);

            foreach (var runline in containers)
            {
                runline.m_Parent.RemoveChild(runline, ESelectable.RemoveEvents.OnItems | ESelectable.RemoveEvents.OnSelectMgr);
                runlineManager.AddChild(runline);
            }

            // check of kp provider needs update

            List<NMRunline> runlines = getSelectables<NMRunline>();
            if (runlines.Any())
            {
                GetDataModel().SetKpProvider(runlines.First());
            }
        }


        /// <summary>
        /// Moves the lines manager from the toppings container to the project, with item and
        /// selection remove events.
        /// </summary>
        private void MoveDigitizedLinesOutOfToppings()
        {
            EToppingManager toppings = GetToppingManager(false);
            if (toppings == null)
            {
                return;
            }

            // move to end of project
            EProject project = this.getSelectable<EProject>();
            if (project == null)
            {
                return;
            }

            NaviModel.ProjectTree.LinesManager newLinesManager = toppings.getSelectable<NaviModel.ProjectTree.LinesManager>();
            if (newLinesManager == null)
            {
                return;
            }

            toppings.RemoveChild(newLinesManager, ESelectable.RemoveEvents.OnItems | ESelectable.RemoveEvents.OnSelectMgr);
            project.AddChild(newLinesManager, true);
        }

        /// <summary>
        /// Moves the pipetracker manager from the toppings container to the project, in the same
        /// way as the lines manager.
        /// </summary>
        private void MovePipeTrackerManagerOutOfToppings()
        {
            EToppingManager toppings = GetToppingManager(false);
            if (toppings == null)
            {
                return;
            }

            // move to end of project
            EProject project = this.getSelectable<EProject>();
            if (project == null)
            {
                return;
            }

            NaviModel.ProjectTree.PipetrackerManager oldPipetrackerManager = toppings.getSelectable<PipetrackerManager>();
            if (oldPipetrackerManager == null)
            {
                return;
            }

            toppings.RemoveChild(oldPipetrackerManager, ESelectable.RemoveEvents.OnItems | ESelectable.RemoveEvents.OnSelectMgr);
            project.AddChild(oldPipetrackerManager, true);
        }

        #region Accessors

        /// <summary>
        /// Without an "S-CAN 1.3" folder the 1.4 path is always returned. With one, a result of 2
        /// returns null and 1 selects 1.3, which is also what silent mode picks. Any other result
        /// falls through to 1.4.
        /// </summary>
        public static String getScalgoDir(bool silent)
        {
            var installPath = Alvetro.Utils.EUtil.GetInstallFolder();
            if (Directory.Exists(installPath + "\\S-CAN 1.3"))
            {
                int result = silent ? 1 : EMessageBox.Show("Multiple versions of S-CAN installed, which one to use?", "S-CAN", "1.4|1.3|Cancel");
                if (result == 2)
                {
                    return null;
                }

                if (result == 1)
                {
                    // For 1.3 the bit width of the operating system picks the 64bit or 32bit
                    // subfolder.
                    if (EUtil.is64bitOperatingSystem())
                    {
                        return installPath + "\\S-CAN 1.3\\64bit";
                    }
                    else
                    {
                        return installPath + "\\S-CAN 1.3\\32bit";
                    }
                }
            }
            return installPath + "\\S-CAN 1.4";
        }

        public static String getGeoCoderDir()
        {
            var installPath = Alvetro.Utils.EUtil.GetInstallFolder();
            return installPath + "\\GeoCoder";
        }

        /// <summary>
        /// True when the input contains any of four fixed entries of m_vTypes as a substring.
        /// Reordering m_vTypes changes which types match.
        /// </summary>
        public static bool NeedSurvey(string sInput)
        {
            return sInput.Contains(m_vTypes[8]) ||
                   sInput.Contains(m_vTypes[9]) ||
                   sInput.Contains(m_vTypes[10]) ||
                   sInput.Contains(m_vTypes[22]);
        }

        /// <summary>
        /// Same substring test as NeedSurvey, over five other fixed entries of m_vTypes.
        /// </summary>
        public static bool NeedChildren(string sInput)
        {
            return sInput.Contains(m_vTypes[18]) ||
                   sInput.Contains(m_vTypes[29]) ||
                   sInput.Contains(m_vTypes[62]) ||
                   sInput.Contains(m_vTypes[44]) ||
                   sInput.Contains(m_vTypes[77]);
        }
        #endregion

        /// <summary>
        /// Returns null when the feature check fails or the dialog isn't confirmed with OK.
        /// </summary>
        public ContourOptions GetContourSettingsFromUser()
        {
            if (CheckProgramFeature(true, programFeatures.ExportContour))
            {

                var cw = new ContourWindow();
                if (cw.ShowDialog() == DialogResult.OK)
                {
                    return cw.settings;
                }
            }
            return null;
        }
        /// <summary>
        /// Same pattern as the contour settings, for the bathy plot feature and window.
        /// </summary>
        public BathyPlotOptions GetBathyPlotSettingsFromUser()
        {
            if (CheckProgramFeature(true, programFeatures.ExportBathyplot))
            {

                var cw = new BathyPlotWindow();
                if (cw.ShowDialog() == DialogResult.OK)
                {
                    return cw.settings;
                }
            }
            return null;
        }
    }
}
