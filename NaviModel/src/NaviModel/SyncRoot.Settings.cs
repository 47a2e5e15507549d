using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Alvetro.Utils;

namespace NaviModel
{
    public partial class SyncRoot
    {
        /// <summary>
        /// SyncRoot's settings store: what this program and the master/remote services (AlvetroMaster,
        /// AlvetroRemote) share about the current role. Kept in HMD_Display_Settings\hmd_display_settings.ini
        /// under the machine's common application data, one "key=value" a line; no file shows the services'
        /// format, so this layout is the program's own.
        /// </summary>
        public static class Settings
        {
            /// <summary>Stand-alone (silent) viewer: a remote that does not sync.</summary>
            public static bool StandAlone;
            public static string MasterIP = "";
            public static string Port = NAVIPACHTTPSERVERSERVICE.ToString();
            /// <summary>The project folder the services serve files from (master) or put them in (remote).</summary>
            public static string ProjectPath = "";
            /// <summary>Whether the onshore supervisor takes over the master's project as a remote does.</summary>
            public static bool AllowSupervisorToSync;
            /// <summary>Whether the supervisor asks the master's service to start or to stop NaviPac.</summary>
            public static Constants.StartStopType StartStop = Constants.StartStopType.START;

            private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "ALVETRO", DISPLAYSETTINGSFOLDER, HMD_DISPLAY_SETTINGS_FILE);

            static Settings()
            {
                ReadSettingsFromFile();
            }

            public static void ReadSettingsFromFile()
            {
                if (!File.Exists(FilePath))
                    return;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    int i = line.IndexOf('=');
                    if (i < 0)
                        continue;
                    string key = line.Substring(0, i).Trim(), value = line.Substring(i + 1).Trim();
                    switch (key)
                    {
                        case "StandAlone": bool.TryParse(value, out StandAlone); break;
                        case "MasterIP": MasterIP = value; break;
                        case "Port": Port = value; break;
                        case "ProjectPath": ProjectPath = value; break;
                        case "AllowSupervisorToSync": bool.TryParse(value, out AllowSupervisorToSync); break;
                        case "StartStop": Enum.TryParse(value, out StartStop); break;
                    }
                }
            }

