/*
 * Runs a local sparse reconstruction for one process id in its own cache subfolder. Start writes
 * each parameter set as a YAML file, all with one shared free port, then runs the pipeline and
 * blocks until it ends. While the run is going, GetProcessStatus pushes map updates and a preview
 * image to the monitor. Once it has finished, GetProcessStatus reports the assets as absolute
 * paths.
 */
using System;
using System.IO;
using PhotogrammetryUtils;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using NaviModelSLAMrpc;
using System.Drawing;

namespace NaviModel.Photogrammetry.LocalClient
{
	public class SparseReconstructionClient : PhotogrammetryProcess
	{
		internal SfmPipeline pipeline = null;
		List<SFMParameters> sfm_params;
		string process_cache_folder;
		string processId;

		internal SparseReconstructionClient(string processId, List<SFMParameters> sfm_params, string cache_folder)
		{
			this.processId = processId;
			this.sfm_params = sfm_params;
			this.process_cache_folder = Path.Combine(cache_folder, processId);
		}

		public void GetProcessStatus(PhotogrammetryStatusMonitor monitor)
		{
			if (pipeline == null)
			{
				monitor.SetStatus("Starting");
				return;
			}
			monitor.SetIsRunning(!pipeline.IsFinished());
			monitor.SetStatus(pipeline.GetStatus());
			if (!pipeline.IsFinished())
			{
				pipeline.loadMapUpdate(monitor, monitor, null, monitor);
				try
				{
					// A preview that cannot be fetched or decoded is dropped silently, so one bad
					// frame does not break status polling; a decoded image that is not a Bitmap is
					// passed on as null.
					using (var data = SLAMBridge.SLAMClient.Convert(pipeline.getImageData()))
					{
						var bmp = Image.FromStream(data) as Bitmap;
						monitor.SetImage(bmp);
					}
				}
				catch
				{
				}
			}
			else
			{
				var aaa = pipeline.getAssets();
				Dictionary<string, string> absPathAssets = new Dictionary<string, string>();
				foreach (var key in aaa.Keys)
				{
					absPathAssets[key] = Path.GetFullPath(Path.Combine(process_cache_folder, aaa[key]));
				}
				monitor.Finished(absPathAssets);
			}
		}

		public void Start(progressCallback cb)
		{
			Directory.CreateDirectory(process_cache_folder);
			// Creating before deleting makes sure the folder exists, since a recursive Delete
			// throws on a missing one; each run therefore starts with an empty folder.
			Directory.Delete(process_cache_folder, true);
			Directory.CreateDirectory(process_cache_folder);
			int port = PhotogrammetryUtils.Utils.GetFreePort();

			List<string> yml_files_path = new List<string>();
			foreach (var yml in sfm_params)
			{
				// Every parameter file is written with the same port.
				yml.SetPort(port);
				string yml_path = Path.Combine(process_cache_folder, yml.GetName());
				using (StreamWriter outputFile = new StreamWriter(yml_path))
				{
					outputFile.Write(yml.serializeYML());
				}
				yml_files_path.Add(yml_path);
			}

			pipeline = new SfmPipeline(yml_files_path, process_cache_folder,cb);
			pipeline.Start();
			pipeline.Wait();
		}

		public void StopAll()
		{
			pipeline.Cancel();
		}

		public void StopSfMAndProceed()
		{
			pipeline.Stop();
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
			// As in the dense client, only the id and provider tag are saved and loading throws.
			throw new NotImplementedException("This class can never be de-serialized");
		}
	}
}
