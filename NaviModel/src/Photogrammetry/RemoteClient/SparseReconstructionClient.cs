/*
 * Runs a sparse structure-from-motion reconstruction on a remote photogrammetry server and reports
 * its progress. SparseReconstructionClient writes each parameter set as a YML file into a cleared
 * per-process cache folder. It then gathers every file those sets depend on and starts the job.
 * SparseReconstructionClientRunning is the object a caller then polls. While the job runs, each
 * poll feeds map updates and a preview image to the monitor. Once the job finishes, the poll
 * downloads the results and passes absolute paths to the monitor. Saving records only the process
 * id and the server; loading throws.
 */
using PhotogrammetryClient;
using PhotogrammetryUtils;
using SLAMBridge;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.Photogrammetry.RemoteClient
{
    public class SparseReconstructionClientRunning : PhotogrammetryProcess
    {
        protected string localCacheFolder;
        protected string processId;
        protected Client photoClient;

        public SparseReconstructionClientRunning(string processId, string cache_folder, Client photoClient)
        {
            // Each process uses its own subfolder, cache_folder/processId.
            this.localCacheFolder = Path.Combine(cache_folder, processId);
            this.processId = processId;
            this.photoClient = photoClient;
        }

        public void GetProcessStatus(PhotogrammetryStatusMonitor monitor)
        {
            bool isFinished = photoClient.IsFinished(processId);

            // The monitor shows the job as running until IsFinished returns true; the status text
            // is refreshed on every poll.
            monitor.SetIsRunning(!isFinished);
            monitor.SetStatus(photoClient.GetStatus(processId));

            if (!isFinished)
            {
                photoClient.loadMapUpdate(processId, monitor, monitor, null);
                try
                {
                    // Failures while fetching, converting or decoding the preview are swallowed,
                    // so the monitor keeps whatever image it had before.
                    using (MemoryStream stream = SLAMClient.Convert(photoClient.getImageData(processId)))
                    {
                        Image x = Image.FromStream(stream);
                        // The as cast yields null when the decoded image is not a Bitmap, and that
                        // null is passed on to the monitor.
                        Bitmap xc = x as Bitmap;
                        monitor.SetImage(xc);
                    }
                }
                catch
                {
                    // whoops no image try again in a second
                }
            }
            else
            {
                monitor.SetStatus("Finished: Downloading files");
                // Download progress is ignored; the returned paths are relative to the cache
                // folder and are made absolute below.
                Dictionary<string, string> local_map = photoClient.getAssets(processId, localCacheFolder, (double x, string s) => { });

                var abs = new Dictionary<string, string>();
                foreach (string rel in local_map.Keys)
                {
                    abs[rel] = Path.GetFullPath(Path.Combine(localCacheFolder, local_map[rel]));
                }
                monitor.Finished(abs);
            }
        }


        public virtual void Start(progressCallback cb)
        {
            // Throws on an instance that only tracks a running job; SparseReconstructionClient
            // overrides it to start one.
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

    public class SparseReconstructionClient : SparseReconstructionClientRunning
    {
        private List<SFMParameters> sfm_params;
        private System.Random rand = new Random();

        public SparseReconstructionClient(string processId, List<SFMParameters> sfm_params, string cache_folder, Client photoClient) : base(processId, cache_folder, photoClient)
        {
            this.sfm_params = sfm_params;
        }

        public override void Start(progressCallback cb)
        {
            // Creating the folder first keeps Delete from throwing when it is missing; the net
            // effect is an empty cache folder with nothing left from an earlier run.
            Directory.CreateDirectory(localCacheFolder);
            Directory.Delete(localCacheFolder, true);
            Directory.CreateDirectory(localCacheFolder);


            // Unlike the dense client, this map goes from the absolute local path to the path used
            // on the server. The settings list holds the uploaded YML names in parameter order.
            Dictionary<string, string> assets = new Dictionary<string, string>();
            List<string> settings = new List<string>();
            foreach (SFMParameters para in sfm_params)
            {
                // Dependencies are read before and after makePathsRelative, which changes para,
                // and are then paired by position; Zip stops at the shorter of the two lists.
                var deps = para.getDependedFiles();
                para.makePathsRelative();
                var rel_deps = para.getDependedFiles();

                foreach (var x in deps.Zip(rel_deps, (a, r) => new { abs = a, rel = r }))
                {
                    assets[x.abs] = x.rel;
                    // A missing local file makes Start throw ArgumentException naming the absolute
                    // path, before anything is sent.
                    if (!File.Exists(x.abs)) { throw new ArgumentException("Could not find File: " + x.abs); }
                }

                // The YML file is written under the set's name in the cache folder and uploaded by
                // its file name only; for example, cache/id/a.yml is sent as a.yml.
                string new_path = Path.Combine(localCacheFolder, para.GetName());
                using (StreamWriter writer = new StreamWriter(new_path))
                {
                    writer.Write(para.serializeYML());
                }
                assets[new_path] = Path.GetFileName(new_path);
                settings.Add(assets[new_path]);
            }

            // Upload progress is forwarded to cb.
            photoClient.StartSparseReconstruction(processId, settings, assets, (double x, string s) => { cb.Invoke(x, s); });
        }
    }
}
