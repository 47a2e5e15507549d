/*
 * Keeps a survey backed by a point database tree in step with imports, cleaning and per-view
 * drawing. Files are loaded through an importer whose completion callback resets the tree, adds
 * file children and may queue S-CAN score or EC-3D cleaning as a background command. Each map view
 * gets its own survey instance, resolved by view id. A timer pass polls each instance for
 * colour-mode changes and new nodes. Drawing first binds the colour mode, palette and geometry
 * displayer into the tree's draw environment, and the same binding feeds the palette legend.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.DBIO.Filtering;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;


using System.Threading.Tasks;
using DatabaseRecord = Alvetro.Common.BasicStructure.DatabaseRecord;
using draw = CaltaTec.eGl;
using Alvetro.Common.Model;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.Utils;
using CaltaTec.Maps;
using static CaltaTec.Cleaning;
using static CaltaTec.CleanColor;
using static CaltaTec.CleanSlider;
using Alvetro.Common.BasicStructure;


using Alvetro.Common.Model.Survey;

namespace NaviModel
{
    public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Importable, IAnimatable, IPaletteHost, IPointDBHost
    {
        /// <summary>
        /// Builds a 64x64 shaded-relief preview of the survey and saves half of it as the
        /// recent-terrains thumbnail. Any exception is swallowed, so a failed thumbnail never
        /// interrupts the caller.
        /// </summary>
        private static void wGenerateThumbnail(DBSurvey sur, EBoundingBox bb)
        {
            try
            {
                if (bb == null)
                    return;
                if (!bb.IsValid)
                    return;

                //calc boundingbox
                double dim = Math.Max(bb.dx, bb.dy);
                //get lowres dtm
                List<EVector3D> d = new List<EVector3D>();
                int imgw = 64;
                for (int y = 0; y < imgw; y++)
                {
                    for (int x = 0; x < imgw; x++)
                    {
                        // The 64 samples span the full side, giving 63 gaps: with dim = 6300 cm,
                        // px steps by 100 cm from Center.x - 3150.
                        double px = bb.Center.x - dim * 0.5 + x * dim / (imgw - 1);
                        double py = bb.Center.y - dim * 0.5 + y * dim / (imgw - 1);
                        d.Add(new EVector3D(px, py, 0));
                    }
                }
                // The DTM query cell size is the side divided by 64 and rounded up, e.g. dim =
                // 10000 cm gives ceil(156.25) = 157 cm.
                int cs = (int)Math.Ceiling(dim / imgw);
                sur.GetDTMZ(d, cs, null, "Average");
                //create shaded relief
                ShadedRelief sr = new ShadedRelief(new ShadedRelief.MapSettings() { cellSize_cm = cs, cellSizeMode = 2 });
                int di = 0;
                for (int y = 0; y < imgw; y++)
                {
                    for (int x = 0; x < imgw; x++)
                    {
                        // Samples are read back in the same row-major order they were added. A z
                        // of int.MinValue marks a sample without height and is left out of the
                        // relief.
                        double z = d[di++].z;
                        if (z != int.MinValue)
                        {
                            // The relief is fed in metres, so grid positions and heights are
                            // scaled from centimetres by 0.01.
                            double px = x * cs * 0.01;
                            double py = y * cs * 0.01;
                            sr.addPoint(new EVector3D(px, py, z * 0.01));
                        }
                    }
                }
                Bitmap img = sr.getImage_depth(null, null);
                if (img == null)
                    return;
                //create Thumbnail
                int thumbw = (int)Math.Round(img.Width * 0.5);
                int thumbh = (int)Math.Round(img.Height * 0.5);
                // Halves the relief image, e.g. 64x64 to 32x32, before saving.
                img = EUtil.resizeImage(img, thumbw, thumbh);

                string ndme = RecentMenu.GetThumbnailFolder(RecentMenu.RecentMenuTypes.RecentTerrains);
                EFile.CreateDirectory(ndme);
                // The thumbnail file name is derived from the database file name, so a later save
                // for the same database targets the same path.
                string thumbName = EUtil.getIconFileName(sur.tree.db.FileName);
                string thumbpath = ndme + "\\" + thumbName;
                img.Save(thumbpath);
                img.Dispose();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns true only when an access rule grants every requested right to a group of the
        /// current Windows identity. Rules that name the user's own SID are not matched. An empty
        /// path, no matching rule or any exception gives false.
        /// </summary>
        public static bool DirectoryHasPermission(string DirectoryPath, System.Security.AccessControl.FileSystemRights AccessRight)
        {
            if (string.IsNullOrEmpty(DirectoryPath)) return false;

            try
            {
                System.Security.AccessControl.AuthorizationRuleCollection rules = System.IO.Directory.GetAccessControl(DirectoryPath).GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();

                // The first rule that covers all requested rights decides: a Deny returns false
                // and an Allow returns true, so rule order matters.
                foreach (System.Security.AccessControl.FileSystemAccessRule rule in rules)
                {
                    if (identity.Groups.Contains(rule.IdentityReference))
                    {
                        // The mask test needs all requested bits, e.g. asking for Read|Write skips
                        // a rule that only grants Read.
                        if ((AccessRight & rule.FileSystemRights) == AccessRight)
                        {
                            if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Deny)
                                return false;
                            if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                                return true;
                        }
                    }
                }
            }
            catch { }
            return false;
        }
       
        /// <summary>
        /// Background command body: arg must be an object array holding the source index file, then
        /// the backup path. File.Copy does not overwrite, so an existing backup file raises the
        /// error shown in the message box.
        /// </summary>
        private static void tryBackupOldDB(object arg, progressCallback cb)
        {
            object[] arr = (object[])arg;
            string oldIndexFile = arr[0] as string;
            string backupFile = arr[1] as string;

            // A progress value of -1 is passed with both status messages. A failed copy still
            // reports the finished message.
            cb(-1, "Backing up Old DB.");
            try
            {
                File.Copy(oldIndexFile, backupFile);
            }
            catch (Exception ex)
            {
                EMessageBox.Show("Error Making Back Up of Old DB file\n" + ex.Message);
            }
            cb(-1, "Finished Backing up Old DB.");
        }
        /// <summary>
        /// Returns true when the base timer or any per-view instance asks for a redraw.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            bool refresh = base.OnTimer(ticks);
            assertViewSettingsIntegrity();
            // Once the tree or its database is gone the survey removes itself, except when a
            // remote service is in use. Either way no refresh is requested.
            if (tree?.db == null)
            {
                if (!SyncRoot.UsesRemoteService())
                    Delete();//close view to mapview in this case.
                return false;
            }
            foreach (ENMDBSurveyViewSettings vm in viewSettingsMap.Values)
            {
                DBSurvey s = vm?.sur;
                if (s != null)
                {
                    // Per-view instances are kept under the primary survey's display name.
                    s.EModel.Name = EModel.Name;
                    refresh |= s.ColorModeRefreshCheck(ticks, vm.EModel.viewIndex);
                }
            }
            // Colour-mode updates and the sanity check run once per tick, after all view instances
            // were polled.
            updateColorModes();
            sanitycheck();
            return refresh;
        }
        private void assertViewSettingsIntegrity()
        {
            List<DBSurvey> l1 = viewInstances;
            int cPrimary = 0;
            foreach (DBSurvey s in l1)
            {
                if (s.isPrimary)
                {
                    cPrimary++;
                    List<ENMDBSurveyViewSettings> l2 = s.viewSettingsMap.Values.Cast<ENMDBSurveyViewSettings>().ToList();
                }
            }
        }
        /// <summary>
        /// Lets the colour mode handle the tick and resets the tree when its texture map must be
        /// rebuilt. Returns and clears the tree's newNodes flag, so each batch of new nodes
        /// triggers one refresh.
        /// </summary>
        private bool ColorModeRefreshCheck(int ticks, int viewIndex)
        {
            DBTree t = tree;
            if (t == null)
                return false;
            NMColorMode.TimerArguments arg = new NMColorMode.TimerArguments(ticks, viewIndex, this);
            getColorMode()?.OnTimer(arg);
            //Re-initialize
            if ((ticks + 60) % 100 == 0)
            {
                resetIfGenerationChanged(t);
            }
            if (t.m_currentColor != null && t.m_currentColor.needsRecreateTextureMap())
            {
                 t.Reset(GlobalSingleton.glp,false);
            }
            bool refresh = t.newNodes;
            t.newNodes = false;
            return refresh;
        }

        /// <summary>
        /// Soft-resets the tree only when the database generation is above the last one seen. The
        /// check is skipped while more than 20 draw commands are queued, leaving it for a later
        /// pass.
        /// </summary>
        private void resetIfGenerationChanged(DBTree tr)
        {
            var cmds = GlobalSingleton.glp?.m_DrawCmds;
            if (cmds == null)
                return;
            if (cmds.queueSize() > 20)
                return;
            var db = tr.db;
            if (db != null)
            {
                int newGen = db.tryGetGeneration();
                if (newGen > lastRev)
                {
                    // lastRev is updated before the reset, so the same generation never resets
                    // twice.
                    lastRev = newGen;
                    tr.ResetSoft(GlobalSingleton.glp);
                }
            }
        }

        public override void LoadFiles(List<String> files)
        {
            LoadFiles(files, (ImportOptions)null);
        }
        public void LoadFiles(List<string> files, ImportOptions options, List<ScanFilterBase> filters = null, List<SourceTransform> transform = null)
        {
            SimpleGeodesy g;
            if (!DBSurvey.Helper.TryGetSimpleGeodesy(false, out g))
                return;
            // Stored before the checks below, so the elapsed time logged after import counts from
            // here.
            importStartTime = DateTime.Now;
            var _tree = tree;
            if (_tree == null || files == null)
            {
                return;
            }
            if (files.Count == 1 && files[0].StartsWith("nsonline://"))
                return;
            var importer = new DBSurveyImporter(_tree.db,g, options, filters, NaviModelOptions.getDefaultSurface());
            // The completion and log callbacks must be set before AddFiles, which starts the
            // import.
            importer.onImported = imp_onImported;  // do this after
            importer.onLogMessage = LogMessageHandler; //do this after
            importer.AddFiles(files, transform);
        }
        /// <summary>
        /// Builds surfaces from data already in the database. Completion calls imp_onImported with
        /// no importer, so no default geometry is set and no score or EC-3D cleaning is queued.
        /// </summary>
        public async Task BuildSurfacesTask(ImportOptions options, commitMapData commitMap, progressCallback cb)
        {
            SimpleGeodesy g;
            if (!DBSurvey.Helper.TryGetSimpleGeodesy(false, out g))
                return;
            importStartTime = DateTime.Now;
            var _tree = tree;
            if (_tree == null)
            {
                return;
            }
          
            await new DBSurveyImporterTask(_tree.db,g, options, null).BuildSurfaces(commitMap, LogMessageHandler, () => imp_onImported(null), cb);
        }
        //called from async thread
        void LogMessageHandler(string msg, bool isErrorMsg)
        {
            if (isErrorMsg)
                GlobalSingleton.LogError(msg);
            else
                GlobalSingleton.LogMessage(msg);
        }
        public override bool CanRemoveChild(ESelectable sel)
        {
            if (sel is PerformanceTest)
                return true;
            return false;
        }
        /// <summary>
        /// Import completion: resets the tree, reloads geometry displayers and applies the
        /// importer's default geometry. Child, palette and zoom updates are passed to the main form
        /// through MF_Invoke.
        /// </summary>
        private void imp_onImported(DBSurveyImporter importer)
        {
            if (tree == null)//surface builder dialog otherwise shows message
                return;
            tree.Reset(GlobalSingleton.glp, true);
            disps = GeometryMapDisplayer.getDisplayers(tree.db);
            if (importer != null && !string.IsNullOrEmpty(importer.defaultGeometry))
                SetSurface(importer.defaultGeometry);
            GlobalSingleton.MF_Invoke(new vdel(() =>
            {
                // Measured before addChildren adds the new files, so palette fitting and zoom
                // happen only on the first import into an empty survey.
                bool firstImport = getSelectables<DBSurveyFile>().Count == 0;
                addChildren();
                if (firstImport)
                {
                    initColorMode();
                    fitPaletteToData();
                    GlobalSingleton.ZoomTo(GetBoundingBox());
                }
                GlobalSingleton.MF.refreshPointCleaningToolbox();
                // Score or EC-3D post-processing is queued only for files of this import,
                // identified by importer.importIds.
                if (importer != null && (importer.options.calcScore || importer.options.applyEc3D))
                {
                    startScanFilter(importer.importIds, importer.options);
                }
                RecentMenu.AddRecent(RecentMenu.RecentMenuTypes.RecentTerrains, RepositoryPath, false);
                startGenerateModelThumbnail();
            }));
            string impTimes = EUtil.Format(DateTime.Now - importStartTime);
            GlobalSingleton.LogMessage("Importing finished after " + impTimes);
        }

        /// <summary>
        /// Queues score or EC-3D processing for the surveyed files whose fileID is in ids; with no
        /// match nothing is queued.
        /// </summary>
        private void startScanFilter(List<int> ids, ImportOptions options)
        {

            var allFiles = getSelectables<DBSurveyFile>();
            var files = new List<DBSurveyFile>();
            foreach (DBSurveyFile f in allFiles)
            {
                if (ids.Contains(f.fileID))
                {
                    files.Add(f);
                }
            }

            if (files.Count == 0)
                return;
            string name = "";
            // applyScore takes precedence in the command name. With only calcScore set, the
            // command is queued with an empty name.
            if (options.applyScore)
            {
                name = "Calculate Score";
            }
            else if (options.applyEc3D)
                name = "Calculate EC-3D";
            // The argument array order (files, options) must match the unpacking in
            // wCalculateAndApplyScoreTresholdForFiles.
            ECmdManager.GlobalManager.Add(name, wCalculateAndApplyScoreTresholdForFiles, new object[] { files, options });
        }

        /// <summary>
        /// Runs in order: score calculation per file, region refresh on the UI thread, score
        /// threshold application, then EC-3D. Only EC-3D failures are caught and logged here.
        /// </summary>
        private void wCalculateAndApplyScoreTresholdForFiles(object obj, progressCallback progress)
        {
            object[] arr = (object[])obj;
            List<DBSurveyFile> v = arr[0] as List<DBSurveyFile>;
            ImportOptions options = (ImportOptions)arr[1];
            if (options.calcScore)
            {
                foreach (DBSurveyFile f in v)
                {
                    DBSurveyFile.wCalculateScore(tree, f.fileID, null, progress);
                }
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(updateRegions));
            }
            if (options.applyScore)
            {
                wApplyScoreForFiles(v, options.scoreThreshold_m, progress);
            }
            try
            {
                if (options.applyEc3D)
                    wApplyEC3DForFiles(v, options.ec3dmethod, options.ec3dMinThreshold_m, options.ec3dMaxThreshold_m, progress);
            }
            catch (Exception ex)
            {
                // The error is logged through MF_BeginInvoke, which does not wait for the
                // main-form call to finish.
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("wApplyEC3DForFiles failed with this message:" + ex.Message);
                }));
            }
        }
        /// <summary>
        /// Runs the named EC-3D method with OpenCL over every point of the DTM, writes the rejected
        /// points back and records a cleaned region with a statistics string. An unknown method
        /// name returns before anything is calculated.
        /// </summary>
        private void wApplyEC3DForFiles(List<DBSurveyFile> v, string methodName, double minthreshold_m, double maxhreshold_m, progressCallback progress)
        {
            progress(0, "Applying EC-3D cleaning threshold min: " + EUtil.FormatWithXYUnit(minthreshold_m, true) + " max : " + EUtil.FormatWithXYUnit(maxhreshold_m, true));
            var db = tree.db;
            var points = tree.db.getPointsInEntireDtm(progress, false);
            var comitData = tree.db;
            int cDel = 0;
            bool[] eR;
            // GPUAssisted here
            NoiseCalcOpenCLEngine noiseEngine = new NoiseCalcOpenCLEngine();
            EC3D.CleaningMethod meth = null;
            // Distance to nearest point DistanceToNeighbour
            // Number of points in sphere NeighboursInSphere
            var mgr = new EC3D.DBCleanEC3D(points, noiseEngine);
            if (methodName == "Distance to nearest point")
                meth = new EC3D.DistanceToNeighbour();
            else if (methodName == "Number of points in sphere")
                meth = new EC3D.NeighboursInSphere() { Diameter_cm = tree.db.cellSize };
            else if (methodName == "Distance to average value")
                meth = new EC3D.DistanceToAverageSurface() { Diameter_cm = tree.db.cellSize };
            else if (methodName == "Distance to median value")
                meth = new EC3D.DistanceToMedian() { Diameter_cm = tree.db.cellSize };
            else if (methodName == "Distance to multiple points (median)")
                meth = new EC3D.MeanDistanceKNeighbours() { Neighbours = 8 };
            else if (methodName == "Distance to multiple points (median Z)")
                meth = new EC3D.MeanDistanceKNeighboursZ() { Neighbours = 8 };
            else if (methodName == "Vertical cluster")
                meth = new EC3D.SpikeCleaning() { Diameter_cm = tree.db.cellSize };
            else if (methodName == "Fraction of points in cylinder")
                meth = new EC3D.PointsInCylinder() { Diameter_cm = tree.db.cellSize };
            if (meth == null)
                return;
            // Thresholds arrive in metres and are scaled to centimetres, e.g. 0.25 m becomes 25.
            meth.MinThresshold = minthreshold_m * 100;
            meth.MaxThresshold = maxhreshold_m * 100;
            // "Number of points in sphere" overrides the scaling and gets the thresholds unscaled.
            if (methodName == "Number of points in sphere")
            {
                meth.MinThresshold = minthreshold_m;
                meth.MaxThresshold = maxhreshold_m;
            }
            meth.IsSurface = true;
            mgr.calculateCLI(meth);

            EC3D.PreparePointsForOpenCL.reCleanCLI(mgr.ResultValues, minthreshold_m * 100, maxhreshold_m * 100, out cDel, out eR);
            // The points returned here are the ones passed to modifyPoints, and their count is
            // reported as deleted.
            var veryClean = mgr.GetCleanedPoints(false);
            comitData.modifyPoints(veryClean, null, false, progress, true);

            var cregion = tree.db.addCleanedRegion(mgr.method.ToString(), mgr.regionLine);
            int numDel = veryClean.Count;
            int ncPoints1 = points.Count;

            // EC-3D specification
            string cre = "";
            // Statistics are stored as "key=value;" pairs. With 1000 points and 50 deleted this
            // gives Accepted=950 95.00% and Deleted=50 5.00%. Invariant culture keeps the decimal
            // point fixed.
            cre += "Time=" + DateTime.Now.ToStringBB() + ";";
            cre += "Total number of points=" + ncPoints1.ToString() + ";";
            cre += "Accepted=" + (ncPoints1 - numDel).ToString() + "    " + ((ncPoints1 - numDel) * (100 / (double)ncPoints1)).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "%" + ";";
            cre += "Deleted=" + numDel.ToString() + "    " + (numDel * (100 / (double)ncPoints1)).ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "%" + ";";
            cre += "Controller=NaviModel Import" + ";";
            cre += meth.GetMethodCleanInfo();
            if (cregion != null)
                db.setCleanedRegionInfo(cregion.db_id, cre);
            comitData.report(methodName + " Cleaning, numdeleted=" + numDel, null);

            // planeCleanEnded receives the new region, which may be null, through
            // GlobalSingleton.invoke.
            GlobalSingleton.invoke(new GlobalSingleton.simpleDel(planeCleanEnded), new object[] { cregion });
            GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " EC-3D cleaned " + points.Count + " points with " + (points.Count - numDel) + " accepted and " + veryClean.Count + " rejected");


            tree.Reset(GlobalSingleton.glp, true);

        }
        /// <summary>
        /// Commits one stored score-cleaning patch per file into a shared commitMapData, then
        /// rebuilds the maps from points once for all files.
        /// </summary>
        private void wApplyScoreForFiles(List<DBSurveyFile> v, double threshold_m, progressCallback progress)
        {
            progress(0, "Applying S-CAN Score Threshold " + EUtil.FormatWithXYUnit(threshold_m, true));
            var db = tree.db;
            commitMapData comitie = new commitMapData(db);
            foreach (DBSurveyFile s in v)
            {
                // Patch files are named "<database file>.<fileID>.score.patch" and cleaned at
                // threshold_m.
                var scorecleanSaver = new sliderSaver(tree.db.FileName + "." + s.fileID + ".score." + "patch", threshold_m);
                Cleaning.commitCleaningPatch(tree.db, scorecleanSaver, progress, comitie, null);
            }
            db.createMapsFromPoints(progress, comitie);
            tree.Reset(GlobalSingleton.glp, true);

        }

        /// <summary>
        /// Marks the survey dead and releases the database's SQLite handle, then the tree. tree is
        /// nulled last so later calls see it as gone.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            alive = false;
            if (tree != null)
            {
                tree.db.disposeSQLite();
                tree.dbQ = null;
                tree.Dispose();
                tree = null;
            }
        }
        public override void DrawGL(GLParameters Glp)
        {
            // Line and current-colour state are saved around the base drawing so its changes do
            // not leak to later drawing.
            draw.PushAttributes(
            draw.AttributeMask.LineBit,
            draw.AttributeMask.CurrentBit);
            base.DrawGL(Glp);
            draw.PopAttributes();
        }

        /// <summary>
        /// Draws a flat outline for each map, where each entry holds the map's x and y index at the
        /// size for level 32. With a 1000 cm map, entry [3,-2] spans x 3000..4000 and y
        /// -2000..-1000.
        /// </summary>
        private void drawMapOutlines(GLParameters glp, List<int[]> maps)
        {
            if (maps == null)
                return;
            double mapsize_cm = tree.db.mapSize_cm(32);
            for (int i = 0; i < maps.Count; i++)
            {
                double x = maps[i][0];
                double y = maps[i][1];
                EBoundingBox bb = new EBoundingBox();
                bb.xmin = x * mapsize_cm;
                bb.ymin = y * mapsize_cm;
                bb.xmax = bb.xmin + mapsize_cm;
                bb.ymax = bb.ymin + mapsize_cm;
                bb.zmin = 0;
                bb.zmax = 0;
                glp.DrawLineBoxAbs(bb);
            }
        }

        /// <summary>
        /// Built anew on each read from the view settings, listing only views that already have a
        /// survey instance.
        /// </summary>
        private List<DBSurvey> viewInstances
        {
            get
            {
                var l = new List<DBSurvey>();
                foreach (var vms in getAllViewSettings<ENMDBSurveyViewSettings>())
                {
                    if (vms.sur != null)
                        l.Add(vms.sur);
                }
                return l;
            }
        }
        private bool allNull()
        {
            foreach (var vms in getAllViewSettings<ENMDBSurveyViewSettings>())
            {
                if (vms.sur != null)
                    return false;
            }
            return true;
        }
        public DBSurvey getInstance()
        {
            var glp = GlobalSingleton.glp;
            if (glp == null)
                return null;
            return getInstance(glp.id);
        }
        /// <summary>
        /// Returns the survey that draws in view id, creating it on first use. Without a tree, or
        /// on any exception (e.g. settings of another type), it falls back to this instance.
        /// </summary>
        public DBSurvey getInstance(int id)
        {
            try
            {
                if (tree == null)//and sur dbsurvey is final
                    return this;
                var vm = getViewSettings(id) as ENMDBSurveyViewSettings;
                if (vm.sur == null)
                {
                    // The first view to ask reuses this instance. Later views get a separate
                    // instance opened from the same database file.
                    if (allNull())
                        vm.sur = this;
                    else
                        vm.sur = InitExisting(tree.db.FileName);
                    // Links the instance back to its view settings.
                    vm.sur.m_vs = vm;
                }
                return vm.sur;
            }
            catch (Exception)
            {

            }
            return this;
        }

        #region drawGL

        public override void DrawTransparentGL(GLParameters Glp)
        {
            // Drawing goes to the instance owned by the view being drawn, not necessarily this
            // one.
            getInstance(Glp.id)?.doDrawTransparentGL(Glp, isActive());
        }

        /// <summary>
        /// Shows a grid-sampling form the first time and keeps its settings in the temporary store
        /// under "retile_settings". Later calls reuse those settings.
        /// </summary>
        private static void drawReTilingTest(GLParameters glp, NaviModelBaseDB db)
        {
            var settings = Alvetro.Common.Utils.Temp.get("retile_settings", false) as DBSurvey.settings;
            if (settings == null)
            {
                settings = new settings();
                var af = new AutoForm(settings, "Grid sampling", 300, false, null, null, 600);
                af.Show(GlobalSingleton.MF, true, null);
                Alvetro.Common.Utils.Temp.set("retile_settings", settings);
            }
            int cellsize_cm = settings.cellsize_cm;  // 500, 200 100
            int res = settings.res; // 16    (resolution , number of sampling points, per map (i.e. squares))

            // The filter covers res cells per side, e.g. 16 x 200 cm = 3200 cm.
            int filterSize_cm = res * cellsize_cm;
            int mapSize;
            // The map level is chosen from the requested cell size and the database cell size, and
            // it is written back into the settings at the end.
            var level = Geometry.findSamplingLevel(cellsize_cm, db.cellSize);
            mapSize = (int)db.mapSize_cm(level);

            int fileid = db.getFileID("depth.map");
            var inputTiles = db.getMapsByLookup(fileid, level);
            var allNodes = Geometry.getBoundingTileset(inputTiles, mapSize, filterSize_cm);

            // drawing:
            // red: inputTiles maps
            // lightBlue: 16 x 16 sampled points    (resolution , number of sampling points, per map (i.e. squares))
            drawTiles(glp, inputTiles, mapSize, Color.Red, 2f);
            drawSamplingPoints(glp, allNodes, cellsize_cm, res, Color.LightBlue, 4f);

            settings.level = level;
        }
        /// <summary>
        /// For each tile with side cellSize_cm x res, draws a res x res lattice of points relative
        /// to the camera target. The color argument is not used; tiles cycle through four graph
        /// colours by index sum.
        /// </summary>
        private static void drawSamplingPoints(GLParameters glp, List<int[]> tiles, double cellSize_cm, int res, Color color, float ponitsize)
        {
            draw.PushAttributes(
                  draw.AttributeMask.CurrentBit,
                  draw.AttributeMask.PointBit);

            draw.PointSize(ponitsize);
            double side_m = cellSize_cm * res;
            foreach (var t in tiles)
            {
                var colorind = (t[0] + t[1]) % 4;   // just for debugging, 

                draw.glColor(AlvetroGraphColors.Colors[colorind]);
                double x = t[0] * side_m;
                double y = t[1] * side_m;
                List<EVector3D> pv = new List<EVector3D>();
                // Top and bottom rows give 2*res points, side columns without corners 2*(res-2),
                // the interior (res-2)^2. For res = 16 that is 32 + 28 + 196 = 256 = res*res.
                for (int i = 0; i < res; i++)
                {
                    pv.Add(new EVector3D(x + i * cellSize_cm, y, 0));
                    pv.Add(new EVector3D(x + i * cellSize_cm, y + (res - 1) * cellSize_cm, 0));
                }
                for (int i = 1; i < res - 1; i++)
                {
                    pv.Add(new EVector3D(x, y + i * cellSize_cm, 0));
                    pv.Add(new EVector3D(x + (res - 1) * cellSize_cm, y + i * cellSize_cm, 0));
                }

                for (int i = 1; i < res - 1; i++)
                {
                    for (int j = 1; j < res - 1; j++)
                    {
                        pv.Add(new EVector3D(x + j * cellSize_cm, y + i * cellSize_cm, 0));
                    }
                }

                // Vertices are shifted by the camera target so the vertex array holds small
                // offsets.
                var tai = glp.Camera.TargetENZ_cm;
                var a = new double[pv.Count * 3];
                int i2 = 0;
                for (int i = 0; i < pv.Count; i++)
                {
                    a[i2++] = pv[i].x - tai.x;
                    a[i2++] = pv[i].y - tai.y;
                    a[i2++] = pv[i].z - tai.z;
                }
                draw.DrawVertexArray(a, null, -1);
            }
            draw.PopAttributes();
        }

        /// <summary>
        /// Draws each tile, given by integer indices, as a square box scaled by tileSize_cm.
        /// </summary>
        private static void drawTiles(GLParameters glp, List<int[]> tiles, double tileSize_cm, Color color, float linew)
        {
            draw.PushAttributes(
                   draw.AttributeMask.CurrentBit,
                   draw.AttributeMask.LineBit);
            draw.LineWidth(linew);
            draw.glColor(color);
            foreach (var t in tiles)
            {
                double x = t[0] * tileSize_cm;
                double y = t[1] * tileSize_cm;
                double x2 = x + tileSize_cm;
                double y2 = y + tileSize_cm;
                EBoundingBox bb = new EBoundingBox();
                bb.Add(x, y, 0);
                bb.Add(x2, y2, 0);
                glp.DrawBoundingBoxGlobal(bb);
            }
            draw.PopAttributes();
        }

        /// <summary>
        /// Draws in order: base content, colour mode, cleaning plane, then the tree and 2D layer.
        /// The tree parts run only after initTree succeeds, and the label is added only while the
        /// tree is on screen.
        /// </summary>
        private void doDrawTransparentGL(GLParameters Glp, bool isActive)
        {
            if (tree == null)
                return;
            if (tree.m_DrawEnv == null)
                return;
            base.DrawTransparentGL(Glp);
            getColorMode()?.DrawGL(Glp);
            if (cleaningPlane != null)
                cleaningPlane.DrawTransparentGL(Glp);
            if (!initTree(Glp))
                return;
            drawTree(Glp);
            draw2D(Glp, isActive);
            if (tree.isOnScreen())
                Glp.AddMessage(GetLabel());
        }
       
        /// <summary>
        /// Touch overlays are drawn only when the DTM cell overlay flag is on, and by this view's
        /// instance.
        /// </summary>
        public override void drawTouchOverlays(GLParameters glp)
        {
            if (!glp.StaticPar.DrawDtmCellOverlay)
                return;
            getInstance(glp.id)?.doDrawTouchOverlay(glp);
        }
        private void doDrawTouchOverlay(GLParameters glp)
        {
            DBSurveyHoverText.DrawGL(glp, this);
        }
        //this property is GUI, not data
        private bool m_bDrawSurface
        {
            get
            {
                return tree.m_bDrawSurface;
            }
            set
            {
                tree.m_bDrawSurface = value;
            }
        }
        private void drawTree(GLParameters Glp)
        {
            draw.PushAttributes(draw.AttributeMask.CurrentBit);
            // The tree is drawn in white with m_dOpacity as alpha, inside saved colour state.
            draw.glColor(1, 1, 1, m_dOpacity);
            tree.DrawTransparentGL(Glp);
            draw.PopAttributes();
        }

        /// <summary>
        /// A null backing field yields a fresh empty list each read, so items added to that list
        /// are not kept.
        /// </summary>
        public List<GeometryMapDisplayer> disps { get => _disps==null?new List<GeometryMapDisplayer>():_disps; set => _disps = value; }

        /// <summary>
        /// Binds the colour mode's palette and displayer, the geometry displayer and the view's
        /// light, raw-beam and contour settings into the tree. If any of the first three is missing
        /// it returns false and leaves the tree unchanged.
        /// </summary>
        private bool initTree(GLParameters Glp)
        {
            NMColorMode cm = getColorMode();
            if (cm == null)
                return false;
            IPalette pal = cm.getPalette();
            if (pal == null)
                return false;
            GeometryMapDisplayer disp = getGeometryMapDisplayer();
            if (disp == null)
                return false;
            tree.m_DrawEnv.pal = pal;
            tree.m_currentColor = cm.getDisplayer();
            tree.m_currentGeometryMap = disp;
            tree.m_DrawEnv.glp = Glp;
            tree.m_DrawEnv.lightSettings = Glp.StaticPar.lightSettings;
            tree.m_DrawEnv.needRawBeams = Glp.StaticPar.m_bDrawRawPoints;
            tree.m_DrawEnv.contourSettings = contourSettings;
            return true;
        }
        /// <summary>
        /// Binds the draw environment outside a draw pass, using the current map view's parameters
        /// or new defaults, so data can be fetched with valid settings.
        /// </summary>
        public void initTreeForDataFetching()
        {
            var mv = GlobalSingleton.currentMapView;
            GLParameters g = mv?.GlParam;
            if (g == null)
                g = new GLParameters();
            initTree(g);
        }
        public void draw2D(GLParameters glp, bool isActive)
        {
        }
        public PaletteLegend getPaletteLegend()
        {
            // A view id of -1 in the temporary store means no view is being drawn, and this
            // instance builds the legend.
            int viewId = Alvetro.Common.Utils.Temp.getInt("CURRENTLY_DRAWING_MAPVIEW", -1);
            if (viewId != -1)
            {
                var dbs = getInstance(viewId);
                if (dbs != null)
                    return dbs.ggg();
            }
            return ggg();
        }
        /// <summary>
        /// Builds the legend from the palette bound by initTree, so it returns null until a draw or
        /// data-fetch pass has set it.
        /// </summary>
        private PaletteLegend ggg()
        {
            NMColorMode cm = getColorMode();
            if (cm == null)
                return null;
            if (tree == null)
                return null;
            if (tree.m_DrawEnv == null)
                return null;
            if (tree.m_DrawEnv.pal == null)
                return null;
            IPalette pal = tree.m_DrawEnv.pal;
            int[] cols = pal.getColors();
            if (cols == null)
                return null;
            List<string> labels;
            double dmin = 0, dmax = 0;
            string unit = null;
            bool isValue = false;
            if (cm.getRange(ref unit, ref dmin, ref dmax, ref isValue))
            {
                // Value ranges get one label per colour. Otherwise labels mark class edges, one
                // more than the colours, e.g. 10 colours give 11 labels.
                if (isValue)
                    labels = LocalGeometry.calcLabels(dmin, dmax, cols.Length);
                else
                    labels = LocalGeometry.calcLabels(dmin, dmax, cols.Length + 1);
            }
            else
            {
                // Without a numeric range the colour mode supplies its own labels and may set
                // unit.
                labels = cm.getColorLabels(cols, ref unit);
            }
            return new PaletteLegend(GetLabel(), unit,
                                     pal.getColors(), labels
                                     , false);
        }

        #endregion
        /// <summary>
        /// Unions the bounding boxes of all survey files and returns an empty box when there are
        /// none.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox res = new EBoundingBox();
            var l = getSelectables<DBSurveyFile>();
            if (l.Count == 0)
                return res;

            foreach (var file in l)
            {
                res.Add(file.GetBoundingBox());
            }
            // Z is set to 0 when files give XY extents but no heights, so the box becomes valid.
            if (res.IsValidXY && !res.IsValid)
                res.AddZ(0);
            //adjust to square grid, so DTM can start with one
            int cs_cm = GetCellsize();
            // Min edges snap down to the cell grid and max edges move to the next cell line. With
            // 100 cm cells, 1234..5600 becomes 1200..5700, and an edge already on the grid still
            // gains a cell.
            res.xmin = Math.Floor(res.xmin / cs_cm) * cs_cm;
            res.xmax = (Math.Floor(res.xmax / cs_cm) + 1) * cs_cm;
            res.ymin = Math.Floor(res.ymin / cs_cm) * cs_cm;
            res.ymax = (Math.Floor(res.ymax / cs_cm) + 1) * cs_cm;

            return res;
        }
    }
}
