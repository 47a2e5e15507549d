/*
 * Builds intensity textures from sidescan maps stored per file in a terrain database. loadColorMap
 * groups each database's sidescan files into triples of intensity, angle and range maps and
 * records the head number of each triple. It returns all loaded maps as one flat list.
 * CreateTextureMap reads mesh.colorModeData in that triple layout, and getIntensityValue reduces
 * the triples at one texel to a single value through the selected ColorFilter and RangeAngleFilter
 * before palette mapping. File lists and head numbers are cached per database hash code, and a
 * live histogram takes each tile's values once until it is reset.
 */
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Alvetro.Common.Utils;
using System.Linq;
using System.Threading.Tasks;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_IntensityDisplayer : ColorMapDisplayer
    {
        #region Fields

        /// <summary>
        /// Combines one triple's intensity, angle and range into an intensity; an int.MinValue
        /// result rejects that triple. It starts as colorFilters[0].
        /// </summary>
        public ColorFilter currentFilter;
        /// <summary>
        /// Reduces all accepted samples at a texel to one intensity; it starts as weightFilters[0].
        /// </summary>
        public RangeAngleFilter currentRangeFilter;
        public IntensityMapType currentMap;

        private int maxHeadNumber = 0;
        /// <summary>
        /// When true, a texel with no accepted value borrows values from its four direct
        /// neighbours.
        /// </summary>
        public bool _bFillVoid = true;
        /// <summary>
        /// Head to show. -1 shows all heads; any other value skips triples whose head number
        /// differs.
        /// </summary>
        public int _nHeadNumber = -1;
        public string _HeadString = "";
        public GainArray RangeIntensity;
        public GainArray AngleIntensity;
        public static TimeSpan LockObject;

        #endregion

        #region Members

        private ColorModeIntensity CModel { get; set; }

        /// <summary>
        /// Maps a database hash code to the head number of each loaded triple, in load order.
        /// CreateTextureMap reads it through mesh.dbhashcode.
        /// </summary>
        private Dictionary<int, List<int>> HeadNumber = new Dictionary<int, List<int>>();

        public List<ColorFilter> colorFilters = new List<ColorFilter>();
        public List<string> LayerNumbers = new List<string>();
        public List<RangeAngleFilter> weightFilters = new List<RangeAngleFilter>();
        public Histogram resultingIntensityHistogram = new Histogram();

        /// <summary>
        /// Keys of tiles already added to the live histogram, kept sorted so that BinarySearch
        /// works.
        /// </summary>
        List<long> liveStatMaps = new List<long>();
        /// <summary>
        /// Maps a database hash code to the last file-name count seen, used to detect changes.
        /// </summary>
        private ConcurrentDictionary<int, int> fileNamesDirtyCheckCounts = new ConcurrentDictionary<int, int>();
        private DirtyCheck dc = new DirtyCheck();

        /// <summary>
        /// Maps a database hash code to one tuple per sidescan file group: intensity file ID, then
        /// angle file ID, range file ID and head number, each of which may be null.
        /// </summary>
        private ConcurrentDictionary<int, List<Tuple<int, int?, int?, int?>>> FileIds
            = new ConcurrentDictionary<int, List<Tuple<int, int?, int?, int?>>>();

        #endregion

        #region Constructor

        public ColMode_IntensityDisplayer(ColorModeIntensity model)
        {
            this.CModel = model;

            colorFilters.Add(new RawIntensityColor());
            colorFilters.Add(new SidescanAngleColor());
            colorFilters.Add(new SidescanRangeColor());

            currentFilter = colorFilters[0];

            weightFilters.Add(new MedianWeight());
            weightFilters.Add(new UseAverage());
            weightFilters.Add(new MinimumWeight());
            weightFilters.Add(new MaximumWeight());
            weightFilters.Add(new SelectClosestAngle());
            weightFilters.Add(new SelectClosest());

            // Index 0 stands for all layers; loadColorMap appends "Layer n" entries after it.
            LayerNumbers.Add("All layers");
            _HeadString = LayerNumbers[0];

            currentRangeFilter = weightFilters[0];
        }

        #endregion

        public override bool needsRecreateTextureMap()
        {
            // Only minI and maxI are tracked, so other model settings do not trigger a rebuild
            // through this check.
            dc.begin();

            dc.add(CModel.minI);
            dc.add(CModel.maxI);

            return dc.isDirty();
        }

        public override List<int[]> loadColorMap(int pX, int pY, int pZ, NaviModelBaseDB db)
        {
            // Checked first because the check also records the new count. A dirty result forces
            // the file list and head numbers to be rebuilt.
            var isDirty = IsFileNamesDirty(db);

            if (!FileIds.ContainsKey(db.GetHashCode()) | isDirty)
            {
                // The lock makes extraction one caller at a time. ExtractFileIDs repeats the
                // check, so a caller that waited finds the entry present and returns at once
                // unless its own count check was dirty.
                lock (FileIds)
                {
                    ExtractFileIDs(db, isDirty);
                }
            }
            var ret = new ConcurrentQueue<int[]>();
            var ports = new ConcurrentQueue<int>();
            var fileids = FileIds[db.GetHashCode()];
            if (fileids == null)
                return null;

            var ti = new DTMTileInfo { tX = pX, tY = pY, level = pZ };

            // Each tuple adds exactly three entries, the maps for Item1, Item2 and Item3 in that
            // order, with null for a missing ID. This is the triple layout that getIntensityValue
            // walks.
            for (var i = 0; i < fileids.Count; ++i)
            {
                var ids = fileids[i];
                if (ids == null)
                    return null;

                int[] intensity = null, angle = null;

                ti.mapID = ids.Item1;
                var retI = db.loadMap(ti);
                if (ids.Item2 != null)
                {
                    ti.mapID = ids.Item2.Value;
                    intensity = db.loadMap(ti);
                }
                if (ids.Item3 != null)
                {
                    ti.mapID = ids.Item3.Value;
                    angle = db.loadMap(ti);
                }

                // Only tuples with a head number add to ports, so with .sidescan or .sidescanI
                // files the head list can be shorter than the number of triples.
                if (ids.Item4 != null)
                    ports.Enqueue(ids.Item4.Value);

                ret.Enqueue(retI);
                ret.Enqueue(intensity);
                ret.Enqueue(angle);
            }

            if (ret.Count == 0)
                return null;

            lock (HeadNumber)
            {
                // Head numbers are stored when a database is first seen or its files change, and
                // layer names already registered are kept.
                if (!HeadNumber.ContainsKey(db.GetHashCode()) || isDirty)
                {
                    // Heads are stored in triple order because both come from one pass over
                    // fileids. Layer names use positions 0 to n-1, not the stored head numbers;
                    // for example, three heads give "Layer 0" to "Layer 2" and maxHeadNumber 3.
                    HeadNumber[db.GetHashCode()] = ports.ToList();
                    for (var i = 0; i < ports.Count; ++i)
                    {
                        if (!LayerNumbers.Contains("Layer " + i))
                            LayerNumbers.Add("Layer " + i);
                    }
                    maxHeadNumber = ports.Count;
                }
            }
            return ret.ToList();
        }

        private bool IsFileNamesDirty(NaviModelBaseDB db)
        {
            // Only the number of file names is compared. A database not seen before reads a last
            // count of 0, so it is dirty on first use unless it has no files.
            var count = db.getFileNames().Count;
            int lastCount;
            fileNamesDirtyCheckCounts.TryGetValue(db.GetHashCode(), out lastCount);
            if (count != lastCount)
            {
                fileNamesDirtyCheckCounts[db.GetHashCode()] = count;
                return true;
            }
            return false;
        }

        private void ExtractFileIDs(NaviModelBaseDB db, bool isDirty)
        {
            if (!FileIds.ContainsKey(db.GetHashCode()) | isDirty)
            {
                // If the entry already exists and nothing changed, a racing caller returns here;
                // when dirty, the existing list is replaced by a new one.
                if (isDirty)
                    FileIds[db.GetHashCode()] = new List<Tuple<int, int?, int?, int?>>();
                else if (!FileIds.TryAdd(db.GetHashCode(), new List<Tuple<int, int?, int?, int?>>()))
                    return;

                // Runs in parallel, so tuples land in completion order and each Add locks the
                // shared list. Once built, the list keeps that order for later loads.
                Parallel.ForEach(db.getFileNames(), ssi =>
                {
                    // A bare .sidescanI file finds its angle and range siblings by name; for
                    // example, a.sidescanI gives a.sidescanA and a.sidescanR. A negative ID from
                    // getFileID means the sibling is absent, and it is stored as null.
                    if (ssi.EndsWith(".sidescanI"))
                    {
                        var ssa = ssi.Replace(".sidescanI", ".sidescanA");
                        var ssr = ssi.Replace(".sidescanI", ".sidescanR");

                        var ib = db.getFileID(ssi, false);
                        var ab = db.getFileID(ssa, false);
                        var rb = db.getFileID(ssr, false);

                        var fileList = FileIds[db.GetHashCode()];
                        lock (fileList)
                            fileList.Add(new Tuple<int, int?, int?, int?>(ib, ab >= 0 ? ab : (int?) null,
                                rb >= 0 ? rb : (int?) null, null));
                    }
                    else if (ssi.EndsWith(".sidescan"))
                    {
                        // A plain .sidescan file has intensity only and no head number.
                        var i = db.getFileID(ssi, false);
                        var fileList = FileIds[db.GetHashCode()];
                        lock (fileList)
                            fileList.Add(new Tuple<int, int?, int?, int?>(i, null, null, null));
                    }
                    else
                    {
                        // Numbered files .sidescanI0 to .sidescanI9 carry the digit as their head
                        // number, so a.sidescanI3 pairs with a.sidescanA3 and a.sidescanR3 under
                        // head 3. Names matching none of these patterns add nothing.
                        for (var j = 0; j < 10; j++)
                        {
                            if (ssi.EndsWith(".sidescanI" + j))
                            {
                                var ssa = ssi.Replace(".sidescanI" + j, ".sidescanA" + j);
                                var ssr = ssi.Replace(".sidescanI" + j, ".sidescanR" + j);

                                var i = db.getFileID(ssi, false);
                                var a = db.getFileID(ssa, false);
                                var r = db.getFileID(ssr, false);

                                var fileList = FileIds[db.GetHashCode()];
                                lock (fileList)
                                    fileList.Add(new Tuple<int, int?, int?, int?>(i, a >= 0 ? a : (int?) null,
                                        r >= 0 ? r : (int?) null, j));
                            }
                        }
                    }
                });
            }
        }

        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            // Fallback edge length used when every map in the list is null.
            var size = 64;
            var maps = mesh.colorModeData;

            if (maps == null)
            {
                textureSize = 0;
                textureData = null;
                return;
            }

            // The texture edge is the square root of the last non-null map's length, so all maps
            // are taken as square and equal in size. For example, 16384 entries give 128.
            foreach (var map in maps)
            {
                if (map != null)
                {
                    size = (int)Math.Sqrt(map.Length);
                }
            }

            textureSize = size;
            textureData = new int[textureSize * textureSize];

            const int alp = unchecked((int)0xff000000);

            var dia1 = new EVector3D();
            var dia2 = new EVector3D();
            double ncolor = colors.Length;
            double scolor = 0;
            // With fade, n colours span n - 1 steps, so maxI lands exactly on the last colour;
            // without fade, each colour covers an equal bin. If minI equals maxI, scolor stays 0
            // and every value maps to the first colour.
            if (CModel.minI != CModel.maxI)
            {
                if (CModel.fade)
                {
                    scolor = (ncolor - 1) / (CModel.maxI - CModel.minI);
                }
                else
                {
                    scolor = ncolor / (CModel.maxI - CModel.minI);
                }
            }

            var cnt = 0;
            long mapX = mesh.pX;
            long mapY = mesh.pY;
            // Packs level, tile row and column into one key, with the level from bit 58, the row
            // from bit 29 and the column in the low bits.
            var LiveStatMkey = ((long)mesh.pZ << 58) + (mapY << 29) + mapX;

            var headInfo = new List<int>();

            if (HeadNumber.ContainsKey(mesh.dbhashcode))
                headInfo = HeadNumber[mesh.dbhashcode];

            bool doStat = false;
            int x = 0, y = 0;

            // Each tile feeds the histogram only the first time it is drawn after a reset. Sorting
            // after Add keeps BinarySearch valid.
            lock (liveStatMaps)
            {
                var index = liveStatMaps.BinarySearch(LiveStatMkey);
                if (index < 0)
                {
                    liveStatMaps.Add(LiveStatMkey);
                    liveStatMaps.Sort();
                    doStat = true;
                }
            }

            var dbMapSize = db.m_mapInfo.mapsize;
            // Texture and geometry grids may differ in size, so a texel maps to cell texel /
            // textureScale. For example, a 128 texture over a 64 grid gives scale 2, and texel 5
            // reads cell 2.
            var textureScale = size * 1.0 / dbMapSize;
            for (int mz = 0; mz < size; mz++)
            {
                y = (int)(mz / textureScale);
                for (int nz = 0; nz < size; nz++)
                {
                    x = (int)(nz / textureScale);
                    int textureVal = 0;
                    if (mesh.geometryMap[(dbMapSize * y) + x] != int.MinValue)
                    {
                        // Intensity is looked up at texel coordinates on a map grid of edge size,
                        // not on the geometry grid.
                        var codel = getIntensityValue(nz, mz, size, maps, _bFillVoid, headInfo);

                        if (codel != int.MinValue)
                        {
                            if (doStat)
                            {
                                resultingIntensityHistogram.add(codel);
                            }
                            if (CModel.fade)
                            {
                                // Example with 5 colours, minI 0 and maxI 100: scolor is 0.04, so
                                // value 30 gives 1.2, a blend of 80% colors[1] and 20% colors[2].
                                var cmapindex = scolor * (codel - CModel.minI);

                                if (cmapindex <= 0)
                                    dia2.SetColor(colors[0]);
                                else if (cmapindex >= colors.Length - 1)
                                    dia2.SetColor(colors[colors.Length - 1]);
                                else
                                {
                                    var cmin = (int)(Math.Floor(cmapindex));
                                    var cfad = (cmapindex - cmin);
                                    dia1.SetColor(colors[cmin]);
                                    dia2.SetColor(colors[cmin + 1]);
                                    dia2.Sub(dia1);
                                    dia2.Scale(cfad);
                                    dia2.Add(dia1);
                                }
                            }
                            else
                            {
                                // Without fade, the same palette gives scolor 0.05. Value 30 picks
                                // colour 1, and value 100 gives 5, which is limited to the last
                                // colour, 4.
                                var cmapindex = (int)(scolor * (codel - CModel.minI));
                                cmapindex = Geometry.limit(cmapindex, 0, colors.Length - 1);
                                dia2 = new EVector3D(colors[cmapindex]);
                            }

                            dia2 = applyLightFunc(dia2, angleMap[(dbMapSize * y) + x]);
                            textureVal = dia2.GetColor() | alp;
                        }
                    }
                    // Texels without geometry or without an intensity stay 0, which is fully
                    // transparent.
                    textureData[cnt++] = textureVal;
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, or a new empty list for an unknown database.
        /// </summary>
        public List<int> getHeadInfo(int dbhash)
        {
            if (HeadNumber.ContainsKey(dbhash))
            {
                return HeadNumber[dbhash];
            }
            return new List<int>();
        }

        /// <summary>
        /// Returns one intensity for texel (x, y) of maps laid out in triples, or int.MinValue when
        /// nothing is accepted or any exception occurs. Each triple selected by head number goes
        /// through currentFilter, and accepted values are gathered as (intensity, angle, range)
        /// vectors for currentRangeFilter. With fillvoid set and nothing accepted, the four direct
        /// neighbours in every selected triple are tried instead.
        /// </summary>
        public int getIntensityValue(int x, int y, int mapsize, List<int[]> maps, bool fillvoid, List<int> headInfo = null)
        {
            try
            {
                if (maps == null)
                    return int.MinValue;

                var v = x + (y * mapsize);        // position

                var val = 0;
                var cnt = 0;
                var k = 0;

                var resVal = new List<EVector3D>();

                /////////////////////Head Number
                int HeadN = 0;
                var j = 0;
                while (k < maps.Count)
                {
                    // headInfo[j] belongs to the j-th triple. Once headInfo runs out, later
                    // triples keep the last head number read, or 0 if none was read.
                    if (headInfo != null && headInfo.Count > j)
                    {
                        HeadN = headInfo[j];
                        ++j;
                    }
                    if (_nHeadNumber != HeadN && (_nHeadNumber != -1))
                    {
                        // Skipping moves k past all three maps of the triple, so the next pass
                        // starts on a triple boundary.
                        k += 3;//not the selected Head
                        continue;
                    }
                    /////////////////////Head Number

                    var i = getNextMapValue(ref k, maps, v);
                    // Each call advances k by one, so the three calls consume one triple even when
                    // maps are missing or too short.
                    var a = getNextMapValue(ref k, maps, v);
                    var r = getNextMapValue(ref k, maps, v);

                    var intenisty = currentFilter.getIntensity(i, a, r, HeadN);

                    if (intenisty != int.MinValue)
                    {
                        resVal.Add(new EVector3D(intenisty, a, r));
                        val += intenisty;
                        cnt++;
                    }
                }

                if (cnt == 0)
                {
                    if (!fillvoid)
                        return int.MinValue;

                    // The neighbour pass restarts head numbering so that it pairs heads with
                    // triples exactly as the first pass did.
                    HeadN = 0;
                    j = 0;
                    for (int q = 0; q < maps.Count; q += 3)
                    {
                        if (headInfo != null && headInfo.Count > j)
                        {
                            HeadN = headInfo[j];
                            ++j;
                        }
                        if (_nHeadNumber != HeadN && (_nHeadNumber != -1))
                        {
                            continue;//not the selected Head;
                        }
                        // Neighbours are tried right, below, left and above. getMapValue returns
                        // int.MinValue off the edge, for example x - 1 at x = 0.
                        var i = getMapValue(maps[q], mapsize, x + 1, y);
                        var a = getMapValue(maps[q + 1], mapsize, x + 1, y);
                        var r = getMapValue(maps[q + 2], mapsize, x + 1, y);

                        var intenisty = currentFilter.getIntensity(i, a, r, HeadN);
                        if (intenisty != int.MinValue)
                        {
                            resVal.Add(new EVector3D(intenisty, a, r));
                            val += intenisty;
                            cnt++;
                        }

                        i = getMapValue(maps[q], mapsize, x, y + 1);
                        a = getMapValue(maps[q + 1], mapsize, x, y + 1);
                        r = getMapValue(maps[q + 2], mapsize, x, y + 1);

                        intenisty = currentFilter.getIntensity(i, a, r, HeadN);

                        if (intenisty != int.MinValue)
                        {
                            resVal.Add(new EVector3D(intenisty, a, r));
                            val += intenisty;
                            cnt++;
                        }

                        i = getMapValue(maps[q], mapsize, x - 1, y);
                        a = getMapValue(maps[q + 1], mapsize, x - 1, y);
                        r = getMapValue(maps[q + 2], mapsize, x - 1, y);
                        intenisty = currentFilter.getIntensity(i, a, r, HeadN);
                        if (intenisty != int.MinValue)
                        {
                            resVal.Add(new EVector3D(intenisty, a, r));
                            val += intenisty;
                            cnt++;
                        }

                        i = getMapValue(maps[q], mapsize, x, y - 1);
                        a = getMapValue(maps[q + 1], mapsize, x, y - 1);
                        r = getMapValue(maps[q + 2], mapsize, x, y - 1);
                        intenisty = currentFilter.getIntensity(i, a, r, HeadN);
                        if (intenisty != int.MinValue)
                        {
                            resVal.Add(new EVector3D(intenisty, a, r));
                            val += intenisty;
                            cnt++;
                        }
                    }

                    if (cnt == 0)
                        return int.MinValue;
                }

                // Only reached with at least one collected value, so the weighting filters never
                // get an empty list from here.
                return currentRangeFilter.getWeightedvalue(resVal);
            }
            catch
            {
            }
            return int.MinValue;
        }

        /// <summary>
        ///     gets the value of a position in a image map, returns int.MinValue if pixel is out of bounds etc.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="mapsize"></param>
        /// <param name="x">x-position, within range [0, mapSize-1]</param>
        /// <param name="y">x-position, within range [0, mapSize-1]</param>
        /// <returns></returns>
        private int getMapValue(int[] map, int mapsize, int x, int y)
        {
            if (map == null || x < 0 || x >= mapsize || y < 0 || y >= mapsize)
                return int.MinValue;

            var pos = x + (y * mapsize);
            var retVal = map[pos];

            return retVal;
        }

        /// <summary>
        /// Reads map k at flat position cnt and always advances k by one. A missing map, k past the
        /// end, or cnt past the map's length gives int.MinValue.
        /// </summary>
        private int getNextMapValue(ref int k, List<int[]> maps, int cnt)
        {
            var idx = k++;
            if (idx < maps.Count)
            {
                var map = maps[idx];
                if (map != null)
                {
                    if (cnt < map.Length)
                    {
                        return map[cnt];
                    }
                }
            }
            return int.MinValue;
        }

        public void resetLiveHistogram()
        {
            // Clearing the key list lets every tile add to the histogram again on its next draw.
            resultingIntensityHistogram.resetAll();
            liveStatMaps = new List<long>();
        }
    }

    /// <summary>
    /// Accumulates the average intensity per value bin between min and max. There are 300 bins,
    /// each cellSize wide, filled by add and read by getvalue and getSeries.
    /// </summary>
    public class GainArray
    {
        /// <summary>
        /// The constructor fills it with four points at min, one third, two thirds and max, each
        /// with gain 1. getSeries builds its own list and does not read this one.
        /// </summary>
        public List<EVector2D> gainSeries = new List<EVector2D>();
        public int min;
        public int max;
        private int[] asum, anum;

        private int[] avg;///////avgvalues;
        public int cellSize;

        public GainArray(int min, int max)
        {
            this.min = min;
            this.max = max;
            var numberofdivisons = 3;

            for (var d = 0; d <= numberofdivisons; d++)
            {
                var mins = min + d*(max - min)/numberofdivisons;
                gainSeries.Add(new EVector2D(mins, 1));
            }

        cellSize = 1;
        var numberof = 300;
        // Integer ceiling of (max - min) / 300, at least 1. For example, min 0 and max 1000 give
        // 1299 / 300 = 4.
        cellSize = (max - min + numberof - 1)/numberof;
        if (cellSize < 1)
            cellSize = 1;
        asum = new int[numberof];
        anum = new int[numberof];
        avg = null;
        }

        public void add(int val, int intensity)
        {
            // Integer division truncates toward zero, so values up to cellSize - 1 below min still
            // land in bin 0. Values past the last bin are dropped.
            var index = (val - min)/cellSize; //convert to index
            if (index < 0)
                return;

            if (index >= anum.Length)
                return;

            anum[index]++;
            asum[index] += intensity;
        }

        public int getvalue(int range)
        {
            // Averages are computed once, on the first call, and kept; add calls made after that
            // do not change what this returns.
            if (avg == null)
            {
                avg = new int[asum.Length];

                for (var i = 0; i < asum.Length; i++)
                {
                    if (anum[i] != 0)
                        avg[i] = asum[i]/anum[i];
                }
            }

            var index = (range - min)/cellSize; //convert to index
            if (index < 0)
                return 0;

            if (index >= anum.Length)
                return 0;

            if (anum[index] == 0)
                return 0;
            return avg[index];
        }

        public List<EVector2D> getSeries(double scalex, double scaley)
        {
            var gainSeries = new List<EVector2D>(anum.Length);

            for (var i = 0; i < anum.Length; i++)
            {
                if (anum[i] > 0)
                {
                    // Bin positions are spread over min to max in 300 even steps, independent of
                    // cellSize.
                    var range = min + (i*(max - min))/anum.Length;
                    var gain = asum[i]/anum[i];
                    gainSeries.Add(new EVector2D(scalex*range, scaley*gain));
                }
            }
            return gainSeries;
        }

        public int getSize()
        {
            return anum.Length;
        }
    }

    /// <summary>
    /// Reduces samples holding (intensity, angle, range) in x, y and z to one intensity. ToString
    /// gives each filter's label.
    /// </summary>
    public abstract class RangeAngleFilter
    {
        public abstract int getWeightedvalue(List<EVector3D> vals);
    }

    public class SelectClosest : RangeAngleFilter
    {
        #region Methods

        /// <summary>
        /// Picks the intensity (x) of the sample with the smallest range (z); on ties, the first
        /// one wins.
        /// </summary>
        public override int getWeightedvalue(List<EVector3D> vals)
        {
            // The start value also means that an empty list, or all z at or above int.MaxValue,
            // returns 0.
            double min = int.MaxValue;
            var ret = 0;

            for (var i = 0; i < vals.Count; i++)
            {
                if (vals[i].z < min)
                {
                    min = vals[i].z;
                    ret = (int) vals[i].x;
                }
            }
            return ret;
        }

        #endregion

        public override string ToString()
        {
            return "Smallest range";
        }
    }

    public class SelectClosestAngle : RangeAngleFilter
    {
        #region Methods

        /// <summary>
        /// Picks the intensity of the sample with the smallest absolute angle (y). On ties the
        /// first one wins, and an empty list gives 0.
        /// </summary>
        public override int getWeightedvalue(List<EVector3D> vals)
        {
            double min = int.MaxValue;
            var ret = 0;

            for (var i = 0; i < vals.Count; i++)
            {
                if (Math.Abs(vals[i].y) < min)
                {
                    min = Math.Abs(vals[i].y);
                    ret = (int) vals[i].x;
                }
            }
            return ret;
        }

        #endregion

        public override string ToString()
        {
            return "Smallest angle";
        }
    }

    public class UseAverage : RangeAngleFilter
    {
        #region Methods

        public override int getWeightedvalue(List<EVector3D> vals)
        {
            var cnt = 0;
            double retVal = 0;
            for (var i = 0; i < vals.Count; i++)
            {
                retVal += vals[i].x;
                cnt++;
            }

            // The cast applies before the division, so the sum is truncated and then divided as
            // integers: 10 and 11 give 21 / 2 = 10. An empty list would throw on integer division
            // by zero, but getIntensityValue never passes one.
            return ((int) (retVal)/cnt);
        }

        #endregion

        public override string ToString()
        {
            return "Average";
        }
    }

    public class MinimumWeight : RangeAngleFilter
    {
        #region Methods

        /// <summary>
        /// Smallest intensity (x) among the samples.
        /// </summary>
        public override int getWeightedvalue(List<EVector3D> vals)
        {
            double retVal = double.MaxValue;
            for (var i = 0; i < vals.Count; i++)
            {
                if (vals[i].x < retVal)
                    retVal = vals[i].x;
            }
            return (int) retVal;
        }

        #endregion

        public override string ToString()
        {
            return "Minimum";
        }
    }

    public class MaximumWeight : RangeAngleFilter
    {
        #region Methods

        /// <summary>
        /// Largest intensity (x) among the samples.
        /// </summary>
        public override int getWeightedvalue(List<EVector3D> vals)
        {
            double retVal = double.MinValue;
            for (var i = 0; i < vals.Count; i++)
            {
                if (vals[i].x > retVal)
                    retVal = vals[i].x;
            }
            return (int) retVal;
        }

        #endregion

        public override string ToString()
        {
            return "Maximum";
        }
    }
}
