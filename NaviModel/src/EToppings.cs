/*
 * Ties a selectable tree item to a file on disk and reports how that file stands against a master
 * project when remotes are in use. Serialize is the main path: when saving it writes the file
 * through Save() and then records a fingerprint and the path; when loading it moves files out of a
 * RemoteServiceFiles folder, then calls Load() on the stored path or on a path rebuilt under the
 * project directory. GetTreeNodeInfo and the context menu read the sync root to show lock bulbs
 * and to offer revision updates and comparison with master. The download helpers run a command
 * that fetches the master copy to a temp file and block until it ends, then either diff it line by
 * line or swap it in for the local file. Two small manager classes supply type names, display
 * names and a menu entry.
 */
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using JaldaZa;
using System;
using System.IO;
using System.Linq;

namespace NaviModel
{
    //=======================================================================================
    // BASE TOPPING
    //=======================================================================================
    public abstract class ETopping : ENMSelectable
    {
        /// <summary>
        /// Toppings show a name and a visibility toggle, but their children are not written out
        /// with them.
        /// </summary>
        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = true;
            pf.saveChildren = false;
        }
        private string _errorMessage;

        public override System.Drawing.Color GetTextColor()
        {
            return base.GetTextColor();
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            // With the HAS_REMOTES workspace setting off, only the base node info is shown and no
            // sync bulbs are added.
            if (!GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false))
                return;
            string description = "";

            string message = "";

            if (IsSyncableObject() && IsFiltered())
            {
                description += "The file is excluded from syncing in filter settings";
            }

            if (SyncRoot.UsesRemoteService())
            {

                if (IsLocalSelectable())
                {
                    message = "Local File";
                }
                else
                {
                    if (IsNotSynced())
                    {
                        // This assignment replaces any filter text gathered above, so an
                        // out-of-sync filtered file shows only "Sync Warning".
                        description = "Sync Warning\n";
                    }

                    if (!syncVisibility)
                    {
                        message += "Visibility is unlocked from master";
                    }
                }
            }

            if (!string.IsNullOrEmpty(description))
            {
                tni.status_bulps.Add(new StatusBulb(StatusBulbs.Type.FILE_ASSOCIATED_ERROR, description, "lock_off"));

            }


            // Bulb choice: a message with synced visibility gives one LOCAL_OBJECT bulb; unsynced
            // visibility gives the message bulb plus "Governed by Master"; nothing to report gives
            // "Governed by Master" alone. For example, a local file on a remote service with
            // syncVisibility true yields "Local File" as a LOCAL_OBJECT bulb. A description with
            // no message and synced visibility leaves only the error bulb above.
            if (!string.IsNullOrEmpty(message) && syncVisibility)
            {
                tni.status_bulps.Add(new StatusBulb(StatusBulbs.Type.LOCAL_OBJECT, message, "lock_off"));

            }
            else if (!syncVisibility)
            {
                tni.status_bulps.Add(new StatusBulb(StatusBulbs.Type.STATUS_BULB, message, "lock_off"));
                tni.status_bulps.Add(new StatusBulb(StatusBulbs.Type.STATUS_BULB, "Governed by Master", "lock_on"));
            }
            else if (string.IsNullOrEmpty(message) && string.IsNullOrEmpty(description))
            {
                tni.status_bulps.Add(new StatusBulb(StatusBulbs.Type.STATUS_BULB, "Governed by Master", "lock_on"));

            }

