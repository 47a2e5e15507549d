/*
 * Copies the keyframe files of the current VSLAM run from its processed folders into Keyframe/left
 * and Keyframe/right, on a background task. CopyKeyframes claims the shared IsCopying flag under
 * copyLock, so a call made while a copy is running does nothing. CopyKeyframeInternal then
 * resolves the run folder, reads LeftKeyframe.txt and RightKeyframe.txt as lists of file names and
 * copies each named file. Errors are reported through ShowError, which moves the message box to
 * the UI thread.
 */
using System.IO;
using Alvetro.Common.Licence.EUtil.UI;
using NaviModel;
using NaviModel.Photogrammetry;

namespace NaviModel.Photogrammetry
{
    static class CopyKeyframeHandler
    {
        static readonly object copyLock = new object();
        public static bool IsCopying = false;

        /// <summary>
        /// The flag is checked and set inside one lock, so two simultaneous callers cannot both
        /// start a copy. The second caller is dropped silently rather than queued.
        /// </summary>
        public static void CopyKeyframes(string outputFolder)
        {
            lock (copyLock)
            {
                if (IsCopying)
                {
                    return;
                }
                IsCopying = true;
            }

            // The copy runs off the calling thread, so this method returns before any file is
            // copied.
            System.Threading.Tasks.Task.Run(() =>
            {
                CopyKeyframeInternal(outputFolder);
            });
        }

        private static void CopyKeyframeInternal(string outputFolder)
        {
            // Every return path below must clear IsCopying, or later copies are refused. An
            // exception from the file operations is reported and the flag is still cleared.
            string currentPath = GetCurrentPath(outputFolder);
            if (currentPath == null)
            {
                lock (copyLock)
                {
                    IsCopying = false;
                }
                return;
            }

            string leftKeyframePath = Path.Combine(currentPath, "LeftKeyframe.txt");
            string rightKeyframePath = Path.Combine(currentPath, "RightKeyframe.txt");
            if (!File.Exists(leftKeyframePath) || !File.Exists(rightKeyframePath))
            {
                ShowError("Could not find keyframe text files.", "Keyframe file not found");
                lock (copyLock)
                {
                    IsCopying = false;
                }
                return;
            }

            try
            {
                string[] leftLines = File.ReadAllLines(leftKeyframePath);
                string[] rightLines = File.ReadAllLines(rightKeyframePath);

                string leftProcessedFolder = GetProcessedFolder(currentPath, "left");
                string rightProcessedFolder = GetProcessedFolder(currentPath, "right");

                string leftKeyframeDir = Path.Combine(currentPath, "left");
                string rightKeyframeDir = Path.Combine(currentPath, "right");

                CreateKeyframeDirectories(leftKeyframeDir, rightKeyframeDir);
                CopyKeyframes(leftLines, leftProcessedFolder, leftKeyframeDir);
                CopyKeyframes(rightLines, rightProcessedFolder, rightKeyframeDir);
            }
            catch (System.Exception ex)
            {
                ShowError(ex.Message, "Cannot copy keyframes");
            }
            finally
            {
                lock (copyLock)
                {
                    IsCopying = false;
                }
            }
        }

        /// <summary>
        /// Shows a message and returns null when no run name is set or the vSLAMCache folder is
        /// missing. For run "run3" and outputFolder "out1" the result is
        /// &lt;project&gt;/vSLAMCache/run3/out1/Keyframe.
        /// </summary>
        private static string GetCurrentPath(string outputFolder)
        {
            string currentRunName = VSLAMManager.CurrentRunName;
            if (currentRunName == string.Empty)
            {
                ShowError("Cannot copy keyframes because VSLAM has not been run yet", "Cannot copy keyframes");
                return null;
            }
            string cachePath = Path.Combine(GlobalSingleton.DataModel.getProjectFolder(), "vSLAMCache");
            if (!Directory.Exists(cachePath))
            {
                ShowError("Cannot copy keyframes because VSLAM has not run yet", "Cannot copy keyframes");
                return null;
            }
            return Path.Combine(cachePath, currentRunName, outputFolder, "Keyframe");
        }

        /// <summary>
        /// Calls from the background copy are re-posted through MF_Invoke, so the message box is
        /// shown on the main form's thread.
        /// </summary>
        private static void ShowError(string text, string caption)
        {
            if (GlobalSingleton.InvokeRequired)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>{
                    ShowError(text, caption);
                }));
                return;
            }
            Alvetro.Utils.EMessageBox.ShowError(text, caption);
        }

        /// <summary>
        /// The ".." steps out of the Keyframe folder, so for .../out1/Keyframe the left files come
        /// from .../out1/processed/left.
        /// </summary>
        private static string GetProcessedFolder(string currentPath, string processedName)
        {
            return Path.Combine(currentPath, "..", "processed", processedName);
        }

        private static void CreateKeyframeDirectories(string leftKeyframeDir, string rightKeyframeDir)
        {
            if (!Directory.Exists(leftKeyframeDir))
            {
                Directory.CreateDirectory(leftKeyframeDir);
            }
            if (!Directory.Exists(rightKeyframeDir))
            {
                Directory.CreateDirectory(rightKeyframeDir);
            }
        }

        /// <summary>
        /// Each line of the keyframe list names a file in processedFolder, which is copied under
        /// the same name. Existing files are overwritten by default, so a rerun or a repeated line
        /// does not fail. The first copy that throws stops the loop and leaves the remaining names
        /// uncopied.
        /// </summary>
        static void CopyKeyframes(string[] lines, string processedFolder, string keyframeDirectory, bool overwrite = true)
        {
            foreach (string fileName in lines)
            {
                File.Copy(Path.Combine(processedFolder, fileName), Path.Combine(keyframeDirectory, fileName), overwrite);
            }
        }
    }
}
