/*
 * Builds integer raster tiles of per-cell statistics from survey points, and builds parent tiles
 * by merging four child tiles, with Int32.MinValue marking a cell with no data. MapIndexer holds a
 * tile's flat row-major map array and its mapInfo sizes, and turns map filenames into concrete
 * indexers via GetIndexer. getIndexers calls GetIndexer once per displayer filename and sorts the
 * result. Each subclass fills map from points (CreateMapFromPoints) or from four child tiles
 * through SimpleDownscale and one of the quadrant downscalers. TvgMap separately accumulates
 * backscatter averages on an angle/range grid, corrects values against them and round-trips them
 * through a base64 record format, and TvgMapQuickTest runs self-checks on it.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Maps.Indexers
{
    /// <summary>
    /// Base for one kind of tile map. map must be allocated, for example by loadData, before
    /// CreateMapFromPoints runs, because the subclasses size their work arrays from map.Length and
    /// write into it.
    /// </summary>
    public abstract class MapIndexer
    {
        /// <summary>
        /// Tile geometry: mapsize is the row length of map, and mapsize2 is the quadrant size used
        /// when four children are merged into this tile.
        /// </summary>
        protected mapInfo m_mapInfo;
        /// <summary>
        /// Flat row-major cell values: index = x + y * mapsize. Int32.MinValue means no data.
        /// </summary>
        public int[] map;

        public abstract String GetMapFilename();        
        /// <summary>
        /// Overwrites map from the points of one tile; mapIndexerData.indexes[i] gives the cell of
        /// depths[i] for the first count entries.
        /// </summary>
        public abstract void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator);        
        public abstract void CreateMapFromChildren(MapCreateNode[] children);
        /// <summary>
        /// Returns a new indexer of the same kind that holds only the given mapInfo and no map
        /// data.
        /// </summary>
        public abstract MapIndexer clone(mapInfo m_mapInfo); 

        public MapIndexer(mapInfo mi)
        {
            m_mapInfo = mi;
        }

        /// <summary>
        /// Matches mapfn against each fixed filename in turn and returns a new indexer for the
        /// first match. BackscatterEqualizedIndexer also gets a filter from db. A null name returns
        /// null, and a name that matches nothing returns null.
        /// </summary>
        private static MapIndexer GetIndexer(string mapfn, mapInfo mi, NaviModelBaseDB db = null)
        {
            if (mapfn == null)
                return null;

            if (mapfn == CountIndexer.s_MapFileName())
                return new CountIndexer(mi);
            if (mapfn == RejectedCountIndexer.s_MapFileName())
                return new RejectedCountIndexer(mi);
            if (mapfn == DeletedCountIndexer.s_MapFileName())
                return new DeletedCountIndexer(mi);
            if (mapfn == BackscatterIndexer.s_MapFileName())
                return new BackscatterIndexer(mi);
            if (mapfn == BackscatterEqualizedIndexer.s_MapFileName())
                return new BackscatterEqualizedIndexer(mi, BackscatterFilterFactory.getFilter(db));
            if (mapfn == QualityIndexer.s_MapFileName())
                return new QualityIndexer(mi);
            if (mapfn == FileCountIndexer.s_MapFileName())
                return new FileCountIndexer(mi);
            if (mapfn == AverageIndexer.s_MapFileName())
                return new AverageIndexer(mi);
            if (mapfn == MinIndexer.s_MapFileName())
                return new MinIndexer(mi);
            if (mapfn == MaxIndexer.s_MapFileName())
                return new MaxIndexer(mi);
            if (mapfn == MedianIndexer.s_MapFileName())
                return new MedianIndexer(mi);
            if (mapfn == VarianceIndexer.s_MapFileName())
                return new VarianceIndexer(mi);
            if (mapfn == StdIndexer.s_MapFileName())
                return new StdIndexer(mi);            
            if (mapfn == LatestIndexer.s_MapFileName())
                return new LatestIndexer(mi);

            //Check att
            var attI = AttributeIndexer.tryGetAttributeIndexer(mapfn, db);
            // Names that match no fixed filename are tried as an attribute map and then as an
            // equation map, and the first non-null result wins.
            if (attI != null)
                return attI;            
            //Check equation
            var eqI = EquationIndexer.tryGetEquationIndexer(mapfn, db);
            if (eqI != null)
                return eqI;

            return null;
        }

        /// <summary>
        /// Builds one indexer for each displayer filename that GetIndexer recognises. Unrecognised
        /// names are dropped, and a repeated name yields a repeated indexer.
        /// </summary>
        public static List<MapIndexer> getIndexers(NaviModelBaseDB db)
        {
            var mapfilenames = new List<String>();

            var displayers = GeometryMapDisplayer.getDisplayers(db);
            foreach (var display in displayers)
            {
                mapfilenames.Add(display.GetMapFilename());                
            }

            var indexers = new List<MapIndexer>();

            foreach (var mapfn in mapfilenames)
            {
                var i = GetIndexer(mapfn, db.m_mapInfo, db);
                if (i != null)
                    indexers.Add(i);
            }

            // Sorts with dd, which moves CountIndexer entries to the front and EquationIndexer
            // entries to the end. List.Sort is not stable, so the other indexers keep no defined
            // order among themselves.
            indexers.Sort(dd);

            return indexers;
        }

        /// <summary>
        /// Comparer for Sort. A CountIndexer on either side decides the result first, then an
        /// EquationIndexer; any other pair counts as equal.
        /// </summary>
        private static int dd(MapIndexer x, MapIndexer y)
        {
            if (x is CountIndexer)
                return -1;
            if (y is CountIndexer)
                return 1;            

            if (x is EquationIndexer)
                return 1;
            if (y is EquationIndexer)
                return -1;
            return 0;

        }
        /// <summary>
        /// Loads this tile's stored map, addressed by the creator's tile x, y and level plus the
        /// file id for this indexer's filename, and replaces map with the result.
        /// </summary>
        public virtual void loadData(MapCreateNode creator)
        {
            DTMTileInfo tile_meta_info = new DTMTileInfo { tX= creator.tx, tY=creator.ty, level = creator.tz, mapID = creator.mci.getFileID(GetMapFilename()) };
            map = creator.mci.loadMap(tile_meta_info);
        }

        /// <summary>
        /// Counts points per cell from the first count entries of idx. The result has map.Length
        /// entries, so map must already be allocated. For example, idx {3,3,7} with count 3 gives 2
        /// at cell 3 and 1 at cell 7.
        /// </summary>
        protected int[] calculateCountMap(int[] idx, int count)
        {
            int[] pmap = new int[map.Length];

            for (int i = 0; i < count; i++)
            {
                var cellIdx = idx[i];
                pmap[cellIdx]++;
            }
            return pmap;
        }

        /// <summary>
        /// Fills one quadrant of dst, starting at offset, from a full child tile src. A null src
        /// leaves no-data values in that quadrant.
        /// </summary>
        public delegate void SimpleDownscaler(int[] dst, int offset, int[] src);

        /// <summary>
        /// Builds this tile from four children: child 0 fills the quadrant at offset 0, child 1 the
        /// one shifted by mapsize2 columns, child 2 the one shifted by mapsize2 rows, and child 3
        /// both. With mapsize 4 and mapsize2 2, the offsets are 0, 2, 8 and 10. It does nothing
        /// when scale, map, m_mapInfo or children is null.
        /// </summary>
        public void SimpleDownscale(SimpleDownscaler scale, MapCreateNode[] children, string mapname)
        {
            if (scale == null)
                return;
            if (map == null || m_mapInfo == null)
                return;

            if (children == null)
                return;


            scale(map, 0, children[0].getIndexer(mapname).map);
            scale(map, m_mapInfo.mapsize2, children[1].getIndexer(mapname).map);
            scale(map, m_mapInfo.mapsize2 * m_mapInfo.mapsize, children[2].getIndexer(mapname).map);
            scale(map, m_mapInfo.mapsize2 * m_mapInfo.mapsize + m_mapInfo.mapsize2, children[3].getIndexer(mapname).map);
        }

        /// <summary>
        /// Writes, for each output cell, the sum of the four source cells at srcPos plus
        /// downscale_idx, skipping no-data cells. A total of 0 is stored as no data, so a block
        /// whose values sum to zero also reads as empty.
        /// </summary>
        public void mapDownscaleSum(int[] dst, int offset, int[] src)
        {            
            int srcPos = 0;
            for (int y = 0; y < m_mapInfo.mapsize2; y++)
            {
                for (int x = 0; x < m_mapInfo.mapsize2; x++)
                {
                    var count = 0;
                    if (src != null)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (src[srcPos + m_mapInfo.downscale_idx[i]] != Int32.MinValue)
                            {
                                count += src[srcPos + m_mapInfo.downscale_idx[i]];
                            }
                        }
                    }
                    if (count == 0)
                        count = Int32.MinValue;
                    dst[offset++] = count;
                    // srcPos moves two source columns per output cell, and after each row it jumps
                    // a further mapsize to skip the second source row. offset jumps mapsize2 to
                    // skip the other quadrant's half of the parent row. These strides only line up
                    // when mapsize is twice mapsize2.
                    srcPos += 2;
                }
                offset += m_mapInfo.mapsize2;
                srcPos += m_mapInfo.mapsize;
            }
        }

        /// <summary>
        /// Static form of the average downscale. Bit 0 of childindex selects the right half and bit
        /// 1 selects the lower half, so childindex 3 lands at mapsize2 * mapsize + mapsize2.
        /// </summary>
        public static void copyTileToParentQuad(int[] dst, int[] src, int childindex, mapInfo mi)
        {
            int offset = 0;
            if ((childindex & 1) != 0)
                offset += mi.mapsize2;
            if ((childindex & 2) != 0)
                offset += mi.mapsize2 * mi.mapsize;

            patchAvg(dst, offset, src, mi);
        }

        public void mapDownscaleAvg(int[] dst, int offset, int[] src)
        {
            patchAvg(dst, offset, src, m_mapInfo);
        }

        /// <summary>
        /// Averages the non-empty cells among the four sources of each output cell. The long sum
        /// avoids int overflow, and the division truncates toward zero: 3 and 4 give 3, while -3
        /// and -4 give -3. A block with no data gives Int32.MinValue.
        /// </summary>
        private static void patchAvg(int[] dst, int offset, int[] src, mapInfo m_mapInfo)
        {
            int srcPos = 0;
            for (int y = 0; y < m_mapInfo.mapsize2; y++)
            {
                for (int x = 0; x < m_mapInfo.mapsize2; x++)
                {
                    long sum = 0;
                    long count = 0;
                    if (src != null)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            var spos =srcPos + m_mapInfo.downscale_idx[i];
                            var v = src[spos];                            
                            if (v != Int32.MinValue)
                            {
                                sum += v;
                                count++;
                            }
                        }
                    }
                    if (count == 0)
                        dst[offset] = Int32.MinValue;
                    else
                        dst[offset] = (int)(sum / count);

                    offset++;
                    srcPos += 2;
                }
                offset += m_mapInfo.mapsize2;
                srcPos += m_mapInfo.mapsize;
            }
        }

        /// <summary>
        /// Takes the largest of the four source cells. Int32.MinValue is the smallest int, so
        /// no-data cells never win, and an all-empty block stays no data without a separate check.
        /// </summary>
        public void mapDownscaleMax(int[] dst, int offset, int[] src)
        {
            int y, x;

            int srcPos = 0;
            for (y = 0; y < m_mapInfo.mapsize2; y++)
            {
                for (x = 0; x < m_mapInfo.mapsize2; x++)
                {
                    int max = Int32.MinValue;
                    if (src != null)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            int v = src[srcPos + m_mapInfo.downscale_idx[i]];
                            if (v > max)
                                max = v;
                        }
                    }

                    dst[offset++] = max;
                    srcPos += 2;
                }
                offset += m_mapInfo.mapsize2;
                srcPos += m_mapInfo.mapsize;
            }
        }

        /// <summary>
        /// Takes the smallest non-empty source cell, starting from Int32.MaxValue as the "none
        /// seen" marker. A block with no data, or one whose only value is Int32.MaxValue, is
        /// written as Int32.MinValue.
        /// </summary>
        public void mapDownscaleMin(int[] dst, int offset, int[] src)
        {
            int srcPos = 0;
            for (int y = 0; y < m_mapInfo.mapsize2; y++)
            {
                for (int x = 0; x < m_mapInfo.mapsize2; x++)
                {
                    int min = Int32.MaxValue;
                    if (src != null)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            int v = src[srcPos + m_mapInfo.downscale_idx[i]];
                            if (v != Int32.MinValue && v < min)
                                min = v;
                        }
                    }

                    if (min != Int32.MaxValue)
                        dst[offset] = min;
                    else
                        dst[offset] = Int32.MinValue;
                    offset++;
                    srcPos += 2;
                }
                offset += m_mapInfo.mapsize2;
                srcPos += m_mapInfo.mapsize;
            }
        }
              

    }

    //#Implementation
    public class MaxIndexer : MapIndexer
    {
        /// <summary>
        /// Cell value is the largest depth of its points; parents take the largest child value.
        /// </summary>
        public MaxIndexer(mapInfo mi) : base(mi)
        {
        }

        public static String s_MapFileName() { return "max.map"; }
        public override string GetMapFilename() { return MaxIndexer.s_MapFileName(); }
        
        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {            
            for (int i = 0; i < map.Length; i++)
                map[i] = int.MinValue;

            for (int i = 0; i < mapIndexerData.count; i++)
            {
                var cellIdx = mapIndexerData.indexes[i];
                var d = mapIndexerData.depths[i];
                // The first point in a cell is always stored, because the cell still holds the
                // MinValue reset. For depths 5, -2 and 9, the cell ends at 9.
                if (map[cellIdx] == int.MinValue || d > map[cellIdx])
                {
                    map[cellIdx] = d;
                }
            }
        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleMax, children, GetMapFilename());
        }

        public override MapIndexer clone(mapInfo m)
        {
            return new MaxIndexer(m);
        }
    }

    /// <summary>
    /// Cell value is the median depth, but parents are built by averaging child medians rather than
    /// by a median of all points.
    /// </summary>
    public class MedianIndexer : MapIndexer
    {
        public MedianIndexer(mapInfo mi) : base(mi)
        {
        }

        public static String s_MapFileName() { return "median.map"; }
        public override string GetMapFilename() { return MedianIndexer.s_MapFileName(); }
        
        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {            
            // One list per cell, created only when the cell gets a point, so a null list means the
            // cell is empty.
            var lists = new List<int>[map.Length];
            for (int i = 0; i < mapIndexerData.count; i++)
            {
                var cellIdx = mapIndexerData.indexes[i];
                if (lists[cellIdx] == null)
                    lists[cellIdx] = new List<int>();
                lists[cellIdx].Add(mapIndexerData.depths[i]);
            }

            for (int i = 0; i < map.Length; i++)
            {
                if (lists[i] != null)
                {
                    lists[i].Sort();
                    // An odd count takes the middle element. An even count takes the integer mean
                    // of the two middle elements: {2,4,7} gives 4, and {2,4,7,9} gives (4+7)/2 =
                    // 5.
                    if (((lists[i].Count) & 1) == 1)
                        map[i] = lists[i][(lists[i].Count - 1) / 2];
                    else
                        map[i] = (lists[i][lists[i].Count / 2] + lists[i][lists[i].Count / 2 - 1]) / 2;
                }
                else
                {
                    map[i] = int.MinValue;
                }
            }
        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleAvg, children, GetMapFilename());
        }
        public override MapIndexer clone(mapInfo m)
        {
            return new MedianIndexer(m);
        }
 
    }

    /// <summary>
    /// Mirror of MaxIndexer that keeps the smallest depth per cell and uses the min downscaler for
    /// parents.
    /// </summary>
    public class MinIndexer : MapIndexer
    {
        public MinIndexer(mapInfo mi) : base(mi)
        {
        }

        public static String s_MapFileName() { return "min.map"; }
        public override string GetMapFilename() { return MinIndexer.s_MapFileName(); }
        
        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {            
            for (int i = 0; i < map.Length; i++)
                map[i] = int.MinValue;

            for (int i = 0; i < mapIndexerData.count; i++)
            {
                var cellIdx = mapIndexerData.indexes[i];
                var d = mapIndexerData.depths[i];
                if (map[cellIdx] == int.MinValue || d < map[cellIdx])
                {
                    map[cellIdx] = d;
                }
            }
        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleMin, children, GetMapFilename());
        }
        public override MapIndexer clone(mapInfo m)
        {
            return new MinIndexer(m);
        }
    }
    
    /// <summary>
    /// Cell value is the mean quality of the accepted points that carry a quality, times 1000 and
    /// truncated. Qualities 0.5 and 0.8 give 650.
    /// </summary>
    public class QualityIndexer : MapIndexer
    {
        public QualityIndexer(mapInfo mi) : base(mi)
        {
        }

        public static String s_MapFileName() { return "Quality.map"; }
        public override string GetMapFilename() { return QualityIndexer.s_MapFileName(); }
        
        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {            
            var countmap = new int[map.Length];
            var rejectmap = new double[map.Length];

            foreach (var p in mapIndexerData.points)
            {
                if (p.IsRejected)
                {
                    continue;
                }
                if (!p.hasquality)
                {
                    continue;
                }
                
                // The cell is found from the point's easting and northing relative to the tile
                // origin, divided by cellSize, rather than from mapIndexerData.indexes.
                int x = (int)((p.E_cm_asInteger - creator.e_cm) / creator.mci.cellSize);
                int y = (int)((p.N_cm_asInteger - creator.n_cm) / creator.mci.cellSize);
                int mapidx = x + y * m_mapInfo.mapsize;
                countmap[mapidx]++;
                rejectmap[mapidx] +=  p.quality;                
            }
            for (int i = 0; i < map.Length; i++)
            {
                if (countmap[i] == 0)
                {
                    map[i] = Int32.MinValue;
                }
                else
                {
                    map[i] = (int)((1000 * rejectmap[i]) / countmap[i]);
                }
            }

        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleAvg, children, GetMapFilename());
        }
        public override MapIndexer clone(mapInfo m)
        {
            return new QualityIndexer(m);
        }
    }

    /// <summary>
    /// Cell value is the number of rejected points. A cell that has points but none rejected holds
    /// 0, while a cell with no points keeps Int32.MinValue. Parents take the largest child count.
    /// </summary>
    public class RejectedCountIndexer : MapIndexer
    {
        public RejectedCountIndexer(mapInfo mi) : base(mi)
        {
        }

        public static String s_MapFileName() { return "Rejected count.map"; }
        public override string GetMapFilename() { return RejectedCountIndexer.s_MapFileName(); }

        public override void loadData(MapCreateNode creator)
        {
            base.loadData(creator);
        }
        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            for (int i = 0; i < map.Length; i++)
                map[i] = int.MinValue;
            
            foreach (var p in mapIndexerData.points)
            {
                int x = (int)((p.E_cm_asInteger - creator.e_cm) / creator.mci.cellSize);
                int y = (int)((p.N_cm_asInteger - creator.n_cm) / creator.mci.cellSize);
                int mapidx = x + y * m_mapInfo.mapsize;
                // Any point, accepted or not, turns the cell from no data into a count that starts
                // at 0.
                if (map[mapidx] == Int32.MinValue)
                    map[mapidx] = 0;
                if (p.IsRejected)
                {
                    map[mapidx]++;
                }
            }
          
        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleMax, children, GetMapFilename());
        }
        public override MapIndexer clone(mapInfo m)
        {
            return new RejectedCountIndexer(m);
        }
    }

    /// <summary>
    /// Cell value is the population standard deviation of depths, times 10 and rounded. Depths 3
    /// and 4 give a mean of 3.5 and squared deviations of 0.25 each; the deviations sum to 0.5,
    /// 0.5/2 is 0.25, its root is 0.5, and the stored value is 5.
    /// </summary>
    public class StdIndexer : MapIndexer
    {
        public StdIndexer(mapInfo mi) : base(mi)
        {
        }

        public static String s_MapFileName() { return "std.map"; }
        public override string GetMapFilename() { return StdIndexer.s_MapFileName(); }
        
        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            var countmap = calculateCountMap(mapIndexerData.indexes, mapIndexerData.count);            
            var summap = new long[map.Length];
            var stdmap = new double[map.Length];

            for (int i = 0; i < mapIndexerData.count; i++)
            {
                var cellIdx = mapIndexerData.indexes[i];
                var d = mapIndexerData.depths[i];
                summap[cellIdx] += d;
            }

            // Second pass over the points: the mean can only be known after the first pass has
            // summed every point of the cell.
            for (int i = 0; i < mapIndexerData.count; i++)
            {
                var cellIdx = mapIndexerData.indexes[i];
                var d = mapIndexerData.depths[i];
                // The sum is cast to double before dividing, so the mean keeps its fraction. Sum
                // 7 over 2 points gives an average of 3.5.
                double avg = (double)summap[cellIdx] / countmap[cellIdx];
                stdmap[cellIdx] += Math.Pow(d - avg, 2);
            }

            for (int i = 0; i < map.Length; i++)
            {
                if (countmap[i] > 0)
                {
                    var v = Math.Sqrt(stdmap[i] / countmap[i]);
                    var vi = (int)Math.Round(10 * v);                    
                    map[i] = vi;
                }
                else
                {
                    map[i] = int.MinValue;
                }
            }

        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleAvg, children, GetMapFilename());
        }
        public override MapIndexer clone(mapInfo m)
        {
            return new StdIndexer(m);
        }
    }
    /// <summary>
    /// Running backscatter averages on a grid whose column is angle divided by cellwidth_deg and
    /// whose row is the ring that ranger gives for range_sec times 1500.
    /// </summary>
    public class TvgMap
    {
        /// <summary>
        /// True when the ring map reports bounds, which the code takes to mean at least one cell
        /// exists.
        /// </summary>
        public bool hasdata { get { Int32 l, r, b, t; return angle_range_map.getBounds(out l, out r, out b, out t); } }

        /// <summary>
        /// Accumulator for one grid cell. avg divides sum by num in double arithmetic.
        /// </summary>
        private class MapCell
        {
            public Int32 num;
            public Double sum;
            public Double avg => (sum / num);

            internal void add(float backscatter)
            {
                num++;
                sum += backscatter;
            }

            internal void add(MapCell c)
            {
                num += c.num;
                sum += c.sum;
            }
        }
        /// <summary>
        /// Converts the scaled range to a ring row and back. The ring height is set by the
        /// constructor.
        /// </summary>
        private IRingFinder ranger;
        private QuadMap<MapCell> angle_range_map = new QuadMap<MapCell>(null);

        public Double cellwidth_deg = 0.5;



        /// <summary>
        /// Default grid: cells 0.5 degrees wide and a ring finder built with 0.15. fromString also
        /// uses this constructor, so a restored map always gets these settings.
        /// </summary>
        public TvgMap()
        {
            ranger = new LinearRingFinder(0.15);           
        }

        public TvgMap(double cellwidth_deg, double cellheight_m)
        {
            this.cellwidth_deg = cellwidth_deg;
            ranger = new LinearRingFinder(cellheight_m);
        }

        /// <summary>
        /// Adds one sample to the cell nearest its angle and range, creating the cell on first use.
        /// </summary>
        public void add(float angle_deg, float range_sec, float backscatter)
        {
            Int32 x, y;
            ar2xy(angle_deg, range_sec, out x, out y);

            var map_value = angle_range_map.getPixel(x, y);
            if (map_value == null)
            {
                map_value = new MapCell();
                angle_range_map.setPixel(x, y, map_value);
            }
            map_value.add(backscatter);              
        }

        /// <summary>
        /// Median of the cell averages. For an even count it takes the upper middle value: averages
        /// 1, 2, 3, 4 give 3. With no cells it returns NaN.
        /// </summary>
        public double getGlobalAvg()
        {
            var l = new List<double>();
            
            angle_range_map.iterateValues((x, y, c) => {
                l.Add(c.avg);
            });
               
            if (l.Count == 0)
                return double.NaN;

            l.Sort();  
            return l[l.Count/2];
        }

        /// <summary>
        /// Adds every cell's num and sum from m into this map, creating the cells it lacks. Since
        /// the totals are added rather than the averages, the merged average is weighted by sample
        /// count. m is only read.
        /// </summary>
        internal void merge(TvgMap m)
        {
            m.angle_range_map.iterateValues((x,y,c) => {
                var c2 = angle_range_map.getPixel(x, y);
                if (c2 == null)
                {
                    c2 = new MapCell();
                    angle_range_map.setPixel(x, y, c2);
                }
                c2.add(c);
            });
        }

        public float getCorrectedValue(DatabaseRecord p)
        {
            return getCorrectedValue(p.angle_deg, p.range_sec, p.backscatter);
        }

        /// <summary>
        /// Divides bs by the average of the nearest cell; a cell average of 36 turns 37 into 37/36.
        /// The value is returned unchanged when the cell is missing (NaN) or its average is 0.
        /// </summary>
        public float getCorrectedValue(float angle_deg, float range_sec, float bs)
        {
            double avg = getAverageAt(angle_deg, range_sec);
            if (avg == 0)
                return bs;
            if (double.IsNaN(avg))
                return bs;
            return (float)(bs / avg);
        }

        public List<EVector3D> getCells()
        {
            var l = new List<EVector3D>();
            angle_range_map.iterateValues((x, y, c) => {
                l.Add(new EVector3D(x, y, c.avg));
            });
            return l;
        }

        /// <summary>
        /// Turns each cell back into a point. range_sec times 1500 goes along -y and is rotated by
        /// the cell angle about (0,0,-1), and z is set to the cell average scaled so that the mean
        /// over all cells becomes 50. With no cells, Average throws InvalidOperationException.
        /// </summary>
        public List<EVector3D> getCellsAsProfile()
        {
            var l = new List<EVector3D>();
            angle_range_map.iterateValues((x, y, c) => {
                l.Add(new EVector3D(x, y, c.avg));
            });
            var avg = l.Select(k => k.z).Average();
            for (int i = 0; i < l.Count; i++)
            {
                int x = (int)l[i].x;
                int y = (int)l[i].y;
                double a = l[i].z;


                double angle_deg;
                double range_sec;

                xy2ar(x, y, out angle_deg, out range_sec);
                

                var p = new EVector3D(0, -range_sec*1500, 0).rotate(angle_deg, new EVector3D(0,0,-1));
                p.Scale(100); // Convert to cm
                p.z = a*50/avg;
                l[i] = p;
            }
            return l;
        }
        public string asString()
        {
            return Format1.asString(angle_range_map);
        }

        /// <summary>
        /// Returns null for null input. Otherwise it returns a map holding the decoded cells with
        /// the default cell width and ring finder, because the string stores only the cells. Input
        /// that is not valid base64 makes Convert.FromBase64String throw.
        /// </summary>
        public static TvgMap fromString(string s)
        {
            if (s == null)
                return null;

            var angle_range_map = Format1.fromString(s);
            if (angle_range_map == null)
                return null;
            return new TvgMap { angle_range_map = angle_range_map };
        }

        #region Coordinate transforming
        /// <summary>
        /// Nearest-cell lookup: both coordinates are rounded to whole cells. The double overload
        /// below keeps the fractions for interpolation.
        /// </summary>
        private void ar2xy(double angle_deg, double range_sec, out Int32 x, out Int32 y)
        {
            x = (Int32)Math.Round((angle_deg / cellwidth_deg));
            y = (Int32)Math.Round(ranger.range2ring(range_sec*1500));
        }

        /// <summary>
        /// Inverse of ar2xy for a cell centre; the ring distance is divided by the same 1500
        /// factor.
        /// </summary>
        private void xy2ar(Int32 x, Int32 y, out double angle_deg, out double range_sec)
        {
            angle_deg = x * cellwidth_deg;
            range_sec = ranger.ring2range_m(y) /1500;
        }
        #endregion
        
        /// <summary>
        /// Bilinear interpolation between the four cells around the point. Missing cells are
        /// dropped and the remaining weights are renormalised by n. With corners 5, 6, 7, 8 at dx =
        /// dy = 0.5, each weight is 0.25 and the result is 6.5.
        /// </summary>
        public double getAverageAtInterpolated(float angle_deg, double range_sec)
        {
            double x, y;
            ar2xy(angle_deg, range_sec, out x, out y);
            Int32 x0 = (Int32)Math.Round(x);
            Int32 y0 = (Int32)Math.Round(y);

            // Round-then-step-back gives the floor: x = 2.7 rounds to 3, which is above 2.7, so x0
            // becomes 2 and dx is 0.7.
            if (x0 > x)
                x0--;
            if (y0 > y)
                y0--; 

            double dx = (x - (double)x0);
            double dy = (y - (double)y0);


            double a00 = getPixel(x0, y0);
            double a10 = getPixel(x0+1, y0);
            double a01 = getPixel(x0, y0+1);
            double a11 = getPixel(x0+1, y0+1);


            bool a00n = double.IsNaN(a00);
            bool a10n = double.IsNaN(a10);
            bool a01n = double.IsNaN(a01);
            bool a11n = double.IsNaN(a11);

            bool xint = x.isInteger();
            bool yint = y.isInteger();

            bool xitv = !xint;
            bool yitv = !yint;


            // When the point lies exactly on one grid line, the pair of cells on the nearer side
            // decides: if both are missing, the result is Int32.MinValue instead of an
            // interpolated value.
            if( yint && xitv)
            {
                if (dx < 0.5 && a00n && a01n)
                    return int.MinValue;
                if (dx > 0.5 && a10n && a11n)
                    return int.MinValue;
            }
            if(xint && yitv)
            {
                if (dy < 0.5 & a00n && a10n)
                    return int.MinValue;
                if (dy > 0.5 & a01n && a11n)
                    return int.MinValue;
            }
            if(xitv && yitv)
            {
                if (dx < 0.5 && dy < 0.5 && a00 == Int32.MinValue)
                    return int.MinValue;
                if (dx > 0.5 && dy < 0.5 && a10 == Int32.MinValue)
                    return int.MinValue;
                if (dx < 0.5 && dy > 0.5 && a01 == Int32.MinValue)
                    return int.MinValue;
                if (dx > 0.5 && dy > 0.5 && a11 == Int32.MinValue)
                    return int.MinValue;
            }
            
            
            double n = 0;
            double v = 0;
            if (!a00n)
            {
                var mul0 = (1- dx ) * (1 - dy );
                n += mul0;
                v += a00 * mul0;
            }
            if (!a10n)
            {
                var mul0 = (dx ) * (1 - dy);
                n += mul0;
                v += a10 * mul0;
            }
            if (!a01n)
            {
                var mul0 = (1 - dx ) * (dy );
                n += mul0;
                v += a01 * mul0;
            }
            if (!a11n)
            {
                var mul0 = (dx ) * (dy);
                n += mul0;
                v += a11 * mul0;
            }
            // All four cells missing leaves no weight, so no data is returned.
            if (n == 0)
                return Int32.MinValue;            
            return v / n;
        }

        private void ar2xy(double angle_deg, double range_sec, out double x, out double y)
        {
            x = (angle_deg / cellwidth_deg);
            y = ranger.range2ring(range_sec*1500);
        }

        /// <summary>
        /// Cell average at integer grid coordinates, or NaN when the cell does not exist, so the
        /// interpolation can tell missing cells apart.
        /// </summary>
        private double getPixel(Int32 aa, Int32 rr)
        {
            var v = angle_range_map.getPixel(aa, rr);
            if (v == null)
                return double.NaN;
            return v.avg;
        }

        /// <summary>
        /// Average of the nearest cell only, or NaN when that cell is missing.
        /// </summary>
        public double getAverageAt(float angle_deg, double range_sec)
        {
            Int32 x, y;
            ar2xy(angle_deg, range_sec, out x, out y);            
            var v  = angle_range_map.getPixel(x, y);
            if (v == null)
                return double.NaN;
            return v.avg;
        }

        /// <summary>
        /// Serialises cells as fixed 20-byte records: x and y as Int32, sum as double and num as
        /// Int32, in QuadMap iteration order, then base64-encodes the whole stream.
        /// </summary>
        private class Format1
        {
            #region Format1
            public static String asString(QuadMap<TvgMap.MapCell> m)
            {
                var mem = new System.IO.MemoryStream();
                var bw = new System.IO.BinaryWriter(mem);
                m.iterateValues((x, y, c) => {
                    write(x, y, c, bw);
                });
                return Convert.ToBase64String(mem.ToArray());
            }

            /// <summary>
            /// Byte-wise equality in which two nulls are equal and a single null is not.
            /// </summary>
            private static bool areSame(byte[] a, byte[] b)
            {
                if (a == null && b == null)
                    return true;
                if (a == null)
                    return false;
                if (b == null)
                    return false;
                if (a.Length != b.Length)
                    return false;
                for (int i = 0; i < a.Length; i++)
                {
                    if (a[i] != b[i])
                        return false;
                }
                return true;
            }

            private static void write(Int32 x, Int32 y, TvgMap.MapCell c, System.IO.BinaryWriter bw)
            {
                bw.Write(x);
                bw.Write(y);
                bw.Write(c.sum);
                bw.Write(c.num);
            }

            public static QuadMap<TvgMap.MapCell> fromString(string s)
            {
                var m = new QuadMap<TvgMap.MapCell>(null);
                var mem = new System.IO.MemoryStream(Convert.FromBase64String(s));
                var br = new System.IO.BinaryReader(mem);

                // Reads records until the stream ends; each record becomes a cell, so a later
                // duplicate x, y replaces the earlier one.
                while (mem.Position < mem.Length)
                {
                    TvgMap.MapCell c = new TvgMap.MapCell();
                    Int32 x = br.ReadInt32();
                    Int32 y = br.ReadInt32();
                    c.sum = br.ReadDouble();
                    c.num = br.ReadInt32();
                    m.setPixel(x, y, c);
                }
                return m;
            }
            #endregion
        }
    }

    /// <summary>
    /// Self-checks that return true only when every expectation holds, combined with &amp;=.
    /// </summary>
    public class TvgMapQuickTest
    {
        public static bool getAverageAtInterpolated()
        {
            bool v = true;

            // A 2 by 2 grid with 1-degree columns and ring height 1. A range of 0.00066666666 s
            // times 1500 is about 1, so the four samples are meant to land on rows 0 and 1.
            var t = new TvgMap(1,1);
            t.add(0,0,5);            
            t.add(1,0,6);
            t.add(0,0.00066666666f,7);            
            t.add(1,0.00066666666f,8);
            v &= checkthat(t, 0, 0, 5);
            v &= checkthat(t, 1, 0, 6);
            v &= checkthat(t, 0, 1, 7);
            v &= checkthat(t, 1, 1, 8);
            //Now check the between
            v &= checkthat(t, 0.5, 0.5, 6.5);
            v &= checkthat(t, 0, 1, 7);
            // Along row 1 the value moves linearly from 7 to 8, so x = 0.2 expects 7.2.
            v &= checkthat(t, 0.2, 1, 7.2);
            v &= checkthat(t, 0.4, 1, 7.4);
            v &= checkthat(t, 0.6, 1, 7.6);
            v &= checkthat(t, 0.8, 1, 7.8);
            v &= checkthat(t, 1, 1, 8);


            v &= checkthat(t, 0,0,5);
            v &= checkthat(t, 0,0.2, 5.4);
            v &= checkthat(t, 0,0.4, 5.8);
            v &= checkthat(t, 0,0.6, 6.2);
            v &= checkthat(t, 0,0.8, 6.6);
            v &= checkthat(t,0,1,7);
            v &= checkthat(t, 1, 0, 6);
            v &= checkthat(t, 1,0.2, 6.4);
            v &= checkthat(t, 1,0.4, 6.8);
            v &= checkthat(t, 1,0.6, 7.2);
            v &= checkthat(t, 1,0.8, 7.6);
            v &= checkthat(t, 1, 1, 8);          


            return v;
        }

        static bool checkthat(TvgMap m, double x, double y, double expected)
        {
            // y is given in ring units and divided by 1500 so that ar2xy's factor brings it back;
            // the match must be within 1e-7.
            var v = m.getAverageAtInterpolated((float)x, (float)(y / 1500));
            var d = Math.Abs(expected - v);
            return d < 0.0000001;
        }

        /// <summary>
        /// Expects the corrected 37 times the cell average 36 to give back 37, and a single cell at
        /// x 20 (10 / 0.5), y 10000, with average 36.
        /// </summary>
        public static bool getCorrectedValue()
        {
            var tt = new TvgMap();
            tt.add(10, 1, 36);
            bool v = true;
            var cv = tt.getCorrectedValue(10, 1, 37)*36;
            var cc = tt.getCells();            
            v &= (cv == 37);
            v &= cc.Count == 1;
            v &= cc[0].x == 20;
            v &= cc[0].y == 10000.0;
            v &= cc[0].z == 36;
            return v;
        }
    }

    /// <summary>
    /// Cell value is the population variance of depths with no scaling, built the same way as in
    /// StdIndexer. Parents are averaged from the children.
    /// </summary>
    public class VarianceIndexer : MapIndexer
    {
        public VarianceIndexer(mapInfo mi) : base(mi)
        {
        }
        public static String s_MapFileName() { return "variance.map"; }

        public override string GetMapFilename() { return VarianceIndexer.s_MapFileName(); }

        public override void CreateMapFromPoints(MapIndexerData mapIndexerData, MapCreateNode creator)
        {
            var countmap = calculateCountMap(mapIndexerData.indexes, mapIndexerData.count);
            var summap = new long[map.Length];
            var stdmap = new double[map.Length];

            for (int i = 0; i < mapIndexerData.count; i++)
            {
                summap[mapIndexerData.indexes[i]] += mapIndexerData.depths[i];
            }

            for (int i = 0; i < mapIndexerData.count; i++)
            {
                // The same fractional mean is used here as in StdIndexer. The result is the
                // population variance, truncated to an int by the cast below.
                stdmap[mapIndexerData.indexes[i]] += Math.Pow(((double)summap[mapIndexerData.indexes[i]] / countmap[mapIndexerData.indexes[i]] - mapIndexerData.depths[i]), 2);
            }

            for (int i = 0; i < map.Length; i++)
            {
                if (countmap[i] > 0)
                {
                    // Depths 3 and 4 give 0.5 / 2 = 0.25, which is stored as 0, so spreads below
                    // one unit vanish.
                    map[i] = (int)(stdmap[i] / countmap[i]);
                }
                else
                {
                    map[i] = Int32.MinValue;
                }
            }

        }

        public override void CreateMapFromChildren(MapCreateNode[] children)
        {
            SimpleDownscale(mapDownscaleAvg, children, GetMapFilename());
        }
        public override MapIndexer clone(mapInfo m)
        {
            return new VarianceIndexer(m);
        }
    }

}