            return;

        }

        /// <summary>
        /// Finds the GUID element in the master project XML whose text equals this GUID and reads
        /// its sibling RevisionNumber. With no master file, no match or unparsable text, TryParse
        /// sets rev to 0, so the item counts as out of sync unless its own RevisionNumber is 0.
        /// Example: master 5 and local 4 returns true.
        /// </summary>
        public bool IsNotSynced()
        {
            bool result = false;
            int rev = -1;
            var xel = SyncRoot.CurrentMasterProjectFile?.Descendants("GUID").FirstOrDefault(x => x.Value == GUID.ToString())?.Parent?.Element("RevisionNumber");
            int.TryParse((string)xel, out rev);

            result = rev == RevisionNumber ? false : true;

            return result;
        }

        /// <summary>
        /// An empty path is never filtered; otherwise the blacklist check in FileUtils decides.
        /// </summary>
        public bool IsFiltered()
        {

            if (string.IsNullOrEmpty(FilePath))
                return false;

            return FileUtils.FilterBlacklistsWord(FilePath);
        }

        /// <summary>
        /// Returns false when there is no sync root; otherwise the sync root decides and its error
        /// text is kept in _errorMessage.
        /// </summary>
        public bool IsSyncedWithMaster()
        {


            var dataModel = GlobalSingleton.DataModel;

            var sync = dataModel.GetSyncRoot(false);
            if (sync == null)
                return false;
            if (sync.ToppingSuccessfullySyncedWithMaster(this, out _errorMessage))
                return true;
            return false;

        }


        /// <summary>
        /// Order matters: Save() runs before the path is serialized, so a file that Save copies
        /// into the project is stored under its new path. Save failures become serializer problems
        /// instead of exceptions.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // Save file - if should be saved

            if (ser.IsSaving() == true)
            {
                try
                {
                    Save();
                }
                catch (Exception e)
                {
                    ser.RegisterProblem("Could not save file: "+selFileInfo.filepath+" - "+ e.Message);
                }
            }

            // Serialize path
            try
            {
                if (ser.IsSaving() && !string.IsNullOrEmpty(selFileInfo.filepath))
                {
                    // A fingerprint is written only when saving with a non-empty path, and a
                    // failure to compute it is registered as a problem.
                    string fingerPrint = SyncRoot.GetFileFingerPrint(selFileInfo.filepath);
                    ser.SerializeString(ref fingerPrint, "FileFingerPrint", fingerPrint);
                }
            }
            catch (Exception e)
            {
                ser.RegisterProblem("Could not get files finger print: " + selFileInfo.filepath + " - " + e.Message);
            }

            // These local functions let SerializeFile both read and assign the path field,
            // whichever direction the serializer runs.
            string getFileName() { return selFileInfo.filepath; }
            void setFileName(string n) { selFileInfo.filepath = n; }

            ser.SerializeFile(getFileName, setFileName, "File");

            // Load the file - if should

            if (ser.IsLoading())
            {
                // The folder check ignores case. The target copy is deleted and then replaced by a
                // copy of the file; if that throws, an info alert is raised and the original path
                // is kept.
                if (selFileInfo.filepath != null && selFileInfo.filepath.ToLower().Contains("RemoteServiceFiles\\".ToLower()))
                {
                    var newFP = selFileInfo.filepath.Replace("RemoteServiceFiles\\", "");
                    try
                    {
                        System.IO.File.Delete(newFP);
                        System.IO.File.Copy(selFileInfo.filepath, newFP);
                        selFileInfo.filepath = newFP;
                    }
                    catch (Exception e)
                    {

                        AlertAbout.Info("Sync2995", "Moving from RemoteServiceFiles Failed " + e.ToString() +" , attempting to copy");

                    }
                }




                if (selFileInfo.filepath != null && selFileInfo.filepath != "")
                {
                    if (System.IO.File.Exists(selFileInfo.filepath) || System.IO.Directory.Exists(selFileInfo.filepath))
                    {
                        Load();
                    }
                    else
                    {
                        // Rebuilds the path by appending ever longer tails of the stored path to
                        // the directory of the project file. Example: stored
                        // C:\old\proj\data\a.txt under D:\p tries D:\p\a.txt, then
                        // D:\p\data\a.txt, then D:\p\proj\data\a.txt, and so on. The loop keeps
                        // going after a hit, so every existing candidate is loaded and the last
                        // one found is kept.
                        var project_path = Path.GetDirectoryName(ser.m_sFile);
                        var paths = selFileInfo.filepath.Split('\\');
                        bool foundPath = false;
                        for (int i = paths.Length - 1; i >= 0; --i)
                        {
                            var newPath = project_path;
                            for (int j = i; j < paths.Length; ++j)
                                newPath += "\\" + paths[j];

                            if (System.IO.File.Exists(newPath) || System.IO.Directory.Exists(newPath))
                            {
                                selFileInfo.filepath = newPath;
                                Load();
                                foundPath = true;
                            }
                        }

                        // When no candidate exists, a problem is registered and the path is
                        // cleared to null.
                        if (!foundPath)
                        {
                            ser.RegisterProblem("File not found: " + selFileInfo.filepath);
                            selFileInfo.filepath = null;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Never returns null; a null path reads as "".
        /// </summary>
        public string FilePath
        {
            get
            {
                if (selFileInfo.filepath == null)
                    return "";
                return selFileInfo.filepath;
            }
        }

        protected EBoundingBox m_BoundingBox_cm = new EBoundingBox();
        protected DateTime m_dtLastSave = DateTime.Now;
        /// <summary>
        /// The name keeps the file extension. If another topping already has the same path, the
        /// name gets a numbered suffix; a null argument clears both path and name to "".
        /// </summary>
        protected void SetFilePath(string sFile)
        {
            if (sFile != null)
            {
                selFileInfo.filepath = sFile;
                FileInfo fi = new FileInfo(selFileInfo.filepath);
                EModel.Name = fi.Name;

                var dm = GlobalSingleton.DataModel;
                var exist = dm.getSelectables<ETopping>().FirstOrDefault(o => o.selFileInfo.filepath == selFileInfo.filepath && !o.Equals(this));
                if (exist != null) // Ensure unique name also
                {
                    EModel.Name = getUniqueName(fi.Name);
                }
            }
            else
            {
                selFileInfo.filepath = "";
                EModel.Name = "";
            }
        }

        /// <summary>
        /// If another topping shares this path, the path itself, not only the name, is replaced
        /// with one from EUtil.getUniqueFilename.
        /// </summary>
        protected void EnsureUniqueFileContainerName()
        {
            if (selFileInfo.filepath != null)
            {
                var dm = GlobalSingleton.DataModel;
                var org = dm.getSelectables<ETopping>().FirstOrDefault(o => o.selFileInfo.filepath == selFileInfo.filepath && !o.Equals(this));
                if (org != null && !org.Equals(this))
                    // Ensure unique path again for files stored in the pac-tree that shares name. 
                    selFileInfo.filepath = EUtil.getUniqueFilename(selFileInfo.filepath);
            }
        }
        /// <summary>
        /// Strips the extension, then tries the bare name, then _1, _2 and so on against the names
        /// of all toppings, this one included. Example: with "map.txt" and "map_1.txt" taken it
        /// returns "map_2.txt". Any exception gives null.
        /// </summary>
        protected string getUniqueName(string name)
        {
            try
            {
                var ext = Path.GetExtension(name);
                name = name.Substring(0, name.Length - ext.Length);
                string postfix = "";
                for (int i = 0; ; ++i)
                {
                    var n = name + postfix + ext;
                    var dm = GlobalSingleton.DataModel;
                    var names = dm.getSelectables<ETopping>().Select(o => o.EModel.Name);
                    if (!names.Contains(n))
                    {
                        return n;
                    }
                    postfix = "_" + (i + 1).ToString();
                }
            }
            catch (Exception) { }
            return null;
        }

        public override string getSyncFile()
        {
            return FilePath;
        }

        /// <summary>
        /// Unlike SetFilePath, the name here drops the extension and no uniqueness check is made.
        /// </summary>
        public bool LoadNow(string fn)
        {
            selFileInfo.filepath = fn;
            EModel.Name = Path.GetFileNameWithoutExtension(selFileInfo.filepath);
            return Load();
        }

        /// <summary>
        /// Base implementation loads nothing and reports failure; subclasses override it to read
        /// their file.
        /// </summary>
        protected virtual bool Load()
        {
            return false;
        }
        /// <summary>
        /// Acts only when the path exists on disk. The RemoteServiceFiles segment is removed from
        /// the path string only, without moving the file. The file is copied to the project save
        /// path for its name, with its current extension; the path changes only when they differ
        /// and the copy succeeds. The last write time is recorded either way.
        /// </summary>
        protected virtual void Save()
        {
            if (selFileInfo.filepath == null)
                return;
            if (!File.Exists(selFileInfo.filepath))
                return;

            if (selFileInfo.filepath.ToLower().Contains("RemoteServiceFiles\\".ToLower()))
            {
                selFileInfo.filepath = selFileInfo.filepath.Replace("RemoteServiceFiles\\", "");
            }

            string currentExt = Path.GetExtension(selFileInfo.filepath);

            string sFile = GetDataModel().GetSavePath(EModel.Name);

            sFile = EUtil.ensureExtension(sFile, currentExt);
            if (selFileInfo.filepath != sFile && DataModel.copyToProject(selFileInfo.filepath, sFile))
            {
                selFileInfo.filepath = sFile;
            }
            SetLastWriteTime();
        }

        /// <summary>
        /// A non-zero child signature is added to the dirty check, so changes in child revision
        /// numbers count as changes to this item.
        /// </summary>
        protected override void AddAdditionalChecksForLastWrittenDateTime(DirtyCheck dc)
        {
            base.AddAdditionalChecksForLastWrittenDateTime(dc);

            // Include child revision number in the dirty check
            int childRevSum = ComputeChildRevisionSignature();
            if (childRevSum != 0)
                dc.add(childRevSum);
        }

        /// <summary>
        /// Order-dependent hash of child revision numbers: start at 17, and for each child take
        /// (sum * 31) XOR revision. Example: one child at revision 3 gives 17*31 = 527, and 527 ^ 3
        /// = 524. Overflow wraps in the default unchecked context. No children gives 0, which the
        /// caller skips.
        /// </summary>
        private int ComputeChildRevisionSignature()
        {
            var children = this.getSelectables<ENMSelectable>();
            if (children == null || children.Count == 0)
                return 0;

            int sum = 17;
            foreach (var child in children)
                sum = sum * 31 ^ child.RevisionNumber;
            return sum;
        }

        protected override string getFileOrFolderAssociated()
        {
            return selFileInfo.filepath;
        }

        /// <summary>
        /// Returns null when no valid bounding box has been computed yet.
        /// </summary>
        public override EVector3D GetCenterPositionENZ_cm()
        {
            if (m_BoundingBox_cm.IsValid)
                return m_BoundingBox_cm.Center;
            return null;
        }

        public override EBoundingBox GetBoundingBox()
        {
            if (m_BoundingBox_cm.IsValid)
                return m_BoundingBox_cm;
            return base.GetBoundingBox();
        }

        /// <summary>
        /// Item order must match OnContextMenuCommand: "Update Remotes" (master only), then the
        /// comparison entry between separators (remote service only).
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            if (SyncRoot.IsMaster())
                items.Add("Update Remotes");

            if (SyncRoot.UsesRemoteService())
            {
                items.Add(new System.Windows.Forms.ToolStripSeparator());

                items.Add("Show Comparison with Master");
                items.Add(new System.Windows.Forms.ToolStripSeparator());
            }
        }
        /// <summary>
        /// The base consumes its own indices and returns what is left. Each item added here
        /// decrements the index in the same order as GetContextMenuItems, and the remainder goes
        /// back to derived classes.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
			nIndex = base.OnContextMenuCommand(nIndex);

            if (SyncRoot.IsMaster())
            {
                if (nIndex-- == 0)
                {
                    onUpdateRemotes();
                }
            }

            if (SyncRoot.UsesRemoteService())
        {
            if (nIndex-- == 0)
            {
                CompareFileWithMaster();
            }

            }

            return nIndex;
        }


        /// <summary>
        /// Toggles the filter: a filtered file is removed from the filter, any other file is added
        /// under "Remote".
        /// </summary>
        private void UpdateFilter()
        {
            if (IsFiltered())
            {
                
                RemoveFromFilter();
            }
            else {

                AddToFilter();
            }

        }
        private void AddToFilter()
        {
            FileUtils.AddFilterToFile(FilePath, "Remote");

        }
        private void RemoveFromFilter()

        {
            FileUtils.RemoveFilter(this.FilePath);

        }

        /// <summary>
        /// "Update Remotes" only bumps the revision number.
        /// </summary>
        private void onUpdateRemotes()
        {

            UpdateRevisionNumber();
        }
        /// <summary>
        /// Used to compare current object (of some type) to the one on master
        /// Shows the difference in a message box
        /// </summary>
        private void CompareFileWithMaster()
        {

            string tempPath = "";
            var sync = GlobalSingleton.DataModel.GetSyncRoot(false);

            // The download runs as a command, and WaitForFinished blocks until it ends. The lambda
            // captures the local tempPath and passes it by ref, so the result is visible after the
            // wait.
            var op = GlobalSingleton.addCommand("Download " + EModel.Name + " From Master",
                (o, progress) =>
                {
                    DownloadFileToTempPath(sync, ref tempPath);

                }, null);
            op.WaitForFinished(false);
            // A null temp path gives a warning, while an empty one, such as after a swallowed
            // download error, returns silently below.
            if (tempPath == null)
            {
                Alvetro.Utils.EMessageBox.ShowWarning("Download of file failed", "File Compare");
                return;
            }
            string file1Path = this.selFileInfo.filepath;
            string file2Path = tempPath;

            string message = "";

            if (string.IsNullOrEmpty(selFileInfo.filepath))
            {
                return;
            }
            if (string.IsNullOrEmpty(tempPath))
            {
                return;
            }
            // CompareFiles returns null when the comparison fails and "" when every line matches.
            string diff = CompareFiles(file1Path, file2Path);
            if (diff == null)
            {
                message = "Couldn't compare files";
            }
            else
            {
                if (string.IsNullOrEmpty(diff))
                {
                    diff = "Files Match";
                }
                message = diff;
            }

            Alvetro.Utils.EMessageBox.Show(message);



        }

        /// <summary>
        /// Takes 2 text-files and generated a string contining the difference, used in the function CompareFileWithMaster
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        protected virtual string CompareFiles(string s1, string s2)
        {
            System.IO.StreamReader file1 = new System.IO.StreamReader(s1);
            System.IO.StreamReader file2 = new System.IO.StreamReader(s2);

            string diff = CompareLineByLine(file1, file2);

            file1.Close();
            file2.Close();

            return diff;
        }

        static string CompareLineByLine(StreamReader sr1, StreamReader sr2)
        {
            int lineCount = 0;
            string diff = "";

            while (true)
            {
                try
                {

                    string line1 = sr1.ReadLine();
                    string line2 = sr2.ReadLine();
                    if (line1 == null && line2 == null)
                    {
                        break;
                    }
                    lineCount++;
                    if (line1 == line2)
                        continue;
                    diff += "Error line " + lineCount + "\n";
                    diff += (line1 ?? "\n");
                    diff += (line2 ?? "\n");

                    diff += "\n\n";

                }
                catch
                {

                    break;
                }
            }



            return diff;
        }
        /// <summary>
        /// Needs a remote service and a saved path. A zero-length download means master has no such
        /// file: a result of 1 leaves everything as is, 0 deletes the local file and removes this
        /// item from its parent, and any other result goes on to the replacement below.
        /// </summary>
        public void DownloadFromMaster()
        {
            if (!SyncRoot.UsesRemoteService()) return;
            if (string.IsNullOrEmpty(FilePath))
            {
                Alvetro.Utils.EMessageBox.ShowWarning("Current Object Not Saved in project", "Please Save Project");
                return;
            }


            string tempPath = "";
            var sync = GlobalSingleton.DataModel.GetSyncRoot(false);

            var op = GlobalSingleton.addCommand("Download " + EModel?.Name + " From Master",
                (o, progress) =>
                {
                    DownloadFileToTempPath(sync, ref tempPath);

                }, null);
            op.WaitForFinished(false);
            if (string.IsNullOrEmpty(tempPath)) return;

            var fi = EFile.GetFileInfo(tempPath);
            if (fi != null && fi.Length == 0)
            {
                int rc = Alvetro.Utils.EMessageBox.ShowWarning("No Matching Master File Found", "Remove File?", "Yes|No");
                if (rc == 1)
                    return;
                else if (rc == 0)
                {
                    File.Delete(FilePath);
                    m_Parent.RemoveChild(this, RemoveEvents.all);
                    return;
                }
            }
            // The NMRunline children are removed before the local file is replaced by the
            // downloaded one. A static object file is then reloaded from the new content.
            foreach (var child in getSelectables<Runline.NMRunline>())
                RemoveChild(child, RemoveEvents.all);

            File.Delete(FilePath);
            if (selFileInfo.filepath != null)
                File.Move(tempPath, selFileInfo.filepath);



            if (this is NaviPacStaticObjectFile file)
            {

                file.Reload();
            }

        }

        /// <summary>
        /// The relative path is made by removing the local project path string from FilePath.
        /// RemoteGoneLocalException is swallowed, leaving tempPath unchanged.
        /// </summary>
        private void DownloadFileToTempPath(SyncRoot sync, ref string tempPath)
        {
            var localprojectPath = sync?.GetProjectPathForCreatingRelativePath();

            var fileRelativeToRoot = FilePath.Replace(localprojectPath, "");
            try
            {
                tempPath = sync?.DownloadFileAsTemp(fileRelativeToRoot);
            }
            catch (RemoteGoneLocalException)
            {
            }
        }


        #region Helpers for the DynamicParameterBlockIterfaceImpl //DynamicParameterUiIterfaceImpl.cs
        /// <summary>
        /// Helper method for the DynamicParameterBlockIterfaceImpl to manipulate with the Filepath.
        /// Will make it easier to take VERY old project files, just to read their parameters.
        /// </summary>
        /// <returns>The same as "FilePath", previously "selFileInfo.filepath".</returns>
        string dur() { return selFileInfo.filepath; }

        /// <summary>
        /// Helper method for the DynamicParameterBlockIterfaceImpl to manipulate with the Filepath.
        /// Will make it easier to take VERY old project files, just to read their parameters.
        /// </summary>
        /// <param name="n">What to set 'Filepath' to.</param>
        void dus(string n) { selFileInfo.filepath = n; }
        #endregion
    }
    //=======================================================================================
    // TOPPING MANAGER 
    //=======================================================================================
    public class EToppingManager : ENMSelectable
    {
        /// <summary>
        /// The type name "TOPPINGS" identifies the type, while the constructor passes "Toppings" as
        /// the display name.
        /// </summary>
        static public string s_GetTypeName() { return "TOPPINGS"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public EToppingManager() : base("Toppings") { ; }
    }

    //=======================================================================================
    // MISSION MANAGER 
    //=======================================================================================
    internal class RovMissionManager : ENMSelectable
    {
        static public string s_GetTypeName() { return "RovMissions"; }
        public override string GetTypeName() { return s_GetTypeName(); }


        public RovMissionManager() : base("ROV Missions") { ; }

        /// <summary>
        /// Adds a "New mission..." entry that calls s_onRovMission with null.
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            var wrap = new ContextWrap(this, items);
            wrap.add("New mission...", () => RovMission_Not_Used.s_onRovMission(null));
        }
    }
}
