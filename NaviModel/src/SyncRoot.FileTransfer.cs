/*
 * Moves project files between this machine and a master repository reached over plain HTTP at
 * IpAddress and Port, and decides what a supervisor may send back. Downloads stream into a
 * temporary file after checks on the project folder and free disk space; a separate task then
 * swaps the temp file into place, while the shared downloadingFiles set blocks a second download
 * of the same target. Uploads build the same URL shape from a path made relative to ProjectPath.
 * The supervisor upload fetches the master project XML, compares GUIDs and revision numbers with
 * local selectables, lets the user pick, then expands, reorders and de-duplicates the picks before
 * sending each one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
using SelroNor;
using Alvetro.Utils;
using JaldaZa;
using Alvetro.MGeodesy;
using NaviModel.ProjectTree;
using NaviModel.Vehicles;

namespace NaviModel
{
    public partial class SyncRoot : ENMSelectable
    {
        /// <summary>
        /// Keeps any selectable whose getSyncFile result is not null, so an empty sync file name
        /// still counts here, unlike the IsNullOrWhiteSpace checks used further down.
        /// </summary>
        public static List<ENMSelectable> getSelectablesWithSyncFile()
        {
            return GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Where(x => x.getSyncFile() != null).ToList();
        }

        /// <summary>
        /// Returns at once: the download and parsing run on a pool thread, and
        /// CurrentMasterProjectFile is only replaced when that work finishes, so code reading it
        /// right after this call may still see the previous document.
        /// </summary>
        public void GetMasterDocument(object sender, EventArgs eventArgs)
        {
            string ipaddress = IpAddress;
            string portnumber = Port;
            string repositoryAddress = $"http://{ipaddress}:{portnumber}/";

            Task.Factory.StartNew(() =>
            {
                CurrentMasterProjectFile = new XDocument(DownloadMasterProjectFile(repositoryAddress));
            });
        }

        /// <summary>
        /// Returns fullPath relative to workingDirectory with backslashes, or fullPath unchanged
        /// when the two paths differ in their first segment (for example different drive letters)
        /// or when anything throws. Example: working C:\Proj\x and full C:\Data\y.txt split into C,
        /// empty, Proj, x and C, empty, Data, y.txt; two parts are shared, so two ..\ are emitted,
        /// then Data\ and y.txt, giving ..\..\Data\y.txt.
        /// </summary>
        public static string MakeRelativePath(string workingDirectory, string fullPath)
        {
            try
            {
                string result = string.Empty;

                // Fast path for files under the working directory: with C:\Proj and
                // C:\Proj\a\b.txt, plus is 1 to skip the separator, giving a\b.txt; with C:\Proj\
                // as the working directory nothing extra is skipped.
                if (fullPath.StartsWith(workingDirectory))
                {
                    int plus = 0;
                    if (!workingDirectory.EndsWith("\\"))
                        plus = 1;
                    return fullPath.Substring(workingDirectory.Length + plus);
                }

                // Splitting on the drive colon as well as both slash kinds puts the drive letter
                // in the first part, which the next check compares.
                string[] firstPathParts = workingDirectory.Split(':', '\\', '/');
                string[] secondPathParts = fullPath.Split(':', '\\', '/');

                if (firstPathParts.Length == 0 || secondPathParts.Length == 0 ||
                    firstPathParts[0] != secondPathParts[0]) return fullPath;

                //Start from 1 cause we have already compare the first elements
                int commonPath = 1;
                // commonPath stops at the first part that differs, or at the number of
                // working-directory parts when all of them match.
                for (; commonPath < firstPathParts.Length; commonPath++)
                    if (firstPathParts[commonPath] != secondPathParts[commonPath])
                        break;

                // Emits one ..\ for each part of the working directory that is not shared.
                for (int i = 0; i < firstPathParts.Length - commonPath; i++)
                    result += "..\\";

                // Appends each unshared folder part of fullPath with a trailing backslash; the
                // last part, the file name, is added below without one.
                for (int i = commonPath; i < secondPathParts.Length - 1; i++)
                    result = result + secondPathParts[i] + "\\";

                result = result + secondPathParts[secondPathParts.Length - 1];

                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);

                // Logs both inputs with the exception to the console and the crash log, then
                // returns the absolute path so callers still get a usable path.
                ECrashLog.writeLogLine(workingDirectory + "\n" + fullPath + "\n" + e?.ToString());

                return fullPath;
            }
        }

        /// <summary>
        /// Downloads the NaviScan files that the user picks from the master's listing. Each pick
        /// goes through the public DownloadFile, which skips duplicates, so the files land under
        /// ProjectPath\NaviScan. Errors are shown in a message box, not thrown.
        /// </summary>
        private void GetNaviScanFiles()
        {
            try
            {
                string ipAddress = IpAddress;
                string port = Port;
                var repositoryAddress = $"http://{ipAddress}:{port}/";

                List<string> naviscanFiles = DownloadNaviScanFileListing(repositoryAddress);
                if (!naviscanFiles.Any())
                {
                    EMessageBox.ShowWarning("No NaviScan files found", "Download NaviScan Files");
                    return;
                }

                // The picker shows a single column with one row per listed path and returns the
                // indices of the chosen rows.
                var matchedItems = EUtil.listSelectMultiple(new List<string>() { "NaviScan Files" }, naviscanFiles.Select(o => new List<string>() { o }).ToList(), "Download From Master");

                if (matchedItems == null || !matchedItems.Any())
                    return;

                foreach (int m in matchedItems)
                {
                    // Indices at or past the end of the listing are ignored.
                    if (m < naviscanFiles.Count)
                    {
                        // Listing entries are full paths on the master; removing the fixed
                        // data-folder prefix and prepending NaviScan turns
                        // C:\ALVETRO\NaviScan\Data\line1.xtf into NaviScan\line1.xtf.
                        string name = naviscanFiles[m].Replace("C:\\ALVETRO\\NaviScan\\Data\\", "");
                        string relativepath = Path.Combine("NaviScan", name);
                        DownloadFile(relativepath);
                    }
                }
            }
            catch (Exception e)
            {
                EMessageBox.ShowError(e.ToString());
            }
        }

        /// <summary>
        /// Only records the entry while UsesRemoteService is true; otherwise the call does nothing.
        /// </summary>
        public void AddToRefManagerForRemotes(ENMSelectable.RefManager.RefEntry refEntry)
        {
            if (UsesRemoteService())
            {
                refManagerForRemotes.MissingWeakReference.Add(refEntry);
            }
        }

        /// <summary>
        /// Pulls Workspace.zip from the remote service folder, unpacks it into the program-data
        /// workspace folder and offers to switch to it. _LastWorkspaceTime holds the write time of
        /// the last zip that was offered, so the same zip is not offered twice. Any exception is
        /// logged and swallowed.
        /// </summary>
        public void CheckForNewWorkspacesReceived()
        {
            DateTime time;
            try
            {
                var path = GlobalSingleton.DataModel.DataPath;
                path = Path.Combine(path, "workspace");

                var file = Path.Combine(path, @"Workspace.zip");

                // The copy helper takes paths relative to the project folder, so the folder prefix
                // and the leading backslash are removed; with DataPath at <project>\Data this
                // gives Data\workspace\Workspace.zip.
                var relativeFilePath = file.Replace(GlobalSingleton.DataModel.getProjectFolder(), "");
                relativeFilePath = relativeFilePath.TrimStart('\\');
                CopyFilesFromRemoteServiceFolder(new List<string> { relativeFilePath });

                // Without a local workspace folder there is nothing to apply.
                if (!Directory.Exists(path))
                    return;

                time = File.GetLastWriteTime(file);

                // Skips a zip whose write time is less than two seconds newer than the last one
                // offered; an older time gives a negative difference and is skipped as well.
                if ((time - _LastWorkspaceTime).TotalSeconds < 2)
                    return;

                var programDataPath = EUtil.GetProgramDataFolder();
                var defaultWorkspacePath = Path.Combine(programDataPath, "workspace");

                // Temp under DataPath is scratch space for this method only; it is cleared before
                // extraction and deleted again afterwards.
                var tempPath = Path.Combine(GlobalSingleton.DataModel.DataPath, "Temp");

                // ExtractToDirectory throws if a file already exists, so leftovers from an
                // interrupted run are cleared first.
                if (Directory.Exists(tempPath))
                    Directory.Delete(tempPath, true);
                Directory.CreateDirectory(tempPath);

                // Throws when Workspace.zip is missing or unreadable, and the catch below logs it.
                ZipFile.ExtractToDirectory(file, tempPath);

                var files1 = Directory.GetFiles(tempPath, "*.*", SearchOption.AllDirectories);
                foreach (var f in files1)
                {
                    // Removes tempPath and its separator so each extracted file keeps its path
                    // from inside the archive, which is then re-rooted under the default workspace
                    // folder.
                    var matchingPath = f.Substring(tempPath.Length + 1);

                    // Create the path we're going to save to
                    var saveLocation = Path.Combine(defaultWorkspacePath, matchingPath);

                    // Before copying, make sure the directories all exist
                    Directory.CreateDirectory(Path.GetDirectoryName(saveLocation));

                    // copy the file over, overwriting if necessary
                    File.Copy(f, saveLocation, true);
                }

                // Delete the temporary folder now that we're done with it
                Directory.Delete(tempPath, true);

                // Only an archive with files leads to a prompt. Both the timestamp update and the
                // prompt are queued through MF_BeginInvoke, so a check that runs before that
                // callback still sees the old time.
                if (files1.Any())
                {
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                    {
                        _LastWorkspaceTime = time;
                        // Button index 0 is the first label, Yes; on Yes the workspace is switched
                        // and the project saved.
                        if (
                            Alvetro.Utils.EMessageBox.Show("Workspace Found", "Change Workspace?",
                                "Yes|No") == 0 /*Yes*/)
                        {
                            GlobalSingleton.MF.onWorkspace();
                            GlobalSingleton.DataModel.onSaveProject();
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage("Error processing files: " + e.Message);
            }
        }

        /// <summary>
        /// Downloads to a temp file beside the target and returns its path, or an empty string on
        /// failure. It neither moves the file into place nor uses downloadingFiles, so the caller
        /// owns the temp file.
        /// </summary>
        public string DownloadFileAsTemp(string relativepath)
        {
            return DownloadFile(relativepath, IpAddress, Port, ProjectPath);
        }

        /// <summary>
        /// Downloads one project-relative file and moves it into place in the background. The full
        /// target path stays in downloadingFiles from just before the request until
        /// MoveTempTotarget finishes, so repeated calls for that file during this window return at
        /// once.
        /// </summary>
        public void DownloadFile(string relativepath)
        {
            string targetFullpath = Path.Combine(ProjectPath, relativepath);

            //If the file is being downloaded do not start a new download for this file
            if (downloadingFiles.Contains(targetFullpath))
                return;

            // Checked before the key is added, so if this throws nothing is left in
            // downloadingFiles.
            ThrowIfLocal();
            downloadingFiles.Add(targetFullpath);

            string tempTarget = DownloadFile(relativepath, IpAddress, Port, ProjectPath);
            // An empty string is the private overload's failure result; the key is released so a
            // later call can retry.
            if (tempTarget == "")
            {
                downloadingFiles.Remove(targetFullpath);
                return;
            }

            ThrowIfLocal();

            //Here is where the file has been downloaded
            Task.Factory.StartNew(() => MoveTempTotarget(targetFullpath, tempTarget));
        }

        /// <summary>
        /// Replaces any existing target with the downloaded temp file. IO and other exceptions end
        /// the method quietly, and the finally block always releases the target from
        /// downloadingFiles so the file can be requested again.
        /// </summary>
        private void MoveTempTotarget(string targetFullpath, string tempTarget)
        {
            try
            {
                if (File.Exists(targetFullpath))
                    File.Delete(targetFullpath);
                File.Move(tempTarget, targetFullpath);
                if (File.Exists(tempTarget))
                    File.Delete(tempTarget);
            }
            catch (IOException _)
            {
                return;
            }
            catch (Exception _)
            {
                return;
            }
            finally
            {
                downloadingFiles.Remove(targetFullpath);
            }
        }

        /// <summary>
        /// Reads the same Remote filter list that DownloadFile adds to when the server reports a
        /// file as too large.
        /// </summary>
        private IEnumerable<string> BlackListFiles()
        {
            return JaldaZa.FileUtils.ReadFilters("Remote");
        }

        /// <summary>
        /// Fetches repository/relativeFilePath into a temp file beside the target and returns the
        /// temp path. It returns an empty string when the target falls outside projectpath, the
        /// request fails, disk space is short or streaming fails.
        /// </summary>
        private string DownloadFile(string relativeFilePath, string ipaddress, string portnumber, string projectpath)
        {

            string ipAddress = ipaddress;
            string port = portnumber;
            var repositoryAddress = $"http://{ipAddress}:{port}/";

            if (!Directory.Exists(projectpath))
                Directory.CreateDirectory(projectpath);

            string targetFullpath = Path.Combine(projectpath, relativeFilePath);

            // A path that IsInsideFolder places outside projectpath is rejected before any folder
            // or file is created for it.
            if (!IsInsideFolder(projectpath, targetFullpath))
            {
                Log("File outside project folder : " + relativeFilePath);
                return "";
            }

            // The temp name is derived from the final target path; the body is written there
            // first, and the public DownloadFile moves it later.
            string tempTargetFilePath = FileUtils.GetTempName(targetFullpath);

            ThrowIfLocal();

            HttpWebResponse response = null;
            try
            {
                string filename = Path.GetFileName(relativeFilePath);
                if (filename is object)
                {

                    // Removing the file name leaves the folder part with its trailing backslash,
                    // so NaviScan\run1.dat gives NaviScan\; a bare file name gives an empty
                    // string, and the folder combine then yields projectpath itself.
                    string fileDirectory = relativeFilePath.Replace(filename, "");
                    string targetDirectory = Path.Combine(projectpath, fileDirectory);

                    if (!Directory.Exists(targetDirectory))
                        Directory.CreateDirectory(targetDirectory);

                    // Only the file name is URL-encoded. Folder separators are changed from
                    // backslashes to slashes, giving NaviScan/run1.dat, and HttpUtility.UrlEncode
                    // turns spaces in the name into +.
                    string encodedRelativePath = fileDirectory.Replace("\\", "/") + HttpUtility.UrlEncode(filename);

                    var pathToFile = Path.Combine(repositoryAddress + encodedRelativePath);
                    ThrowIfLocal();
                    HttpWebRequest request = WebRequest.Create(pathToFile) as HttpWebRequest;
                    if (request != null)
                    {
                        // Connections are recycled after 10 s of lease or idle time, the request
                        // waits at most 30 s for a response, and no proxy is used.
                        request.ServicePoint.ConnectionLeaseTimeout = 10000;
                        request.ServicePoint.MaxIdleTime = 10000;
                        request.Timeout = 30000;
                        request.Proxy = null;

                        response = (HttpWebResponse)request.GetResponse();
                    }
                }

                // remoteLength stays 0 when the server sends no Content-disposition header, so the
                // space check below then only fails on a drive with no free bytes at all.
                long remoteLength = 0;
                if (!string.IsNullOrEmpty(response?.Headers["Content-disposition"]))
                {
                    // The size is the text after filesize= up to the end of the header, with
                    // quotes removed: attachment; filesize="2048" gives 2048. Without filesize=,
                    // IndexOf returns -1 and parsing starts eight characters in, which usually
                    // fails and ends in the general catch.
                    remoteLength = Convert.ToInt64(response.Headers["Content-disposition"].Substring(response.Headers["Content-disposition"].IndexOf("filesize=", StringComparison.Ordinal) + 9).Replace("\"", ""));
                }

                // check available space
                long freeSpace = GetTotalFreeSpace(projectpath);
                // -1 means no ready drive matched the path root, for example on a network share,
                // and then the check is skipped.
                if (freeSpace >= 0 && freeSpace - remoteLength < 0)
                {
                    throw new ApplicationException("Not enough space available");
                }

                // Falls back to the local current time when no Last-Modified header is present. A
                // header that is present must be in round-trip (o) format and is taken as UTC;
                // otherwise ParseExact throws and the general catch returns an empty string.
                DateTime remoteLastModified = DateTime.Now;
                if (!string.IsNullOrEmpty(response?.Headers["Last-Modified"]))
                {
                    remoteLastModified = DateTime.ParseExact(response.Headers["Last-Modified"], "o",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal);
                }

                ThrowIfLocal();
                // GetResponse handles the rest: it streams the body, closes the response and
                // returns the temp path or an empty string.
                return GetResponse(relativeFilePath, tempTargetFilePath, response, remoteLength, remoteLastModified);
            }
            catch (WebException e)
            {
                // A 404 is only logged; every WebException then deletes the partial temp file and
                // returns an empty string.
                if (e.Status == WebExceptionStatus.ProtocolError && (e.Response != null && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.NotFound))
                {
                    Log("File not found  : " + relativeFilePath);
                }

                // Files the server rejects as too large are added to the Remote filter list, the
                // same list that BlackListFiles reads.
                if (e.Status == WebExceptionStatus.ProtocolError && e.Message.Contains("Request Entity Too Large"))
                {
                    FileUtils.AddFilterToFile(relativeFilePath, "Remote");
                    GlobalSingleton.LogError(relativeFilePath + " is too large for download. Added to filter");
                }

                try
                {
                    File.Delete(tempTargetFilePath);
                }
                catch
                {
                }
                return "";
            }
            catch (RemoteGoneLocalException)
            {
                // ThrowIfLocal runs again here, so the method only returns an empty string when
                // that second check does not throw.
                ThrowIfLocal();
                return "";
            }
            catch (Exception e)
            {
                Log(e + " : " + targetFullpath);
                return "";
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
        }

        /// <summary>
        /// Debug aid that reads the first non-comment line of TimerDelay.txt under common
        /// application data as a delay and sleeps in 50 ms steps. A missing file is created with a
        /// comment line and 0. The loop adds 51 to i on each pass, so 1000 gives 20 sleeps, about
        /// one second. Every error, including a non-numeric line, is swallowed.
        /// </summary>
        private static void SimulateBadNetwork(string relativeFilePath)
        {
            try
            {
                var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "ALVETRO", "Services", "Debug", "TimerDelay.txt");
                if (File.Exists(filename))
                {
                    var dline = File.ReadAllLines(filename).FirstOrDefault(o => !o.StartsWith("#"));
                    if (!string.IsNullOrEmpty(dline))
                    {
                        var x = int.Parse(dline);
                        if (x!=0)
                        {
                            GlobalSingleton.LogMessage("!!!!!!!! Debug Timer is in use!!!!!!!!!!!!!!!!\n");
                            for (int i = 0; i < x; i += 50, i++) // poor connection
                                Thread.Sleep(50);
                        }
                    }
                }
                else
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                        File.WriteAllLines(filename,
                            new List<string>()
                                {
                                    "#The First number on the next line is a delay (ms) to simulate a poor connection",
                                    "0"
                                }
                            );
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the free bytes available on the ready drive whose name matches the path root,
        /// compared case-insensitively, or -1 when no drive matches.
        /// </summary>
        private long GetTotalFreeSpace(string path)
        {
            var driveName = Path.GetPathRoot(path);

            foreach (var drive in DriveInfo.GetDrives()
            )
            {
                if (drive.IsReady && string.Equals(drive.Name, driveName, StringComparison.OrdinalIgnoreCase))
                {
                    return drive.AvailableFreeSpace;
                }
            }
            return -1;
        }

        /// <summary>
        /// Streams the response body into tempTargetFilePath, stamps it with lastWriteTime as UTC
        /// and returns the temp path. Any failure other than RemoteGoneLocalException writes the
        /// progress trail to the crash log, deletes the temp file and returns an empty string; the
        /// response is closed in every case.
        /// </summary>
        private string GetResponse(string relativeFilePath, string tempTargetFilePath, HttpWebResponse response, long fileLength, DateTime lastWriteTime)
        {
            // Records how far setup got (response, then file stream) so that a crash-log entry
            // shows where a download failed.
            StringBuilder fileProgress = new StringBuilder();
            try
            {
                //Progress Event count
                int num = 10;
                // Holds the speed measured at the previous read. num, just above, is the next
                // percentage to report: it starts at 10 and rises by 10 each time a percentage is
                // logged.
                double bytes_per_second = 0;

                //Simulate Poor Connection. Set a break at the line bellow
                SimulateBadNetwork(relativeFilePath);

                using (Stream stream = response.GetResponseStream())
                {
                    fileProgress.Append("Got Responce\n");
                    using (Stream fs = File.OpenWrite(tempTargetFilePath))
                    {
                        fileProgress.Append("Got Stream\n");
                        //The number of reads during which the download speed has been too low
                        int tooLongNotEnoughSpeed = 0;
                        double currentTotalBytesDone = 0;
                        // The read buffer holds 256 * 64 * 1024 = 16,777,216 bytes (16 MiB) and is
                        // allocated once per download.
                        byte[] myBuffer = new byte[256 * 64 * 1024];
                        if (stream != null)
                        {
                            // The first chunk is read before startTime is taken, so the wait for
                            // the first bytes is left out of the speed and timeout figures.
                            int read = stream.Read(myBuffer, 0, myBuffer.Length);
                            DateTime startTime = DateTime.UtcNow;
                            while (read > 0)
                            {
                                // ThrowIfLocal is checked again before each chunk is written, so
                                // anything it throws ends the loop in mid-file.
                                ThrowIfLocal();
                                fs.Write(myBuffer, 0, read);

                                TimeSpan ts = DateTime.UtcNow - startTime;

                                //if the connection took too long then cancel the connection and let the next file download
                                if (ts.Minutes > 30)
                                {
                                    throw new ApplicationException("Download timed out");
                                }

                                read = stream.Read(myBuffer, 0, myBuffer.Length);
                                currentTotalBytesDone += read;

                                // Average speed so far and projected seconds left; for example,
                                // 50,000,000 of 200,000,000 bytes after 100 s gives 500,000 B/s
                                // and 300 s to go.
                                double current_bytes_per_second = currentTotalBytesDone / ts.TotalSeconds;
                                double seconds_to_end = (fileLength - currentTotalBytesDone) / current_bytes_per_second;

                                //time left + time elapsed > allowed time
                                if (seconds_to_end + ts.TotalSeconds > 2400)
                                {
                                    // When elapsed plus projected time passes 2400 s (40 minutes),
                                    // a finite projection adds one to tooLongNotEnoughSpeed, and
                                    // an infinite one (zero speed so far) resets it. More than
                                    // 3000 counted reads throw, which fails the download.
                                    if (!double.IsPositiveInfinity(seconds_to_end))
                                    {
                                        tooLongNotEnoughSpeed++;
                                    }
                                    else
                                    {
                                        tooLongNotEnoughSpeed = 0;
                                    }
                                    if (tooLongNotEnoughSpeed > 3000)
                                    {
                                        Log("Download Failed. File Too Big:\n" + relativeFilePath + " is too Big");
                                        throw new Exception("File too big for connection");
                                    }
                                }
                                else
                                {
                                    tooLongNotEnoughSpeed = 0;
                                }

                                // Any speed-up over the previous read also resets the counter, so
                                // only a steady slowdown past the time limit can fail the
                                // download.
                                if (current_bytes_per_second > bytes_per_second)
                                {
                                    tooLongNotEnoughSpeed = 0;
                                }

                                bytes_per_second = current_bytes_per_second;

                                try
                                {
                                    // percent is compared for equality with num, so a step is only
                                    // logged when a read lands exactly on that rounded value, and
                                    // only for files over 30,000,000 bytes. Example: 10,000,000 of
                                    // 100,000,000 bytes rounds to 10, matches num 10 and is
                                    // logged, and num becomes 20. Errors in this block are
                                    // ignored.
                                    int percent = Convert.ToInt32(Math.Round((double)currentTotalBytesDone / fileLength * 100, 0));
                                    if (percent == num && fileLength > 30000000) //show the progress while downloading
                                    {
                                        num = num + 10;
                                        // The remaining seconds are cut to whole seconds before
                                        // becoming a TimeSpan, and the E.T.A. is the local time
                                        // now plus that span.
                                        TimeSpan timeRemaining = new TimeSpan((long)seconds_to_end * TimeSpan.TicksPerSecond);
                                        string eta = DateTime.Now.Add(timeRemaining).ToString(CultureInfo.InvariantCulture);

                                        // Speed appears in megabytes per second (bytes times
                                        // 0.000001), rounded to two places.
                                        string message = percent + "% : " +
                                                         " Time Left => " + timeRemaining + " E.T.A. => " + eta + " @ " +
                                                         Math.Round(current_bytes_per_second * 0.000001, 2) + "Mb/s : \t" + relativeFilePath;
                                        Log(message);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    // Runs after the file stream has been disposed, so the data flushed on close
                    // cannot change the timestamp afterwards.
                    File.SetLastWriteTimeUtc(tempTargetFilePath, lastWriteTime);
                }

                return tempTargetFilePath;
            }
            catch (RemoteGoneLocalException)
            {
                ThrowIfLocal();
                return "";
            }
            catch (Exception ex)
            {
                // The fileProgress text shows which setup steps were reached before the failure.
                ECrashLog.writeLogLine(fileProgress?.ToString() + "Something went wrong downloading file (relative) : " + relativeFilePath + "\n" + ex?.ToString());
                File.Delete(tempTargetFilePath);
                return "";
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }
        /// <summary>
        /// RemotesSeen maps each remote's address to the time it was last seen; a first sighting is
        /// logged, and every call overwrites the time.
        /// </summary>
        public void AddRemote(IPAddress ip, DateTime utcNow)
        {
            if (!RemotesSeen.ContainsKey(ip))
            {
                GlobalSingleton.LogMessage(string.Format("Received new Remote!, {0}", ip));
            }
            RemotesSeen[ip] = utcNow;
        }

        private void OnClickCheckSupervisorConnection(object sender, EventArgs e)
        {
            CheckSupervisionConnection();
        }

        /// <summary>
        /// Only forwards to the data model's TransmitStartSupervisorMode; the click handler above
        /// calls it.
        /// </summary>
        public void CheckSupervisionConnection()
        {
            GlobalSingleton.DataModel.TransmitStartSupervisorMode();
        }

        /// <summary>
        /// Uploads each file the user selects under DataPath without waiting for the uploads to
        /// finish. A null dialog result is logged as an error through MF_BeginInvoke.
        /// </summary>
        private void SendFilesToMaster()
        {
            var filepaths = EDirectory.OpenFileDialogManySelect("", GlobalSingleton.DataModel.DataPath, "Select Files for Transfer");
            if (filepaths == null)
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("Failed to send files to master because filepaths were empty.");
                })
                );
                return;
            }
            foreach (var filepath in filepaths)
            {
                UploadFileAsync(filepath);
            }
        }

        /// <summary>
        /// Blocking upload of one file. It returns false without sending when IsFileReadyToSend
        /// rejects the file, and also returns false on a WebException whose status is not Success.
        /// On success the file's filter entry is removed; exception types other than WebException
        /// reach the caller.
        /// </summary>
        public bool UploadFile(string filepath)
        {
            if (!IsFileReadyToSend(filepath))
                return false;

            var uri = CreateUriFromFilePath(filepath);

            using (WebClient client = new WebClient())
            {
                try
                {
                    client.UploadFile(uri, filepath);
                    JaldaZa.FileUtils.RemoveFilter(filepath);
                }
                catch (WebException wex)
                {
                    if (wex.Status == WebExceptionStatus.Success)
                        return true;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts an upload and returns true once it is under way. The outcome of the transfer
        /// itself is not observed, and only a WebException thrown while starting gives false.
        /// Unlike UploadFile, it skips the IsFileReadyToSend check and leaves filters alone.
        /// </summary>
        public bool UploadFileAsync(string filepath)
        {
            var uri = CreateUriFromFilePath(filepath);

            using (WebClient client = new WebClient())
            {
                try
                {
                    client.UploadFileAsync(uri, filepath);
                }
                catch (WebException wex)
                {
                    if (wex.Status == WebExceptionStatus.Success)
                        return true;
                    return false;
                }
            }

            return true;
        }

        private Uri CreateUriFromFilePath(string filepath)
        {
            string relativeFilePath = MakeRelativePath(ProjectPath, filepath);

            string filename = Path.GetFileName(filepath);

            string encodedRelativePath = relativeFilePath.Replace(filename, "").Replace("\\", "/") + HttpUtility.UrlEncode(filename);

            var address = "http://" + IpAddress + ":" + Port + "/";
            var pathToFile2 = Path.Combine(address + encodedRelativePath);
            // Path.Combine with a single argument returns it unchanged; the Uri constructor then
            // parses the whole address and throws UriFormatException when it is malformed.
            var uri = new Uri(Path.Combine(pathToFile2));
            return uri;
        }

        /// <summary>
        /// Supervisor-to-master flow: fetch the master project XML, narrow the local selectables to
        /// those that may be sent and differ from master, and let the user choose. The choice is
        /// then expanded, reordered and de-duplicated, each item is sent, and the names that failed
        /// are listed. The warning about an empty candidate list does not stop the flow; the picker
        /// still opens.
        /// </summary>
        public static void OnSupervisorUploadToMaster(Dictionary<string, string> dictionary)
        {
            var currentMasterProjectFile = GetMasterProjectFileFromServer();

            // don't upload if there is no guid updates.
            // don't upload if there is already manager with the same guid. This will destroy the master project.
            FilterManagersThatNoNeedToSyncFromMasterProjectFile(currentMasterProjectFile);

            //Get root selectables that have changed
            var possibleToUploadSelectables = GetSelectablesThatAreDifferentFromMaster(currentMasterProjectFile);

            if (possibleToUploadSelectables.Count == 0)
            {
                EMessageBox.ShowWarning("There is nothing possible to send to the Master", "Supervisor to Master");
            }

            var selectedItemsToUpload =
                GlobalSingleton.DataModel.getSelectablesFromUser<ENMSelectable>("Select Items to Upload To Master", null,
                    null, possibleToUploadSelectables);

            if (selectedItemsToUpload == null || selectedItemsToUpload.Count == 0)
                return;

            List<string> failed = new List<string>();

            // Filter according to hierarchy
            selectedItemsToUpload = FilterAccordingToHierarchy(selectedItemsToUpload);

            // the html connection doesn't create new folders when at least three folders is down, so files in folders with this depth modeldata\vx\<Folder of selectables>
            selectedItemsToUpload = ReorderFor3DModels(selectedItemsToUpload);

            // Filter items that are already contained in a sync file
            selectedItemsToUpload = FilterDuplicates(selectedItemsToUpload);

            // Items are sent one at a time in the final order; a false result adds the item's
            // model name to the failure summary.
            foreach (ENMSelectable selectableToUpdate in selectedItemsToUpload)
            {
                if (!SendENMSelectableToMaster(selectableToUpdate))
                    failed.Add(selectableToUpdate.EModel.Name);
            }

            if (failed.Any())
                EMessageBox.ShowWarning("These items did not transfer to Master", string.Join("\n", failed));
        }

        /// <summary>
        /// 3D items keep their order at the front, while other items fill from the end and so come
        /// out reversed: A, M1, B, M2 becomes M1, M2, B, A. The two counters between them place
        /// every item once, so no slot stays null.
        /// </summary>
        private static List<ENMSelectable> ReorderFor3DModels(List<ENMSelectable> selectedItemsToUpload)
        {
            ENMSelectable[] newOrder = new ENMSelectable[selectedItemsToUpload.Count];
            // 3D Models enters first in the beginning of the array
            int firsti = 0;
            // while other items enters last in the end of the array, from last to first
            int lasti = selectedItemsToUpload.Count - 1;
            for (int i = 0; i < selectedItemsToUpload.Count; i++)
            {
                var item = selectedItemsToUpload[i];
                if (item is NM3DObject || item is E3DModelManager)
                {
                    newOrder[firsti] = item;
                    firsti++;
                }
                else
                {
                    newOrder[lasti] = item;
                    lasti--;
                }
            }

            // 3D Models are first then other items
            return newOrder.ToList();
        }

        private static List<ENMSelectable> GetSelectablesThatAreDifferentFromMaster(XDocument currentMasterProjectFile)
        {
            // Filter out items we can not send
            var weCanSend = FilterDownToTheOnesWeCanSend(GlobalSingleton.DataModel.getSelectables<ENMSelectable>());

            //Get root selectables that have changed
            var possibleToUploadSelectables =
                FilterDownToTheOnesDifferFromMaster(weCanSend, currentMasterProjectFile);

            return possibleToUploadSelectables;
        }

        private static List<ENMSelectable> FilterDuplicates(List<ENMSelectable> selectedItemsToUpload)
        {
            // Count is re-read on each pass because RemoveAll can shrink the list; the current
            // item is kept and its index is found again after removals.
            for (var i = 0; i < selectedItemsToUpload.Count; i++)
            {
                var current = selectedItemsToUpload[i];
                var syncFile = current.getSyncFile();
                // Only items with a sync file remove others. Every GUID and Object3D value in that
                // XML names an item the file already carries, so any other selected item with that
                // GUID string is dropped. A file that ReadXMLFile returns as null leaves the list
                // unchanged.
                if (!string.IsNullOrWhiteSpace(syncFile))
                {
                    var xmlFile = ReadXMLFile(syncFile);
                    if (xmlFile is null) continue;
                    var xGuids = xmlFile.Descendants("GUID")?.ToList();
                    var xObject3D = xmlFile.Descendants("Object3D")?.ToList();
                    xGuids?.AddRange(xObject3D);
                    if (xGuids is object)
                        foreach (var ele in xGuids)
                        {
                            selectedItemsToUpload.RemoveAll(x => x != current && x.GUID.ToString() == ele.Value);
                        }
                    i = selectedItemsToUpload.IndexOf(current);
                }
            }

            return selectedItemsToUpload;
        }


        /// <summary>
        /// Builds the upload list from the user's picks. Each pick whose parent is not already
        /// listed adds itself and its descendants, depth first; a pick whose parent is already
        /// listed is skipped and relies on the parent's walk, which stops at items with a sync
        /// file.
        /// </summary>
        private static List<ENMSelectable> FilterAccordingToHierarchy(List<ENMSelectable> selectables)
        {

            List<ENMSelectable> filtered = new List<ENMSelectable>();

            foreach (ENMSelectable sel in selectables)
            {
                if (sel.m_Parent == null || !filtered.Contains(sel.m_Parent))
                {
                    InsertSelectablesAndTheirChildren(sel, filtered);
                }
            }

            return filtered;
        }
        /// <summary>
        /// Keeps only the topmost picks: any item whose direct parent is also in the list is
        /// removed, so P plus its child C reduces to P. Only direct parents are checked, so a
        /// grandchild whose own parent was not picked stays.
        /// </summary>
        private static List<ENMSelectable> FilterAccordingToHierarchyForDeletion(List<ENMSelectable> selectables)
        {
            List<ENMSelectable> filtered = new List<ENMSelectable>();
            foreach (ENMSelectable sel in selectables)
            {
                filtered.Add(sel);
            }
            foreach (ENMSelectable sel in selectables)
            {
                if ((sel.m_Parent as ENMSelectable) != null && filtered.Contains(sel.m_Parent as ENMSelectable))
                {
                    filtered.Remove(sel);
                }
            }

            return filtered;
        }

        /// <summary>
        /// Adds sel once if it is syncable, then visits its children unless sel has a non-blank
        /// sync file, in which case sel stands for its whole subtree. An item that is not syncable
        /// is left out, but its children are still visited.
        /// </summary>
        private static void InsertSelectablesAndTheirChildren(ENMSelectable sel, List<ENMSelectable> filtered)
        {
            if (!filtered.Contains(sel) && isSyncableObject(sel))
            {
                filtered.Add(sel);
            }

            if (!string.IsNullOrWhiteSpace(sel.getSyncFile()))
                return;

            foreach (var child in sel.m_Children)
            {
                InsertSelectablesAndTheirChildren((ENMSelectable)child, filtered);
            }
        }

        /// <summary>
        /// Looks up each selectable's GUID in the master XML to decide what to offer. A GUID found
        /// there is offered when the RevisionNumber beside it differs from the local one; a missing
        /// or unparsable number counts as 0, so master 3 against local 4 is offered. A GUID missing
        /// from master offers either the item or its parent, depending on where the parent sits in
        /// master.
        /// </summary>
        private static List<ENMSelectable> FilterDownToTheOnesDifferFromMaster(List<ENMSelectable> selectables, XDocument currentMasterProjectFile)
        {
            List<ENMSelectable> possible = new List<ENMSelectable>();
            foreach (ENMSelectable sel in selectables)
            {
                var guid = sel.GUID;
                var existingXElement = currentMasterProjectFile?.Descendants("GUID")
                    ?.Where(x => x.Value == guid.ToString())?.FirstOrDefault();
                if (existingXElement == null)
                {
                    ENMSelectable parentSel = sel.m_Parent as ENMSelectable;
                    // New children of these container types are not offered from here.
                    if (!(parentSel is NaviPacConnectionNode) && !(parentSel is VehicleManager) && !(parentSel is EUSensor) && !(parentSel is SurveysManager))
                    {
                        if (parentSel is EProject)
                        {
                            //If the parent is a project then it is a Project that does not exist in master
                            if (!possible.Contains(sel))
                            {
                                possible.Add(sel);
                            }
                        }
                        else if (parentSel != null)
                        {
                            // The parent GUID element's own parent is the parent's whole XML
                            // entry. When the parent is absent from master, the parent is offered
                            // in place of the child.
                            var parentXelem = currentMasterProjectFile?.Descendants("GUID")?.Where(x => x.Value == parentSel.GUID.ToString())
                                ?.FirstOrDefault()?.Parent;
                            if (parentXelem == null)
                            {
                                if (!possible.Contains(parentSel))
                                {
                                    possible.Add(parentSel);
                                }
                            }
                            else
                            {
                                // A non-empty path list means the parent's entry points at files,
                                // and CheckExternalReferences fills problems with GUID elements
                                // from them. If the child's GUID is not among those elements, the
                                // parent is offered so that the child goes up with it.
                                var possiblePaths = GetPossibleRelativePathForAFile(parentXelem);
                                if (possiblePaths.Count > 0)
                                {
                                    //parent hash is not even in the xml file. or some of the guids for the parent has changed.
                                    ConcurrentBag<XElement> problems = new ConcurrentBag<XElement>();
                                    CheckExternalReferences(possiblePaths, problems);
                                    if (problems.FirstOrDefault(x => x.Value == sel.GUID.ToString()) == null)
                                    {
                                        if (!possible.Contains(parentSel))
                                        {
                                            possible.Add(parentSel);
                                        }
                                    }

                                    foreach (var prblm in problems)
                                    {
                                        if (prblm.Value == guid.ToString())
                                        {
                                            var hasParsed = int.TryParse((string)prblm.Parent?.Element("RevisionNumber"), out int othernumber);
                                            if (!hasParsed)
                                                othernumber = 0;
                                            // A child listed in those files is sent through its
                                            // parent when its local revision is 0 or differs from
                                            // the revision in the file, where a missing number
                                            // counts as 0.
                                            if (sel.RevisionNumber == 0 || othernumber != sel.RevisionNumber)
                                            {
                                                if (!possible.Contains(parentSel))
                                                {
                                                    possible.Add(parentSel);
                                                }
                                            }
                                        }
                                    }


                                }
                                else
                                {
                                    //If the item is not a child of a selectable that comes from sync file
                                    if (!possible.Contains(sel))
                                    {
                                        possible.Add(sel);
                                    }
                                }
                            }
                        }
                    }
                    // Items absent from master never reach the revision comparison below.
                    continue;
                }
                var hasParsed2 =
                    int.TryParse((string)existingXElement.Parent?.Element("RevisionNumber"), out int revisionNumber);
                if (!hasParsed2)
                    revisionNumber = 0;
                if (revisionNumber != sel.RevisionNumber)
                {
                    if (!possible.Contains(sel))
                    {
                        possible.Add(sel);
                    }
                }
            }
            return possible;
        }

        /// <summary>
        /// Static counterpart of GetMasterDocument: it logs the address, downloads synchronously on
        /// the calling thread and returns a new XDocument wrapping the result.
        /// </summary>
        public static XDocument GetMasterProjectFileFromServer()
        {
            string ipAddress = IpAddress;
            string port = Port;
            var address = "http://" + ipAddress + ":" + port + "/";
            GlobalSingleton.LogMessage("Fetching Master Project From : " + address);
            return new XDocument(DownloadMasterProjectFile(address));
        }

        /// <summary>
        /// Keeps a selectable only when its highest-level parent exists and is not a
        /// SurveysManager, and when both the item and that parent are syncable; a null top parent
        /// drops the item.
        /// </summary>
        private static List<ENMSelectable> FilterDownToTheOnesWeCanSend(List<ENMSelectable> selectables)
        {
            List<ENMSelectable> canSend = new List<ENMSelectable>();
            foreach (ENMSelectable sel in selectables)
            {
                var parent = GetHighestLevelParent(sel);
                if (!(parent is SurveysManager) && parent != null)
                {
                    if (isSyncableObject(parent) && isSyncableObject(sel))
                    {
                        canSend.Add(sel);
                    }
                }
            }

            return canSend;
        }
    }
}
