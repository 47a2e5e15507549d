/*
 * Keeps one process-wide registry of photogrammetry providers keyed by name, either the local
 * provider under "NaviModel" or a server address, and stores the known server names as YAML in the
 * temp folder. The singleton's constructor reads that file and installs each listed name.
 * GetActiveProviderList and SavedKnown read the file again, so loading must stay repeatable. Each
 * provider gets the shared cache folder when it is installed, and again whenever SetLocalCache
 * changes it. SerializeSFM and SerializeDense save a running process; on load they return
 * reconnect placeholders that look the process up again by provider name and id.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using YamlDotNet.Serialization;

namespace NaviModel.Photogrammetry
{
    public sealed class PhotogrammetryProviderManager
    {
        /// <summary>
        /// Created together with the type, so the first access to Instance runs LoadSaved and may
        /// contact servers.
        /// </summary>
        private static readonly PhotogrammetryProviderManager instance = new PhotogrammetryProviderManager();
        /// <summary>
        /// Field initializers run before the constructor body, so providers and local_cache_path
        /// are ready when LoadSaved installs providers.
        /// </summary>
        private Dictionary<string, PhotogrammetryProvider> providers = new Dictionary<string, PhotogrammetryProvider>();

        private string local_cache_path = EUtil.getTempFolder();

        private PhotogrammetryProviderManager()
        {
            LoadSaved();
        }

        /// <summary>
        /// Called again from GetActiveProviderList, so it must stay repeatable: names already
        /// present only get their cache path refreshed and are not added twice. Returns the names
        /// read from the saved file.
        /// </summary>
        private List<string> LoadSaved()
        {
            var serverFullNames = new List<string>();
            // A missing file gives an empty list, but the local entries below are still tried.
            if (File.Exists(SavedServersFileName))
            {
                var ser = new Deserializer();
                ListOfSavedServers list_of_saved_servers;
                using (var reader = File.OpenText(SavedServersFileName))
                {
                    list_of_saved_servers = ser.Deserialize<ListOfSavedServers>(reader);
                }                
                // An empty YAML document, or one without ServerFullNames, leaves the list empty
                // instead of null.
                if (list_of_saved_servers?.ServerFullNames != null)
                    serverFullNames = list_of_saved_servers.ServerFullNames;

                foreach (var name in serverFullNames)
                {
                    // A server that cannot be reached, or that reports photogrammetry as
                    // unavailable, throws from the ServerPhotogrammetryProvider constructor. The
                    // stack trace is logged and the remaining names are still tried.
                    try
                    {
                        InstallNewProvider(name);
                    }
                    catch (Exception ex)
                    {
                        PhotogrammetryUtils.cmdUtils.GetPlatform().LogMessage(ex.StackTrace);
                    }
                }
            }
            // The local provider and the server at localhost:4566 are registered only when both
            // local installations are present. A failure to reach localhost:4566 is ignored, so
            // that entry is simply left out.
            if (PhotogrammetryUtils.InstallationManager.IsSLAMInstalled &&
                PhotogrammetryUtils.InstallationManager.IsAliceInstalled)
            {
                InstallNewProvider("NaviModel");
                try
                {
                    InstallNewProvider("localhost:4566");
                }
                catch { }
            }
            return serverFullNames;
        }

        public void SavedKnown()
        {
            var sol = new ListOfSavedServers();
            // Names already in the saved file are kept, even when they could not be installed now,
            // and merged with the ones installed in this session.
            var saved = LoadSaved();
            // LoadSaved runs first, so providers it has just installed, including "NaviModel" and
            // the localhost entry, are written too. Example: providers {NaviModel, a:1} plus a
            // file listing b:2 that fails to connect gives NaviModel, a:1, b:2. Union drops
            // duplicates.
            sol.ServerFullNames = providers.Keys.Union(saved).ToList();
            // Replaces the whole file.
            using (var reader = new StreamWriter(SavedServersFileName))
            {
                var ser = new SerializerBuilder().Build();
                string yaml = ser.Serialize(sol);
                reader.Write(yaml);
            }
        }

        public static PhotogrammetryProviderManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// One fixed file under the temp path, not one per project, so every project sees the same
        /// list.
        /// </summary>
        private static string SavedServersFileName => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "nm_photogrammetry.srv");

        public void InstallNewProvider(string name, bool addGui = true)
        {
            GlobalSingleton.LogMessage("New Photogrammentry Provider at " + name);
            // A repeated name, as happens on each LoadSaved pass or each reconnect poll, only
            // refreshes the cache path, so no second provider or tree node is created.
            if (providers.ContainsKey(name))
            {
                GetProvider(name).SetLocalCache(local_cache_path);
                return;
            }
            // Only the exact name "NaviModel" selects the local provider; any other string is
            // treated as a server address. If the server constructor throws, the method exits
            // before the tree node is added.
            if (name.Equals("NaviModel"))
            {
                InstallNewProvider("NaviModel", new LocalPhotogrammetryProvider());
            }
            else
            {
                InstallNewProvider(name, new ServerPhotogrammetryProvider(name));
            }
            if (addGui)
                GlobalSingleton.DataModel.GetOnlineManager(true)?.AddChild(new ProviderGUI(name));
        }

        /// <summary>
        /// Adds without checking: Dictionary.Add throws ArgumentException on a name already
        /// present. The string overload checks for that first.
        /// </summary>
        public void InstallNewProvider(string name, PhotogrammetryProvider provider)
        {
            provider.SetLocalCache(local_cache_path);
            providers.Add(name, provider);
        }
        public List<string> GetActiveProviderList()
        {
            // Reads the file again so that servers which have become reachable are installed
            // before the names are listed.
            LoadSaved();
            return providers.Keys.ToList();
        }

        public PhotogrammetryProvider GetProvider(string name)
        {
            return providers[name];//throws exception if not found
        }
        /// <summary>
        /// Example: path "proj" gives "proj\PhotogrammetryCache". Existing providers are updated
        /// here; providers added later receive the path in InstallNewProvider.
        /// </summary>
        public void SetLocalCache(string path)
        {
            local_cache_path = Path.Combine(path, "PhotogrammetryCache");
            foreach (var pair in providers)
            {
                pair.Value.SetLocalCache(local_cache_path);
            }
        }
        public class ListOfSavedServers
        {
            public List<string> ServerFullNames;
        }

        /// <summary>
        /// On save it writes whatever the process serializes, and nothing for null. On load it does
        /// not rebuild the process. It reads the "processId" and "provider" keys (empty when
        /// absent), the same keys ReconnectClientSFM.Serialize writes, and returns a placeholder
        /// that finds the running process when it is polled.
        /// </summary>
        public PhotogrammetryProcess SerializeSFM(Connectable context, PhotogrammetryProcess process, ESerializer ser)
        {
            if (ser.IsSaving())//saving?
            {
                if (process != null)
                    process.Serialize(ser);
                return process;
            }
            else
            {
                string processId = "";
                string providerName = "";
                ser.SerializeString(ref processId, "processId", "");
                ser.SerializeString(ref providerName, "provider", "");

                return new ReconnectClientSFM(context, providerName, processId);
            }
        }
        /// <summary>
        /// Same as SerializeSFM for dense processes, with ReconnectClientDense as the placeholder.
        /// </summary>
        public PhotogrammetryProcessDense SerializeDense(ConnectableDense context, PhotogrammetryProcessDense process, ESerializer ser)
        {
            if (ser.IsSaving())//saving?
            {
                if (process != null)
                    process.Serialize(ser);
                return process;
            }
            else
            {
                string processId = "";
                string providerName = "";
                ser.SerializeString(ref processId, "processId", "");
                ser.SerializeString(ref providerName, "provider", "");

                return new ReconnectClientDense(context, providerName, processId);
            }
        }

        /// <summary>
        /// Tree node for one provider; working chooses between the green "Connected" bulb and the
        /// red "Lost" bulb. A node built with the parameterless constructor starts as "Zombie" with
        /// working false, and stays "Lost" unless loading reinstalls its provider.
        /// </summary>
        private class ProviderGUI : ENMSelectable
        {
            string providerName;
            bool working;
            public ProviderGUI() { EModel.Name = "Zombie"; }
            public ProviderGUI(string name)
            {
                EModel.Name = "Photogrammetry@" + name;
                this.providerName = name;
                working = true;
            }
            public override void Serialize(ESerializer ser)
            {
                ser.SerializeString(() => EModel.Name, (n) => EModel.Name = n, "displayName", "");
                ser.SerializeString(ref providerName, "providerName", "");
                if (ser.IsLoading())
                {
                    try
                    {//try to restore
                        // addGui is false because this node already exists. If reinstalling
                        // throws, working keeps its previous value.
                        PhotogrammetryProviderManager.Instance.InstallNewProvider(providerName,false);
                        working = true;
                    }
                    catch
                    {
                    }
                }
            }
            public override void GetTreeNodeInfo(TreeNodeInfo tni)
            {
                base.GetTreeNodeInfo(tni);
                if (working)
                {
                    tni.status_bulps.Add(StatusBulbs.Type.BulpGreen, "Connected");
                    tni.sequenceMessage = "Connected";
                }
                else
                {
                    tni.status_bulps.Add(StatusBulbs.Type.BulpRed, "Lost");
                    tni.sequenceMessage = "Lost";
                }
            }
        };
    }
}
