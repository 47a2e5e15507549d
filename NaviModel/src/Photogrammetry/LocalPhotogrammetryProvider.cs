/*
 * Creates and tracks photogrammetry jobs run as local processes. Sparse (SFM) and dense
 * reconstruction clients are created and looked up by name, all sharing the cache folder from
 * SetLocalCache. Creating the provider reads PlatformInitNM.init, whose singleton installs
 * ExecutionPlatformNM into cmdUtils only when no platform is set yet. That platform starts child
 * processes with no window and redirected output, and loops until each one exits.
 */
namespace NaviModel.Photogrammetry
{
    using NaviModel.Photogrammetry.LocalClient;
    using PhotogrammetryUtils;
    using PhotogrammetryUtils.NodeAliceVision;
    using System.Collections.Generic;
    using Alvetro.Utils;
    using System.Diagnostics;
    public class LocalPhotogrammetryProvider : PhotogrammetryProvider
    {
        public sealed class PlatformInitNM
        {
            /// <summary>
            /// Built by the static initializer. The empty static constructor stops the type from
            /// being marked beforefieldinit, so the instance is created when the type is first
            /// used.
            /// </summary>
            static readonly PlatformInitNM instance = new PlatformInitNM();

            static PlatformInitNM()
            {
            }

            /// <summary>
            /// Public, so extra instances can be created; each repeats the check and leaves an
            /// existing platform in place.
            /// </summary>
            public PlatformInitNM()
            {
                if (cmdUtils.GetPlatform() == null)
                {
                    cmdUtils.SetPlatform(new ExecutionPlatformNM());
                }
            }
            public static PlatformInitNM init
            {
                get
                {
                    return instance;
                }
            }
        }

        public class ExecutionPlatformNM : ExecutionPlatform
        {
            /// <summary>
            /// Loops calling loopAction until the process exits. Because processStatus is passed by
            /// ref, each pass reads its current value, and the process is killed once it is false.
            /// </summary>
            public void MonitorProcess(Alvetro.Utils.EProcess p, ref bool processStatus, System.Action loopAction)
            {
                while (!p.HasExited)
                {
                    loopAction.Invoke();

                    if (!processStatus)
                    {
                        p.Kill();
                    }
                }
            }

            /// <summary>
            /// Same loop, with the stop request taken from the token.
            /// </summary>
            public void MonitorProcess(Alvetro.Utils.EProcess p, System.Threading.CancellationToken token, System.Action loopAction)
            {
                while (!p.HasExited)
                {
                    loopAction.Invoke();

                    if (token.IsCancellationRequested)
                    {
                        p.Kill();
                    }
                }
            }

            /// <summary>
            /// Configures the process with no window and redirected stdout and stderr, attaches the
            /// line handlers, starts it, and begins asynchronous reading only after Start.
            /// </summary>
            public void SetupAndRunProcess(EProcess p, string exeFullPath, string args)
            {
                p.StartInfo.FileName = exeFullPath;
                p.StartInfo.Arguments = args;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.OutputDataReceived += new DataReceivedEventHandler(onStdout);
                p.ErrorDataReceived += new DataReceivedEventHandler(onErrout);
                p.Start();
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();
            }

            void onErrout(object sender, DataReceivedEventArgs e)
            {
            }

            void onStdout(object sender, DataReceivedEventArgs e)
            {
            }

            public void LogMessage(string info)
            {
                return;
            }
        }

        /// <summary>
        /// Empty until SetLocalCache is called; clients created before that call receive the empty
        /// string.
        /// </summary>
        private string cache_folder = "";
        private Dictionary<string, PhotogrammetryProcess> processes = new Dictionary<string, PhotogrammetryProcess>();
        private Dictionary<string, PhotogrammetryProcessDense> processesDense = new Dictionary<string, PhotogrammetryProcessDense>();

        /// <summary>
        /// This field initializer forces the platform setup before any client is created.
        /// </summary>
        private PlatformInitNM instance = PlatformInitNM.init;

        public PhotogrammetryProcess CreateNewSFM(string name, List<SFMParameters> sfm_params)
        {
            // A repeated name replaces the earlier process in the dictionary, and the new one is
            // returned.
            processes[name] = new SparseReconstructionClient(name, sfm_params, cache_folder);
            return processes[name];
        }

        public PhotogrammetryProcessDense CreateNewDense(string name, string sfm_path, DepthMapEstimationProp depthMapProp)
        {
            processesDense[name] = new DenseReconstructionClient(name, sfm_path, cache_folder, depthMapProp);
            return processesDense[name];
        }

        public PhotogrammetryProcess GetProcessSFM(string name)
        {
            // Each getter returns null when no process of its kind has that name.
            if (processes.ContainsKey(name))
            {
                return processes[name];
            }
            return null;
        }

        public PhotogrammetryProcessDense GetProcessDense(string name)
        {
            if (processesDense.ContainsKey(name))
            {
                return processesDense[name];
            }
            return null;
        }

        public void SetLocalCache(string path)
        {
            cache_folder = path;
        }

    }
}
