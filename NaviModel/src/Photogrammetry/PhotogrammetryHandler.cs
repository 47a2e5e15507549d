/*
 * Builds structure-from-motion parameter sets from camera parameters and images or videos, and
 * starts reconstruction jobs on a photogrammetry provider. An executer (MakeAll, MakeInArea or
 * MakeFromVideo) supplies a start and end time. ProcessAllVideos or ProcessAllImages turns that
 * range into SFMParameters through GetSFMParameters and CreateSFMParameters, then hands them to
 * StartupSparseReconstructionWithUser. That method asks the user for a provider and a name,
 * creates the process and queues a command that starts it. Dropped .yml files enter the same
 * startup path. The remaining helpers load result point clouds, 3D models and a 4x4 global
 * transform from files.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using NaviModel;
using NaviModel.ProjectTree;
using NaviModel.VideoImaging;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;
using SLAMBridge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alvetro.Utils;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// Pairs a cancellation source supplied by the caller with its own SLAMClientDDS.
    /// </summary>
    internal class PhotogrammetryClient : PhotogrammetryProcess
    {
        private readonly CancellationTokenSource cancelSource;
        private readonly ISLAMClient slamClient;

        public PhotogrammetryClient(CancellationTokenSource cancelSource)
        {
            this.cancelSource = cancelSource;
            slamClient = new SLAMClientDDS();
        }

        /// <summary>
        /// Reports only after cancellation. Otherwise the monitor is left untouched.
        /// </summary>
        public void GetProcessStatus(PhotogrammetryStatusMonitor monitor)
        {
            if (cancelSource.IsCancellationRequested)
            {
                monitor.SetIsRunning(false);
                monitor.SetStatus("Process stopped");
                return;
            }
        }

        public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
        }

        public void Start(progressCallback cb)
        {
            throw new NotImplementedException();
        }

        public void StopAll()
        {
            // StopAll stops the client and cancels the shared token. StopSfMAndProceed below only
            // stops the client, so GetProcessStatus still does not report it as stopped.
            slamClient.Stop();
            cancelSource.Cancel();
        }

        public void StopSfMAndProceed()
        {
            this.slamClient.Stop();
        }
    }

    public static class PhotogrammetryHandler
    {
        public static SFMParameters CreateSFMParameters(CameraParameters camera,
            SFMParameters.InputData inputData)
        {
            var trackID = camera.trackRef.Target;

            var positioning = new List<SFMParameters.Track>();

            // Homogeneous transform built from the camera's roll, pitch, heading and its mounting
            // position in metres.
            var t = TF.H_waypoint_world(camera.roll, camera.pitch, camera.heading,
                camera.posx_m, camera.posy_m, camera.posz_m);
            // The four added values 1, -1, -1, 1 form a diagonal matrix; multiplying by it on the
            // left negates the second and third rows of t, which flips the y and z axes of the
            // result.
            var f = new EMatrix.InitDiag(4);
            f.Add(1);
            f.Add(-1);
            f.Add(-1);
            f.Add(1);

            var rh = (EMatrix)f * (EMatrix)t;
            SE3.IsRightHanded(rh);
            // The first three rows of the log of the inverted pose become the offset's rx, ry and
            // rz below.
            var data = SE3.logm(SE3.invH(rh));
            var i = SE3.invH(rh);

            double rotX, rotY, rotZ;
            ((EMatrix3D)((EMatrix)i).block(3, 3)[0, 0]).calcRotationDEG(out rotX, out rotY, out rotZ);

            // A georeferenced track entry is added only when the camera references a track;
            // otherwise positioning is an empty array.
            if (trackID != null)
            {
                positioning.Add( new SFMParameters.Track
                {
                    type = "georeferenced track",
                    std_dev =
                    new SFMParameters.Track.StdDev
                    {
                        rotation_rad = camera.orientation_known ? camera.orientation_std_rad : -1,
                        translation_m = camera.position_std_m
                    },
                    file_name = trackID.selFileInfo.filepath,
                    offset =
                    new SFMParameters.Track.Offset
                    {
                        type = "T_frutsum_track",
                        x = camera.posx_m,
                        y = camera.posy_m,
                        z = camera.posz_m,
                        rx = data[0,0],
                        ry = data[1,0],
                        rz = data[2,0],
                    }
                });
            }

            SFMParameters.CameraParams camera_params;

            // A calibrated camera passes an empty optimize list. An uncalibrated one passes the
            // fixed index list below with the same starting values.
            if (camera.calibrated)
            {
                camera_params = new SFMParameters.CameraParams
                {
                    optimize = new int[]
                    {
                    },
                    focal_length_x = camera.focal_length_x,
                    focal_length_y = camera.focal_length_y,
                    dist_k1 = camera.dist_k1,
                    dist_k2 = camera.dist_k2,
                    dist_k3 = camera.dist_k3,
                    dist_p1 = camera.dist_p1,
                    dist_p2 = camera.dist_p2,
                    camera_noise = camera.camera_noise,
                };
            }
            else
            {
                camera_params = new SFMParameters.CameraParams
                {
                    optimize = new int[]
                    {
                        5,6,7,8,9,10,11,12,16,30,45,80,150
                    },
                    focal_length_x = camera.focal_length_x,
                    focal_length_y = camera.focal_length_y,
                    dist_k1 = camera.dist_k1,
                    dist_k2 = camera.dist_k2,
                    dist_k3 = camera.dist_k3,
                    dist_p1 = camera.dist_p1,
                    dist_p2 = camera.dist_p2,
                    camera_noise = camera.camera_noise,
                };
            }

            // The feature extractor settings are fixed for every camera; only the text mask path
            // comes from the camera.
            return new SFMParameters
            {
                input_data = inputData,

                feature_extractor = new SFMParameters.FeatureExtractor
                {
                    interest_point_detector = "UnsuperPoint",
                    n_keypoints = 3000,
                    max_dimension = 2000,
                    min_response = 0.3,
                    text_mask = camera.text_mask_path
                },
                camera_params = camera_params,
                positioning = positioning.ToArray()
            };
        }

        /// <summary>
        /// True only when the photogrammetry program feature check passes and at least one provider
        /// is active.
        /// </summary>
        public static bool IsPhotogrammetryAvailable()
        {
            if (DataModel.CheckProgramFeature(false, DataModel.programFeatures.Photogrammetry))
            {
                return PhotogrammetryProviderManager.Instance.GetActiveProviderList().Count != 0;
            }

            return false;
        }

        /// <summary>
        /// Sums file lengths in the top directory only; subdirectories are not included.
        /// </summary>
        private static long GetDirectorySize(string path)
        {
            string[] files;

            files = Directory.GetFiles(path, "*.*");
            long size = 0;

            foreach (var file in files)
            {
                FileInfo info = new FileInfo(file);
                size += info.Length;
            }

            return size;
        }

        private static List<string> SelectImagesByTime(List<string> imagePaths, DateTime startTime, DateTime endTime)
        {
            List<string> imagePathsAndTime = new List<string>();

            for (int i = 0; i < imagePaths.Count; i++)
            {
                var path = imagePaths[i];
                var time = ImagingSeriesManager.GetDateTimeFromPath(path);
                // Bounds are strict, so an image stamped exactly at startTime or endTime is
                // excluded.
                if (startTime < time && time < endTime)
                {
                    imagePathsAndTime.Add(path);
                }
            }

            return imagePathsAndTime;
        }

        /// <summary>
        /// For images, the frame window starts at 0 and spans the length of the chosen range in
        /// milliseconds.
        /// </summary>
        public static List<SFMParameters> GetSFMParameters(ImagingSeries imagingSeries,
            DateTime startTime,
            DateTime endTime)
        {
            double startTimeInMs = 0;
            double endTimeInMs = (endTime - startTime).TotalMilliseconds;

            var input_data = new SFMParameters.InputDataImages
            {
                path = SelectImagesByTime(imagingSeries.ImagePaths, startTime, endTime).ToArray(),
                start_frame_ms = startTimeInMs,
                end_frame_ms = endTimeInMs,
            };

            return new List<SFMParameters>
            {
                CreateSFMParameters(imagingSeries.cameraParameters, input_data)
            };
        }

        public static List<SFMParameters> GetSFMParameters(Dictionary<Video, CameraParameters> videos,
            DateTime startTime,
            DateTime endTime)
        {
            List<SFMParameters> parameters = new List<SFMParameters>();

            foreach (var video in videos.Keys)
            {
                var camera = videos[video];

                // Skips videos that do not overlap the range at all.
                if (video.StartTime > endTime || video.EndTime < startTime)
                {
                    continue;
                }

                // Offsets are relative to this video's own start and are clamped at 0. For
                // example, a video starting 10:00:00 with a range 09:59:30–10:01:00 gives start 0
                // and end 60000.
                double startTimeInMs = Math.Max(0.0, (startTime - video.StartTime).TotalMilliseconds);
                double endTimeInMs = Math.Max(0.0, (endTime - video.StartTime).TotalMilliseconds);

                var input_data = new SFMParameters.InputDataVideo
                {
                    path = video.m_sFile,
                    start_frame_ms = startTimeInMs,
                    end_frame_ms = endTimeInMs,
                    video_start_date = ETrack.DateToETrackString(video.StartTime)
                };

                var p = CreateSFMParameters(camera, input_data);
                parameters.Add(p);
            }

            return parameters;
        }

        #region Invocation of UI

        /// <summary>
        /// Passes the widest possible DateTime range, so every video overlaps it.
        /// </summary>
        public class MakeAll : PhotogrammetryExecuter
        {
            public void run(Action<DateTime, DateTime> action)
            {
                action(DateTime.MinValue, DateTime.MaxValue);
            }
        }

        /// <summary>
        /// Does nothing if there is no track or if GetStartEndTime returns false.
        /// </summary>
        public class MakeInArea : PhotogrammetryExecuter
        {
            public void run(Action<DateTime, DateTime> action)
            {
                var track = GlobalSingleton.DataModel.getTrack();
                if (track != null)
                {
                    DateTime startTime, endTime;
                    if (!PhotogrammetryUIUtils.GetStartEndTime(out startTime, out endTime, track))
                    {
                        return;
                    }

                    action(startTime, endTime);
                }
            }
        }

        /// <summary>
        /// Used in the window to select the time range.
        /// </summary>
        private class MPS : AutoForm.Host, IRangeChangeHandler
        {
            /// <summary>
            /// timeMaxRange is the full span the slider covers; timeRange is the subrange chosen by
            /// the user, which starts out as the full span.
            /// </summary>
            public ValueRange<DateTime> timeMaxRange;
            public ValueRange<DateTime> timeRange;

            public MPS(DateTime startTime, DateTime endTime)
            {
                timeMaxRange = new ValueRange<DateTime>(startTime, endTime);
                timeRange = new ValueRange<DateTime>(startTime, endTime);

                // for some odd reason we switch video window to be visible, and scrubbing jumps to the selected time......
                if (!VideoWindow.Instance.Visible)
                {
                    GlobalSingleton.MF.toggleForm(VideoWindow.Instance);
                    JumpVideo(startTime);
                }
            }

            public void ExposeGui(Handler v)
            {
                v.Label("Title", "Time range for sparse reconstruction:");
                v.Label("timeRange", timeRange.lower.ToStringHH() + " --- " + timeRange.upper.ToStringHH());
                v.addRangeSlider("timeRangeSelectio", "Select Range", this);
            }

            public void onok(AutoForm.Host h, Action<DateTime, DateTime> action)
            {
                action(timeRange.lower, timeRange.upper);
            }

            /// <summary>
            /// precent runs from 0 to 100. For example, 25 over a 10:00–10:04 span sets the lower
            /// bound a quarter of the way in, 10:01 if the interpolation is linear. The videos are
            /// then moved to that time and paused.
            /// </summary>
            public void LeftRangeUpdate(double precent)
            {
                timeRange.lower = Geometry.InterpolateDateTime(timeMaxRange.lower, timeMaxRange.upper, precent / 100.0);
                JumpVideo(timeRange.lower);
            }

            public void RightRangeUpdate(double precent)
            {
                timeRange.upper = Geometry.InterpolateDateTime(timeMaxRange.lower, timeMaxRange.upper, precent / 100.0);
                JumpVideo(timeRange.upper);
            }

            // jump video
            private void JumpVideo(DateTime time)
            {
                var forms = VideoWindow.Instance.VideoForms();

                foreach (var f in forms)
                {
                    f.JumpToVideoTimePosition(time);
                    f.Pause();
                }
            }
        }

        public class MakeFromVideo : PhotogrammetryExecuter
        {
            private MPS q;

            public MakeFromVideo(Dictionary<Video, CameraParameters> videos)
            {
                // Ends up with the earliest start and latest end over all videos. With an empty
                // dictionary, startTime stays MaxValue and endTime stays MinValue.
                DateTime startTime = DateTime.MaxValue;
                DateTime endTime = DateTime.MinValue;

                foreach (var video in videos.Keys)
                {
                    startTime = startTime < video.StartTime ? startTime : video.StartTime;
                    endTime = endTime > video.EndTime ? endTime : video.EndTime;
                }

                q = new MPS(startTime, endTime);
            }

            public void run(Action<DateTime, DateTime> action)
            {
                var form = new AutoForm(q, "Select Time", 300, false, null, null, 600)
                {
                    // For testing
                    Name = "SelectTime",
                    AccessibleName = "SelectTime"
                };

                // The action runs only from the form's callback, with whatever range the sliders
                // hold at that moment.
                form.Show(GlobalSingleton.MF,
                    (h) =>
                    {
                        q.onok(h, action);
                    }
                    );
            }
        }

        public class CropBoundarySettings : AutoForm.Host
        {
            /// <summary>
            /// Set through ObjectSelector from the button, or restored from a save key by the
            /// setter callback.
            /// </summary>
            public ENMSelectable boundary;

            public void ExposeGui(Handler v)
            {
                {
                    v.StringButtonsReadOnly("Boundary",
                    new string[] { "..." }, () => ObjectSelector.getLabel(boundary), i =>
                    {
                        ObjectSelector.selectBoundary(ref this.boundary);
                    }, () => ObjectSelector.getSaveKey(boundary), (s) =>
                    {
                        ObjectSelector.set<ENMSelectable>(s, ref this.boundary);
                    });
                }
            }
        }

        public interface PhotogrammetryExecuter
        {
            void run(Action<DateTime, DateTime> action);
        }

        #endregion Invocation of UI

        #region Startup Sparse Reconstruction

        /// <summary>
        /// Each step returns silently when the user cancels or a precondition fails, so nothing is
        /// created unless the user completes every step.
        /// </summary>
        private static void StartupSparseReconstructionWithUser(List<SFMParameters> sfm_parameters)
        {
            var activeProviderNames = PhotogrammetryProviderManager.Instance.GetActiveProviderList();
            if (activeProviderNames.Count == 0)
            {
                return;
            }

            // A project path is required because the provider's local cache is placed there. The
            // user gets one chance to save.
            if (GlobalSingleton.DataModel.ProjectPathIsEmpty())
            {
                GlobalSingleton.DataModel.onSaveProject();
                if (GlobalSingleton.DataModel.ProjectPathIsEmpty())
                {
                    return;
                }
            }

            PhotogrammetryProviderManager.Instance.SetLocalCache(DataModel.getProjectPath());

            //Ask user to select a provider

            var activeProviderName = PhotogrammetryUIUtils.AskUserToSelectProvider(activeProviderNames);
            if (string.IsNullOrWhiteSpace(activeProviderName))
            {
                return;
            }

            var lProcessName = "Camera pose estimation procedure";

            if (sfm_parameters.Count == 0)
            {
                return;
            }
            // The suggested name comes from the first parameter set's input data, which is why an
            // empty list returns before this point.
            var sProcessName = EUtil.GetUserString("Name", lProcessName, sfm_parameters[0].input_data.GetName());

            if (string.IsNullOrWhiteSpace(sProcessName))
            {
                return;
            }

            PhotogrammetryProcess process;

            try
            {
                var provider = PhotogrammetryProviderManager.Instance.GetProvider(activeProviderName);

                var processId = Guid.NewGuid();
                var existingProcess = provider.GetProcessSFM(processId.ToString());
                // Draws new GUIDs until the provider has no process under that id.
                while (existingProcess != null)
                {
                    processId = Guid.NewGuid();
                    existingProcess = provider.GetProcessSFM(processId.ToString());
                }

                process = provider.CreateNewSFM(processId.ToString(), sfm_parameters);

                // The process is created immediately, but it is started only later, when the
                // queued command runs with its progress callback. Errors from Start are shown and
                // logged on the UI thread.
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    GlobalSingleton.CmdManager.Add("Start Photogrammmetry: " + sProcessName + " at " + activeProviderName,
                        new Alvetro.Utils.simpleCommand((object o, progressCallback cb) =>
                        {
                            try
                            {
                                process.Start(cb);
                            }
                            catch (Exception ex)
                            {
                                GlobalSingleton.MF_BeginInvoke(() =>
                                {
                                    EMessageBox.ShowError(ex.Message, "Failed to communicate with server");
                                });

                                GlobalSingleton.MF_BeginInvoke(() =>
                                {
                                    GlobalSingleton.LogError(ex.ToString());
                                });
                            }
                        }));
                });
            }
            catch (Exception ex)
            {
                // Errors from getting the provider or creating the process are reported the same
                // way.
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    EMessageBox.ShowError(ex.Message, "Failed to communicate with server");
                });

                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    GlobalSingleton.LogError(ex.ToString());
                });
            }
        }
        #endregion

        #region Dropping Files
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            var acceptedFiles = new List<EFileInfo>();

            foreach (var file in di.Files)
            {
                // Only ASCII files with the exact extension ".yml" are considered.
                if (!file.IsAscii)
                {
                    continue;
                }

                if (file.FileExtension != ".yml")
                {
                    continue;
                }

                try
                {
                    // A file counts only if it parses and has input_data; parse errors skip the
                    // file silently.
                    var param = SFMParameters.fromFile(file.fn);

                    if (param.input_data == null)
                    {
                        continue;
                    }

                    acceptedFiles.Add(file);
                }
                catch
                {
                }
            }

            if (acceptedFiles.Count == 0) { return; }

            da.Add(acceptedFiles,
                "Run advnaced structure from motion",
                onDropFiles);
        }

        private static void onDropFiles(IEnumerable<EFileInfo> v)
        {
            try
            {
                var sfm_parameters = new List<SFMParameters>();

                foreach (var file in v)
                {
                    // Files are parsed again here. Relative paths are resolved against each file's
                    // own folder. One failure aborts the whole drop and is only logged.
                    var param = SFMParameters.fromFile(file.fn);

                    var path = Path.GetDirectoryName(file.fn);

                    param.makePathsAbsolute(path);

                    sfm_parameters.Add(param);
                }

                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    StartupSparseReconstructionWithUser(sfm_parameters);
                });
            }

            catch (Exception ex)
            {
                GlobalSingleton.LogMessage(ex.ToString());
            }
        }
        #endregion

        #region Testing

        /// <summary>
        /// Connects an executer's chosen time range to SFM startup for all videos; the images
        /// version below does the same for an imaging series.
        /// </summary>
        public static void ProcessAllVideos (Dictionary<Video, CameraParameters> video_list, PhotogrammetryExecuter exec)
        {
            exec.run((startTime, endTime) =>
            {
                StartupSparseReconstructionWithUser(GetSFMParameters(video_list, startTime, endTime));
            });
        }

        public static void ProcessAllImages(ImagingSeries imagingSeries, PhotogrammetryExecuter exec)
        {
            exec.run((startTime, endTime) =>
            {
                StartupSparseReconstructionWithUser(GetSFMParameters(imagingSeries, startTime, endTime));
            });
        }

        #endregion

        #region PostProcess Functions

        ////////////////// load 3d point cloud
        public static MemoryPointCloud LoadPointCloudFromFile(string name, string fn, EMatrix transformation)
        {
            return LoadPointCloudFromFileList(name, new List<string> { fn }, transformation);
        }

        public static MemoryPointCloud LoadPointCloudFromFileList(string name, IEnumerable<string> fns, EMatrix transformation)
        {
            MemoryPointCloud.OcNode root;
            var pc = new MemoryPointCloud(name, MemoryPointCloud.PointCloudType.RGB, out root);
            foreach (var fn in fns)
            {
                // If any file is missing, the method returns null before the cloud is initialised
                // or added.
                while (!File.Exists(fn)) { return null; }
                // Polls once per second until the file can be opened.
                while (!EUtil.IsFileAccessible(fn)) { Thread.Sleep(1000); }

                foreach (var line in EFile.ReadAllLines(fn))
                {
                    var v_point = Geometry.parseLine(line, 1.0);
                    ApplyTransformation(transformation, v_point);
                    // Each line supplies x, y, z, r, g, b. Coordinates are scaled by 100 with z
                    // negated, and colours are clamped to 0–254. With an identity transform, a
                    // line "1 2 3 300 10 -5" gives point (100, 200, -300) with colour (254, 10,
                    // 0).
                    var node = new rgbiPoint() { x = v_point[0] * 100.0, y = v_point[1] * 100.0, z = -v_point[2] * 100.0, r = Convert.ToByte(Math.Max(0.0, Math.Min(v_point[3], 254.0))), g = Convert.ToByte(Math.Max(0.0, Math.Min(v_point[4], 254.0))), b = Convert.ToByte(Math.Max(0.0, Math.Min(v_point[5], 254.0))), i = 1.0, };
                    root.AddPointParallel(node);
                }
            }

            pc.Init(root);
            // The cloud is returned at once, while adding it to the scene is queued on the UI
            // thread.
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                NaviModel.Pointcloud.Memory.MemoryPointCloud.addPointCloud(pc);
            });


            return pc; ////////////////// end of load 3d point cloud
        }

        /// <summary>
        /// Treats the first three values as a point with w = 1 and overwrites them in place; later
        /// entries such as colours are left unchanged.
        /// </summary>
        public static void ApplyTransformation(EMatrix transformation, List<double> vector_point)
        {
            EMatrix ematrix_point = new EMatrix(4, 1);
            ematrix_point[0, 0] = vector_point[0];
            ematrix_point[1, 0] = vector_point[1];
            ematrix_point[2, 0] = vector_point[2];
            ematrix_point[3, 0] = 1;

            ematrix_point = transformation * ematrix_point;

            vector_point[0] = ematrix_point[0, 0];
            vector_point[1] = ematrix_point[1, 0];
            vector_point[2] = ematrix_point[2, 0];
        }

        public static void LoadModelFromAlice(string modelName, string pathToModel)
        {
            if (pathToModel == null)
                return;


            string directory = Path.GetDirectoryName(pathToModel);

            if (!Directory.Exists(directory))
                return;

            // Waits until the directory size stays the same across a one-second interval, which is
            // taken to mean writing has finished, before checking for the model file.
            long oldSz;
            do
            {
                oldSz = GetDirectorySize(directory);
                Thread.Sleep(1000);
            } while (GetDirectorySize(directory) != oldSz);

            if (!File.Exists(pathToModel))
                return;

            // The import runs through GlobalSingleton.invoke; nothing is imported if the path is
            // null or the directory or file is missing.
            GlobalSingleton.invoke(() =>
            {
                NM3DObject.Import3DModel(NM3DObject.ImportOptions.Absolute, new EFileInfo(pathToModel), modelName, false);
            });
        }

        #endregion



        // global transformation 4x4 read from file
        public static EMatrix ToGlobal(string fn)
        {
            EMatrix global = EMatrix.Eye(4);
            // Returns identity when the file is missing.
            if (!File.Exists(fn))
                return global;

            int i = 0;
            // Each line fills the next matrix row from its first four values. Rows without a
            // matching line keep their identity values.
            foreach (var line in EFile.ReadAllLines(fn))
            {
                var fields = Geometry.parseLine(line, 1.0);
                global[i, 0] = fields[0];
                global[i, 1] = fields[1];
                global[i, 2] = fields[2];
                global[i, 3] = fields[3];
                i += 1;
            }

            return global;
        }
    }
}
