/*
 * Replaces project videos with copies re-encoded to .mpg by ffmpeg.exe from the install folder.
 * The public start methods gather the files of the chosen video forms' types and ask for
 * confirmation where their names say so; button index 0 is "Replace existing file(s)". They pass
 * the list to prebReencodeVideos, which resets the video manager and calls ProgressForm.Start with
 * reencodingAndDelete as the work and videoManagerReset as the second delegate. Each file is
 * encoded in turn, its source is deleted on success, and the video tree is rebuilt from the stored
 * folder list so renamed files reappear under their .mpg names.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.Utils;
using System;
using System.Windows.Forms;
using static NaviModel.VideoWindow;
using NaviModel.ProjectTree;
using System.IO;
using static NaviModel.VideoForm;


namespace NaviModel
{
    public class videoReencoding
    {
        private string msgText = "This action will replace the current file(s) with a re-encoded version. It is highly recommended to make a back-up version of the file(s).";
        private string header = "Re-encoding video...";
        private string buttons = "Replace existing file(s)|Cancel";

        public videoReencoding()
        {

        }

        #region startMethods


        /// <summary>
        /// Only the first button continues; any other choice leaves the files untouched.
        /// </summary>
        public void startReencodeVideosFromAllVideoForms(List<VideoForm> vfList)
        {
            if (EMessageBox.Show(msgText, header, buttons, MessageIcon.Warning) == 0)
            {
                this.startReencodeVideos(vfList);
                return;
            }
        }

        public void startReencodeVideosFromOneVideoForm(VideoForm vf)
        {
            if (EMessageBox.Show(msgText, header, buttons, MessageIcon.Warning) == 0)
            {
                this.startReencodeVideos(vf);
                return;
            }
        }


        /// <summary>
        /// Unlike the other confirming entry points, the video list is gathered before the dialog
        /// is shown.
        /// </summary>
        public void startReencodeVideosWithMessageBox(List<VideoForm> vfList)
        {
            List<Video> videosToPreb = new List<Video>();
            foreach (VideoForm vf in vfList)
            {
                videosToPreb.AddRange(ProjectTree.VideoManager.GetVideosForType(vf.m_sType));
            }
            if (EMessageBox.Show(msgText, header, buttons, MessageIcon.Warning) == 0)
                prebReencodeVideos(videosToPreb);
            return;
        }

        /// <summary>
        /// Runs without asking for confirmation.
        /// </summary>
        public void startReencodeVideos(VideoForm vf)
        {
            prebReencodeVideos(ProjectTree.VideoManager.GetVideosForType(vf.m_sType));
        }

        public void startReencodeVideos(List<VideoForm> vfList)
        {
            List<Video> videosToPreb = new List<Video>();
            foreach (VideoForm vf in vfList)
            {
                videosToPreb.AddRange(ProjectTree.VideoManager.GetVideosForType(vf.m_sType));
            }
            this.prebReencodeVideos(videosToPreb);
        }

        #endregion

        #region helper methods

        /// <summary>
        /// An empty list returns before the manager is reset; the paths are copied into plain
        /// strings before the work starts.
        /// </summary>
        private void prebReencodeVideos(List<Video> videos)
        {
            //preb
            if (!videos.Any())
                return;
            ProjectTree.VideoManager.Reset();

            List<string> fileList = new List<string>();
            foreach (Video v in videos)
            {
                fileList.Add(v.m_sFile);
            }

            ProgressForm.Start("Re-encoding file...", "Re-encoding...", x => reencodingAndDelete(fileList, x), true, () => videoManagerReset(), GlobalSingleton.MF);
        }

        /// <summary>
        /// Rebuilds the video tree from the stored folder list. An entry that is neither an
        /// existing folder nor an existing file is taken to be a file renamed by re-encoding, e.g.
        /// D:\cam\a.avi is looked up as D:\cam\a.mpg. Every rebuilt type node then has its bulb
        /// state set to false.
        /// </summary>
        private void videoManagerReset()
        {
            VideoWindow.Instance.ToggleReencodeWarning(false);

            ProjectTree.VideoManager vm = GlobalSingleton.DataModel.getVideoManager(true);
            vm.ClearChildren();

            for (int i = 0; i < vm.m_vVideoFolders.Count; i++)
            {
                string folderOrFile = vm.m_vVideoFolders[i];
                if (Directory.Exists(folderOrFile))
                {
                    vm.AddVideos(folderOrFile);
                }
                else if (File.Exists(folderOrFile))
                {
                    vm.AddVideos(folderOrFile);
                }
                else//recently added file
                {
                    folderOrFile = Path.ChangeExtension(folderOrFile, ".mpg");
                    vm.AddVideos(folderOrFile);
                }
            }
            foreach (object o in vm.m_Children)
            {
                ((ProjectTree.VideoManager.VideoType)o).setBulbState(false);
            }
        }

        /// <summary>
        /// Attributes are cleared first because File.Delete fails on a read-only file; a missing
        /// file is ignored.
        /// </summary>
        private void deleteVideoFile(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }

        private void reencodingAndDelete(List<string> fileList, ProgressForm.ThreadInfo x)
        {
            int currentFile = 0;

            string ext_mpg = ".mpg";

            foreach (string aFile in fileList)
            {
                currentFile += 1;

                try
                {
                    string fromFile = aFile;
                    // An .mpg input would share its name with the output, so it is moved to the
                    // temp folder and encoded from there, after any leftover copy with the same
                    // name is deleted.
                    if (string.Equals(Path.GetExtension(aFile), ext_mpg, StringComparison.OrdinalIgnoreCase))
                    {

                        fromFile = EUtil.getTempFolder() + "\\" + Path.GetFileName(aFile);
                        deleteVideoFile(fromFile);
                        EFile.Move(aFile, fromFile);
                    }

                    string ffmpeg_path = EUtil.GetInstallFolder() + "\\ffmpeg.exe";
                    // The output keeps the folder and base name with .mpg, e.g. D:\cam\a.avi
                    // encodes to D:\cam\a.mpg.
                    string toFile = Path.GetDirectoryName(aFile) + "\\" + Path.GetFileNameWithoutExtension(aFile);

                    string command = "";
                    command += " -i " + '"' + fromFile + '"';
                    // -q:v 0 asks ffmpeg for its best video quality scale, and -y lets it
                    // overwrite the output without prompting.
                    command += " -q:v 0 ";
                    command += '"' + toFile + ext_mpg + '"';
                    command += " -y";

                    //run this
                    EProcess p = new EProcess();
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.FileName = ffmpeg_path;
                    p.StartInfo.Arguments = command;

                    p.Start();

                    double numfiles = fileList.Count();

                    String dots = ".";
                    double lastTime = DateTime.Now.Second;
                    // Busy-polls while ffmpeg runs; the fraction counts the current file as done,
                    // so file 2 of 4 shows 0.5 for its whole run.
                    while (!p.HasExited)
                    {
                        x.onProgress((double)((double)currentFile) / (double)numfiles, "File: " + currentFile + " of " + fileList.Count() + ": " + Path.GetFileNameWithoutExtension(aFile) + dots);

                        // Seconds are whole numbers, so the check passes whenever the second
                        // changes, including from 59 to 0; the dots cycle ".", "..", "...", ""
                        // about once per second.
                        double currentTime = DateTime.Now.Second;
                        if (Math.Abs(currentTime - lastTime) > 0.2)
                        {
                            lastTime = currentTime;
                            dots += ".";
                        }
                        if (dots.Length > 3)
                            dots = "";
                    }


                    p.WaitForExit();
                    int exitCode = p.ExitCode;
                    p.Close();

                    // On failure an .mpg source is restored: the partial output at its original
                    // path is deleted and the temp copy is moved back before the exception reaches
                    // the catch.
                    if (exitCode != 0)
                    {
                        if (fromFile != aFile)
                        {
                            deleteVideoFile(aFile);
                            EFile.Move(fromFile, aFile);
                        }
                        throw new Exception("Encoder exited with code " + exitCode);
                    }

                    // The source is removed only after the encoder exits successfully. For a
                    // non-.mpg input this deletes the original file.
                    deleteVideoFile(fromFile);
                }
                catch
                {
                    // Any failure, including a failed move, shows this message and ends the batch,
                    // so later files are not processed.
                    EMessageBox.Show("The re-encoding of " + Path.GetFileNameWithoutExtension(aFile) + " went wrong.");
                    return;
                }
            }

        }
        #endregion helper methods
    }
}
