/*
 * Checks, on a station that is not the master, whether the files and 3D objects a project-tree
 * node refers to are present locally, copying them from a RemoteServiceFiles folder inside the
 * project folder when needed. The same partial class also holds the periodic timer hook, the
 * request sent to the master, the pruning of the master project XML and the removal of an item
 * from remote syncing. FilesAreAvailable drives the check. It gathers relative paths and Object3D
 * GUIDs from the node and strips blacklisted paths. It then downloads the master's
 * filelisting.xml, widens the path list with listing entries that share a base file name, confirms
 * the 3D objects, copies files and finally works out what is still missing. The one blacklist is
 * applied to node paths, listing keys and local files, so the set comparisons between them line
 * up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Linq;
using Alvetro.Utils;
using JaldaZa;
using NaviModel.ProjectTree;
using NaviSuiteCommunication;

namespace NaviModel
{
    public partial class SyncRoot : ENMSelectable
    {
        /// <summary>
        /// Returns true when the node refers to nothing, or when every needed file ends up in the
        /// project folder. It returns false on a null or empty filtered listing, an absent 3D
        /// object, no remote service, a failed copy, files still missing, or any exception,
        /// including a malformed Object3D GUID.
        /// </summary>
        private bool FilesAreAvailable(XElement node)
        {
            try
            {
                List<string> possibleRelativeFiles = GetPossibleRelativePathForAFile(node);
                List<string> object3DGuids = GetAllGuidsFor3DObjectsRelatedObjects(node);
                WriteInDiagnostics(string.Format("Selectable: {0} has {1} relative paths and {2} object 3d GUIDs", node.ToString(), possibleRelativeFiles.Count, object3DGuids.Count));
                // A node that refers to no files and no 3D objects counts as available without
                // contacting the master.
                if (!possibleRelativeFiles.Any() && !object3DGuids.Any())
                {
                    return true;
                }

                var blackList = BlackListFiles().ToList();
                // An empty blacklist is logged and default filters are written out, but this pass
                // goes on with the empty list because it is not read again.
                if (!blackList.Any())
                {
                    GlobalSingleton.LogError("Syncing Filter fail");
                    FileUtils.WriteDefaultFiltersToFile("Remote", null);
                }

                WriteInDiagnostics("Remove the blacklisted files");
                // Each node path for which FileUtils.WordContains reports a blacklist match is
                // dropped before any comparison.
                possibleRelativeFiles = possibleRelativeFiles.Where(o => !FileUtils.WordContains(o, blackList)).ToList();

                GetElementGuid(node);
                string ip = IpAddress;
                string port = Port;
                // The listing URL is composed from the configured master host and port; a null
                // download ends the check as unavailable.
                string myUrl = "http://" + ip + ":" + port + "/filelisting.xml";
                FileListing fileListing = DownloadFileListing(myUrl);

                if (fileListing is null)
                {
                    return false;
                }

                Dictionary<string, string> fileListingFiles = FilterAwayBlacklistedFiles(fileListing, blackList);
                if (!fileListingFiles.Any())
                {
                    return false;
                }

                // Matching is by base name, so a node path such as Charts\a.wp pulls in both
                // Charts\a.wp and Models\a.3Ddb from the listing, and Union keeps each path once.
                var filelistingWithAllNeccessaryPaths = GetFilelistingWithAllNeccessaryPaths(possibleRelativeFiles, fileListingFiles);
                possibleRelativeFiles = possibleRelativeFiles.Union(filelistingWithAllNeccessaryPaths.Select(o => o.Key)).ToList();

                // The 3D objects are checked before any copying, so a missing object leaves the
                // project folder untouched.
                if (!Object3DsIsSynced(object3DGuids))
                {
                    return false;
                }

                if (!UsesRemoteService())
                {
                    return false;
                }

                // This snapshot holds the local relative paths with the blacklist applied, taken
                // before anything is copied.
                List<string> localFilesInProjectFolder = GetFilteredLocalRelativeFiles(blackList);
                // This is worked out before the SHAPE3D files are added, and is narrowed after
                // copying to the files that are still absent from the project folder.
                List<string> localFilesThatArentRemote = possibleRelativeFiles.Except(localFilesInProjectFolder).ToList();
                // The SHAPE3D paths gathered here go into the copy list only, not into the set of
                // files that must be present afterwards.
                List<string> possibleRelativeFiles2 = GetAllRelativeFilesRelatedtoObject(node);
                possibleRelativeFiles.AddRange(possibleRelativeFiles2);

                // A copy failure ends the check, although files copied before the failure stay in
                // place.
                if (!CopyFilesFromRemoteServiceFolder(possibleRelativeFiles))
                {
                    return false;
                }

                // The folder is rescanned so that only files that the copy did not produce remain
                // in the missing set.
                localFilesInProjectFolder = GetFilteredLocalRelativeFiles(blackList);
                localFilesThatArentRemote = localFilesThatArentRemote.Except(localFilesInProjectFolder).ToList();

                if (localFilesThatArentRemote.Any())
                {
                    // Missing entries are logged in order until one is an absolute or existing
                    // network path, which returns true at once. Later entries are then neither
                    // logged nor checked, and if no such entry turns up the result is false.
                    foreach (string s in localFilesThatArentRemote)
                    {
                        if (FileIsOnNetworkOrNotRelative(s))
                        {
                            return true;
                        }

                        GlobalSingleton.LogMessage($"missing file: {s}");
                    }

                    return false;
                }
                return true;

            }
            catch (Exception e)
            {
                e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Copies each relative path from the RemoteServiceFiles staging folder to the same
        /// relative location in the project folder. Absolute and network paths are skipped. The
        /// first path that escapes either folder, has no staged copy or fails to copy returns
        /// false, and the paths after it are not processed. An empty list returns true.
        /// </summary>
        private bool CopyFilesFromRemoteServiceFolder(List<string> r)
        {
            foreach (string possibleRelativeFile in r)
            {
                // Every ..\ segment is stripped, so ..\Charts\a.wp becomes Charts\a.wp; the folder
                // checks below still catch other forms that resolve outside the folders.
                string f = possibleRelativeFile.Replace("..\\", "");
                if (FileIsOnNetworkOrNotRelative(f))
                {
                    continue;
                }

                string projectFolder = GlobalSingleton.DataModel.getProjectFolder();
                string remoteFilePath = Path.Combine("RemoteServiceFiles", f);
                string remoteFilePathCombined = Path.Combine(projectFolder, remoteFilePath);
                string localFilePathCombined = Path.Combine(projectFolder, f);

                // Both the staged source and the destination must resolve under their own folders
                // before anything is read or written.
                if (!IsInsideFolder(Path.Combine(projectFolder, "RemoteServiceFiles"), remoteFilePathCombined) || !IsInsideFolder(projectFolder, localFilePathCombined))
                {
                    WriteInDiagnostics($"File path outside project folder: {possibleRelativeFile}");
                    return false;
                }

                if (!File.Exists(remoteFilePathCombined))
                {
                    return false;
                }

                try
                {
                    // A local .3Ddb file is kept rather than overwritten. The extension test is
                    // case-sensitive, so a .3DDB file is still copied.
                    if (Path.GetExtension(possibleRelativeFile) == ".3Ddb" && File.Exists(localFilePathCombined))
                    {
                        continue;
                    }
                }
                catch (Exception exception)
                {
                    WriteInDiagnostics(exception.ToString());
                }

                try
                {
                    // The existing file is deleted first and the copy also overwrites; an IO error
                    // here is logged and ends the whole copy run.
                    if (File.Exists(localFilePathCombined))
                    {
                        File.Delete(localFilePathCombined);
                    }

                    File.Copy(remoteFilePathCombined, localFilePathCombined, true);
                }
                catch (Exception exception)
                {
                    WriteInDiagnostics(exception.ToString());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both paths are resolved to full form, and the base gets a trailing separator so that
        /// C:\Proj does not match C:\Project2\x. The prefix test ignores case, an empty folder
        /// means the current directory, and a path that GetFullPath rejects counts as outside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFull += Path.DirectorySeparatorChar;
                }

                string full = Path.GetFullPath(path);
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private List<string> GetFilteredLocalRelativeFiles(List<string> blackList)
        {
            // The trailing backslash makes the Replace produce relative paths such as Charts\a.wp,
            // matching the form used by node paths and listing keys. Files in every subfolder are
            // included.
            string projectPath = GetProjectPathForServices().EndsWith(@"\") ? GetProjectPathForServices() : GetProjectPathForServices() + @"\";
            return Directory.EnumerateFiles(projectPath, "*", SearchOption.AllDirectories).Select(path => path.Replace(projectPath, "")).Where(x => !FileUtils.WordContains(x, blackList)).ToList();
        }

        /// <summary>
        /// Keeps the listing entries whose base name, without its extension, equals that of any
        /// given path. Folder and extension are ignored, and the name comparison is case-sensitive.
        /// </summary>
        private static Dictionary<string, string> GetFilelistingWithAllNeccessaryPaths(List<string> relativeFilePaths, Dictionary<string, string> fileListingFiles)
        {
            var fileNames = relativeFilePaths.Select(Path.GetFileNameWithoutExtension).ToList();
            return fileListingFiles.Where(o => fileNames.Contains(Path.GetFileNameWithoutExtension(o.Key))).ToDictionary(o => o.Key, o => o.Value);
        }

        private static Dictionary<string, string> FilterAwayBlacklistedFiles(FileListing fileListing, List<string> blackList)
        {
            // Keeps only listing entries whose key has no blacklist match, carrying each value
            // over unchanged.
            Dictionary<string, string> fileListingFiles = fileListing.Files.Where(o => !FileUtils.WordContains(o.Key, blackList)).ToDictionary(o => o.Key, o => o.Value);

            foreach (string key in fileListingFiles.Keys)
            {
                if (FileUtils.WordContains(key, blackList))
                {
                    fileListingFiles.Remove(key);
                }
            }

            return fileListingFiles;
        }

        /// <summary>
        /// Compares each local file's fingerprint with the listing value for the same relative
        /// path. A .db file counts as synced whenever it appears in the listing, whatever its
        /// digest, while a path absent from the listing counts as unsynced. Any shortfall logs an
        /// error through MF_BeginInvoke and returns false.
        /// </summary>
        private bool ExternalFilesAreSynced(List<string> relativeFilePaths, Dictionary<string, string> filelistingWithAllNeccessaryPaths)
        {
            var filesSynced = new List<string>();
            foreach (var relativePath in relativeFilePaths)
            {
                string localFileDigest = GetFileFingerPrint(Path.Combine(GlobalSingleton.DataModel.getProjectFolder(), relativePath));
                if (filelistingWithAllNeccessaryPaths.TryGetValue(relativePath, out var fileDigest))
                {
                    if (Path.GetExtension(relativePath).ToLower() != ".db" && localFileDigest != fileDigest)
                    {
                        continue;
                    }
                    filesSynced.Add(relativePath);
                    filesSynced = filesSynced.Distinct().ToList();
                }
            }

            if (filesSynced.Count != relativeFilePaths.Count)
            {
                GlobalSingleton.MF_BeginInvoke(() => {
                    GlobalSingleton.LogError("During synchronization, some required files were not synced yet and so syncing was not 100% successfull. Please resync whenever possible.");
                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when every GUID matches the GUID of a child of the 3D model manager. An
        /// empty list is true, and a null manager makes any non-empty list false. A malformed GUID
        /// string throws FormatException, and a child that is not an NM3DObject throws on the cast.
        /// </summary>
        private bool Object3DsIsSynced(List<String> object3dGuids)
        {
            var filesSynced = new List<string>();
            foreach (var object3dGuid in object3dGuids)
            {
                Guid object3DGuid = new Guid(object3dGuid);
                ProjectTree.E3DModelManager _3DModelManager = null;
                List<object> m_Children = null;
                // The manager's children are copied to a fresh list inside MF_Invoke, and the
                // search then runs on that copy; the copy is taken again for each GUID.
                GlobalSingleton.MF_Invoke(() => {
                    _3DModelManager = GlobalSingleton.DataModel.get3DModelManager(false);
                    m_Children = _3DModelManager?.m_Children.ToArray().ToList();
                });

                var item = m_Children?.FirstOrDefault(o => ((NM3DObject)o).GUID.Equals(object3DGuid));
                if (item != null)
                {
                    filesSynced.Add(object3dGuid);
                    filesSynced = filesSynced.Distinct().ToList();
                    // The loop stops once every requested GUID has been found.
                    if (filesSynced.Count == object3dGuids.Count)
                    {
                        break;
                    }
                }
            }

            if (filesSynced.Count != object3dGuids.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A string containing :// counts only if File.Exists finds it, while one containing :\
        /// such as C:\Data\x.db counts without any existence check. Plain relative paths such as
        /// Charts\a.wp return false.
        /// </summary>
        private static bool FileIsOnNetworkOrNotRelative(string s)
        {
            if (s.Contains("://"))
            {
                if (File.Exists(s))
                {
                    return true;
                }
            }
            else if (s.Contains(":\\"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects Object3D values at any depth under the node, then from each referenced file
        /// whose extension contains wp that exists under the services project path and reads as
        /// XML. Files that fail to read are skipped silently.
        /// </summary>
        private static List<string> GetAllGuidsFor3DObjectsRelatedObjects(XElement node)
        {
            List<string> object3DGuids = node?.Descendants("Object3D")?.Select(o => o.Value)?.ToList() ?? new List<string>();
            var possibleRelativeFile = GetPossibleRelativePathForAFile(node);
            foreach (var s in possibleRelativeFile)
            {
                if (!Path.GetExtension(s).Contains("wp"))
                {
                    continue;
                }

                var relativeFile = Path.Combine(GetProjectPathForServices(), s);
                if (System.IO.File.Exists(relativeFile))
                {
                    try
                    {
                        var xmlFile = ReadXMLFile(relativeFile);
                        var elements = xmlFile?.Descendants("Object3D")?.ToList();
                        if (elements == null)
                        {
                            continue;
                        }

                        foreach (var element in elements)
                        {
                            string object3dGuid = element.Value;
                            if (!string.IsNullOrEmpty(object3dGuid))
                            {
                                object3DGuids.Add(object3dGuid);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // $NULL placeholders are removed, and Distinct runs before Remove("") so that a single
            // removal clears every empty entry.
            object3DGuids.RemoveAll(o => o == "$NULL");

            object3DGuids = object3DGuids.Distinct().ToList();
            object3DGuids.Remove("");
            return object3DGuids;
        }

        /// <summary>
        /// Mirrors the Object3D collection for SHAPE3D values, taken from the node's descendants
        /// and from the referenced wp files.
        /// </summary>
        private static List<string> GetAllRelativeFilesRelatedtoObject(XElement node)
        {
            List<string> relativeFilesRelatedtoObject = node?.Descendants("SHAPE3D")?.Select(o => o.Value)?.ToList() ?? new List<string>();
            var possibleRelativeFile = GetPossibleRelativePathForAFile(node);
            foreach (var s in possibleRelativeFile)
            {
                if (!Path.GetExtension(s).Contains("wp"))
                {
                    continue;
                }

                string str = Path.Combine(GetProjectPathForServices(), s);
                if (File.Exists(str))
                {
                    try
                    {
                        XDocument xmlFile = ReadXMLFile(str);
                        List<XElement> elements = xmlFile?.Descendants("SHAPE3D")?.ToList();
                        if (elements == null)
                        {
                            continue;
                        }

                        foreach (XElement element in elements)
                        {
                            string relativeFileRelatedTo = element.Value;
                            if (!string.IsNullOrEmpty(relativeFileRelatedTo))
                            {
                                relativeFilesRelatedtoObject.Add(relativeFileRelatedTo);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            relativeFilesRelatedtoObject.RemoveAll(o => o == "$NULL");

            relativeFilesRelatedtoObject = relativeFilesRelatedtoObject.Distinct().ToList();
            relativeFilesRelatedtoObject.Remove("");
            return relativeFilesRelatedtoObject;
        }

        /// <summary>
        /// Gathers paths from the node's direct File, DBFile and SHAPE3D children and from the S
        /// descendants of the first SideFiles child, stripping every ..\ from each. DBFile values
        /// are kept only when absolute or on the network, and a null element yields an empty list.
        /// </summary>
        public static List<string> GetPossibleRelativePathForAFile(XElement xElement)
        {
            List<string> pathStrings = new List<string>();

            var fileElement = xElement?.Elements().Where(x => x.Name == "File").ToList();
            if (fileElement != null)
            {
                foreach (var file in fileElement)
                {
                    string relativeFilePath = file.Value.Replace(@"..\", "");
                    if (!string.IsNullOrWhiteSpace(relativeFilePath))
                    {
                        pathStrings.Add(relativeFilePath);
                    }
                }
            }

            var dBFileElement = xElement?.Elements().Where(x => x.Name == "DBFile").ToList();
            if (dBFileElement != null)
            {
                foreach (var file in dBFileElement)
                {
                    string relativeFilePath = file.Value.Replace(@"..\", "");
                    if (!string.IsNullOrWhiteSpace(relativeFilePath) && FileIsOnNetworkOrNotRelative(relativeFilePath))
                    {
                        pathStrings.Add(relativeFilePath);
                    }
                }
            }

            var shape3DFileElement = xElement?.Elements().Where(x => x.Name == "SHAPE3D").ToList();
            if (shape3DFileElement != null)
            {
                foreach (var file in shape3DFileElement)
                {
                    string relativeFilePath = file.Value.Replace(@"..\", "");
                    if (!string.IsNullOrWhiteSpace(relativeFilePath) && relativeFilePath != "$NULL")
                    {
                        pathStrings.Add(relativeFilePath);
                    }
                }
            }

            var sideFilesElements = xElement?.Elements().Where(x => x.Name == "SideFiles").FirstOrDefault()?.Descendants("S")?.ToList();
            if (sideFilesElements != null)
            {
                foreach (XElement sideFiles in sideFilesElements)
                {
                    string relativeFilePath = sideFiles.Value.Replace(@"..\", "");
                    if (!string.IsNullOrWhiteSpace(relativeFilePath))
                    {
                        pathStrings.Add(relativeFilePath);
                    }
                }
            }

            // Distinct keeps the first occurrence, so the order stays File, DBFile, SHAPE3D,
            // SideFiles; $NULL is also dropped from File and SideFiles values here.
            pathStrings = pathStrings.Where(o => o != null).Distinct().ToList();
            pathStrings.RemoveAll(o => o == "$NULL");
            return pathStrings;

        }

        /// <summary>
        /// Counts calls that find no master project file. Call 201 raises one warning and clears
        /// the flag, calls 202 to 1000 stay silent, and call 1001 resets the counter and re-arms
        /// the flag, so the next warning comes 201 calls later.
        /// </summary>
        private void OnNoMasterProjectFileFound()
        {
            masterProjectFileNotFound++;

            if (masterProjectFileNotFound > 200 && ShowNoMasterProjectFileErrorToUser)
            {
                ShowNoMasterProjectFileErrorToUser = false;
                // The dialog logic runs later through MF_BeginInvoke, so the counter reset inside
                // it happens after this method has returned.
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    if (IsStandAlone && !standAloneAccepted)
                    {
                        // A result of 0 accepts stand-alone mode, and later warnings then take the
                        // no-master branch. Any other choice leaves stand-alone mode and re-arms
                        // the warning at once.
                        if (EMessageBox.ShowWarning("This is set to be a stand alone viewer", "Stand Alone", "Continue|Stop Stand Alone") == 0)
                        {
                            standAloneAccepted = true;
                            return;
                        }

                        StandAlone = false;
                        masterProjectFileNotFound = 0;
                        ShowNoMasterProjectFileErrorToUser = true;
                    }
                    else
                    {
                        EMessageBox.ShowWarning("No Helmsman Master Project Found.", "Error receiving Master Project, Check connection, and Master has a project saved");
                        WriteInDiagnostics("No Helmsman Master Project Found. Error receiving Master Project, Check connection, and Master has a project saved");
                    }
                });
            }

            if (masterProjectFileNotFound <= 1000)
            {
                return;
            }
            masterProjectFileNotFound = 0;
            ShowNoMasterProjectFileErrorToUser = true;
        }

        /// <summary>
        /// Loads the master host and port from Settings into IpAddress and Port, which
        /// FilesAreAvailable uses to build the listing URL.
        /// </summary>
        public void InititializeRemote()
        {
            string projectFileName = ProjectPath;
            ProjectPath = projectFileName;
            string serverPath = Settings.MasterIP;
            Port = Settings.Port;
            IpAddress = serverPath;
        }

        /// <summary>
        /// Does nothing on the master. Otherwise it wraps a raw packet in an HK2_PACKET and sends
        /// it through DataModel.SendMessage via MF_BeginInvoke. Exceptions raised while building or
        /// queueing the packet are written to the crash log and logged.
        /// </summary>
        public static void GetDetailsFromMaster()
        {
            try
            {
                if (IsMaster())
                {
                    return;
                }

                HK2_RAW_DATA packet = new HK2_RAW_DATA { id = 4 };
                HK2_PACKET data = new HK2_PACKET
                {
                    data = { raw = packet }
                };

                Log("Sending NaviPac HL_SLAVE packet: RequestDetailsFromMaster");
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.DataModel.SendMessage(ref data, HK_CMD.CMD_KH_RAW_DATA, packet.GetType(), true));
            }
            catch (Exception exception)
            {
                ECrashLog.writeLogLine(exception.ToString());
                Log($"Failed to send RequestDetailsFromMaster package because of this reason: {exception.Message}");
            }
        }

        public void OnAcknowledgeReceived()
        {
            GlobalSingleton.LogMessage("Acknowledge Received");
        }

        /// <summary>
        /// On every 50th tick (0, 50, 100 and so on) it starts a synchronization task and writes
        /// the settings only when DirtyCheck reports a change in the tracked values. The base timer
        /// runs on every tick.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (ticks % 50 == 0)
            {
                StartSynchronizationTask();
                var dirtyChecker = Alvetro.Common.Utils.DirtyCheck.begin(this, "httpSettings");
                dirtyChecker.add(HmdStatus.ToString()).add(IpAddress).add(Port).add(StandAlone)
                    .add(ProjectPath);
                if (dirtyChecker.isDirty())
                {
                    Settings.WriteSettingsToFile();
                }
                
            }

            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Clears the pending downloads and throws RemoteGoneLocalException when there is no
        /// connection host, the station is local, or IpAddress differs from the host by an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public void ThrowIfLocal()
        {
            string connectionHost = GlobalSingleton.DataModel?.MyNaviSuitConnectionNode?.GetConnectionHost();
            if (string.IsNullOrEmpty(connectionHost) || IsLocal() || !IpAddress.Equals(connectionHost))
            {
                downloadingFiles.Clear();
                throw new RemoteGoneLocalException();
            }
        }

        /// <summary>
        /// Removes, in place and at any depth, the elements of each listed type from the master
        /// project document. A null document or root leaves it untouched.
        /// </summary>
        public static void FilterManagersThatNoNeedToSyncFromMasterProjectFile(XDocument masterProjectFileXml)
        {
            masterProjectFileXml?.Root?.Descendants(NM3DViewNode.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants("Distribution")?.Remove();
            masterProjectFileXml?.Root?.Descendants(EUSensor.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants(Views.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants(NaviModel.Dashboard.NMDashboardView.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants(EOnline.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants(DataViewForm.s_GetPersistString())?.Remove();
            masterProjectFileXml?.Root?.Descendants(NaviModel.Dashboard.DataViewViewNode.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants(AisConnectionType.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants(EventManager.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants(RunlineViewNode.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants(VehicleViewNode.s_GetTypeName())?.Remove();
            masterProjectFileXml?.Root?.Descendants("CONNECTION")?.Remove();
            masterProjectFileXml?.Root?.Descendants("ONLINE")?.Remove();
            masterProjectFileXml?.Root?.Descendants(NaviModel.Background.NMBackgroundMap.s_GetTypeName())?.Remove();
        }

        /// <summary>
        /// A null element or missing GUID child gives Guid.Empty; text that is not a valid GUID
        /// throws FormatException.
        /// </summary>
        public static Guid GetElementGuid(XElement element)
        {
            string nullString = (string)element?.Element("GUID");
            return new Guid(nullString ?? Guid.Empty.ToString());
        }

        public bool ToppingSuccessfullySyncedWithMaster(ENMSelectable enmSelectable, out string errorMessage)
        {
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// An empty GUID cleans the master and the remotes instead of removing a single item.
        /// Otherwise preventUpdateRevision stays true across the lookup and delete and is reset on
        /// both normal exits. Any matching selectable info is added to preventResyncSelectables
        /// before the selectable is deleted.
        /// </summary>
        public void RemoveItemFromRemoteSyncing(Guid guid)
        {
            if (guid.Equals(Guid.Empty))
            {
                OnCleanMasterAndRemotes();
                return;
            }

            preventUpdateRevision = true;

            var enmSelectable = GlobalSingleton.DataModel.GetSelectableByGUID(guid);
            if (enmSelectable == null)
            {
                preventUpdateRevision = false;
                return;
            }

            var projectSelectablesAndInfo = GetProjectSelectablesAndInfo();
            SelectablesInfo selectablesInfo = null;
            Boolean foundGuid = false;
            GetSelectableInfoByGuid(guid.ToString(), projectSelectablesAndInfo, ref selectablesInfo, ref foundGuid);

            if (selectablesInfo != null)
            {
                preventResyncSelectables.Add(selectablesInfo);
            }

            enmSelectable.Delete();
            preventUpdateRevision = false;
        }
    }


}
