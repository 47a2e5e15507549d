/*
 * Simulates which points of a point-cloud target a camera would see from each record of a track,
 * and links chosen points back to the track records whose images show them. Coverage runs from the
 * context menu: doCovarge queues RunCameraCoverage as a background command, which moves
 * trackRecord through the records and colours the points each frustum reaches. Camera linking
 * first picks the target in CameraLinkingSanityCheck, then starts a select or click tool. That
 * tool calls PreparationForImagesDetection and queues SelectCameras, which fills selectedRec. On
 * completion the matching images play as a pseudo video through ffmpeg or open as still images.
 * DrawGL reads the same trackRecord, selectedRec and static checked boxes while the commands fill
 * them.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Helpers;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Database;
using NaviModel.Pointcloud.Database.ColorModes;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace NaviModel.Ixrario
{
    public class CameraCoverage : ENMSelectable
    {
        /// <summary>
        /// Holds the CameraParameters and its voxel grid; camera.trackRef is the track that
        /// simulation, linking, drawing and the report all read.
        /// </summary>
        public VoxelizedCamera voxelizedCamera = null;
        /// <summary>
        /// The record being simulated at the moment. DrawGL, GetBoundingBox and the follow methods
        /// use it, and fall back to the base class while it is null.
        /// </summary>
        public TrackRecord trackRecord = null;
        public Boolean useObscurenceFiltering = false;  //This will allow to check if an object is blocking the view of a record
        public Boolean displayVoxels = false;
        public Boolean displayRequestedBBoxes = false;
        public Boolean displayCamerasLinking = false;  

        /// <summary>
        /// Key is the GUID of the target being coloured, Value the queued command. A default pair
        /// has a null Value, which the rerun and removal checks treat as no command.
        /// </summary>
        public KeyValuePair<Guid, Command> coverageCommand;
        /// <summary>
        /// Same pairing for the camera-linking command, so the next linking run can remove the
        /// previous one first.
        /// </summary>
        public KeyValuePair<Guid, Command> cameraLinkCommand;

        public ETrack track = null;

        public List<List<EBoundingBox>> bboxes = null;
        /// <summary>
        /// Index of the first track record simulated, passed to RunCameraCoverage as start.
        /// </summary>
        public int startingPos = 0;
        /// <summary>
        /// How many records RunCameraCoverage takes from startingPos on; 0 is replaced by the
        /// track's record count when a simulation starts.
        /// </summary>
        public int numCams = 1;
        /// <summary>
        /// Sum of the counts returned by UpdateCamCoverageColoring in the last run; reset to 0 at
        /// the start of every run and passed to the report.
        /// </summary>
        public long pointsCovered = 0;

        /// <summary>
        /// How many linked cameras to keep after ranking; 0 or a value not below the number found
        /// keeps them all.
        /// </summary>
        public int topCameras = 5;

        public Dictionary<EBoundingBox, TrackRecord> cameresBB = new Dictionary<EBoundingBox, TrackRecord>(); // test only

        /// <summary>
        /// SelectCameras fills this queue on a worker thread while DrawGL enumerates it, which is
        /// why it is concurrent. Each linking run replaces the queue rather than clearing it.
        /// </summary>
        private ConcurrentQueue<TrackRecord> selectedRec = new ConcurrentQueue<TrackRecord>();  //Here all the records will be placed

        private NaviModel.Pointcloud.PointSelectTool SelectTool = null;  // Will allow the user to select points

        public ConvexSet<CameraCoveragePoint> convexset = null;

        private CameraCoverageModelHandler modelHandler = null;

        private PointClickTool pointClickTool = null;  //Photo tool

        /// <summary>
        /// Target chosen in CameraLinkingSanityCheck; the select and click tools, SelectCameras and
        /// the linking command's GUID all use it.
        /// </summary>
        private ICameraCoverage camCoverage = null;

        public CameraCoverage()
        {
            // Both the voxelized camera and the model handler receive this same CameraParameters
            // instance.
            CameraParameters cameraPars = InitCameraParameters();
            voxelizedCamera = new VoxelizedCamera(cameraPars, 0.5);
            modelHandler = new CameraCoverageModelHandler(cameraPars);
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            // Each value is read or written under its field name, with the given default.
            base.Serialize(ser);
            voxelizedCamera.Serialize(ser);
            ser.SerializeInt(ref startingPos, "startingPos", 0);
            ser.SerializeInt(ref numCams, "numCams", 1);
            ser.SerializeBool(ref this.displayVoxels, "displayVoxels", false);
            ser.SerializeBool(ref this.displayRequestedBBoxes, "displayRequestedBBoxes", false);
            ser.SerializeBool(ref useObscurenceFiltering, "useObscurenceFiltering", false);
            ser.SerializeBool(ref this.displayCamerasLinking, "displayCamerasLinking", false);
            ser.SerializeInt(ref this.topCameras, "topCameras", 3);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Entries bind to fields by the name string, so renaming startingPos, numCams or the
            // other fields also needs these strings changed.
            dynamicEntry startingPosEntry = (dynamicEntry)dgc.addInt("Start",
                                                      "startingPos",
                                                      "",
                                                      1);
            // Changing the start, the count or obscurence filtering reruns a coverage that is
            // already queued, through PropertyChanged_ReRunCommands. The display toggles below get
            // no handler and only change what DrawGL draws.
            startingPosEntry.onChanged += new dynamicEntry.onChangedDel(() =>
            {
                PropertyChanged_ReRunCommands();
            });

            dynamicEntry numCamsEntry = (dynamicEntry)dgc.addInt("Count",
                                                      "numCams",
                                                      "",
                                                      1,
                                                      "Use 0 to let algorithm pick all possible cameras");
            numCamsEntry.onChanged += new dynamicEntry.onChangedDel(() =>
            {
                PropertyChanged_ReRunCommands();
            });

            dynamicEntry useObscurenceFilteringEntry = (dynamicEntry)dgc.addBool("Obscurence Filtering",
                                                       "useObscurenceFiltering",
                                                       "Apply obscurence filtering");
            useObscurenceFilteringEntry.onChanged += new dynamicEntry.onChangedDel(() =>
            {
                PropertyChanged_ReRunCommands();
            });

            dynamicEntry display_voxels = (dynamicEntry)dgc.addBool("Display Voxels",
                                                       "displayVoxels",
                                                       "Display frustum voxels");


            dynamicEntry displayRequestedBoundingBoxes = (dynamicEntry)dgc.addBool("Display Requested Bounding Boxes",
                                                                         "displayRequestedBBoxes",
                                                                         "Display the bounding boxes that database will search for points");

            dynamicEntry display_CameraLinking = (dynamicEntry)dgc.addBool("Display Cameras Linked Frustrum",
                                                                         "displayCamerasLinking",
                                                                         "Display the cameras frustrum of those seen selected points");


            dynamicEntry topCameras = (dynamicEntry)dgc.addInt("Top X still images",
                                                   "topCameras",
                                                   "",
                                                   1,
                                                   "Choose the amount of still images for the pseudo video. Use 0 for letting the algorithm use all found images");
            // The grid binds entries to currentClientObject, so it is pointed at the camera while
            // the camera adds its own entries, then put back so later entries bind to this object
            // again.
            object clientObj = dgc.currentClientObject;
            dgc.currentClientObject = voxelizedCamera.camera;
            voxelizedCamera.camera.GetDynamicGrid(dgc);
            dgc.currentClientObject = clientObj;

            voxelizedCamera.GetDynamicGrid(dgc);
            modelHandler.GetDynamicGrid(dgc);
        }

        private CameraParameters InitCameraParameters()
        {
            CameraParameters cameraPars = new CameraParameters();
            // A 10 by 10 resolution; updateWithAOV is called after it so the parameters follow the
            // new resolution.
            cameraPars.resolution_x = 10;
            cameraPars.resolution_y = 10;
            cameraPars.updateWithAOV();
            cameraPars.display_frustum = true;
            return cameraPars;
        }

        /// <summary>
        /// Creates a CameraCoverage under the project only when the data model holds none, so
        /// repeated calls keep a single instance.
        /// </summary>
        public static void Init()
        {
            CameraCoverage camCoverage = GlobalSingleton.DataModel.getSelectable<CameraCoverage>();
            if(camCoverage == null)
            {
                camCoverage = new CameraCoverage();
                EProject project = GlobalSingleton.DataModel.getSelectable<EProject>();
                project.AddChild(camCoverage);
                project.Refresh(camCoverage);
            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            // Index order here must match OnContextMenuCommand: Run Simulation is 0 and Generate
            // Report is 1, counted after the base class items.
            items.Add("Run Simulation");  //Runs the camera coverage
            items.Add("Generate Report");  //Will display a html report

            // Both submenus share one option list, so index 0 is Area Selection and 1 is Point
            // Click in each handler.
            addSubMenu("Pseudo video",
                items,
                GetShowCamerasOptions,
                HandlePseudoVideoOptions);

            addSubMenu("Still Images",
                items,
                GetShowCamerasOptions,
                HandleStillImagesOptions);

            items.Add(new ToolStripSeparator());
            this.modelHandler.GetContextMenuItems(items);
        }

        private void GetShowCamerasOptions(List<string> options)
        {
            options.Add("Area Selection");
            options.Add("Point Click");
        }

        private void HandlePseudoVideoOptions(int idx)
        {
            // Post-decrement tests the current value and then lowers it, so the first check
            // matches 0 and the second matches an original 1. Any other index does nothing.
            if (idx-- == 0)
            {
                this.OnAreaGeneratePseudoVideo();
                return;
            }

            if (idx-- == 0)
            {
                this.OnClickGeneratePseudoVideo();
                return;
            }
        }

        private void HandleStillImagesOptions(int idx)
        {
            if (idx-- == 0)
            {
                this.OnAreaGenerateStillImages();
                return;
            }

            if (idx-- == 0)
            {
                this.OnClickGenerateStillImages();
                return;
            }
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base class handles its own items and returns the index left over for this class.
            // Each check below lowers it by one, so at most one action runs. The remainder is
            // returned for any caller further down the chain.
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                OnRunSimulation();
            }
            if (nIndex-- == 0)
            {
                OnMakeReport();
            }

            return nIndex;
        }

        private void OnRunSimulation()
        {
            ETrack track = voxelizedCamera.camera.trackRef.Target;
            if (track == null)
            {
                EMessageBox.ShowWarning("You need to assign a track in properties window.", "Camera coverage cannot run");
                return;
            }
            // A count of 0 means all records. The field itself is overwritten, so the grid shows
            // the real count afterwards.
            if (numCams == 0)
            {
                numCams = track.getRecords().Count;
            }

            List <ENMSelectable> targets = GetCameraCoverageTargets();
            // A null result is a cancelled dialog. Only one target at a time is accepted, so the
            // loop below runs at most once.
            List<ENMSelectable> selectables = GlobalSingleton.DataModel.getSelectablesFromUser("Choose Selectable",
                                                                                                x => x is ICameraCoverage,
                                                                                                x => false,
                                                                                                targets);
            if (selectables == null)
            {
                return;
            }

            if (selectables.Count > 1)
            {
                EMessageBox.ShowWarning("Please select one target at a time.", "Camera coverage cannot run");
                return;
            }

            foreach (ENMSelectable target in selectables)
            {
                ICameraCoverage target1 = target as ICameraCoverage;

                // A target still loading is skipped with a warning posted to the main thread, so
                // the dialog is raised there even when this is reached elsewhere.
                if (!target1.IsReady())
                {
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                    {
                        EMessageBox.ShowWarning("Selected target has not finished loading yet. Please try again later.", "Target is not ready");
                    }));
                    continue;
                }
                this.doCovarge(target1);
            }
        }

        /// <summary>
        /// Produces the report from pointsCovered as left by the last simulation; it does not run a
        /// new coverage.
        /// </summary>
        private void OnMakeReport()
        {
            ETrack track = voxelizedCamera.camera.trackRef.Target;
            if (track == null)
            {
                EMessageBox.ShowWarning("You need to assign a track in properties window.", "Camera coverage cannot run");
                return;
            }
            // Unlike OnRunSimulation, the count is always reset to every record of the track.
            numCams = track.getRecords().Count;

            List<ENMSelectable> targets = GetCameraCoverageTargets();
            List<ENMSelectable> selectables = GlobalSingleton.DataModel.getSelectablesFromUser("Choose Selectable",
                                                                                                x => x is ICameraCoverage,
                                                                                                x => false,
                                                                                                targets);
            if (selectables == null)
            {
                return;
            }

            if (selectables.Count > 1)
            {
                EMessageBox.ShowWarning("Please select one target at a time.", "Camera coverage cannot run");
                return;
            }

            foreach (ENMSelectable target in selectables)
            {
                ICameraCoverage target1 = target as ICameraCoverage;

                if (!target1.IsReady())
                {
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                    {
                        EMessageBox.ShowWarning("Selected target has not finished loading yet. Please try again later.", "Target is not ready");
                    }));
                    continue;
                }
                this.FinishedCoverage(target1);
            }
        }

        /// <summary>
        /// Candidates are all database point clouds plus the 3D links whose referenced object is
        /// still alive.
        /// </summary>
        private List<ENMSelectable> GetCameraCoverageTargets()
        {
            List<DatabasePointcloud> dbPointclouds = GlobalSingleton.DataModel.getSelectables<DatabasePointcloud>();
            List<E3DLink> e3dLinks = GlobalSingleton.DataModel.getSelectables<E3DLink>().Where(x => x.object_wr.Target != null).ToList();

            // Initialize the target list with the appropriate size
            List<ENMSelectable> targets = new List<ENMSelectable>(dbPointclouds.Count + e3dLinks.Count);

            // Add the dbPointclouds and e3dLinks to the target list
            targets.AddRange(dbPointclouds);
            targets.AddRange(e3dLinks);

            return targets;
        }

        /// <summary>
        /// Plays the images matched to selectedRec as one video; nothing happens if no track or
        /// imaging series is found.
        /// </summary>
        private void ShowImagesInPseudoVideo()
        {
            HashSet<String> imagesToShow = GetImagesToShow();
            if(imagesToShow == null)
            {
                return;  
            }

            PlayVideoFromImages(imagesToShow);
        }

        private void ShowImagesAsStillImages()
        {
            HashSet<String> imagesToShow = GetImagesToShow();
            if (imagesToShow == null)
            {
                return; // No images to show
            }

            // Create an instance of the StillImagesDisplay form
            StillImagesDisplay imagesDisplay = new StillImagesDisplay();
            imagesDisplay.LoadImages(imagesToShow);

            imagesDisplay.Show(GlobalSingleton.MF.DockPanel);
        }

        /// <summary>
        /// Finds the imaging series whose camera uses a track with the same label as the coverage
        /// track; if several match, the last one in the loop wins. Returns null when there is no
        /// track or no series, and an empty set when no image name matches.
        /// </summary>
        private HashSet<String> GetImagesToShow()
        {
            ETrack selectedTrack = this.voxelizedCamera.camera.trackRef.Target;
            if(selectedTrack == null)
            {
                return null;  // We're done here
            }

            ImagingSeries selectedSeries = null;
            foreach (ImagingSeries series in GlobalSingleton.DataModel.getSelectables<ImagingSeries>())
            {
                ETrack track = series.cameraParameters.trackRef.Target;
                if (track != null && selectedTrack.Label == track.Label)
                {
                    selectedSeries = series;
                }
            }
            if(selectedSeries == null)
            {
                return null;  // We're done here
            }

            var imagePathList = selectedSeries.ImagePaths;

            HashSet<String> imagesToload = new HashSet<String>();

            // selectedRec is read after SelectCameras has finished, so it already holds only the
            // top cameras when that trimming ran.
            foreach(TrackRecord trackRec in this.selectedRec)
            {

                // The match key joins hour, minute and second, each padded to two digits. For
                // example 10:05:03 gives "100503".
                String time = trackRec.time.Hour.ToString("D2") + trackRec.time.Minute.ToString("D2") + trackRec.time.Second.ToString("D2");

                // A path is kept when its file name contains the time key anywhere. The HashSet
                // drops a path that several records match.
                foreach (String path in imagePathList)
                {
                    String imageName = Path.GetFileNameWithoutExtension(path);
                    if (imageName.Contains(time))
                    {
                        imagesToload.Add(path);
                    }
                }
            }

            return imagesToload;
        }

        /// <summary>
        /// Builds an ffmpeg concat list next to the images, encodes it to video.mp4 in that folder,
        /// then opens the result in the default player. The calling thread is blocked until ffmpeg
        /// exits.
        /// </summary>
        private void PlayVideoFromImages(HashSet<String> imagesToload)
        {         
            GlobalSingleton.LogMessage($"Found {imagesToload.Count} images for the pseudo video");
            if (imagesToload.Count == 0) {
                return;
            }

            // The output folder comes from the first element of a HashSet, whose enumeration order
            // is not defined, so the images are expected to share one folder.
            String dir = Path.GetDirectoryName(imagesToload.First());
            String videoPath = Path.Combine(dir, "video.mp4");
            GlobalSingleton.LogMessage("Video fullpath: " + videoPath);
            if (File.Exists(videoPath))
            {
                GlobalSingleton.LogMessage("Video exists: " + videoPath + ". Try to delete it before creating the new one");
                try
                {
                    File.Delete(videoPath);
                }
                catch (Exception ex)
                {
                    GlobalSingleton.LogError("Failed to delete video: " + videoPath + " with this error message: " + ex.Message);
                }
            }

            String ffmpegInputPath = Path.Combine(dir, "videoImages.txt");
            using (FileStream fs = File.Create(ffmpegInputPath))
            {
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    foreach (String path in imagesToload)
                    {
                        // Single quotes are escaped for the concat format by closing the quote,
                        // adding an escaped quote and reopening. For example a'b.jpg becomes file
                        // 'a'\''b.jpg'.
                        String imagePostFix = "file '" + path.Replace("'", "'\\''") + "'";
                        writer.WriteLine(imagePostFix);
                    }
                }
            }
            if (File.Exists(ffmpegInputPath))
            {
                GlobalSingleton.LogMessage("Succesfully created FFmpeg txt input file: " + ffmpegInputPath);
            }
            else
            {
                GlobalSingleton.LogError("Failed to created the FFmpeg txt input file: " + ffmpegInputPath);
            }

            String outputPath = "\"" + videoPath + "\""; //ouput mp4 will be located in same path of the images
            String ffmpegInput = "\"" + ffmpegInputPath + "\"";

            String ffmpegPath = EUtil.GetInstallFolder() + "\\ffmpeg.exe";
            // -r 1 shows each image for one second; -f concat reads the list file; -safe 0 allows
            // the absolute paths in it; yuv420p is a pixel format most players accept.
            String arguments = "-r 1 -f concat -safe 0 -i " + ffmpegInput + " -pix_fmt yuv420p " + outputPath;

            if (File.Exists(ffmpegPath))
            {
                GlobalSingleton.LogMessage("FFmpeg exists: " + ffmpegPath);

            }
            else
            {
                GlobalSingleton.LogError("ERROR: FFmpeg does not exist: " + ffmpegPath);
            }

            GlobalSingleton.LogMessage("Input arguments for FFmpeg: " + arguments);

            EProcess process = new EProcess();
            process.StartInfo.Verb = "runas";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = ffmpegPath;
            process.StartInfo.Arguments = arguments;

            // Both streams are read asynchronously, so a full output pipe cannot stall ffmpeg
            // while this thread waits.
            process.OutputDataReceived += (sender, e) =>
            {
                // Handle the output here
                Console.WriteLine("Output: " + e.Data);
            };

            process.ErrorDataReceived += (sender, e) =>
            {
                // Handle the error output here
                Console.WriteLine("Error: " + e.Data);
            };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Wait for the process to exit
            while (!process.HasExited)
            {
                System.Threading.Thread.Sleep(200);
            }

            System.IO.File.Delete(ffmpegInputPath);
            if (File.Exists(ffmpegInputPath))
            {
                GlobalSingleton.LogError("ERROR: Failed to deleted the temp FFmpeg txt input file: " + ffmpegInputPath);
            }
            else
            {
                GlobalSingleton.LogMessage("Succesfully deleted the temporary FFmpeg txt input file: " + ffmpegInputPath);
            }

            Video video = new Video(videoPath);
            video.onPlayInDefaultPlayer();
        }

        /// <summary>
        /// Grows an empty box to contain every point. For points (0,0,0) and (2,4,1) the box runs
        /// from (0,0,0) to (2,4,1) and its centre is (1,2,0.5).
        /// </summary>
        private static EBoundingBox getBBRecords(IEnumerable<EVector3D> listSelectedRec)
        {
            EBoundingBox bboxResult = new EBoundingBox();

            foreach (EVector3D rec in listSelectedRec)
            {
                bboxResult.Add(rec.X, rec.Y, rec.Z);
            }
            return bboxResult;
        }

        /// <summary>
        /// Keeps only records whose camera bounding box, placed at the record pose, touches the
        /// selected box. The pose is stored with each record so SelectCameras does not compute it
        /// again.
        /// </summary>
        private Dictionary<TrackRecord, TF> filterByBB(IEnumerable<TrackRecord> trackRecords, EBoundingBox selectedBB)
        {
            Dictionary<TrackRecord, TF> trackRecordPair = new Dictionary<TrackRecord, TF>();
            foreach (TrackRecord rec in trackRecords)
            {
                TF H_rec_ned = getRecToH_rec_ned(rec);
                if (this.voxelizedCamera.getBoundingBox(H_rec_ned).Touch(selectedBB))
                {
                    trackRecordPair[rec] = H_rec_ned;
                }
            }
            return trackRecordPair;
        }

        /// <summary>
        /// A lazy iterator: the visibility test for each record runs only as the caller enumerates,
        /// and a record is yielded when isPointsVisible accepts that pose.
        /// </summary>
        private IEnumerable<TrackRecord> computeVisibleCameraZDepth(IEnumerable<KeyValuePair<TrackRecord, TF>> trackRecordsPairs, List<DatabaseRecord> listSelectedRec, ICameraCoverage pointAccessor, EBoundingBox selectedBB)
        {
            foreach (KeyValuePair<TrackRecord, TF> pair in trackRecordsPairs)
            {
                TrackRecord rec = pair.Key;
                TF H_rec_ned = pair.Value;
                if (voxelizedCamera.isPointsVisible(H_rec_ned, listSelectedRec, selectedBB, pointAccessor))
                {
                    yield return rec;
                }
            }
        }

        /// <summary>
        /// Builds the record pose from roll, pitch, heading and a position divided by 100. For
        /// example x = 250 becomes 2.5, and voxel boxes are scaled back by 100 before they are
        /// drawn.
        /// </summary>
        private static TF getRecToH_rec_ned(TrackRecord rec)
        {
            TF H_rec_ned = TF.H_waypoint_world((double)rec.m_roll, (double)rec.m_pitch, (double)rec.m_heading, (double)rec.x / 100, (double)rec.y / 100, (double)rec.z / 100);
            return H_rec_ned;
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            // Escape cancels whichever linking tool is active; the key is still passed to the base
            // class.
            if(e.KeyCode == Keys.Escape)
            {
                if(this.SelectTool != null)
                {
                    ResetSelectTool();
                }
                if (this.pointClickTool != null)
                {
                    ResetClickTool();
                }
            }
            return base.OnKeyDown(e);
        }

        /*
        Pseudo video clicking methods:
        */
        private void OnClickGeneratePseudoVideo()
        {
            // The sanity check must run first because it sets camCoverage, which the tool is built
            // on.
            if (!CameraLinkingSanityCheck())
            {
                return;
            }

            // Only one picking tool is active at a time, so the area tool is dropped before the
            // click tool starts.
            this.ResetSelectTool();

            ENMSelectable sTarget = camCoverage as ENMSelectable;
            // Acts as a toggle: when a click tool already exists, choosing the menu item again
            // disables it instead of making a second one.
            if (this.pointClickTool == null)
            {
                this.pointClickTool = new PointClickTool(sTarget, this.ActOnPointClickPseudovideo);
                this.pointClickTool.Enable();
            }
            else
            {
                this.ResetClickTool();
            }
        }

        /*
        Still images clicking methods:
        */
        private void OnClickGenerateStillImages()
        {
            if (!CameraLinkingSanityCheck())
            {
                return;
            }

            this.ResetSelectTool();

            ENMSelectable sTarget = camCoverage as ENMSelectable;
            if (this.pointClickTool == null)
            {
                this.pointClickTool = new PointClickTool(sTarget, this.ActOnPointClickStillImages);
                this.pointClickTool.Enable();
            }
            else
            {
                this.ResetClickTool();
            }
        }

        /*
        Pseudo video selecting methods:
        */
        private void OnAreaGeneratePseudoVideo()
        {
            if (!CameraLinkingSanityCheck())
            {
                return;
            }

            this.ResetClickTool();

            // Also a toggle; the selection handler is attached only when the tool is created.
            if (this.SelectTool == null)
            {
                this.SelectTool = new NaviModel.Pointcloud.PointSelectTool(camCoverage);
                this.SelectTool.Enable();
                this.SelectTool.OnSelectionChanged += () => ActOnAreaSelectedPseudoVideo();
            }
            else
            {
                this.ResetSelectTool();
            }
        }

        /*
        Still images selecting methods:
        */
        private void OnAreaGenerateStillImages()
        {
            if (!CameraLinkingSanityCheck())
            {
                return;
            }

            this.ResetClickTool();

            if (this.SelectTool == null)
            {
                this.SelectTool = new NaviModel.Pointcloud.PointSelectTool(camCoverage);
                this.SelectTool.Enable();
                this.SelectTool.OnSelectionChanged += () => ActOnAreaSelectedStillImages();
            }
            else
            {
                this.ResetSelectTool();
            }
        }

        /*
        Common methods for both clicking and area selecting:
        */
        private Boolean CameraLinkingSanityCheck()
        {
            // Shared guard for all linking entries: it needs a track, a chosen target that is
            // ready, and it stores that target in camCoverage. A null or empty selection returns
            // false without a message, and only the first chosen target is used.
            ETrack track = voxelizedCamera.camera.trackRef.Target;
            if (track == null)
            {
                EMessageBox.ShowWarning("You need to assign a track in properties window.", "Camera linking cannot run");
                return false;
            }

            List<ENMSelectable> targets = GetCameraCoverageTargets();
            List<ENMSelectable> selectables = GlobalSingleton.DataModel.getSelectablesFromUser("Choose Selectable",
                                                                                                null,
                                                                                                x => false,
                                                                                                targets);
            if (selectables == null || selectables.Count == 0)
            {
                return false;
            }
            this.camCoverage = selectables[0] as ICameraCoverage;

            if (!camCoverage.IsReady())
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    EMessageBox.ShowWarning("Selected target has not finished loading yet. Please try again later.", "Target is not ready");
                }));
                return false;
            }
            return true;
        }

        /*
        Pseudo video acting methods:
        */
        public void ActOnPointClickPseudovideo(EVector3D clickedPoint_m)
        {
            // Preparation clears the previous linking state before the new command is queued.
            if (!PreparationForImagesDetection())
            {
                return;
            }

            // The work delegate runs SelectCameras with the clicked point, and the completion
            // delegate drops the tool and plays the images, so the video uses the finished
            // selectedRec.
            Command selectCameras = GlobalSingleton.addCommand("Cameras Linking",
            new simpleCommand((object obj, progressCallback cb) =>
            {
                this.SelectCameras(cb, clickedPoint_m);
            }),
            new GlobalSingleton.simpleDel(x =>
            {
                this.ResetClickTool();
                this.ShowImagesInPseudoVideo();
            }));
            // Stored with the target GUID so the next linking run can remove this command.
            this.cameraLinkCommand = new KeyValuePair<Guid, Command>(camCoverage.GUID, selectCameras);
        }


        /*
        Still images acting methods:
        */
        public void ActOnPointClickStillImages(EVector3D clickedPoint_m)
        {
            if (!PreparationForImagesDetection())
            {
                return;
            }

            // Same flow as the pseudo video click, but the completion opens the images as still
            // images.
            Command selectCameras = GlobalSingleton.addCommand("Cameras Linking",
            new simpleCommand((object obj, progressCallback cb) =>
            {
                this.SelectCameras(cb, clickedPoint_m);
            }),
            new GlobalSingleton.simpleDel(x =>
            {
                this.ResetClickTool();
                this.ShowImagesAsStillImages();
            }));
            this.cameraLinkCommand = new KeyValuePair<Guid, Command>(camCoverage.GUID, selectCameras);
        }

        /// <summary>
        /// Must run before SelectCameras: it removes the previous linking command and gives
        /// SelectCameras a fresh static box queue and a fresh selectedRec to fill. It fails only
        /// when there is no voxelized camera.
        /// </summary>
        private Boolean PreparationForImagesDetection()
        {
            if (this.voxelizedCamera == null)
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("Failed to find cameras linked to points because voxelizedCamera was null");
                }));
                return false;
            }

            if (this.cameraLinkCommand.Value != null)
            {
                GlobalSingleton.CmdManager.RemoveCommand(this.cameraLinkCommand.Value, true);
            }

            // checkedBoxes is static, so it is shared with every VoxelizedCamera and read by
            // DrawGL when the requested boxes are shown.
            VoxelizedCamera.checkedBoxes = new ConcurrentQueue<EBoundingBox>();
            this.voxelizedCamera.cache();
            this.selectedRec = new ConcurrentQueue<TrackRecord>();

            return true;
        }

        /*
        Pseudo video selecting methods:
        */
        private void ActOnAreaSelectedPseudoVideo()
        {
            // Selection changes with no points selected are ignored, so clearing a selection
            // queues nothing.
            if (!this.camCoverage.PointsHaveBeenSelected())
            {
                return;
            }

            if(!PreparationForImagesDetection())
            {
                return;
            }

            // Without a clicked point, SelectCameras takes its points from the target's current
            // selection.
            Command selectCameras = GlobalSingleton.addCommand("Cameras Linking",
            new simpleCommand((object obj, progressCallback cb) =>
            {
                this.SelectCameras(cb);
            }),
            new GlobalSingleton.simpleDel(x =>
            {
                this.ResetSelectTool();
                this.ShowImagesInPseudoVideo();
            }));
            this.cameraLinkCommand = new KeyValuePair<Guid, Command>(camCoverage.GUID, selectCameras);
        }

        /*
        Still images selecting methods:
        */
        private void ActOnAreaSelectedStillImages()
        {
            if (!this.camCoverage.PointsHaveBeenSelected())
            {
                return;
            }

            if (!PreparationForImagesDetection())
            {
                return;
            }

            Command selectCameras = GlobalSingleton.addCommand("Cameras Linking",
            new simpleCommand((object obj, progressCallback cb) =>
            {
                this.SelectCameras(cb);
            }),
            new GlobalSingleton.simpleDel(x =>
            {
                this.ResetSelectTool();
                this.ShowImagesAsStillImages();
            }));
            this.cameraLinkCommand = new KeyValuePair<Guid, Command>(camCoverage.GUID, selectCameras);
        }
        /*
        Common methods for both clicking and area selecting:
        */
        private void ResetSelectTool()
        {
            // Safe to call with no tool; after it the next area menu choice creates a new tool.
            if (this.SelectTool == null)
            {
                return;
            }

            this.SelectTool.OnSelectionChanged -= () => ActOnAreaSelectedPseudoVideo();
            this.SelectTool.OnSelectionChanged -= () => ActOnAreaSelectedStillImages();
            this.SelectTool.Disable();
            this.SelectTool = null;
        }

        private void ResetClickTool()
        {
            // Safe to call with no tool; clearing the field lets the next click menu choice create
            // a new tool.
            if (this.pointClickTool == null)
            {
                return; //Nothing to do here
            }

            this.pointClickTool.Disable();
            this.pointClickTool = null;
        }

        private void PropertyChanged_ReRunCommands()
        {
            // Reruns only when a coverage command is stored. It looks the target up again by GUID,
            // so the rerun hits the same target as before.
            if (this.coverageCommand.Value != null)
            {
                Guid guidTarget = this.coverageCommand.Key;
                ENMSelectable sTarget = GlobalSingleton.DataModel.GetSelectableByGUID(guidTarget);
                this.doCovarge((sTarget as ICameraCoverage));
            }
        }

        /// <summary>
        /// Starts a fresh coverage: it clears the drawn record, removes any earlier coverage
        /// command, resets and recolours the target, then queues RunCameraCoverage with the current
        /// start and count. The nodes cache is refreshed again when the command finishes so the new
        /// colours show.
        /// </summary>
        public void doCovarge(ICameraCoverage target)
        {
            this.trackRecord = null;
            if (this.coverageCommand.Value != null)
            {
                GlobalSingleton.CmdManager.RemoveCommand(coverageCommand.Value, true);
            }
            target.ResetCameraCoverage();
            target.AssignColorMode<CameraCoverageColorMode>();
            target.RefreshNodesCache();
            var _coverageCommand = GlobalSingleton.addCommand("Camera Coverage",
                new simpleCommand((object obj, progressCallback cb) =>
                {
                    RunCameraCoverage(target, this.voxelizedCamera, this, this.startingPos, this.numCams, cb);
                }),
                new GlobalSingleton.simpleDel(x =>
                {
                    target.RefreshNodesCache();
                }));
            // Keeping the target GUID lets PropertyChanged_ReRunCommands find the target when a
            // grid value changes.
            this.coverageCommand = new KeyValuePair<Guid, Command>(target.GUID, _coverageCommand);
        }


        private void FinishedCoverage(ICameraCoverage iCam)
        {
            // The default pair has a null command, so later grid changes no longer rerun a
            // coverage.
            this.coverageCommand = new KeyValuePair<Guid, Command>();
            this.CreateReport(this.pointsCovered, iCam);
        }


        public override void DrawGL(GLParameters Glp)
        {
            // Boxes that SelectCameras found holding points, already scaled by 100 for drawing.
            if (this.displayRequestedBBoxes)
            {
                eGl.glColor(Color.Blue); //Blue: Box requested by database
                foreach (EBoundingBox bbox in VoxelizedCamera.checkedBoxes)
                {
                    Glp.DrawBoundingBoxGlobal(bbox);
                }
            }

            if (this.displayCamerasLinking)
            {
                Glp.glColor(Color.Blue, 255);
                // Draws the frustum at each linked record; the queue is concurrent, so this can
                // run while SelectCameras still adds records.
                foreach (TrackRecord rec in selectedRec)
                {
                    TF H_waypoint_ned = getRecToH_rec_ned(rec);
                    TF offset = new TF();
                    // The offset's translation is the 3D view target divided by 100; it is
                    // combined with the record pose before the frustum is drawn.
                    offset.block(3, 1)[0, 3] = new EMatrix(Glp.Camera.TargetENZ_cm, row: false) / 100;
                    EMatrix H = H_waypoint_ned * offset;

                    Glp.drawInHFrame(H, () =>
                    {
                        voxelizedCamera.camera.DrawFrustum(Glp);
                    });
                }
            }

            if (this.trackRecord != null)
            {
                // The model is drawn with the inverse of the record pose.
                TF H_rec_ned = getRecToH_rec_ned(trackRecord);
                TF H_ned_rec = SE3.invH(H_rec_ned);
                modelHandler.DrawModelAtTrack(H_ned_rec, Glp);
            }

            Glp.glColor(Color.White, 255);
            if (this.trackRecord != null)
            {
                TF H_rec_ned = getRecToH_rec_ned(trackRecord);

                TF offset = new TF();
                offset.block(3, 1)[0, 3] = new EMatrix(Glp.Camera.TargetENZ_cm, row: false) / 100;

                EMatrix H = H_rec_ned * offset;

                Glp.drawInHFrame(H, () =>
                {
                    voxelizedCamera.camera.DrawFrustum(Glp);
                });

                EBoundingBox voxel = new EBoundingBox();
                voxel.Add(0, 0, 0);
                voxel.Add(0.1, 0.1, 0.1);

                // The voxel boxes are scaled by 100 in place just before they are drawn.
                if (displayVoxels)
                {
                    foreach (List<EBoundingBox> voxelsInOneRow in voxelizedCamera.getCameraVoxels(H_rec_ned))
                    {
                        foreach (EBoundingBox voxelizedBBox in voxelsInOneRow)
                        {
                            voxelizedBBox.Scale(100);
                            Glp.DrawBoundingBoxGlobal(voxelizedBBox);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a record is shown, the box is centred on the record position and grown by the
        /// camera's view depth so the whole frustum fits.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            if (this.trackRecord == null)
            {
                return base.GetBoundingBox();
            }

            EBoundingBox bb = new EBoundingBox();
            bb.Add(this.getFollowCenter());
            bb.Inflate(this.voxelizedCamera.camera.view_depth);
            return bb;
        }

        public override EVector3D getFollowCenter()
        {
            if (this.trackRecord == null)
            {
                return base.getFollowCenter();
            }

            TF H_rec_ned = getRecToH_rec_ned(this.trackRecord);
            TF H_ned_rec = SE3.invH(H_rec_ned);
            // A w of 100 makes the result 100 times the translation of H_ned_rec, undoing the
            // division by 100 in getRecToH_rec_ned. For example a translation of 2.5 gives 250.
            EMatrix p_rec = new EMatrix(4, 1) { 0, 0, 0, 100 };
            EMatrix p_H = H_ned_rec * p_rec;
            return new EVector3D(p_H[0, 0], p_H[1, 0], p_H[2, 0]);
        }

        public override double getFollowHeading()
        {
            if (this.trackRecord == null)
            {
                return base.getFollowHeading();
            }

            TF H_rec_ned = getRecToH_rec_ned(this.trackRecord);
            // A w of 0 keeps the translation out, so only the rotation of the inverse pose acts on
            // the record's x axis.
            EMatrix x_rec = new EMatrix(4, 1) { 1, 0, 0, 0 };
            EMatrix x_H = SE3.invH(H_rec_ned) * x_rec;

            // The heading is the clockwise angle from NED x to the record's x axis, mapped back
            // into NED, in degrees. Atan2 keeps the turn direction.
            return Math.Atan2(-x_H[1, 0], x_H[0, 0]) * 180 / Math.PI;
        }

        /// <summary>
        /// Sorts every linked record with CentralViewComaperer and keeps the first topCameras of
        /// them in a new queue, which then replaces selectedRec.
        /// </summary>
        private ConcurrentQueue<TrackRecord> ChooseTopCameras(EBoundingBox selectedBBox)
        {
            List<TrackRecord> allCameras = selectedRec.ToList();
            allCameras.Sort(new CentralViewComaperer(selectedBBox));

            return new ConcurrentQueue<TrackRecord>(allCameras.Take(topCameras));
        }

        /// <summary>
        /// Holds one camera's distance, angle and vertical distance for CustomMetric and the
        /// compare methods.
        /// </summary>
        private class TopCameras
        {
            public TrackRecord record;
            public double distance;
            public double angle;
            public double zDistance;

            public TopCameras(TrackRecord record, double distance, double angle, double zDistance)
            {
                this.record = record;
                this.distance = distance;
                this.angle = angle;
                this.zDistance = zDistance;
            }
        }

        /// <summary>
        /// Min-max normalises each of the three values and adds them with equal weights. For
        /// example a distance of 5 in a range of 0 to 10 adds 0.5.
        /// </summary>
        private double CustomMetric(TopCameras camera, double minDistance, double maxDistance,
            double minAngle, double maxAngle, double minZDistance, double maxZDistance)
        {
            double weightAngle = 1;     // Weight for the angle metric
            double weightDistance = 1;  // Weight for the distance metric
            double weightZDistance = 1;  // Weight for the vertical distance metric

            // Normalize the angle and horizontal distance metrics
            double normalizedDistance = (camera.distance - minDistance) / (maxDistance - minDistance);
            double normalizedAngle = (camera.angle - minAngle) / (maxAngle - minAngle);
            double normalizedZDistance = (camera.zDistance - minZDistance) / (maxZDistance - minZDistance);

            // Calculate the weighted sum of the metrics
            return weightDistance * normalizedDistance + weightAngle * normalizedAngle + weightZDistance * normalizedZDistance;
        }

        private int CompareByDistance(TopCameras x, TopCameras y)
        {
            return x.distance.CompareTo(y.distance);
        }

        private int CompareByAngle(TopCameras x, TopCameras y)
        {
            return x.angle.CompareTo(y.angle);
        }

        private int CompareByZDistance(TopCameras x, TopCameras y)
        {
            // Orders by the record's Z value.
            return x.record.Z.CompareTo(y.record.Z);
        }

        /// <summary>
        /// Ranks records by how close the selected box centre lies to the z axis of each record's
        /// frame. The centre is moved into that frame, and the score is minus z divided by its
        /// distance, plus 0.01.
        /// </summary>
        internal class CentralViewComaperer : IComparer<TrackRecord>
        {
            private EMatrix p_ned;

            public CentralViewComaperer(EBoundingBox selectedBBox)
            {
                this.p_ned = new EMatrix(selectedBBox.Center, false).homogeneous(); //EVector3D is just as (x, y, z)        
               
            }

            public int Compare(TrackRecord x, TrackRecord y)
            {
                TF H_x_ned = getRecToH_rec_ned(x);
                TF H_y_ned = getRecToH_rec_ned(y);

                EMatrix p_x = (H_x_ned * p_ned).hnormalized();
                EMatrix p_y = (H_y_ned * p_ned).hnormalized();

                double minZDiff = Math.Min(p_x[2,0], p_y[2,0]);


                // For a centre at (0,0,5) in the record frame the score is about -0.998; at
                // (3,0,4) it is about -0.798. Ascending order puts the first record first. The
                // 0.01 keeps the division finite when the centre sits at the record origin.
                double val1 = -(p_x[2, 0] / (p_x.l2norm() + 0.01));
                double val2 = -(p_y[2, 0] / (p_y.l2norm() + 0.01));

                return val1.CompareTo(val2);
            }
        }

        /// <summary>
        /// Runs as a background command after PreparationForImagesDetection. A record is linked
        /// when one of its voxels near the centre of the points holds target points. selectedRec is
        /// filled and then trimmed to the top cameras.
        /// </summary>
        private void SelectCameras(progressCallback cb, EVector3D clickedPoint = null)
        {
            cb.Invoke(-1, "Preparing cameras...");

            List<EVector3D> points = new List<EVector3D>();
            if(clickedPoint == null)
            {
                points = camCoverage.GetCameraLinkingPoints().ToList();
            }
            else
            {
                points.Add(clickedPoint);
            }


            EBoundingBox bboxSelect = getBBRecords(points);
            // The reference point is the centre of the points' bounding box, not their mean.
            EVector3D barycentr = bboxSelect.Center;

            // A coarse pass first: only records whose camera box touches the selection box get the
            // voxel walk below.
            var trackRecordPairs = filterByBB(voxelizedCamera.camera.trackRef.Target.getRecords(), bboxSelect);

            // A float count makes p_count / count a fractional progress value.
            float count = trackRecordPairs.Count;
            int p_count = 0;
            cb.Invoke(p_count / count, $"Track nr: {p_count} out of {count}");


            int processCount = 0;
            // Shared across all records, so a voxel box already queried for one record is answered
            // from this cache for the next.
            Dictionary<EBoundingBox, Boolean> pointsInVoxel = new Dictionary<EBoundingBox, bool>();
            foreach (KeyValuePair<TrackRecord, TF> pair in trackRecordPairs)
            {
                TrackRecord record = pair.Key;
                TF H_rec = pair.Value;

                // Reset per record; it lets a voxel that appears again in this record's rows be
                // skipped.
                HashSet<EBoundingBox> visited = new HashSet<EBoundingBox>();

                Boolean isCameraAdded = false;

                //Here we start with the points closest to the barycenter
                foreach (List<EBoundingBox> voxelsInOneRow in voxelizedCamera.getCameraVoxels(H_rec))
                {
                    double prevDist = double.MaxValue;
                    foreach (EBoundingBox voxelizedBBox in voxelsInOneRow)
                    {
                        double currDist = voxelizedBBox.Center.Distance(barycentr);

                        if (!visited.Add(voxelizedBBox))
                        {
                            //This value could be identical but against the theory. It could happen because of the double value
                            //Thus, we need to do comparison like this
                            prevDist = currDist;
                            continue;
                        }
                        // Once the distance to the centre starts to grow, the row has moved past
                        // its nearest voxel, so the rest of the row is skipped.
                        if (currDist > prevDist)
                        {
                            //It means it is at corner
                            break;
                        }
                        prevDist = currDist;

                        //If it reaches, it means it has distance <= prevDist

                        Boolean containPoints;
                        // Only an uncached voxel triggers a point query against the target.
                        if (!pointsInVoxel.TryGetValue(voxelizedBBox, out containPoints))
                        {

                            containPoints = camCoverage.AnyPointWithinGivenBoundingBox(voxelizedBBox);
                            pointsInVoxel[voxelizedBBox] = containPoints;
                            processCount++;
                        }

                        if (containPoints)
                        {
                            // Only a voxel with points whose centre lies within 0.5 of the
                            // reference point links the camera. For example a centre at 0.3
                            // counts, while one at 0.8 ends the row without linking.
                            if (currDist > 0.5)
                            {
                                break;
                            }
                            //Break this row and go to th next one
                            EBoundingBox voxelizedBBoxScale = new EBoundingBox(voxelizedBBox);
                            voxelizedBBoxScale.Scale(100, 100, 100);
                            // The voxel is copied and scaled by 100 before it is queued, so DrawGL
                            // shows it without changing the cached key.
                            VoxelizedCamera.checkedBoxes.Enqueue(voxelizedBBoxScale);
                            isCameraAdded = true;
                            break;
                        }
                    }
                }

                //If the camera has passed the distance and container point, we add it as a candidate camera
                if (isCameraAdded)
                {
                    selectedRec.Enqueue(record);
                    // Views are refreshed on the main thread for each linked camera, so the
                    // frustums appear while the command still runs.
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                    {
                        GlobalSingleton.updateAllViews();
                    }));
                }
                p_count++;
                cb.Invoke(p_count / count, $"Track nr: {p_count} out of {count}.");
            }
            // For example 12 linked cameras with topCameras 5 keep the best 5. With 0, or with 12
            // or more, all are kept.
            if (topCameras > 0 && topCameras < selectedRec.Count())
            {
                cb.Invoke(-1, $"Choose top {topCameras} images.");
                selectedRec = ChooseTopCameras(bboxSelect);
            }
        }

        /// <summary>
        /// Static worker body of the coverage command. An explicit track overrides the camera's
        /// track. It resets the covered count, caches the voxel grid once, then handles each chosen
        /// record in turn. Setting camCoverage.trackRecord for each record moves the drawn frustum
        /// and followed view along with the run.
        /// </summary>
        public static void RunCameraCoverage(ICameraCoverage iCam, VoxelizedCamera vc, CameraCoverage camCoverage, int start, int totalCount, progressCallback cb = null, ETrack track = null)
        {
            if (track == null)
            {
                track = vc.camera.trackRef.Target;
            }
            if (track == null)
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    EMessageBox.ShowWarning("You need to assign a track in properties window.", "Camera coverage cannot run");
                }));
                return;
            }


            camCoverage.pointsCovered = 0;

            vc.cache();

            int p_count = start;
            double count = 0;
            double vec_lenght = totalCount - start;
            cb.Invoke(count / vec_lenght, $"Camera nr: {p_count}");

            // Skips start records and takes up to totalCount more. For example start 10 and
            // totalCount 5 handle records 10 to 14, or fewer if the track ends sooner.
            List<TrackRecord> trackList = track.getRecords().Skip(start).Take(totalCount).ToList();
            int recordsLength = trackList.Count;

            for (int i = 0; i < recordsLength; i++)
            {
                TrackRecord trackRecord = trackList[i];
                camCoverage.trackRecord = trackRecord;
                TF H_rec_ned = getRecToH_rec_ned(trackRecord);

                DateTime startTime = DateTime.Now;

                List<List<EBoundingBox>> boundingBoxes = vc.getCameraVoxels(H_rec_ned);
                // Candidate points come from the target through the voxel boxes of this pose.
                IEnumerable<CameraCoveragePoint> records = vc.GetRecordsByCameraBoundingBoxes(boundingBoxes, iCam);

                if (camCoverage.useObscurenceFiltering)
                {
                    // With obscurence filtering on, points are first limited to the frustum with a
                    // 0.3 margin, then filtered by obscurance at this pose.
                    records = vc.FilterByFrustum(records, H_rec_ned, 0.3);
                    records = vc.FilterByObscurance(records, H_rec_ned);
                }

                records = vc.FilterByFrustum(records, H_rec_ned, 0); //Last filter is a safety check, since the voxel lookup does not give the exact position of the coloured points; those just at the limit are removed here
                // The target colours the points and returns a count, which is added to the running
                // total.
                camCoverage.pointsCovered += iCam.UpdateCamCoverageColoring(records);

                p_count++;
                count++;
                cb.Invoke(count / vec_lenght, $"Camera nr: {p_count}");
            }
        }

        /// <summary>
        /// Keeps, row by row, the voxel boxes whose copy scaled by 100 lies inside the target's
        /// bounding box. The unscaled originals are kept, and every row stays in the result even
        /// when empty. With a null target every box is kept.
        /// </summary>
        private static List<List<EBoundingBox>> FilterBoundingBoxes(
          List<List<EBoundingBox>> boundingBoxes,
          ICameraCoverage iCam)
        {
            List<List<EBoundingBox>> res = new List<List<EBoundingBox>>();
            foreach (List<EBoundingBox> row in boundingBoxes)
            {
                List<EBoundingBox> rowNew = new List<EBoundingBox>();
                foreach (EBoundingBox bboxNew in row)
                {
                    var bbox = new EBoundingBox(bboxNew);
                    bbox.Scale(100, 100, 100);
                    if (iCam != null)
                    {
                        if (iCam.GetBoundingBox().Contains(bbox))
                        {
                            rowNew.Add(bboxNew);
                        }
                    }
                    else
                    {
                        rowNew.Add(bboxNew);
                    }
                }
                res.Add(rowNew);
            }
            return res;
        }

        private void CreateReport(long coveredPoints, ICameraCoverage target)
        {
            try
            {
                EStaticParameters staticParameters = GlobalSingleton.DataModel.getStaticPar();
                // The overlay flag, track visibility and frustum display are saved and switched
                // off so the screenshots show only the target; they are restored after the last
                // screenshot.
                Boolean drawOvelays = staticParameters.m_bDrawScreenOverlays;

                staticParameters.m_bDrawScreenOverlays = false;
                CameraParameters camera = null;
                if (this.voxelizedCamera != null)
                {
                    camera = this.voxelizedCamera.camera;
                }

                ETrack track = null;
                if (this.voxelizedCamera != null)
                {
                    if (this.voxelizedCamera.camera != null)
                    {
                        if (this.voxelizedCamera.camera.trackRef != null)
                        {
                            track = this.voxelizedCamera.camera.trackRef.Target;
                        }
                    }
                }

                Boolean vis_track = true;
                if (track != null)
                {
                    vis_track = track.m_bVisible;
                    track.m_bVisible = false;
                }


                Boolean nm_frustum = true;
                if (camera != null)
                {
                    nm_frustum = camera.display_frustum;
                    camera.display_frustum = false;
                }

                // All report files go into this fixed folder, created if missing; same-named files
                // there are overwritten on each report.
                string path = "C:\\temp\\";
                System.IO.Directory.CreateDirectory(path);

                NM3DViewNode node = GlobalSingleton.DataModel.getCurrentViewNode();
                // The view angles and distance are saved so the user's view returns once the six
                // screenshots are taken.
                double _hh = node.hh;
                double _pp = node.pp;
                double _dd = node.dd;

                // The target is focused before the angles change, so every screenshot is centred
                // on it.
                target.Focus();

                // Save the screenshots
                node.hh = 0;
                node.pp = 0;
                string pic2d_top_name = path + "Top.png";
                GlobalSingleton.MF.createScreenShot(pic2d_top_name, false);


                node.hh = 180;
                node.pp = 0;
                string pic2d_bottom_name = path + "Bottom.png";
                GlobalSingleton.MF.createScreenShot(pic2d_bottom_name, false);


                node.hh = 0;
                node.pp = 90;
                string pic2d_front_name = path + "Front.png";
                GlobalSingleton.MF.createScreenShot(pic2d_front_name, false);


                node.hh = 180;
                node.pp = 90;
                string pic2d_back_name = path + "Back.png";
                GlobalSingleton.MF.createScreenShot(pic2d_back_name, false);


                node.hh = 90;
                node.pp = 90;
                string pic2d_left_name = path + "SideL.png";
                GlobalSingleton.MF.createScreenShot(pic2d_left_name, false);


                node.hh = 270; //-90
                node.pp = 90;
                string pic2d_right_name = path + "SideR.png";
                GlobalSingleton.MF.createScreenShot(pic2d_right_name, false);


                node.hh = _hh;
                node.pp = _pp;
                node.dd = _dd;
                staticParameters.m_bDrawScreenOverlays = drawOvelays;

                if (track != null)
                {
                    track.m_bVisible = vis_track;
                }
                if (camera != null)
                {
                    camera.display_frustum = nm_frustum;
                }
                string filePDF = path + "Camera_Coverage.pdf";

                var writer = new EPDF.PDFWriter(filePDF);
                // The report gets the covered count, the target's available point count and the
                // six screenshots in the order top, bottom, front, back, left, right.
                writer.CreateCameraCoverageReport(coveredPoints,
                                                          target.GetAvailablePoints(),
                                                          new string[] { pic2d_top_name, pic2d_bottom_name, pic2d_front_name, pic2d_back_name, pic2d_left_name, pic2d_right_name });
                // Shown from the main thread, as the report may be made on a worker thread.
                GlobalSingleton.MF_BeginInvoke(() => EUtil.showFileReadyMessage(filePDF,
                                             "PDF Report has been created",
                                             false, true));
            }
            catch (Exception ex)
            {
                // Any failure in saving, capturing or writing the PDF ends here with an error
                // dialog instead of a crash.
                EMessageBox.ShowError("Failed to generate a report due to this reason: " + ex.Message, "Generating report");
            }
        }

   }
}
