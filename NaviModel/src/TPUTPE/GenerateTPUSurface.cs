/*
 * Builds two uncertainty surfaces, one vertical and one horizontal, from the per-scan TPU values
 * of survey blocks. The constructor counts how many blocks already have TPU results and can start
 * the missing calculation, in which case the timer tick shows the form once it finishes. The
 * queued job first writes each block's beam points, with interpolated and scaled TVU and THU, into
 * text tiles in a scratch folder. It then walks the depth map tiles, reads the matching text tiles
 * back into per-cell lists and reduces each cell to its minimum, mean or maximum, as picked on the
 * form. The reduced grids go to the survey as two surface maps.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using SelroNor;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.Utils.Properties;

namespace NaviModel.TPUTPE
{
    public class GenerateTPUSurface : AutoForm.Host, DataModel.TimerTarget
    {
        AutoForm f;
        /// <summary>
        /// Scratch folder for the intermediate text tiles; it is emptied at the start and at the
        /// end of a successful run.
        /// </summary>
        private string quadMapFilesPath;
        private DBSurvey _survey;
        /// <summary>
        /// Set from the TPU calculation callback and polled by onTick, which shows the form once it
        /// turns true.
        /// </summary>
        private bool calculationHasFinished = false;
        private void setFinished()
        {
            this.calculationHasFinished = true;
        }
        private List<BlockNameAndID> blockNamesAndID = new List<BlockNameAndID>();
        /// <summary>
        /// Radio index from ExposeGui: 0 reduces each cell to its minimum, 1 to its mean and 2 to
        /// its maximum. Any other value leaves the cloned depth values in place.
        /// </summary>
        int surfaceGeneration = 0;
        TPUReader m_tpuWriter = new TPUReader(false);

        /// <summary>
        /// The timer target is registered before the user's choice, so onTick can open the form
        /// after an asynchronous TPU calculation.
        /// </summary>
        public GenerateTPUSurface(List<BlockNameAndID> blocks, DBSurvey survey)
        {
            this._survey = survey;

            this.quadMapFilesPath = TPUUtil.getTpuTilesFolder();
            Directory.CreateDirectory(this.quadMapFilesPath);
            GlobalSingleton.DataModel.addTimerTarget(this);
            blockNamesAndID = blocks;
            // Names of the files that the TPU reader returns records for. Only those the database
            // knows count as blocks with TPU.
            var blockNames = m_tpuWriter.readFromFile(blockNamesAndID, null).Select(k => k.FileName).ToList();
            var blocksWithTPU = GetBlocksReady(_survey.tree.db, blockNames);
            var result_tpu = 0;
            if (blocksWithTPU.Count != blocks.Count)
            {
                // Button index 0 starts the TPU calculation and defers the form to onTick. Index 1
                // opens the form for the blocks that are ready. Index 2 (Cancel) does nothing
                // further.
                result_tpu = EMessageBox.Show("TPU values found for " + blocksWithTPU.Count + " out of " + blocks.Count + " blocks. Calculate the rest before generating surface?", "TPU calculation", "Run TPU calculation|Use " + blocksWithTPU.Count + " blocks|Cancel");
                if (result_tpu == 0)
                {
                    this._survey.onTpuCalculation(setFinished);
                }
                else if (result_tpu == 1)
                {
                    Show();
                }
            }
            else
            {
                Show();
            }
        }

        public void Show()
        {
            f = new AutoForm(this, "Generating TPU surface", 400, true, null, null, 600);
            f.Icon = Resources.bulletListIcon;
            // The first callback queues tile generation and the second unregisters the timer
            // target, so ticks stop once the form is closed.
            f.Show(GlobalSingleton.MF, o => startCreateTileFiles(), o => Kill());
        }

        private void startCreateTileFiles()
        {
            // Runs createTileFiles through the command manager, which supplies the progress
            // callback.
            GlobalSingleton.CmdManager.Add("Generating color map ", createTileFiles, null);
        }

        private void Kill()
        {
            GlobalSingleton.DataModel.removeTimerTarget(this);
        }

        /// <summary>
        /// Keeps each name whose database file ID is non-negative, each name at most once. For
        /// example, {"a","a","b"} with only "a" known gives ["a"].
        /// </summary>
        private static List<string> GetBlocksReady(NaviModelBaseDB db, List<string> filenames)
        {
            var result = new List<string>();

            for (int i = 0; i < filenames.Count; i++)
            {
                var name = filenames[i];
                if (db.getFileID(name, false) >= 0)
                {
                    if (!result.Contains(name))
                    {
                        result.Add(name);
                    }
                }
            }
            return result;
        }

        public void ExposeGui(AutoControl.Handler v)
        {
            // The list order sets the index stored in surfaceGeneration, so reordering these
            // labels changes which statistic createLeafTiles applies.
            v.Radio("Base surface on ", ref this.surfaceGeneration, new List<string> { "Minimum value in cell", "Average value of cell", "Maximum value in cell" });
        }

        private void createTileFiles(object obj, progressCallback cb)
        {
            try
            {
                // Clearing first matters because WriteMapToFile appends to existing tiles, so
                // leftovers from an earlier run would be mixed into this one.
                clearTileDirectory();
                var i = 0;
                var max_cnt = this.blockNamesAndID.Count;
                foreach (var b in blockNamesAndID)
                {
                    // A progress value of -1 is sent with each block message. The fractional
                    // progress comes later from createLeafTiles.
                    if (cb != null) cb(-1, "Creating tile files " + b.Name + " " + (i + 1) + "/" + max_cnt);
                    i++;
                    createTileFilesForBlock(b.Name, b.ID);
                }

                CreateTpuMaps(_survey, cb);
                clearTileDirectory();
            }
            catch (Exception e)
            {
                // Both the error box and the log entry are marshalled to the main form, since this
                // runs inside a queued command.
                GlobalSingleton.MF_BeginInvoke(delegate
                {
                    EMessageBox.ShowError("Something went wrong while generating TPU surface. Please help us find the source of the problem by contacting our support", "Process failed");
                });
                GlobalSingleton.MF_BeginInvoke(delegate
                {
                    GlobalSingleton.LogError("G58324 " + e.Message + "\n\n" +
                                             e.StackTrace);
                });
            }
        }

        private void clearTileDirectory()
        {
            DirectoryInfo di = new DirectoryInfo(quadMapFilesPath);

            foreach (var file in di.GetFiles())
            {
                file.Delete();
            }
            foreach (var subDirectory in di.GetDirectories())
            {
                subDirectory.Delete(true);
            }
        }

        /// <summary>
        /// Buckets one point into a text tile keyed "E{x}N{y}P0", where x and y are the tile
        /// indices from calculateMapCell at the leaf size. The point is stored as an offset in cm
        /// from the tile origin. For example, with map_x 3 and leaf size 6400, tilex is 19200, so
        /// E_cm 19500 is stored as x 300.
        /// </summary>
        private void addPointToTile(int E_cm, int N_cm, int TVU, int THU, int leafsize_cm, Dictionary<string, StringBuilder> MapWriters)
        {
            Geometry.calculateMapCell(E_cm, N_cm, leafsize_cm, out var map_x, out var map_y);
            var path = "E" + map_x + "N" + map_y + "P" + 0;

            StringBuilder sb;
            if (!MapWriters.TryGetValue(path, out sb))
            {
                sb = new StringBuilder();
                MapWriters.Add(path, sb);
            }

            var tilex = map_x * leafsize_cm;
            var tiley = map_y * leafsize_cm;
            var x = E_cm - tilex;
            var y = N_cm - tiley;

            sb.AppendLine(x + " " + y + " " + TVU + " " + THU);
        }

        /// <summary>
        /// Returns exactly four head states indexed 0 to 3, matching the headNumber lookup in
        /// createTileFilesForBlock.
        /// </summary>
        private static headstate[] getHeadData(NaviModelBaseDB db, List<DatabaseRecord> blockpoints)
        {
            var h0 = new headstate();
            var h1 = new headstate();
            var h2 = new headstate();
            var h3 = new headstate();

            sortPointsIntoHeadsAndScans(db, blockpoints, out var s0, out var s1, out var s2, out var s3);
            h0.scans = new ScanCollection(s0);
            h1.scans = new ScanCollection(s1);
            h2.scans = new ScanCollection(s2);
            h3.scans = new ScanCollection(s3);
            return new headstate[] { h0, h1, h2, h3 };
        }

        /// <summary>
        /// Records without raw point info are dropped. So are records whose head index is not 0 to
        /// 3, because no list collects them.
        /// </summary>
        private static void sortPointsIntoHeadsAndScans(NaviModelBaseDB db, List<DatabaseRecord> v, out Dictionary<int, List<DatabaseRecord>> s0, out Dictionary<int, List<DatabaseRecord>> s1, out Dictionary<int, List<DatabaseRecord>> s2, out Dictionary<int, List<DatabaseRecord>> s3)
        {
            var p = new List<P>();
            foreach (var k in v)
            {
                var a = db.getRawPointInfo(k);
                if (a != null)
                {
                    p.Add(new P(k, (int)a.headIndex));
                }
            }

            var ls0 = p.Where(k => k.head == 0).Select(k => k.p).ToList();
            var ls1 = p.Where(k => k.head == 1).Select(k => k.p).ToList();
            var ls2 = p.Where(k => k.head == 2).Select(k => k.p).ToList();
            var ls3 = p.Where(k => k.head == 3).Select(k => k.p).ToList();

            s0 = getScans(ls0);
            s1 = getScans(ls1);
            s2 = getScans(ls2);
            s3 = getScans(ls3);
        }

        /// <summary>
        /// Sorting by scan, then beam, makes each scan's records contiguous and beam-ordered. The
        /// record at index i then lines up with entry i of that scan's uncertainty list. The -1000
        /// start value only forces a new list on the first record.
        /// </summary>
        private static Dictionary<int, List<DatabaseRecord>> getScans(List<DatabaseRecord> v)
        {
            var scans = new Dictionary<int, List<DatabaseRecord>>();
            v.Sort(new dbsorter());

            var scan = -1000;
            List<DatabaseRecord> currscan = null;
            foreach (var k in v)
            {
                if (k.scanIndex != scan)
                {
                    currscan = new List<DatabaseRecord>();
                    scan = k.scanIndex;
                    scans[scan] = currscan;
                }
                currscan.Add(k);
            }
            return scans;
        }

        /// <summary>
        /// Streams the block's TPU scan lines in order. For each head, every scan up to the current
        /// TPU sample is emitted, using the uncertainties of the previous and current sample. Scans
        /// with no records, or whose uncertainty counts don't match, add nothing, but the head's
        /// counter still advances.
        /// </summary>
        private void createTileFilesForBlock(string bname, int bid)
        {
            var db = _survey.tree.db;
            var MapWriters = new Dictionary<string, StringBuilder>();
            var blockpoints = db.getPointsInFile(bname);
            if (blockpoints == null || blockpoints.Count == 0)
            {
                return;
            }

            var blockcellsize = db.cellSize;
            // The leaf size in cm for the text tiles, the map size times the cell size.
            // GetElementFromQuadMapFile rebuilds positions using cellsize * 64.
            var blockleafsize = db.m_mapInfo.mapsize * blockcellsize;

            var heads = getHeadData(db, blockpoints);

            foreach (var p in m_tpuWriter.ReadNextScanLine(new BlockNameAndID(bname, bid), true))

            {
                var scanTpu = p
                    [default(VesselSetup.TPEParameters)];
                var head = heads[scanTpu.headNumber];
                // Shifts the head's previous sample into s0 before the loop, so the scans between
                // the two samples are interpolated between them.
                head.next(scanTpu);
                // Catches up every scan from the head's counter through this sample's scan number.
                // Scans before a head's first sample use that sample alone, because s0 equals s1
                // and getFrac returns 0.
                while (head.cnt <= scanTpu.scanNumber)
                {
                    var frac = 0d;
                    var scan = head.getScan(out frac, out var lastu, out var nextu);
                    if (scan != null)
                    {
                        for (var i = 0; i < scan.Count; i++)
                        {
                            var k = scan[i];
                            if (k.IsRejected) continue;

                            var V = nextu[i].v;
                            var H = nextu[i].h;

                            var V0 = lastu[i].v;
                            var H0 = lastu[i].h;

                            // Linear interpolation between the two samples. For example, V0 0.10,
                            // V 0.20 and frac 0.25 give 0.125.
                            var V_final = (V - V0) * frac + V0;
                            var H_final = (H - H0) * frac + H0;

                            // Vertical values are scaled by 1.96 and horizontal by 2.45, then by
                            // TPUScale, and truncated to int. For example, 0.125 m becomes 0.245
                            // times TPUScale.
                            var TVU = (int)(V_final * 1.96 * TPUReader.TPUScale);
                            var THU = (int)(H_final * 2.45 * TPUReader.TPUScale);
                            addPointToTile(k.E_cm_asInteger, k.N_cm_asInteger, TVU, THU, blockleafsize, MapWriters);
                        }
                    }
                    head.cnt++;
                }
            }

            // Each block's tiles are written once the whole block is done. Tiles shared by several
            // blocks are appended to.
            WriteMapDictToFiles(quadMapFilesPath, MapWriters);
        }

        private static void WriteMapDictToFiles(string quadMapFilesPath, Dictionary<string, StringBuilder> MapWriters)
        {
            foreach (var keyvalue in MapWriters)
            {
                var path = keyvalue.Key;
                var builder = keyvalue.Value;
                WriteMapToFile(quadMapFilesPath, path, builder);
            }
        }

        /// <summary>
        /// WriteLine adds a newline after the builder's own last line, so every write leaves an
        /// empty line. The reader skips it because it splits into one token.
        /// </summary>
        private static void WriteMapToFile(string quadMapFilesPath, string path, StringBuilder builder)
        {
            path = Path.Combine(quadMapFilesPath, path);
            if (!File.Exists(path))
            {
                using (StreamWriter sw = File.CreateText(path))
                {
                    sw.WriteLine(builder);
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(path))
                {
                    sw.WriteLine(builder);
                }
            }
        }

        /// <summary>
        /// Returns the cell's list, or a new empty list when the map is null or the pixel is empty,
        /// so callers can iterate without checks.
        /// </summary>
        private static List<int[]> GetElementFromQuadMap(int e_cm, int n_cm, QuadMap<List<int[]>> v)
        {
            int x = e_cm;
            int y = n_cm;
            var list = v?.getPixel(x, y);

            return list ?? new List<int[]>();
        }

        /// <summary>
        /// Reads the text tile for tile index (x, y) and the given parameter, then rebuilds each
        /// point's absolute position from the tile origin plus the stored offset. Each point's
        /// value is appended as a {parameter, value} pair to the cell list of the matching quad
        /// map. A missing file adds nothing.
        /// </summary>
        private static void GetElementFromQuadMapFile(int e_cm, int n_cm, int parameter, int cellsize, string quadMapFilesPath, QuadMap<List<int[]>> m_quadMap_ListVertical, QuadMap<List<int[]>> m_quadMap_ListHorizontal)
        {
            int x = e_cm;
            int y = n_cm;

            var path = "E" + x + "N" + y + "P" + parameter;
            path = Path.Combine(quadMapFilesPath, path);
            // Tile origin in cm: the tile index times cellsize * 64.
            double idx = x * cellsize * 64;
            double idy = y * cellsize * 64;
            if (File.Exists(path))
            {
                using (var sr = File.OpenText(path))
                {
                    string txt = "";
                    while ((txt = sr.ReadLine()) != null)
                    {
                        String[] tokens = txt.Split(' ');
                        // Lines without exactly four tokens are skipped, including the empty lines
                        // left by WriteMapToFile. A token that fails to parse counts as 0.
                        if (tokens.Length == 4)
                        {
                            int xx = 0;
                            int.TryParse(tokens[0], out xx);
                            int yy = 0;
                            int.TryParse(tokens[1], out yy);
                            int TVU = 0;
                            int.TryParse(tokens[2], out TVU);
                            int THU = 0;
                            int.TryParse(tokens[3], out THU);

                            double newx = 0;
                            double newy = 0;

                            newx = idx + xx;
                            newy = idy + yy;

                            Geometry.calculateMapCell(newx, newy, cellsize, out var map_x, out var map_y);
                            var listVertical = m_quadMap_ListVertical?.getPixel(map_x, map_y)
                                               ?? new List<int[]>();
                            var listHorizontal = m_quadMap_ListHorizontal?.getPixel(map_x, map_y)
                                                 ?? new List<int[]>();

                            var TVU_arr = new[] { parameter, TVU };
                            listVertical.Add(TVU_arr);
                            var THU_arr = new[] { parameter, THU };
                            listHorizontal.Add(THU_arr);
                            // Writing the list back stores a newly created list for cells that had
                            // none. Existing lists were already changed in place.
                            m_quadMap_ListVertical?.setPixel(map_x, map_y, listVertical);
                            m_quadMap_ListHorizontal?.setPixel(map_x, map_y, listHorizontal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Existing maps under both file IDs are removed before the new tiles are built, so the new
        /// surfaces replace the old ones.
        /// </summary>
        private void CreateTpuMaps(DBSurvey sur, progressCallback cb)
        {
            var db = sur.tree.db;
            var vertfilename = "THU.map";
            var horzfilename = "TVU.map";
            var mapposv = db.getFileID(vertfilename, true);
            var mapposh = db.getFileID(horzfilename, true);

            db.removeAllMaps(mapposv);
            db.removeAllMaps(mapposh);

            createLeafTiles(cb, db, out var tilesv, out var tilesh, out var MapList1);

            sur.wCreateSurfaceFromTiles_TAG8432(tilesv, vertfilename, MapList1, cb);
            sur.wCreateSurfaceFromTiles_TAG8432(tilesh, horzfilename, MapList1, cb);
        }

        /// <summary>
        /// Uses the depth map's tiles as the grid. Each tile's pixel array is cloned twice, one
        /// copy per output, and every pixel is overwritten with the chosen statistic of the TPU
        /// values that fall in its cell. MapList1 keeps the tile coordinates in the same order as
        /// tilesv and tilesh.
        /// </summary>
        private void createLeafTiles(progressCallback cb, NaviModelBaseDB db, out List<int[]> tilesv, out List<int[]> tilesh, out List<int[]> MapList1)
        {
            tilesv = new List<int[]>();
            tilesh = new List<int[]>();
            MapList1 = new List<int[]>();

            double initialleafsize = db.m_mapInfo.mapsize * db.cellSize;
            var MapList = new List<int[]>();
            int fileId = db.getFileID("depth.map", false);
            // Each entry holds tile x, tile y and level, in that order, as used below.
            List<int[]> list = db.getMapsByLookup(fileId, 32);
            MapList.AddRange(list);
            var param = 0;

            DTMTileInfo ti = new DTMTileInfo() { mapID = fileId };
            for (int i = 0; i < MapList.Count; i++)
            {
                if (cb != null) cb((double)i / MapList.Count, "Creating tiles");
                ti.tX = MapList[i][0];
                ti.tY = MapList[i][1];
                ti.level = MapList[i][2];
                var heightMapV = (int[])db.loadMap(ti).Clone();
                var heightMapH = (int[])db.loadMap(ti).Clone();

                var m_quadMap_ListVertical = new QuadMap<List<int[]>>(null);
                var m_quadMap_ListHorizontal = new QuadMap<List<int[]>>(null);
                // The text tiles are looked up with this tile's x and y and parameter 0, matching
                // the "P0" names that addPointToTile writes.
                GetElementFromQuadMapFile(MapList[i][0], MapList[i][1], param, db.cellSize,
                                          quadMapFilesPath, m_quadMap_ListHorizontal, m_quadMap_ListVertical);
                if (heightMapV != null)
                {
                    db.tile2en(MapList[i][0], MapList[i][1], MapList[i][2], out var enmin_x,
                               out var enmin_y);
                    // Assumes square tiles, so the pixel count is res_x squared.
                    var res_x = (int)Math.Sqrt(heightMapV.Length);
                    var tileleafsize = initialleafsize;
                    // Doubles the leaf size once per level below 32. For example, level 30 with an
                    // initial leaf size of 6400 gives 25600; with res_x 64, each pixel spans 400.
                    for (int kk = 0; kk < 32 - MapList[i][2]; kk++)
                    {
                        tileleafsize *= 2;
                    }

                    for (var j = 0; j < heightMapV.Length; j++)
                    {
                        var col = j % res_x;
                        var row = j / res_x;
                        var leafsize = tileleafsize / res_x;
                        var posx = col * leafsize + enmin_x;
                        var posy = row * leafsize + enmin_y;
                        Geometry.calculateMapCell(posx, posy, db.cellSize, out var map_x, out var map_y);
                        var valueV = GetElementFromQuadMap(map_x, map_y, m_quadMap_ListVertical);
                        var valueH = GetElementFromQuadMap(map_x, map_y, m_quadMap_ListHorizontal);

                        var listOfTPU_V = new List<double>();
                        var tpu_statsV = new EStatistics(false);
                        foreach (int[] t in valueV)
                        {
                            // Only pairs tagged with parameter 0 feed the statistic.
                            if (t[0] == 0)
                            {
                                listOfTPU_V.Add(t[1]);
                            }
                        }

                        tpu_statsV.AddValue(listOfTPU_V);
                        if (this.surfaceGeneration == 0)
                        {
                            heightMapV[j] = (int)Math.Round(tpu_statsV.Min());
                        }
                        else if (this.surfaceGeneration == 1)
                        {
                            heightMapV[j] = (int)Math.Round(tpu_statsV.Mean());
                        }
                        else if (this.surfaceGeneration == 2)
                        {
                            heightMapV[j] = (int)Math.Round(tpu_statsV.Max());
                        }

                        var listOfTPU_H = new List<double>();
                        var tpu_statsH = new EStatistics(false);
                        foreach (int[] t in valueH)
                        {
                            if (t[0] == 0)
                            {
                                listOfTPU_H.Add(t[1]);
                            }
                        }

                        tpu_statsH.AddValue(listOfTPU_H);
                        if (this.surfaceGeneration == 0)
                        {
                            heightMapH[j] = (int)Math.Round(tpu_statsH.Min());
                        }
                        else if (this.surfaceGeneration == 1)
                        {
                            heightMapH[j] = (int)Math.Round(tpu_statsH.Mean());
                        }
                        else if (this.surfaceGeneration == 2)
                        {
                            heightMapH[j] = (int)Math.Round(tpu_statsH.Max());
                        }
                    }

                    tilesv.Add(heightMapV);
                    tilesh.Add(heightMapH);
                    MapList1.Add(MapList[i]);
                }
            }
        }

        /// <summary>
        /// The form opens only when the dirty check reports a change and the finished flag is set.
        /// </summary>
        public void onTick()
        {
            if (DirtyCheck.begin(this, "rr").add(this.calculationHasFinished).isDirty())
            {
                if (this.calculationHasFinished == true)
                {
                    this.Show();
                }
            }
        }

        /// <summary>
        /// Per-head cursor over the TPU samples. cnt is the next scan number to emit, and s0 and s1
        /// are the previous and current samples.
        /// </summary>
        private class headstate
        {
            public int cnt = 0;
            public TPUReader.ScanTPU s0, s1;
            public ScanCollection scans;

            /// <summary>
            /// On the first call s0 is null, so both slots hold the same sample.
            /// </summary>
            internal void next(TPUReader.ScanTPU scanTpu)
            {
                s0 = s1;
                s1 = scanTpu;
                if (s0 == null)
                {
                    s0 = s1;
                }
            }

            /// <summary>
            /// Position of cnt between the two sample scan numbers. For example, s0 at 10, s1 at 14
            /// and cnt 11 give 0.25. When both samples share a scan number the result is 0, which
            /// avoids a division by zero.
            /// </summary>
            internal double getFrac()
            {
                return s0.scanNumber == s1.scanNumber ? 0 : ((1d * (cnt - s0.scanNumber)) / (s1.scanNumber - s0.scanNumber));
            }

            /// <summary>
            /// Returns null if scan cnt has no records, or if neither sample's uncertainty count
            /// matches the record count. If only one matches, both outputs use that list with frac
            /// 0, so indices stay in range.
            /// </summary>
            internal List<DatabaseRecord> getScan(out double frac, out List<GG> lastu, out List<GG> nextu)
            {
                frac = 0;
                lastu = null;
                nextu = null;
                var r = scans.getScanNumber(cnt);
                if (r == null) return null;
                frac = getFrac();
                lastu = s0.scanUncertainty_m;
                nextu = s1.scanUncertainty_m;

                var nr = r.Count;
                var sn1 = lastu.Count == nr;
                var sn2 = nextu.Count == nr;

                var t = 0;
                if (sn1) t |= 1;
                if (sn2) t |= 2;
                if (t == 3) return r;
                if (t == 0) return null;
                if (t == 1)
                {
                    nextu = lastu;
                    frac = 0;
                }

                if (t == 2)
                {
                    lastu = nextu;
                    frac = 0;
                }

                return r;
            }
        }

        private class ScanCollection
        {
            Dictionary<int, List<DatabaseRecord>> scans;
            public ScanCollection(Dictionary<int, List<DatabaseRecord>> scans)
            {
                this.scans = scans;
            }

            internal List<DatabaseRecord> getScanNumber(int id)
            {
                return scans.TryGetValue(id, out var res) ? res : null;
            }
        }

        /// <summary>
        /// Orders by scan index, then by beam index.
        /// </summary>
        private class dbsorter : IComparer<DatabaseRecord>
        {
            public int Compare(DatabaseRecord x, DatabaseRecord y)
            {
                var r = x.scanIndex.CompareTo(y.scanIndex);
                if (r != 0) return r;
                return x.beamIndex.CompareTo(y.beamIndex);
            }
        }

        /// <summary>
        /// Pairs a record with its head index while the points are split by head.
        /// </summary>
        private class P
        {
            public DatabaseRecord p;
            public int head;
            public P(DatabaseRecord p, int head)
            {
                this.p = p;
                this.head = head;
            }
        }
    }
}
