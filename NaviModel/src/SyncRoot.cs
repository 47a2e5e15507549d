/*
 * Keeps a remote copy of the master project in step with the master: it downloads BSON-serialized
 * objects from the master's HTTP repository, and reads the copied master project XML together with
 * its runline (.rlxp) and waypoint (.wp3) files. On each remote pass, DoTheSync builds a
 * GUID-to-parent map from those files and compares it with the map from the previous pass.
 * Vanished or moved items are queued in _pendingRemovals; otherwise a changed file triggers a full
 * resync. Before a resync the root GUID is checked against the master GUID held in memory or
 * persisted on disk, and a changed master is reported by throwing one of two exceptions that
 * SyncMasterProjectFileToTree catches. _previousState, _prevGuidToParentMap and
 * _currGuidToParentMap are shared between passes, and SelectablesDiffer relies on DoTheSync having
 * rebuilt both maps first.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using JaldaZa;
using static JaldaZa.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using NaviSuiteCommunication;
using NaviModel.Properties;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;


namespace NaviModel
{
	public partial class SyncRoot : ENMSelectable
	{
        private static Task syncTask;
        private static CancellationTokenSource cancelToken;

        private int masterProjectFileNotFound;
        private bool standAloneAccepted;
        /// <summary>
        /// Each pair holds an item GUID and the parent GUID it had in the previous pass. DoTheSync
        /// replaces the list when items vanish or move, and RemovePendingSelectables applies it and
        /// then sets it to null.
        /// </summary>
        private List<(string ItemGuid, string ParentGuid)> _pendingRemovals = new();


        public bool SupervisorRequested;
        public static bool IsSupervisingCoverageAssist;

        private const string HMDMASTERHTTPSERVERSERVICE_NAME = "AlvetroMaster";
        private const string HMDREMOTEHTTPCLIENTSERVICE_NAME = "AlvetroRemote";

        private const string REMOTEVEHICLEPROPERTIESFILENAME = "RemoteVehicleSetup";

        private const string DISPLAYSETTINGSFOLDER = "HMD_Display_Settings";
        private const string HMD_DISPLAY_SETTINGS_FILE = "hmd_display_settings.ini";

        private const string FILELISTINGHTTP_KEY = "filelisting.xml";

        public const int NAVIPACHTTPSERVERSERVICE = 31231;
        public const string DefaultDistrubuteFolder = "C:\\ALVETRO\\Distribute";

        /// <summary>
        /// Appends the type name to the repository address, so the address must already end with a
        /// separator. The catch here also covers a malformed URI, because DownloadClass builds its
        /// Uri outside its own try block. On any failure an empty XDocument with no root is
        /// returned.
        /// </summary>
        private static XDocument DownloadMasterProjectFile(string repositoryAddress)
        {
            var fullTargetPath = repositoryAddress + nameof(XMLDataModelObjects.MasterProjectFileObject);
			var fs = new XDocument();
            try
            {
                DownloadClass(fullTargetPath, ref fs);
            }catch(Exception e)
            {
                ECrashLog.writeLogLine(e.ToString());
            }
            return fs;
        }

		 /// <summary>
		 /// The URI is built without a surrounding catch, so a malformed address throws to the
		 /// caller. If the master sends no content or the download fails, the freshly constructed
		 /// listing stays in place and its default fileList is returned. A null deserialization
		 /// result yields null through the ?. operator.
		 /// </summary>
		 private List<string> DownloadNaviScanFileListing(string repositoryAddress)
		{
			var fullTargetPath = repositoryAddress + "NS_FileListing";

			FileUtils.NaviScanFileListing fs = new FileUtils.NaviScanFileListing();
			DownloadClass(fullTargetPath, ref fs);
			return fs?.fileList;

		}

        /// <summary>
        /// Returns the default FileListing instance, not null, when the master answers with no
        /// content or cannot be reached.
        /// </summary>
        private FileListing DownloadFileListing(string path)
        {
            var fs = new FileListing();
            DownloadClass(path, ref fs);
            return fs;
        }

        /// <summary>
        /// The caller's object is passed by ref and is overwritten only when a body is deserialized
        /// successfully. On 204 NoContent or on any caught error, the caller keeps the instance it
        /// passed in.
        /// </summary>
        private static void DownloadClass<T>(string path, ref T fs)
        {
            var request = WebRequest.Create(new Uri(path));
            // Setting the proxy to null sends the request straight to the master and skips any
            // system proxy.
            request.Proxy = null;

            try
            {
                // GetResponse throws WebException both when the server cannot be reached and on
                // error status codes, so both cases end in the outer catch with the "No Master
                // server found" message.
                var response = (HttpWebResponse)request.GetResponse();

                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return;
                }

                // This inner catch logs body or deserialization errors separately from connection
                // errors. After it the response is still closed.
                try
                {
                    using var responseStream = response.GetResponseStream();
                    if (responseStream != null)
                    {

                        using BsonDataReader reader = new BsonDataReader(responseStream);
                        var serializer = new JsonSerializer();
                        fs = serializer.Deserialize<T>(reader);
                    }

                }
                catch (Exception e)
                {
                    ECrashLog.sLogMessage(e.ToString());
                }

                response.Close();

            }
            catch (Exception e)
            {
                GlobalSingleton.LogMessage("No Master server found, Cannot make a download of " + typeof(T).FullName);
                ECrashLog.sLogMessage(e.ToString());
            }

        }

        /// <summary>
        /// Uses the last write time in UTC, formatted with a two-digit year and millisecond
        /// precision under the invariant culture. This makes the text identical on every machine
        /// regardless of locale, so two fingerprints can be compared as strings.
        /// </summary>
        public static string GetFileFingerPrint(string fullpath)
        {
            return File.GetLastWriteTimeUtc(fullpath).ToString("yy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public static bool IsMaster()
        {
            if (HmdStatus == SyncRoot.HMD_Status.Master)
                return true;

            return false;
        }

		private DateTime _LastWorkspaceTime = DateTime.MinValue;

        private static bool isSupervised;

        public static SelroNor.LogWindow logWindow;
        public bool logDiagnostics = false;

        public IPAddress myIP;
        public IPAddress mySupervisorIP;
        public int password;

        private readonly ESerializer _serializerForDistribution;

        /// <summary>
        /// Marks the station stand-alone and appends " Silent" to the model name. StopSilentMode
        /// undoes both steps by removing every occurrence of that suffix. Refresh redraws the node
        /// so the new name shows.
        /// </summary>
        private void StartSilentMode()
        {
            Settings.StandAlone = true;
            EModel.Name += " Silent";
            Refresh(this);
        }

        private void StopSilentMode()
        {
            Settings.StandAlone = false;
            EModel.Name = EModel.Name.Replace(" Silent", "");
            Refresh(this);
        }

        /// <summary>
        /// When this is true, SyncMasterProjectFileToTree returns before doing any sync work.
        /// </summary>
        public static bool IsStandAlone
        {
            get
            {
                return Settings.StandAlone;
            }
        }

        /// <summary>
        /// Each status takes its own action. On a master, after confirmation, delete commands go to
        /// the remotes for every synced object, the master service restarts and the NaviPac node,
        /// if present, resets the remotes' navigation object. On a remote, after confirmation, the
        /// remote restarts its sync with the master. Offline goes offline with no prompt.
        /// </summary>
        private void onResetClick()
        {
            if (HmdStatus == HMD_Status.Master)
            {
                if (EMessageBox.ShowWarning("Try Reinitialise All Remotes", "Master Mode", "OK|Cancel") == (int)EMessageBox.Result.Ok)
                {
                    RemoveAllSyncedObjectsFromRemotes(getParent<EProject>());
                    TryStartMaster();
                    NaviPacConnectionNode navipac = GlobalSingleton.DataModel.getSelectable<NaviPacConnectionNode>();

                    if (navipac == null)
                        return;

                    navipac.ResetRemotesNavigationObject();
                }

                else
                    return;
            }

            else if (HmdStatus == HMD_Status.Remote)
            {
                if (EMessageBox.ShowWarning("Try Resync This Remote with Master", "Remote Mode", "OK|Cancel") == (int)EMessageBox.Result.Ok)
                    TryStartRemote();
            }

            else if (HmdStatus == HMD_Status.Offline)
                GoOffline();
        }

        /// <summary>
        /// Looks only at the direct children of the project and skips the NaviPac connection node.
        /// For each syncable child, it sends a delete to the remotes for every syncable selectable
        /// that getSelectables returns from it.
        /// </summary>
        public static void RemoveAllSyncedObjectsFromRemotes(ENMSelectable project)
        {
            if (project == null)
                return;

            foreach (var child in project?.m_Children)
            {
                var selectable = child as ENMSelectable;

                if (selectable is NaviPacConnectionNode)
                    continue;

                if (isSyncableObject(selectable))
                {
                    var selectables = selectable.getSelectables<ENMSelectable>();

                    foreach (var select in selectables)
                    {
                        var childSelectable = select as ENMSelectable;

                        if (isSyncableObject(childSelectable))
                        {
                            TransmitDeleteObjectOnMaster(childSelectable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current project file, line by line, to the path where remotes expect the
        /// master project, creating that folder first. An existing copy is deleted and then
        /// rewritten. Nothing is written when the target path is null.
        /// </summary>
        private void WriteMasterProjectToProjectFolder()
        {
            var syncPath = Get_RemotesMasterProjectFile_Path();
            if (syncPath == null)
                return;

            var dir = Path.GetDirectoryName(syncPath);
            if (dir != null)
                Directory.CreateDirectory(dir);

            var masterPath = GlobalSingleton.DataModel._ProjectFilePath;

            FileUtils.IsFileReady(masterPath);
            var file = File.ReadAllLines(masterPath);

            FileUtils.IsFileReady(syncPath);
            File.Delete(syncPath);
            File.WriteAllLines(syncPath, file);
        }

        private void OnClickCheckIsSupervisedConnection(object sender, EventArgs e)
        {
            CheckSupervisionConnection();
        }

        /// <summary>
        /// Only a master sends this. The message carries just the object GUID, so each remote must
        /// find the object by GUID.
        /// </summary>
        public static void TransmitDeleteObjectOnRemotes(ENMSelectable enmSelectable)
        {
            if (!IsMaster())
                return;

            var guid = enmSelectable.GUID;

            HK2_Master_DeleteObject deleteObject = new HK2_Master_DeleteObject
            {
                ObjectGuid = guid
            };

            GlobalSingleton.DataModel.SendNaviPacMessage(ref deleteObject, HK_CMD.CMD_HK_MASTER_DELETEOBJECT);
        }

        /// <summary>
        /// Never returns null. On a read or parse error the error is logged on the UI thread, and
        /// an empty XDocument with no Root is returned, so callers must check Root. The message is
        /// captured before the lambda so the queued log call does not hold on to the exception.
        /// </summary>
        private static XDocument GetXDocument(string projectFilepath)
        {
            var projectFileDoc = new XDocument();
            try
            {
                using (var sr = new StreamReader(projectFilepath))
                {
                    projectFileDoc = XDocument.Load(sr);
                }
            }
            catch (Exception e)
            {
                var msg = e.ToString();
                GlobalSingleton.MF_BeginInvoke(() =>
                GlobalSingleton.LogError("Failed to read helmsman master project file for this reason: " + msg));
            }

            return projectFileDoc;
        }

        private static string GetProjectFilepath()
        {
            return Path.Combine(GlobalSingleton.DataModel.getProjectFolder(), "MasterProjectFile", "MasterProjectFile.xml");
        }

        /// <summary>
        /// Returns at once for a null or empty list; otherwise the list is only used as this gate.
        /// The whole ProgramData Workspace folder is zipped into DataPath\Workspace\Workspace.zip,
        /// and the zip's write time is set to the moment the call began. Errors are logged and
        /// never rethrown.
        /// </summary>
        public static void SendToRemotes(List<string> workspaceFiles)
        {
            if (workspaceFiles == null || !workspaceFiles.Any())
                return;

            DateTime dateTime = DateTime.Now;
            var workspace = Path.Combine(EUtil.GetProgramDataFolder(), "Workspace");

            var remoteProj = GlobalSingleton.DataModel.DataPath;

            remoteProj = Path.Combine(remoteProj, "Workspace");
            Directory.CreateDirectory(remoteProj);

            try
            {
                var workspaceZipFile = Path.Combine(remoteProj, "Workspace.zip");
                // ZipFile.CreateFromDirectory throws if the target file already exists, so the old
                // zip must be deleted first.
                if (File.Exists(workspaceZipFile))
                    File.Delete(workspaceZipFile);

                ZipFile.CreateFromDirectory(workspace, workspaceZipFile);

                // Setting LastWriteTime through FileInfo changes the timestamp of the file on
                // disk. Here it is set to the time taken before zipping.
                FileInfo fileInfo = new FileInfo(workspaceZipFile)
                {
                    LastWriteTime = dateTime
                };
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine("Failed to create and send workspace zip file\n" + e.ToString());
            }
        }

        public void WriteInDiagnostics(string message)
        {
            if (logDiagnostics) {
                GlobalSingleton.LogMessage(message + "\n"); 
            }
        }

        /// <summary>
        /// Entry point of a sync pass. It runs only when the station is not stand-alone and is
        /// either a remote, or a supervisor with _allowSupervisorToSync set. The two master-change
        /// exceptions, both thrown from ChangeOfMasterProjectFileCheck, each lead to a leftover
        /// cleanup. Any other error is only logged on the UI thread.
        /// </summary>
        public void SyncMasterProjectFileToTree(Dictionary<string, SelectablesInfo> projectSelectables)
        {
            if (IsStandAlone)
                return;

            if(!IsRemote())
            {
                if (!(IsSupervisor() && _allowSupervisorToSync))
                    return;
            }

            WriteInDiagnostics("Starting a new syncing process");
            try
            {
                DoTheSync(projectSelectables);
            }
            catch (NewMasterProjectFileFoundException2 excp)
            {
                // The master GUID differs from the one persisted on disk, meaning the master
                // changed while this station had no master loaded in memory. After the cleanup,
                // the user is asked on the UI thread whether to start a new project.
                OnChangeOfMasterProjectRemoveLeftovers(excp.newMasterProjectFile, projectSelectables);
                GlobalSingleton.MF_Invoke(() => {
                    if (EMessageBox.ShowWarning("The master Project has been changed, it is recommended to make a new Remote Project, or clear our local toppings, as a file clash can corrupt the synchronization", "Distribution Warning", "Start New Project|Cancel") == (int)EMessageBox.Result.Ok)
                    {
                        GlobalSingleton.MF.onCreateNewProject();                    
                    }
                });
            }
            catch (NewMasterProjectFileFoundException excp)
            {
                // The master GUID differs from the one held in memory. After the cleanup, the
                // thread waits three seconds before the next pass.
                OnChangeOfMasterProjectRemoveLeftovers(excp.newMasterProjectFile, projectSelectables);
                Thread.Sleep(3000);
            }
            catch (Exception ex)
            {
                GlobalSingleton.MF_BeginInvoke(() =>
                    GlobalSingleton.LogError("Synchronization on Remote failed with this error message: " + ex.Message));
            }
        }

        /// <summary>
        /// A one-shot request: the Temp flag is cleared only after GetDetailsFromMaster returns, so
        /// a throw there leaves the flag set and the request is retried on a later pass.
        /// </summary>
        private void SendBroadcastRequestDetailsToMaster()
        {
            if (Temp.getBool("RequestDetailsFromMaster", false))
            {
                WriteInDiagnostics("Get details from master");
                GetDetailsFromMaster();
                Temp.setBool("RequestDetailsFromMaster", false);
            }
        }

        /// <summary>
        /// Pipeline of one remote pass: copy and read the master file, filter it, gather its
        /// external runline and waypoint files, and build GUID-to-parent maps. Deletions and moves
        /// are handled before any content comparison. A full resync runs only when nothing was
        /// removed in this pass.
        /// </summary>
        private void DoTheSync(Dictionary<string, SelectablesInfo> projectSelectables)
        {
            // Received workspaces are checked first, so this happens even when no master project
            // file exists yet.
            CheckForNewWorkspacesReceived();

            var masterpath = Get_RemotesMasterProjectFile_Path();

            if (!File.Exists(masterpath))
            {
                WriteInDiagnostics("master project file is not existing.");
                OnNoMasterProjectFileFound();
                return;
            }
            else
            {
                // copy all files from remotefilesserver to use
                CopyFilesFromRemoteServiceFolder(new List<string> { masterpath.Replace("\\RemoteServiceFiles\\", "").Replace(GlobalSingleton.DataModel.getProjectFolder(), "") });
            }

            // get XDocument from file located in project folder
            var remoteProjectFile = ReadXMLFile(masterpath.Replace("\\RemoteServiceFiles", ""));

            if (remoteProjectFile == null)
                return;

            // The filter changes remoteProjectFile in place. The deep comparison, the external
            // file list and the maps below all see only the managers that are left.
            FilterManagersThatNoNeedToSyncFromMasterProjectFile(remoteProjectFile);

            // When no master is held yet, this is null and the pass goes on. When one is held but
            // has no CHILDREN node, the pass stops.
            var masterManagerElements = GetManagerElements(CurrentMasterProjectFile);
            if (CurrentMasterProjectFile != null && masterManagerElements == null)
                return;

            var remoteManagerElements = GetManagerElements(remoteProjectFile);
            var allExternalFiles = new HashSet<string>();

            if (remoteManagerElements != null)
            {
                foreach (var manager in remoteManagerElements)
                {
                    CollectExternalFilesRecursive(manager, allExternalFiles);
                }
            }

            var projectFolder = GlobalSingleton.DataModel.getProjectFolder();

            var state = new ProjectFileState
            {
                MasterProjectFile = remoteProjectFile
            };

            LoadExternalFiles(allExternalFiles.Where(f => f.EndsWith(".rlxp")), state.RunlineFiles, projectFolder);
            LoadExternalFiles(allExternalFiles.Where(f => f.EndsWith(".wp3")), state.WaypointFiles, projectFolder);

            // Both maps are rebuilt on every pass. SelectablesDiffer reads these fields, so it
            // must run after this point.
            _prevGuidToParentMap = new();
            _currGuidToParentMap = new();

            if (_previousState != null)
                BuildGuidToParentMap(_previousState, _prevGuidToParentMap);

            BuildGuidToParentMap(state, _currGuidToParentMap);

            // If any GUID vanished or changed parent, the pairs are queued and the state is
            // advanced, and the pass ends without a resync. For example, with a previous map
            // {A:P1, B:P1} and a current map {A:P2}, both (A,P1) and (B,P1) are queued. The next
            // pass compares against the new state.
            if (_previousState != null)
            {
                var toRemove = FindDeletedSelectables(_prevGuidToParentMap, _currGuidToParentMap);
                if (toRemove.Count > 0)
                {
                    _pendingRemovals = toRemove;
                    _previousState = state;
                    return;
                }
            }

            _previousState = state;

            // The GUIDs are collected from the manager elements of the master already held in
            // memory, not from the file just read.
            masterElementGuids = new ConcurrentBag<XElement>();
            GetAllCorrectMasterGuids(masterElementGuids, masterManagerElements);

            // A resync runs when no master is held yet, when the new file differs structurally
            // from the held one, or when the selectables differ. If the master GUID changed,
            // ChangeOfMasterProjectFileCheck throws, and CurrentMasterProjectFile is not replaced.
            if (CurrentMasterProjectFile == null || !XNode.DeepEquals(CurrentMasterProjectFile, remoteProjectFile) ||
                    SelectablesDiffer(projectSelectables, masterElementGuids.ToList()))
            {
                ChangeOfMasterProjectFileCheck(remoteProjectFile);

                UpdateMasterProjectFileAndSync(remoteProjectFile, projectSelectables);
            }
        }

        /// <summary>
        /// Takes the first CHILDREN element in document order, normally the root's, and returns its
        /// direct elements. Returns null for a null document or when no CHILDREN element exists.
        /// </summary>
        public static List<XElement> GetManagerElements(XDocument projectFile)
        {
            if (projectFile == null) return null;
            var childrenNode = projectFile.Descendants("CHILDREN")?
                                          .FirstOrDefault();
            if (childrenNode == null) return null;
            return childrenNode.Elements().ToList();
        }

        /// <summary>
        /// For each pair, the parent is found by GUID and the child is then found within that
        /// parent. Pairs where either one cannot be found are skipped. The list is set to null
        /// afterwards, so a second call does nothing until DoTheSync queues new removals.
        /// </summary>
        private void RemovePendingSelectables()
        {
            if (_pendingRemovals == null)
                return;

            foreach (var (guid, parentGuid) in _pendingRemovals)
            {
                var parent = GlobalSingleton.DataModel.GetSelectableByGUID(parentGuid);
                var child = parent?.GetSelectableByGUID(guid);
                if (parent != null && child != null)
                {
                    parent.RemoveChild(child);
                }
            }
            _pendingRemovals = null;
        }

        /// <summary>
        /// The order matters: prevention entries are pruned against the new file before syncing,
        /// and preventUpdateRevision stays true only while SyncProcedure runs. The XDocument copy
        /// constructor makes a deep copy, so later changes to the passed document do not affect the
        /// held master.
        /// </summary>
        private void UpdateMasterProjectFileAndSync(XDocument NewMasterProjectFile, Dictionary<string, SelectablesInfo> projectSelectables)
        {
            WriteInDiagnostics("There was a change between master and remote and so we have to resync.");

            UpdateThePreventionOfResyncingSelectables(NewMasterProjectFile);

            preventUpdateRevision = true;

            CurrentMasterProjectFile = new XDocument(NewMasterProjectFile);
                

            SyncProcedure(projectSelectables);

            preventUpdateRevision = false;

            SendBroadcastRequestDetailsToMaster();
        }

        /// <summary>
        /// Gathers .rlxp and .wp3 paths, matched without regard to case, from two places: the paths
        /// GetPossibleRelativePathForAFile finds for the node, and the text of its direct File
        /// elements. It then recurses through each CHILDREN element. The HashSet removes duplicates
        /// across the whole tree.
        /// </summary>
        public void CollectExternalFilesRecursive(XElement node, HashSet<string> allExternalFiles)
        {
            if (node == null) return;

            foreach (var rawPath in GetPossibleRelativePathForAFile(node))
            {
                string path = NormalizeRelativePath(rawPath);
                if (path.EndsWith(".rlxp", StringComparison.OrdinalIgnoreCase) ||
                    path.EndsWith(".wp3", StringComparison.OrdinalIgnoreCase))
                {
                    allExternalFiles.Add(path);
                }
            }

            foreach (var fileElem in node.Elements("File"))
            {
                var rawPath = fileElem.Value?.Trim();
                string path = NormalizeRelativePath(rawPath);
                if (string.IsNullOrEmpty(path)) continue;

                if (path.EndsWith(".rlxp", StringComparison.OrdinalIgnoreCase) ||
                    path.EndsWith(".wp3", StringComparison.OrdinalIgnoreCase))
                {
                    allExternalFiles.Add(path);
                }
            }

            // Recurse into children
            var children = node.Element("CHILDREN");
            if (children != null)
            {
                foreach (var child in children.Elements())
                {
                    CollectExternalFilesRecursive(child, allExternalFiles);
                }
            }
        }

        /// <summary>
        /// Repeatedly strips a leading "..\", ".\" or "./" up to the first separator, then turns
        /// '/' into '\' and trims. For example, "..\..\Runlines/a.rlxp" becomes
        /// "..\Runlines/a.rlxp", then "Runlines/a.rlxp", then "Runlines\a.rlxp". A leading "../" is
        /// not stripped and becomes "..\". Null or whitespace input is returned unchanged.
        /// </summary>
        private static string NormalizeRelativePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return path;

            while (path.StartsWith("..\\") || path.StartsWith(".\\") || path.StartsWith("./"))
            {
                int slash = path.IndexOfAny(new[] { '\\', '/' });
                path = path.Substring(slash + 1);
            }

            return path.Replace('/', '\\').Trim();
        }



        /// <summary>
        /// A GUID is listed when it is missing from the current map or has a different parent
        /// there, so moves count as removals. The old parent is recorded so the item is removed
        /// from its old place. GUIDs that appear only in the current map are ignored. For example,
        /// with prev {A:P1} and curr {A:P2}, the result is (A,P1).
        /// </summary>
        public List<(string ItemGuid, string ParentGuid)> FindDeletedSelectables(Dictionary<string, string> prevMap, Dictionary<string, string> currMap)
        {
            var toRemove = new List<(string ItemGuid, string ParentGuid)>();

            foreach (var kvp in prevMap)
            {
                var guid = kvp.Key;
                var parentGuid = kvp.Value;

                if (!currMap.TryGetValue(guid, out var currParent) || currParent != parentGuid)
                {
                    toRemove.Add((guid, parentGuid));
                }
            }

            return toRemove;
        }

        /// <summary>
        /// Builds fresh local maps instead of the shared fields. The Temp flag "WaitToSync" is set
        /// before the removals and is not cleared here. The removals run on the UI thread, and
        /// MF_Invoke waits for them to finish before this method returns.
        /// </summary>
        public void CheckAndRemoveDeletedSelectables(ProjectFileState previous, ProjectFileState current)
        {
            var prevMap = new Dictionary<string, string>();
            var currMap = new Dictionary<string, string>();

            BuildGuidToParentMap(previous, prevMap);
            BuildGuidToParentMap(current, currMap);

            var toRemove = FindDeletedSelectables(prevMap, currMap);

            Temp.setBool("WaitToSync", true);
            GlobalSingleton.MF_Invoke(() =>
            {
                foreach (var (guid, parentGuid) in toRemove)
                {
                    ENMSelectable parent = null;
                    ENMSelectable child = null;

                    parent = GlobalSingleton.DataModel.GetSelectableByGUID(parentGuid);
                    child = parent?.GetSelectableByGUID(guid);


                    if (parent != null && child != null)
                    {
                        parent.RemoveChild(child);
                    }
                }
            });
        }

        /// <summary>
        /// Each file is read from &lt;projectFolder&gt;\RemoteServiceFiles\&lt;relative path&gt;
        /// and stored under its relative path, which replaces any earlier entry with the same key.
        /// Missing files are skipped. An IOException, such as a file still being written, skips
        /// that file silently, while other exceptions such as XML parse errors reach the caller.
        /// </summary>
        public void LoadExternalFiles(IEnumerable<string> filePaths, Dictionary<string, XDocument> target, string projectFolder)
        {
            foreach (var relativePath in filePaths)
            {
                var fullPath = Path.Combine(projectFolder, "RemoteServiceFiles", relativePath);
                if (File.Exists(fullPath))
                {
                    try
                    {
                        XDocument document = new XDocument();
                        using (var sr = new StreamReader(fullPath))
                        {
                            document = XDocument.Load(sr);
                        }

                        if (document != null)
                            target[relativePath] = document;
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Records each node's GUID against the parent GUID passed in, then passes its own GUID
        /// down to its CHILDREN. A node without a GUID element passes null, so its children get a
        /// null parent rather than their grandparent. An empty GUID is not recorded, yet its
        /// children get "" as their parent. If a GUID appears twice, the last node visited wins.
        /// </summary>
        public void BuildGuidToParentMap(XElement node, string parentGuid, Dictionary<string, string> childToParent)
        {
            if (node == null) return;

            var guidElement = node.Element("GUID");
            if (guidElement != null)
            {
                var guidValue = guidElement.Value;
                if (!string.IsNullOrEmpty(guidValue))
                    childToParent[guidValue] = parentGuid;
            }

            var children = node.Element("CHILDREN");
            if (children != null)
            {
                foreach (var child in children.Elements())
                {
                    BuildGuidToParentMap(child, guidElement?.Value, childToParent);
                }
            }
        }

        /// <summary>
        /// Merges three sources into one map. Top-level managers have a null parent. For each
        /// runline or waypoint document, each child of the first NMRunline or Waypoint element gets
        /// the document's first ContainerGuid as its parent, so items in these files link to their
        /// container in the project tree.
        /// </summary>
        public void BuildGuidToParentMap(ProjectFileState state, Dictionary<string, string> childToParent)
        {
            // Build for projectmanager files
            var manager = GetManagerElements(state.MasterProjectFile);
            if (manager != null)
            {
                foreach (var item in manager)
                {
                    BuildGuidToParentMap(item, null, childToParent);
                }
            }

            // Build for runline files
            foreach (var doc in state.RunlineFiles.Values)
            {
                var containerGuid = doc?.Descendants("ContainerGuid")?.FirstOrDefault()?.Value;

                var runlines = doc?.Descendants("NMRunline")?.FirstOrDefault()?.Elements();
                if (runlines != null)
                {
                    foreach (var child in runlines)
                        BuildGuidToParentMap(child, containerGuid, childToParent);
                }
            }

            // Build for waypoint files
            foreach (var doc in state.WaypointFiles.Values)
            {
                var containerGuid = doc?.Descendants("ContainerGuid")?.FirstOrDefault()?.Value;

                var waypoints = doc?.Descendants("Waypoint")?.FirstOrDefault()?.Elements();
                if (waypoints != null)
                {
                    foreach (var child in waypoints)
                        BuildGuidToParentMap(child, containerGuid, childToParent);
                }
            }
        }

        private void ChangeOfMasterProjectFileCheck(XDocument NewMasterProjectFile)
        {
            // Master identity is the root GUID, not the file content. A master whose content
            // changed but whose GUID stayed the same passes this check.
            Guid masterGuid = GetElementGuid(NewMasterProjectFile.Root);

            var tempFolder = Path.GetDirectoryName(Get_RemotesMasterProjectFile_Path());

            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);

            // This file persists the last seen master GUID across restarts. It is updated before
            // either exception is thrown, so each change is reported only once.
            var logMasterPath = Path.Combine(tempFolder, "CurrentMasterProject");

            var prevMasterGuid = "";
            if (File.Exists(logMasterPath))
                prevMasterGuid = File.ReadAllText(logMasterPath);

            if (CurrentMasterProjectFile == null)
            {
                if(!string.IsNullOrEmpty(prevMasterGuid))
                {
                    // Guid.Parse throws FormatException on unreadable file contents. That error
                    // reaches the general catch in SyncMasterProjectFileToTree, where it is
                    // logged.
                    if (!Guid.Parse(prevMasterGuid).Equals(masterGuid))
                    {
                        File.WriteAllText(logMasterPath, masterGuid.ToString());
                        throw new NewMasterProjectFileFoundException2(NewMasterProjectFile);
                    }                    
                }

                File.WriteAllText(logMasterPath, masterGuid.ToString());
            }
            else
            {
                Guid currentProjectGuid = GetElementGuid(CurrentMasterProjectFile.Root);

                if (!currentProjectGuid.Equals(masterGuid))
                {
                    File.WriteAllText(logMasterPath, masterGuid.ToString());
                    throw new NewMasterProjectFileFoundException(NewMasterProjectFile);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. It collects the new master's GUIDs and rebuilds the dictionary of
        /// local selectables, feeding the index returned by CreateProjectSelectableDictionary back
        /// in until it returns -1, then compares them. Assigning the parameter a new dictionary
        /// does not change the caller's dictionary. The result of SelectablesDiffer is discarded,
        /// so only its side effects matter here.
        /// </summary>
        private void OnChangeOfMasterProjectRemoveLeftovers(XDocument newMasterProjectFile, Dictionary<string, SelectablesInfo> projectSelectables)
        {
            GlobalSingleton.MF_Invoke(() =>
            {
                GetAllMasterGuids(newMasterProjectFile, out var masterElementGuids);

                projectSelectables = new Dictionary<string, SelectablesInfo>();
                var datamodel = GlobalSingleton.DataModel;
                var selectables = datamodel.getSelectable<EProject>();
                int removeIndex = -1;
                do
                {
                    removeIndex = CreateProjectSelectableDictionary(selectables, projectSelectables, removeIndex);
                } while (removeIndex != -1);

                SelectablesDiffer(projectSelectables, masterElementGuids);
            });
        }

        /// <summary>
        /// Returns true when the shared comparison reports a difference, or when a GUID present in
        /// both maps has a different parent. Any exception, including one from a map that is still
        /// null, is logged, and the result so far is returned, which is false if the first
        /// comparison threw.
        /// </summary>
        public bool SelectablesDiffer(Dictionary<string, SelectablesInfo> projectSelectables, List<XElement> masterElementGuids)
        {
            bool result = false;

            try
            {
                result = CommonSelectablesBetweenRemoteAndMasterDiffer(projectSelectables, masterElementGuids);

                foreach (var kvp in _prevGuidToParentMap)
                {
                    var guid = kvp.Key;
                    var parentGuid = kvp.Value;

                    if (_currGuidToParentMap.TryGetValue(guid, out var currParent) && parentGuid != currParent)
                    {
                        WriteInDiagnostics($"Selectable {guid} moved from parent {parentGuid} to {currParent}");
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                WriteInDiagnostics(exception.ToString());
            }

            return result;
        }

        /// <summary>
        /// Drops entries whose GUID no longer appears as the value of any GUID element in the new
        /// document. Null entries are dropped too. Entries still listed by the master stay
        /// protected. The i-- after RemoveAt checks the element that shifted into slot i. For
        /// example, with [A,B,C] and B absent, B is removed at index 1, i goes back to 0, then to
        /// 1, and C is checked.
        /// </summary>
        private void UpdateThePreventionOfResyncingSelectables(XDocument document)
        {
            WriteInDiagnostics($"Resyncing prevention list selectables amount: {preventResyncSelectables?.Count()}");
            for (int i = 0; i < preventResyncSelectables?.Count(); i++)
            {
                var sel = preventResyncSelectables[i];
                WriteInDiagnostics($"Check if selectable {sel?.name} with GUID {sel?.Guid} is existing in the master project file. If it does, we do not remove it from prevention because the master project file has not been updated yet.");
                if(sel != null && document?.Descendants("GUID")?.FirstOrDefault(x => x?.Value == sel?.Guid) != null)
                {
                    continue;
                }
                else
                {
                    WriteInDiagnostics($"master project file is not having the selectable so it can be removed from the prevention list");
                    preventResyncSelectables.RemoveAt(i);
                    i--;
                   
                }
            }
        }

        /// <summary>
        /// Depth-first search over the tree of selectable info. The ref flag found stops the loop
        /// at every level once a match exists, so callers must pass it in as false. When nothing
        /// matches, selectableInfo keeps the value passed in.
        /// </summary>
        private static void GetSelectableInfoByGuid(string guid, Dictionary<string,SelectablesInfo> projectSelectables, ref SelectablesInfo selectableInfo, ref bool found)
        {
            foreach (var sel in projectSelectables.Values)
            {
                if (guid == sel.Guid)
                {
                    selectableInfo = sel;
                    found = true;
                    return;
                }
                else if(sel.children != null)
                {
                    GetSelectableInfoByGuid(guid, sel.children, ref selectableInfo, ref found);
                }

                if (found)
                    break;
            }
        }

        /// <summary>
        /// Unlike the GUID search, this adds every match at any depth in pre-order, and it also
        /// searches the children of items that matched.
        /// </summary>
        private static void GetSelectableInfoByType(string type, Dictionary<string,SelectablesInfo> projectSelectables, List<SelectablesInfo> selectablesInfo)
        {
            foreach (var sel in projectSelectables.Values)
            {
                if (type == sel.type)
                {
                    selectablesInfo.Add(sel);
                }
                if (sel.children != null)
                {
                    GetSelectableInfoByType(type, sel.children, selectablesInfo);
                }
            }
        }
    }

}
