/*
 * Runs external reconstruction steps as child processes and streams result files in fixed-size
 * pieces. The SLAM step runs over the input files and writes into the cache folder. The Poisson
 * step turns a point cloud into a mesh in a Meshing subfolder, and the combined step runs meshing
 * and then texturing on that folder. Each step builds a quoted command line, logs it, runs the
 * process through the platform with the cancellation token, and counts a zero exit code as
 * success. The stream handler splits one file into 4,000,000-byte pieces, either as a sequence or
 * by 1-based piece index.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.IO;
using Newtonsoft.Json;
using PhotogrammetryUtils.NodeAliceVision;

namespace PhotogrammetryUtils {
    /// <summary>
    /// Wraps one run of the vslam_m executable over the given input files, with output sent to
    /// cache_folder.
    /// </summary>
    public class AlvetroSlam
    {
        public List<string> input_files;
        string data_json;
        public string cache_folder;

        public AlvetroSlam(List<string> input_files, string cache_folder)
        {
            this.input_files = input_files;
            this.data_json = cache_folder + "\\data.sfm";
            this.cache_folder = cache_folder;
        }

        /// <summary>
        /// Returns true only when the process exit code is 0; progress is reported with fraction
        /// -1, and the monitoring callback re-sends the same message.
        /// </summary>
        public bool execute(progressCallback cb, System.Threading.CancellationToken token)
        {
            cb.Invoke(-1, "Estimating camera positions");
            var p = new Alvetro.Utils.EProcess();
            try
            {
                var args = "-v debug";
                args += " --stderrthreshold=2";
                // Output goes to the cache folder, and each input file becomes its own -I
                // argument, so inputs a and b give -I a -I b.
                args += " -O " + cmdUtils.quotated(cache_folder);

                foreach (var i_f in input_files)
                {
                    args += " -I " + cmdUtils.quotated(i_f);
                }

                cmdUtils.GetPlatform().LogMessage("vslam_m " + args);
                cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.SLAMFolderPath + "\\vslam_m.exe",args);
                cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken:token, cb: () => {
                    cb.Invoke(-1, "Estimating camera positions");
                });
                var r = p.ExitCode == 0;
                cmdUtils.GetPlatform().LogMessage(r ? "SLAM process was successful" : "SLAM process not properly ended");
                return p.ExitCode == 0;
            }
            catch (ThreadAbortException)
            {
                cmdUtils.GetPlatform().LogMessage("Slam was aborted ");
                // The child process is killed so it does not outlive the aborted step, then
                // control falls through to return false.
                p.Kill();
            }
            return false;
        }
    }

	/// <summary>
	/// Runs Poisson.exe on the point cloud file and writes mesh.obj into the Meshing subfolder of
	/// the cache folder.
	/// </summary>
	public class PossionMeshing
	{
		string data_pcd;
		public string MeshFolder;
		
		public PossionMeshing(string data_pcd, string cache_folder)
		{
			this.data_pcd = data_pcd;
			MeshFolder = cache_folder + "\\Meshing";
		}

        public bool execute(progressCallback cb, System.Threading.CancellationToken token)
        {
            cb.Invoke(-1, "Meshing Poisson");
            // The output folder must exist before Poisson.exe writes mesh.obj into it.
            Directory.CreateDirectory(MeshFolder);
            var p = new Alvetro.Utils.EProcess();
            try
            {
                var args = " -I " + cmdUtils.quotated(data_pcd);
                args += " -O " + cmdUtils.quotated(MeshFolder + "\\mesh.obj");
                args += " -d 8";
                cmdUtils.GetPlatform().LogMessage("Poisson.exe "+ args);
                cmdUtils.GetPlatform().SetupAndRunProcess(p, InstallationManager.AliceFolderPath + "\\Poisson.exe", args);
                // The empty callback means no progress messages are sent while Poisson.exe runs.
                cmdUtils.GetPlatform().MonitorProcess(p, cancellationToken:token, cb: () => {
                });
                return p.ExitCode == 0;
            }
            catch (ThreadAbortException)
            {
                cmdUtils.GetPlatform().LogMessage("Filtering was aborted ");
                p.Kill();
            }
            return false;
        }
	}

	/// <summary>
	/// Chains PossionMeshing and Texturing; texturing is given the folder that meshing writes to,
	/// so meshing must run first.
	/// </summary>
	public class PossionMeshingTexturing
	{
		PossionMeshing meshing;
		Texturing texturing;
		
		public string data_json;
		public string cache_folder;
		
		public string densePointCloudFile;
		public string texturedModel;

		public PossionMeshingTexturing(string data_json, string cache_folder, string data_pcd, string final_mesh_name)
		{
			this.meshing = new PossionMeshing(data_pcd,cache_folder);
			this.texturing=new Texturing(data_json, cache_folder, meshing.MeshFolder, final_mesh_name);
			this.densePointCloudFile	= data_pcd;
			// The final model path comes from the texturing step, so callers can find the output
			// without knowing the folder layout.
			this.texturedModel		= texturing.meshfileName;

			this.cache_folder = cache_folder;
			this.data_json = data_json;
		}

		public bool execute(progressCallback cb, System.Threading.CancellationToken token)
		{
			Directory.CreateDirectory(cache_folder);
			var ok = true;
			// Each step runs only if the previous one succeeded, so a meshing failure skips
			// texturing and returns false.
			if (ok)
			{
				ok = meshing.execute(cb, token);
			}
			if (ok)
			{
				ok = texturing.execute(cb, token);
			}
			return ok;
		}
	}

	public class PhotogrammetryStreamHandler
	{
		/// <summary>
		/// Piece size in bytes; the piece count and GetChunk offsets both derive from it, so
		/// changing it moves every piece boundary.
		/// </summary>
		const int chunkLength = 4000000;
		public static int GetMaximumMessageLength => chunkLength;

		string fullPath = "";

		public PhotogrammetryStreamHandler(string fullPath)
		{
			this.fullPath = fullPath;
		}


		/// <summary>
		/// Full pieces yield the same reused buffer, so a consumer must use or copy each piece
		/// before asking for the next; only the last short piece is copied into a new array of
		/// exact length.
		/// </summary>
		public IEnumerable<byte[]> GetChunks()
		{
			if (string.IsNullOrWhiteSpace(fullPath))
			{
				yield break; // No work to do
			}

			using (var fs = File.OpenRead(fullPath))
			{
				byte[] buf = new byte[chunkLength];
				int c;
				while ((c = fs.Read(buf, 0, buf.Length)) > 0)
				{
					// If we are at the end, don't send unread portions
					if (c < buf.Length)
					{
						var trunc = new byte[c];
						Array.Copy(buf, trunc, c);
						yield return trunc;
					}
					else
						yield return buf;
				}
			}
		}

		/// <summary>
		/// Pieces count from 1: piece 3 starts at 8,000,000, and for a 9,000,000-byte file only the
		/// remaining 1,000,000 bytes are returned. Piece 0 or an empty path gives an empty array,
		/// and any exception gives null.
		/// </summary>
		public byte[] GetChunk(int piece)
		{
			if (string.IsNullOrWhiteSpace(fullPath) || piece == 0)
			{
				return new byte[0]; // No work to do
			}

			  try
			  {
				byte[] buf;

				using (var fs = File.OpenRead(fullPath))
				{
					fs.Position = ((long)(piece - 1) * (long)chunkLength);
					long currentPosition = fs.Length - fs.Position;

					if (currentPosition >= chunkLength)
						buf = new byte[chunkLength];
					else
						buf = new byte[Math.Abs(currentPosition)];

					fs.Read(buf, 0, buf.Length);
			   }

				return buf;
			  } catch(Exception e)
			  {
				e.ToString();
				return null;
			  }
		}

		/// <summary>
		/// Rounds up length over piece size: a 9,000,000-byte file gives 2.25, so 3 pieces,
		/// matching the indices 1 to 3 that GetChunk accepts.
		/// </summary>
		public int GetTheNumberOfPiecesTheFileHasToBeSent()
		{
			FileInfo fileInfo = new FileInfo(fullPath);
			return (int)Math.Ceiling((double)fileInfo.Length / GetMaximumMessageLength);
		}

		public string GetName()
		{
			return Path.GetFileNameWithoutExtension(fullPath);
		}

	}

}
