/*
 * Command handlers, each taking logWindowParams, that scale a selected point cloud, open image
 * monitors polling remote image services, start SLAM runs, load point clouds and meshes from
 * files, and report two program feature checks. Handlers with an optional argument use it when
 * exactly one is given; otherwise they fall back to a default or a file dialog, and a null dialog
 * result returns without doing anything. Both monitor classes add themselves to the project tree
 * with an ImageMonitor child. Each fills that child from background tasks, while OnTimer, called
 * by the application timer, drives refreshing or display.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Photogrammetry;
using NaviModel.Pointcloud.Database;
using NaviModel.Pointcloud.Memory;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using NaviModel.Photogrammetry.Instruments;
using System.Linq;
using NaviModel.ProjectTree;
using System;
using SLAMBridge;
using System.Windows.Forms;

namespace NaviModel.Photogrammetry
{
    using Pointcloud;
    public class PhotogrammetrySecretCommands : ENMSelectable
    {     

        /// <summary>
        /// Multiplies the position, with w = 1, by a 4x4 homogeneous matrix and copies intensity,
        /// color and index unchanged. The fourth result row is not read.
        /// </summary>
        static rgbiPoint transform(EMatrix H_scaled_orig, rgbiPoint p)
        {
            var ep3d = H_scaled_orig * new EMatrix(4, 1) { p.x, p.y, p.z, 1 };
            rgbiPoint point = new rgbiPoint();
            point.x = ep3d[0, 0];
            point.y = ep3d[1, 0];
            point.z = ep3d[2, 0];
            point.i = p.i;
            point.r = p.r;
            point.g = p.g;
            point.b = p.b;
            point.index = p.index;
            return point;
        }

        static System.Collections.Generic.IEnumerable<rgbiPoint> ScaledPointCloud(double scale, EVector3D scaleCenter, System.Collections.Generic.IEnumerable<rgbiPoint> pointSource)
        {
            // Builds H = inverse(T) * S * T, where T moves scaleCenter to the origin and S scales
            // x, y and z by scale. Each point p therefore becomes scaleCenter + scale * (p -
            // scaleCenter). Example: center (10, 0, 0), scale 2, p (11, 0, 0): T gives (1, 0, 0),
            // S gives (2, 0, 0), and inverse(T) gives (12, 0, 0).
            var H_orig_to_new = (EMatrix)new SE3.TF();
            H_orig_to_new.block(3, 1)[0, 3] = -new EMatrix(scaleCenter);
            var H_scale = ((EMatrix)new SE3.TF()) * scale;
            // Multiplying the whole matrix also scaled the homogeneous corner; resetting it keeps
            // w at 1.
            H_scale[3, 3] = 1;

            var H_scaled_orig = (EMatrix)SE3.invH(H_orig_to_new) * H_scale * H_orig_to_new;

            // Lazy: points are transformed only as the consumer enumerates them, so no separate
            // transformed copy is built here.
            foreach (var p in pointSource)
                yield return transform(H_scaled_orig, p);
        }

        static public void s_onScalePointCloud(logWindowParams parameters)
        {
            // Needs exactly one argument, the scale factor; any other count, or a number that does
            // not parse, does nothing.
            if (parameters.Length != 1) return;
            double scale;
            // Parsed with the current culture, unlike s_onScalePointCloudNew, which uses the
            // invariant culture. With a comma decimal separator, "1.5" is not read as one and a
            // half here.
            if (!double.TryParse(parameters[0], out scale))
                return;
            // Works only on a selected MemoryPointCloud. It scales about the cloud's manipulator
            // position into a new cloud whose name gets the suffix "Scaled".
            var eproj = GlobalSingleton.DataModel.GetSelectedItem() as MemoryPointCloud;
            if (eproj == null) return;
            
            var rescaled_pointcloud = MemoryPointCloud.Load(eproj.EModel.Name + "Scaled",
                ScaledPointCloud(scale, eproj.GetManipulatorPosition(), eproj.GetAllrgbiPoints()));
            return;
            
        }
        static public void s_onScalePointCloudNew(logWindowParams parameters)
        {
            if (parameters.Length != 1) return;
            double scale;
            if (!double.TryParse(parameters[0], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out scale))
                return;
            var eproj = GlobalSingleton.DataModel.GetSelectedItem() as MemoryPointCloud;
            if (eproj == null) return;

            var monitor = new DatabasePointCloudMonitor(eproj.EModel.Name + "Scaled", 0);              
            return;
        }
        static public void s_onMonitorDiff(logWindowParams parameters)
        {
            string fullIP = "localhost:4567";
            if (parameters.Length == 1)
                fullIP = parameters[0];
            new DiffMonitor("Monitor", fullIP);
        }

        /// <summary>
        /// Fetches an image from the service on a background task at a fixed period, shows it in
        /// the child ImageMonitor, and uses the connection state as the node's status text.
        /// </summary>
        public class DiffMonitor : ProjectTree.PointCloudManager
        {
            private ImageMonitor form;
            private MapDiffClient client;
            private Task monitorTask;
            private string status_message;
            const int ticksPerSecond = 50;
            double refreshPeriod = 0.5;

            public DiffMonitor(string name, string fullIP)
            {
                EModel.Name = name;
                client = new MapDiffClient(fullIP);
                form = new ImageMonitor("Current Image");

                DataModel em = GlobalSingleton.DataModel;
                EProject project = em.getSelectable<EProject>();
                // Adds itself to the project tree first, then takes the image form as its own
                // child.
                project.AddChild(this);
                project.Refresh(this);

                

                AddChild(form);
                Refresh(form);
            }

            public override bool OnTimer(int ticks)
            {
                bool onTimerResult = base.OnTimer(ticks);
                // Example: 0.5 s * 50 ticks/s = 25, so a fetch is considered on ticks 0, 25, 50
                // and so on.
                int fixedPeriod = (int) Math.Round(refreshPeriod * ticksPerSecond);
                if (ticks % fixedPeriod != 0)
                    return onTimerResult;


                // Only one fetch runs at a time. A new task starts only when there is none or the
                // previous one ran to completion, so periods that fall during a slow request are
                // skipped.
                if (monitorTask == null || monitorTask.Status == TaskStatus.RanToCompletion)
                {
                    monitorTask = new Task(() =>
                    {
                        try
                        {
                            using (MemoryStream stream = client.getImage())
                            {
                                try
                                {
                                    // A frame that fails to decode is dropped silently and the
                                    // status still becomes "Running"; only a failing request
                                    // reaches the outer catch.
                                    var image = Image.FromStream(stream) as Bitmap;
                                    this.form.setImage(image);
                                }
                                catch { }
                            }
                            this.SetStatus("Running");
                        }
                        catch (Exception e)
                        {
                            this.SetStatus("Lost connection with the server: Re-establishing");
                            GlobalSingleton.LogMessage(e.ToString());
                        }
                    });
                    monitorTask.Start();
                }
                return onTimerResult;
            }

            /// <summary>
            /// Called from the fetch task. The tree refresh is marshalled to the UI thread and
            /// skipped when the text has not changed, so polling does not redraw every period.
            /// </summary>
            public void SetStatus(string message)
            {
                if (status_message != message)
                {//avoid drawing the same over and over again
                    status_message = message;
                    GlobalSingleton.MF_BeginInvoke(() => Refresh());
                }
            }
            public override void GetTreeNodeInfo(TreeNodeInfo tni)
            {
                base.GetTreeNodeInfo(tni);
                // The bulb is green for every message, including the lost-connection one; only the
                // text differs.
                tni.status_bulps.Add(StatusBulbs.Type.BulpGreen, status_message);
                tni.sequenceMessage = status_message;
            }
        }

        /// <summary>
        /// Streams frames: a background loop fetches images as fast as the client returns them and
        /// queues one decoding task per frame in fetch order. Each timer tick shows at most one
        /// frame, taken from the front of the queue.
        /// </summary>
        public class BradanexMonitor : ENMSelectable
        {
            private ImageMonitor form;
            private VideoRpcClient client;
            private Task loadImages;
            /// <summary>
            /// Shared between the fetch loop, which enqueues, and OnTimer, which dequeues;
            /// ConcurrentQueue lets the two threads hand frames over without locks.
            /// </summary>
            ConcurrentQueue<Task<Bitmap>> stream_shared = new ConcurrentQueue<Task<Bitmap>>();
            /// <summary>The monitor on the default address of s_onBradanexGetVideo.</summary>
            public BradanexMonitor() : this("Monitor", "localhost:4567") { }
            public BradanexMonitor(string name,string fullIP)
            {
                EModel.Name = name;

                client = new VideoRpcClient(fullIP);
                form = new ImageMonitor("Current Image");

                DataModel em = GlobalSingleton.DataModel;
                EProject project = em.getSelectable<EProject>();
                project.AddChild(this);
                project.Refresh(this);

                AddChild(form);
                Refresh(form);


                loadImages = new Task(() =>
                {
                    // The loop has no exit. Each failed fetch is logged and the next fetch follows
                    // immediately.
                    while (true)
                    {
                        try
                        {
                            var stream = client.getImage();
                            if (stream != null)
                            {
                                var task = new Task<Bitmap>(() =>
                                {
                                    // The decoded image is copied into a new Bitmap because an
                                    // Image from FromStream depends on its stream, and these using
                                    // blocks dispose that stream.
                                    using (MemoryStream st = stream)
                                    using (Image decoded = Image.FromStream(st))
                                    {
                                        return new Bitmap(decoded);
                                    }
                                });
                                task.Start();
                                stream_shared.Enqueue(task);
                            }
                        }
                        catch(Exception e)
                        {
                            GlobalSingleton.LogMessage(e.ToString());
                        }
                    }
                });
                loadImages.Start();
            }
            public override bool OnTimer(int ticks)
            {
                try
                {
                    Task<Bitmap> task;
                    if (stream_shared.TryDequeue(out task))
                    {
                        // Blocks until this frame has been decoded. A failed decode rethrows here,
                        // is logged, and the frame is skipped.
                        var image = task.Result;
                        form.setImage(image);                        
                        // The logged count is the number of frames still waiting; it grows when
                        // frames arrive faster than one per tick.
                        GlobalSingleton.LogMessage("Image Count: " + stream_shared.Count.ToString());
                    }
                }
                catch (Exception e)
                {
                    GlobalSingleton.LogMessage(e.ToString());
                }
                return base.OnTimer(ticks);
            }
        };

        static public void s_onBradanexGetVideo(logWindowParams parameters)
        {
            string fullIP = "localhost:4567";
            if (parameters.Length == 1)
                fullIP = parameters[0];
            new BradanexMonitor("Monitor", fullIP);
        }


        static public void s_onslamLoadServer(logWindowParams parameters)
        {
            // Default port. A single argument replaces it and must be an integer, since int.Parse
            // throws on anything else.
            int port = 4567;
            if (parameters.Length == 1)
                port = int.Parse(parameters[0]);

            // Needs the data model's VSLAMManager; without it an error is logged and nothing
            // starts.
            var vslam_manager = GlobalSingleton.DataModel.getSelectable<VSLAMManager>();
            if (vslam_manager == null)
            {
                GlobalSingleton.LogError("CANNOT FIND VSLAM MANAGER?!?!? -Talk to JRB.");
                return;
            }
            // Creates a FakePhotogrammetryCamera instrument first, then calls
            // ToggleDontStartPauseResume with the port.
            VSLAMManager.CreateInstrument<FakePhotogrammetryCamera>(new VSLAMParams("BradanexCacheFolderReplay"));
            vslam_manager.ToggleDontStartPauseResume(port);            
        }


        static public void s_onrunSlamStereo(logWindowParams parameters)
        {//open configuration file
            string config_file = EUtil.showOpenFileDialog(null, "StereoSLAM Config file", "StereoSLAM Config file (*.yml)|*.yml");
            if (config_file == null) return;
            
            VSLAMManager.StartSlamStereo("StereSLAM CMD", config_file);

        }

        static public void s_onslamLoadAliceFile(logWindowParams parameters)
        {
            // Two dialogs in turn, the .xyz points and then the to_global file; cancelling either
            // one aborts. The points are loaded transformed by that file.
            string xyz_file = EUtil.showOpenFileDialog(null, "Alice XYZ File", "Alice XYZ File (*.xyz)|*.xyz");
            if (xyz_file == null) return;
            string to_global = EUtil.showOpenFileDialog(null, "Alice to_global File", "Alice to_global File (to_global_*.txt)|to_global_*.txt");
            if (to_global == null) return;
            PhotogrammetryHandler.LoadPointCloudFromFile("From cmd", xyz_file, PhotogrammetryHandler.ToGlobal(to_global));
        }

        static public void s_onslamLoadAliceDir(logWindowParams parameters)
        {
            string folder_path = EUtil.GetUserFolder(
                "Select folder with images",
                "Alice Vision",
                "recentalice",
                ""
            );
            if (folder_path == null) return;
            string to_global = EUtil.showOpenFileDialog(null, "Alice to_global File", "Alice to_global File (to_global_*.txt)|to_global_*.txt");
            if (to_global == null) return;
            
            // The search is recursive and the extension match is case-sensitive: "a.xyz" is found,
            // "a.XYZ" is not.
            List<string> ext = new List<string>() { ".xyz" };
            var xyz_files = Directory.GetFiles(folder_path, "*.*", SearchOption.AllDirectories).Where(s => ext.Contains(Path.GetExtension(s)));

            PhotogrammetryHandler.LoadPointCloudFromFileList(
                "From cmd",
                xyz_files,
                PhotogrammetryHandler.ToGlobal(to_global)
            );
        }


        static public void s_onslamLoadPC(logWindowParams parameters)
        {
            string obj_file;
            // A single argument is used as the path without a dialog; the cloud is loaded under
            // the name "temp".
            if (parameters.Length == 1)
                obj_file = parameters[0];
            else
                obj_file = EUtil.showOpenFileDialog(null, "Slam obj File", "Slam json File(*.obj)|*.obj");
            if (obj_file == null) return;

            ObjAsPointCloud.Load("temp", obj_file);
        }


        static public void s_onslamLoadObj(logWindowParams parameters)
        {
            string obj_file;
            if (parameters.Length == 1)
                obj_file = parameters[0];
            else
                obj_file = EUtil.showOpenFileDialog(null, "SLAM load obj", "3D model(*.obj)|*obj");
            if (obj_file == null) return;
            PhotogrammetryHandler.LoadModelFromAlice("Final mesh", obj_file);
        }

        static public void s_onVSLAMLicenseTest()
        {
			// Each of the two features is checked on its own and gets its own message box saying
			// enabled or disabled.
			if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.VSLAM))
			{
				EMessageBox.Show("Program feature: DataModel.programFeatures.VSLAM enabled", "VSLAM License Test");
			}
			else
			{
				EMessageBox.Show("Program feature: DataModel.programFeatures.VSLAM disabled", "VSLAM License Test");
			}
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.VSLAMBradanexDiscoveryRT))
            {
                EMessageBox.Show("Program feature: DataModel.programFeatures.VSLAMBradanexDiscoveryRT enabled", "VSLAM License Test");
            }
            else
            {
                EMessageBox.Show("Program feature: DataModel.programFeatures.VSLAMBradanexDiscoveryRT disabled", "VSLAM License Test");
            }
        }
    }
}
