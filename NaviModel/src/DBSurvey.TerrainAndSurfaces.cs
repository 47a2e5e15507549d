/*
 * Implements the terrain and surface actions of a survey backed by a point database. These actions
 * are vertical scale and offset, an XYZ offset that writes a new database file, charts, rectify
 * and match up, block prioritisation, NaviEdit sync and import, adding and removing surface maps,
 * and equation checks for derived surfaces. Long operations are queued with
 * GlobalSingleton.CmdManager.Add as a worker that receives an argument object and a progress
 * callback. Their results come back through GlobalSingleton.MF.BeginInvoke or MF_Invoke to refresh
 * the view or load the produced file. Most entry points first check a program feature and bail out
 * when it is not available.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM.Points.Serialization;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.Model.Survey;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils.Calculator;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.DBIO.Filtering;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Alvetro.Utils.Importable, Alvetro.Common.MGeometry.IAnimatable, CaltaTec.IPaletteHost, NaviModel.IPointDBHost
    {
        #region On Scale and Offset Clicked

        /// <summary>
        /// Asks for confirmation, then for the factor, which the prompt keeps under the key
        /// "TerrainScaleZ", and queues wScalez with it. Cancelling either dialog queues nothing.
        /// </summary>
        private void onScaleTerrain()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.DtmScale))
                return;

            if (Alvetro.Utils.EMessageBox.Show("Are you sure you want to vertically scale the terrain?",
                "Scale Z", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                double fScaleZ = -1;
                if (EUtil.GetUserValue("Enter scale to apply to z coordinates!", "Scale Z", ref fScaleZ, "", "TerrainScaleZ"))
                {
                    // A factor of exactly 1 is rejected, because queuing it would rewrite every
                    // point without any effect.
                    if (fScaleZ == 1)
                    {
                        EMessageBox.Show("Scaling by 1 would not change anything!");
                        return;
                    }

                    GlobalSingleton.CmdManager.Add("Scale z", wScalez, fScaleZ);
                }
            }
        }

        /// <summary>
        /// Reads the offset in the user's Z unit. A zero offset is refused, and any other value is
        /// queued to wOffsetz.
        /// </summary>
        private void onOffsetTerrain()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.DtmOffsetZ))
                return;

            double z = 0;
            if (EUtil.GetUserValueUseZUnit("Enter offset to apply to z coordinates. Positive value moves points down!",
                "Offset DTM Points", ref z, "BlockVerticalOffset"))
            {
                if (z == 0) { EMessageBox.Show("Offset by 0 would not change anything!"); return; }
                GlobalSingleton.CmdManager.Add("Offset z", wOffsetz, z);
            }
        }
         
        /// <summary>
        /// Collects three values in the order X, Y, Z. X and Y are tagged with the XY unit and Z
        /// with the Z unit, which matches the per-axis conversions in doOffsetXYZ.
        /// </summary>
        private void onOffsetXYZ()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.DtmOffsetXyz))
                return;

            var xyz = AutoForm.GetDoublesFromUser(null, "Offset XYZ",
                "X{XY;0}|Y{XY;0}|Z{Z;0}",
                true);

            if (xyz == null) return;
            // doOffsetXYZ reads offset[0] to offset[2], so any answer without exactly three values
            // is dropped here.
            if (xyz.Count != 3) return;

            if (xyz[0] == 0.0 && xyz[1] == 0.0 && xyz[2] == 0.0)
            {
                EMessageBox.Show("Offset (0,0,0) would not change anything!");
                return;
            }
            
            GlobalSingleton.CmdManager.Add("Offset XYZ", wOffsetXYZ, xyz);
        }

        /// <summary>
        /// Worker for the XYZ offset. It leaves the current database untouched, fills a new
        /// NaviModelDB with shifted copies of its points, and then switches the project over to
        /// that new file.
        /// </summary>
        private void wOffsetXYZ(Object obj, progressCallback progress)
        {            
            List<double> offset = (List<double>)obj;

            NaviModelBaseDB nmdb = null;
            if(tree != null) nmdb = tree.db;
            if (nmdb == null) return;

            String fn = null;
            NaviModelDB newdb = null;
            try
            {
                // The new file name is derived from the current one with the same cell size, so
                // the source file stays in place while its points are read.
                fn = EUtil.getUniqueFilename(nmdb.FileName);
                newdb = new NaviModelDB(new BlobPackerFactory(), fn, nmdb.cellSize);
            }
            catch (Exception e)
            {
                EMessageBox.ShowError("Unable to create DTM: " + e.Message, "Offset Points");
                return;
            }

            doOffsetXYZ(progress, offset, nmdb, newdb);

            GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.simpleDel(this.offsetXYZEnd), new object[] { fn });
        }

        /// <summary>
        /// Walks every source file ID from 0 up to the highest ID, skipping IDs with no beams. Each
        /// batch of points is shifted and then handed to a per-file Z-order indexer, and the
        /// touched maps are marked in commitparam. Maps are built only once, after all files are
        /// copied. For example, an offset of (10, 0, -2) in metre units moves every point 10 m east
        /// and 2 m in Z.
        /// </summary>
        private static void doOffsetXYZ(progressCallback progress, List<double> offset, NaviModelBaseDB db, NaviModelDB newDB)
        {
	        var commitparam = new commitMapData(newDB);
            // The single-element array is reused as the source filter for iteratePoints, so each
            // pass reads only the points of file sid.
            int[] sourceID = {0};

            newDB.report("Offset XYZ, XYZ=(" + offset[0] + ";" + offset[1] + ";" + offset[2] + 
                "), FromFile=" + db.FileName, null);
            progress?.Invoke(0, "Offset XYZ");
            int numblocks = db.getMaxFileID();
            for (int sid = 0; sid <= numblocks; sid++)
            {
                if (db.hasBeamsForFileID(sid))
                {
                    sourceID[0] = sid;
                    // The file keeps its name in the new database, but it receives whatever ID the
                    // new database assigns, so IDs may differ from the source.
                    var newid = newDB.getFileID(db.getFileName(sid), true);
                    var ind = new dbRawPointIndexer_ZOrderContinuity(newDB, newid);

                    foreach (var l in db.pointDB.iteratePoints(sourceID, null))
                    {
                        foreach (var rec in l)
                        {
                            // Offsets are entered in user units and converted to metres per axis
                            // before they are added to the stored coordinates.
                            rec.ModifyPosition(
                                rec.X + GlobalUnitScheme.GetXYValueInMeter(offset[0]), 
                                rec.Y + GlobalUnitScheme.GetXYValueInMeter(offset[1]), 
                                rec.Z + GlobalUnitScheme.GetZValueInMeter(offset[2]));
                        }
                        ind.addPoints(l);
                        // Records the extent of this batch in commitparam, so that
                        // createMapsFromPoints knows which map areas to rebuild.
                        newDB.InvalidateMaps(commitparam, l);
                    }

                    // Finishes the indexer for this file before the next file ID gets its own
                    // indexer.
                    ind.done();
                }

                // Progress reaches 1 when sid equals the highest file ID.
                progress?.Invoke((double)sid / numblocks, null);
            }

            
            newDB.createMapsFromPoints(progress, commitparam);
        }

        /// <summary>
        /// Runs through BeginInvoke after the worker. It opens the new file as if it had been
        /// dropped onto the model, then detaches this survey from its parent without raising remove
        /// events.
        /// </summary>
        private void offsetXYZEnd(Object obj)
        {
            String fn = (String)obj;

            this.GetDataModel().OnDragDrop(fn, false);

            this.m_Parent?.RemoveChild(this, RemoveEvents.doNone);
        }
        #endregion // On Scale and Offset Clicked

        public void onOpacity()
        {
            // The slider works on integers from 0 to 1000, so the opacity is scaled by 1000; an
            // opacity of 0.35 starts the slider at 350.
            int o = (int)Math.Round(m_dOpacity * 1000);
            var sf = new Alvetro.Utils.SliderForm(EModel.Name + " Opacity", "opacity", 0, 1000, (double)o, false);
            sf.SliderChanged += sf_SliderChanged;
            MainForm.showFormCentered(sf);
        }

        private void onCreateCharts()
        {
            int option = EMessageBox.Show("Layout?",
                "Create charts",
                "Charts for each file|Grid of charts|Cancel");
            // Button indices follow the option string: 0 is per-file charts, 1 is the grid, and
            // any other answer, including Cancel, does nothing.
            if (option == 0) onCreateChartSeries();
            if (option == 1)
            {
                CreateChartGrid.execute(tree?.db, GetLabel());
            }
        }

        /// <summary>
        /// Creates one chart for each block, using the block's bounding box snapped to the survey
        /// cell size, then drapes the whole series onto the terrain.
        /// </summary>
        private void onCreateChartSeries()
        {
            ChartSeries chartseries = new ChartSeries();
            chartseries.addToProject();

            int cs = this.GetCellsize();
            foreach (ESelectable c in getChildsOfType(typeof(DBSurveyFile)))
            {
                // The exact type comparison skips any subclass of DBSurveyFile that
                // getChildsOfType returns.
                if (c.GetType() != typeof(DBSurveyFile)) continue;
                DBSurveyFile file = (DBSurveyFile)c;

                EBoundingBox bb = file.GetBoundingBox();
                if (bb == null) continue;
                bb.SnapBounding(cs);

                Chart chart = new Chart(bb, file.EModel.Name, 0, cs);
                chartseries.AddChild(chart);
            }

            chartseries.onDrapeToTerrain();
        }

        /// <summary>
        /// Loads a test path from a chosen .xyz file, adds it as a child of this survey, and
        /// selects it.
        /// </summary>
        private void onCreatePerformanceTest()
        {
            OpenFileDialog o = new OpenFileDialog();
            o.Filter = "Ascii X Y Z Angle file (*.xyz)|*.xyz";
            if (o.ShowDialog() != DialogResult.OK) return;
            PerformanceTest pt = new PerformanceTest(this, o.FileName);
            AddChild(pt);
            Refresh(this);
            Select(pt);
        }

        #region Rectify and Match Up

        private void onRectify()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Rectify))
                return;

            // Rectify needs at least two digitized lines anywhere in the data model.
            if (GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().Count < 2)
            {
                EMessageBox.ShowError("Need at least two digitized line to perform Rectify", "Rectify");
                return;
            }

            RectifyCommand rc = new RectifyCommand(this);
            rc.showForm();
        }

        /// <summary>
        /// Requires two digitized lines and a non-empty choice of blocks, then shows the settings
        /// form. Only its OK handler starts the match up, with the blocks captured here.
        /// </summary>
        private void onMatchUp()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Matchup))
                return;

            if (GetDataModel().getSelectables<EDigitizedLine>().Count < 2)
            {
                EMessageBox.Show("Need at least two digitized lines", "Match up");
                return;
            }

            List<DBSurveyFile> defaultSelected = getSelectablesFromUser<DBSurveyFile>("Match up, choose blocks");
            if (defaultSelected == null)
                return;

            if (defaultSelected.Count == 0)
                return;

            AutoForm af = new AutoForm(new MatchUpSettings(), "Match up", 300, false);
            af.onOkClick = new AutoForm.OnClick_del(delegate(AutoForm.Host h)
            {
                startMatchUp(h as MatchUpSettings, defaultSelected);
            });
            af.Show(GlobalSingleton.MF, true, null);
        }

        private void startMatchUp(MatchUpSettings mus, List<DBSurveyFile> files)
        {
            // The feature check is repeated because this runs later, when the form's OK button is
            // pressed.
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Matchup))
                return;

            // The source and destination indices must both fall within allLines and differ; for
            // example, source 0 and destination 0 is refused.
            if (0 > mus.source || mus.source >= mus.allLines.Count ||
                0 > mus.destin || mus.destin >= mus.allLines.Count ||
                mus.source == mus.destin)
            {
                EMessageBox.Show("Please select two different lines", "Match up");
                return;
            }

            List<EVector3D> originalLine = new List<EVector3D>();
            List<EVector3D> targetLine = new List<EVector3D>();

            // Builds fresh point lists from the two chosen lines, so the background command does
            // not hold the lines' own lists.
            foreach (EVector3D p_v3d in mus.allLines[mus.source].m_vPointList_cm)
                originalLine.Add(new EVector3D(p_v3d));

            foreach (EVector3D p_v3d in mus.allLines[mus.destin].m_vPointList_cm)
                targetLine.Add(new EVector3D(p_v3d));

            MatchUpCommand m = new MatchUpCommand();
            m.argsin = new object[] { originalLine, targetLine, files, tree};
            // onMatchUpFinished receives the command once its thread completes.
            m.startThread(onMatchUpFinished);
        }

        private void onMatchUpFinished(object o)
        {
            MatchUpCommand m = o as MatchUpCommand;
            // argsout[0] holds an error text, and argsout[1] holds the name of the produced file.
            String errors = m.argsout[0] as String;
            String newfile = m.argsout[1] as String;

            // Any error text stops here, and nothing is loaded.
            if (errors != null)
            {
                EMessageBox.ShowError(errors, "Match Up");
                return;
            }

            List<String> newFileNames = new List<string>();
            newFileNames.Add(newfile);
            LoadFiles(newFileNames, null);
        }
        #endregion

        /// <summary>
        /// Offers every block with its label, pre-checking only defaultChosen. After OK, the same
        /// flag list is read back as the user's choice and turned into file IDs. Cancel returns an
        /// empty list, just as when nothing is checked.
        /// </summary>
        public List<int> getBlocksFromUser(ESelectable defaultChosen, String caption)
        {
            List<int> ids = new List<int>();
            List<DBSurveyFile> files = getSelectables<DBSurveyFile>();
			List<String> names = new List<string>(files.Count);
            List<bool> isDefaultSelected = new List<bool>(files.Count);
            for (int i=0; i<files.Count; i++)
	        {
                names.Add(files[i].GetLabel());                
                isDefaultSelected.Add(defaultChosen==files[i]);
	        }

            CheckBoxWindow cb = new CheckBoxWindow(names, isDefaultSelected, caption);
            DialogResult dr = cb.ShowDialog();
            if (dr != DialogResult.OK) return ids;

            for (int i = 0; i < files.Count; i++)
            {
                if (isDefaultSelected[i])
                    ids.Add(files[i].fileID);
            }

            return ids;
        }

        public void onProiritizeBlocks()
        {
            List<int> ids = getBlocksFromUser(null, "Prioritize Blocks");
            if (ids.Count == 0) return;

            // The worker receives the chosen IDs together with this survey as a two-element object
            // array.
            GlobalSingleton.CmdManager.Add("Prioritize Blocks", wProiritizeBlocks, new Object[] { ids, this });
        }

        /// <summary>
        /// Works one leaf tile at a time. Points of the prioritised blocks mark the cells they fall
        /// in on a 64 by 64 grid. Every other non-rejected point that lands in a marked cell is
        /// flagged deleted and written back. Maps are rebuilt once after all tiles are done.
        /// </summary>
        private void wProiritizeBlocks(Object obj, progressCallback progress)
        {
            Object[] x = (Object[])obj;
            List<int> ids = (List<int>)x[0];
            DBSurvey us = (DBSurvey)x[1];
            // Sorting is required for the BinarySearch membership test below.
            ids.Sort();

            NaviModelBaseDB ourdb = this.tree.db;
            int cellsize = us.tree.db.cellSize;

            commitMapData d = new commitMapData(ourdb);

            int nRejects = 0;
            List<int[]> leafmaps = getLeafMapsOfCurrentGeometryMode();
            for (int n = 0; n < leafmaps.Count; n++)
            {
                progress((double)(n + 1) / leafmaps.Count, null);
                IEnumerable<DatabaseRecord> recs = ourdb.iteratePointsInTile(leafmaps[n][0], leafmaps[n][1]);

                // One counter per cell of the tile, indexed i + j * 64. With a cell size of 50, a
                // point 120 east and 310 north of the tile's lower left corner lands in i = 2 and
                // j = 6, which is index 386.
                int[] mask = new int[64 * 64];
                eList<DatabaseRecord> remains = new eList<DatabaseRecord>();

                // Get  the points of prioritized files (in every cell)
                long mapLeftBottomEasting, mapLeftBottomNorthing;
                us.tree.db.tile2en(leafmaps[n][0], leafmaps[n][1], 32, out mapLeftBottomEasting,
                    out mapLeftBottomNorthing);

                foreach (DatabaseRecord p in recs)
                {
                    // Points already rejected neither mark cells nor get rejected again.
                    if (p.IsRejected) continue;

                    // A negative BinarySearch result means the point's source block is not
                    // prioritised, so the point becomes a candidate for removal.
                    if (ids.BinarySearch(p.sourceID) < 0)
                    {
                        remains.Add(p);
                    }
                    else
                    {
                        int i = (int)(p.E_cm_asInteger - mapLeftBottomEasting) / cellsize;
                        int j = (int)(p.N_cm_asInteger - mapLeftBottomNorthing) / cellsize;
                        mask[i + j * 64]++;
                    }
                }

                // Unprioritized points beneath prioritized surface
                List<DatabaseRecord> toreject = new List<DatabaseRecord>();
                foreach (DatabaseRecord p in remains)
                {
                    int i = (int)(p.E_cm_asInteger - mapLeftBottomEasting) / cellsize;
                    int j = (int)(p.N_cm_asInteger - mapLeftBottomNorthing) / cellsize;
                    // A candidate is removed only if at least one prioritised point lies in the
                    // same cell.
                    if (mask[i + j * 64] > 0)
                    {
                        p.deleted = true;
                        nRejects++;
                        toreject.Add(p);
                    }
                }
                // Writes this tile's flagged points back, recording the affected map areas in d
                // for the final rebuild.
                ourdb.modifyPoints(toreject, d, false, null, true);
            }

            ourdb.createMapsFromPoints(progress, d);
            // The tree is reset so that the rebuilt maps are shown.
            tree.Reset(GlobalSingleton.glp, true);

            GlobalSingleton.LogMessage("Proiritize Blocks, " + EUtil.Format((long)nRejects) + " points rejected");
            // Builds a space-separated ID list for the report, for example "3 7 12".
            String idl = "";
            foreach (int id in ids)
            {
                if (idl.Length > 0) idl += " ";
                idl += id;
            }

            ourdb.report("Proiritize Blocks, rejectedpoints=" + nRejects + ", blockids=" + idl, null);
        }

        private void onLevelOut()
        {
            LevelOut lo = new LevelOut(this);
            lo.onLevelOut();
        }

        /// <summary>
        /// Offers only blocks that have a NaviEdit external path, pre-checked by checked_Sync. For
        /// each chosen block it reads the NaviEdit block report and stores its line count as the
        /// block's NE report size.
        /// </summary>
        public void onMarkSynced(DBSurveyFile singleSelected)
        {
            NaviModelBaseDB ldb = null;
            if(tree != null) ldb = tree.db;
            if (ldb == null) return;

            List<DBSurveyFile> syncFiles = getSelectablesFromUser<DBSurveyFile>("Mark synced", include, 
                f => checked_Sync(f, singleSelected));
            if (syncFiles == null) return;
            foreach (DBSurveyFile file in syncFiles)
            {
                // The return value is not checked here because include already limited the list to
                // blocks whose path lookup succeeded.
                file.getNaviEditExternalPath(out var nee, null);

                try
                {
                    NEDBAccess ne = new NEDBAccess(nee.server, nee.database);
                    NEDBAccess.BlockReport blockReport = ne.getReport(nee.block);
                    ldb.setNEReportSize(file.fileID, blockReport.numLines.ToString());
                }
                catch { }
            }
        }

        private bool include(DBSurveyFile o)
        {
            NaviEditExternalPath nee;
            return o.getNaviEditExternalPath(out nee, null);
        }


        /// <summary>
        /// With a single selected block, only that block is pre-checked; otherwise blocks whose
        /// sync state needs a writeback are pre-checked.
        /// </summary>
        private bool checked_Sync(DBSurveyFile f, DBSurveyFile singleSelected)
        {
            if (singleSelected != null)
            {
                return f == singleSelected;
            }
            return f.syncstateH.writebackRequired;
        }

        /// <summary>
        /// Offers every block, pre-checked by checked_Update, and reloads the chosen blocks from
        /// their external paths.
        /// </summary>
        public void onUpdateFromNaviEdit(DBSurveyFile singleSelected)
        {
            List<DBSurveyFile> surveyFiles = getSelectablesFromUser<DBSurveyFile>("Update from NaviEdit", null, f => checked_Update(f, singleSelected));
            if (surveyFiles == null) return;
            List<String> fileNames = surveyFiles.Select(x => x.getExternalPath()).ToList<string>();
            LoadFiles(fileNames);
        }

        private bool checked_Update(DBSurveyFile f, DBSurveyFile singleSelected)
        {
            if (singleSelected != null)
            {
                return f == singleSelected;
            }
            // Without a single selection, only blocks whose sync state is UpdateRequired start
            // checked.
            return f.syncstateH._syncstate == SyncState.syncstate.UpdateRequired;
        }

        public void onImportFromNaviEdit()
        {
            NaviEditRoot nr = GetDataModel().getSelectable<NaviEditRoot>();
            if (nr == null) return;
            List<NEBlock> neBlocks = nr.getSelectablesFromUser<NEBlock>("Import from NaviEdit");
            if (neBlocks == null) return;
            // Blocks that are not survey blocks are dropped from the user's choice before loading.
            List<String> fileNames = neBlocks.Where(k=>k.isSurveyBlock()).Select(x => x.getPath().asString()).ToList<string>();
            LoadFiles(fileNames);
        }

        internal void onSaveToExternal()
        {
            Writeback.onSaveToExternal(new List<NaviModelBaseDB> { tree.db });
        }

        #region Surface Machinery
        /// <summary>
        /// Lists the stock surfaces that are addable and not yet present in the database; an ID of
        /// 0 or below counts as not present. The chosen rows are then calculated through addMaps.
        /// </summary>
        private void onAddSurfaces()
        {
            var ldb = tree.db;
            List<string> names = new List<string>();
            List<string> usages = new List<string>();
            List<string> fns = new List<string>();

            foreach (var info in StockSurface.surfaceInfos)
            {
                if (ldb.getFileID(info.mapfn,false) <= 0 && info.isaddable)
                {
                    names.Add(info.humanname);
                    usages.Add(info.isgeometry ? "Geometry" : "Color");
                    fns.Add(info.mapfn);
                }
            }

            var indices = getSurfacesFromUser(names, usages, "New surface(s)");
            if (indices == null) return;

            // names, usages and fns are filled together, so a selected row index picks the
            // matching map file name.
            var addedmaps = indices.Select(k => fns[k]).ToList();
            addMaps(ldb, addedmaps);
        }

        /// <summary>
        /// Lists every map file in the database that fnIsDeletableSurface accepts, and queues
        /// removal of the chosen ones by file ID. Surfaces that are not stock surfaces show an
        /// empty usage.
        /// </summary>
        public void onRemoveSurfaces()
        {
            NaviModelBaseDB ldb = this.tree.db;
            List<string> names = new List<string>();
            List<string> usages = new List<string>();
            List<int> ids = new List<int>();

            foreach (var fn in ldb.getFileNames())
            {
                if (fnIsDeletableSurface(fn))
                {
                    string extension = System.IO.Path.GetExtension(fn);
                    string surfaceUse = "";
                    var info = StockSurface.getInfo(fn);
                    if(info != null)
                        surfaceUse = info.isgeometry ? "Geometry" : "Color";

                    names.Add(Alvetro.Common.DTM.Maps.GeometryModes.MapName_2_UserName(fn));
                    usages.Add(surfaceUse);
                    ids.Add(ldb.getFileID(fn, false));
                }
            }

            var indices = getSurfacesFromUser(names, usages, "Remove surface(s)");
            if (indices == null) return;

            // Converts the selected row indices into file IDs before the lambda below captures the
            // list.
            ids = indices.Select(k => ids[k]).ToList();
            
            GlobalSingleton.CmdManager.Add("Removing Surfaces", (o, cb) => wRemoveSurfaces(ids, ldb, cb));
        }        

        /// <summary>
        /// Stock surfaces marked as not removable are refused. Any other name qualifies only if it
        /// ends in .map or .rgb, so a custom "x.map" qualifies and "x.txt" does not.
        /// </summary>
        private static bool fnIsDeletableSurface(string fn)
        {
            var info = StockSurface.getInfo(fn);
            if (info != null && !info.isremovable) return false;

            if (fn.EndsWith(".map")) return true;
            if (fn.EndsWith(".rgb")) return true;
            return false;
        }

        /// <summary>
        /// Shows the rows as a two-column table of surface and usage, passing the distinct usage
        /// values along. It returns null both on cancel and on an empty selection, so callers need
        /// only a null check.
        /// </summary>
        private static List<int> getSurfacesFromUser(List<string> names, List<string> usages, string caption)
        {
            List<String> headers = new List<string>();
            headers.Add("Surface");
            headers.Add("Usage");
            List<List<String>> rowsIntables = new List<List<string>>();

            for (int i = 0; i < names.Count; i++)
            {
                List<string> row = new List<string> { names[i], usages[i] };
                rowsIntables.Add(row);
            }

            var indices = EUtil.listSelectMultiple(headers, rowsIntables, caption, 
                1,
                ColumnHeaderAutoResizeStyle.ColumnContent, null, null,
                rowsIntables.Select(k => k[1]).Distinct().ToList(), "");

            if (indices == null || indices.Count == 0) return null;
            return indices;
        }

        /// <summary>
        /// Queues the worker overload below, which receives the progress callback.
        /// </summary>
        private void addMaps(NaviModelBaseDB db, List<String> mapfns)
        {
            GlobalSingleton.CmdManager.Add("Calculating Surfaces",(o,cb) => addMaps(db, mapfns, cb));
        }        
        
        /// <summary>
        /// Registers each map file name in the database, recalculates maps from the points, and
        /// then makes the first new map the displayed one on the UI thread. An empty or null list
        /// returns before anything is changed.
        /// </summary>
        private void addMaps(NaviModelBaseDB db, List<String> mapfns, progressCallback progress)
        {
	        if (mapfns == null || mapfns.Count==0) return;
	        foreach (var fn in mapfns)
	        {
		        db.getFileID(fn, true);
	        }
	        db.createMapsFromPoints(progress, null);
	        GlobalSingleton.MF_Invoke(() => onSurfaceCreated2(mapfns[0]));
        }

        public void addExtraMap(GeometryMapDisplayer typeQ)
        {
            String typeTo = typeQ.name();
            var mapToCreate = typeQ.GetMapFilename();
            NaviModelBaseDB db = this.tree?.db;
            if (db == null) return;

            // Refuses when a displayer with the same name already uses a custom map file.
            List<GeometryMapDisplayer> ts = GeometryMapDisplayer.getDisplayers(db);
            foreach (GeometryMapDisplayer f in ts)
            {
                if (f.name() == typeTo && GeometryModes.isCustomMap(f.GetMapFilename()))
                {
                    EMessageBox.ShowWarning("Model type \"" + typeTo + "\" already exists as a stock surface. If you want to recalculate this model type, choose \"Recalculate Surfaces...\" on the context menu.", "Create Surfaces");
                    return;
                }
            }

            // Refuses when the target map file is already registered, meaning its ID is anything
            // other than -1.
            if (db.getFileID(mapToCreate, false) != -1)
            {
                EMessageBox.ShowWarning("Model type \"" + typeTo + "\" already exists. If you want to recalculate this model type, choose \"Recalculate Surfaces...\" on the context menu.", "Create Model Type");
                return;
            }

            addMaps(db, new List<string>{mapToCreate});
        }

        /// <summary>
        /// Reloads the displayer list, then selects the new map. A map that is not a stock surface,
        /// or a stock geometry surface, becomes the surface; a stock colour surface becomes the
        /// colour mode.
        /// </summary>
        public void onSurfaceCreated2(String mapfn)
        {
            disps = GeometryMapDisplayer.getDisplayers(tree.db);
            ENMDBSurveyViewSettings dsvs = getViewSettings(GlobalSingleton.glp) as ENMDBSurveyViewSettings;
            // A map that is not a stock surface is chosen as the displayed surface by its map name.
            var info = StockSurface.getInfo(mapfn);
            if (info == null)
            {
                dsvs.EModel.surface = GeometryModes.MapName_2_UserName(mapfn);
            }
            else if (info.isgeometry)
            {
                dsvs.EModel.surface = StockSurface.getHumaReadableSurfaceName(mapfn);
            }
            else
            {
                dsvs.EModel.colormode = StockSurface.getHumaReadableSurfaceName(mapfn);
            }
            Refresh();
        }
        #endregion

        public override void getInfo(InfoWindow.InfoWindowItems iw)
        {
            base.getInfo(iw);

            DBSurvey evs = getInstance();
            evs?.getColorMode()?.getInfo(iw);

            EBoundingBox bb = GetBoundingBox();
            if (bb == null) return;
            int cellsize = GetCellsize();
            // Cell counts are the bounding box extent divided by the cell size and truncated, so a
            // width of 1025 with cell size 50 gives 20 cells.
            double xcells = bb.dx / cellsize;
            double ycells = bb.dy / cellsize;

            iw.addCategory("Resolution");
            iw.addInt("Cells X", (int)xcells);
            iw.addInt("Cells Y", (int)ycells);
        }

        private void onCreateSubset()
        {
            ENMSelectable tool = new DbSubsetTool(this);
            // Installs a DbSubsetTool as the input listener, so subsequent input goes to that
            // tool.
            GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
        }


        #region Recalculation
        /// <summary>
        /// Unpacks the queued argument array, in which [0] is the tile data, [1] is the map file
        /// name and [2] is the map list.
        /// </summary>
        public void wCreateSurfaceFromTiles(Object obj, progressCallback cb)
        {
            Object[] xxx = obj as Object[];
            List<int[]> tiledata = xxx[0] as List<int[]>;
            String mapfn = xxx[1] as String;
            List<int[]> maps = xxx[2] as List<int[]>;
            wCreateSurfaceFromTiles_TAG8432(tiledata, mapfn, maps, cb);
        }

        public void wCreateSurfaceFromTiles_TAG8432(List<int[]> tiledata, String mapfn, 
            List<int[]> maps, progressCallback cb)
        {
            NaviModelBaseDBTools.createTilePyramid(tiledata, mapfn, maps, tree.db, cb);
            // The view is updated on the UI thread without switching the displayed surface.
            GlobalSingleton.MF_Invoke(() => onSurfaceCreated(mapfn, false));
        }

        /// <summary>
        /// Resets the tree, optionally switches the geometry mode to s, and saves the surface
        /// settings in every case.
        /// </summary>
        public void onSurfaceCreated(String s, bool changeToSurface = true)
        {
            tree.Reset(GlobalSingleton.glp, true);
            if (changeToSurface)
            {
                doRefreshGeometryMode(s);
            }
            WriteSurfacesSettings();
        }

        /// <summary>
        /// Assigns the letters 'A', 'B', 'C' and so on to the displayers in list order. It appends
        /// one line per displayer, such as "A = name", to options for display.
        /// </summary>
        private static Dictionary<char, GeometryMapDisplayer> CreateVariableSurfaceDictionary(List<GeometryMapDisplayer> gmdList, ref String options)
        {
            char c = 'A';
            Dictionary<char, GeometryMapDisplayer> varDictionary = new Dictionary<char, GeometryMapDisplayer>();
            foreach (GeometryMapDisplayer gmd in gmdList)
            {
                varDictionary.Add(c, gmd);
                options += c + " = " + gmd.name() + "\n";
                c++;
            }

            return varDictionary;
        }

        public void WriteSurfacesSettings()
        {
            SurfaceNames.WriteSurfacesSettings(tree?.db);
        }

        /// <summary>
        /// Checks the syntax with checkEquation first. It then strips function names and requires
        /// every remaining letter to be a variable key. An equation with no variables passes if its
        /// syntax check passes.
        /// </summary>
        public static bool checkEquationandVariables(String equation, Dictionary<char, GeometryMapDisplayer> varDictionary)
        {
            Calculator cal = new Calculator();
            String[] fkns = cal.MathFunctions();
            if (!checkEquation(equation,false))
                return false;

            // For "sqrt(A)+b*2", when MathFunctions lists "sqrt", this returns "AB". Both A and B
            // must be keys, and a lower-case b is treated as B.
            String varEquation = SplitEquation(equation, fkns);
            for (int i = 0; i < varEquation.Length; i++)
            {
                char s = varEquation[i];
                if (!varDictionary.ContainsKey(s))
                {
                    return false;
                } 
           }
            return true;

        }

        /// <summary>
        /// Turns every non-letter into a space and lower-cases the text, then splits on spaces.
        /// Except removes the listed function names and duplicate tokens; the rest is joined and
        /// upper-cased. A multi-letter name that is not a function, such as "ab", therefore yields
        /// the two variables A and B.
        /// </summary>
        private static String SplitEquation(String equation, String[] str)
        {
            Regex rgx = new Regex("[^a-zA-Z]");
            String a = rgx.Replace(equation, " ");
            a = a.ToLower();
            a = String.Join("", a.Split(' ').Except(str));
            a = a.ToUpper();
            return a;
        }
        #endregion
    }
}
