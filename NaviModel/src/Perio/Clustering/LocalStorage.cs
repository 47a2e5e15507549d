/*
 * Saves the PerioConfig as PerioConfig.xml in a Config folder under the program data folder, and
 * loads it back. The constructor starts a saving thread that sleeps on an event. RequestSaveConfig
 * wakes it, and it writes only when the guard's revision differs from the last one saved, retrying
 * on a timer after a failed write. LoadConfig reads the file according to its Version attribute
 * into the group, radio and buoy dictionaries, keyed by each item's Id element. It records the
 * loaded revision so the unchanged config is not written back. Failures raise an alert, are logged
 * and return false instead of throwing.
 */
using Alvetro.Common;
using Alvetro.Common.AlertCenter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace NaviModel.Perio.Clustering
{
    /// <summary>
    /// Doing this inside a separate subclass to work with one instance it self of the cluster manager us, instead of for every user - which is really not possible.
    /// </summary>
    internal class LocalStorage : IDisposable
    {
        /// <summary>
        /// Auto-reset: each Set releases one WaitOne. Several Sets before the thread waits cause
        /// only one wake-up.
        /// </summary>
        private AutoResetEvent thereIsSomethingToSave_Event = new AutoResetEvent(false);

        /// <summary>
        /// Only LatestRevision and GetLatestFullConfig are used through this view.
        /// </summary>
        private IConfigReadOnly configGuard;
        private Thread savingThread;
        /// <summary>
        /// Checked by the saving loop after each wake-up; StopThread sets it and then signals.
        /// </summary>
        private bool killThread;

        //Cached value is used to prevent serialization from the main thread. 
        private uint lastSavedRevision = 0;

        /// <summary>
        /// 30000 ms between attempts after a failed save.
        /// </summary>
        protected int fileSaveRetryInterval_ms = 1000 * 30; //30 seconds break until retry.

        public LocalStorage(IConfigReadOnly config)
        {
            // The path ends in a separator because the file path is built by plain concatenation.
            // A FolderPath set without a trailing separator would join the folder name and the
            // file name into one name.
            FolderPath = Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "Config\\");

            this.configGuard = config;

            // Not marked as a background thread, so it keeps running until Dispose stops it.
            this.savingThread = new Thread(SavingConfig_Thread);
            this.savingThread.Start();
        }

        public void Dispose()
        {
            StopThread();
        }

        public string FolderPath { get; set; }

        /// <summary>
        /// Values of 1000 or less are ignored and the previous interval stays.
        /// </summary>
        public int FileSaveRetryInterval_ms
        {
            get
            {
                return this.fileSaveRetryInterval_ms;
            }
            set
            {
                if (value > 1000)
                {
                    this.fileSaveRetryInterval_ms = value;
                }
            }
        }

        public void RequestSaveConfig(bool forceSave = false)
        {
            // Setting this to 0 makes the revision check differ, so the current config is written
            // even if it is already saved. For example, with saved revision 7 and the guard at 7,
            // 0 ≠ 7 and it saves. Nothing is written when the guard's revision is itself 0.
            lastSavedRevision = 0;
            thereIsSomethingToSave_Event.Set();
        }

        private void StopThread()
        {
            // The flag is set before the signal so the woken thread sees it when the loop
            // condition is tested.
            killThread = true;
            thereIsSomethingToSave_Event.Set();
        }

        private void SavingConfig_Thread()
        {
            // Set after a failed write so that the next wait times out after
            // fileSaveRetryInterval_ms and the save is tried again without a new request.
            bool retry_sendingUpdate = false;
            do
            {
                if (retry_sendingUpdate)
                {
                    thereIsSomethingToSave_Event.WaitOne(fileSaveRetryInterval_ms);
                }
                else
                {
                    thereIsSomethingToSave_Event.WaitOne();
                }

                // lastSavedRevision is read and written on this thread and on callers' threads
                // without a lock.
                if (lastSavedRevision != configGuard.LatestRevision())
                {
                    PerioConfig cached_copy = null;
                    if (configGuard?.GetLatestFullConfig(out cached_copy) == true && cached_copy != null)
                    {
                        if (Internal_SaveConfig(cached_copy))
                        {
                            // Records the revision of the copy actually written. Changes
                            // registered during the write leave the guard ahead, so the next
                            // wake-up saves again.
                            lastSavedRevision = cached_copy.revision;
                            retry_sendingUpdate = false;
                        }
                        else
                        {
                            retry_sendingUpdate = true;
                        }
                    }
                }
            }
            while (killThread == false && true);
        }

        /// <summary>
        /// Builds a Perio root with Version and Revision attributes and a PerioManagerData element
        /// holding Groups, Radios and Buoys, in that order. The stored XElements are added as they
        /// are. ParseXmlV1 reads this same layout back.
        /// </summary>
        private bool Internal_SaveConfig(PerioConfig root)
        {
            if (root == null)
            {
                return false;
            }

            //Save to folder
            string folderName = FolderPath;
            // Creates the folder on first save; failure to create it ends the save as a failure,
            // which makes the saving thread retry.
            if (Directory.Exists(folderName) == false)
            {
                try
                {
                    Directory.CreateDirectory(folderName);
                }
                catch (Exception)
                {
                    AlertAbout.Error("Perio ClusterManager", "[Perio] Failed to save configuration. Cannot find nor create the directory '" + FolderPath + "'.");
                    GlobalSingleton.LogError($"[Perio] Failed to save configuration. Cannot find nor create the directory '{FolderPath}'.");
                    return false;
                }
            }

            XElement main = new XElement("Perio",
                new XAttribute("Version", root.version),
                new XAttribute("Revision", root.revision)
                );

            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), main);


            XElement perioManagerRoot = new XElement("PerioManagerData");

            main.Add(perioManagerRoot);

            // Supports all file versions.
            {
                var groups = new XElement("Groups");
                foreach (var item in root.groups)
                {
                    groups.Add(item.Value);
                }
                perioManagerRoot.Add(groups);

                var radios = new XElement("Radios");
                foreach (var item in root.radios)
                {
                    radios.Add(item.Value);
                }
                perioManagerRoot.Add(radios);

                var buoys = new XElement("Buoys");
                foreach (var item in root.buoys)
                {
                    buoys.Add(item.Value);
                }
                perioManagerRoot.Add(buoys);
            }

            string path = folderName + "PerioConfig.xml";
            try
            {
                // FileMode.Create replaces any existing file of the same name.
                using (FileStream sw = File.Open(path, FileMode.Create))
                {
                    doc.Save(sw);

                    return true;
                }
            }
            catch (Exception)
            {
                AlertAbout.Error("Perio ClusterManager", "[Perio] Failed to save configuration, because it cannot write the file '" + path + "'.");
                GlobalSingleton.LogError($"[Perio] Failed to save configuration, because it cannot write the file '{path}'.");
                return false;
            }

        }

        /// <summary>
        /// All three lists must be present, even if empty. Missing parts throw an XmlException,
        /// which LoadConfig catches and reports.
        /// </summary>
        protected bool ParseXmlV1(XDocument xmlSource, ref PerioConfig result)
        {
            XElement workerRoot = xmlSource.Root.Element("PerioManagerData");

            if (workerRoot == null)
            {
                throw new XmlException("Missing PerioManagerData tag");
            }

            XElement groups = workerRoot.Element("Groups");
            XElement radios = workerRoot.Element("Radios");
            XElement buoys = workerRoot.Element("Buoys");

            if (groups == null || radios == null || buoys == null)
            {
                throw new XmlException("Missing one or more of the lists for; Groups, Buoys and/or Radios");
            }

            foreach (var item in groups.Elements())
            {
                ParseXmlV1_GroupRadioOrBuoy(item, ref result.groups, "groups");
            }

            foreach (var item in buoys.Elements())
            {
                ParseXmlV1_GroupRadioOrBuoy(item, ref result.buoys, "buoys");
            }

            foreach (var item in radios.Elements())
            {
                ParseXmlV1_GroupRadioOrBuoy(item, ref result.radios, "radios");
            }

            return true;
        }

        /// <summary>
        /// The Id child element must parse as a Guid. Dictionary.Add throws on a duplicate Id,
        /// which also ends in LoadConfig's catch.
        /// </summary>
        private void ParseXmlV1_GroupRadioOrBuoy(XElement item, ref Dictionary<Guid, XElement> targetList, string humanFriendlyItemName_plural)
        {
            string idString = (string)item.Element("Id");
            Guid id = Guid.Empty;
            if (!Guid.TryParse(idString, out id))
            {
                throw new XmlException($"Id for one or more {humanFriendlyItemName_plural} was missing or invalid");
            }

            targetList.Add(id, item);
        }

        /// <summary>
        /// Locks the configGuard field.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public bool LoadConfig(out PerioConfig root)
        {
            // Starts from version 1 and revision 0; on failure the caller gets whatever was filled
            // before the error.
            root = new PerioConfig();

            bool returnValue = false;
            XDocument doc = null;
            string path = FolderPath + "PerioConfig.xml";

            // A missing file is not an error: the empty config is returned with true, and the file
            // is created when the config is first saved.
            if (File.Exists(path) == false)
            {
                //Allow the system to run without config. The file it is then created on a modification of the storage.
                this.lastSavedRevision = root.revision;
                return true;
            }

            // Checked even though only reading follows, and a failure here returns false with the
            // file unread.
            if (CanWriteToDirectory(FolderPath) == false)
            {
                AlertAbout.Error("Perio ClusterManager", "[Perio] Does not have write permissions to the folder of the config file '" + path + "'. Please verify access permissions in windows.");
                GlobalSingleton.LogError($"[Perio] Does not have write permissions to the folder of the config file '{path}'. Please verify access permissions in windows.");
                return false;
            }

            //Load root File
            try
            {
                // File.Open with only a mode uses read/write access, so a read-only file fails
                // here.
                using (FileStream seri = File.Open(path, FileMode.Open))
                {
                    doc = XDocument.Load(seri);
                }
            }
            catch (Exception)
            {
                AlertAbout.Error("Perio ClusterManager", "[Perio] Failed to load configuration from file, because it failed to interpret the file '" + path + "'. Your file is likely corrupt.");
                GlobalSingleton.LogError($"[Perio] Failed to load the configuration from file, because it failed to interpret the file '{path}'. Your file is likely corrupt.");
                return false;
            }

            try
            {
                // Casting an absent attribute to uint? gives null. Non-numeric text throws a
                // FormatException. Both end in the catch below.
                uint? parsedVersion = (uint?)doc.Root.Attribute("Version");
                if (parsedVersion == null)
                {
                    throw new XmlException("Version number is missing or invalid");
                }
                root.version = parsedVersion.Value;

                uint? parsedRevision = (uint?)doc.Root.Attribute("Revision");
                if (parsedRevision == null)
                {
                    throw new XmlException("Revision number is missing or invalid");
                }
                root.revision = parsedRevision.Value;

                //Parse according to the documents version. Backwards compablility guard.
                if (root.version == 1)
                {
                    returnValue = ParseXmlV1(doc, ref root);
                }
                else
                {
                    throw new XmlException($"Unknown version number: {root.version}");
                }
            }
            catch (Exception e)
            {
                AlertAbout.Error("Perio ClusterManager", "[Perio] Failed to read configuration from file. Cause: " + e.Message +". File: '" + path + "'.");
                GlobalSingleton.LogError($"[Perio] Failed to load the configuration from file. Cause: {e.Message}. File: '{path}'." );
                return false;
            }

            if (returnValue)
            {
                // Marks the loaded revision as saved so the saving thread does not rewrite the
                // same content.
                this.lastSavedRevision = root.revision;
            }

            return returnValue;
        }

        private bool CanWriteToDirectory(string directoryPath)
        {
            string demandPath = directoryPath;

            PermissionSet permissions = new PermissionSet(PermissionState.None);

            FileIOPermission writePermission = new FileIOPermission(FileIOPermissionAccess.Write, demandPath);

            permissions.AddPermission(writePermission);

            // Compares a write demand with the AppDomain's code-access permission set, not with
            // the file system's access rules.
            return permissions.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
        }
    }
}
