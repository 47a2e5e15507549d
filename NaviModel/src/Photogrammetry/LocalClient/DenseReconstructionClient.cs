/*
 * Runs a local dense reconstruction for one process id in its own cache subfolder. Start builds
 * the pipeline and blocks until it ends. Status is therefore read by another caller through
 * GetProcessStatus, which reports progress and, once the run is finished, the produced assets as
 * absolute paths.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using System.IO;
using PhotogrammetryUtils;
using Alvetro.Common.MGeometry;
using PhotogrammetryUtils.NodeAliceVision;

namespace NaviModel.Photogrammetry.LocalClient
{
	public class DenseReconstructionClient : PhotogrammetryProcessDense
	{
		internal DensePipeline pipeline = null;
		string sfm_path;
		string process_cache_folder;
		string processId;
		DepthMapEstimationProp depthMapProp;

        internal DenseReconstructionClient(string processId, string sfm_path, string cache_folder, DepthMapEstimationProp depthMapProp)
		{
			this.processId = processId;
			this.sfm_path = sfm_path;
			this.depthMapProp = depthMapProp;
			this.process_cache_folder = Path.Combine(cache_folder, processId);
		}

		public void GetProcessStatus(DenseStatusMonitor monitor)
		{
			if (pipeline == null)
			{
				// Until Start assigns the pipeline there is nothing to query, so a fixed status is
				// reported.
				monitor.SetStatus("Starting");
				return;
			}
			monitor.SetStatus(pipeline.GetStatus());
			if (pipeline.IsFinished())
			{
				var aaa = pipeline.getAssets();
				Dictionary<string, string> absPathAssets = new Dictionary<string, string>();
				foreach (var key in aaa.Keys)
				{
					// Asset paths are resolved against the process folder: out/mesh.obj under
					// cache/p1 becomes the full path of cache/p1/out/mesh.obj. An asset path that
					// is already rooted is kept as is, since Path.Combine then drops the first
					// part.
					absPathAssets[key] = Path.GetFullPath(Path.Combine(process_cache_folder, aaa[key]));
				}
				monitor.Finished(absPathAssets);
			}
		}

		public void Start(progressCallback cb)
		{
			Directory.CreateDirectory(process_cache_folder);
			pipeline = new DensePipeline(sfm_path, process_cache_folder,depthMapProp, cb);
			pipeline.Start();
			pipeline.Wait();
		}

		public void StopAll()
		{
			pipeline.Stop();
		}

		public void StopSfMAndProceed()
		{
			pipeline.stopSLAM();
		}

		public void Serialize(ESerializer ser)
		{
			if (ser.IsSaving())
			{
				ser.SerializeString(ref processId, "processId");
				string provider = "localhost";
				ser.SerializeString(ref provider, "provider");
				return;
			}
			// Only saving is supported: the id and a fixed provider tag are written, and any load
			// throws.
			throw new NotImplementedException("This class can never be de-serialized");
		}
	}
}
