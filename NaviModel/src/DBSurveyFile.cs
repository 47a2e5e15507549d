/*
 * Represents one source block of a survey database as a tree node. It reads the block's bounding
 * box and point count once when built, shows them in the property grid and tree label, and sends
 * menu actions either to the parent DBSurvey or to queued commands. Scoring writes the block's
 * non-rejected points to a temporary binary file and runs an external scoring executable on it. If
 * that process rewrites the file, a score patch named after the database file and block ID is
 * built, which cleaning later reads. OffsetPointsCommand shifts every point of the block in z and
 * rebuilds maps, and marksync updates the sync state held in syncstateH.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using SelroNor;
using CaltaTec;
using Alvetro.Common.MGeometry;
using System.IO;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.MGeodesy;

namespace NaviModel
{
    /// <summary>
    /// Tree node for one block of the survey database; menu handlers expect a DBSurvey above it,
    /// and OnDoubleClick and onOffsetPoints reach it as the parent's parent.
    /// </summary>
    public class DBSurveyFile : ENMSelectable
    {
        /// <summary>
        /// Bounding box read once in the constructor and not refreshed afterwards; it may be null,
        /// which GetBoundingBox passes on.
        /// </summary>
        EBoundingBox b;
        public int fileID;

        /// <summary>
        /// Point count read once at construction; it stays 0 when getNbPoints returns false.
        /// </summary>
        uint _nBeams;
        public uint nBeams { get { return _nBeams; } }

        NaviModelBaseDB db;
        /// <summary>
        /// Sync state against the external source; marksync updates it and refreshes the node only
        /// when set reports a change.
        /// </summary>
        public SyncState syncstateH = new SyncState();

        /// <summary>
        /// The base node takes its name from the database's file name for this ID; later database
        /// edits do not update the cached box or point count.
        /// </summary>
        public DBSurveyFile(int id, NaviModelBaseDB mdl):base(mdl.getFileName(id))
        {
            db = mdl;
            fileID = id;

            b = db.getBoundingBox(id);
            int i_nBeams;
            if (db.pointDB.getNbPoints(fileID, out i_nBeams))
            { _nBeams = (uint) i_nBeams; }
        }

        /// <summary>
        /// Both rename paths write the new label to the database so the tree name and the stored
        /// file name stay equal; the GUI path reads the name back from EModel.Name.
        /// </summary>
        public override void OnF2Renamed(string newName)
        {
            db.updateFileName(fileID, newName);
        }

        public override void OnNameChangedFromGUI()
        {
            db.updateFileName(fileID, EModel.Name);
        }

        /// <summary>
        /// Deletion is handed to the DBSurveyFiles parent, which shows a selection dialog with this
        /// file preselected; without that parent nothing happens.
        /// </summary>
        public override void OnDelete(object sender, EventArgs e)
        {
            var parent = (getParent<DBSurveyFiles>());
            if (parent == null)
                return;
            parent.onDeleteFiles(this);   // ask user what to delete
        }



        /// <summary>
        /// Builds a new box from the cached one and returns null when none was read. When IsValidXY
        /// holds but IsValid does not, AddZ(0) is applied to the new box so it also spans z = 0,
        /// and the cached box keeps its state.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            if (b == null)
                return null;
            EBoundingBox r = new EBoundingBox(b);
            if (r.IsValidXY && (!r.IsValid))
                r.AddZ(0);
            return r;
        }

        /// <summary>
        /// The second arguments of addInt and addColor ("fileID", "pointsColor") name members of
        /// this class, so they must be changed along with any rename of those members.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Survey block");
            dgc.addInt("ID", "fileID", "", 1, "ID of this file in th dtm .db database.").setReadOnly(true);

			dgc.add("Number of beams", EUtil.Format((double)nBeams, "", 1)).setDescription("Total number of beams from this block").setReadOnly(true);

            dgc.addColor("Points Color", "pointsColor", "Color of points, in block color mode, when showing raw points in 3D window.");

            dgc.addCategory("Misc");
            dgc.add("External path", this.getExternalPath()).setReadOnly(true);
            dgc.add("Sync state", this.syncstateH.getSyncMessage()).setReadOnly(true);
        }

        /// <summary>
        /// Adds the write-back flag and the raw sync state to the robot report log after the base
        /// entries.
        /// </summary>
        public override void onRobotReport()
        {
            base.onRobotReport();
            GlobalSingleton.LogMessage("Writeback required = " + (syncstateH.writebackRequired ? "yes=" : "no"));
            GlobalSingleton.LogMessage("SyncState = " + syncstateH._syncstate);
        }

        /// <summary>
        /// The tree label shows the point count with a "pts" unit, and status icons come from the
        /// sync state.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.sequenceMessage = EUtil.Format((double)nBeams, "pts",1);
			// Bulps (status icons)
			SyncState.addFileBulps(this, ref tni.status_bulps);
        }

        /// <summary>
        /// The color is stored in DBNode per pair of file ID and database, where the database is
        /// keyed by the hash of its name. That hash separates blocks with equal IDs in different
        /// databases. On read only the low 24 bits are used. For example, c = 0x7F336699 gives r =
        /// 0x33, g = 0x66 and b = 0x99, so alpha is dropped. Gray is returned when no survey, tree
        /// or database is reachable.
        /// </summary>
        public Color pointsColor
        {
            get
            {
                DBSurvey sur = getParent<DBSurvey>();
                if (sur == null)
                    return Color.Gray;
                if (sur.tree == null || sur.tree.db == null)
                    return Color.Gray;
                int dbid = sur.tree.db.getDbName().GetHashCode();
                int c = DBNode.getColor(fileID, dbid);
                int r = (c >> 16) & 0xff;
                int g = (c >> 8) & 0xff;
                int b = (c) & 0xff;
                Color rc = Color.FromArgb(r, g, b);
                return rc;
            }
            // Stores the full ARGB value under the same key the getter reads.
            set
            {
                DBSurvey sur = getParent<DBSurvey>();
                if (sur == null)
                    return;
                int dbid = sur.tree.db.getDbName().GetHashCode();
                int c = value.ToArgb();
                DBNode.setColor(fileID, dbid, c);
                // Resetting the raw points makes the 3D view redraw them with the new color.
                sur.tree.ResetRawPoints(false);
            }
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
        }
        /// <summary>
        /// Forwards to the survey two levels up; the cast expects the node layout of survey, then
        /// file group, then file.
        /// </summary>
        public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
        {
            DBSurvey sur = (DBSurvey)m_Parent.m_Parent;
            return sur.OnDoubleClick(Glp, e);
        }
        protected override string getFileOrFolderAssociated()
        {
            return getExternalPath();
        }
        /// <summary>
        /// Returns the stored external path, or an empty string when there is no survey, no stored
        /// path, or any exception while reading it, so the result is never null.
        /// </summary>
        public string getExternalPath()
        {
            try
            {
                DBSurvey sur = getParent<DBSurvey>();
                if (sur == null)
                    return "";
                string ep = sur.tree.db.getExternalPath(fileID);
                if (ep == null)
                    return "";
                return ep;
            }
            catch (Exception)
            {
            }
            return "";
        }
        /// <summary>
        /// Parses the stored report size. A missing survey, a value that does not parse, or any
        /// exception gives 0, which getChangeMessage then compares with the external line count.
        /// </summary>
        private int getReportSize()
        {
            try
            {
                string rsStr = this.getParent<DBSurvey>().tree.db.getNEReportSize(fileID);
                int result;
                if (int.TryParse(rsStr, out result))
                {
                    return result;
                }                
            }
            catch (Exception)
            {
            }
            return 0;
        }
        /// <summary>
        /// The external-source items are added only when the stored path parses into a
        /// NaviEditExternalPath; the null task keeps that check from showing an error dialog.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            ActionEater ma = new ContextWrap(this, items);
            NaviEditExternalPath ep;
            if(this.getNaviEditExternalPath(out ep, null))
            {
                ma.add("Header Editor", onHeaderEditor);
                ma.add("Show changes...", onShowChanges);
                ma.add("Write back...", onWriteBack);
                ma.add("Mark synced", onMarkSynced);
                ma.addSeparator();
            }
            ma.add("Export points...", onExportPoints);
            ma.add("Offset z...", onOffsetPoints);
            ma.addSeparator();
            ma.add("Calculate S-CAN Score", onCalculateScanScore);
            ma.add("Clean block", onCleanBlock);
			ma.add("Create outline", onCreateOutline);
        }
        /// <summary>
        /// Each of these handlers does nothing when no DBSurvey parent exists; otherwise it
        /// forwards to the matching survey method.
        /// </summary>
        private void onMarkSynced()
        {
            DBSurvey sur = this.getParent<DBSurvey>();
            if (sur == null)
                return;
            sur.onMarkSynced(this);
        }
        private void onUpdateFromNaviEdit()
        {
            DBSurvey sur = this.getParent<DBSurvey>();
            if (sur == null)
                return;
            sur.onUpdateFromNaviEdit(this);
        }
        /// <summary>
        /// Calls the survey's save to the external source without passing this block.
        /// </summary>
        private void onWriteBack()
        {
            DBSurvey sur = getParent<DBSurvey>();
            if (sur == null)
                return;
            sur.onSaveToExternal();
        }

		/// <summary>
		/// Needs geodesy settings; when TryGetSimpleGeodesy fails, no outline is created and no
		/// message is shown here.
		/// </summary>
		private void onCreateOutline()
		{
			DBSurvey surv = getParent<DBSurvey>();
			if (surv == null)
				return;

            SimpleGeodesy geo;
            bool ok = DBSurvey.Helper.TryGetSimpleGeodesy(true, out geo);

            if (ok)
            { PluginActions.onCreateOutlineOfFile(this, geo); }
        }
        /// <summary>
        /// Opens the header editor for the block part of the parsed external path; a parse error is
        /// shown with the "Header Editor" title.
        /// </summary>
        private void onHeaderEditor()
        {
            NaviEditExternalPath ep;
            if (this.getNaviEditExternalPath(out ep, "Header Editor"))
            {
                DataModel.onOpenNaviEditHeaderEditor(ep.block);
            }
        }
        /// <summary>
        /// The returned index follows the order of the "|" separated button list: 0 is OK, 1
        /// updates from the external source, and 2 marks the block synced.
        /// </summary>
        private void onShowChanges()
        {
            string message;
            MessageIcon icon;
            if (!this.getChangeMessage(out message, out icon, "Show Changes")) return;
            int r = EMessageBox.Show(message, "Changes", "OK|Update from NaviEdit...|Mark synced", icon);
            if (r == 1) this.onUpdateFromNaviEdit();
            if (r == 2) this.onMarkSynced();            
        }

        /// <summary>
        /// Compares the number of report lines held in the external database with the local report
        /// size. Equal counts give an information message. A larger external count lists the new
        /// lines as a warning, so a local 12 against an external 15 calls getChangesSince(12). A
        /// smaller external count leaves the message empty, and the method still returns true. Any
        /// failure shows an error titled by task, logs the exception and returns false, so the
        /// caller shows nothing.
        /// </summary>
        private bool getChangeMessage(out string message, out MessageIcon icon, string task)
        {
            message = "";
            icon = MessageIcon.Information;
            try
            {
                int naviModelReportSize = getReportSize();
                string extPath = this.getExternalPath();
                NaviEditExternalPath ep = new NaviEditExternalPath(extPath);
                NEDBAccess de = new NEDBAccess(ep.server, ep.database);
                NEDBAccess.BlockReport reportfromNaviEdit = de.getReport(ep.block);
                if (reportfromNaviEdit.numLines == naviModelReportSize)
                {
                    message = "This block has the latest changes";
                    icon = MessageIcon.Information;
                }
                if (reportfromNaviEdit.numLines > naviModelReportSize)
                {
                    string[] changes = reportfromNaviEdit.getChangesSince(naviModelReportSize);
                    message = string.Join(Environment.NewLine, changes);
                    icon = MessageIcon.Warning;
                }
                de.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                string message1 = "Could not read change information. More information in log window.";
                EMessageBox.ShowError(message1, task);
                GlobalSingleton.LogError("E562-654: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Succeeds when NaviEditExternalPath accepts the stored path. A parse exception is shown
        /// in a dialog only when task is non-null, which lets the context menu check silently.
        /// </summary>
        public bool getNaviEditExternalPath(out NaviEditExternalPath ep, string task)
        {
            ep = null;
            try
            {
                string extPath = getExternalPath();
                if (extPath == null)
                    return false;
                ep = new NaviEditExternalPath(extPath);
                return true;
            }
            catch (Exception ex)
            {
                if (task != null)
                    EMessageBox.ShowError(ex.Message + "\n\nHGT-KJ2", task);
            }
            return false;
        }
        /// <summary>
        /// Refreshes the node only when the sync state actually changed, which avoids redundant
        /// redraws.
        /// </summary>
        public void marksync(SyncState.syncstate s, bool writebackRequired)
        {
            bool changed = syncstateH.set(s, writebackRequired);
            if (changed)
                Refresh();
        }

        /// <summary>
        /// The user enters the offset in the current z unit, and it is converted to meters before
        /// the command is built. The command goes through the command manager instead of being run
        /// here.
        /// </summary>
        private void onOffsetPoints()
        {
            double offset_z = 0.0;
            if (
                EUtil.GetUserValueUseZUnit("Enter offset to apply to z coordinates. Positive value moves " +
                "points down!", "Block Vertical Offset",
                    ref offset_z, "BlockVerticalOffset"))
            {
                double offs_m = (GlobalUnitScheme.GetZValueInMeter(offset_z));
                OffsetPointsCommand opc = new OffsetPointsCommand((DBSurvey)m_Parent.m_Parent, this, offs_m);
                GlobalSingleton.CmdManager.AddCommand(opc);
            }
        }
        /// <summary>
        /// Cleaning needs the score patch named "&lt;database file&gt;.&lt;fileID&gt;.score.patch",
        /// so a database file a.db with ID 7 gives a.db.7.score.patch. When the patch is missing,
        /// the user may start scoring, and the method then returns without cleaning.
        /// </summary>
        private void onCleanBlock()
        {
            onMoveTo();
            DBSurvey surv = getParent<DBSurvey>();
            if (surv == null)
                return;

            string scoreFileName = surv.tree.db.FileName + "." + fileID + ".score.patch";
            if (!File.Exists(scoreFileName))
            {
                int r = EMessageBox.Show("Do you want to calculate S-CAN score for this block?", "S-CAN score yet to be calculated",
                    "Yes|Cancel", MessageIcon.Question);
                if (r == 0)
                    this.onCalculateScanScore();
                return;
            }
            // Opening the patch can throw; the error is shown with the file name and cleaning
            // stops.
            ModelTmpData tmpdata;
            try
            {
                tmpdata = new ModelTmpData(scoreFileName);
            }
            catch (Exception ex)
            {
                EMessageBox.Show("Failed to create score patch file:\n" + scoreFileName + "\n(Error: " + ex.Message + ")");
                return;
            }
            // Raw points are switched on before the slider opens, so the user can see what the
            // threshold affects.
            surv.ShowRawPoint(true);
            GlobalSingleton.LogMessage("S-CAN Score");

            // The slider is stored on the tree as m_Clean, and onCleanOk finds it there, so this
            // assignment is required for OK to commit.
            CleanColor cs = new CleanSlider(surv.tree, GlobalSingleton.glp, tmpdata, scoreFileName,null);
            cs.onCleanOk = this.onCleanOk;
            MainForm.showFormCentered(cs.getGui());
            surv.tree.m_Clean = cs;
        }

        /// <summary>
        /// Clears m_Clean before committing so the finished slider is not found again, then passes
        /// only its chosen value to commitScore.
        /// </summary>
        void onCleanOk()
        {
            DBSurvey surv = getParent<DBSurvey>();
            if (surv == null)
                return;
            if (surv.tree == null)
                return;
            if (surv.tree.m_Clean == null)
                return;
            CleanSlider cs = (CleanSlider)surv.tree.m_Clean;
            surv.tree.m_Clean = null;
            commitScore(cs.value);
        }

        /// <summary>
        /// Rebuilds the patch reader and a new slider from the same file name as onCleanBlock, sets
        /// the value, and queues the slider's commit as a command before refreshing this node.
        /// </summary>
        public void commitScore(int value)
        {
            DBSurvey surv = getParent<DBSurvey>();
            if (surv == null)
                return;
            string scoreFileName = surv.tree.db.FileName + "." + fileID + ".score.patch";
            ModelTmpData tmpdata = new ModelTmpData(scoreFileName);
            CleanSlider cs = new CleanSlider(surv.tree, GlobalSingleton.glp, tmpdata, scoreFileName, null);
            cs.value = value;
            

            GlobalSingleton.CmdManager.Add("Writing points", new simpleCommand(cs.commit));
            this.Refresh(this);
        }



        /// <summary>
        /// The feature check here gives an immediate dialog; wCalculateScore checks again because
        /// it is public and static. fileID is copied into theid so the queued delegate uses the ID
        /// as it was when queued.
        /// </summary>
        public void onCalculateScanScore()
        {
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.SCAN))
            {
                EMessageBox.Show("S-CAN is an add-on to NaviModel. Your dongle does not unlock this functionality. Please contact ALVETRO for additional information.",
          "Dongle Notification", "OK", MessageIcon.Error);
                return;
            }
            DBSurvey sur = getParent<DBSurvey>();
            if (sur == null)
                return;
            int theid = fileID;
            ECmdManager.GlobalManager.Add("Preparing Score (Block ID " + theid + ")", delegate(object a, progressCallback cb)
            {
                wCalculateScore(sur.tree, theid, onScoreCalculated, cb);
            });
        }
        /// <summary>
        /// Runs as a queued command. It exports the block to a temporary file and runs the external
        /// scorer on it. Only if the scorer rewrote that file does it build the score patch, send
        /// statistics and call endMethod through GlobalSingleton.MF_Invoke.
        /// </summary>
        public static void wCalculateScore(CaltaTec.DBTree surtree, int fileID, GlobalSingleton.voidDel endMethod, progressCallback progress)
        {
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.SCAN))
            {
                // The dialog is shown through GlobalSingleton.invoke because this method runs
                // inside a command.
                GlobalSingleton.invoke(delegate()
                {
                    EMessageBox.Show("S-CAN is an add-on to NaviModel. Your dongle does not unlock this functionality. Please contact ALVETRO for additional information.",
          "Dongle Notification", "OK", MessageIcon.Error);
                });
                return;
            }

            int s_tc0 = Environment.TickCount;

            progress.Invoke(-1, "Collecting points for Score (Block ID " + fileID + ")");

            // The file time makes the temporary name differ between runs.
            string tmppntfile = DataModel.getTempFolder() + "\\navimodel." + DateTime.Now.ToFileTime() + ".plugin.dbpoints";
            Int64 nPts = 0;
            // When the stream cannot be created, the method returns without a message.
            Stream stream = EFile.writeFileStream(tmppntfile);
            if (stream == null)
                return;
            using (System.IO.BinaryWriter streamWriter = new System.IO.BinaryWriter(stream))
            {
                // Each non-rejected record writes six values: blob ID, blob index, E, N and depth
                // as integer centimeters, then an Int32 zero. Rejected records are skipped and not
                // counted in nPts.
                foreach (List<DatabaseRecord> l in surtree.db.pointDB.iteratePoints(new[] { fileID }, progress))
                {
                    foreach (DatabaseRecord r in l)
                    {
                        if (r.IsRejected)
                            continue;

                        streamWriter.Write(r.blobID);
                        streamWriter.Write(r.blobIndex);
                        streamWriter.Write(r.E_cm_asInteger);
                        streamWriter.Write(r.N_cm_asInteger);
                        streamWriter.Write(r.Depth_cm_asInteger);
                        streamWriter.Write(0);

                        nPts++;
                    }
                }
            }

            if (!File.Exists(tmppntfile))
                return;

            // The write time is recorded so it can be compared after the external process exits.
            DateTime dt = File.GetLastWriteTime(tmppntfile);

            progress.Invoke(-1, "Calculating S-CAN Score (Block ID " + fileID + ")");

            try
            {
                string dir = DataModel.getScalgoDir(true);
                string exe = dir + "\\scan.exe";
                // The file name is quoted so a temporary folder with spaces stays one argument;
                // ScalgoTool supplies the close-on-exit option for this executable.
                string arg = "--option-window hide " + ScalgoTool.getCloseOnExitParameter(exe) + " --ui qt --perturb --method general-mod --filename \"" + tmppntfile + "\"";
                EProcess proc = new EProcess();
                proc.StartInfo.FileName = exe;

                proc.StartInfo.Arguments = arg;
                proc.Start();
                // Blocks this command until the scorer exits.
                proc.WaitForExit();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                EMessageBox.ShowError("Unable to find S-CAN Score plugin.\nPlease reinstall NaviModel.", "S-CAN error");
                return;
            }

            if (!File.Exists(tmppntfile))
                return;

            if (dt == File.GetLastWriteTime(tmppntfile))
            {
                // tmpfile has not been written back
                File.Delete(tmppntfile);
                return;
            }
            // The patch name must match the one onCleanBlock and commitScore build.
            string theScanFile = surtree.db.FileName + "." + fileID + ".score.patch";
            BinaryReader data = EFile.readFile(tmppntfile);

            progress.Invoke(0, "Building S-CAN Score patch (Block ID " + fileID + ")");

            CaltaTec.S_CAN.createSliderPatch(data, theScanFile, null, progress);

            int endtime = Environment.TickCount;
            // Elapsed time in seconds, so 12345 ticks give 12.345 s.
            double dt_s = (endtime - s_tc0) / 1000.0;


            CaltaTec.S_CAN.sendScanStatistics("Score", nPts, dt_s);

            GlobalSingleton.MF_Invoke(endMethod);
        }
        /// <summary>
        /// Refreshes the survey's regions once the patch exists.
        /// </summary>
        void onScoreCalculated()
        {
            DBSurvey sur = getParent<DBSurvey>();
            if (sur == null)
                return;
            sur.updateRegions();
        }

        /// <summary>
        /// Streams one block's points to a writer and fills intensity and color through the
        /// getters.
        /// </summary>
        class PointExportJob : IPointIterator
        {
            NaviModelBaseDB db;
            int sourceid;
            bool accepted;
            bool rejected;
            AbstractSurfaceGetterIntensity igetter;
            AbstractSurfaceGetterColor cgetter;

            public PointExportJob(NaviModelBaseDB db, int sourceid, bool accepted, bool rejected, AbstractSurfaceGetterIntensity igetter, AbstractSurfaceGetterColor cgetter)
            {
                this.db = db;
                this.sourceid = sourceid;
                this.accepted = accepted;
                this.rejected = rejected;
                this.igetter = igetter;
                this.cgetter = cgetter;
            }

            public string run(progressCallback cb, IPointEater writer)
            {
                iteratept p = new iteratept();
                foreach (List<DatabaseRecord> l in db.pointDB.iteratePoints(new[] { sourceid }, cb))
                {
                    foreach (DatabaseRecord r in l)
                    {
                        // An accepted record is skipped unless accepted points were asked for, and
                        // the same holds for rejected records. A record with neither flag passes
                        // both tests and is always written.
                        if (!accepted && r.IsAccepted)
                            continue;
                        if (!rejected && r.IsRejected)
                            continue;
                        p.x = r.X;
                        p.y = r.Y;
                        p.z = r.Z;
                        p.i = igetter.getIntensity(r);
                        p.c = cgetter.getColor(r);
                        writer.writep(p);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Null settings mean the user cancelled. The null-conditional chain passes a null database
        /// when there is no survey.
        /// </summary>
        private void onExportPoints()
        {
            PointExport.Settings s = PointExport.getPointsExportSettingsFromUser();
            if (s == null)
                return;
            PointExport.startPointsExport(getParent<DBSurvey>()?.tree?.db, fileID, s, null);
        }
        /// <summary>
        /// Lists this block as a point source; any exception while building the descriptor is
        /// swallowed so the other sources are still listed.
        /// </summary>
        public override void getSourceDesctriptors(List<SourceDescriptor> sources)
        {
            base.getSourceDesctriptors(sources);
            try
            {
                sources.Add(new DBSurveyFileSourceDescriptor(this, "", getParent<DBSurvey>(), fileID));
            }
            catch (Exception) { }
            
        }
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
        }
        /// <summary>
        /// Export source for one block. It turns the chosen options and the All, Accepted or
        /// Rejected setting into a PointExportJob.
        /// </summary>
        class DBSurveyFileSourceDescriptor : SourceDescriptor
        {
            int fileid;
            DBSurvey sur;
            public DBSurveyFileSourceDescriptor(DBSurveyFile f, string category, DBSurvey sur, int fileid):base("Source files", f.GetLabel(), category, PointArrangement.Cloud )
            {
                this.sur = sur;
                this.fileid = fileid;
            }
            static AbstractSurfaceGetterColor createRgbGetter(DBSurvey sur, string rgb)
            {
                return CGetter.create(sur, rgb);
            }
            static AbstractSurfaceGetterIntensity createIntensityGetter(DBSurvey sur, string igetter)
            {
                // The two fixed names are checked before color modes and match the entries
                // getIntensityOptions adds; an unknown name gives null.
                if (igetter == "Point backscatter")
                    return new PointBackscatterGetter();
                if (igetter == "Point quality")
                    return new PointQualityGetter();
                ColormodeValueGetter cmvg = ColormodeValueGetter.create(sur, igetter);
                if (cmvg != null)
                    return new CmvGetter(cmvg);
                return null;
            }
            public override IPointIterator createPointIterator(IPointEater bw, SourceSettings ss, CustomArgs ca)
            { 
                AbstractSurfaceGetterIntensity igetter = createIntensityGetter(sur, ca.iiioption);
                AbstractSurfaceGetterColor cgetter = createRgbGetter(sur, ca.rgboption);
                Settings st = ss as Settings;
                // selected follows the radio order: 0 exports both kinds, 1 only accepted points
                // and 2 only rejected points.
                bool acc = (st.selected == 0 || st.selected == 1);
                bool rej = (st.selected == 0 || st.selected == 2);
                return new PointExportJob(sur.tree.db, this.fileid, acc, rej, igetter, cgetter);
            }

            /// <summary>
            /// RGB offers only the survey's color modes, while intensity also offers the two point
            /// attributes.
            /// </summary>
            public override void getRgbOptions(List<string> v) {v.AddRange(sur.getColorModesStringList()); }
            public override void getIntensityOptions(List<string> v) { v.AddRange(sur.getColorModesStringList()); 
                v.Add("Point backscatter"); v.Add("Point quality");}

            public override SourceSettings createSettings() { return new Settings(); }
            class Settings : SourceSettings
            {
                public int selected;
                public override void ExposeGui(AutoControl.Handler v)
                {
                    v.Radio("Type", ref selected, new string[] { "All", "Accepted", "Rejected" });
                }
            }
        }

        /// <summary>
        /// Command that offsets the z coordinates of all points of a block.
        /// </summary>
        public class OffsetPointsCommand : Command
        {
            /// <summary>
            /// These values are copied from the file at construction, so Execute does not need the
            /// DBSurveyFile node.
            /// </summary>
            public DBSurvey sur;
            public int fileID;
            public double offset_m;
            public string name;

            /// <summary>
            /// Points processed so far, used for progress.
            /// </summary>
            public UInt32 count;
            public UInt32 totalbeams;
            /// <summary>
            /// Collects the map changes made during Execute and is handed to createMapsFromPoints.
            /// </summary>
            commitMapData model_cmd = null;

            public OffsetPointsCommand(DBSurvey sur, DBSurveyFile f, double offset_m)
                : base("Offset z")
            {
                this.offset_m = offset_m;

                this.sur = sur;
                this.fileID = f.fileID;
                this.totalbeams = f.nBeams;
                this.name = f.GetLabel();
            }

            /// <summary>
            /// Shifts every point of the block in z, including rejected points, batch by batch as
            /// iteratePoints delivers them, and writes each batch back before the next. Progress is
            /// count / totalbeams, so 5000 of 20000 gives 0.25; it is skipped when the beam count
            /// is 0 to avoid dividing by zero. Afterwards maps are rebuilt from the points, the
            /// tree is reset so views reload, and a report line records the change.
            /// </summary>
            public override void Execute()
            {
                NaviModelBaseDB db = sur.tree.db;
                if (db == null)
                {
                    return;
                }
                model_cmd = new commitMapData(db);

                foreach (List<DatabaseRecord> l in db.pointDB.iteratePoints(new[] { fileID }, null))
                {
                    foreach (DatabaseRecord r in l)
                    {
                        r.ModifyPosition(r.X, r.Y, r.Z+offset_m);
                    }

                    db.modifyPoints(l, model_cmd, false, null, true);
                    this.count += (uint)l.Count;

                    if (totalbeams > 0)
                    {
                        OnProgressChanged((double)this.count / (double)totalbeams, "");
                    }
                }


                db.createMapsFromPoints(OnProgressChanged, model_cmd);

                sur.tree.Reset(GlobalSingleton.glp,true);
                // Invariant culture keeps a dot as decimal separator, so 0.5 is written as "0.50".
                string offset_m_txt = offset_m.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                db.report("Offsetz, Offset=" + offset_m_txt + ", block=" + name+", fileid="+fileID);
            }

            
        }


    }

}
