/*
 * Runs a chain of aliceVision command-line tools that turns a reconstruction file into a textured
 * mesh under a cache folder. Each step class builds its output folder path in its constructor. Its
 * execute creates that folder, starts the step's executable and hands a progress lambda to
 * MonitorProcess. Steps are linked by passing one step's folder field into the next step's
 * constructor, so the graph classes must build them in order. DefaultMeshroomGraph runs six steps,
 * while SparsePointCloudMeshing runs only meshing and texturing. All steps share one progress
 * callback, which gets either a fraction of the pose count or -1.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PhotogrammetryUtils.NodeAliceVision
{
    /// <summary>
    /// First step: runs aliceVision_prepareDenseScene on data_json and writes its output into
    /// DenseFolder, where the .exr files are counted for progress.
    /// </summary>
    public class PrepareDenseScene
    {
        /// <summary>
        /// DepthMapEstimation's constructor receives this path as the folder it reads images from.
        /// </summary>
        public string DenseFolder;
        public string data_json;
        public double NumImages;
        
        public PrepareDenseScene(string data_json, string cache_folder, int numImages)
        {
            // Paths in this chain are joined with a backslash, so every folder sits directly under
            // cache_folder in Windows form.
            DenseFolder = cache_folder + "\\PrepareDenseScene";
            this.data_json = data_json;
            this.NumImages = numImages;
        }
        /// <summary>
        /// Progress is the number of .exr files written so far divided by the pose count. NumImages
        /// is a double, so this is floating division. A pose count of zero gives infinity or NaN.
        /// </summary>
        void getCompleteFraction(progressCallback cb)
        {
            var completeFraction = Directory.GetFiles(DenseFolder, "*.exr").Length;
            cb?.Invoke(completeFraction / NumImages, "Undistort images");
        }
        public bool execute(progressCallback cb, System.Threading.CancellationToken token)
        {
            // -1 is sent before the tool starts, when no fraction can be computed yet.
            cb?.Invoke(-1, "Prepare Dense");
            // Directory.GetFiles throws on a missing folder, so the folder must exist before the
            // progress lambda first lists it. CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(DenseFolder);
            var p = new EProcess();
            try
            {
                var args = "-v info";
                args += " --input " + cmdUtils.quotated(data_json);
                args += " --output " + cmdUtils.quotated(DenseFolder);
                cmdUtils.GetPlatform().LogMessage("aliceVision_prepareDenseScene " + args);
                cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.AliceFolderPath + "\\aliceVision_prepareDenseScene.exe", args);
                // MonitorProcess is handed a lambda that recounts the .exr files on each call and
                // forwards the fraction to cb.
                cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken: token, cb: () =>
                {
                    getCompleteFraction(cb);
                });
                // Only exit code zero counts as success, and the same test is both logged and
                // returned.
                var r = p.ExitCode == 0;
                cmdUtils.GetPlatform().LogMessage( r? "Prepare Dense was successful" : "Prepare Dense not properly ended");
                return p.ExitCode == 0;
            }
            catch (ThreadAbortException)
            {
                cmdUtils.GetPlatform().LogMessage("Preparing Dense was aborted ");
                p.Kill();
            }
            // Reached only after the abort handler has run, so an aborted run reports failure.
            return false;
        }
    }
    /// <summary>
    /// Holds the same four settings, with the same defaults, as the matching public fields of
    /// DepthMapEstimation.
    /// </summary>
    public class DepthMapEstimationProp {
        public int downscale = 1;
        public int sgmMaxCams = 4;
        public int refineMaxCams = 4;
        public double minViewAngle = 1;
    }
    /// <summary>
    /// Second step: runs aliceVision_depthMapEstimation over the images in DenseFolder as two
    /// processes at once and writes depth maps into DepthFolder.
    /// </summary>
    public class DepthMapEstimation
    {
        double NumImages;
        public string DenseFolder;
        public string data_json;
        public string DepthFolder;

        /// <summary>
        /// Defaults are 1, 4, 4 and 1. They are read only when execute builds its arguments, so a
        /// caller must change them before calling execute.
        /// </summary>
        public int downscale = 1;
        public int sgmMaxCams = 4;
        public int refineMaxCams = 4;
        public double minViewAngle = 1;

        public DepthMapEstimation(string data_json, string cache_folder, string DenseFolder, int numImages)
        {
            this.DenseFolder = DenseFolder;
            this.data_json = data_json;
            this.DepthFolder = cache_folder + "\\DepthMap";
			NumImages = numImages;
        }
        void getCompleteFraction(progressCallback cb)
        {
            // Only names ending in depthMap.exr are counted, so other .exr files in DepthFolder do
            // not raise the fraction.
            var completeFraction = Directory.GetFiles(DepthFolder, "*depthMap.exr").Length;
            cb?.Invoke(completeFraction/ NumImages, "DepthMap Estimation");
        }
		/// <summary>
		/// A zero value in a setting is replaced by its default before the arguments are built.
		/// These writes change the public fields themselves.
		/// </summary>
		string getAliceCmdArgs(string verbose, string data_json, string DenseFolder, string DepthFolder)
        {
            downscale = (downscale == 0) ? 1 : downscale;
            sgmMaxCams = (sgmMaxCams == 0) ? 4 : sgmMaxCams;
            refineMaxCams = (refineMaxCams == 0) ? 4 : refineMaxCams;
            minViewAngle = (minViewAngle == 0) ? 1 : minViewAngle;
			// Example with the defaults: -v info --downscale 1 --sgmMaxTCams 4 --refineMaxTCams 4
			// --minViewAngle 1, followed by the quoted input, images folder and output paths.
			return "-v " + verbose + " --downscale " + downscale
				+ " --sgmMaxTCams " + sgmMaxCams
				+ " --refineMaxTCams " + refineMaxCams
				+ " --minViewAngle " + minViewAngle
				+ " --input " + cmdUtils.quotated(data_json)
				+ " --imagesFolder " + cmdUtils.quotated(DenseFolder)
				+ " --output " + cmdUtils.quotated(DepthFolder);
        }
        public bool execute(progressCallback cb, System.Threading.CancellationToken token)
        {
            // cb is invoked directly here, so a null cb throws NullReferenceException before
            // DepthFolder is created.
            cb.Invoke(-1, "DepthMap Estimation");
            Directory.CreateDirectory(DepthFolder);
            var processes = new System.Collections.Generic.List<EProcess>();
            try
            {
				// The base arguments are built once. Each range function then appends its own
				// range options to its own copy of the string.
				var args = getAliceCmdArgs("info", data_json, DenseFolder, DepthFolder);
				// The images are split into two ranges and run as two processes at the same time.
				// With 7 files, the first range is start 1 and size 4, and the second is start 5
				// and size 4; the second range runs past the last image.
				var numFiles = System.IO.Directory.GetFiles(DenseFolder, "*.exr", System.IO.SearchOption.AllDirectories).Length;

				// These local functions return cold tasks made with new Task, which do nothing
				// until Start is called further down.
				Task<bool> firstHalf(string rangeArgs) => new Task<bool>(() => {
					var p = new EProcess();
					try
					{
						rangeArgs += " --rangeStart 1";
						// numFiles / 2f is float division, so Math.Ceiling rounds odd counts up.
						// With 6 files the size is 3, and with 7 it is 4.
						rangeArgs += " --rangeSize " + Math.Ceiling(numFiles / 2f).ToString();
						cmdUtils.GetPlatform().LogMessage("aliceVision_depthMapEstimation " + rangeArgs);
						// Both tasks add to this shared, non-thread-safe list, which is used to
						// kill the processes on abort.
						processes.Add(p);
						cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.AliceFolderPath + "\\aliceVision_depthMapEstimation.exe", rangeArgs);
						// Both processes feed the same depthMap.exr count, so each callback
						// reports the combined fraction of both halves.
						cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken: token, cb: () =>
						{
							getCompleteFraction(cb);
						});
					}
					catch(Exception e)
					{
						var s = e.Message;
						p.Kill();
					}
					var r = p.ExitCode == 0;
					cmdUtils.GetPlatform().LogMessage( r ? "Depth Map was successful" : "Depth Map not properly ended");
                    return p.ExitCode == 0;
				});

				// Same as firstHalf except for the start index.
				Task<bool> secondHalf(string rangeArgs) => new Task<bool>(() => {
					var p = new EProcess();
					try
					{
						// The second range starts one past the first range's size. With 8 files it
						// starts at 5 with size 4, covering images 5 to 8.
						rangeArgs += " --rangeStart " + (Math.Ceiling(numFiles / 2f) + 1).ToString();
						rangeArgs += " --rangeSize " + Math.Ceiling(numFiles / 2f).ToString();
						cmdUtils.GetPlatform().LogMessage("aliceVision_depthMapEstimation " + rangeArgs);
						processes.Add(p);
						cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.AliceFolderPath + "\\aliceVision_depthMapEstimation.exe", rangeArgs);
						cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken: token, cb: () =>
						{
							getCompleteFraction(cb);
						});
					}
					catch(Exception e)
					{
						var s = e.Message;
						p.Kill();
					}
					var r = p.ExitCode == 0;
					cmdUtils.GetPlatform().LogMessage( r ? "Depth Map was successful" : "Depth Map not properly ended");
                    return p.ExitCode == 0;
				});

                // Held as plain Task so that WaitAll can take the array; each item is still a
                // Task<bool>.
                var tasks = new System.Collections.Generic.List<Task>();
				tasks.Add(firstHalf(args));
				tasks.Add(secondHalf(args));
				
                foreach (var task in tasks)
                {
                    task.Start();
                }
                // A failed half only shows up in that task's own result. The method returns true
                // once both tasks have completed and both report success.
                Task.WaitAll(tasks.ToArray());
                foreach (var task in tasks)
                {
                    // The cast back to Task<bool> is needed to read the result, because the list
                    // is typed as Task.
                    if (!((Task<bool>)task).Result)
                        return false;
                }
            }
            catch (ThreadAbortException)
            {
                cmdUtils.GetPlatform().LogMessage("DepthMap Estimation was aborted ");
                foreach(var p in processes)
                {
                    p.Kill();
                }
                return false;
            }
			// Reached only when both halves returned true.
			return true;
        }
    }

	/// <summary>
	/// Third step: copies the contents of DepthFolder into FilterFolder, then runs
	/// aliceVision_depthMapFiltering. Meshing later uses FilterFolder as its depth maps folder.
	/// </summary>
	public class DepthMapFiltering
	{
		public string FilterFolder;
		public string DepthFolder;
		public string data_json;

		double NumImages;
		public DepthMapFiltering(string data_json, string cache_folder, string DepthFolder, int numImages)
		{
			FilterFolder = cache_folder + "\\DepthMapFilter";
			this.data_json = data_json;
			this.DepthFolder = DepthFolder;
			NumImages = numImages;
		}

		private void getCompleteFraction(progressCallback cb)
		{
			// The copied depth maps match this pattern too, so the count includes them from the
			// first callback onward.
			var completeFraction = Directory.GetFiles(FilterFolder, "*depthMap.exr").Length;
			cb?.Invoke(completeFraction / NumImages, "DepthMap Filtering");
		}
		public bool execute(progressCallback cb, System.Threading.CancellationToken token)
		{
			cb.Invoke(-1, "DepthMap Filtering");
			Directory.CreateDirectory(FilterFolder);

			// Depth maps are copied into the filter folder before filtering. Files already there
			// from an earlier run are overwritten.
			foreach (var file in Directory.GetFiles(DepthFolder))
			{
				File.Copy(file, FilterFolder + "\\" + Path.GetFileName(file), true);
			}
			
			var p = new EProcess();
			try
			{
				var args = "-v debug";
				args += " --input " + cmdUtils.quotated(data_json);
				// The tool reads its depth maps from the original DepthFolder, not from the copies
				// in FilterFolder.
				args += " --depthMapsFolder " + cmdUtils.quotated(DepthFolder);
				args += " --output " + cmdUtils.quotated(FilterFolder);
				cmdUtils.GetPlatform().LogMessage("aliceVision_depthMapFiltering "+ args);
				cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.AliceFolderPath + "\\aliceVision_depthMapFiltering.exe", args);
				cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken: token, cb: () => {
					getCompleteFraction(cb);
				});
				var r = p.ExitCode == 0;
				cmdUtils.GetPlatform().LogMessage(r ? "Depth Filtering was successful" : "Depth Filtering not properly ended");
				// Returns true whatever the exit code is, so the graph always goes on to meshing.
				return true;
			}
			catch (ThreadAbortException)
			{
				cmdUtils.GetPlatform().LogMessage("DepthMap Filtering was aborted ");
				p.Kill();
			}
			// The abort handler also ends here with true.
			return true;
		}
	}

	/// <summary>
	/// Fourth step: runs aliceVision_meshing on data_json, adding depth maps from FilterFolder when
	/// it is given, and writes mesh.abc and mesh.obj into MeshFolder.
	/// </summary>
	public class Meshing
	{
		public string FilterFolder;
		public string DepthFolder;
		public string data_json;
		public string MeshFolder;
		public string DensePointCloudFile;
		
		//tranformtion matrix from n0 to 0
		public EMatrix H_0_n0;

		public Meshing(string data_json, string cache_folder, string DepthFolder, string FilterFolder)
		{
			this.DepthFolder = DepthFolder;
			this.FilterFolder = FilterFolder;
			this.data_json = data_json;
			// The global transform is read when the object is built, so data_json must already
			// exist then.
			this.H_0_n0 = AliceJson.Load(data_json).getGlobalTransform();
			MeshFolder = cache_folder + "\\Meshing";
			// Both graph classes copy this path into their public densePointCloudFile field.
			DensePointCloudFile = MeshFolder + "\\coloredMesh.obj";
		}

		public bool execute(progressCallback cb, System.Threading.CancellationToken token)
		{
			// Unlike the earlier steps, nothing is reported before the run; the first progress
			// call comes from the monitor lambda.
			Directory.CreateDirectory(MeshFolder);
			var p = new EProcess();
			try
			{
				var args = "-v debug";
				args += " -i " + cmdUtils.quotated(data_json);
				// Passing null leaves out the depth maps folder. SparsePointCloudMeshing uses that
				// path.
				if (FilterFolder!= null)
				   args += " --depthMapsFolder " + cmdUtils.quotated(FilterFolder);
				args += " --output " + cmdUtils.quotated(MeshFolder + "\\mesh.abc");
				args += " --outputMesh " + cmdUtils.quotated(MeshFolder + "\\mesh.obj");
				// These tool options are fixed values. Only the input and output paths change
				// between runs.
				args += " --colorizeOutput 1";
				args += " --refineFuse true";
				args += " --estimateSpaceMinObservationAngle 0.0";
				args += " --saveRawDensePointCloud 1";
				cmdUtils.GetPlatform().LogMessage("aliceVision_meshing " + args);
				cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.AliceFolderPath + "\\aliceVision_meshing.exe", args);
				cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken: token, cb: () => {
					// Meshing computes no fraction and sends -1 on every monitor callback.
					cb.Invoke(-1, "Meshing");
				});
				var r = p.ExitCode == 0;
				cmdUtils.GetPlatform().LogMessage(r? "Meshing was successful": "Meshing not properly ended");
				if (r) {
					// The transform is written into mesh.obj only after a successful run, before
					// mesh filtering or texturing read that file.
					Utils.addPositionBumper(MeshFolder + "\\mesh.obj", this.H_0_n0);
				}
				// A nonzero exit code stops both graph chains at this step.
				return p.ExitCode == 0;
			}
			catch (ThreadAbortException)
			{
				cmdUtils.GetPlatform().LogMessage("Meshing was aborted ");
				p.Kill();
			}
			return false;
		}
	}

	/// <summary>
	/// Fifth step: runs aliceVision_meshFiltering from MeshFolder into MeshFilteringFolder under
	/// the same file name, so Texturing can find mesh.obj in MeshFilteringFolder.
	/// </summary>
	public class MeshFiltering
	{
		public string MeshFolder;
		public string MeshFilteringFolder;
		public string inputMeshFileName;
		public string outputMeshFileName;

		public MeshFiltering(string cache_folder, string MeshFolder, string meshfileName = "mesh.obj")
		{
			MeshFilteringFolder = cache_folder + "\\MeshFiltering";
			this.MeshFolder = MeshFolder;
			// Example: with cache C:\c, MeshFolder C:\c\Meshing and the default name, input is
			// C:\c\Meshing\mesh.obj and output is C:\c\MeshFiltering\mesh.obj.
			inputMeshFileName = this.MeshFolder + "\\"+meshfileName;
			outputMeshFileName=MeshFilteringFolder + "\\" + meshfileName;
		}
		public bool execute(progressCallback cb, System.Threading.CancellationToken token)
		{
			cb.Invoke(-1, "MeshFiltering");
			Directory.CreateDirectory(MeshFilteringFolder);
			var p = new EProcess();
			try
			{
				var args = "-v debug";
				args += " --inputMesh " + cmdUtils.quotated(inputMeshFileName);
				args += " --outputMesh " + cmdUtils.quotated(outputMeshFileName);
				cmdUtils.GetPlatform().LogMessage("aliceVision_meshFiltering " + args);
				cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.AliceFolderPath + "\\aliceVision_meshFiltering.exe", args);
				cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken: token, cb: () => {
					cb?.Invoke(-1, "MeshFiltering");
				});

				var r = p.ExitCode == 0;
				cmdUtils.GetPlatform().LogMessage(r ? "MeshFiltering was successful" : "MeshFiltering not properly ended");
				// Always returns true, as DepthMapFiltering does. A failed filter still leads to
				// texturing, which reads the output file.
				return true;
			}
			catch (ThreadAbortException)
			{
				cmdUtils.GetPlatform().LogMessage("DepthMap Filtering was aborted ");
				p.Kill();
			}
			return true;

		}
	}

	/// <summary>
	/// Last step: runs aliceVision_texturing on mesh.obj in MeshFolder and writes into
	/// TexturingFolder. The tool's output is then renamed to the requested final name when that
	/// name differs from its own.
	/// </summary>
	public class Texturing
	{
		public string data_json;
		public string MeshFolder;
		public string TexturingFolder;
		public string meshfileName;

		//tranformtion matrix from n0 to 0
		public EMatrix H_0_n0;

		public Texturing(string data_json, string cache_folder, string MeshFolder, string meshfileName="texturedMesh.obj")
		{
			this.data_json = data_json;
			this.MeshFolder = MeshFolder;
			TexturingFolder = cache_folder + "\\Texturing";
			this.H_0_n0 = AliceJson.Load(data_json).getGlobalTransform();
			// The constructor takes a bare file name, but the field stores the full path. execute
			// compares that path against the default path to decide whether to rename.
			this.meshfileName = TexturingFolder + "\\" + meshfileName;
		}
		public bool execute(Alvetro.Common.MGeometry.progressCallback cb, System.Threading.CancellationToken token)
		{
			Directory.CreateDirectory(TexturingFolder);
			var p = new EProcess();
			try
			{
				var args = "-v info";
				args += " -i " + cmdUtils.quotated(data_json);
				// The same mesh file is both the mesh to texture and the reference mesh.
				args += " --inputMesh " + cmdUtils.quotated(MeshFolder+  "\\mesh.obj");
				args += " --output " + cmdUtils.quotated(TexturingFolder);
				args += " --inputRefMesh "+ cmdUtils.quotated(MeshFolder + "\\mesh.obj");
				args += " --colorMappingFileType png";
				args += " --heightFileType png";
				args += " --normalFileType png";
				args += " --displacementMappingFileType png";
				cmdUtils.GetPlatform().LogMessage("aliceVision_texturing " + args);
				cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.AliceFolderPath + "\\aliceVision_texturing.exe", args);
				cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken: token, cb: () => {
					cb?.Invoke(-1, "Texturing");
				});

				var r = p.ExitCode == 0;
				cmdUtils.GetPlatform().LogMessage(r ? "Texturing was successful" : "Texturing not properly ended");
				// A nonzero exit code skips the rename and falls through to return false.
				if (p.ExitCode == 0)
				{
					try
					{
						// The tool always writes texturedMesh.obj. The file is renamed and the
						// transform added only when a different final name was asked for. With the
						// default name the file is returned unchanged, without the transform.
						if (this.meshfileName != TexturingFolder + "\\" + "texturedMesh.obj") {
							// File.Move throws if the target file already exists, for example from
							// an earlier run. The catch below turns that into a false result.
							File.Move(TexturingFolder + "\\" + "texturedMesh.obj", this.meshfileName);
							Utils.addPositionBumper(this.meshfileName, this.H_0_n0);
						}
						return true;
					}
					catch (Exception e)
					{
						// Any failure from the move or from addPositionBumper ends here, and the
						// method falls through to return false.
						var s = e.Message;
					}
				}
			}
			catch (ThreadAbortException)
			{
				cmdUtils.GetPlatform().LogMessage("Texturing was aborted ");
				p.Kill();
			}
			return false;
		}
	}



	/// <summary>
	/// Builds the six steps in constructor order and exposes the dense point cloud path and the
	/// final textured model path to callers.
	/// </summary>
	public class DefaultMeshroomGraph
    {
        public string data_json;
        public string cache_folder;
        PrepareDenseScene prepareDenseScene;
        public DepthMapEstimation nodeDepthMapEstimation;
        DepthMapFiltering depthMapFiltering;
		Meshing meshing;
		MeshFiltering meshFiltering;
		Texturing texturing;
        public string densePointCloudFile;
        public string texturedModel;

        public int numImages;
        public DefaultMeshroomGraph(string data_json, string cache_folder, string final_mesh_name)
        {
			// The pose count from data_json is the denominator for progress in every per-image
			// step.
			numImages = Utils.GetPoseNumber(data_json);
			this.prepareDenseScene		= new PrepareDenseScene(data_json, cache_folder, numImages);
            // Order matters here: each constructor reads a folder field of an object built on an
            // earlier line.
            this.nodeDepthMapEstimation = new DepthMapEstimation(data_json, cache_folder, this.prepareDenseScene.DenseFolder, this.numImages);
			this.depthMapFiltering		= new DepthMapFiltering(data_json, cache_folder, this.nodeDepthMapEstimation.DepthFolder, this.numImages);
			this.meshing				= new Meshing(data_json, cache_folder, this.nodeDepthMapEstimation.DepthFolder, this.depthMapFiltering.FilterFolder);
			this.meshFiltering			= new MeshFiltering(cache_folder, this.meshing.MeshFolder, "mesh.obj");
			// Texturing receives MeshFilteringFolder, so the filtered mesh is the one textured.
			// Its constructor also loads data_json.
			this.texturing				= new Texturing(data_json, cache_folder, this.meshFiltering.MeshFilteringFolder, final_mesh_name);
			this.densePointCloudFile	= this.meshing.DensePointCloudFile;
			// This is the path Texturing will write to, and the file exists only after a
			// successful execute.
			this.texturedModel			= this.texturing.meshfileName;
			
			this.cache_folder = cache_folder;
            this.data_json = data_json;
        }

        /// <summary>
        /// The steps run in a fixed order. Each one reads the folder written by the step before it,
        /// and the chain stops at the first step that returns false.
        /// </summary>
        public bool execute(progressCallback cb, System.Threading.CancellationToken token)
        {
            Directory.CreateDirectory(cache_folder);
            // DepthMapFiltering and MeshFiltering always return true, so only PrepareDenseScene,
            // DepthMapEstimation, Meshing or Texturing can stop this chain.
            var r = true;
            if (r)
            {
                r = prepareDenseScene.execute(cb, token);
            }
            if (r)
            {
                r = nodeDepthMapEstimation.execute(cb, token);
            }
            if (r)
            {
                r = depthMapFiltering.execute(cb, token);
            }
            if (r)
            {
                r = meshing.execute(cb, token);
            }
            if (r)
            {
                r = meshFiltering.execute(cb, token);
            }
            if (r)
            {
                r = texturing.execute(cb, token);
            }
            cmdUtils.GetPlatform().LogMessage(r ? "DefaultMeshroomGraph has finished" : "DefaultMeshroomGraph has failed");
            return r;
        }
    }

	/// <summary>
	/// Shorter chain: meshing from data_json without depth maps, then texturing of the unfiltered
	/// mesh.
	/// </summary>
	public class SparsePointCloudMeshing
	{
		Meshing meshing;
		Texturing texturing;

		public string data_json;
		public string cache_folder;

		public string densePointCloudFile;
		public string texturedModel;

		public SparsePointCloudMeshing(string data_json, string cache_folder, string final_mesh_name)
		{
			// Without a depth maps folder, meshing only works from the reconstruction in
			// data_json.
			this.meshing = new Meshing(data_json, cache_folder, null, null);
			// Texturing receives MeshFolder directly, so it reads mesh.obj as meshing wrote it,
			// with no mesh filtering in between.
			this.texturing = new Texturing(data_json, cache_folder, this.meshing.MeshFolder, final_mesh_name);
			this.densePointCloudFile = meshing.DensePointCloudFile;
			this.texturedModel = texturing.meshfileName;

			this.cache_folder = cache_folder;
			this.data_json = data_json;
		}

		public bool execute(progressCallback cb, System.Threading.CancellationToken token)
		{
			// The cache folder is created first; each step then creates its own subfolder under
			// it.
			Directory.CreateDirectory(cache_folder);
			var r = true;
			if (r)
			{
				r = meshing.execute(cb, token);
			}
			if (r)
			{
				r = texturing.execute(cb, token);
			}
			// Texturing is skipped when meshing returns false, and the logged result is the last
			// step's result.
			cmdUtils.GetPlatform().LogMessage(r ? "SparsePointCloudMeshing has finished" : "SparsePointCloudMeshing has failed");
			return r;
		}
	}
}
