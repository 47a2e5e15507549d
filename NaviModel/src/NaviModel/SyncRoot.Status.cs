using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace NaviModel
{
    /// <summary>
    /// The role of this program among the displays that share one project (master, remotes,
    /// onshore supervisor) and what each role may do. The role is one per program, so it is static.
    /// </summary>
    public partial class SyncRoot
    {
        public enum HMD_Status
        {
            Offline,
            Master,
            Remote,
            Supervisor
        }

        /// <summary>This program's role; Offline (working locally) until a service starts.</summary>
        public static HMD_Status HmdStatus { get; set; } = HMD_Status.Offline;

        /// <summary>The master's project file as last received (null before the first sync).</summary>
        public static XDocument CurrentMasterProjectFile;

        /// <summary>Set while nodes are re-read from the master's file, so reading them does not count as an edit.</summary>
        public static bool preventUpdateRevision;

        /// <summary>The GUID elements of the master's file the last sync compared against.</summary>
        public ConcurrentBag<XElement> masterElementGuids = new ConcurrentBag<XElement>();

        /// <summary>Whether the next long run without a master project file is told to the user (re-armed by OnNoMasterProjectFileFound).</summary>
        private bool ShowNoMasterProjectFileErrorToUser = true;

        /// <summary>The nodes a sync must not bring back (removed here on purpose).</summary>
        private readonly List<SelectablesInfo> preventResyncSelectables = new List<SelectablesInfo>();

        /// <summary>The node's type name in project files (ESelectable's default, the class name).</summary>
        public static string s_GetTypeName() => nameof(SyncRoot);

        public static HMD_Status GetStatus() => HmdStatus;

        public static bool IsRemote() => HmdStatus == HMD_Status.Remote;

        public static bool IsSupervisor() => HmdStatus == HMD_Status.Supervisor;

        public static bool IsLocal() => HmdStatus == HMD_Status.Offline;

        public static bool IsMasterOrOffline() => IsMaster() || IsLocal();

        public static bool IsSupervisedMaster() => IsMaster() && isSupervised;

        public static bool IsUnSupervisedMaster() => IsMaster() && !isSupervised;

        /// <summary>A master starts or stops being supervised (at its supervisor's request).</summary>
        public static void SetSupervised(bool supervised) => isSupervised = supervised;

        /// <summary>Remotes and the supervisor get the project through the remote (client) service.</summary>
        public static bool UsesRemoteService() => IsRemote() || IsSupervisor();

        /// <summary>The master, or a program working on its own, owns the project and may change it.</summary>
        public static bool HasMasterCapabilities() => IsMasterOrOffline();

        /// <summary>Waypoints and runlines go to NaviPac from the one that owns the project.</summary>
        public static bool CanSendNormalNaviPacMessage() => HasMasterCapabilities();

        /// <summary>Supervisor requests and acknowledges go to the master from the programs that use the remote service.</summary>
        public static bool CanSendOnshoreNaviPacMessagesAndAcks() => UsesRemoteService();

        /// <summary>True when ip is the loopback address or one of this machine's addresses.</summary>
        public static bool isLocalIP(string ip)
        {
            if (!IPAddress.TryParse(ip, out IPAddress address))
                return false;
            if (IPAddress.IsLoopback(address))
                return true;
            return Dns.GetHostAddresses(Dns.GetHostName()).Contains(address);
        }

        /// <summary>True when no file is at path, or when it can be opened for exclusive writing now.</summary>
        public static bool IsFileClosedOrNotExist(string path)
        {
            if (!File.Exists(path))
                return true;
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>Makes this program the master of the current project.</summary>
        public static void OnMasterRequest(Dictionary<string, string> dictionary)
        {
            GlobalSingleton.DataModel.GetSyncRoot(true)?.TryStartMaster();
        }

        /// <summary>Makes this program a remote of the master it is connected to.</summary>
        public static void OnRemoteRequest(Dictionary<string, string> dictionary)
        {
            GlobalSingleton.DataModel.GetSyncRoot(true)?.TryStartRemote();
        }
    }

    /// <summary>
    /// What the sync knows of one node of this program's project tree: its GUID, type, name and
    /// revision, and its children by GUID; compared against the master's project file.
    /// </summary>
    public class SelectablesInfo
    {
        public string Guid;
        public string type;
        public string name;
        public int revisionNumber;
        /// <summary>The node itself.</summary>
        public ENMSelectable sel;
        public Dictionary<string, SelectablesInfo> children = new Dictionary<string, SelectablesInfo>();

        public void SetGUID(Guid guid)
        {
            Guid = guid.ToString();
        }
    }
}
