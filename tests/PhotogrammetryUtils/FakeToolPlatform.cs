/*
 * Stands in for the execution platform so tests can run the pipelines without their external
 * tools. Install registers an instance globally and points the tool folders at dummy names. From
 * then on, every process the code starts is matched by executable file name against Tools. A
 * matching delegate may write the tool's output files and returns a shell command whose exit code
 * becomes the tool's, and unmatched tools run "exit 0". Calls and Log record what the code
 * requested and logged; both are locked, so worker threads can append at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Alvetro.Utils;
using PhotogrammetryUtils;

namespace Tests.PhotogrammetryUtilsPart
{
    /// <summary>
    /// The host platform the program installs (cmdUtils.SetPlatform), here with the external tools
    /// played by the test: each tool's work writes its output files and gives the shell command the
    /// started process runs (its exit code is the tool's).
    /// </summary>
    class FakeToolPlatform : ExecutionPlatform
    {
        /// <summary>
        /// Each entry is the executable's file name, a space, then the argument string, in the
        /// order the processes were set up.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public readonly List<string> Log = new List<string>();
        public readonly Dictionary<string, Func<string, string>> Tools = new Dictionary<string, Func<string, string>>();

        /// <summary>
        /// Static settings are overwritten on every call, so each test gets its own platform with
        /// an empty Tools table.
        /// </summary>
        public static FakeToolPlatform Install()
        {
            var platform = new FakeToolPlatform();
            cmdUtils.SetPlatform(platform);
            // Relative folder names are enough, because only the file name of an executable path
            // is ever used below.
            InstallationManager.AliceFolderPath = "alice";
            InstallationManager.SLAMFolderPath = "slam";
            return platform;
        }

        public void SetupAndRunProcess(EProcess p, string exeFullPath, string args)
        {
            // Only the text after the last backslash is kept, so "alice\aliceVision_meshing.exe"
            // keys as "aliceVision_meshing.exe". A path without a backslash keeps all its text,
            // since LastIndexOf gives -1 and the substring starts at 0.
            string tool = exeFullPath.Substring(exeFullPath.LastIndexOf('\\') + 1);
            lock (Calls) Calls.Add(tool + " " + args);
            // The delegate runs here, before the process starts, so any files it writes already
            // exist when the caller sees the tool finish.
            string command = Tools.TryGetValue(tool, out var work) ? work(args) : "exit 0";
            p.StartInfo.FileName = "/bin/sh";
            // The command is wrapped in double quotes for sh -c, so a delegate's command must not
            // contain double quotes itself.
            p.StartInfo.Arguments = "-c \"" + command + "\"";
            p.StartInfo.UseShellExecute = false;
            p.Start();
        }

        public void MonitorProcess(EProcess p, ref bool processStatus, Action loopAction)
        {
            while (!p.WaitForExit(10)) loopAction();
        }

        public void MonitorProcess(EProcess p, CancellationToken cancellationToken, Action cb)
        {
            bool killed = false;
            // Polls every 10 ms and calls the callback on each round.
            while (!p.WaitForExit(10))
            {
                cb();
                // The killed flag sends the kill only once, even while the token stays cancelled
                // and the process winds down.
                if (cancellationToken.IsCancellationRequested && !killed)
                {
                    killed = true;
                    p.Kill();
                }
            }
            // The final wait without a timeout lets the process finish exiting before the method
            // returns.
            p.WaitForExit();
        }

        public void LogMessage(string info)
        {
            lock (Log) Log.Add(info);
        }

        public static string NewFolder()
        {
            // A GUID in the name keeps the folders of separate tests apart.
            string dir = Path.Combine(Path.GetTempPath(), "photo_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>An sfm file with one view per image and the given H_0_n0.</summary>
        public static void WriteSfm(string file, double[] H, params string[] images)
        {
            var views = new List<string>();
            var poses = new List<string>();
            for (int i = 0; i < images.Length; i++)
            {
                // Views and poses get matching ids starting at 1, and each pose is written
                // unlocked as the string "0".
                views.Add("{\"viewId\": \"" + (i + 1) + "\", \"poseId\": \"" + (i + 1) + "\", \"path\": \"" + images[i] + "\"}");
                poses.Add("{\"poseId\": \"" + (i + 1) + "\", \"pose\": {\"locked\": \"0\"}}");
            }
            // H_0_n0 is left out when H is null; otherwise its 16 values are written as one flat
            // array.
            File.WriteAllText(file, "{\"version\": [\"1\", \"0\", \"0\"], \"views\": [" + string.Join(",", views) + "], \"poses\": ["
                + string.Join(",", poses) + "]" + (H == null ? "" : ", \"H_0_n0\": [" + string.Join(",", H) + "]") + "}");
        }
    }
}
