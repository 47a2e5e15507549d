/*
 * Photogrammetry provider backed by a remote server client. Construction fails when the server
 * reports SLAM as not installed. It creates sparse and dense reconstruction clients that share the
 * server client and the current cache folder, and it rebuilds clients for processes the server
 * still has.
 */
using PhotogrammetryClient;
using Grpc.Core;
using NaviModel.Photogrammetry.RemoteClient;
using PhotogrammetryUtils.NodeAliceVision;
using Alvetro.Common.MGeometry;

namespace NaviModel.Photogrammetry
{
    public class ServerPhotogrammetryProvider : PhotogrammetryProvider
    {    
        public global::PhotogrammetryClient.Client photoClient;
        private string cache_folder = "";

        public ServerPhotogrammetryProvider(string serverFullIp)
        {
            photoClient = new global::PhotogrammetryClient.Client(serverFullIp);
            // This exception is thrown before PhotogrammetryProviderManager adds the provider, so
            // an unavailable server is not registered; if the saved file lists it, the next
            // LoadSaved tries again.
            if (!photoClient.isSlamInstalled())
                throw new RpcException(new Status(StatusCode.Unavailable, " Photogrammetry is unavailable on this server"));                        
        }

        public PhotogrammetryProcess CreateNewSFM(string name, System.Collections.Generic.List<SFMParameters> sfm_params)
        {
            return new SparseReconstructionClient(name, sfm_params, cache_folder, photoClient);
        }

        public PhotogrammetryProcessDense CreateNewDense(string name, string sfm_path, DepthMapEstimationProp depthMapProp)
        {
            return new DenseReconstructionClient(name, sfm_path, depthMapProp, cache_folder, photoClient);
        }

        public PhotogrammetryProcess GetProcessSFM(string name)
        {
            // Null when the server no longer knows the name; the reconnect placeholders report
            // that as a cleared cache.
            if (photoClient.hasProcess(name))
                return new SparseReconstructionClientRunning(name, cache_folder, photoClient);

            return null;
        }
        public PhotogrammetryProcessDense GetProcessDense(string name)
        {
            if (photoClient.hasProcess(name))
                return new DenseReconstructionClientRunning(name, cache_folder, photoClient);

            return null;
        }

        /// <summary>
        /// Empty until PhotogrammetryProviderManager sets it on install. Processes created earlier
        /// keep the path they were given.
        /// </summary>
        public void SetLocalCache(string path)
        {
            cache_folder = path;
        }

        public void ClearProcess(string name)
        {
           
        }
    }
}
