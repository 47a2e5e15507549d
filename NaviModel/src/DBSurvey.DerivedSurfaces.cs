/*
 * Builds derived surfaces and runs analysis tools on the survey database: surfaces from equations
 * over other maps, maps interpolated along or under a digitized line, TPU and CHRT tools over
 * NaviEdit blocks, intensity waterfall and GeoCoder mosaics, and difference volumes between
 * surveys. Long work is queued on GlobalSingleton.CmdManager, and each command ends by marshalling
 * to the main form with MF_Invoke, where the displayers are reloaded, the new surface is selected,
 * the tree is reset and the view refreshed. The m_bCurrentGeneratingMap flag is shared between the
 * void-filler code and wCreateInterpolatedMap. It is set when a corridor command is queued and
 * cleared when the map is built, and background tasks poll it so that chained passes run one after
 * another.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Model;
using Alvetro.Common.Model.Survey;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.IntensityWaterfall;
using NaviModel.GeoCoder;
using NaviModel.TPUTPE;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils.Calculator;
using ZenbeDex;
using Alvetro.MGeodesy;
using Microsoft.Win32;
using Newtonsoft.Json;
using OpenTK;
using Image = System.Drawing.Image;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;
namespace NaviModel
{
    public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Importable, IAnimatable, IPaletteHost, IPointDBHost
    {
        /// <summary>
        /// Null or blank input returns false without any message. Otherwise a Calculator parses the
        /// text in init, and true is returned only if init succeeds; both error paths show a box
        /// only when showWarning is set.
        /// </summary>
        public static bool checkEquation(string equation, bool showWarning = true)
        {
            if(string.IsNullOrWhiteSpace(equation))
            {
                return false;
            }
            var calc = new Calculator();
            // The handler is attached before init so that errors raised while parsing can reach
            // the user.
            calc.onError += (s) => { if (showWarning) EMessageBox.Show(s, "Function error"); };
            if(!calc.init(equation))
            {
                if (showWarning) EMessageBox.ShowWarning("Equation " + equation + " is not valid - quitting operation", "Create Surface");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when any variable's file ID resolves in the db to exactly mapfn
        /// (case-sensitive string equality). An empty dictionary gives false.
        /// </summary>
        private bool checkSourceIsTarget(string mapfn, Dictionary<char, int> sourceList)
        {
            foreach (KeyValuePair<char, int> pair in sourceList)
            {
                if (tree.db.getFileName(pair.Value) == mapfn) return true;
            }
            return false;
        }

        /// <summary>
        /// The equation dialog is filled with the current displayers and the stored stock
        /// equations. On OK the equation is converted, any clash with a stock name is resolved, and
        /// the map name and its equation are registered in the db. The actual build is queued as a
        /// command.
        /// </summary>
        public void onCreateSurfaceFromOtherSurfaces()
        {
            if (tree.db is null) return;
            var ss = SurfaceBuilding.ReadEquationSettings();

            var getEquation = new getEquation(GeometryMapDisplayer.getDisplayers(tree.db), ss);

            var af = new AutoForm(getEquation, "New Surface Name", 300, true, null, null, 600);
            // ShowDialog returns a bool here; false means the dialog was cancelled, and nothing is
            // registered.
            if (af.ShowDialog(GlobalSingleton.MF) == false) return;

            var variableDictionary = getEquation.VarDictionary;

            // The letters chosen in the dialog are resolved through variableDictionary. This
            // converted form is what gets compared with the stored equation and written to the db
            // surface info.
            string equation = SurfaceBuilding.replace_letters_with_mapfns(getEquation.Equation, variableDictionary);
            // A prompt appears only when the name exists with a different equation; the same name
            // with an identical equation goes on without asking.
            if (ss.ContainsKey(getEquation.surfaceName) && ss[getEquation.surfaceName] != equation)
            {
                // The returned index follows the order of the '|'-separated buttons: 0 Yes, 1
                // Rename, 2 Cancel.
                var result = EMessageBox.Show("Stock Surface Name already exists", "Replace Stock Equation?", "Yes|Rename Surface|Cancel Surface Creation");
                switch (result)
                {
                    case 0:
                        ss[getEquation.surfaceName] = getEquation.Equation;
                        SurfaceBuilding.WriteEquationSettings(equation, getEquation.surfaceName);
                        break;
                    case 1:
                        // A blank reply, or a name that also already exists, aborts the whole
                        // creation; the user is not asked again.
                        getEquation.surfaceName = EUtil.GetUserString("Please pick new surface name", "Stock Surface Name already exists", getEquation.surfaceName);
                        if (string.IsNullOrWhiteSpace(getEquation.surfaceName) || ss.ContainsKey(getEquation.surfaceName)) return;
                        ss.Add(getEquation.surfaceName, getEquation.Equation);
                        SurfaceBuilding.WriteEquationSettings(equation, getEquation.surfaceName);
                        break;
                    case 2:
                        return;
                }
            }
            // The surface name doubles as the map file name, e.g. "Diff" becomes "Diff.map". A
            // file ID is obtained for it before the equation is attached; the returned ID is not
            // kept.
            string mapfn = getEquation.surfaceName + ".map";
            tree.db.getFileID(mapfn, true);
            // Only the definition is stored here as "Equation=<expr>"; the map data is produced
            // later by the queued command.
            tree.db.setSurfaceInfo(mapfn, "Equation=" + equation);

            // The command is named "calculate <name>", and its progress callback is forwarded to
            // uuu.
            GlobalSingleton.CmdManager.Add("calculate " + getEquation.surfaceName, (o, cb) =>
            {
                uuu(mapfn, cb);
            });
        }

        /// <summary>
        /// Runs inside the queued command: createMapsFromPoints is called with the command's
        /// progress callback, and only then is the UI refresh posted to the main form.
        /// </summary>
        private void uuu(string mapfn, progressCallback cb)
        {
            //create the map
            tree.db.createMapsFromPoints(cb, null);

            //refresh
            // this last bit needs to be called after the surface is created
            GlobalSingleton.MF_Invoke(() => bbb(mapfn));
        }

        /// <summary>
        /// Main-thread step that selects the newly built surface and refreshes the view.
        /// </summary>
        private void bbb(string mapfn)
        {
            doRefreshGeometryMode(mapfn);
        }

        /// <summary>
        /// Replaces each "&lt;mapfilename&gt;" tag with its variable letter, matching
        /// case-insensitively. The whole equation is lowercased on every pass. Example:
        /// "&lt;Depth.map&gt; - &lt;Ref.map&gt;" with a→Depth.map and b→Ref.map gives "a - b".
        /// </summary>
        private static string ConvertTaggedEquation(string taggedEquation, Dictionary<char, GeometryMapDisplayer> variableDictionary)
        {
            string convertedEquation = taggedEquation;
            foreach (var key in variableDictionary.Keys)
            {
                var tag = "<" + variableDictionary[key].GetMapFilename() + ">";
                convertedEquation = convertedEquation.ToLower().Replace(tag.ToLower(), key.ToString());
            }
            return convertedEquation;
        }

        /// <summary>
        /// Must run on the UI thread; callers reach it through MF_Invoke. disps is reloaded from
        /// the db first, so the following steps see maps created since the last load.
        /// </summary>
        private void doRefreshGeometryMode(string surfaceName)
        {
            disps = GeometryMapDisplayer.getDisplayers(tree.db);

            // Reset geometry modes with new surfaces:
            // - This will reset the global geometry modes and the geometry modes
            SetSurface(surfaceName);

            // - This will make the ccw changer to update itself
            tree.Reset(GlobalSingleton.glp, true);

            // - Refresh

            Refresh();
        }

        /// <summary>
        /// Offers every surface and preselects the current geometry mode by its index in that list
        /// (-1 if it is not found). The form is modeless and calls
        /// onCreateAnisotropicAlongLineMapStart on OK.
        /// </summary>
        private void onCreateAnisotropicAlongLineMap()
        {
            var mapnames = getSurfaces();
            var cm = new CreateMapAlongLineSettings(mapnames.IndexOf((m_currentGeometryMode).ToString()), mapnames);
            new AutoForm(cm, "Create Interpolated Along Line...", 300, true, null, null, 600).Show(GlobalSingleton.MF, onCreateAnisotropicAlongLineMapStart);
        }

        /// <summary>
        /// The kernel width and height must both be positive and a line must be chosen. The source
        /// map name is looked up by index in getGeometryModesMapNames, and the command is queued
        /// under the target name.
        /// </summary>
        private void onCreateAnisotropicAlongLineMapStart(AutoForm.Host settings)
        {
            var cm = settings as CreateMapAlongLineSettings;
            if (cm.kernelw <= 0 || cm.kernelh <= 0)
            {
                EMessageBox.ShowError("Kernel width and height must be > 0", "Create Interpolated Along Line...");
                return;
            }
            if (cm.line == null)
            {
                EMessageBox.ShowError("No line selected", "Create Anisotropic");
                return;
            }
            var sourceName = getGeometryModesMapNames()[cm.getSource()];
            var helper    = new CreateInterpolateAlongLineMapHelper(sourceName, cm.getTarget(), cm.kernelw, cm.kernelh, cm.line.getPolylineCollectionLine(), tree.db);
            GlobalSingleton.CmdManager.Add(cm.getTarget(), (o, cb) =>
                                                           {
                                                               wCreateInterpolatedMap(helper, tree.db, cb);
                                                           });
        }

        /// <summary>
        /// Cancel only turns off the transparency that was applied while the form was open.
        /// </summary>
        private void CrackFillingInDTMFinishedCancel(object args)
        {
            GlobalSingleton.DataModel.applyTransparency(false);
        }

        /// <summary>
        /// Validates the three corridor parameters, then runs a first pass from the chosen source.
        /// Further passes reread the target: m_iterateNumber passes in multiple mode, or one pass
        /// otherwise. A custom target name gets ".map" appended so that later lookups in
        /// getGeometryModesMapNames can find it.
        /// </summary>
        private void CrackFillingInDTMFinishedOK(object args)
        {
            GlobalSingleton.DataModel.applyTransparency(false);
            var mpc = args as CrackFillingInDTM;
            if (mpc == null) return;
            if (mpc.CorridorLength <= 0)
            {
                EMessageBox.ShowError("The width of the corridor must be > 0", "Create Interpolated Map Under Line");
                return;
            }
            if (mpc.NumberOfPoints <= 0)
            {
                EMessageBox.ShowError("The number of support points must be > 0", "Create Interpolated Map Under Line");
                return;
            }
            if (mpc.DistBetweenSupportPoints <= 0)
            {
                EMessageBox.ShowError("The distance between support points must be > 0", "Create Interpolated Map Under Line");
                return;
            }
            int i = 0;
            int choice = mpc.choice;
            if (GeometryModes.isCustomMap(mpc.target))
            {
                mpc.target = mpc.target + ".map";
            }
            CreateVoidFillerMap(mpc, choice);
            // Example: with m_iterateNumber = 3 and m_multiple set, i runs 0, 1, 2, so three
            // passes follow the first, four in total, each started only after the previous one
            // clears the flag.
            if (mpc.m_iterateNumber > 0 && mpc.m_multiple)
            {
                Task t = Task.Run(() =>
                {
                    while (i < mpc.m_iterateNumber)
                    {
                    // wait for the first command to finish
                    while (m_bCurrentGeneratingMap)
                        {
                            Thread.Sleep(100);
                        }
                        // The source becomes the target map itself, so each pass works on the
                        // output of the pass before it.
                        choice = getGeometryModesMapNames().IndexOf(mpc.target);
                        CreateVoidFillerMap(mpc, choice);
                        m_bCurrentGeneratingMap = true;
                        i++;

                    }
                });
                return;
            }
            // In single mode a second pass runs on the target once the first pass has built it,
            // as each iteration above waits for the one before.
            Task.Run(() =>
            {
                while (m_bCurrentGeneratingMap)
                {
                    Thread.Sleep(100);
                }
                choice = getGeometryModesMapNames().IndexOf(mpc.target);
                CreateVoidFillerMap(mpc, choice);
            });
            return;
        }

        /// <summary>
        /// Needs a digitized line across the void. The helper gets the corridor parameters, the
        /// source index in choice, the full map-name list and the target. The flag is raised right
        /// after queuing so that pollers block until the build finishes.
        /// </summary>
        private void CreateVoidFillerMap(CrackFillingInDTM mpc, int choice)
        {
            if (mpc == null) return;
            if (mpc.line == null)
            {
                EMessageBox.ShowWarning("No line selected. Please create a digitized line across the void area and select it as line.", "Missing digitized line.");
                return;
            }
            var helper = new CreateCorridorUnderLineMapHelper(mpc.CorridorLength, mpc.PolymonialDegree, mpc.NumberOfPoints, mpc.DistBetweenSupportPoints, choice, mpc.m_multiple, mpc.line.getPolylineCollectionLine(), tree.db, getGeometryModesMapNames(), mpc.target);
            GlobalSingleton.CmdManager.Add("InterpolatedUnderLine", (o, cb) =>
                                                                    {
                                                                        wCreateInterpolatedMap(helper, tree.db, cb);
                                                                    });
            m_bCurrentGeneratingMap = true;
        }

        /// <summary>
        /// Requires the TPU feature. Each opened block's db connection is cleared before only the
        /// name and ID pairs are passed to GenerateTPUSurface; the constructed object is not kept.
        /// </summary>
        private void onTpuSurface()
        {
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.TPU))
                return;
            // get NaviEdit blocks through db or through gui
            var lstNaviEditBlocks = openNaviEditBlocksInDb();
            if (lstNaviEditBlocks.Count == 0)
            {
                EMessageBox.ShowError("Could not retrieve blocks from NaviEdit", "Missing NaviEdit info");
                return;
            }
            var selectedBlocks = lstNaviEditBlocks.Select(k => new BlockNameAndID(k.name, k.ID)).ToList();
            foreach (var block in lstNaviEditBlocks)
            {
                block.db.ClearConnection();
            }
            new NaviModel.TPUTPE.GenerateTPUSurface(selectedBlocks, this);
        }

        /// <summary>
        /// Collects the external path of each survey file that touches poly, so two touching files
        /// with one path add it twice. The cell-size dialog still appears when nothing was found,
        /// but the import is skipped then.
        /// </summary>
        public void onintensityEvent(EPolygon2D poly)
        {
            var imageImporter = new WaterfallImageImporter();
            var files = getSelectables<DBSurveyFile>();
            var shapes = new List<string>();
            foreach (var f in files)
            {
                if (f.touch(poly))
                {
                    var p = tree.db.getExternalPath(f.fileID);
                    if (p != null)
                        shapes.Add(p);
                }
            }
            var cag = new IntensityCellSizeSelection();
            {
                // db.cellSize is scaled by 0.01, the same factor this class uses to turn db
                // coordinates into metres. A cell size of 50 gives 0.5.
                double checkCellsize = tree.db.cellSize * 0.01; 
                cag.cellsizeDTM = checkCellsize;
            }
            var af = new AutoForm(cag, "Select cellsize", 300, true, null, null, 600);
            bool ok = af.ShowDialog(GlobalSingleton.MF);
            if (!ok) return;
            if (shapes.Count > 0)
                imageImporter.AddFiles(tree.db, shapes, poly, cag.cellsize, cag.EventName);
        }

        /// <summary>
        /// A missing tree or db is logged asynchronously on the main form instead of throwing.
        /// </summary>
        private void onRunIntensityWaterfall()
        {
            if (tree==null||tree.db==null)
            {
                GlobalSingleton.MF_BeginInvoke(() => GlobalSingleton.LogError("Intensity waterfall failed because of a null reference."));
                return;
            }
            var method = new WaterfallSelection(tree.db.cellSize);
            var af = new AutoForm(method, "Setup waterfall window", 300, true);
            bool ok = af.ShowDialog(GlobalSingleton.MF);
            if (!ok)
                return;
            var imageImporter = new WaterfallImageImporter();
            var files = getBlockFilePaths();
            // The chosen cell size is multiplied by 100 and truncated to int, so 0.25 gives 25 and
            // 0.257 also gives 25.
            imageImporter.AddFiles(tree.db, files, method.selectedMethod, (int) (method.cellsize * 100));
        }

        /// <summary>
        /// For each ID, all its maps are removed and then its file name. Progress is (i+1)/count,
        /// so three IDs report 0.33, 0.67 and 1.0. The refresh to "Average" on the main form runs
        /// even for an empty list.
        /// </summary>
        private void wRemoveSurfaces(List<int> ids, NaviModelBaseDB db, progressCallback progress)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                int id = ids[i];
                db.removeAllMaps(id);
                db.removefileName(id);
                if (progress != null)
                    progress((i + 1.0) / ids.Count, "Removing Surfaces");
            }
            GlobalSingleton.MF_Invoke(() => doRefreshGeometryMode("Average"));
        }

        /// <summary>
        /// OpenGeoCoder first asks for settings. OpenGeoCoderGUI asks whether to write files, and
        /// "No" skips straight to running GeoCoder. Every other program type leaves dlgRes at 0, so
        /// block files are written. Each write is a separate command, and GeoCoder is started once
        /// the last one completes.
        /// </summary>
        private void onRunGeoCoder(GeocoderMosaic.GeoCoderProgramType programType)
        {
            
            var geocoderMosaic = new GeocoderMosaic(programType);
            var blocks = getBlockFilePaths();
            int dlgRes = 0;
            bool showfolder = false;
            double tempCellSize = tree.db.cellSize;
            if (programType == GeocoderMosaic.GeoCoderProgramType.OpenGeoCoder)
            {
                var geoCoderSettings = new GeoCoderSettings();
                // dbCellSize defaults to db.cellSize scaled by 0.01 and cellSize to half of that,
                // e.g. 50 gives 0.5 and 0.25.
                geoCoderSettings.dbCellSize = tempCellSize * 0.01;

                geoCoderSettings.cellSize = tempCellSize * 0.5 * 0.01;
                geoCoderSettings.useNormalization = Recent.getBool("geocodernoramlization");
                var af = new AutoForm(geoCoderSettings, "GeoCoder Settings", 400, true);
                if (!af.ShowDialog(GlobalSingleton.MF)) return;
                // The normalization choice is saved under the same key it was read from, so the
                // next run starts with it.
                Recent.setBool("geocodernoramlization", geoCoderSettings.useNormalization);

                geocoderMosaic.cellSize_m = geoCoderSettings.cellSize;
                geocoderMosaic.useDefaultCellSize = geoCoderSettings.useDefaultCellsize;
                geocoderMosaic.useNormalization = geoCoderSettings.useNormalization;
                geocoderMosaic.CalculationType = (int)geoCoderSettings.CalculationType - 2;
            }

            if (programType == GeocoderMosaic.GeoCoderProgramType.OpenGeoCoderGUI)
            {
                dlgRes =
                EMessageBox.Show("Create files for GeoCoder?", "file", "OK|No, open GeoCoder", MessageIcon.Question);
                if (dlgRes == 0) { showfolder = true; }
            }

            if (dlgRes==0)
            {
                //delete all edf files in the Geocoder/temp folder            
                var dirInfo = new DirectoryInfo(Path.Combine(DataModel.getTempFolder(), "ALVETRO", "GeoCoder"));
                dirInfo.Create();
                // The extra Where keeps only names whose extension is exactly ".edf", because a
                // "*.edf" search pattern can also match longer extensions such as ".edfx".
                foreach (var file in dirInfo.GetFiles("*.edf").Where(p => p.Extension == ".edf").ToArray())
                {
                    try
                    {
                        file.Attributes = FileAttributes.Normal;
                        File.Delete(file.FullName);
                    }
                    catch
                    {
                        /*When trying to  delete a file that might be in use, do not delete it.*/
                    }
                }

                // With no blocks, the method stops after the cleanup, and GeoCoder is not started.
                if (blocks.Count == 0) return;
                
                // Only the first path is tested, case-sensitively, and its branch is used for the
                // whole list. NaviEdit blocks are named by the last ';' segment of the block
                // string; other blocks are named by a running index.
                if (blocks.FirstOrDefault().Contains("naviedit"))
                {
                    var blockwriteCount = 0;
                    foreach (var block  in blocks)
                    {
                        var WritePath = S(block);
                        // The counter is shared by all the completion handlers.
                        // RunGeoCoderWithFiles does nothing until the count equals blocks.Count,
                        // so GeoCoder starts once, after the last write.
                        GlobalSingleton.CmdManager.Add("Writing data", (o, cb) =>
                                                                    {
                                                                        wWriteGeoCoderIntensityFile(cb, WritePath, block,geocoderMosaic);
                                                                    }).CommandCompleted += (c, o) =>
                                                                                           {
                                                                                               blockwriteCount++;
                                                                                               RunGeoCoderWithFiles(blockwriteCount, blocks, WritePath, geocoderMosaic, showfolder);
                                                                                           };
                    }
                }
                else
                {
                    /*Multiple filepaths are passed into OnRunGeoCoder(). Hence calling RunGeoCoderWithFolder() repeatedly 
                     * without waiting will kill the programme.Passing a List<string> into a wWriteGeoCoderIntensityFile and
                     * indexing the edf will ensure the programme proceeds accordingly.
                     */
                    var blockwriteCount = 0;
                    var i = 0;
                    foreach (var block in blocks)
                    {
                        // i++ hands 0, 1, 2, ... to S, so the files become B0, B1, B2 in the
                        // GeoCoder temp folder.
                        var WritePath = S(i++.ToString());
                        GlobalSingleton.CmdManager.Add("Writing data", (o, cb) =>
                                                                    {
                                                                        wWriteGeoCoderIntensityFile(cb, WritePath, block, geocoderMosaic);
                                                                    }).CommandCompleted += (c, o) =>
                                                                                           {
                                                                                               blockwriteCount++;
                                                                                               RunGeoCoderWithFiles(blockwriteCount, blocks, WritePath, geocoderMosaic, showfolder);
                                                                                           };
                    }
                }
            }
            else
            {
                // Passing blocks.Count satisfies the guard at once. With an empty path nothing is
                // written, and GeoCoder is launched with no file arguments.
                RunGeoCoderWithFiles(blocks.Count, blocks, "", geocoderMosaic);
            }
        }

        /// <summary>
        /// Only the call whose count equals blocks.Count acts. The argument string lists every file
        /// in GeoPath's folder, not only the ones just written, each quoted and followed by a
        /// space, e.g. "\"…\\B0\" \"…\\B1\" ". The model name without its extension is passed along
        /// with it.
        /// </summary>
        private void RunGeoCoderWithFiles(int blockwriteCount, List<string> blocks, string GeoPath, GeocoderMosaic geocoderMosaic,bool showFolder = false)
        {
            // Run geocoder with all edf files. Do not remove this without taking it into account
            if (blockwriteCount == blocks.Count)
            {
                GlobalSingleton.LogMessage("Run GeoCoder");
                var path = "";
                List<string> spath = new List<string>();
                if (GeoPath.Length>0)
                {
                  
                    var folderPath = Path.GetDirectoryName(GeoPath);
                    var d = new DirectoryInfo(folderPath);
                    foreach (var file in d.GetFiles())
                    {
                        spath.Add(Path.Combine(folderPath,file.Name));
                       
                    }
                    foreach (var ps in spath)
                    {                        
                        path += $"\"{ps}\" ";
                    }
                    
                }
                var tempName = Path.GetFileNameWithoutExtension(EModel.Name);
                // When files were created for the GUI, the folder is opened at the first file, and
                // the run still goes on if the argument list is not empty.
                if (showFolder && GeoPath.Length>0 && spath.Count>0)
                {
                    EUtil.OpenFolder(spath[0]);
                }
                if (path.Length==0 & showFolder==true) 
                {
                    return;
                }
                
                geocoderMosaic.runCommand(path, tempName);
            }
        }

        /// <summary>
        /// Ensures the GeoCoder temp folder exists and names the file "B" plus the text after the
        /// last ';'. A string ending in ";12" gives "B12"; a string with no ';' is used whole.
        /// </summary>
        private static string S(string block)
        {
            var blockParts = block.Split(';');
            var tmp = Path.Combine(DataModel.getTempFolder(), "ALVETRO", "GeoCoder");
            Directory.CreateDirectory(tmp);
            var writePath = Path.Combine(tmp, "B" + blockParts.Last());
            return writePath;
        }

        /// <summary>
        /// Thin wrapper so the queued command lambda can export one block's intensity file to
        /// writePath.
        /// </summary>
        private static void wWriteGeoCoderIntensityFile(progressCallback cb, string writePath, string blockName, GeocoderMosaic geocoderMosaic)
        {
            geocoderMosaic.exportIntensityFile(cb, blockName, writePath);
        }


        /// <summary>
        /// Requires the TPU feature and at least one opened block. Any exception thrown while
        /// building or showing the tool is reported with its message instead of escaping.
        /// </summary>
        private void onTpuPlanning()
        {
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.TPU))
                return;
            var blocks = openNaviEditBlocksInDb();
            if (blocks == null || blocks.Count == 0)
            {
                EMessageBox.ShowError("Could not retrieve blocks from NaviEdit", "Missing NaviEdit info");
                return;
            }

            try
            {
                var f = new TpuPlanningTool(blocks);
                f.Show();
            }
            catch (Exception ex)
            {
                EMessageBox.ShowError("Failed to prepare tool. " + ex.Message, "TPU Planning");
            }
        }

        /// <summary>
        /// Same guard and error handling as the planning tool, opening the inspection tool on the
        /// same block list.
        /// </summary>
        private void onTpuInspection()
        {
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.TPU))
                return;
            var blocks = openNaviEditBlocksInDb();
            if (blocks == null || blocks.Count == 0)
            {
                EMessageBox.ShowError("Could not retrieve blocks from NaviEdit", "Missing NaviEdit info");
                return;
            }

            try
            {
                var f = new TpuInspectionTool(blocks);
                f.Show();
            }
            catch (Exception ex)
            {
                EMessageBox.ShowError("Failed to prepare tool. " + ex.Message, "TPU Inspection");
            }
        }

        /// <summary>
        /// setFinished is handed to the form. If the feature check fails or no blocks open, this
        /// code returns without calling it. The form is shown owned by the main window.
        /// </summary>
        public void onTpuCalculation(Action setFinished)
        {
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.TPU))
                return;
            var blocks = openNaviEditBlocksInDb();
            if (blocks == null || blocks.Count == 0)
            {
                EMessageBox.ShowError("Could not retrieve blocks from NaviEdit", "Missing NaviEdit info");
                return;
            }

            try
            {
                var f = new TPUCalculationForm(blocks, setFinished);
                f.Show((IWin32Window)(GlobalSingleton.MF));
            }
            catch (Exception ex)
            {
                EMessageBox.ShowError("Failed to prepare tool. " + ex.Message, "TPU Inspection");
            }
        }

        /// <summary>
        /// The generator is shown only when its dialog result is 1. The error for missing blocks is
        /// posted with BeginInvoke rather than shown synchronously.
        /// </summary>
        private void onCreateSurfaceWithCHRT()
        {
            // get NaviEdit blocks through db or through gui
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.CHRT))
                return;
            var lstNaviEditBlocks = openNaviEditBlocksInDb();
            if (lstNaviEditBlocks.Count > 0)
            {
                var generateSurface = new TPUTPE.CHRTSurfaceGenerator(lstNaviEditBlocks, this);
                if (generateSurface._iDialogSelection == 1) //if not cancel
                {
                    generateSurface.Show();
                    return;
                }
            }
            else
            {
                GlobalSingleton.MF_BeginInvoke(() => EMessageBox.ShowError("Could not retrieve blocks from NaviEdit", "Missing NaviEdit info"));
                return;
            }
        }

        /// <summary>
        /// Scans every file ID from 0 to getMaxFileID inclusive and keeps the distinct non-null
        /// external paths in ID order.
        /// </summary>
        private List<string> getBlockFilePaths()
        {
            var maxfileId = tree.db.getMaxFileID();
            var result = new List<string>();
            for (int i = 0; i <= maxfileId; i++)
            {
                var filepath = tree.db.getExternalPath(i);
                if (filepath != null && !result.Contains(filepath))
                {
                    result.Add(filepath);
                }
            }
            return result;
        }

        /// <summary>
        /// Tries to open every external path. Only NEDBAccessException and SqlException are caught;
        /// others propagate to the caller. Only the first failure is shown and logged, and later
        /// failing paths are skipped silently. The list may be empty but is never null.
        /// </summary>
        private List<NaviEditBlock> openNaviEditBlocksInDb()
        {
            var lstBlocks = new List<NaviEditBlock>();
            // Unlike getBlockFilePaths, duplicates are kept here, one entry per file ID, so a path
            // shared by several IDs is opened more than once.
            var externalPaths = getExternalPaths();
            var canShowError = true;
            foreach (var externalPath in externalPaths)
            {
                string errorString = null;
                string exceptExtraInfo = null;
                NaviEditBlock NEBlock = null;

                try
                {
                    NEBlock = NEDBAccess.openBlock(externalPath);
                }
                catch (NEDBAccessException ex)
                {
                    exceptExtraInfo = ex.Message;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    exceptExtraInfo = ex.Message;
                }
                if (NEBlock == null || exceptExtraInfo != null)
                {
                    errorString = "Couldn't open block.";
                    if (exceptExtraInfo != null) errorString += "\n" + exceptExtraInfo;
                }
                if (errorString != null && canShowError)
                {
                    // show error, disable after first error
                    EMessageBox.Show(errorString, "Error reading block");
                    GlobalSingleton.LogMessage(errorString);
                    canShowError = false;
                }
                if (NEBlock != null)
                    lstBlocks.Add(NEBlock);
            }
            return lstBlocks;
        }

        private List<string> getExternalPaths()
        {
            var maxfileId = tree.db.getMaxFileID();
            var result = new List<string>();
            for (int i = 0; i <= maxfileId; i++)
            {
                var filepath = tree.db.getExternalPath(i);
                if (filepath != null)
                {
                    result.Add(filepath);
                }
            }
            return result;
        }

        #region GGT
        /// <summary>
        /// Fills the void-filler form with the polylines, the surface list, the current surface's
        /// index as source and the default target "Void-Filler", and wires its OK and Cancel
        /// callbacks.
        /// </summary>
        private void onCreateAnisotropicUnderLineMap()
        {
            var mfpm = new CrackFillingInDTM();
            int choice = getGeometryModesMapNames().IndexOf(m_currentGeometryMode.GetMapFilename());
            var pcp = getPolylines(null);

            mfpm.pcp = pcp;
            mfpm.maptype = getSurfaces();
            mfpm.choice = choice;
            mfpm.sur = this;
            mfpm.target = "Void-Filler";
            mfpm.showForm(CrackFillingInDTMFinishedOK, CrackFillingInDTMFinishedCancel);
        }

        /// <summary>
        /// Runs inside a queued command. The helper builds the map, its target name is read back
        /// for the UI refresh, and the flag is cleared afterwards, which lets the polling tasks in
        /// CrackFillingInDTMFinishedOK start their next pass.
        /// </summary>
        private void wCreateInterpolatedMap(CreateMapHelper ch, NaviModelBaseDB db, progressCallback cb)
        {
            if (ch == null || db == null) return;
            var xdb = db;
            BuildSurface.execute(ch, xdb, cb);
            string source = ""; string target = "";
            ch.getSourceAndTargetMapID(ref source, ref target);
            GlobalSingleton.MF_Invoke(() => newMapEnd(target));
            m_bCurrentGeneratingMap = false;
        }

        /// <summary>
        /// Does the same refresh as doRefreshGeometryMode, but saves the surface settings first.
        /// </summary>
        private void newMapEnd(string surfaceName)
        {
            WriteSurfacesSettings();
            disps = GeometryMapDisplayer.getDisplayers(tree.db);

            // Reset geometry modes with new surfaces:
            // - This will reset the global geometry modes and the geometry modes
            SetSurface(surfaceName);

            // - This will make the ccw changer to update itself
            tree.Reset(GlobalSingleton.glp, true);

            // - Refresh
            Refresh();
        }
        #endregion

        /// <summary>
        /// Compares this survey's current geometry mode with the other survey's current surface
        /// over the other survey's bounding box, with zero tolerance and no scale-factor
        /// correction.
        /// </summary>
        public override VolumeReportResult CalculateDifference(BaseSurvey sur, progressCallback cb)
        {
            var m1 = new DBGeo(this, m_currentGeometryMode);
            var bb2 = sur.GetBoundingBox();
            return wCalculateDifferenceVolume(m1, sur, sur.GetSurface(), bb2.getPolygon(), 0, null, cb);
        }

        /// <summary>
        /// Visits every cell of Model1's map inside area_cm. Cells without data (int.MinValue in
        /// either surface) are skipped. Each cell adds its height difference Model2 minus Model1,
        /// weighted by area in units of whole cells, to info. The sums are handed to scale with the
        /// cell size at the end.
        /// </summary>
        public static VolumeReportResult wCalculateDifferenceVolume(DBGeo Model1, BaseSurvey Model2, string geoModel2, EPolygon2D area_cm, double tolerance_cm, SimpleGeodesy pointScaleFacorGeodesy,
                                                                    progressCallback cb)
        {
            VolumeReportResult info = new VolumeReportResult();
            // The tolerance results exist only for a non-zero tolerance; the null checks before
            // returning rely on this.
            if (tolerance_cm != 0)
            {
                info.posTolerance = new VolumeReportResult();
                info.negTolerance = new VolumeReportResult();
            }
            var sur = Model1.sur as DBSurvey;
            // Returns null, not an empty result, when Model1 is not a DBSurvey or has no tree or
            // db.
            if (sur == null) return null;
            var t = sur.tree;
            if (t == null) return null;
            var db = t.db;
            if (db == null) return null;
            EBoundingBox tmpBB = new EBoundingBox();
            double cs = db.cellSize;
            double cellSizeH = cs / 2;
            double cellSizeSQ = cs * cs;
            var tmpEnVec = new EVector3D();
            surface ss = surface.create(Model2, geoModel2, 0);
            var surveyDb = t.db;
            var g = Model1.geo;
            surveyDb.iterateCells(area_cm, g.getMapFileID(surveyDb), (x, y, z, partial) =>
            {
                if (z == int.MinValue) return true;
                double w1 = 0;
                double scaleFactor = 1;
                // With geodesy, the cell centre is converted with the 0.01 factor, and area is
                // weighted by 1/k², where k is the point scale factor. For example, k = 1.0004
                // gives k² ≈ 1.0008 and a weight of about 0.9992.
                if (pointScaleFacorGeodesy != null)
                {
                    tmpEnVec.x = x * 0.01;
                    tmpEnVec.y = y * 0.01;
                    tmpEnVec.z = 0.0;
                    scaleFactor = pointScaleFacorGeodesy.PointScaleFactorEN(tmpEnVec);
                    scaleFactor *= scaleFactor;
                    scaleFactor = 1 / scaleFactor;
                }
                // This is overwritten for every cell, so it ends up holding the last visited
                // cell's factor.
                info.areaScale = scaleFactor;
                // For a TIN, volume and area come from the TIN over the full cell square at height
                // z, divided by the cell area so they are in cell units, then weighted. The
                // partial flag and the tolerance are not used in this branch.
                if (Model2 is TinSurvey)
                {
                    tmpBB.xmin = x - cellSizeH;
                    tmpBB.xmax = x + cellSizeH;
                    tmpBB.ymin = y - cellSizeH;
                    tmpBB.ymax = y + cellSizeH;
                    double volume, vNeg, vPos, area;
                    ((TinSurvey)Model2).getVolume(tmpBB, z, out volume, out vNeg, out vPos, out area);
                    volume /= cellSizeSQ;
                    vNeg /= cellSizeSQ;
                    vPos /= cellSizeSQ;
                    area /= cellSizeSQ;
                    volume *= scaleFactor;
                    vPos *= scaleFactor;
                    vNeg *= scaleFactor;
                    area *= scaleFactor;
                    info.measure(-vNeg, area);
                    info.measure(volume, vPos);
                    return true;
                }
                w1 = ss.getz(x, y);
                if (w1 == int.MinValue) return true;
                double w = w1 - z;
                // A cell cut by the polygon counts only its share inside it. With cs = 100, half a
                // cell inside and w = 20, this measures (10, 0.5).
                if (partial)
                {
                    tmpBB.xmin = x - cellSizeH;
                    tmpBB.xmax = x + cellSizeH;
                    tmpBB.ymin = y - cellSizeH;
                    tmpBB.ymax = y + cellSizeH;
                    double area = area_cm.getCommonArea(tmpBB) / cellSizeSQ;
                    area *= scaleFactor;
                    info.measure(w * area, area);
                    if (tolerance_cm != 0)
                    {
                        info.negTolerance.measure((w - tolerance_cm) * area, area);
                        info.posTolerance.measure((w + tolerance_cm) * area, area);
                    }
                    return true;
                }
                // A whole cell counts as one unit of area times the weight, so it adds w·weight
                // with area weight.
                w *= scaleFactor;
                info.measure(w, scaleFactor);
                if (tolerance_cm != 0)
                {
                    info.negTolerance.measure((w - tolerance_cm), scaleFactor);
                    info.posTolerance.measure((w + tolerance_cm), scaleFactor);
                }
                return true;
            }, cb);
            info.scale(cs);
            if (info.negTolerance != null) info.negTolerance.scale(cs);
            if (info.posTolerance != null) info.posTolerance.scale(cs);
            return info;
        }


    }
}
