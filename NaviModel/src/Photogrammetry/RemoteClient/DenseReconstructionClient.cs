/*
 * Runs a dense reconstruction on a remote photogrammetry server through Client and turns its
 * output into local files. DenseReconstructionClient uploads an .sfm file and the files it depends
 * on, then starts the job. Its base, DenseReconstructionClientRunning, holds the process id, the
 * per-process cache folder and the client, and is the object a caller polls. Each GetProcessStatus
 * call pushes the server status to the monitor. Once the job has finished, that call downloads the
 * assets into the cache folder and hands the monitor absolute paths. A running instance can be
 * saved by its id and server, but it cannot be loaded back.
 */
using PhotogrammetryUtils;
using PhotogrammetryUtils.NodeAliceVision;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using PhotogrammetryClient;

namespace NaviModel.Photogrammetry.RemoteClient
{
    public class DenseReconstructionClientRunning : PhotogrammetryProcessDense
    {
        /// <summary>
        /// Set to cache_folder/processId, so each process downloads into its own subfolder.
        /// </summary>
        protected string localCacheFolder;
        protected string processId;
        protected Client photoClient;

        public DenseReconstructionClientRunning(string processId, string cache_folder, Client photoClient)
        {
            this.localCacheFolder = Path.Combine(cache_folder, processId);
            this.processId = processId;
            this.photoClient = photoClient;
        }

        public void GetProcessStatus(DenseStatusMonitor monitor)
        {
            // Finished state is read before the status text; if the job ends just after this call,
            // the download happens on the next poll instead.
            bool isFinished = photoClient.IsFinished(processId);

            monitor.SetStatus(photoClient.GetStatus(processId));

            if (isFinished)
            {
                monitor.SetStatus("Finished: Downloading files");
                // Download progress is dropped by a no-op callback; each value in the returned map
                // is a path relative to the cache folder.
                Dictionary<string, string> local_map = photoClient.getAssets(processId, localCacheFolder, (double x, string s) => { });

                var abs = new Dictionary<string, string>();
                foreach (string rel in local_map.Keys)
                {
                    // For example, the value out/mesh.obj with the cache cache/abc becomes the
                    // full path of cache/abc/out/mesh.obj.
                    abs[rel] = Path.GetFullPath(Path.Combine(localCacheFolder, local_map[rel]));
                }
                monitor.Finished(abs);
            }
        }

        public virtual void Start(progressCallback cb)
        {
            // Calling Start on an instance built to track a running job throws; only
            // DenseReconstructionClient overrides it to begin a job.
            throw new NotImplementedException("The process is already running");
        }

        public void StopAll()
        {
            photoClient.Cancel(processId);
        }

        public void StopSfMAndProceed()
        {
            photoClient.Stop(processId);
        }

        public void Serialize(ESerializer ser)
        {
            if (ser.IsSaving())
            {
                ser.SerializeString(ref processId, "processId");
                string provider = photoClient.fullServer;
                ser.SerializeString(ref provider, "provider");
            }
            else
            {
                throw new NotImplementedException("This class can never be de-serialized");
            }
        }
    }

    class DenseReconstructionClient : DenseReconstructionClientRunning
    {
        private string sfm_path;
        private DepthMapEstimationProp depthMapProp;

        public DenseReconstructionClient(string name, string sfm_path, DepthMapEstimationProp depthMapProp, string cache_folder, Client photoClient) : base(name, cache_folder, photoClient)
        {
            this.sfm_path = sfm_path;
            this.depthMapProp = depthMapProp;
        }

        /// <summary>
        /// Builds the upload map from each relative name to its absolute local path. Add throws
        /// ArgumentException if a dependency's relative path repeats a key already present,
        /// including data_to_upload.sfm.
        /// </summary>
        private Dictionary<string, string> getUploadFileList()
        {
            Dictionary<string, string> assets = new Dictionary<string, string>();

            // Output sfm to cache
            string sfm_output_abs_path = Path.Combine(localCacheFolder, "data_to_upload.sfm");
            var sfmJson = AliceJson.Load(sfm_path);
            // The .sfm is re-saved into the cache folder, and its dependencies are mapped to the
            // same relative paths under that folder.
            sfmJson.Save(sfm_output_abs_path, true);
            assets["data_to_upload.sfm"] = sfm_output_abs_path;

            // Collect all the relative files
            sfmJson.getDependentFiles().ToList().ForEach(x => {
                assets.Add(x.Value, Path.GetFullPath(Path.Combine(localCacheFolder, x.Value)));
            });

            return assets;
        }

        public override void Start(progressCallback cb)
        {
            // The cache folder must exist before getUploadFileList saves the .sfm into it.
            Directory.CreateDirectory(localCacheFolder);
            Dictionary<string, string> assets = getUploadFileList();

            photoClient.StartDenseReconstruction(processId, "data_to_upload.sfm", assets, depthMapProp, (double x, string s) => { cb.Invoke(x, s); });
        }
    }
}
