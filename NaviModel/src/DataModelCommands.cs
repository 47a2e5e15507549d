/*
 * Runs the user commands that menus and shortcuts invoke on the shared DataModel. Most handlers
 * read or flip shared application state through GlobalSingleton, such as the render parameters in
 * glp.StaticPar, the current 3D map view, the main form and the command queue, and then return.
 * The point cloud commands all pass a program-feature check and then act on the cloud that
 * getSelectedPointCloud returns. Longer work, such as the LLZ to XYZ conversion, runs on a
 * ProgressForm worker that is given a completion callback. The remaining handlers build the
 * recent-item and add-file menus, check for running jobs and unsaved changes, add track records
 * and cycle the active survey or event collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CaltaTec;
using Alvetro.Common.MGeometry;
using NaviModel.ProjectStyles;
using System.IO;
using Alvetro.Utils;
using System.Security.Cryptography;
using System.Drawing;
using SelroNor;
using NaviModel.ProjectTree;
using NaviModel.Event;
using NaviModel.Workspace;
using Alvetro.MGeodesy;
using System.Threading;
using NaviModel.Tools;
using NaviModel.Pointcloud;
using static NaviModel.Workspace.Functions;

namespace NaviModel
{
    partial class DataModel : ENMSelectable
    {
        #region Pointcloud

        /// <summary>
        /// Returns silently when the PointCloudSelection feature check fails or no point cloud is
        /// found. The string passed to getSelectedPointCloud is this command's title.
        /// </summary>
        internal void onPointCloudSelectTool()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudSelection))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Point Cloud Select Tool");
            if (pcmodel == null)
                return;

            pcmodel.setSelectTool();
        }
        
        internal void onBiggerPoints()
        {
            // Grows the raw point cube by one pixel, capped at 8, so a press at 8 leaves it at 8.
            GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px++;
            if (GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px > 8)
                GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px = 8;
        }

        internal void onSmallerPoints()
        {
            // Shrinks the raw point cube by one pixel, with a floor of 1: at 1 the decrement gives
            // 0, which is then reset to 1.
            GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px--;
            if (GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px < 1)
                GlobalSingleton.glp.StaticPar.m_dRawPointsCubeSize_px = 1;
        }

        #endregion

        public bool isRemote()
        {
            return SyncRoot.HmdStatus == SyncRoot.HMD_Status.Remote;
        }

        #region Play imaging / picture frames

        /// <summary>
        /// Sets the video speed to 1 before toggling, whether the toggle then starts playback or
        /// pauses it, and whether it acts on video or imaging.
        /// </summary>
        public void onTogglePlayPause1xSpeed()
        {
            VideoWindow.Instance.SetPlayBackSpeed(1);
            onTogglePlayPause();
        }

        public void onTogglePlayPause()
        {
            ImagingSeriesManager isManager = getSelectable<ImagingSeriesManager>();
            // Runs before the FormVisible test below, so that test sees the window's state after
            // this call.
            EnsureVideoWindowOpen();
            if (isManager != null)
            {
                // With an imaging series present, video wins only if its window is visible and the
                // project prefers video. Otherwise imaging plays if any nearest-image view exists,
                // and video is the last fallback.
                if (VideoWindow.FormVisible && GlobalSingleton.DataModel.projectSettings.eventSettings.m_bVideoPreferredOverImaging)
                    ToggleVideoPlayback();
                else if (GlobalSingleton.DataModel.getSelectables<NMNearestImageView>().Any())
                    ToggleImagingPlayback();
                else
                    ToggleVideoPlayback();
            }
            else
            {
                ToggleVideoPlayback();
            }
        }

        public void ToggleVideoPlayback()
        {
            // Only the Paused state starts playback; every other state is sent to Pause.
            if (VideoWindow.Instance.PlayState == VideoWindow.VideoState.Paused)
                VideoWindow.Instance.Play();
            else
                VideoWindow.Instance.Pause();
        }


        public void ToggleImagingPlayback()
        {
            // Does nothing without an imaging series manager, even if nearest-image views exist.
            if (getSelectable<ImagingSeriesManager>() != null)
            {
                if (!NMNearestImageView.isPlaying())
                    NMNearestImageView.Play();
                else
                    NMNearestImageView.Stop();
            }
        }

        #endregion

        internal void onToggleClippingPlanes()
        {
            MapView3D mv = GlobalSingleton.currentMapView;
            if (mv == null)
                return;

            // Redraws every view after the toggle so the change shows everywhere, not only in this
            // view.
            mv.onToggleClippingPlanes();
            GlobalSingleton.updateAllViews();
        }

        internal void onNorthUp()
        {
            MapView3D mv = GlobalSingleton.currentMapView;
            if (mv == null)
                return;

            mv.onNorthUp();
            // Besides rotating the view, this flips the 2D north-up lock each time instead of
            // setting it, so two presses restore the lock's earlier state.
            onToggleLockNorthUpin2D();
        }

        internal void onToggleAccepted()
        {
            // Each of these toggles does nothing when getStaticPar returns null, that is before
            // glp or its StaticPar exists.
            EStaticParameters sp = getStaticPar();
            if (sp == null)
                return;

            sp.m_bShowGoodPoints = !sp.m_bShowGoodPoints;
        }

        internal void onToggleRejected()
        {
            EStaticParameters sp = getStaticPar();
            if (sp == null)
                return;

            sp.m_bShowDeletedPoints = !sp.m_bShowDeletedPoints;
        }

        public void onToggleScreenOverlay()
        {
            EStaticParameters sp = getStaticPar();
            if (sp == null)
                return;

            sp.m_bDrawScreenOverlays = !sp.m_bDrawScreenOverlays;
        }

        public void onToggleHoverInformation()
        {
            EStaticParameters sp = getStaticPar();
            if (sp == null)
                return;

            sp.m_bDrawHoverInformation = !sp.m_bDrawHoverInformation;
        }

        internal void onDrawBoundingBox()
        {
            EStaticParameters sp = getStaticPar();
            if (sp == null)
                return;

            sp.DrawBoundingBox = !sp.DrawBoundingBox;
        }

        public void onToggleSurfaceGrid()
        {
            EStaticParameters sp = getStaticPar();
            if (sp == null)
                return;

            sp.m_bDrawSurfaceGrid = !sp.m_bDrawSurfaceGrid;
        }

        public void onToggleWorldGrid()
        {
            EStaticParameters sp = getStaticPar();
            if (sp == null)
                return;

            sp.DrawWorldGrid = !sp.DrawWorldGrid;
        }

        public void onToggleShoreLines()
        {
            EStaticParameters sp = getStaticPar();
            if (sp == null)
                return;

            sp.DrawWorldShoreLines = !sp.DrawWorldShoreLines;
        }

        public EStaticParameters getStaticPar()
        {
            // The null-conditional yields null instead of throwing when glp is not set yet.
            return GlobalSingleton.glp?.StaticPar;
        }

        #region Cross-Profile Checker
        internal void onVisualWorksCrossProfileChecker()
        {
            XPForm XPForm = new XPForm();
            // Shown modeless and owned by the main form, so a new checker window opens on each
            // call.
            XPForm.Show(GlobalSingleton.MF);
        }
        #endregion

#region Commands

        public void getCommands(CommandList v)
        {
        }
#endregion

        internal bool verifyStopJobs(string task)
        {
            // An empty command queue needs no confirmation, so the caller may continue at once.
            if (GlobalSingleton.CmdManager.queueSize() == 0)
                return true;

            // A null task, or a running test robot, skips the question and stops the jobs
            // directly.
            if (task != null && !TestRobotForm.playing)
            {
                var res = Alvetro.Utils.EMessageBox.Show("Jobs are still running, are you sure you want to continue?", task, "Yes, stop jobs|Cancel", Alvetro.Utils.MessageIcon.Warning);
                // Button 1 is Cancel; returning false tells the caller to abort its own task.
                if (res == 1)
                    return false;
            }

            ECrashLog.sLogMessage("Forcing stop of worker threads");
            ECrashLog.CrashDel oldCrashEater = ECrashLog.crashEater;
            // Swaps in a no-op crash handler while the queue restarts, so exceptions from the
            // stopped workers are not reported, then puts the previous handler back.
            ECrashLog.crashEater = (Exception e) => { };
            GlobalSingleton.CmdManager.restart();
            ECrashLog.crashEater = oldCrashEater;
            return true;
        }

        private bool projectHasExternalChanges()
        {
            try
            {
                // Looks for modified files whose external path uses one of three URL-style schemes
                // and returns true at the first match.
                foreach (DBSurvey db in getSelectables<DBSurvey>())
                {
                    List<int> res = db.tree?.db.getModifiedFiles();
                    // A null modified list, including a survey without a tree, ends the whole
                    // check with false, without looking at later surveys.
                    if (res == null)
                        return false;

                    foreach (int fileid in res)
                    {
                        string path = db.tree.db.getExternalPath(fileid);
                        if (path != null)
                        {
                            if (path.StartsWith("naviedit://"))
                                return true; //No point in checking more

                            if (path.StartsWith("hips://"))
                                return true;

                            if (path.StartsWith("starfix://"))
                                return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //catch any errors that prevents this feature and asume we should not save
                //if we cant check
            }

            return false;//external edits are not a part of the application standard yet
        }

        internal bool verifySaveNaviEdit(string task)
        {
            if (!projectHasExternalChanges())
                return true;

            //cannot ask the user to save (cte+s shortcut), so we ignore.
            //would rather close without saving then not saving at all..
            return true;
        }

        internal bool verifySaveProject(string task)
        {
            // Returns true, meaning the caller may go on, in every case except Cancel.
            if (!ProjectDirty)
                return true;

            if (!CanUseProgramFeature(programFeatures.SaveProject))
                //user cannot save, he will not be asked
                return true;

            if (TestRobotForm.playing || TestRobotForm.exiting)
                return true;

            // Button 0 saves and continues, 1 continues without saving, 2 cancels.
            int res = Alvetro.Utils.EMessageBox.Show("Your project has unsaved changes", task, "Save project|Don't save|Cancel");
            if (res == 2)
                return false;

            if (res == 0)
                onSaveProject();

            return true;
        }

        public List<T> GetPolyLineObjects<T>(Func<PolylineCollectionParameters, bool> acceptFunc) where T : ENMSelectable
        {
            // Keeps the selectables of type T whose getPolylineCollection returns true for the
            // given filter.
            return getSelectables<T>().Where(x => x.getPolylineCollection(acceptFunc)).ToList();
        }

        public void onToggleFlyMode () {
            // A new FlyMode handler is created on every call.
            FlyMode flymodeHandler = new FlyMode();
            flymodeHandler.onToggleFlyMode();
        }

        public void onNodeSorter()
        {
            AutoForm CoordinateConversionForm = new AutoForm(new SortNodesHost(), "Node Sorter");
            CoordinateConversionForm.Show(GlobalSingleton.MF);
        }

        #region LLZ => XYZ
        public void onLLZtoXYZConverter()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Several files may be chosen; cancelling the dialog does nothing.
            dlg.Multiselect = true;
            if (dlg.ShowDialog(GlobalSingleton.MF) != System.Windows.Forms.DialogResult.OK)
                return;

            string[] files = dlg.FileNames;
            // The geodesy is read once here and handed to the worker, so every file in the batch
            // uses the same projection.
            SimpleGeodesy geo = GetGeodesy();

            ProgressForm.Start("LL => XYZ", "Converting LLZ files to XYZ",
                               ti => doll2xyz(ti, files, geo),
                               true,
                               () => doll2xyz_end(files), GlobalSingleton.MF);
        }

        static void doll2xyz(ProgressForm.ThreadInfo ti, string[] files, SimpleGeodesy geo)
        {
            // Progress is fileBase plus fileP times the share of the current file read. With 4
            // files and the second one half read: 1/4 + 1/4 * 0.5 = 0.375.
            double fileP = 1.0 / files.Length;
            for (int f = 0; f < files.Length; f++)
            {
                double fileBase = f / (double)files.Length;

                StreamReader reader = EFile.readTextFile(files[f], false);
                // A file that cannot be opened ends the whole batch, not just that file, and later
                // files are not converted.
                if (reader == null)
                    return;

                // The output sits next to the input with ".xyz" appended, so "a.txt" becomes
                // "a.txt.xyz".
                StreamWriter writer = EFile.writeFile(files[f] + ".xyz");
                if (writer == null)
                    return;

                long sl = reader.BaseStream.Length;
                int nump = 0;
                while (true)
                {
                    // Progress is reported when nump is a multiple of 512, including the first
                    // pass at 0, to limit UI updates.
                    if ((nump & 0x1ff) == 0)
                    {
                        double fileProg = reader.BaseStream.Position / (double)sl;
                        ti.onProgress(fileBase + fileP * fileProg, "File " + (f + 1) + "/" + files.Length);
                    }
                    nump++;

                    string line = reader.ReadLine();
                    if (line == null)
                        break;

                    List<double> p = Alvetro.Common.MGeometry.Geometry.parseLine(line);
                    // Only lines with exactly three numbers, read as lon, lat and z, are
                    // converted; all other lines are dropped without notice.
                    if (p.Count == 3)
                    {
                        string lln = geo.LonLat2EN_m(new EVector3D(p[0], p[1], p[2])).ToString(",");
                        writer.WriteLine(lln);
                        // Sleeps 1 ms when the count of lines read is a multiple of 128 and that
                        // line was converted.
                        if ((nump & 0x7f) == 0)
                            Thread.Sleep(1);
                    }
                }
                reader.Close();
                writer.Close();
            }
        }

        void doll2xyz_end(string[] files)
        {
            // Button 0 is OK and simply closes; Open Folder passes the first file's path to
            // EUtil.OpenFolder.
            if (EMessageBox.Show("Files converted", "LLZ => XYZ", "OK|Open Folder") == 0)
                return;

            if (files == null || files.Length == 0)
                return;
            
            EUtil.OpenFolder(files[0]);
        }
        #endregion

        #region Add track data

        public void createTrackForSelectablesWithTimeRange(List<ENMSelectable> ranges, string trackName)
        {
            List<TrackRecord> recs = new List<TrackRecord>();
            // Every record is placed relative to the target position of the origin, and each new
            // record is 100 further along y.
            EVector3D pos = GlobalSingleton.getTargetENZ_cm(new EVector3D(0, 0, 0));
            foreach (ENMSelectable r2 in ranges)
            {
                DateTime s = DateTime.MinValue;
                DateTime e = DateTime.MinValue;
                r2.getTimeRange(ref s, ref e);
                // A selectable that leaves either end at MinValue has no usable range and adds
                // nothing.
                if (s == DateTime.MinValue || e == DateTime.MinValue)
                    continue;

                // Time also advances inside the body, so records are two seconds apart: a range
                // from 10:00:00 to 10:00:05 gives records at 00, 02 and 04.
                for (DateTime t = s; t < e; t = t.AddSeconds(1))
                {
                    // Skips times at or before the last record, so overlapping ranges keep the
                    // track strictly increasing in time.
                    if (recs.Count > 0 && t <= recs.Last().time)
                        continue;

                    TrackRecord r = new TrackRecord { time = t };
                    r.set(pos);
                    r.m_roll = 0;
                    r.m_pitch = 0;
                    r.m_heading = 0;

                    recs.Add(r);
                    t = t.AddSeconds(1);

                    pos.y += 100;
                }
            }
            addTrackData(recs, trackName);
        }

        public void addTrackData(List<TrackRecord> recs, string name = null)
        {
            if (recs == null || recs.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No track data to add", "Add track data");
                return;
            }

            // getTrack(null) returns the active track; without one, the data always goes to a new
            // track and no question is asked.
            ETrack active = getTrack(null);
            if (active != null)
            {
                // Button 0 adds to the active track, 1 creates a new track, 2 cancels.
                int res = Alvetro.Utils.EMessageBox.Show("Where to put the track data?", "Add track data", "Add to active track|Create a new track|Cancel", MessageIcon.Question);
                if (res == 2)
                    return;

                if (res == 1)
                    active = null;
            }

            if (active == null)
            {
                active = new ETrack();
                if (name != null)
                    active.EModel.Name = name;
                
                // The new track joins the project before addData receives the records.
                active.addToProject();
            }

            active.addData(recs);
        }


        /// <summary>
        /// Method used for adding externally sourced Track Data to the current project.
        /// Same as addTrackData, but without asking for user input.
        /// </summary>
        /// <param name="recs">Track info to be added.</param>
        /// <param name="name">Name of Track data.</param>
        public void AddTrackDataWithoutAskingUser(List<TrackRecord> recs, string name)
        {
            if (recs == null || recs.Count == 0)
            {
                Alvetro.Utils.EMessageBox.ShowError("No track data to add", "Add track data");
                return;
            }

            // Always makes a new track, even when an active one exists.
            ETrack newActiveTrack = new ETrack();
            newActiveTrack.EModel.Name = name;
            newActiveTrack.addToProject();
            newActiveTrack.addData(recs);
        }

        #endregion

        #region Workspace Menus

        internal List<WorkspaceFunction> getRecentProjectsMenu()
        {
            return getThumbnailedFunctions(RecentMenu.RecentMenuTypes.RecentProjects, "Projects");
        }

        internal List<WorkspaceFunction> getRecentTerrainsMenu()
        {
            return getThumbnailedFunctions(RecentMenu.RecentMenuTypes.RecentTerrains, "Terrains");
        }

        private List<WorkspaceFunction> getThumbnailedFunctions(RecentMenu.RecentMenuTypes type, string folder)
        {
            List<WorkspaceFunction> res = getThumbnailedFunctions_now(type, folder);
            return res;
        }

        private List<WorkspaceFunction> getThumbnailedFunctions_now(RecentMenu.RecentMenuTypes type, string folder)
        {
            // One menu entry per recent path; the click handler captures that path and type, so it
            // reloads that item.
            return RecentMenu.GetRecent(type).Select(x => {

                ProjectStyle ps = ProjectStyle.fromExistingPath(x, null);
                // With a project style, the thumbnail key is its thumbnail file name without
                // extension; otherwise the raw path is used. Icons are looked up under
                // ProgramData\Thumbnails\<folder>.
                string thumbName = ps == null ? x : Path.GetFileNameWithoutExtension(ps.GetThumbnailFileName());

                return new WorkspaceFunction(getText(x), "Misc", p => RecentMenu.LoadItem(x, type), null,
                    new HardIcon(Alvetro.Utils.EUtil.GetIcon(thumbName, Alvetro.Utils.EUtil.GetProgramDataFolder() + "\\Thumbnails\\" + folder)),
                    null, null, null, false);
            }).ToList();
        }

        private static string getText(string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Alvetro.Utils.EUtil.GetProjectPath(path));
            // Marks local paths that no longer exist, so stale recent entries stay listed but
            // flagged.
            if (shouldAppendNotFound(path))
                sb.Append(" (not found)");
            return sb.ToString();
        }

        private static  bool shouldAppendNotFound(string x)
        {
            // Paths starting with \\ (UNC network paths) are never flagged and are not checked for
            // existence.
            if (x.StartsWith(@"\\"))
                return false;

            if (File.Exists(x))
                return false;

            if (Directory.Exists(x))
                return false;

            return true;
        }

        #endregion

        #region File Menus

        internal List<WorkspaceFunction> getRecentFoldersMenu()
        {
            Console.WriteLine("getRecentFoldersMenu()");
            return getFuncs(RecentMenu.RecentMenuTypes.RecentFolders);
        }

        internal List<WorkspaceFunction> getRecentFilesMenu()
        {
            return getFuncs(RecentMenu.RecentMenuTypes.RecentFiles);
        }

        private List<WorkspaceFunction> getFuncs(RecentMenu.RecentMenuTypes type)
        {
            // Uses the raw path as the label, with no thumbnail or not-found mark.
            return RecentMenu.GetRecent(type).Select(text => new WorkspaceFunction(text, "Misc", x => RecentMenu.LoadItem(text, type), null, null, null, null, null, true)).ToList();
        }

        #endregion

        
        #region File Types / Add to Project

        internal List<WorkspaceFunction> getAddFilesToProjectMenu()
        {
            List<WorkspaceFunction> funcs = new List<WorkspaceFunction>();
            foreach (FileType knownFile in knownFiles)
            {
                // Descriptions starting with "---" become menu separators, not file types.
                if (knownFile.Description.StartsWith("---"))
                    funcs.Add(new WorkSpaceSeparator());
                else
                {
                    // Each entry's lambda captures its own FileType, so it opens the dialog for
                    // that type.
                    FileType kkkkk = knownFile;
                    funcs.Add(new WorkspaceFunction
                    {
                        Text = knownFile.Description + " (" + knownFile.Extension + ")",
                        Functionality = x => onOpenFile(kkkkk)
                    });
                }
            }
            return funcs;
        }

        private void onOpenFile(FileType kkkkk)
        {
            StringBuilder res = new StringBuilder();
            int i = 0;
            int index = 0;
            // Separator entries are skipped here and are not counted in i, so index matches the
            // chosen type's position among the filter pairs. For the list A, ---, B, choosing B
            // gives index 1.
            foreach (FileType knownFile in knownFiles)
            {
                if (knownFile.Description.StartsWith("---"))
                    continue;

                if (res.Length > 0)
                    res.Append('|');

                // Each type adds a "Description (ext)|ext" pair. With duplicate descriptions the
                // last match sets index.
                res.Append(string.Format("{0} ({1})|{1}", knownFile.Description, knownFile.Extension));
                if (knownFile.Description == kkkkk.Description)
                    index = i;

                i++;
            }
            res.Append("|All Files (*.*)|*.*");

            string[] files = getFilesFromUser(res.ToString(), index);
            if (files == null)
                return;

            // The chosen files take the same path as files dropped on the application.
            GlobalSingleton.DataModel.OnDragDrop(files);
        }
        #endregion
        #region Point Cloud Painting

        internal void onPointCloudDeleteSelection()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudDeleteSelection))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Point Cloud Delete Selection");
            if (pcmodel == null)
                return;

            // The point cloud commands below share one pattern: a feature check, then a lookup of
            // the selected cloud, and nothing happens if either fails.
            pcmodel.onRejectSelection();
        }

        internal void onPointCloudCopySelection()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudCopySelection))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Point Cloud copy Selection");
            if (pcmodel == null)
                return;

            pcmodel.onPointcloudCopySelection();
        }

        internal void onPointCloudCutoutSelection()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudCutoutSelection))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Point Cloud Cutout Selection");
            if (pcmodel == null)
                return;

            pcmodel.onCutoutSelection();
        }

        internal void onPointCloudInvertSelection()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudInvertSelection))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Point Cloud Invert Selection");
            if (pcmodel == null)
                return;

            pcmodel.onPointCloudInvertSelection();
        }

        internal void onPointCloudLevelToSelection()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudLevelAlign))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Level to Selection");
            if (pcmodel == null)
                return;

            pcmodel.onPointcloudLevelToSelection();
        }

        internal void onPointCloudSnapWall()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudSnapWall))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Snap Wall");
            if (pcmodel == null)
                return;

            pcmodel.onPointcloudSnapWall();
        }

        internal void onPointPointCloudRadiusRegion()
        {
            // The radius and attribute selections are gated by the general PointCloudSelection
            // feature, not by a feature of their own.
            if (!CheckProgramFeature(true, programFeatures.PointCloudSelection))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Point Cloud Radius Selection");
            if (pcmodel == null)
                return;

            pcmodel.onPointcloudRadiusRegion();
        }

        internal void onPointCloudAtributeSelect()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudSelection))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Point Cloud Attribute Selection");
            if (pcmodel == null)
                return;

            pcmodel.onPointcloudAttributeSelect();
        }

        internal void onPointPointCloudAutoRegister()
        {
            if (!CheckProgramFeature(true, programFeatures.PointCloudAutoRegister))
                return;

            IPointcloudToolbar pcmodel = getSelectedPointCloud("Point Cloud Auto Register");
            if (pcmodel == null)
                return;

            pcmodel.onPointcloudAutoRegister();
        }

        #endregion

        #region Event

        internal void ToggleActiveEventCollection()
        {
            List<EventCollection> ec = getSelectables<EventCollection>();
            // With fewer than two collections there is nothing to cycle to.
            if (ec.Count < 2)
                return;

            EventCollection first = EventManager.ActiveChild;
            int index = ec.IndexOf(first);
            // Moves to the next collection and wraps around: with 3 collections, index 2 becomes
            // 0. If the active one is not in the list, IndexOf gives -1, which selects the first.
            index = (index + 1) % ec.Count;

            EventManager.ActiveChild = ec[index];
            // Every collection is refreshed, both the old and the new active one.
            ec.ForEach(x => x.Refresh(x));
        }

        #endregion
        #region Survey

        internal void ToggleActiveSurvey()
        {
            List<BaseSurvey> sv = getSelectables<BaseSurvey>();
            if (sv.Count < 2)
                return;

            // Same cycling rule as for event collections: an unknown current survey gives -1, so
            // the first survey is chosen.
            BaseSurvey first  = GetSurvey();
            int        index = sv.IndexOf(first);
            index = (index + 1) % sv.Count;

            SetSurvey(sv[index]);
        }

        internal void SetActiveEventCollection()
        {
            List<EventCollection> sv = getSelectables<EventCollection>();
            // A single collection is made active without asking; with several the user picks one
            // by label.
            if (sv.Count == 1)
            {
                EventManager.ActiveChild = sv.First();
                sv.First().Refresh(sv.First());
            }
            else
            {
                if (sv.Any())
                {
                    int index = EUtil.GetUserValue("What Event Collection should be set as the active one?", "Select Event Collection", sv.Select(x => x.GetLabel()).ToList());
                    // A negative index from the picker leaves the active collection unchanged.
                    if (index >= 0)
                    {
                        EventManager.ActiveChild = sv[index];
                        sv.ForEach(x => x.Refresh(x));
                    }
                }
                else
                    EMessageBox.ShowError("Not able to define an active Event Collection", "No Event Collection found");
            }
        }

        internal void SetActiveSurvey()
        {
            List<BaseSurvey> sv = getSelectables<BaseSurvey>();
            // A single survey is set without asking; with several the user picks one, and a
            // negative index changes nothing.
            if (sv.Count == 1)
                SetSurvey(sv.First());
            else
            {
                if (sv.Any())
                {
                    int index = EUtil.GetUserValue("What DTM Model should be set as the active one?", "Select DTM Model", sv.Select(x => x.GetLabel()).ToList());
                    if (index >= 0)
                        SetSurvey(sv[index]);
                }
                else
                    EMessageBox.ShowError("Not able to define an active DTM model", "No DTM Model found");   
            }
        }


        public void IncreaseSurveyOpacity()
        {

            // m_dOpacity is multiplied by 0.9, so 0.5 becomes 0.45; Math.Max keeps it at 0 or
            // above.
            if (GetSurvey() is DBSurvey db)
                db.m_dOpacity = Math.Max(0, db.m_dOpacity * 0.9);
        }

        public void DecreaseSurveyOpacity()
        {

            // m_dOpacity is multiplied by 1.1 and capped at 1, so 0.95 becomes 1.0. A value of 0
            // stays 0.
            if (GetSurvey() is DBSurvey db)
                db.m_dOpacity = Math.Min(1, db.m_dOpacity * 1.1);
        }
        #endregion

        public void showLogWindow()
        {
            GlobalSingleton.MF.showLogWindow();
        }

        #region Help Menu
        public void ShowHelp(string startTopic)
        {
            // An empty topic is normalised to null before it is passed to Help.ShowHelp.
            if (string.IsNullOrEmpty(startTopic))
                startTopic = null;

            Help.ShowHelp(GlobalSingleton.MF, GetHelpFile(), startTopic);
        }

        public static string GetHelpFile()
        {
            // The help file is "<application name>.chm" in the install folder.
            return Alvetro.Utils.EUtil.GetInstallFolder() + "\\" + Alvetro.Utils.EUtil.GetApplicationName() + ".chm";
        }

        #endregion

        internal void startRecording(bool only3DWindow, bool force30fps, bool addMouseCursorToMovie)
        {
            //Checking installation of FFmpeg executable within the install folder
            if (!System.IO.File.Exists(Alvetro.Utils.EUtil.GetInstallFolder() + "\\" + "ffmpeg.exe"))
            {
                // The message shows the full path where ffmpeg.exe must be placed, and the
                // recording is not started.
                Alvetro.Utils.EMessageBox.Show("FFmpeg not found. " + Alvetro.Utils.EUtil.GetApplicationName() + " depend on FFmpeg to make video recordings." +
                    " Download FFmpeg.exe from the internet and place the file next to the executable.\n\n" + Alvetro.Utils.EUtil.GetInstallFolder() + "\\" + "ffmpeg.exe", 
                    "Start Recording", "OK, I'll give it a try", Alvetro.Utils.MessageIcon.Warning);
                return;
            }

            // Point.Empty stays the cursor origin when the cursor is not wanted in the movie.
            Point mouseLocation = Point.Empty;

            //set mouse cursor position, if we need
            if(addMouseCursorToMovie)
            {
                if (only3DWindow)
                {
                    Control mapAss = GlobalSingleton.currentMapView;
                    // For a 3D-only recording, the cursor origin is the map view's top-left corner
                    // in screen coordinates.
                    mouseLocation = mapAss.PointToScreen(Point.Empty);
                }
                else
                {
                    // Otherwise the origin is the main form's top-left corner, matching the bounds
                    // recorded below.
                    mouseLocation = GlobalSingleton.MF.Bounds.Location;
                }
            }

            

            // The TickCount suffix gives each recording started in this session its own path in
            // the temp folder.
            string path = Path.Combine(getTempFolder(), "NaviModel.Recording." + Environment.TickCount);
            // Rectangle.Empty is passed when only the 3D view is recorded; otherwise the main
            // form's bounds set the capture area.
            recorder = new CaltaTec.ScreenRecorder(only3DWindow ? Rectangle.Empty : GlobalSingleton.MF.Bounds, mouseLocation, path, force30fps);
            UpdateScreen = new System.Windows.Forms.Timer();
            // A 33 ms tick, about 30 per second, redraws every view so the recorder keeps
            // receiving fresh frames.
            UpdateScreen.Interval = 33;
            UpdateScreen.Tick += (sender, args) =>
            {
                GlobalSingleton.updateAllViews();
            };
            UpdateScreen.Start();
            StartTime = DateTime.Now;
        }

    }
}
