/*
 * Builds the set of surface displayers for a model database and turns a tile's stored integer grid
 * into render meshes. getDisplayers always starts with a flat displayer, adds one displayer per
 * surface name in the database, and then puts Count displayers first. Each displayer looks up its
 * map file ID once and caches it, then uses that ID to load tiles and their Z range. CreateMesh
 * reduces a tile to a primary grid of cell values plus a secondary grid of corner values, one
 * larger on each side, and reads across tile edges through DBMeshInfo.pickPixel. Int32.MinValue
 * marks a missing sample everywhere in this code. TranslateSurfaceName and GeometryModes map
 * between stored map file names and display names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.DTM.Maps.Indexers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Maps
{
    /// <summary>
    /// Base class for one selectable surface. Subclasses supply the stored file name, the display
    /// name and the geometry flag, and may override CreateMesh to change how blocks of pixels are
    /// merged.
    /// </summary>
    public abstract class GeometryMapDisplayer
    {
        /// <summary>
        /// Set by the constructor and used for mapsize in mesh building. getDisplayers passes null
        /// here when it is given a null database.
        /// </summary>
        public mapInfo m_mapInfo;
        public abstract string name();

        public abstract string GetMapFilename();
        public abstract bool isGeometryMap();

        /// <summary>
        /// Int32.MinValue means the ID has not been looked up yet. Any other value, including -1,
        /// is cached by getMapFileID.
        /// </summary>
        protected int mapFileID = Int32.MinValue;

        public GeometryMapDisplayer(mapInfo mi)
        {
            m_mapInfo = mi;
        }

        /// <summary>
        /// Returns the flat displayer first and then one displayer per surface in db. With a null
        /// db, or when db has no surface list, the result holds only the flat displayer.
        /// </summary>
        public static List<GeometryMapDisplayer> getDisplayers(NaviModelBaseDB db)
        {
            mapInfo mi = db?.m_mapInfo;
            List<GeometryMapDisplayer> rList = new List<GeometryMapDisplayer>();
            rList.Add(new GeoMode_Flat(mi));
            List<string> maps = db?.getAllSurfaces();
            if (maps == null) return rList;
            foreach (var s in maps)
            {
                //Check if geomode
                if (GeometryModes.isStockMap(s))
                {
                    //We do this one by one instead of using generic because this will messup subclass ordering
                    if (s == MinIndexer.s_MapFileName()) rList.Add(new GeoMode_MinDisplayer(mi));
                    // The checks are separate ifs rather than else-ifs, so a name equal to several
                    // indexer file names would add several displayers.
                    if (s == MaxIndexer.s_MapFileName()) rList.Add(new GeoMode_MaxDisplayer(mi));
                    if (s == VarianceIndexer.s_MapFileName()) rList.Add(new GeoMode_VarianceDisplayer(mi));
                    if (s == StdIndexer.s_MapFileName()) rList.Add(new GeoMode_StdDisplayer(mi));
                    if (s == LatestIndexer.s_MapFileName()) rList.Add(new GeoMode_LatestDisplayer(mi));
                    if (s == AverageIndexer.s_MapFileName()) rList.Add(new GeoMode_AverageDisplayer(mi));
                    if (s == MedianIndexer.s_MapFileName()) rList.Add(new GeoMode_MedianDisplayer(mi));
                    if (s == CountIndexer.s_MapFileName()) rList.Add(new GeoMode_CountDisplayer(mi));
                    if (s == RejectedCountIndexer.s_MapFileName()) rList.Add(new GeoMode_RejectedCountDisplayer(mi));
                    if (s == DeletedCountIndexer.s_MapFileName()) rList.Add(new GeoMode_DeletedCountDisplayer(mi));
                    if (s == FileCountIndexer.s_MapFileName()) rList.Add(new GeoMode_FileCountDisplayer(mi));
                    if (s == BackscatterIndexer.s_MapFileName()) rList.Add(new GeoMode_BackscatterDisplayer(mi));
                    if (s == BackscatterEqualizedIndexer.s_MapFileName()) rList.Add(new GeoMode_BackscatterEqualizedDisplayer(mi));
                    if (s == QualityIndexer.s_MapFileName()) rList.Add(new GeoMode_QualityDisplayer(mi));
                }
                else 
                {
                    //Custom maps have IDs
                    if (db.getFileID(s, false) != -1)
                    {
                        // db cannot be null in this branch, because a null db leaves maps null and
                        // the method returns before the loop. A surface is added only when its
                        // file ID is not -1.
                        var gm = new GeoMode_DBMapDisplayer(mi,s);
                        rList.Add(gm);
                    }
                }
            }
            // The comparer ranks Count displayers ahead of all others, so Count ends up next to
            // the flat displayer at the front.
            rList.Sort(qq);
            return rList;
        }
        /// <summary>
        /// Comparer for getDisplayers. It returns -1 when x is a Count displayer and 1 when only y
        /// is one. All other pairs compare equal.
        /// </summary>
        static int qq(GeometryMapDisplayer x, GeometryMapDisplayer y)
        {
            if (x is GeoMode_CountDisplayer) return -1;
            if (y is GeoMode_CountDisplayer) return 1;
            return 0;
        }

        /// <summary>
        /// Splits a surface string into a display name and a file name. "reef.map" gives name
        /// "reef" and fn "reef.map"; "reef" gives the same pair. The suffix test is case-sensitive,
        /// so "reef.MAP" becomes fn "reef.MAP.map".
        /// </summary>
        public static void getnames(string s, out string name, out string fn)
        {
            if(s.EndsWith(".map"))
            {
                fn = s;
                name = s.Substring(0, s.Length - 4);
                return;
            }
            fn = s + ".map";
            name = s;
        }


        /// <summary>
        /// Sealed, so list and combo displays always show the subclass's name().
        /// </summary>
        public sealed override string ToString()
        {
            return name();
        }

        /// <summary>
        /// The first call asks db and stores the answer in mapFileID. Later calls return the stored
        /// value and do not use their db argument, so one displayer stays bound to the first
        /// database it was asked about.
        /// </summary>
        public int getMapFileID(NaviModelBaseDB db)
        {
            if (mapFileID != Int32.MinValue) return mapFileID;

            mapFileID = db.getFileID(GetMapFilename(), false);
            return mapFileID;
        }
        
        #region ManageMesh



        //Handles downscaling
        public delegate Int32 downscaleFnc(Int32[] arr,Int32 n);

        /// <summary>
        /// Averages the first cnt entries and skips MinValue. For [10, MinValue, 15] with cnt 3 the
        /// sum is 25 over 2 values, giving 12 after integer division. It returns MinValue when cnt
        /// is 0 or every entry is missing.
        /// </summary>
        public static Int32 averageDownscale(Int32[] arr, Int32 cnt)
        {
            Int32 val = 0;
            Int32 acc = 0;
            for (Int32 i = 0; i < cnt; i++)
            {
                if (arr[i] == Int32.MinValue) continue;
                val = val + arr[i];
                acc++;
            }
            if (acc == 0) return Int32.MinValue;
            return (val / acc);
        }

        /// <summary>
        /// The default mesh merges blocks by average. The Min and Max displayers override this to
        /// pass their own reducer.
        /// </summary>
        public virtual void CreateMesh(DBMeshInfo mesh, int level)
        {
            CreateSimpleMesh(mesh, averageDownscale, level, m_mapInfo);
        }

        /// <summary>
        /// Goes through the mesh and downsamples at the NaN spots with radius 1
        /// this is used if the mesh downsample would run into the problem of mixing different map values
        /// IE: max downsamples might have Nans and min might not
        /// this will fix that, the median and average will be the same as the input.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="radius"></param>
        public void fillSecondary(DBMeshInfo mesh, int radius)
        {
            // Always fills with averageDownscale, whatever reducer the displayer uses for
            // CreateMesh.
            simpleFillSecondary(mesh, averageDownscale, radius);
        }

        /// <summary>
        /// Replaces each missing pixel with fnc applied to the valid samples in a
        /// (2·radius+1)-square window around it. Samples outside the tile come from neighbouring
        /// tiles through neighborDownscale1. Pixels that already hold a value are copied unchanged.
        /// </summary>
        public virtual void simpleFillSecondary(DBMeshInfo mesh, downscaleFnc fnc, int radius)
        {
            Int32 x, y;
            Int32[] newarr = new Int32[mesh.geometryMap.Length];
            Int32 i;
            // Holds up to 64 samples, so the window fits only for radius up to 3 (7x7 = 49 cells).
            // Radius 4 would need 81.
            Int32[] randArr = new Int32[64];
            i = 0;
            for (y = 0; y < m_mapInfo.mapsize; y++)
            {
                for (x = 0; x < m_mapInfo.mapsize; x++)
                {
                    // Reads always come from the untouched mesh.geometryMap and never from newarr,
                    // so a pixel filled in this pass never feeds a later neighbour. The result
                    // does not depend on scan order.
                    newarr[i] = mesh.geometryMap[i];
                    if (mesh.geometryMap[i] == Int32.MinValue)
                    {
                        Int32 tt = 0;
                        Int32 n = 0;
                        //only when the primary map is NAN
                        for (Int32 yy = -radius; yy <= radius; yy++)
                            for (Int32 xx = -radius; xx <= radius; xx++)
                            {
                                // The centre pixel is itself missing, so it adds nothing. Only the
                                // surrounding in-tile pixels and the neighbour-tile pixels can
                                // supply values.
                                tt = neighborDownscale1(mesh, mesh.geometryMap, x + xx, y + yy, m_mapInfo);
                                if (tt != Int32.MinValue) randArr[n++] = tt;
                            }
                        if (n != 0)
                            newarr[i] = fnc(randArr, n);
                    }

                    i++;
                }
            }
            // The filled grid replaces geometryMap only after the whole scan. Callers building a
            // mesh afterwards see the filled values.
            mesh.geometryMap = newarr;
        }


        //This handles up scaling from level 0 to level 5 => it creates a 'square' level 0 map
        //from the geommap
        // level = the level from 0 to 5 to be constructed. Preferibly larger then 0 which is handled by HandleLevel0
        public static void CreateSimpleMesh(DBMeshInfo mesh, downscaleFnc fnc, int level, mapInfo mInfo)
        {
            //Instead of first consolidating the map and then downsampling
            //this will downscale and consolidate it at the same time

            Int32[] tempDownscale = new Int32[64]; //To handle quicklook max is 8x8 downsample
            Int32 tt = 0;
            // Level 0 keeps full resolution. priMap is a copy of the tile, and each corner of
            // secMap is the average of the up to four pixels that touch it. With mapsize 4, priMap
            // has 16 entries and secMap has 25.
            if (level == 0)
            {
                Int32[] primaryMap = new Int32[mInfo.mapsizeSQ];
                Int32[] secondaryMap = new Int32[(mInfo.mapsize + 1) * (mInfo.mapsize + 1)];
                Array.Copy(mesh.geometryMap, primaryMap, primaryMap.Length);
                for (Int32 y = 0; y < mInfo.mapsize + 1; y++)
                {
                    for (Int32 x = 0; x < mInfo.mapsize + 1; x++)
                    {
                        Int32 n = 0;
                        // Corner (x,y) touches pixels (x-1,y-1), (x,y-1), (x-1,y) and (x,y). On
                        // the tile border some of these lie outside the tile and are fetched from
                        // neighbours.
                        Int32 val = neighborDownscale1(mesh, mesh.geometryMap, x - 1, y - 1, mInfo);
                        if (val != Int32.MinValue) tempDownscale[n++] = val;
                        val = neighborDownscale1(mesh, mesh.geometryMap, x + 0, y - 1, mInfo);
                        if (val != Int32.MinValue) tempDownscale[n++] = val;
                        val = neighborDownscale1(mesh, mesh.geometryMap, x - 1, y + 0, mInfo);
                        if (val != Int32.MinValue) tempDownscale[n++] = val;
                        val = neighborDownscale1(mesh, mesh.geometryMap, x + 0, y + 0, mInfo);
                        if (val != Int32.MinValue) tempDownscale[n++] = val;
                        // Level 0 corners always use averageDownscale, even for the Min and Max
                        // displayers.
                        secondaryMap[tt] = averageDownscale(tempDownscale, n); ;
                        tt++;
                    }
                }
                mesh.meshSize = mInfo.mapsize;
                mesh.priMap = primaryMap;
                mesh.secMap = secondaryMap;
                return;
            }

            // Each level halves the grid side. For mapsize 256 at level 2, mapSize is 64, and each
            // primary cell merges a 4x4 block of 16 pixels, with xhalf = 2.
            Int32 mapSize = mInfo.mapsize >> level;
            Int32 xDownscale = 1 << level;
            Int32 xhalf = xDownscale / 2;
            // map receives the merged cell values. map2 receives one value per cell corner, so it
            // is one larger in each direction.
            Int32[] map = new Int32[mapSize * mapSize];
            Int32[] map2 = new Int32[(mapSize + 1) * (mapSize + 1)];

            for (Int32 y = 0; y < mapSize; y++)
            {
                for (Int32 x = 0; x < mapSize; x++)
                {
                    Int32 n = 0;

                    // i is the row-major index of the block's top-left pixel. After each block
                    // row, the jump of mapsize - xDownscale moves i to the first pixel of the next
                    // row in the same block.
                    Int32 i = y * mInfo.mapsize * xDownscale + x * xDownscale;
                    for (Int32 yy = 0; yy < xDownscale; yy++)
                    {
                        for (Int32 xx = 0; xx < xDownscale; xx++)
                        {
                            if (mesh.geometryMap[i] != Int32.MinValue)
                            {
                                tempDownscale[n] = mesh.geometryMap[i];
                                n++;
                            }
                            i++;
                        }
                        i = i + mInfo.mapsize - xDownscale;
                    }
                    // The reducer gets only the valid pixels. An all-missing block passes n = 0,
                    // and each reducer here returns MinValue for that.
                    map[tt] = fnc(tempDownscale, n);
                    tt++;
                }
            }

            // Only levels 1 to 3 assign dsFnc, so the method supports levels 0 to 3. That matches
            // tempDownscale's 64 slots, which hold one 8x8 block at level 3.
            downscaler dsFnc = null;
            if (level == 1) dsFnc = neighborDownscale1;
            if (level == 2) dsFnc = neighborDownscale1;
            if (level == 3) dsFnc = neighborDownscale1;


            tt = 0;
            for (Int32 i = 0; i < map2.Length; i++) map2[i] = Int32.MinValue;
            for (Int32 y = 0; y < mapSize + 1; y++)
            {
                for (Int32 x = 0; x < mapSize + 1; x++)
                {
                    Int32 n = 0;
                    map2[tt] = 0;
                    for (Int32 yy = 0; yy < xDownscale; yy++)
                    {
                        for (Int32 xx = 0; xx < xDownscale; xx++)
                        {
                            // The sample window is one block wide and centred on the corner. At
                            // level 1 (block 2, half 1), corner (3,2) samples pixels x 5..6 and y
                            // 3..4. On border corners the window reaches into neighbouring tiles.
                            Int32 tempH = dsFnc.Invoke(mesh, mesh.geometryMap, x * xDownscale + xx - xhalf, y * xDownscale + yy - xhalf, mInfo);
                            if (tempH != Int32.MinValue)
                            {
                                tempDownscale[n] = tempH;
                                n++;
                            }
                        }
                    }
                    Int32 maxVal = fnc(tempDownscale, n);
                    // When the window has no valid sample, the corner falls back to the reducer
                    // over the up to four merged cells of map that share this corner. The bounds
                    // tests drop cells beyond the grid edge.
                    if (maxVal == Int32.MinValue)
                    {
                        n = 0;
                        if (x > 0 && y > 0) tempDownscale[n++] = map[x - 1 + (y - 1) * mapSize];
                        if (x < mapSize && y > 0) tempDownscale[n++] = map[x + (y - 1) * mapSize];
                        if (x > 0 && y < mapSize) tempDownscale[n++] = map[x - 1 + y * mapSize];
                        if (x < mapSize && y < mapSize) tempDownscale[n++] = map[x + y * mapSize];
                        maxVal = fnc(tempDownscale, n);
                    }
                    map2[tt] = maxVal;
                    tt++;
                }
            }
            // The mesh now describes a mapSize-wide grid, with priMap of mapSize² entries and
            // secMap of (mapSize+1)² entries.
            mesh.meshSize = mapSize;
            mesh.priMap = map;
            mesh.secMap = map2;
        }


        /// <summary>
        /// This i used to pick pixels in the neightoring maps
        /// If the x,y are out of bonds, the meshInfo is searched to find the correct neighbors, and its pixels is downloaded from the DB.
        /// </summary>
        /// <param name="meshInfo"></param>
        /// <param name="rawMap"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static Int32 neighborDownscale1(DBMeshInfo meshInfo, Int32[] rawMap, Int32 x, Int32 y, mapInfo mInfo)
        {
            // Returns the pixel at tile-relative (x,y). Coordinates inside 0..mapsize-1 are read
            // row-major from rawMap. Any other coordinate, negative or past the end, is resolved
            // by meshInfo.pickPixel.
            Int32 n = 0;
            if (x < 0 || y < 0 || x >= mInfo.mapsize || y >= mInfo.mapsize)
                n = meshInfo.pickPixel(x, y);
            else
                n = rawMap[x + (y * mInfo.mapsize)];
            return n;
        }

        
        /// <summary>
        /// Signature of neighborDownscale1, used for the corner sampler chosen in CreateSimpleMesh.
        /// </summary>
        private delegate Int32 downscaler(DBMeshInfo meshInfo,Int32[] rawMap,Int32 x,Int32 y,mapInfo mapInfo);
        
        #endregion

        #region LoadMap

        /// <summary>
        /// Loads tile (pX,pY) at level pZ for this displayer's map. It returns null and leaves zmin
        /// and zmax untouched when the database has no tile.
        /// </summary>
        public virtual Int32[] loadGeometryMap(Int32 pX, Int32 pY, Int32 pZ,ref double zmin, ref double zmax,NaviModelBaseDB db)
        {
            int fid = getMapFileID(db);
            DTMTileInfo mInfo = new DTMTileInfo() { tX = pX, tY = pY, level = pZ,mapID=fid };
            var m = db.loadMap(mInfo);
            if (m == null)
                return null; //Error for this Map
            // The stored Z range is preferred. Only when the database cannot supply one is the
            // range scanned from the valid pixels of the loaded tile.
            if (!getZRange(pX,pY,pZ,ref zmin,ref zmax, db))
            {
                var minmax = new minmaxd();
                for (Int32 i = 0; i < m.Length ; i++)
                    if (m[i] != Int32.MinValue) minmax.add((double)m[i]);

                zmin = minmax.min;
                zmax = minmax.max;
            }

            return m;
        }

        /// <summary>
        /// Writes zmin and zmax through out even when it returns false, so callers must check the
        /// result before using them. loadGeometryMap overwrites them in that case.
        /// </summary>
        public bool getZRange(Int32 pX, Int32 pY, Int32 pZ, ref double zmin, ref double zmax, NaviModelBaseDB db)
        {
            Boolean ret = true;

            var fid = getMapFileID(db);
            DTMTileInfo mInfo = new DTMTileInfo() { tX = pX, tY = pY, level = pZ,mapID=fid };

            // ret starts true, so the result is exactly db.getZMinMax's return value.
            ret = ret && db.getZMinMax(mInfo, out zmin, out zmax);
            return ret;
        }
        /// <summary>
        /// The base displayer returns false. Only the flat displayer overrides this to return true.
        /// </summary>
        public virtual bool isInfiniteGeometry()
        {
            return false;
        }
        #endregion
    }

    #region Geometry Map Displayers

    /// <summary>
    /// Displayer for the count surface. getDisplayers compares a surface with CountIndexer's file
    /// name before adding this displayer, but this file name here is a literal.
    /// </summary>
    public class GeoMode_CountDisplayer : GeometryMapDisplayer
    {
        public GeoMode_CountDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return "count.map";
        }

        public override string name()
        {
            return "Count";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }

    /// <summary>
    /// The displayers from here on differ only in their file name, their display name and their
    /// isGeometryMap value. They inherit the averaging mesh builder.
    /// </summary>
    public class GeoMode_RejectedCountDisplayer : GeometryMapDisplayer
    {
        public GeoMode_RejectedCountDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return RejectedCountIndexer.s_MapFileName();
        }

        public override string name()
        {
            return "Rejected count";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }
    public class GeoMode_DeletedCountDisplayer : GeometryMapDisplayer
    {
        public GeoMode_DeletedCountDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return DeletedCountIndexer.s_MapFileName();
        }

        public override string name()
        {
            return "Deleted count";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }
    public class GeoMode_BackscatterDisplayer : GeometryMapDisplayer
    {
        public GeoMode_BackscatterDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return BackscatterIndexer.s_MapFileName();
        }

        public override string name()
        {
            return "Backscatter";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }
    public class GeoMode_BackscatterEqualizedDisplayer : GeometryMapDisplayer
    {
        public GeoMode_BackscatterEqualizedDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return BackscatterEqualizedIndexer.s_MapFileName();
        }

        public override string name()
        {
            return "Backscatter Equalized";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }
    public class GeoMode_QualityDisplayer : GeometryMapDisplayer
    {
        public GeoMode_QualityDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return QualityIndexer.s_MapFileName();
        }

        public override string name()
        {
            return "Quality";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }
    public class GeoMode_FileCountDisplayer : GeometryMapDisplayer
    {
        public GeoMode_FileCountDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return FileCountIndexer.s_MapFileName();
        }

        public override string name()
        {
            return "File count";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }
    /// <summary>
    /// The average surface is stored under "depth.map". Its isGeometryMap value is true, as with
    /// the median, database, flat, minimum and maximum displayers.
    /// </summary>
    public class GeoMode_AverageDisplayer : GeometryMapDisplayer
    {
        public GeoMode_AverageDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return "depth.map";
        }

        public override string name()
        {
            return "Average";
        }

        public override bool isGeometryMap()
        {
            return true;
        }
    }
    public class GeoMode_MedianDisplayer : GeometryMapDisplayer
    {
        public GeoMode_MedianDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return "median.map";
        }

        public override string name()
        {
            return "Median";
        }
        public override bool isGeometryMap()
        {
            return true;
        }
    }
    public class GeoMode_VarianceDisplayer : GeometryMapDisplayer
    {
        public GeoMode_VarianceDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return "variance.map";
        }

        public override string name()
        {
            return "Variance";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }
    public class GeoMode_StdDisplayer : GeometryMapDisplayer
    {
        public GeoMode_StdDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return "std.map";
        }

        public override string name()
        {
            return "Std";
        }

        public override bool isGeometryMap()
        {
            return false;
        }
    }
    public class GeoMode_LatestDisplayer : GeometryMapDisplayer
    {
        public GeoMode_LatestDisplayer(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            return "latest.map";
        }

        public override string name()
        {
            return "Latest";
        }
        public override bool isGeometryMap()
        {
            return false;
        }
    }
    /// <summary>
    /// Displayer for a surface that is not one of the stock maps. The constructor argument is the
    /// name as listed by the database and serves as the file name.
    /// </summary>
    public class GeoMode_DBMapDisplayer : GeometryMapDisplayer
    {
        string _name;

        public GeoMode_DBMapDisplayer(mapInfo mi,string name) : base(mi)
        {
            _name = name;
        }
        public override string GetMapFilename()
        {
            return _name;
        }

        /// <summary>
        /// Replace removes every ".map" in the string, not only a trailing one, so "a.map.b.map"
        /// shows as "a.b".
        /// </summary>
        public override string name()
        {
            return _name.Replace(".map","");
        }

        public override bool isGeometryMap()
        {
            return true;
        }
    }
    /// <summary>
    /// A surface of constant zero height. It reads nothing from the database for its values.
    /// </summary>
    public class GeoMode_Flat : GeometryMapDisplayer
    {
        public GeoMode_Flat(mapInfo mi) : base(mi)
        {
        }
        public override string GetMapFilename()
        {
            // No file name exists for this surface. The override of loadGeometryMap below keeps
            // the base path, which looks up a file ID, from running.
            return null;
        }
        public override string name()
        {
            return "Flat";
        }
        /// <summary>
        /// Sizes the grid from db.m_mapInfo rather than m_mapInfo, because m_mapInfo is null when
        /// getDisplayers ran without a database. The zero grid and the zero Z range do not depend
        /// on the tile coordinates.
        /// </summary>
        public override Int32[] loadGeometryMap(Int32 pX, Int32 pY, Int32 pZ, ref double zmin, ref double zmax, NaviModelBaseDB db)
        {
            var tmp = new Int32[db.m_mapInfo.mapsize * db.m_mapInfo.mapsize];
            for (Int32 i = 0; i < tmp.Length; i++) tmp[i] = 0;
            zmin = 0;
            zmax = 0;
            return tmp;
        }

        public override bool isInfiniteGeometry()
        {
            return true;
        }

        public override bool isGeometryMap()
        {
            return true;
        }
    }
    public class GeoMode_MinDisplayer : GeometryMapDisplayer
    {
        public GeoMode_MinDisplayer(mapInfo mi) : base(mi)
        {

        }
        public override string GetMapFilename()
        {
            return MinIndexer.s_MapFileName();
        }

        public override string name()
        {
            return "Minimum";
        }

        /// <summary>
        /// Merges blocks by minimum for levels above 0. Level 0 corners still use the average, as
        /// CreateSimpleMesh fixes that.
        /// </summary>
        public override void CreateMesh(DBMeshInfo mesh, int level)
        {
            CreateSimpleMesh(mesh, downscale, level, m_mapInfo);
        }

        /// <summary>
        /// Returns the smallest valid value, so [7, MinValue, 3] gives 3. If no valid value is
        /// present, Int32.MaxValue is left untouched and becomes MinValue.
        /// </summary>
        public Int32 downscale(Int32[] arr, Int32 cnt)
        {
            Int32 minVal = Int32.MaxValue;
            for (var i = 0; i < cnt; i++)
            {
                if (arr[i] != Int32.MinValue && arr[i] < minVal) minVal = arr[i];
            }
            if (minVal == Int32.MaxValue) return Int32.MinValue;
            return minVal;
        }
        public override bool isGeometryMap()
        {
            return true;
        }
    }
    public class GeoMode_MaxDisplayer : GeometryMapDisplayer
    {
        public GeoMode_MaxDisplayer(mapInfo mi) : base(mi)
        {

        }
        public override string GetMapFilename()
        {
            return MaxIndexer.s_MapFileName();
        }

        public override string name()
        {
            return "Maximum";
        }

        public override void CreateMesh(DBMeshInfo mesh, int level)
        {
            CreateSimpleMesh(mesh, downscale, level, m_mapInfo);
        }

        /// <summary>
        /// MinValue is the smallest Int32, so a missing sample never beats a real one and needs no
        /// skip test. [7, MinValue, 3] gives 7. With cnt 0 or only missing samples, the result
        /// stays MinValue.
        /// </summary>
        public Int32 downscale(Int32[] arr, Int32 cnt)
        {
            Int32 maxVal = Int32.MinValue;
            for (var i = 0; i < cnt; i++)
            {
                if (arr[i] > maxVal) maxVal = arr[i];
            }
            return maxVal;
        }

        public override bool isGeometryMap()
        {
            return true;
        }
    }
    #endregion


    /// <summary>
    /// Converts between stored file names and display names by means of a small alias table. Names
    /// not in the table fall back to adding or removing the ".map" suffix.
    /// </summary>
    public class TranslateSurfaceName
    {
        #region output names
        /// <summary>
        /// Pairs of entries: a file name, followed by its display names separated by '|'. The first
        /// display name is the preferred one.
        /// </summary>
        static string[] names = {
            "depth.map"     ,   "Average",
            "count.map"     ,"Density|Count",
            "min.map"       ,"Minimum",
            "max.map"       ,"Maximum",
            "std.map"       ,"Std"
        };
        #endregion
        /// <summary>
        /// Matches ignore case. "COUNT.MAP" gives "Density", the first alias. An unknown "Reef.MAP"
        /// has its suffix removed to give "Reef".
        /// </summary>
        public static string toHumanReadable(string mapname)
        {
            for (Int32 i = 0; i < names.Length; i += 2)
            {
                if (String.Compare(mapname, names[i], true) == 0)
                {
                    var mm = names[i + 1].Split('|');
                    return mm[0];
                }
            }
            if (mapname.EndsWith(".map", StringComparison.InvariantCultureIgnoreCase))
                return mapname.Substring(0, mapname.Length - 4);
            return mapname;
        }
        /// <summary>
        /// Any alias matches regardless of case, so both "density" and "COUNT" give "count.map".
        /// Unknown names get ".map" appended unless they already end with it in any case.
        /// </summary>
        public static String toFilename(string humanreadablename)
        {
            for (Int32 i = 0; i < names.Length; i += 2)
            {
                var mm = names[i + 1].Split('|');
                foreach (var row in mm)
                {
                    if (String.Compare(humanreadablename, row, true) == 0) return names[i];
                }
            }
            if (!humanreadablename.EndsWith(".map", StringComparison.InvariantCultureIgnoreCase))
                return humanreadablename + ".map";
            return humanreadablename;
        }

    }



    /// <summary>
    /// Two parallel lists, where the entry at the same index in each names the same stock surface
    /// as a file name and as a display name. Lookups in both directions depend on that alignment.
    /// </summary>
    public class GeometryModes
    {
        static List<string> geometryModeNames = new List<string>
            {
                AverageIndexer.s_MapFileName(),       //0 
                CountIndexer.s_MapFileName(),         //1
                MinIndexer.s_MapFileName(),           //2
                MaxIndexer.s_MapFileName(),           //3
                MedianIndexer.s_MapFileName(),        //4
                VarianceIndexer.s_MapFileName(),      //5
                StdIndexer.s_MapFileName(),           //6
                BackscatterIndexer.s_MapFileName(),   //7
                BackscatterEqualizedIndexer.s_MapFileName(), //8
                QualityIndexer.s_MapFileName(),       //9
                LatestIndexer.s_MapFileName(),        //10
                RejectedCountIndexer.s_MapFileName(), //11
                DeletedCountIndexer.s_MapFileName(),  //12
                FileCountIndexer.s_MapFileName(),     //13
            };
        static List<string> geometryModeStockMaps = new List<string>
            {
                "Average",             //0
                "Count",               //1
                "Minimum",             //2
                "Maximum",             //3
                "Median",              //4
                "Variance",            //5
                "Std",                 //6
                "Backscatter",         //7
                "Backscatter Equalized",  //8
                "Quality",             //9
                "Latest", //10
                "Rejected count", //11
                "Deleted count", //12
                "File count" //13
            };


        /// <summary>
        /// Builds a parenthesised, comma-separated list of single-quoted file names, such as "(
        /// 'A','B')" for two names. Each name is placed between the quotes as is.
        /// </summary>
        public static string geometryModeNamesSQL()
        {
            string rStr = "( ";
            for (Int32 i = 0; i < geometryModeNames.Count; i++)
            {
                rStr = rStr + "'" + geometryModeNames[i] + "'";
                if (i != geometryModeNames.Count - 1) rStr += ",";
            }
            rStr += ")";
            return rStr;
        }

        /// <summary>
        /// Null is neither custom nor stock. A name ending in ".map" (a case-sensitive test) is
        /// checked against the file names, and any other name against the display names.
        /// </summary>
        public static bool isCustomMap(string mapName)
        {
            if (mapName == null) return false;

            if (mapName.EndsWith(".map"))
            {
                return !geometryModeNames.Contains(mapName);
            }
            return !geometryModeStockMaps.Contains(mapName);
        }

        public static bool isStockMap(string mapName)
        {
            if (mapName == null) return false;
            if (mapName.EndsWith(".map"))
            {
                return geometryModeNames.Contains(mapName);
            }
            return geometryModeStockMaps.Contains(mapName);
        }

        /// <summary>
        /// An exact, case-sensitive match gives the display name at the same index. Anything else
        /// goes to Path.GetFileNameWithoutExtension, so "surveys/reef.map" gives "reef".
        /// </summary>
        public static string MapName_2_UserName(string fn)
        {
            for (Int32 i = 0; i < geometryModeNames.Count; i++)
            {
                if (fn == geometryModeNames[i]) return geometryModeStockMaps[i];
            }
            return Path.GetFileNameWithoutExtension(fn);
        }

        /// <summary>
        /// Checks only that the two lists have the same length. It cannot detect entries that are
        /// in the wrong order.
        /// </summary>
        public static bool test()
        {
            if (geometryModeNames.Count != geometryModeStockMaps.Count) return false;
            return true;
        }

    }
}
