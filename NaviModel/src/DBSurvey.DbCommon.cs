/*
 * Builds this survey's context-menu entries for export, TPU, geocoder and diagnostics, and
 * implements the handlers those entries and other menus call. Most handlers act on the survey
 * database in tree.db. They ask the user through EMessageBox or an AutoForm dialog, then either
 * act at once or queue the work on GlobalSingleton.CmdManager or addCommand with a
 * progressCallback. Results are passed back to the main form thread through MF_Invoke or
 * MF_BeginInvoke before any message is shown. The raster and LAS/Z exports share one sequence:
 * feature check, geodesy, bounding-box check, factory-made settings, a validating dialog, then an
 * exporter command with a completion callback. The colour-mode helpers switch the active mode by
 * storing a mode's label in m_colorMode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataIO;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Points.DAL;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.DBIO;
using Alvetro.MGeodesy;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using CaltaTec;
using Google.Protobuf;
using NaviModel.AscExport;
using NaviModel.DTM.Exporters;
using NaviModel.PointCleanNet;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;
using NaviModel.TPUTPE;
using Newtonsoft.Json;
using OpenTK;

namespace NaviModel
{
    public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Importable, IAnimatable, IPaletteHost, IPointDBHost
    {
		/// <summary>
		/// Each entry pairs a menu label with its handler. The LAS/Z entry is added only if
		/// DeprecatedOptionsEnabled is true when the menu is built, and s_onDeprecatedOptions
		/// switches that flag.
		/// </summary>
		private void getExportMenu(ActionEater ae)
        {
            ae.add("Points...",                             onExportPoints                  );
            ae.add("Points in Intervals...",                onExportPointsInInterval        );
		    ae.add("Grid...",                               onExportGrid                    );
            ae.add("Georeferenced Image...",                onExportGeoreferencedImage      );
		    ae.add("ESRI grid (*.asc)...",                  onExportEsriGrid                );
            ae.add("Single band Raster from Surface maps...",         onExportSurfaceMapAsRaster);
            ae.add("Single band Raster from NaviEdit maps (A,I,R)...",                      onExportNaviEditMapsAsRaster);
            ae.add("Mega fau...",                           onExportMegaFau    );
            if (GlobalSingleton.DeprecatedOptionsEnabled)
            {
                ae.add("LAS/Z (*.las/z)...", onExportAsLAS);
            }
        }



	    private void getTPUMenu(ActionEater ae)
	    {
		    ae.add("Planning...",                           onTpuPlanning );
            // This entry goes through a lambda because onTpuCalculation takes an argument; the
            // menu always passes null.
            ae.add("Calculation...",                   () => onTpuCalculation(null));
		    ae.add("Inspection...",						onTpuInspection );
		    ae.add("Surface...",                            onTpuSurface );
	    }


		private void getGeoCoderMenu(ActionEater ae)
		{
			// Both entries call onRunGeoCoder and differ only in the GeoCoderProgramType value
			// they pass.
			ae.add("Mosaic",      () => onRunGeoCoder(NaviModel.GeoCoder.GeocoderMosaic.GeoCoderProgramType.GetGeoCoderMosaic));
			ae.add("GeoCoder",    () => onRunGeoCoder(NaviModel.GeoCoder.GeocoderMosaic.GeoCoderProgramType.OpenGeoCoderGUI));
		}

		private void getDiagnosticsMenu(ActionEater ae)
        {
            ae.add("Check Sanity", onCheckSanity);
            ae.add("Save Tile...", onSaveTile);
            ae.add("Save Summary...", onSaveSummary);
			ae.add("Open in SQLite Browser", onOpenInSQLiteBrowser);
			ae.add("Save blobs as xyz", onSaveBlobsAsXyz);
		}

        /// <summary>
        /// Writes every stored point blob to its own xyz file in a fixed folder. CreateDirectory
        /// does nothing if the folder already exists.
        /// </summary>
        private void onSaveBlobsAsXyz()
        {
            string folder = @"c:\temp\dbrawpoints";
            Directory.CreateDirectory(folder);

            var db = tree.db;
            var zOrderDb = db.pointDB as IZOrderPointDB;
            // Only databases that implement IZOrderPointDB have a blob index. For any other kind
            // the method returns with nothing written, although the folder has already been
            // created.
            if (zOrderDb == null)
            {
                return;
            }
            // The range from long.MinValue to long.MaxValue asks the index for every blob it
            // holds.
            var blobs = zOrderDb.readBlobIndex().getBlobsInRange(long.MinValue, long.MaxValue);
            foreach (var blobListId in blobs.IDs)
            {
                var records = db.pointDB.loadblob(blobListId.blockID);
                // The file name is the block ID padded to eight digits, so block 42 becomes
                // "00000042". IDs longer than eight digits are written in full.
                DatabaseRecordUtilities.SaveAsXyz(records, folder, blobListId.blockID.ToString("00000000"));
            }
            // Button index 1 is "Open folder"; index 0 only closes the box.
            if (EMessageBox.Show(folder, "Save blobs", "OK|Open folder") == 1)
            {
                EUtil.OpenFolder(folder);
            }
        }

        private bool qq(DatabaseRecord[] arg)
        {
            return false;
        }

        public void onMergeIntensity()
        {
            // The merger is given onMergeIntensityDone as its completion callback.
            new IntensityMerger(tree.db).onMergeIntensity(onMergeIntensityDone);
        }

        private void onMergeIntensityDone(IntensityMerger m)
        {
            // Takes the first layer colour mode, makes it active by storing its label, and points
            // it at the "Intensity.map" layer so the merged intensity is shown.
            var layer = getColorModes().First(k => k is NMColorMode_Layer) as NMColorMode_Layer;
            if (layer != null)
            {
                m_colorMode = layer.GetLabel();
                layer.setLayer("Intensity.map");
            }
        }

        private void onCreateVolumeReport()
        {
            GetDataModel().onGenerateVolumeReport();
        }

        private void exportForMlDataPointCleaning()
        {
            // If getBaseSurvey returns null, the method ends before any prompt appears.
            var dbSurvey = (DBSurvey)getBaseSurvey("Export");
            if (dbSurvey == null)
            {
                return;
            }
            string folder = EUtil.GetUserFolder("Export folder", "Export", null, @"C:\temp\");
            if (folder == null)
            {
                return;
            }
            string baseFileName = EUtil.GetUserString("File base name", "File name", "mltest");
            // The folder and the base name are joined without a separator. The file lands inside
            // the folder only if the folder string ends with one: the default "C:\temp\" plus
            // "mltest" gives "C:\temp\mltest".
            string fileBaseName = folder + baseFileName;

            // The export runs later as a queued command, not inside this call.
            GlobalSingleton.CmdManager.AddCommand(new ExportMlPointCleanCommand(dbSurvey, fileBaseName));
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The base class's result is returned unchanged; this survey adds no handling of its
            // own.
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }

        public override string getSyncFile()
		{
			// The null-conditional chain returns null when there is no tree or no database.
			return tree?.db?.FileName;
		}


		private void onCreatePointCloud()
        {
            // Button indices are 0 for Entire Model, 1 for Select Area and 2 for Cancel.
            int res = EMessageBox.Show("Area?", "Create Point Cloud", "Entire Model|Select Area|Cancel");
            if (res == 2)
                return;
            if (res == 0)
                createPointCloud();
            else
                new AreaSelectTool(createPointCloud, "Create Point Cloud");
        }

        /// <summary>
        /// Streams the points inside the selected polygon into a pointcloudbuilder named after the
        /// survey. end() is called only after iteration has finished. The method always returns
        /// true.
        /// </summary>
        private bool createPointCloud(List<EVector3D> area)
        {
            var s = GetLabel();
            var pcb = new pointcloudbuilder(s);
            iteratePointsInPolygon(tree.db, new EPolygon2D(area), pcb);
            pcb.end();
            return true;
        }

        /// <summary>
        /// Builds an octree point cloud in memory from the whole model. Rejected points are
        /// skipped, and each kept point's easting, northing and depth fields become x, y and z.
        /// Init runs only after every point has been added, and then the cloud is registered.
        /// </summary>
        private void createPointCloud()
        {
            MemoryPointCloud.OcNode root;
            var pc = new MemoryPointCloud(GetLabel(), MemoryPointCloud.PointCloudType.OcTree, out root);
            foreach (var pointBlock in tree.db.pointDB.iteratePoints(null))
            {
                foreach (var p in pointBlock)
                {
                    if (p.IsRejected)
                        continue;
                    rgbiPoint v = new rgbiPoint();
                    v.x = p.E_cm;
                    v.y = p.N_cm;
                    v.z = p.depth_cm;
                    root.AddPointParallel(v);
                }
            }
            pc.Init(root, null, null, true);
            MemoryPointCloud.addPointCloud(pc);
        }

		private void onOpenInSQLiteBrowser()
		{
			// The executable path is read from Recent under this key, with the default install
			// path used when nothing is stored.
			string regkey = "SQLiteBrowserPath";
			string path = @"C:\Program Files\DB Browser for SQLite\DB Browser for SQLite.exe";
			path = Recent.getString(regkey, path);
			if (!File.Exists(path))
			{
				// Keeps asking until the user picks an existing file or cancels. Only a path that
				// exists is written back to Recent.
				while (true)
				{
					// Button index 1 is Cancel.
					if (EMessageBox.Show($"SQLite browser was not found at\n{path}", "Open in SQLite Browser", "Locate executable...|Cancel") == 1)
					{
						return;
					}
					path = EUtil.GetUserString("SQLite executable path?", "Open in SQLite Browser", @"C:\Program Files\DB Browser for SQLite\DB Browser for SQLite.exe");
					// A null from the prompt means the user cancelled it.
					if (path == null)
					{
						return;
					}
					if (File.Exists(path))
					{
						break;
					}
				}
				Recent.setString(regkey, path);
			}

			var p = new EProcess();
			p.StartInfo.FileName = path;
			// The database path is quoted so that a path with spaces reaches the browser as one
			// argument.
			p.StartInfo.Arguments = $"\"{tree.db.FileName}\"";
			p.Start();
		}

		public void onCheckSanity()
        {
            // These three diagnostics pass the current database to DBSurveyDiagnostics and do
            // nothing more themselves.
            DBSurveyDiagnostics.onCheckSanity(tree.db);
        }
        
        public void onSaveTile()
        {
            DBSurveyDiagnostics.onSaveTile(tree.db);
        }

        public void onSaveSummary()
        {
            DBSurveyDiagnostics.onSaveSummary(tree.db);
        }

        private void onCleanupDatabase()
        {
            // Index 1 is Cancel. On OK the vacuum runs as the background command wVacuum.
            if (EMessageBox.Show("A vacuum command will be executed on the .db file", "Cleanup database", "OK|Cancel", MessageIcon.Information) == 1)
            {
                return;
            }
            GlobalSingleton.addCommand("Cleanup Database", wVacuum);
        }

        /// <summary>
        /// Reads the file size before and after optimize() to report how much was saved. The
        /// percentage uses integer maths, so 1,000,000 bytes shrinking to 250,000 bytes reports
        /// 25%.
        /// </summary>
        private void wVacuum(object obj, progressCallback cb)
        {
            string message = "";
            long originalDbFile = new FileInfo(tree.db.FileName).Length;
            bool success = tree.db.optimize();
            if (success)
            {
                long newDbFile = new FileInfo(tree.db.FileName).Length;
                message = $"Database file decreased in size from {EUtil.FormatFileSize(originalDbFile)} to {EUtil.FormatFileSize(newDbFile)}. New file size is {newDbFile * 100 / originalDbFile}%";
            }
            else
            {
                message = "Error cleanup failed. VACUUM command failed";
            }
            // Progress is marked done before the result box appears. MF_Invoke shows the result on
            // the main form thread.
            cb(1, "Done");
            GlobalSingleton.MF_Invoke(() => onVacuumEnd(message, success));
        }

        private void onVacuumEnd(string message, bool success)
        {
            Alvetro.Utils.EMessageBox.Show(message, "Cleanup Database", "OK", success ? MessageIcon.Success : MessageIcon.Error);
        }

        private void onAddReportMessage()
        {
            // The dialog edits d directly. If it is cancelled, nothing is written to the database
            // report.
            var d = new ReportMessageSettings();
            var af = new AutoForm(d, "Add Report Message", 300, true, null, null, 600);
            if (!af.ShowDialog(GlobalSingleton.MF))
            {
                return;
            }
            tree.db.report(d.message, d.initials);
        }

        private void onRecalculateMaps()
        {
            // Index 0 is OK. The recalculation is then queued as a background command.
            if (EMessageBox.Show("Are you sure you want to recalculate surfaces?", "Recalculate Surfaces", "OK|Cancel", MessageIcon.Question) == 0)
            {
                GlobalSingleton.CmdManager.Add("Calculating Surfaces", (o, cb) => recalculateSurfaces(cb));
            }
        }

        private void recalculateSurfaces(progressCallback progress)
        {
            // A local copy of tree is used so that the null checks and the later calls all work on
            // the same reference.
            var tree = this.tree;
            if (tree == null)
            {
                return;
            }
            var db = tree.db;
            if (db == null)
            {
                return;
            }
            // The order matters. The maps are rebuilt from the points first, then the displayers
            // are recreated from the new maps, then the tree is reset and the view refreshed.
            db.createMapsFromPoints(progress, null);
            disps = GeometryMapDisplayer.getDisplayers(tree.db);
            tree.Reset(GlobalSingleton.glp, true);
            InvokeRefresh();
        }

        /// <summary>
        /// After the base sources, adds one surface descriptor per surface, using its
        /// human-readable name, and then one points descriptor. With no database loaded, only the
        /// base sources are added.
        /// </summary>
        public override void getSourceDesctriptors(List<SourceDescriptor> sources)
        {
            base.getSourceDesctriptors(sources);

            if(tree?.db == null)
            {
                return;
            }

            var surfaces = tree.db.getAllSurfaces();
            foreach(string surface in surfaces)
            {
                sources.Add(new DtmSurfaceSourceDescriptor(this, TranslateSurfaceName.toHumanReadable(surface)));

            }
            sources.Add(new DtmPointsSourceDescriptor(this));
        }

        private void onReloadFromDisk()
        {
            // Resetting the tree reloads its contents from the database on disk.
            tree.Reset(GlobalSingleton.glp, true);
        }

        private void onLevelCheck()
        {
            LevelCheck.onLevelCheck(tree.db);
        }

        

        public void onCellStdevStatistics()
        {
            CellStdev.onCellStdevStatistics(tree.db);
        }

        public void onSurfaceHistogram()
        {
            SurfaceHistogram.onSurfaceHistogram(tree.db);
        }

        

        /// <summary>
        /// Collects statistics on the calling worker thread and reports progress through cb. The
        /// result is then handed to blockStatsEnd on the main form thread without waiting for it.
        /// </summary>
        public void wBlockStats(progressCallback cb, NaviModelBaseDB db)
        {
            var sf = new StatsFinder();
            sf.wCollectStatistics(db, cb);
            GlobalSingleton.MF_BeginInvoke(() => blockStatsEnd(sf));
        }

        private void blockStatsEnd(StatsFinder sf)
        {
            // The survey label and each table row are written to the log before the summary box is
            // shown.
            GlobalSingleton.LogMessage(GetLabel());
            string[] report = sf.createReportTable();
            foreach (string r in report)
            {
                GlobalSingleton.LogMessage(r);
            }
            var totals = sf.getTotals();
            string mb = GetLabel() + "\n";
            mb += "\n";
            mb += "Total number of points: " + Alvetro.Utils.EUtil.Format(totals.total) + "\n";
            mb += "\n";
            // The percentages are integer divisions, so they are truncated and need not add up to
            // 100. For example, 3 accepted out of 7 shows 42 %. A total of zero shows 0 %.
            mb += "Accepted: " + EUtil.Format((long)totals.accepted) + " (" + (totals.total == 0 ? 0 : 100L * totals.accepted / totals.total) + " %)\n";
            mb += "Rejected: " + EUtil.Format((long)totals.rejected) + " (" + (totals.total == 0 ? 0 : 100L * totals.rejected / totals.total) + " %)\n";
            mb += "\n";
            mb += "Details in log window";
            // Index 0 (OK) ends here; the other button opens the table window.
            if (0 == EMessageBox.Show(mb, "Point Statistics", "OK|See details and save csv..."))
                return;
            showTableInListWindow(report);
        }


        /// <summary>
        /// The first row is the header and every later row is one table line. All rows are split on
        /// commas, so a field that itself holds a comma would become two columns.
        /// </summary>
        private static void showTableInListWindow(string[] report)
        {
            List<string> colTitles = new List<string> (report[0].Split(','));

            List<List<string>> table = new List<List<string>>();

            for (int i = 1; i < report.Length; i++)
            {
                table.Add(new List<string> (report[i].Split(',')));
            }

            // Selection is not required, so the window only displays the table.
            var f = new ListSelectWindow(colTitles, table, false, "Block Statistics", 0)
            {
                m_bSelectionRequired = false,
            };
            f.ShowDialog();
        }

        
        /// <summary>
        /// Exports a surface map as a single-band GeoTIFF. It stops early if the program feature is
        /// unavailable, if no simple geodesy can be obtained, or if the model has no valid XY
        /// bounds.
        /// </summary>
        private void onExportSurfaceMapAsRaster()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportShadedRelief))
            {
                return;
            }

            if (!Helper.TryGetSimpleGeodesy(true, out var simpleGeodesy))
            {
                return;
            }

            if (!GetBoundingBox().IsValidXY)
            {
                EMessageBox.ShowError("Unable to export DTM model as raster due to invalid model boundaries.", "Export as Raster");
                return;
            }
            else
            {
                var exporterFactory = new DBSurveExporterFactory();
                // The factory takes a list of surveys; here it holds only this survey.
                var exporterSettings = exporterFactory.CreateDbExporterSettings(DBSurveExporterFactory.ExporterTypes.Raster, simpleGeodesy, new List<DBSurvey> { this });
                

                // When the settings have no dialog, the export goes ahead with the factory's
                // settings as they are.
                if (exporterSettings.HasAutoformUI())
                {
                    var autoForm = new AutoForm(
	                    exporterSettings.GetAutoFormUI(), 
	                    "Export single band raster - GeoTIFF");

                    autoForm.HideResetButton();

                    // Runs when the dialog closes. Invalid settings keep the dialog open. If the
                    // target file exists, "Yes" (index 0) deletes it; "No", or an IOException
                    // while deleting, keeps the dialog open so the user can pick another name.
                    autoForm.onClosing += (host, args) =>
                                          {
                                              var isValid = ((IDbSurveyExporterSettings)host).IsValid(out var errMsg);
                                              if (!isValid)
                                              {
                                                  EMessageBox.ShowError("Unable to export raster file. " + errMsg, "Error Exporting Raster");
                                                  args.Cancel = true;
                                              }
                                              else
                                              {
                                                  string exportFile = ((IDbSurveyExporterSettings)host).ExporterFileName;

                                                  if (File.Exists(exportFile))
                                                  {
                                                      var answer = EMessageBox.ShowWarning($"Export file {exportFile} already exists. Do you want to overwrite", "File already exists", "Yes|No");

                                                      if (answer == 0)
                                                      {
                                                          try
                                                          {
                                                              File.Delete(exportFile);
                                                          }
                                                          catch (IOException ex)
                                                          {
                                                              EMessageBox.ShowError("Unable to delete existing export file. " + ex.Message, "Error Deleting File");
                                                              args.Cancel = true;
                                                          }
                                                      }
                                                      else
                                                      {
                                                          args.Cancel = true;
                                                      }
                                                  }

                                              }
                                          };
                    
                    // ShowDialog returns false when the user cancels, and then nothing is
                    // exported.
                    if (!autoForm.ShowDialog(GlobalSingleton.MF))
                    {
                        return;
                    }

                    // Settings are saved only after the dialog has been accepted.
                    exporterSettings.PersistExportSettings();
                }

                try
                {
                    // Creating the exporter can throw DBSurveyExportRasterException, which is
                    // reported below. The queued command runs the exporter and then calls
                    // OnRasterExportComplete.
                    var dbExporter = exporterFactory.CreateDbExporter(DBSurveExporterFactory.ExporterTypes.Raster, exporterSettings);

                    var exportCommand = new DBSurveyExporterCmd(dbExporter, OnRasterExportComplete);
                    GlobalSingleton.CmdManager.AddCommand(exportCommand);
                }
                catch (DBSurveyExportRasterException e)
                {
                    EMessageBox.ShowError(e.Message, "Raster export error");
                    GC.Collect();
                }
            }

        }

        /// <summary>
        /// Follows the same steps as the surface-map raster export, but uses the RasterNaviEdit
        /// exporter type. Unlike that method, it makes no PersistExportSettings call after the
        /// dialog.
        /// </summary>
        private void onExportNaviEditMapsAsRaster()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportShadedRelief))
            {
                return;
            }

            if (!Helper.TryGetSimpleGeodesy(true, out var simpleGeodesy))
            {
                return;
            }

            if (!GetBoundingBox().IsValidXY)
            {
                EMessageBox.ShowError("Unable to export DTM model as raster due to invalid model boundaries.", "Export as Raster");
                return;
            }
            else
            {
                var exporterFactory = new DBSurveExporterFactory();
                var exporterSettings = exporterFactory.CreateDbExporterSettings(DBSurveExporterFactory.ExporterTypes.RasterNaviEdit, simpleGeodesy, new List<DBSurvey> { this });


                if (exporterSettings.HasAutoformUI())
                {
                    var autoForm = new AutoForm(
                        exporterSettings.GetAutoFormUI(),
                        "Export single band raster - GeoTIFF");

                    autoForm.HideResetButton();

                    autoForm.onClosing += (host, args) =>
                                          {
                                              var isValid = ((IDbSurveyExporterSettings)host).IsValid(out var errMsg);
                                              if (!isValid)
                                              {
                                                  EMessageBox.ShowError("Unable to export raster file. " + errMsg, "Error Exporting Raster");
                                                  args.Cancel = true;
                                              }
                                              else
                                              {
                                                  string exportFile = ((IDbSurveyExporterSettings)host).ExporterFileName;

                                                  if (File.Exists(exportFile))
                                                  {
                                                      var answer = EMessageBox.ShowWarning($"Export file {exportFile} already exists. Do you want to overwrite", "File already exists", "Yes|No");

                                                      if (answer == 0)
                                                      {
                                                          try
                                                          {
                                                              File.Delete(exportFile);
                                                          }
                                                          catch (IOException ex)
                                                          {
                                                              EMessageBox.ShowError("Unable to delete existing export file. " + ex.Message, "Error Deleting File");
                                                              args.Cancel = true;
                                                          }
                                                      }
                                                      else
                                                      {
                                                          args.Cancel = true;
                                                      }
                                                  }

                                              }
                                          };

                    if (!autoForm.ShowDialog(GlobalSingleton.MF))
                    {
                        return;
                    }
                }

                try
                {
                    var dbExporter = exporterFactory.CreateDbExporter(DBSurveExporterFactory.ExporterTypes.RasterNaviEdit, exporterSettings);

                    var exportCommand = new DBSurveyExporterCmd(dbExporter, OnRasterExportComplete);
                    GlobalSingleton.CmdManager.AddCommand(exportCommand);
                }
                catch (DBSurveyExportRasterException e)
                {
                    EMessageBox.ShowError(e.Message, "Raster export error");
                    GC.Collect();
                }
            }

        }

        /// <summary>
        /// Called when the raster export finishes. An exception is shown as an error. On success,
        /// the file extension is stored in Recent under "rastertype", and button index 1 opens the
        /// folder of the written file.
        /// </summary>
        private void OnRasterExportComplete(string rasterFileName, Exception e)
        {
            if (e != null)
            {
                EMessageBox.ShowError(e.Message, "Raster export error");
                GC.Collect();
            }
            else
            {
                Recent.setString("rastertype", Path.GetExtension(rasterFileName));

                var i = EMessageBox.Show("Raster file saved successfully.", "Raster Saved", "OK|Open containing folder{folder}", MessageIcon.Information);
                if (i == 0)
                {
                    return;
                }

                if (i == 1)
                {
                    EUtil.OpenFolder(rasterFileName);
                }
            }
        }

        
        /// <summary>
        /// getFromUser returns null when the dialog is cancelled. The database, cell size and file
        /// name are copied into locals before queuing, so the background lambda uses the values
        /// chosen now.
        /// </summary>
        private void onExportMegaFau()
        {
            var r = AutoForm.getFromUser<FauExport.MegaFauSettings>("Export mega fau");
            if (r == null)
            {
                return;
            }
            NaviModelBaseDB db = tree.db;
            double cs = r.cellsize_m;
            // The output name comes from the settings' file-name helper, with ".fau" as the
            // extension.
            var fn = r.fn.getFn(this, ".fau");
            GlobalSingleton.CmdManager.Add("Mega fau export", (o, cb) => onExportMegaFauGrid(db, cs, fn, cb));
        }

        /// <summary>
        /// Runs on the worker, then passes the export result and the file name to onMegaFauDone on
        /// the main form thread.
        /// </summary>
        private static void onExportMegaFauGrid(NaviModelBaseDB db, double cellsize_m, string fn, progressCallback cb)
        {
            var r = FauExport.exportMegaFau(db, cellsize_m, fn, cb);
            GlobalSingleton.MF_BeginInvoke(() => FauExport.onMegaFauDone(fn, r));
        }

        /// <summary>
        /// Follows the raster export steps with the LAS exporter type. Its closing handler only
        /// validates the settings and does not check for an existing file.
        /// </summary>
        private void onExportAsLAS()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportShadedRelief))
            {
                return;
            }

            if (!Helper.TryGetSimpleGeodesy(true, out var simpleGeodesy))
            {
                return;
            }

            if (!GetBoundingBox().IsValidXY)
            {
                EMessageBox.ShowError("Unable to export DTM model in LAS format due to invalid model boundaries.", "Export as LAS");
                return;
            }
            else
            {
                var exporterFactory = new DBSurveExporterFactory();
                var exporterSettings = exporterFactory.CreateDbExporterSettings(DBSurveExporterFactory.ExporterTypes.Las, simpleGeodesy, new List<DBSurvey> { this });

                if (exporterSettings.HasAutoformUI())
                {
                    var autoForm = new AutoForm(
                        exporterSettings.GetAutoFormUI(), 
                        "Export as LAS/Z");

                    autoForm.HideResetButton();

                    autoForm.onClosing += (host, args) =>
                                          {
                                              var isValid = ((IDbSurveyExporterSettings)host).IsValid(out var errMsg);
                                              if (!isValid)
                                              {
                                                  EMessageBox.ShowError("Unable to export LAS/Z file. " + errMsg, "Error Exporting LAS/Z file");
                                                  args.Cancel = true;
                                              }
                                          };

                    if (!autoForm.ShowDialog(GlobalSingleton.MF))
                    {
                        return;
                    }

                    exporterSettings.PersistExportSettings();
                }

                try
                {
                    var dbExporter = exporterFactory.CreateDbExporter(DBSurveExporterFactory.ExporterTypes.Las, exporterSettings);

                    var exportCommand = new DBSurveyExporterCmd(dbExporter, OnLASExportComplete);
                    GlobalSingleton.CmdManager.AddCommand(exportCommand);
                }
                catch (DBSurveyExportRasterException e)
                {
                    EMessageBox.ShowError(e.Message, "LAS/Z export error");
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Works like OnRasterExportComplete, but stores the extension under "lastype" in Recent.
        /// </summary>
        private void OnLASExportComplete(string laszFileName, Exception e)
        {
            if (e != null)
            {
                EMessageBox.ShowError(e.Message, "LAS/Z export error");
                GC.Collect();
            }
            else
            {
                Recent.setString("lastype", Path.GetExtension(laszFileName));

                var i = EMessageBox.Show("LAS/Z file saved successfully.", "LAS/Z Saved", "OK|Open containing folder{folder}", MessageIcon.Information);
                if (i == 0)
                {
                    return;
                }

                if (i == 1)
                {
                    EUtil.OpenFolder(laszFileName);
                }
            }
        }

        /// <summary>
        /// Flips the global flag and logs the options it affects. Because getExportMenu reads the
        /// flag when it builds the menu, the LAS/Z entry appears or disappears the next time the
        /// menu is built.
        /// </summary>
        public static void s_onDeprecatedOptions(ENMSelectable.logWindowParams parameters)
        {
            if (!GlobalSingleton.DeprecatedOptionsEnabled)
            {
                GlobalSingleton.DeprecatedOptionsEnabled = true;
                GlobalSingleton.LogMessage("Deprecated options enabled: \n\t" + GlobalSingleton.GetDeprecatedOptions_string(true));
            }
            else
            {
                GlobalSingleton.DeprecatedOptionsEnabled = false;
                GlobalSingleton.LogMessage("Deprecated options disabled: \n\t" + GlobalSingleton.GetDeprecatedOptions_string(false));
            }
        }

        private void onFitPaletteToView()
        {
            // The null-conditional call means nothing happens when getInstance returns null.
            getInstance()?.doFitPaletteToView();
        }

        /// <summary>
        /// Does nothing when there is no active colour mode; otherwise the mode fits its palette to
        /// this survey's current view.
        /// </summary>
        private void doFitPaletteToView()
        {
            var cm = getColorMode();
            if (cm == null)
            {
                return;
            }

            cm.fitToView(this);
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            // The base class gets the key first. Ctrl combinations are left unhandled here, and
            // Space fits the palette to the view.
            if (base.OnKeyDown(e))
            {
                return true;
            }
            if (e.Control)
            {
                return false;
            }
            switch (e.KeyCode)
            {
                case Keys.Space:
                    onFitPaletteToView();
                    return true;
                default:
                    return false;
            }
        }

        

        /// <summary>
        /// Activates the first density colour mode with the "BadGood" palette and per-cell point
        /// counting. Its step is set to the count that makes a cell good. If there is no density
        /// mode, nothing changes.
        /// </summary>
        public void changeToDensityColorMode(int numPointsForGoodCell)
        {
            foreach (var cm in getColorModes())
            {
                if (cm as NMColorMode_density != null)
                {
                    this.m_colorMode = cm.GetLabel();
                    NMColorMode_density dnc = cm as NMColorMode_density;
                    dnc.setPalette("BadGood");
                    dnc.EModel.step = numPointsForGoodCell;
                    dnc.EModel.mode = ColorModeDensityConstants.PtsPerCell;
                    return;
                }
            }
        }

        public void InitTPUColorMode(TpuInspectionTool T)
        {
            // Every TPU colour mode gets the inspection tool, not only the first one.
            foreach (var cm in getColorModes())
            {
                if (cm is NMColorMode_TPU)
                {
                     (cm as NMColorMode_TPU).initTPURUnner(T);
                }
            }
        }

        /// <summary>
        /// Matches the requested mode by EModel.Name but stores its label. It returns the mode that
        /// was active before the call, so a caller can restore it. With no match, the active mode
        /// stays the same and its name is still returned.
        /// </summary>
        public string changeColorMode(string colormode)
        {
            var cmlist = getColorModes();
            var cm_name = m_colorMode;
            foreach (var cm in cmlist)
            {
                if(cm.EModel.Name == colormode)
                {
                    this.m_colorMode = cm.GetLabel();
                    break;
                }
            }
            return cm_name;
        }


        private void onShowReport()
        {
            // A null report is taken to mean the database file is locked.
            var r = tree.db.getReport();
            if (r == null)
            {
                EMessageBox.Show("DB file is currently locked. \nUnable to get report");
                return;
            }
            // The report goes to "<survey name>-report.txt" in the temp folder, one "when who
            // text" line per entry. If the file cannot be opened for writing, the method returns
            // without a message.
            string fn = DataModel.getTempFolder() + "\\" + EModel.Name + "-report.txt";
            StreamWriter w = EFile.writeFile(fn);
            if (w == null)
            {
                return;
            }
            foreach (var e in r)
            {
                w.WriteLine(e.when + " " + e.who + " " + e.str);
            }

            w.Close();
            // The process is started with the text file itself as its file name. A failure to
            // start is shown as an error instead of being thrown.
            try
            { 
                var p = new EProcess();
                p.StartInfo.FileName = fn;
                p.Start();
            }
            catch(Exception e)
            {
                EMessageBox.ShowError(e.Message, "Couldn't show report");
            }
        }

        private void onExportGeoreferencedImage()
        {
            // This survey is wrapped in a one-element list because the exporter takes a list of
            // surveys.
            SaveGeoreferencedImages.onSaveGeoreferencesImages(new List<DBSurvey> { this });
        }


        private void onExportEsriGrid()
        {
            // This is the same single-survey list wrapping as the georeferenced image export.
            DbAscExport.onExportAsc(new List<DBSurvey> { this });
        }
    }

}
