/*
 * Runs a SLAM-based sparse reconstruction on a background task and exposes its status, live map
 * data and output assets. The constructor only creates the task, and Start launches it. The task
 * picks a free port, writes it into every input parameter file, and creates a SLAMClient on
 * localhost at that port before the SLAM process runs. Status text and the finished flag are
 * updated from the task. On success, assets maps asset names to the files that data.sfm depends
 * on.
 */
using Alvetro.Common.MGeometry;
using SLAMBridge;
using NaviModelSLAMrpc;
using NaviModel.Photogrammetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace PhotogrammetryUtils
{
        public class SfmPipeline : PhPipeline
        {
			bool isFinished;
			string statusMessage = "starting";
			Task photogrammetryTask;
			string cache_folder;

			CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

			SLAMClient slamClient;

			/// <summary>
			/// Filled only by the background task after a successful SLAM run, and empty otherwise.
			/// </summary>
			Dictionary<string, string> assets = new Dictionary<string, string>();
			public SfmPipeline(List<string> inputFiles, string cache_folder, progressCallback cb)
			{
				this.cache_folder = cache_folder;
				photogrammetryTask = new Task(() => GetPhotogrammetryTask(inputFiles, cache_folder, cb));
			}

			public void Start()
			{				
				photogrammetryTask?.Start();
			}

			public void Wait()
			{
				photogrammetryTask?.Wait();
			}

			public void Stop()
			{
				// slamClient is assigned inside the task, so until then Stop and loadMapUpdate do
				// nothing and the getters return empty lists.
				slamClient?.Stop();
			}

			public void loadMapUpdate(PointDisplay pointDisplay, FrameDisplay frameDisplay, LineDisplay lineDisplay, StatusDisplay statusDisplay)
			{
				slamClient?.LoadMapUpdate(pointDisplay, frameDisplay, lineDisplay, statusDisplay);
			}

			public List<MapReply> getMapReplay()
			{
				return slamClient?.GetMapReplay() ?? new List<MapReply>();
			}

			public IEnumerable<ImageData> getImageData()
			{
				return slamClient?.GetImageData() ?? new List<ImageData>();
			}

			public string GetStatus() => statusMessage;

			public bool IsFinished() => isFinished;

			/// <summary>
			/// Signals the token passed to the SLAM step and blocks until the task ends; the task
			/// disposes the token source and sets it to null when it finishes, which the null check
			/// covers.
			/// </summary>
			public void Cancel()
			{
				cancellationTokenSource?.Cancel();
				photogrammetryTask.Wait();
			}

			private void GetPhotogrammetryTask(List<string> inputFiles, string cache_folder, progressCallback cb1)
			{
				var port = Utils.GetFreePort();
				foreach (var file in inputFiles)
				{
					var p = SFMParameters.fromFile(file);
					p.SetPort(port);
					// Each input file is overwritten with its parameters plus the chosen port, so
					// the SLAM process and the client below agree on the port.
					using (var fs = new System.IO.StreamWriter(file)) 
					{
						fs.Write(p.serializeYML());
					}
				};
				slamClient = new SLAMClient("localhost", port);

				// Wraps the caller's callback so that GetStatus returns the last message followed
				// by the formatted fraction.
				progressCallback cb = (fract, message) =>
				{
					statusMessage = message + Utils.ToString(fract);
					cb1?.Invoke(fract, message);
				};
				try
				{
					cb.Invoke(-1, "Started");
					AlvetroSlam alvetroSlam = new AlvetroSlam(inputFiles,cache_folder);
					var e = alvetroSlam.execute(cb, cancellationTokenSource.Token);
					if(e)
					{
						var data = System.IO.Path.Combine(cache_folder, "data.sfm");
						var json = AliceJson.Load(data);
						json.Save(data, careFile: true);
						assets["SparseReconstruction"] = "data.sfm";
						// Dictionary.Add throws on a key already present, such as
						// SparseReconstruction, and the catch below would log that exception.
						json.getDependentFiles().ToList().ForEach(x => assets.Add(x.Key, x.Value));
					}
				}
				catch (Exception e)
				{
					cmdUtils.GetPlatform().LogMessage(e.StackTrace);
					cmdUtils.GetPlatform().LogMessage(e.Message + e.StackTrace);
				}
				cmdUtils.GetPlatform().LogMessage("Photogrammetry ended");
				// Reached after success, failure or a caught exception, so IsFinished becomes true
				// in each of these cases.
				isFinished = true;
				cancellationTokenSource.Dispose();
				cancellationTokenSource = null;
			}

			public Dictionary<string, string> getAssets()
			{
				return assets;
			}

		}

}
