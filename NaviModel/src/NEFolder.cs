/*
 * Mirrors a folder of a NaviEdit SQL database as a node in the navigation tree, with its
 * subfolders and blocks as child nodes. OnTimer drives a polling cycle: at most once every 10
 * seconds a worker thread loads the whole folder tree into newLoadTree. A later tick applies that
 * tree with doUpdateDB, which reconciles child folders and blocks by ID, recurses into subfolders
 * and re-sorts when the structure changed. The worker and OnTimer share the connection, error and
 * refresh flags, and after 12 consecutive failed loads the folder removes itself from its parent.
 * The context menu and the public import methods open NaviEdit tools and import tracks, DTMs,
 * point clouds, waterfalls and pipetracker data, and most of them choose blocks through the shared
 * getBlocksFromUser dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

using ZenbeDex;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.PointCloud;
using SelroNor;
using Alvetro.GDAL;
using Alvetro.GeneralObject;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using PhotogrammetryUtils;
using static SelroNor.NEDBAccess;
using System.Data.SqlClient;
using CaltaTec;
using NaviModel.SVProfiles;

namespace NaviModel
{
    /// <summary>
    /// A tree node for one database folder. The root is built from a login, and each subfolder
    /// wraps one NaviEditFolder as its entry.
    /// </summary>
    public class NEFolder : NEEntry
    {
        /// <summary>
        /// Orders ENMSelectable items by name, case-insensitively through ToLower. If x is not an
        /// ENMSelectable it sorts after y, and if only y is not one, y sorts first. Because x is
        /// checked first, two such objects compare as 1.
        /// </summary>
        private class nameComparer : IComparer
        {
            public int Compare(Object x, Object y)
            {
                if (!(x is ENMSelectable)) return 1;
                if (!(y is ENMSelectable)) return -1;
                ENMSelectable a = (ENMSelectable)y,
                              b = (ENMSelectable)x;
                // b holds x and a holds y, so this compares x to y: "alpha" against "Beta" gives a
                // negative result.
                return String.Compare(b.EModel.Name.ToLower(), a.EModel.Name.ToLower());
            }
        }
        /// <summary>
        /// Sort order for m_Children after a reconcile. Folders come before blocks, and folders are
        /// ordered by name under the invariant culture. Blocks are grouped SVP before survey, then
        /// ordered by start time. Any pair that is neither two blocks nor two folders and contains
        /// no folder compares as equal.
        /// </summary>
        private class timeComparer : IComparer
        {
            public int Compare(Object x, Object y)
            {
                NEBlock a = x as NEBlock;
                NEBlock b = y as NEBlock;
                if (a != null && b != null) return compareBlocks(a, b);

                NEFolder c = x as NEFolder;
                NEFolder d = y as NEFolder;
                if (c != null && d != null) return compareFolders(c, d);

                if (x is NEFolder) return -1;
                else if (y is NEFolder) return 1;
                else return 0;
            }
            private int compareFolders(NEFolder a, NEFolder b)
            {
                return String.Compare(a.EModel.Name, b.EModel.Name, StringComparison.InvariantCulture);
            }
            private int compareBlocks(NEBlock a, NEBlock b)
            {
                if (a.isSvProfileBlock() && b.isSurveyBlock()) // Move SVP blocks above survey blocks.
                {
                    return -1;
                }
                if (a.isSurveyBlock() && b.isSvProfileBlock()) // Move survey blocks below SVP blocks
                {
                    return 1;
                }
                // Every other pair of blocks, including two of the same kind or types other than
                // SVP and survey, falls back to start time. The casts require both entries to be
                // NaviEditBlocks.
                DateTime at = ((NaviEditBlock)a.entry).StartTime;
                DateTime bt = ((NaviEditBlock)b.entry).StartTime;
                return at.CompareTo(bt);
            }
        }


        /// <summary>
        /// Worker that runs either a database load (wUpdateDB) or a connection reset (wResetSQL).
        /// OnTimer starts it, polls it and clears it once its state is Stopped, so only one of
        /// these runs at a time through this slot.
        /// </summary>
        private Thread updateThread = null;
        /// <summary>
        /// Result handed from the worker to OnTimer. The worker writes it, and OnTimer applies it
        /// with doUpdateDB and then sets it back to null.
        /// </summary>
        private loadTree newLoadTree = null;
        /// <summary>
        /// Outcome of the last load, drawn as the root's status bulb.
        /// </summary>
        bool _isConnectedToDsn = false;
        /// <summary>
        /// Set by the worker when a load failed or the connection status changed. OnTimer clears it
        /// and calls Refresh so the bulb is redrawn.
        /// </summary>
        bool _forceConnectionToDsnRefresh = false;
        /// <summary>
        /// Failure flag for the current run. It is cleared before each load or reset starts and is
        /// read by OnTimer once the worker has stopped.
        /// </summary>
        bool updateDBError = false;
        /// <summary>
        /// Number of consecutive failed loads. Any successful run resets it, and reaching 12
        /// removes this folder from its parent.
        /// </summary>
        int failedRuns = 0;

        public override string GetTypeName()
        {
            return "NETreeNode";
        }
        public override string ToString()
        {
            return GetLabel();
        }
        public override string GetLabel()
        {
            return EModel.Name;
        }

        /// <summary>
        /// lastRefresh starts at MinValue, so the first OnTimer tick starts a load at once; later
        /// loads start at least 10 seconds apart. lastSQLReset also starts at MinValue, which
        /// CheckReset replaces on its first call.
        /// </summary>
        DateTime lastRefresh = DateTime.MinValue;
        DateTime lastSQLReset = DateTime.MinValue;
        DateTime lastSQLConnect = DateTime.Now;
        /// <summary>
        /// Root node: named after the login's database, with its entry taken from
        /// rootFolder(login).
        /// </summary>
        public NEFolder(DbLogin login)
            : base(login.SQLDataBase, rootFolder(login))
        { }
        /// <summary>
        /// Subfolder node, created by doUpdateDB_Folders for a folder found in a new load tree.
        /// </summary>
        private NEFolder(NaviEditFolder folder)
            : base(folder.name, folder)
        { }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);

            // Shows the survey and SVP block counts side by side, for example "5 | 2".
            tni.sequenceMessage = GetChildCountMessageBlocksAndSVPs();

            // Only the root, and only once it has an entry, shows the connection bulb.
            if (isRoot() && entry!= null)
            {
                AddDatabaseStatusBulp(_isConnectedToDsn, ref tni.status_bulps);
            }
        }

        private string GetChildCountMessageBlocksAndSVPs()
        {
            // Counts the children that match the predicate through getChildCountMessage. A null or
            // empty message becomes "0", so both halves of the result always show a number.
            string blockMsg = getChildCountMessage((ESelectable sel) =>
            {
                if (!(sel is NEBlock))
                    return false;

                NEBlock block = (NEBlock)sel;
                return block.isSurveyBlock();
            });
            
            if(String.IsNullOrEmpty(blockMsg))
            {
                blockMsg = "0";
            }
            

            // The same count, restricted to sound-velocity-profile blocks.
            string svpMsg = getChildCountMessage((ESelectable sel) =>
            {
                if (!(sel is NEBlock))
                    return false;

                NEBlock block = (NEBlock)sel;
                return block.isSvProfileBlock();
            });
            if(String.IsNullOrEmpty(svpMsg))
            {
                svpMsg = "0";
            }

            // With 5 survey blocks and no SVP blocks this returns "5 | 0".
            return blockMsg + " | " + svpMsg;
        }

        /// <summary>
        /// Adds exactly one bulb: READY when connected, NOTCONNECTED otherwise.
        /// </summary>
        private static void AddDatabaseStatusBulp(bool isConnectedToDsn, ref StatusBulbs bulp)
        {
            if(isConnectedToDsn)
            {
                bulp.Add(new StatusBulb(StatusBulbs.Type.READY, "Connected"));

            }
            else
            {
                bulp.Add(new StatusBulb(StatusBulbs.Type.NOTCONNECTED, "Not connected"));
            }
        }

        /// <summary>
        /// A folder whose parent is not an NEFolder, including one with no parent, is the root.
        /// Only the root shows connection status, login details and the bulb.
        /// </summary>
        private bool isRoot()
        {
            return !(m_Parent is NEFolder);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            if (isRoot() && (entry != null))
            {
                // Points the grid at the login object so the three read-only rows bind to it. The
                // keys match login members such as SQLServerName and SQLDataBase. The client
                // object is set back to this folder afterwards so any later rows bind to the
                // folder again.
                dgc.currentClientObject = entry.db.dbLogin;

                dgc.addString("Authentication", "auth", "Authentication type").setReadOnly(true);
                dgc.addString("Server", "SQLServerName", "SQL Server name").setReadOnly(true);
                dgc.addString("Database", "SQLDataBase", "Database name").setReadOnly(true);

                dgc.currentClientObject = this;

            }
        }

        /// <summary>
        /// Looks up the SV profile manager in the global data model. Both the menu builder and the
        /// command handler call this, so the optional item is shown and handled under the same
        /// condition.
        /// </summary>
        private bool HasSvpManagerLoaded(out NMSVProfileManager svpManager)
        {
            //Look for SVProfileManager
            svpManager = GlobalSingleton.DataModel.getSelectable<NMSVProfileManager>();
            return svpManager != null;
        }

        public override List<String> collectDatabases()
        {
            List<String> comtop = new List<String>();

            comtop.Add("naviedit://" + entry.db.dbLogin.SQLServerName + ";" + entry.db.dbLogin.SQLDataBase);

            return comtop;
        }

        public override bool CanRemoveChild(ESelectable sel)
        {
            //We never want to remove remote data from navigation app
            return false;
        }

        /// <summary>
        /// Reconciles child blocks with the blocks of a freshly loaded tree, matched by ID. Matches
        /// are updated in place and taken off a work list, unknown IDs become new NEBlocks, and
        /// blocks left on the list are removed as remote deletions. Returns true only when a block
        /// was added or removed, so the caller re-sorts. Example: children {1,2,3} and tree {2,3,4}
        /// update 2 and 3, add 4 and remove 1.
        /// </summary>
        private bool doUpdateDB_Blocks(loadTree tree)
        {
            bool ret = false;

            List<NEBlock> blocks = new List<NEBlock>();
            foreach (var v in m_Children)
            {
                if (v is NEBlock)
                {
                    blocks.Add((NEBlock)v);
                }
            }
            foreach (NaviEditBlock nb in tree.blocks)
            {
                // Blocks that showInTree rejects are neither added nor matched. An existing child
                // whose tree block is of such a type therefore stays on the work list and is
                // removed below.
                if (!showInTree(nb))
                    continue;

                bool exist = false;
                foreach (NEBlock b in blocks)
                {
                    if (b.entry.ID == nb.ID)
                    {
                        b.doUpdateDB(nb);
                        exist = true;
                        // The removal is followed at once by break, so the foreach does not
                        // continue over the changed list. Whatever remains after the outer loop is
                        // absent from the tree.
                        blocks.Remove(b);
                        break;
                    }
                }
                if (!exist)
                {
                    // New blocks are made by the factory with the project's NaviEdit settings and
                    // added without logging.
                    AddChildNoLog(NaviEdit.NEBlockFactory.Create(nb, GetDataModel().projectSettings.navieditSettings));
                    ret = true;
                }
            }
            foreach (NEBlock b in blocks)
            {
                RemoveChildNoLog(b, ESelectable.RemoveEvents.RemoveRemote);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Only these five block types are mirrored in the tree; every other type is filtered out.
        /// </summary>
        private bool showInTree(NaviEditBlock b)
        {
            return false
                || b.blockType == blockTypes.Survey
                || b.blockType == blockTypes.SOUND_VEL
                || b.blockType == blockTypes.ImageCapture
                || b.blockType == blockTypes.Navipac
                || b.blockType == blockTypes.Custom
                ;
        }

        /// <summary>
        /// Folder counterpart of doUpdateDB_Blocks, matching subfolders by ID. It calls doUpdateDB
        /// on each matched or new subfolder, so one call reconciles a whole subtree. Returns true
        /// only when a subfolder was added or removed at this level; changes deeper down re-sort
        /// those subfolders themselves.
        /// </summary>
        private bool doUpdateDB_Folders(loadTree tree)
        {
            bool ret = false;

            List<NEFolder> folders = new List<NEFolder>();
            foreach (var v in m_Children)
            {
                if (v is NEFolder)
                {
                    folders.Add((NEFolder)v);
                }
            }

            foreach (loadTree t in tree.subFolders)
            {
                NEFolder fold = null;
                foreach (NEFolder f in folders)
                {
                    if (f.entry.ID == t.folder.ID)
                    {
                        fold = f;
                        folders.Remove(f);
                        break;
                    }
                }
                if (fold == null)
                {
                    // A new subfolder is added first and then filled by the doUpdateDB call below,
                    // the same way as an existing one.
                    fold = new NEFolder(t.folder);
                    AddChildNoLog(fold);
                    ret = true;
                }
                fold.doUpdateDB(t);
            }

            foreach (NEFolder f in folders)
            {
                RemoveChildNoLog(f, ESelectable.RemoveEvents.RemoveRemote);
                ret = true;
            }


            return ret;
        }

        /// <summary>
        /// Returns true for the root and false for any subfolder.
        /// </summary>
        private bool doUpdateDB_Connections(loadTree tree)
        {
            if (isRoot())
                return true;

            return false;
        }

        /// <summary>
        /// Applies one load tree to this folder. It takes the new entry, renames a non-root folder
        /// whose name changed, and reconciles folders, then blocks. Only when something changed
        /// does it sort the children with timeComparer and refresh the node.
        /// </summary>
        private void doUpdateDB(loadTree tree)
        {
            // The entry is replaced on every load, so later users of entry (ID matching, menus,
            // SQL) see the latest folder record.
            _entry = (NaviEditEntry)tree.folder;
            bool doSort = false;
            // The root's tree has parentID -1, so the root keeps the database name given at
            // construction.
            if (EModel.Name != tree.folder.name && tree.parentID != -1)
            {//Don't update name of root node
                EModel.Name = tree.folder.name;
                doSort = true;
            }

            doSort |= doUpdateDB_Folders(tree);
            doSort |= doUpdateDB_Blocks(tree);

            if (doSort)
            {
                m_Children.Sort(new timeComparer());
                Refresh(this);
            }
        }

        private void wResetSQL()
        {
            // Runs on the worker thread started by CheckReset.
            entry.db.ResetConnection();
        }

        /// <summary>
        /// Worker-thread body: loads the whole tree from the database into newLoadTree for OnTimer
        /// to apply. Only database-access and SQL exceptions are caught, and each marks the folder
        /// disconnected and the run as failed. A null tree returned without an exception counts as
        /// disconnected but not as a failure.
        /// </summary>
        private void wUpdateDB()
        {
            bool prevConnectionStatus = _isConnectedToDsn;
            try
            {
                newLoadTree = loadEverything(entry.db);
                _isConnectedToDsn = (newLoadTree != null);
            }
            catch (NEDBAccessException err)
            {
                GlobalSingleton.LogMessage("Error loading block: " + err.Message);
                _isConnectedToDsn = false;
                updateDBError = true;
            }
            catch (SqlException err)
            {
                GlobalSingleton.LogMessage("Error loading block: " + err.Message);
                _isConnectedToDsn = false;
                updateDBError = true;
            }
            // Requests a redraw from OnTimer after any failure or any change in connection status,
            // for example going from connected to a null result.
            _forceConnectionToDsnRefresh = updateDBError || _isConnectedToDsn != prevConnectionStatus;

            // The slot stays set until OnTimer sees this thread stopped, counts the result and
            // clears it.
        }
        /// <summary>
        /// Timer-driven state machine. It passes the tick to the MBE calibrations and redraws when
        /// the worker asked for it. It then applies a pending load tree, or starts a new load when
        /// idle and 10 seconds have passed, or, once the worker has stopped, records success or
        /// failure. Every path returns false.
        /// </summary>
        public override bool OnTimer(Int32 ticks)
        {
            foreach (NaviModel.MBE.MBECalibration c in getSelectables<NaviModel.MBE.MBECalibration>())
            {
                c.OnTimer(ticks);
            }
            if (_forceConnectionToDsnRefresh)
            {
                _forceConnectionToDsnRefresh = false;
                Refresh(this);
            }
            // A pending tree is applied here rather than on the worker. The tick then ends, so the
            // stopped thread is collected on a later tick.
            if (newLoadTree != null)
            {
                doUpdateDB(newLoadTree);
                newLoadTree = null;
                return false;
            }
            // Reads the field once so the checks below all act on the same thread object.
            Thread ut = updateThread;
            if (ut == null)
            {
                // Idle, but less than 10 seconds since the last start, so wait. With lastRefresh
                // at MinValue the first tick always starts a load.
                if ((DateTime.Now - lastRefresh).TotalSeconds < 10.0)
                {
                    return false;
                }


                // This clears the field before each load. wUpdateDB sets it when the load fails.
                updateDBError = false;
                updateThread = new Thread(wUpdateDB);
                try
                {
                    updateThread.Start();
                }
                catch (Exception ex)
                {

                    GlobalSingleton.LogError($"Failed to start UpdateDB thread with this error message: {ex.Message}");

                }
                // Start time of this load; the next one may begin 10 seconds later.
                lastRefresh = DateTime.Now;
                return false;
            }
            // The thread is in any state other than Stopped, so check again next tick.
            if (ut.ThreadState != System.Threading.ThreadState.Stopped)
            {
                return false;
            }
            // Clearing the slot lets the next idle tick start a new load, while updateDBError
            // still holds this run's outcome.
            updateThread = null;

            if (updateDBError)
            {
                failedRuns++;
                // Loads start at least 10 seconds apart, so 12 consecutive failures span roughly
                // two minutes or more. The action fires only when the count is exactly 12.
                if (failedRuns == 12)
                {
                    EMessageBox.Show("No response from NaviEdit SQL server\nGiving up after 2 minutes.", "Connection Error", MessageIcon.Stop);
                    // Fjern mig fra træet.
                    m_Parent.RemoveChild(this, ESelectable.RemoveEvents.RemoveRemote);
                }
            }
            else
            {
                failedRuns = 0;
            }
            return false;
        }
        /// <summary>
        /// Starts a connection reset in the shared worker slot when no worker is running and more
        /// than 30 seconds have passed since the last reset; returns true when it starts one. The
        /// first call only records the time, so the earliest reset comes over 30 seconds after that
        /// call. Because the reset uses updateThread, OnTimer waits for it and, with updateDBError
        /// cleared here, counts it as a successful run.
        /// </summary>
        private bool CheckReset(Thread updThr)
        {
            if (updThr == null)
            {
                if (lastSQLReset == DateTime.MinValue) lastSQLReset = DateTime.Now;
                if ((DateTime.Now - lastSQLReset).TotalSeconds > 30.0)
                {
                    updateDBError = false;
                    updateThread = new Thread(wResetSQL);
                    try
                    {
                        updateThread.Start();
                    }
                    catch (Exception ex)
                    {

                        GlobalSingleton.LogError($"Failed to start ResetSQL thread with this error message: {ex.Message}");

                    }
                    lastSQLReset = DateTime.Now;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the folder's menu after the base class items. The order and conditions here must
        /// match OnContextMenuCommand, which maps the chosen index back to an item by position.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Job Planner...");
            // Header Editor and Data Editor appear only when CanLoadHeaderEditorOrDataEditor
            // allows them for this database and server.
            if (CanLoadHeaderEditorOrDataEditor(DatabaseName, ServerName))
            {
                items.Add("Header Editor...");
                items.Add("Data Editor...");
            }
            

            items.Add(new ToolStripSeparator());
            items.Add("Preview all tracks");
            items.Add("Hide all tracks");
            items.Add(new ToolStripSeparator());
            items.Add("Import track...");
            items.Add("Import MBE points to DTM...");
            // The Database item is handled by onImportPointsToNewPointCloud and the Memory item by
            // onImportPointsToPointCloud.
            items.Add("Import points to Point Cloud (Database)...");
            items.Add("Import points to Point Cloud (Memory)...");
            items.Add("Import pipetracker...");
            items.Add(new ToolStripSeparator());
            items.Add("Patch Test...");
            // The three DEBUG items appear only in a test version.
            if (DataModel.IsTestVersion())
            {
                items.Add("DEBUG Patch Test write .xyz file...");
                items.Add("DEBUG Make backscatter images...");
                items.Add("DEBUG Backscatter workbench...");
            }
            items.Add("TPU Planning...");

            //Look for SVProfileManager
            NMSVProfileManager svpManager;
            if (HasSvpManagerLoaded(out svpManager))
            {
                items.Add(new ToolStripSeparator());

                items.Add("Connect SV profile manager");
            }
        }

        /// <summary>
        /// The base class handles its own items and returns the index left over. Each nIndex-- == 0
        /// test fires for one item and shifts the index for the rest, and the remainder is returned
        /// to the caller. The conditional groups repeat the conditions of GetContextMenuItems so
        /// each position maps to the same item; the separators have no counterpart here.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            // Example: if the base leaves 0, Job Planner opens; if it leaves 1 and the editors are
            // available, the Header Editor opens.
            if (nIndex-- == 0) onJobPlanner();
            if (CanLoadHeaderEditorOrDataEditor(DatabaseName, ServerName))
            {
                if (nIndex-- == 0) onHeaderEditor();
                if (nIndex-- == 0) onDataEditor();
            }
            if (nIndex-- == 0) onPreviewAllTracks(true);
            if (nIndex-- == 0) onPreviewAllTracks(false);
            if (nIndex-- == 0) onImportTrack(null);
            if (nIndex-- == 0) onImportPointsToDTM(null);
            if (nIndex-- == 0) onImportPointsToNewPointCloud(null, true, true);
            if (nIndex-- == 0) onImportPointsToPointCloud(null, true, true);
            if (nIndex-- == 0) onImportPipetracker(null);
            if (nIndex-- == 0) onPatchTest();
            if (DataModel.IsTestVersion())
            {
                if (nIndex-- == 0) onWritePatchTesttoXYZ();
                if (nIndex-- == 0) onMakeBackscatterImages();
                if (nIndex-- == 0) NaviModel.Equalization.BackscatterWorkbench.onBackscatterWorkbench(this);
            }
            if (nIndex-- == 0) onTpuPlanning();

            //Look for SVProfileManager
            NMSVProfileManager svpManager;
            if (HasSvpManagerLoaded(out svpManager))
            {
                if (nIndex-- == 0)
                {
                    onConnectSvprofileManager(svpManager);
                }
            }

            return nIndex;
        }

        /// <summary>
        /// Points the SV profile manager at a NaviEdit data source built from this folder's
        /// database login and its folder name, or an empty string when the entry has no name.
        /// </summary>
        private void onConnectSvprofileManager(NMSVProfileManager svpManager)
        {
            DbLogin login = this._entry.db.dbLogin;
            string folder = (this._entry.name != null) ? this._entry.name : string.Empty;

            Alvetro.SVProfiles.ISVPDataSource dataSrc = new Alvetro.SVProfiles.DataSources.NaviEditDataSource(login, folder);

            svpManager.UpdateDataSource(dataSrc);
        }

        private void onMakeBackscatterImages()
        {
            BackscatterBaseLineTest.onMakeBackscatterImages(this);
        }

        /// <summary>
        /// Asks for a name and creates a subfolder under this folder's entry in the database. Any
        /// exception shows a generic error message.
        /// </summary>
        private void onCreateFolder()
        {
            String tmp = "";
            if (EditBoxDialog.Show("Folder name", "Folder name?", ref tmp))
            {
                try
                {
                    ((NaviEditFolder)this.entry).createSubFolder(tmp);
                }
                catch (Exception)
                {
                    EMessageBox.Show("Error creating folder", "Error", MessageIcon.Stop);
                }
            }
        }

        private void onJobPlanner()
        {
            openNaviEdit(2);
        }
        private void onImportNaviScanFiles()
        {
            openNaviEdit(3);
        }
        private void onHeaderEditor()
        {
            openNaviEdit(0);
        }
        private void onDataEditor()
        {
            openNaviEdit(1);
        }

        /// <param name="app">0: Header editor, 1: Data editor, 2: Job planner, 3: Import NaviScan files.</param>
        private void openNaviEdit(int app)
        {
            // Stays null for Job Planner and NaviScan import, which open without a block list.
            List<int> blocks = null;
            if (app == 0 || app == 1)
            {
                string title = app == 0 ? "Header Editor" : "Data Editor";
                // The editors open on the IDs of blocks the user chooses. A cancelled selection
                // returns without opening anything.
                var bb = getBlocksFromUser(null, title);
                if (bb == null)
                    return;

                blocks = new List<int>(bb.Count);
                foreach (var b in bb)
                {
                    blocks.Add(b.getID());
                }
            }
            DataModel.onOpenNaviEdit(blocks, app);
        }

        /// <summary>
        /// Selection filter shared by the patch test, its XYZ output and TPU planning. Only
        /// non-null survey blocks whose entry is a NaviEditBlock qualify.
        /// </summary>
        private bool isRelavantForPatchTest(NEBlock block)
        {
            if (block == null)
                return false; // should not happen

            if (block.getBlockType() != blockTypes.Survey)
                return false;

            return (block.entry is NaviEditBlock);
        }

        /// <summary>
        /// Like onPatchTest, but it asks for an output folder and creates the calibration window
        /// with that folder, storing it in MainForm.CalibrationForm. A cancelled selection, or a
        /// folder string that is null or shorter than 2 characters, stops before the window is
        /// made.
        /// </summary>
        public void onWritePatchTesttoXYZ()
        {
            List<NEBlock> blocks = this.getSelectablesFromUser<NEBlock>(
                                                "Patch Test"
                                                , isRelavantForPatchTest
                                                );
            if (blocks == null)
                return;

            List<NaviEditBlock> nblocks = new List<NaviEditBlock>();

            foreach (var b in blocks)
            {
                nblocks.Add(b.entry as NaviEditBlock);
            }
            string pftfolder = "";
            pftfolder = EUtil.GetUserFolder("Select Folder", "Select XYZ output folder", "XYZ output folder", "c:\\temp");
            if (pftfolder == null ||pftfolder.Length<2)
                return ;

            MainForm.CalibrationForm = new NaviModel.MBE_Calibration.MBE_Calibration_MainWindow(nblocks, pftfolder);
        }

        public void onPatchTest()
        {
            // Each chosen block contributes its NaviEditBlock entry, and all the entries feed a
            // single calibration window.
            List<NEBlock> blocks = this.getSelectablesFromUser<NEBlock>(
                                                "Patch Test"
                                                , isRelavantForPatchTest
                                                );

            if (blocks == null)
                return;

            List<NaviEditBlock> nblocks = new List<NaviEditBlock>();

            foreach (var b in blocks)
            {
                nblocks.Add(b.entry as NaviEditBlock);
            }

            // Only one patch test window may exist. A live window blocks a new one, and this check
            // comes after the block selection.
            if (MainForm.CalibrationForm != null && !MainForm.CalibrationForm.IsDisposed)
            {
                EMessageBox.ShowWarning("Patch test is already running. Please close the running patch test window first.", "Patch test");
                return;
            }


            MainForm.CalibrationForm = new NaviModel.MBE_Calibration.MBE_Calibration_MainWindow(nblocks, "");
            // The window is shown, owned by the main form, unless it was already disposed during
            // construction.
            if(!MainForm.CalibrationForm.IsDisposed)
            {
               MainForm.CalibrationForm.Show(GlobalSingleton.MF);
            }
        }
        public void onTpuPlanning()
        {
            List<NEBlock> blocks = this.getSelectablesFromUser<NEBlock>(
                                                "Blocks for TPU and CHRT"
                                                , isRelavantForPatchTest
                                                );

            if (blocks == null)
                return;


            List<NaviEditBlock> nblocks = new List<NaviEditBlock>();

            foreach (var b in blocks)
            {
                nblocks.Add(b.entry as NaviEditBlock);
            }

            // Stops with an error message when no entries were collected, so the TPU tool is never
            // opened without blocks.
            if(nblocks.Count <= 0)
            {
                EMessageBox.ShowError("Unable to continue with TPU Planning computation. At least one block must be selected.", "No Blocks Selected");
                return;
            }

            var tpuPlanningTool = new NaviModel.TPUTPE.TpuPlanningTool(nblocks);
            tpuPlanningTool.Show();
            
        }


        /// <summary>
        /// Shows or hides the preview track of each NEBlock returned by getSelectables. Showing
        /// also moves the view through onMoveTo.
        /// </summary>
        private void onPreviewAllTracks(bool show)
        {
            foreach (NEBlock nb in getSelectables<NEBlock>())
            {
                nb.doPreviewTrack(show);
            }
            if (show)
            {
                onMoveTo();
            }
        }

        public override void logWindowHelp(List<logHelpItem> Lines)
        {
            base.logWindowHelp(Lines);
        }

        /// <summary>
        /// The nesql command runs param.val as SQL text on this folder's database connection and
        /// logs the result table, one string per line. Any exception while creating or running the
        /// command is logged, and the command still counts as handled. All other commands go to the
        /// base class.
        /// </summary>
        public override bool logWindowCommand(String command, logWindowParams param)
        {
            if (command == "nesql")
            {
                SqlDataReader reader = null;
                try
                {
                    SqlCommand cmd = entry.db.dbc.CreateCommand();
                    cmd.CommandText = param.val;

                    reader = cmd.ExecuteReader();
                }
                catch (SqlException err)
                {
                    GlobalSingleton.LogError("vg4eb1 " + err.Message);
                    return true;
                }
                catch (Exception err)
                {
                    GlobalSingleton.LogError("b4eyk2 " + err.Message);
                    return true;
                }
                IEnumerable<String> rrr = reader.GetSQLTable();
                GlobalSingleton.LogMessage(String.Join(Environment.NewLine, rrr));

                return true;
            }

            return base.logWindowCommand(command, param);
        }


        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // Two-step protocol: the capability query reports that this node yields several lines,
            // and the collection step forwards the request to each ENMSelectable from
            // getSelectables(true).
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isSingleLine = false;
                return true;
            }
            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                foreach (ENMSelectable cnmb in getSelectables<ENMSelectable>(true))
                    cnmb.getPolylineCollection(pcp);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when any block has a position line; only then does getSelector offer boundary-based
        /// selection.
        /// </summary>
        private bool hasPreviewLines(List<NEBlock> v)
        {
            foreach (NEBlock b in v)
            {
                if (b.posLine != null)
                    return true;
            }
            return false;
        }

        delegate void doUpdateDel(loadTree tree);

        /// <summary>
        /// Block type filter for getBlocksFromUser: Navipac and Survey blocks pass according to the
        /// two flags, and every other type is rejected.
        /// </summary>
        private class oktypes
        {
            bool surveyBlocks;
            bool navipacBlocks;

            public oktypes(bool s, bool n)
            {
                surveyBlocks = s;
                navipacBlocks = n;
            }
            public bool include(NEBlock b)
            {
                blockTypes bt = b.getBlockType();
                if (bt == blockTypes.Navipac)
                    return navipacBlocks;
                if (bt == blockTypes.Survey)
                    return surveyBlocks;
                return false;
            }
        }

        /// <summary>
        /// Shared block picker. It collects the blocks that pass the type filter and lets
        /// getSelector decide which rows start selected. It then shows a list with name, start time
        /// and duration, looping until the user picks at least one row or cancels. Returns null
        /// when there is nothing to select or on any cancel; otherwise it returns the chosen blocks
        /// in the dialog's index order.
        /// </summary>
        private List<NEBlock> getBlocksFromUser(NEBlock onlySelected, string title, bool surveyBlocks = true, bool navipacBlocks = false)
        {
            oktypes qq = new oktypes(surveyBlocks, navipacBlocks);

            var blocks = new List<NEBlock>(
                from k in this.getSelectables<NEBlock>()
                where qq.include(k)
                select k);
                
            if (blocks.Count == 0)
            {
                EMessageBox.Show("Nothing to select", title, "OK", MessageIcon.Stop);
                return null;
            }

            var sel = getSelector(onlySelected, blocks, title);
            if (sel == null)
                return null;

            var cols = new List<String>();

            cols.Add("Name");
            cols.Add("Time");
            cols.Add("Duration");


            var selectedIndex = new List<int>();
            List<List<String>> content = new List<List<string>>();

            for (int j = 0; j < blocks.Count; j++)
            {
                // Every filtered block's entry is cast to NaviEditBlock to read its times.
                NaviEditBlock ne = (NaviEditBlock)blocks[j].entry;
                List<String> v = new List<String>();
                v.Add(ne.name);
                v.Add(ne.StartTime.ToStringEE());
                v.Add(EUtil.formatTimeSpan(ne.EndTime - ne.StartTime));
                // Row j starts selected when the selector accepts blocks[j], which keeps the row
                // indices in line with blocks.
                if (sel.selected(blocks[j])) selectedIndex.Add(j);
                content.Add(v);
            }

            ListSelectWindow selectWind;
            while (true)
            {
                selectWind = new ListSelectWindow(cols, content, true, title, 1, ColumnHeaderAutoResizeStyle.ColumnContent, null, selectedIndex, null, null, "", null);
                if (selectWind.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
                    return null;

                if (selectWind.selectedIndices.Count <= 0)
                {
                    // Button 1 is Cancel. Choosing Select again (0) reopens a fresh dialog with
                    // the same preselection.
                    if (EMessageBox.Show("Nothing selected",
                        title, "Select again|Cancel", MessageIcon.Stop) == 1)
                        return null;
                }
                else
                {
                    break;
                }
            }
            List<NEBlock> ret = new List<NEBlock>();
            foreach (int y in selectWind.selectedIndices)
            {
                ret.Add(blocks[y]);
            }

            return ret;

        }

        /// <summary>
        /// Decides which rows of the block list start out selected.
        /// </summary>
        private abstract class selector
        {
            public abstract bool selected(NEBlock bb);
        }

        /// <summary>
        /// Preselects only the one block passed in, compared by reference.
        /// </summary>
        private class OnlyselectedSelector : selector
        {
            NEBlock bb;
            public OnlyselectedSelector(NEBlock onlySelected)
            {
                bb = onlySelected;
            }
            public override bool selected(NEBlock bb)
            {
                return (this.bb == bb);
            }
        }
        private class SelectAllSelector : selector
        {
            public override bool selected(NEBlock bb)
            {
                return true;
            }
        }
        /// <summary>
        /// Preselects a block when any point of its position line lies inside the polygon. Blocks
        /// without a line are not preselected.
        /// </summary>
        private class GeographicsSelector : selector
        {
            EPolygon2D poly;
            public GeographicsSelector(EPolygon2D poly)
            {
                this.poly = poly;
            }
            public override bool selected(NEBlock bb)
            {
                List<EVector3D> l = bb?.posLine?.m_vPoints;
                if (l == null)
                    return false;
                foreach (EVector3D v in l)
                {
                    if (poly.Contains(v))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Chooses the preselection. A given block takes precedence. Otherwise, when some block has
        /// a preview line, the user picks manual selection (every row preselected), a boundary, or
        /// cancel (null). With no preview lines, every row is preselected without asking.
        /// </summary>
        private selector getSelector(NEBlock onlySelected, List<NEBlock> blocks, string title)
        {
            selector sel = new SelectAllSelector();


            if (onlySelected != null)
            {
                sel = new OnlyselectedSelector(onlySelected);
            }
            else if (hasPreviewLines(blocks))
            {
                int ret = EMessageBox.Show("How do you want to select blocks?", title,
                    "Manually Select|Select blocks inside a boundary|Cancel");
                if (ret == 2)
                {
                    return null;
                }
                if (ret == 1)
                {
                    // The boundary comes from the data model; a missing boundary or polygon
                    // cancels the selection.
                    EPolygon2D pp = GetDataModel().getBoundaryFromUser()?.getPolylineCollectionBoundary(1.0);
                    if (pp == null)
                        return null;

                    sel = new GeographicsSelector(pp);
                }
            }


            return sel;
        }

        /// <summary>
        /// Quadtree over points for nearest-point lookups. Each node keeps the bounding box of its
        /// points and splits into four children at the box centre once it holds 50 or more points.
        /// </summary>
        class sortTreeNode
        {
            List<EVector3D> pts;
            EBoundingBox bb = new EBoundingBox();
            sortTreeNode[] childs = new sortTreeNode[4];

            public sortTreeNode(List<EVector3D> p)
            {
                foreach (EVector3D v in p)
                {
                    bb.Add(v);
                }

                // Fewer than 50 points: this node is a leaf and keeps the caller's list itself.
                if (p.Count < 50)
                {
                    pts = p;
                    return;
                }
                List<EVector3D>[] ch = new List<EVector3D>[4];

                ch[0] = new List<EVector3D>();
                ch[1] = new List<EVector3D>();
                ch[2] = new List<EVector3D>();
                ch[3] = new List<EVector3D>();


                EVector3D c = bb.Center;
                foreach (EVector3D v in p)
                {
                    // Quadrant index from two bits: x above the centre adds 1 and y above adds 2.
                    // For example, a point right of and above the centre goes to child 3, and a
                    // point on both centre lines goes to child 0.
                    int k = 0;
                    if (v.x > c.x) k++;
                    if (v.y > c.y) k += 2;


                    ch[k].Add(v);
                }

                // The caller's list is emptied after distribution, so the points now live only in
                // the leaf lists.
                p.Clear();

                childs[0] = new sortTreeNode(ch[0]);
                childs[1] = new sortTreeNode(ch[1]);
                childs[2] = new sortTreeNode(ch[2]);
                childs[3] = new sortTreeNode(ch[3]);
            }

            /// <summary>
            /// Returns the point with the smallest horizontal distance to p among the nodes whose
            /// box contains p in 2D, or null when p lies outside this node's box. A leaf scans its
            /// own points; an inner node asks each child and keeps the closest non-null answer.
            /// </summary>
            internal EVector3D closestPoint(EVector3D p)
            {
                if (!bb.Contains2D(p))
                    return null;

                EVector3D rr = null;
                double minH = Double.MaxValue;
                if (pts != null)
                {
                    foreach (EVector3D v in pts)
                    {
                        if (v.horizontalDistance(p) < minH)
                        {
                            rr = v;
                            minH = v.horizontalDistance(p);
                        }
                    }
                    return rr;
                }

                foreach (var v in childs)
                {
                    if (v != null)
                    {
                        EVector3D id = v.closestPoint(p);
                        if (id != null)
                        {
                            if (id.horizontalDistance(p) < minH)
                            {
                                rr = id;
                                minH = id.horizontalDistance(p);
                            }
                        }
                    }
                }
                return rr;
            }
        }
        /// <summary>
        /// PointEater that a ReaderHub feeds with per-ping point arrays and a final onDone call.
        /// </summary>
        private class PostGresBuilder : ReaderHub.PointEater
        {
            public void addPoints(
                       int beams,
                       uint time,
                       uint headid,

                       /* LOOK OUT FOR THE UNITS ON EVERYTHING HEREAFTER */
                       double[] x_cm,
                       double[] y_cm,
                       double[] z_cm,
                       bool[] deleted,
                       bool[] filtered,
                       Single[] backscatter,
                       Single[] quality,
                       Single[] range_sec,
                       Single[] angle_deg,
                       Int32 srcID,
                       ref UInt64 pointsCounter)
            {
            }



            public void onDone(object sourceObj = null)
            {
            }
        }



        /// <summary>
        /// Queues one ReaderHub command per chosen block. Each reads the block's path into two
        /// PostGresBuilder instances, with a SourceTransform whose third factor is
        /// GlobalSingleton.getPositiveUpScale().
        /// </summary>
        private void onImportPointsToPostGres()
        {
            var bb = getBlocksFromUser(null, "Import points to PostGres");
            if (bb == null)
                return;

            foreach (NEBlock b in bb)
            {
                String path = ((NEBlock)b).getPath().asString();

                String name = ((NEBlock)b).GetLabel();


                PostGresBuilder pcbm = new PostGresBuilder();
                PostGresBuilder pcbl = new PostGresBuilder();

                ReaderHub h = new ReaderHub(path, pcbm, pcbl);
                h.transform = new SourceTransform(1.0, 1.0, GlobalSingleton.getPositiveUpScale());

                GlobalSingleton.CmdManager.AddCommand(h);


            }
        }

        /// <summary>
        /// In-memory import: for each chosen block, one ReaderHub command feeds PointCloudBuilders
        /// named after the block with _mbe and _laser suffixes. A builder is null when its flag is
        /// false, and no transform is set on the reader.
        /// </summary>
        public void onImportPointsToPointCloud(NEBlock onlySelected, bool laser = true, bool mbe = true)
        {
            var bb = getBlocksFromUser(onlySelected, "Import points to Point Clouds");
            if (bb == null)
                return;

            foreach (NEBlock b in bb)
            {
                String path = ((NEBlock)b).getPath().asString();

                String name = ((NEBlock)b).GetLabel();
                Pointcloud.PointCloudBuilder pcbm = mbe ? new Pointcloud.PointCloudBuilder(name + "_mbe") : null;
                Pointcloud.PointCloudBuilder pcbl = laser ? new Pointcloud.PointCloudBuilder(name + "_laser") : null;

                ReaderHub h = new ReaderHub(path, pcbm, pcbl);
                GlobalSingleton.CmdManager.AddCommand(h);
            }
        }

        /// <summary>
        /// Database import. Zero blocks or a cancel do nothing, and a single block loads into its
        /// own databases. Several blocks prompt for one merged cloud (button 0) or one cloud per
        /// block (button 1); button 2 cancels.
        /// </summary>
        public void onImportPointsToNewPointCloud(NEBlock onlySelected, bool laser = true, bool mbe = true)
        {
            List<NEBlock> selectedBlocks = getBlocksFromUser(onlySelected, "Import points to Point Clouds");
            
            if (selectedBlocks == null || selectedBlocks.Count == 0)
                return;

            int numOfBlocks = selectedBlocks.Count;
            if (numOfBlocks > 1)
            {
                int res = EMessageBox.Show("What to create with these " + numOfBlocks.ToString() + " files?", "Multiple Files", "Just one pointcloud{DTM_create_one}|A pointcloud for each file{DTM_create_multiple}|Cancel", MessageIcon.Question);
                if (res == 2)
                    return;

                if (res == 0)
                {
                    // One pointcloud - merge the files.

                    string name = "Merged_" + DateTime.Now.ToString("HH_mm_ss");

                    DatabasePipeline pcDatabaseMBE = null;
                    DatabasePipeline pcDatabaseLaser = null;

                    // A pipeline is created only if its flag is set and at least one block has
                    // that kind of data, so either pipeline may stay null.
                    bool hasLaserData = BlocksHaveLaserData(selectedBlocks);
                    bool hasMultiBeamData = BlocksHaveMultiBeamData(selectedBlocks);
                    
                    if (mbe && hasMultiBeamData)
                    {
                        pcDatabaseMBE = Pointcloud.Database.DatabaseManager.PreparePointcloudDatabaseForNaviEdit(name + "_mbe");
                    }
                    if (laser && hasLaserData)
                    {
                        pcDatabaseLaser = Pointcloud.Database.DatabaseManager.PreparePointcloudDatabaseForNaviEdit(name + "_laser");
                    }

                    // The first loader wraps the multibeam pipeline. The second is made only when
                    // a laser pipeline exists. Both are passed to each ReaderHub in that order.
                    Pointcloud.Database.Loaders.CommonLoader.CommonLoaderParser laserLoader = new Pointcloud.Database.Loaders.CommonLoader.CommonLoaderParser(pcDatabaseMBE);
                    Pointcloud.Database.Loaders.CommonLoader.CommonLoaderParser mbeLoader = pcDatabaseLaser == null ? null : new Pointcloud.Database.Loaders.CommonLoader.CommonLoaderParser(pcDatabaseLaser);

                    foreach (var b in selectedBlocks)
                    {
                        var path = b.getPath().asString();

                        ReaderHub reader = new ReaderHub(path, laserLoader, mbeLoader);
                        reader.transform = new SourceTransform(1.0, 1.0, GlobalSingleton.getPositiveUpScale());
                        // If the command is aborted, onDone is sent to both pipelines on behalf of
                        // this reader, so they can finish without it.
                        reader.commandAborted = () => CloseStartedPointcloudJobs(pcDatabaseMBE, pcDatabaseLaser, reader);

                        // Each reader is registered as a provider and then as a named source,
                        // whose ID goes to the reader, before its command is queued. All blocks
                        // share the same pipelines, each block with its own source ID.
                        if (pcDatabaseMBE != null)
                        {
                            pcDatabaseMBE.AddProviderSource(reader);

                            pcDatabaseMBE.StoreSource(b.EModel.Name, out int sourceID_mbe);
                            reader.srcID_mbe = sourceID_mbe;
                        }
                        if (pcDatabaseLaser != null)
                        {
                            pcDatabaseLaser.AddProviderSource(reader);

                            pcDatabaseLaser.StoreSource(b.EModel.Name, out int sourceID_laser);
                            reader.srcID_laser = sourceID_laser;
                        }

                        GlobalSingleton.CmdManager.AddCommand(reader);

                    }
                }
                else if (res == 1)
                {
                    // All individual pointclouds.
                    foreach (var b in selectedBlocks)
                    {
                        // Each block gets its own timestamped databases.
                        LoadNEBlockIndividually(laser, mbe, b);
                    }
                }

            }
            else if (numOfBlocks == 1)
            {
                // Just one block. Simple.
                var b = selectedBlocks[0];
                LoadNEBlockIndividually(laser, mbe, b);
            }
        }

        /// <summary>
        /// Create a new Pointcloud w/  laser and mbe pipelines and associate them to a separate database
        /// Then link these pipelines to a newly created command with a ReaderHub and register the pointcloud
        /// pipelines within the manager
        /// </summary>
        /// <param name="laser">Whether to parse laser points or not</param>
        /// <param name="mbe">Whether to parse multi-beam points or not</param>
        /// <param name="block">naviedit block from which data will be loaded</param>
        private void LoadNEBlockIndividually(bool laser, bool mbe, NEBlock block)
        {
            // Database names follow label_HH_mm_ss_mbe and label_HH_mm_ss_laser. The time is read
            // separately for each name, so the two can differ if a second boundary passes between
            // them.
            var name = block.GetLabel();

            DatabasePipeline pcDatabaseMBE = null;
            DatabasePipeline pcDatabaseLaser = null;
            if (mbe && block.hasMultibeamData())
            {
                pcDatabaseMBE = Pointcloud.Database.DatabaseManager.PreparePointcloudDatabaseForNaviEdit(name + "_" + DateTime.Now.ToString("HH_mm_ss") + "_mbe");
            }
            if (laser && block.hasLaserData())
            {
                pcDatabaseLaser = Pointcloud.Database.DatabaseManager.PreparePointcloudDatabaseForNaviEdit(name + "_" + DateTime.Now.ToString("HH_mm_ss") + "_laser");
            }

            Pointcloud.Database.Loaders.CommonLoader.CommonLoaderParser laserLoader = new Pointcloud.Database.Loaders.CommonLoader.CommonLoaderParser(pcDatabaseMBE);
            Pointcloud.Database.Loaders.CommonLoader.CommonLoaderParser mbeLoader = pcDatabaseLaser == null ? null : new Pointcloud.Database.Loaders.CommonLoader.CommonLoaderParser(pcDatabaseLaser);

            var path = block.getPath().asString();

            ReaderHub reader = new ReaderHub(path, laserLoader, mbeLoader);
            reader.transform = new SourceTransform(1.0, 1.0, GlobalSingleton.getPositiveUpScale());
            reader.commandAborted = () => CloseStartedPointcloudJobs(pcDatabaseMBE, pcDatabaseLaser, reader);

            // Same order as the merged path: register the provider, store the source and its ID,
            // then queue the command.
            if (pcDatabaseMBE != null)            
            {
                pcDatabaseMBE.AddProviderSource(reader);

                pcDatabaseMBE.StoreSource(block.EModel.Name, out int sourceID_mbe);
                reader.srcID_mbe = sourceID_mbe;
            }
            if (pcDatabaseLaser != null)
            {
                pcDatabaseLaser.AddProviderSource(reader);

                pcDatabaseLaser.StoreSource(block.EModel.Name, out int sourceID_laser);
                reader.srcID_laser = sourceID_laser;
            }

            GlobalSingleton.CmdManager.AddCommand(reader);
        }

        /// <summary>
        /// Detects if at least one of the Naviedit blocks have laser sonar points.
        /// </summary>
        /// <param name="blocks"></param>
        /// <returns>True if laser sonar data was found, false otherwise</returns>
        private bool BlocksHaveLaserData(List<NEBlock> blocks)
        {
            foreach (var b in blocks)
            {
                if (b.hasLaserData())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Detects if at least one of the Naviedit blocks has multi-beam points.
        /// </summary>
        /// <param name="blocks"></param>
        /// <returns>Returns true if multibeam data was found, false otherwise</returns>
        private bool BlocksHaveMultiBeamData(List<NEBlock> blocks)
        {
            foreach (var b in blocks)
            {
                if (b.hasMultibeamData())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Updates sending object that it has completed its job and thus finalizing the commands
        /// This will trigger the command to check if all providers have finalized their jobs and proceed
        /// to start registering sources into the database.
        /// </summary>
        /// <param name="pcDatabaseMBE">Multi-beam database</param>
        /// <param name="pcDatabaseLaser">Laser sonar database</param>
        /// <param name="sourceObj">Caller object providing its data to the pointcloud</param>
        public void CloseStartedPointcloudJobs(DatabasePipeline pcDatabaseMBE, DatabasePipeline pcDatabaseLaser, Object sourceObj)
        {
            if (pcDatabaseMBE != null)
            {
                pcDatabaseMBE.onDone(sourceObj);
            }

            if (pcDatabaseLaser != null)
            {
                pcDatabaseLaser.onDone(sourceObj);
            }
        }

        /// <summary>
        /// The DTM group is named after this folder's label.
        /// </summary>
        private void onImportPointsToDTM(NEBlock onlySelected)
        {
            var bb = getBlocksFromUser(onlySelected, "Import MBE points to DTM");
            if (bb == null)
                return;

            importblocks(bb, GetLabel());
        }
        /// <summary>
        /// Single-block entry point, with no group name.
        /// </summary>
        public static void importblocks(NEBlock block)
        {
            importblocks(new List<NEBlock> { block }, null);
        }
        /// <summary>
        /// Collects the path of each block, logging and skipping any block whose path lookup
        /// throws. It then creates one DTM job for all remaining paths, with the same transform for
        /// each. Nothing happens if no path remains.
        /// </summary>
        private static void importblocks(List<NEBlock> blocks, String groupname)
        {
            List<String> paths = new List<string>();

            for (int i = 0; i < blocks.Count; i++)
            {
                try
                {
                    paths.Add(((NEBlock)blocks[i]).getPath().asString());
                }
                catch (Exception err)
                {
                    GlobalSingleton.LogError("67548634 Couldn't use block " + blocks[i].GetLabel() + ". " + err.Message);
                }
            }

            if (paths.Count > 0)
            {
                SourceTransform st = new SourceTransform(1.0, 1.0, GlobalSingleton.getPositiveUpScale());



                DBSurveyFactory.CreateDTM_Q(paths.Select(x => new EFileInfo() { fn = x }),
                    paths.Select(k => st).ToList(), groupname);
            }
        }
        
        /// <summary>
        /// Gathers paths as importblocks does, also keeping each block's label. It then hands the
        /// names, paths, transforms and survey to the SV toolbox manager for import and processing.
        /// </summary>
        public void ImportPointsFromSelectedBlocksCmd(List<NEBlock> blockSelectedList, DBSurvey survey, SVToolbox.SVToolboxManagerUI svToolboxManager)
        {
            List<String> paths = new List<string>();
            List<String> names = new List<string>();

            for (int i = 0; i < blockSelectedList.Count; i++)
            {
                try
                {
                    paths.Add(((NEBlock)blockSelectedList[i]).getPath().asString());
                    names.Add(((NEBlock)blockSelectedList[i]).Label);
                }
                catch (Exception err)
                {
                    GlobalSingleton.LogError("67548635 Couldn't use block " + blockSelectedList[i].GetLabel() + ". " + err.Message);
                }
            }

            if (paths.Count > 0)
            {
                SourceTransform st = new SourceTransform(1.0, 1.0, GlobalSingleton.getPositiveUpScale());

                var paths_info = paths.Select(x => new EFileInfo() { fn = x }).ToList();
                var transforms = paths.Select(k => st).ToList();

                svToolboxManager.ImportBlocksAndPerformSvtProcessing(names, paths_info, transforms, survey);
            }
        }

        /// <summary>
        /// Builds a display name from every chosen block; for example, blocks A and B give
        /// "Waterfall (A,B)". It then queues wAddWaterfall as a "Waterfall" command over the paths
        /// that could be resolved.
        /// </summary>
        public void onImportWaterfall(NEBlock onlySelected)
        {
            var blocks = getBlocksFromUser(onlySelected, "Import Waterfall");
            if (blocks == null)
                return;

            List<String> paths = new List<string>();

            String name = "Waterfall (" + String.Join(",", blocks.Select(x => x.EModel.Name)) + ")";


            for (int i = 0; i < blocks.Count; i++)
            {
                try
                {
                    paths.Add(((NEBlock)blocks[i]).getPath().asString());
                }
                catch (Exception err)
                {
                    GlobalSingleton.LogError("66546834 Couldn't use block " + blocks[i].GetLabel() + ". " + err.Message);
                }
            }

            if (paths.Count > 0)
            {
                GlobalSingleton.CmdManager.Add("Waterfall", (o, cb) => wAddWaterfall(paths, name, cb));
            }


        }

        /// <summary>
        /// Runs as a command: reads each path in turn with a PacketReader whose packets feed one
        /// shared Waterfall. Overall progress is the mean of the per-file fractions; with two
        /// files, one done and one half read, it is (1.0 + 0.5) / 2 = 0.75. If data was read, the
        /// waterfall is added and opened through the main form; otherwise a warning is queued.
        /// </summary>
        private void wAddWaterfall(List<String> paths, String name, progressCallback progress)
        {

            Waterfall.Waterfall wf = new Waterfall.Waterfall();

            int fileCount = paths.Count;
            double[] progressAll = new double[fileCount];

            wf.EModel.Name = name;

            for (int i = 0; i < paths.Count; i++)
            {

                PacketReader r = new PacketReader(paths[i]);
                r.OnPacket += wf.AddPacket;

                // Copy of the loop index, so each progress handler writes its own slot rather than
                // the shared loop variable.
                int ix = i;
                r.onProgress += (fraction, message) => 
                { 
                    progressAll[ix] = fraction; 
                    progress(progressAll.Sum((x) => x) / fileCount, "Loading waterfall"); 
                };

                r.Execute();
            }

            if (wf.HasData)
            {
                GlobalSingleton.MF_Invoke(() =>
                {
                    GlobalSingleton.DataModel.GetWaterfallManager(true).AddChild(wf);
                    wf.OnOpenWaterfall();
                });

                return;
            }


            GlobalSingleton.MF_BeginInvoke(() =>
            {
                EMessageBox.ShowWarning("The selected block did not contain valid waterfall data", "No Waterfall data");
            });

        }

        #region track data
        /// <summary>
        /// Accepts both survey and Navipac blocks. Each gets a trackReader built from its name,
        /// external path and start time, and all the readers run in one "Track" command with the
        /// model's geodesy.
        /// </summary>
        public void onImportTrack(NEBlock selectedBlock)
        {
            var blocks = getBlocksFromUser(selectedBlock, "Import Track", true, true);
            if (blocks == null)
                return;

            List<NEBlock.trackReader> readers = new List<NEBlock.trackReader>();
            for (int i = 0; i < blocks.Count; i++)
            {
                NaviEditBlock nb = blocks[i].entry as NaviEditBlock;

                NEBlock.trackReader t =
                    new NEBlock.trackReader(nb.name, nb.getExternalPath(), nb.StartTime);

                readers.Add(t);


            }

            GlobalSingleton.CmdManager.Add("Track", (o, cb) => wAddTrackData(readers, GetDataModel().GetGeodesy(), cb));
        }
        /// <summary>
        /// Runs the readers one after another and gathers all their track records. Progress maps
        /// reader i's fraction into its share of 1/n; with 4 readers, reader 2 at half done reports
        /// 2·0.25 + 0.5·0.25 = 0.625. A SqlException is logged, drops that reader's records, and
        /// the loop goes on. The records are then handed to the UI thread through MF_Invoke.
        /// </summary>
        private void wAddTrackData(List<NEBlock.trackReader> readers, SimpleGeodesy geo, progressCallback cb)
        {
            List<TrackRecord> v = new List<TrackRecord>();
            double step = 1.0 / readers.Count;
            for (int i = 0; i < readers.Count; i++)
            {
                readers[i].progressCallback = new progressCallback((frac, s) => { double ff = i * step + frac * step; cb(ff, "Add track data"); });
                try
                {
                    readers[i].run(geo);
                    v.AddRange(readers[i].track);
                }
                catch (SqlException err1)
                {
                    GlobalSingleton.LogMessage("SQL Server error : " + err1.Message);
                }
            }

            GlobalSingleton.MF_Invoke(() => EndReadTrack(v));
        }

        /// <summary>
        /// Adds the records to the data model. When a GL panel exists, its camera zooms to the box
        /// around all the records.
        /// </summary>
        private void EndReadTrack(List<TrackRecord> v)
        {
            GetDataModel().addTrackData(v);

            var glp = GlobalSingleton.glp;
            if (glp == null)
                return;

            var bb = new EBoundingBox();
            foreach (TrackRecord r in v)
            {
                bb.Add(r);
            }
            glp.Camera.ZoomTo(bb);
        }
        #endregion

        #region pipetracker Data

        /// <summary>
        /// Does nothing while a thread named "Add Pipetracker Data" is running. Otherwise it loads
        /// pipetracker data from each chosen block into the manager, which is created if needed,
        /// then recalculates once and moves the view to it.
        /// </summary>
        public void onImportPipetracker(NEBlock selectedBlock)
        {
            if (GlobalSingleton.DataModel.threadsRunning("Add Pipetracker Data"))
            {
                return;
            }

            var blocks = getBlocksFromUser(selectedBlock, "Pipetracker Data");
            if (blocks == null)
                return;

            var ptm = GlobalSingleton.DataModel.GetPipeTrackerManager(true);

            for (int i = 0; i < blocks.Count; i++)
            {

                GPipe p = blocks[i].loadPipetrackerData();
                ptm.LoadNewPipetrackerData(p);


            }
            ptm.onRecalculate();
            ptm.onMoveTo();
        }
        #endregion

        /// <summary>
        /// Public access to the block picker for SVT import; the second argument is used only as
        /// the dialog title.
        /// </summary>
        public List<NEBlock> getSvtBlocksFromUser(NEBlock neBlock, string importMbePointsToDtm)
        {
            return getBlocksFromUser(neBlock, importMbePointsToDtm);
        }
    }
}
