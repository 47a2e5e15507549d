using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace NaviModel.OceanBottomNode.ServerAccessStorage
{
    /// <summary>
    /// Lazy holder for one shared ServerAccessInfoManager; the manager type itself stays publicly
    /// constructible.
    /// </summary>
    public sealed class ServerAccessInfoService
    {

        private ServerAccessInfoService()
        {
        }

        public static ServerAccessInfoManager Instance
        {
            get
            {
                // Double-checked lock: the outer test skips the lock once the instance exists, the
                // inner test stops two threads that both saw null from each creating one.
                if (instance == null)
                {
                    lock (_locker)
                    {
                        if (instance == null)
                        {
                            instance = new ServerAccessInfoManager();
                        }
                    }
                }
                return instance;
            }
        }

        private static readonly object _locker = new object();
        private static ServerAccessInfoManager instance = null;
    }

    /// <summary>
    /// Keeps login entries keyed by address and port, loading the XML file on first use and writing
    /// it back only on Save or a forced add.
    /// </summary>
    public class ServerAccessInfoManager
    {
        private readonly object _locker = new object();
        protected ServerAccessInfoContainer container = null;

        /// <summary>
        /// Adds a new server access information or replaces an existing one
        /// </summary>
        /// <param name="info">Access information to be added</param>
        /// <param name="errorMessage">An errormessage. If empty, everything went OK; otherwise, something went wrong</param>
        /// <param name="forceSave">If true, changes to server access information is serialized immediately</param>
        /// <returns></returns>
        public bool AddServerAccessInfo(ServerAccessInfo info, out string errorMessage, bool forceSave = false)
        {
            lock (_locker)
            {
                // Loads lazily so an add before any Load still merges with what is already on
                // disk.
                if (container == null)
                {
                    if (!UnprotectedLoad(out errorMessage))
                    {
                        return false;
                    }
                }
                // Called while holding _locker; this works because C# locks are re-entrant for the
                // same thread. Its "not found" message stays in errorMessage even when the add
                // succeeds.
                var oldInfo = GetAccessInfoForServer(info.ServerAddress, info.Port, out errorMessage);
                if (oldInfo != null)
                    container.ServerAccessInfoList.Remove(container.ServerAccessInfoList.First(x => x.ServerAddress.Equals(info.ServerAddress) && x.Port == info.Port));
                // Stores a copy so later changes to the caller's object do not alter the stored
                // list.
                container.ServerAccessInfoList.Add(new ServerAccessInfo(info));
                if (forceSave)
                {
                    if (!UnprotectedSave(out errorMessage))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Get login information for a specific server given by its IP-address and port
        /// </summary>
        /// <param name="serverAddress">IP-address of the server</param>
        /// <param name="serverPort">IP-port of the server</param>
        /// <param name="errorMessage">An errormessage. If empty, everything went OK; otherwise, something went wrong. 
        /// If the returned value != null, errormassage should be ignored.</param>
        /// <returns>Login information requested</returns>
        public ServerAccessInfo GetAccessInfoForServer(IPAddress serverAddress, int serverPort, out string errorMessage)
        {
            errorMessage = string.Empty;
            lock (_locker)
            {
                if (container == null)
                    if (!UnprotectedLoad(out errorMessage))
                        return null;
                // Throws if any stored entry has a null ServerAddress.
                var info = container.ServerAccessInfoList.FirstOrDefault(x => x.ServerAddress.Equals(serverAddress) && x.Port == serverPort);
                if (info == null)
                {
                    errorMessage = "No login information stored for this server";
                    return null;
                }
                // Returns a copy so callers cannot change the stored entry without going through
                // AddServerAccessInfo.
                return new ServerAccessInfo(info);
            }
        }

        /// <summary>
        /// Load serialized access information from file
        /// </summary>
        /// <param name="errorMessage">An errormessage. If empty, everything went OK; otherwise, something went wrong</param>
        /// <returns></returns>
        public bool Load(out string errorMessage)
        {
            lock (_locker)
            {
                return UnprotectedLoad(out errorMessage);
            }
        }

        /// <summary>
        /// Callers must already hold _locker. A missing file counts as success with an empty list,
        /// and a successful load replaces any unsaved in-memory changes.
        /// </summary>
        private bool UnprotectedLoad(out string errorMessage)
        {
            errorMessage = string.Empty;
            var serializer = new XmlSerializer(typeof(ServerAccessInfoContainer));
            string sserializationFilePath = string.Empty;
            if (!GetFullPathForFile(out sserializationFilePath, out errorMessage))
                return false;
            //If file not exists, just create a new container and make sure 'Save' is called every time something is updated 
            if (!File.Exists(sserializationFilePath))
            {
                container = new ServerAccessInfoContainer();
                return true;
            }
            // A file that is not valid XML for this type makes Deserialize throw, and that
            // exception is not caught here.
            using (FileStream fs = new FileStream(sserializationFilePath, FileMode.Open))
            {
                var tmpcontainer = (ServerAccessInfoContainer)serializer.Deserialize(fs);
                if (tmpcontainer == null)
                {
                    errorMessage = "Error reading content of file";
                    return false;
                }
                container = tmpcontainer;
                return true;
            }
        }
        /// <summary>
        /// Serialize the content to the assigned file
        /// </summary>
        /// <param name="errorMessage">An errormessage. If empty, everything went OK; otherwise, something went wrong</param>
        /// <returns></returns>
        public bool Save(out string errorMessage)
        {
            lock (_locker)
            {
                return UnprotectedSave(out errorMessage);
            }
        }
        private bool UnprotectedSave(out string errorMessage)
        {
            errorMessage = string.Empty;
            var serializer = new XmlSerializer(typeof(ServerAccessInfoContainer));
            string sserializationFilePath = string.Empty;
            if (!GetFullPathForFile(out sserializationFilePath, out errorMessage))
                return false;
            // Save before any load fails with an empty message, although the doc comments treat an
            // empty message as success.
            if (container == null)
            {
                errorMessage = "";
                return false;
            }
            // FileMode.Create truncates the existing file, so an exception during Serialize can
            // leave it partly written.
            using (FileStream fs = new FileStream(sserializationFilePath, FileMode.Create))
            {
                serializer.Serialize(fs, container);
            }
            return true;
        }

        /// <summary>
        /// Resolves the file as &lt;program data folder&gt;\OBN\ServerAccessList.xml and creates
        /// the OBN folder when it is missing.
        /// </summary>
        protected static bool GetFullPathForFile(out string sfullPath, out string errorMessage)
        {
            sfullPath = string.Empty;
            errorMessage = string.Empty;
            string appDataFolder = null;
            if (!GetApplicationDataPath(out appDataFolder))
            {
                errorMessage = "Could not find path to file";
                return false;
            }
            string folder = appDataFolder + "\\OBN";
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            sfullPath = folder + "\\ServerAccessList.xml";
            return true;
        }

        /// <summary>
        /// Any exception while locating or creating the folder is swallowed and reported only as
        /// false.
        /// </summary>
        protected static bool GetApplicationDataPath(out string sfullPathToApplication)
        {
            try
            {
                string PDF = Alvetro.Utils.EUtil.GetProgramDataFolder();
                if (!Directory.Exists(PDF))
                    Directory.CreateDirectory(PDF);
                sfullPathToApplication = PDF;
                return true;
            }
            catch
            {
                sfullPathToApplication = string.Empty;
            }
            return false;
        }
    }
}
