using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PhotogrammetryUtils.NodeAliceVision;

namespace PhotogrammetryUtils
{
    /// <summary>
    /// Runs the dense reconstruction (the default Meshroom graph: dense scene, depth maps, filtering,
    /// meshing, mesh filtering, texturing) of a finished sparse reconstruction once in a background
    /// task. Progress text goes to the status, and the dense point cloud and textured model are
    /// collected as assets, relative to the cache folder.
    /// </summary>
    public class DensePipeline
    {
        bool isFinished;
        string statusMessage = "starting";
        Task denseTask;
        string cache_folder;
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        Dictionary<string, string> assets = new Dictionary<string, string>();

        public DensePipeline(string sfm_path, string cache_folder, DepthMapEstimationProp depthMapProp, progressCallback cb)
        {
            this.cache_folder = cache_folder;
            // The task is created but not started, so nothing runs until Start is called.
            denseTask = new Task(() => GetDenseTask(sfm_path, depthMapProp, cb));
        }

        public void Start()
        {
            denseTask?.Start();
        }

        public void Wait()
        {
            denseTask?.Wait();
        }

        /// <summary>Cancels the running step; the task then ends.</summary>
        public void Stop()
        {
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// The dense pipeline starts from a finished sparse reconstruction, so no SfM runs in it and
        /// there is nothing to stop before proceeding.
        /// </summary>
        public void stopSLAM()
        {
        }

        public string GetStatus() => statusMessage;

        public bool IsFinished() => isFinished;

        public Dictionary<string, string> getAssets()
        {
            return assets;
        }

        private void GetDenseTask(string sfm_path, DepthMapEstimationProp depthMapProp, progressCallback cb1)
        {
            progressCallback cb = (fract, message) =>
            {
                statusMessage = message + Utils.ToString(fract);
                cb1?.Invoke(fract, message);
            };
            try
            {
                cb.Invoke(-1, "Started");
                var graph = new DefaultMeshroomGraph(sfm_path, cache_folder, "texturedMesh.obj");
                graph.nodeDepthMapEstimation.downscale = depthMapProp.downscale;
                graph.nodeDepthMapEstimation.sgmMaxCams = depthMapProp.sgmMaxCams;
                graph.nodeDepthMapEstimation.refineMaxCams = depthMapProp.refineMaxCams;
                graph.nodeDepthMapEstimation.minViewAngle = depthMapProp.minViewAngle;
                if (graph.execute(cb, cancellationTokenSource.Token))
                {
                    assets["DensePointCloud"] = Relative(graph.densePointCloudFile);
                    assets["TexturedModel"] = Relative(graph.texturedModel);
                }
            }
            catch (System.Exception e)
            {
                cmdUtils.GetPlatform().LogMessage(e.Message + e.StackTrace);
            }
            cmdUtils.GetPlatform().LogMessage("Dense reconstruction ended");
            // Set on success, failure and exception alike: IsFinished only means the task ended.
            isFinished = true;
            cancellationTokenSource.Dispose();
            cancellationTokenSource = null;
        }

        private string Relative(string path)
        {
            return path.StartsWith(cache_folder) ? path.Substring(cache_folder.Length).TrimStart('\\', '/') : path;
        }
    }
}