            /// <summary>Writes this program's role, the master's address and the project folder for the services.</summary>
            public static void WriteSettingsToFile()
            {
                if (!string.IsNullOrEmpty(IpAddress))
                    MasterIP = IpAddress;
                if (!string.IsNullOrEmpty(SyncRoot.Port))
                    Port = SyncRoot.Port;
                ProjectPath = GetProjectPathForServices();
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, new[]
                {
                    "Status=" + HmdStatus,
                    "MasterIP=" + MasterIP,
                    "Port=" + Port,
                    "StandAlone=" + StandAlone,
                    "ProjectPath=" + ProjectPath,
                    "AllowSupervisorToSync=" + AllowSupervisorToSync,
                    "StartStop=" + StartStop
                });
            }
        }

        /// <summary>What the master's service reports of the remotes it serves (one entry per remote, by host name).</summary>
        public class StatusReport
        {
            public List<Remote> remotes = new List<Remote>();

            public class Remote
            {
                public string HostName;
            }
        }

        /// <summary>The names under which the master serves its objects.</summary>
        public enum XMLDataModelObjects
        {
            MasterProjectFileObject
        }

        /// <summary>One lock per file path for reading project files from several threads.</summary>
        private static readonly ConcurrentDictionary<string, object> fileLockers = new ConcurrentDictionary<string, object>();

        /// <summary>The remotes the master has heard from, with the last time (UTC).</summary>
        public readonly Dictionary<IPAddress, DateTime> RemotesSeen = new Dictionary<IPAddress, DateTime>();

        /// <summary>References a remote could not resolve yet; retried while it runs as a remote.</summary>
        private readonly RefManagerForRemotes refManagerForRemotes = new RefManagerForRemotes();

        private bool _allowSupervisorToSync => Settings.AllowSupervisorToSync;

        public bool StandAlone
        {
            get => Settings.StandAlone;
            set => Settings.StandAlone = value;
        }

        /// <summary>The current project's folder; setting it records it for the services.</summary>
        public string ProjectPath
        {
            get => GetProjectPathForServices();
            set => Settings.ProjectPath = value;
        }

        /// <summary>The project folder as the services and the file lists use it.</summary>
        public static string GetProjectPathForServices()
        {
            return GlobalSingleton.DataModel.getProjectFolder() ?? "";
        }

        /// <summary>The project folder with a trailing backslash, to cut from full paths for relative ones.</summary>
        public string GetProjectPathForCreatingRelativePath()
        {
            var path = GetProjectPathForServices();
            return path.EndsWith(@"\") ? path : path + @"\";
        }

        /// <summary>The master's project file as the remote service puts it (under RemoteServiceFiles).</summary>
        public static string Get_RemotesMasterProjectFile_Path()
        {
            return Path.Combine(GlobalSingleton.DataModel.getProjectFolder(), "RemoteServiceFiles", "MasterProjectFile", "MasterProjectFile.xml");
        }

        /// <summary>Writes to the log file and, when open, to the sync log window.</summary>
        private static void Log(string message)
        {
            ECrashLog.writeLogLine("SyncRoot: " + message);
            if (logWindow != null)
                GlobalSingleton.MF_BeginInvoke(() => logWindow.LogMessage(message + "\n"));
        }

        /// <summary>The GUID elements of every syncable node of a master project file (children before parents).</summary>
        private static void GetAllMasterGuids(XDocument masterProjectFile, out List<XElement> masterElementGuids)
        {
            var guids = new ConcurrentBag<XElement>();
            GetAllCorrectMasterGuids(guids, GetManagerElements(masterProjectFile));
            masterElementGuids = guids.ToList();
        }

        /// <summary>This program's project tree as the sync compares it: each node's GUID, type, name, revision and children.</summary>
        private Dictionary<string, SelectablesInfo> GetProjectSelectablesAndInfo()
        {
            var projectSelectables = new Dictionary<string, SelectablesInfo>();
            var project = GlobalSingleton.DataModel.getSelectable<EProject>();
            int restartIndex = -1;
            do
            {
                restartIndex = CreateProjectSelectableDictionary(project, projectSelectables, restartIndex);
            } while (restartIndex != -1);
            return projectSelectables;
        }

        /// <summary>
        /// Adds the project's children (with their subtrees) to projectSelectables, from the child after
        /// startIndex on (all with -1). The tree may change while the sync runs: when it does, the index reached
        /// is returned so the caller goes on from there; -1 when all children are in.
        /// </summary>
        private static int CreateProjectSelectableDictionary(EProject project, Dictionary<string, SelectablesInfo> projectSelectables, int startIndex)
        {
            if (project == null)
                return -1;
            for (int i = startIndex + 1; i < project.m_Children.Count; i++)
            {
                try
                {
                    if (project.m_Children[i] is ENMSelectable sel)
                        projectSelectables[sel.GUID.ToString()] = CreateSelectablesInfo(sel);
                }
                catch (Exception e) when (e is InvalidOperationException || e is ArgumentOutOfRangeException)
                {
                    return i;
                }
            }
            return -1;
        }

        private static SelectablesInfo CreateSelectablesInfo(ENMSelectable sel)
        {
            var info = new SelectablesInfo { type = sel.GetTypeName(), name = sel.EModel.Name, revisionNumber = sel.RevisionNumber, sel = sel };
            info.SetGUID(sel.GUID);
            foreach (var child in sel.m_Children.OfType<ENMSelectable>().ToList())
                info.children[child.GUID.ToString()] = CreateSelectablesInfo(child);
            return info;
        }

        /// <summary>
        /// On a remote (or a supervisor allowed to sync) starts one sync pass against the master's project
        /// file in the background, unless the previous pass still runs.
        /// </summary>
        private void StartSynchronizationTask()
        {
            if (!UsesRemoteService() || (syncTask != null && !syncTask.IsCompleted))
                return;
            var projectSelectables = GetProjectSelectablesAndInfo();
            cancelToken = new CancellationTokenSource();
            syncTask = Task.Run(() => SyncMasterProjectFileToTree(projectSelectables), cancelToken.Token);
        }

        /// <summary>Leaves the master or remote role: the services stop and this program works on its own.</summary>
        public void GoOffline()
        {
            cancelToken?.Cancel();
            refManagerForRemotes.RemoveTimer();
            SetServiceRunning(HMDMASTERHTTPSERVERSERVICE_NAME, false);
            SetServiceRunning(HMDREMOTEHTTPCLIENTSERVICE_NAME, false);
            HmdStatus = HMD_Status.Offline;
            Settings.WriteSettingsToFile();
            Refresh(this);
        }

        /// <summary>Becomes the master unless it already is: the project goes out to the remotes through the master service.</summary>
        private void StartMasterOnCondition(HMD_Status oldState)
        {
            if (oldState == HMD_Status.Master)
                return;
            if (oldState == HMD_Status.Remote)
                SetServiceRunning(HMDREMOTEHTTPCLIENTSERVICE_NAME, false);
            HmdStatus = HMD_Status.Master;
            WriteMasterProjectToProjectFolder();
            Settings.WriteSettingsToFile();
            SetServiceRunning(HMDMASTERHTTPSERVERSERVICE_NAME, true);
            Refresh(this);
        }

        /// <summary>Becomes a remote of the master at serverip, unless it already is one of that master.</summary>
        private void StartRemoteOnCondition(string serverip, HMD_Status oldState)
        {
            if (string.IsNullOrEmpty(serverip))
            {
                GlobalSingleton.LogError("No master address, the remote is not started");
                return;
            }
            if (oldState == HMD_Status.Remote && serverip == IpAddress)
                return;
            if (oldState == HMD_Status.Master)
                SetServiceRunning(HMDMASTERHTTPSERVERSERVICE_NAME, false);
            IpAddress = serverip;
            HmdStatus = HMD_Status.Remote;
            Settings.WriteSettingsToFile();
            SetServiceRunning(HMDREMOTEHTTPCLIENTSERVICE_NAME, true);
            refManagerForRemotes.StartTimer();
            Refresh(this);
        }

        /// <summary>Moves the map view of every remote heard from to this program's present view.</summary>
        public void SendRemoteMapViewToCurrentLocation()
        {
            foreach (var ip in RemotesSeen.Keys.ToList())
                GlobalSingleton.DataModel.TransmitSendLocationFromSupervisorToRemote(ip);
        }

        /// <summary>Takes every synced object out of the master's project and so out of the remotes'.</summary>
        private void OnCleanMasterAndRemotes()
        {
            RemoveAllSyncedObjectsFromRemotes(getParent<EProject>());
        }

        /// <summary>The NaviSuite connection moved to another host: a remote follows it to that master.</summary>
        public void OnConnectionChange(NaviSuiteConnectionNode node)
        {
            string host = node.GetConnectionHost();
            if (host == IpAddress)
                return;
            IpAddress = host;
            if (IsRemote())
                TryStartRemote();
        }

        /// <summary>Starts or stops one of the services; a service that is not installed is reported.</summary>
        private static void SetServiceRunning(string serviceName, bool run)
        {
            try
            {
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
                if (service == null)
                {
                    if (run)
                        GlobalSingleton.LogError(serviceName + " service not found");
                    return;
                }
                if (run && service.Status == ServiceControllerStatus.Stopped)
                    service.Start();
                else if (!run && service.Status == ServiceControllerStatus.Running)
                    service.Stop();
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError(serviceName + ": " + e.Message);
            }
        }
    }
}
