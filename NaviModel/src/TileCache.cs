/*
 * Reads integer cell values from square tiles of mapres × mapres cells stored in the database, one
 * level per instance, and answers raw, interpolated and ray queries in centimetre coordinates.
 * Every read goes through getTile, which keeps up to 499 recently used tiles in a
 * most-recently-used list, absent ones stored as null, and only asks the database for tiles found
 * in the sorted map list built by the constructor. int.MinValue marks an empty cell throughout.
 * getInterpolatedz blends the four nearest cell centres bilinearly, and
 * getInterpolatedz_at_any_cost falls back to corner samples and then to a lazily created
 * parent-level cache whose cells are twice as wide. TileCacheQuickTest builds small grids and
 * checks the edge and empty-cell rules of getInterpolatedz.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    /// <summary>
    /// Map + tile + cache combined into one class. 
    /// All you have to do to get a value at any position is to create this class and then call getCell(x, y).
    /// It will fetch the map and tile from disc into a cache.
    /// If you call the same cell again with almost the same position the values are fetched from the cache.
    /// If the x,y value you use belongs to a different tile that tile is loaded and added to the cache.
    /// </summary>
    public class TileCache : ISurface
    {
        /// <summary>
        /// Map keys for this level and map id, sorted with MapSorter so getTile can binary-search
        /// them with the same comparer; a tile whose {tx, ty, level} key is absent is never loaded.
        /// </summary>
        List<int[]> existingMaps; 
        /// <summary>
        /// Cells per tile side; a tile array holds mapres * mapres values row by row, indexed u + v
        /// * mapres.
        /// </summary>
        int mapres;
        /// <summary>
        /// Cell width in cm at this level: db.cellSize doubled once for each level below 32.
        /// </summary>
        int cellSize_cm;
        int tileSize_cm;
        NaviModelBaseDB db;
        int mapid;
        int level;

        /// <summary>
        /// Coarser cache at level - 1, made on first need by getInterpolatedz_at_any_cost and then
        /// reused, so its own tile list persists across calls.
        /// </summary>
        TileCache parentlevel; 

        /// <summary>
        /// Most-recently-used list; index 0 holds the tile returned last.
        /// </summary>
        List<Tile> tiles = new List<Tile>();
        public TileCache(NaviModelBaseDB db, int level, int mapid)
        {
            this.db = db; 
            this.level = level;
            this.mapid = mapid;
            var allmaps = db.getMapsByLookup(mapid, level);
            // Sorting here is a precondition for the BinarySearch in getTile.
            allmaps.Sort(new Alvetro.Common.DTM.Maps.Helpers.MapSorter());
            this.existingMaps = allmaps;
            int levelToReverse = (32 - level); 
            mapres = db.m_mapInfo.mapsize;
            // Example: db.cellSize 100 and mapsize 256 give 100 cm cells and 25600 cm tiles at
            // level 32, while level 30 shifts by 2 to 400 cm cells and 102400 cm tiles.
            cellSize_cm = db.cellSize << levelToReverse;
            tileSize_cm = mapres * cellSize_cm;
        }
        /// <summary>
        /// Resolves the surface name to a map id through db.getFileID, then runs the main
        /// constructor.
        /// </summary>
        public TileCache(NaviModelBaseDB db, int level, String surface) : this(db, level, db.getFileID(surface, false))
        {

        }
        /// <summary>
        /// Returns the same list instance getTile searches, so reordering or editing it changes
        /// which tiles can load.
        /// </summary>
        public List<int[]> getMaps()
        {
            return existingMaps;
        }
        /// <summary>
        /// Tile indices plus the cell array, or null when the map list had no entry, so an empty
        /// tile is remembered without a new query.
        /// </summary>
        private class Tile
        {
            public int tx; public int ty; public int[] map;
        }

        public int CellSize_cm
        {
            get
            {
                return cellSize_cm;
            }
        }

        public int TileSize_cm
        {
            get
            {
                return tileSize_cm;
            }
        }

        /// <summary>
        /// Cell offset from a query cell, used by the ring search.
        /// </summary>
        struct xy
        {
            public int x; 
            public int y;
        }
        /// <summary>
        /// Built once on first use and shared by all later getCellInterpolate calls.
        /// </summary>
        List<List<xy>> fetchlist
        {
            get
            {
                if (_fl != null)
                {
                    return _fl;
                }
                _fl = calculateFetchList();
                return _fl;
            }
        }

        List<List<xy>> _fl; 

        /// <summary>
        /// Groups every offset in the 7 × 7 square into rings 0 to 3 by rounded Euclidean distance,
        /// dropping those that round above 3. Examples: (1,1) has length 1.41 and joins ring 1,
        /// (2,1) at 2.24 ring 2, (2,2) at 2.83 and (3,1) at 3.16 ring 3, while (3,2) at 3.61 rounds
        /// to 4 and is left out; ring 0 holds only (0,0).
        /// </summary>
        private List<List<xy>> calculateFetchList()
        {
            int side = 3;
            List<List<xy>> r = new List<List<xy>>(side + 1);
            for (int i = 0; i <= side; i++)
            {
                r.Add(new List<xy>());
            }

            for (int y = -side; y <= side; y++)
            {
                for (int x = -side; x <= side; x++)
                {
                    int dist = (int) Math.Round(Math.Sqrt((x * x) + (y * y)));
                    
                    if (dist <= side)
                    {
                        xy xy = new xy();
                        xy.x = x;
                        xy.y = y; 
                        r[dist].Add(xy);
                    }
                }
            }
            return r;
        }
        /// <summary>
        /// Searches outward from the cell holding (e, n), ring by ring, and returns the integer
        /// average of the first ring with any non-empty cell, so a filled own cell always wins;
        /// returns int.MinValue when nothing within ring 3 has a value.
        /// </summary>
        public int getCellInterpolate(int e, int n)
        {
            int u, v;
            Geometry.calculateMapCell(e, n, cellSize_cm, out u, out v);
            for (int dist = 0; dist < fetchlist.Count; dist++)
            {
                int avg = getavgz(u, v, fetchlist[dist]);
                if (avg != int.MinValue)
                {
                    return avg;
                }
            }
            return int.MinValue;
        }

        /// <summary>
        /// Averages the non-empty cells at the list's offsets from (u, v) with integer division, so
        /// 100 and 201 give 150; returns int.MinValue when all of them are empty.
        /// </summary>
        private int getavgz(int u, int v, List<xy> list)
        { 
            int sumz = 0;
            int n = 0;
            for (int i = 0; i < list.Count; i++)
            {
                int cu = u + list[i].x;
                int cv = v + list[i].y;
                int z = get_z_at_cell(cu,cv);
                if (z != int.MinValue)
                {
                    sumz += z;
                    n++;
                }
            }
            if(n>0){
                return sumz / n;
            }
            return int.MinValue;
        }

        /// <summary>
        /// Same lookup as getPixel: finds the tile holding cell (u, v), then reads it with indices
        /// local to that tile; a missing tile counts as an empty cell.
        /// </summary>
        private int get_z_at_cell(int u, int v)
        {
            /* Tiles are indata cs and not model cs so we have to recalculate. these are temporary tiles and lods cannot be used */
            int tx, ty;
            Geometry.calculateMapCell(u, v, mapres, out tx, out ty);
            int[] map = getTile(tx, ty);
            if (map == null)
            {
                return int.MinValue;
            }
            // Local indices assume the tile starts at cell tx * mapres, e.g. u 300 in tile 1 of
            // width 256 is local column 44.
            int tile_u = u - (tx * mapres);
            int tile_v = v - (ty * mapres);
            return map[tile_u + tile_v * mapres];
        }

        /// <summary>
        /// Returns the raw value of the cell containing (e, n) in cm, or int.MinValue when its tile
        /// is absent.
        /// </summary>
        public int getCell(int e, int n)
        {
            //INDATA CS, the model internal cs is adjusted to an origin at 0,0 not BW starting pos
            int tx, ty;
            Geometry.calculateMapCell(e, n, tileSize_cm, out tx, out ty);
            int[] map = getTile(tx, ty);
            if (map == null)
            {
                return int.MinValue;
            }

            int area_eMin = tx * tileSize_cm;
            int area_nMin = ty * tileSize_cm;
            // Example: with 100 cm cells and mapres 256, e 25650 in tile 1 (starting at 25600)
            // gives cell_u 0.
            int cell_u = (e - area_eMin) / cellSize_cm;
            int cell_v = (n - area_nMin) / cellSize_cm;
            return map[cell_u + cell_v * mapres];
            
        }

        /// <summary>
        /// Returns the bilinear result when getInterpolatedz finds one; otherwise the non-empty
        /// cells in the square of radius cellSearchRadius, placed at their centres, go to the IDW
        /// routine with the given power.
        /// </summary>
        public double getInterpolatedZ_IDW(double e, double n, int cellSearchRadius, double power = 2)
        {
            double z = getInterpolatedz(e, n);
            if (z != int.MinValue)
            {
                return z;
            }

            z = Interpolator.InterpolateIDW(GetNeighbors(cellSearchRadius, e, n), e, n, power);
            return z;
        }

        public double getInterpolatedZ_Krigging(double e, double n, int cellSearchRadius)
        {
            double z = getInterpolatedz(e, n);
            if (z != int.MinValue)
            {
                return z;
            }

            // The range handed to kriging is the full width of the search square: radius 3 with
            // 100 cm cells gives 600 cm.
            z = Interpolator.InterpolateKriging(GetNeighbors(cellSearchRadius, e, n), e, n, 2 * cellSearchRadius * cellSize_cm);
            return z;
        }

        /// <summary>
        /// Converts metres to whole centimetres first, then to the cell indices the other methods
        /// use.
        /// </summary>
        public void getUV(double e_m, double n_m, out int u, out int v)
        {
            int e = Geometry.roundToCentimeters(e_m);
            int n = Geometry.roundToCentimeters(n_m);
            Geometry.calculateMapCell(e, n, cellSize_cm, out u, out v);
        }

        /// <summary>
        /// Collects each non-empty cell in the square of side 2 * radius + 1 around the point's
        /// cell as a point at that cell's centre with its raw value as z; radius 0 gives at most
        /// the cell itself.
        /// </summary>
        private List<EVector3> GetNeighbors(int cellSearchRadius, double e, double n)
        {
            List<EVector3> r = new List<EVector3>();
            int u, v;
            Geometry.calculateMapCell(e, n, cellSize_cm, out u, out v); 
            int radius = cellSearchRadius; 
            for (int dU = -radius; dU <= radius; dU++)
            {
                int uNeighbor = u + dU; 
                for (int dV = -radius; dV <= radius; dV++)
                {
                    int vNeighbor = v + dV; 
                    int z = getPixel(uNeighbor, vNeighbor);
                    if (z != int.MinValue)
                    {
                        r.Add(new EVector3((uNeighbor + 0.5) * cellSize_cm, (vNeighbor + 0.5) * cellSize_cm, z)); 
                    }
                }
            }
            return r; 
        }
        /// <summary>
        /// Returns the stored value if present; otherwise estimates at the cell centre, falling
        /// back to coarser levels until level 30 has been tried. int.MinValue survives the trip
        /// through double and back unchanged.
        /// </summary>
        public int getPixel_interpolate(int u, int v)
        {
            int u1 = getPixel(u, v);

            if (u1 != int.MinValue)
                return u1;

            double xc = (u + 0.5) * cellSize_cm;
            double yc = (v + 0.5) * cellSize_cm;
            return (int)Math.Round(getInterpolatedz_at_any_cost(xc, yc, 30));
        }

        /// <summary>
        /// Get the map value at a particular point based on the previously calculated tile cut.
        /// u is the index of the point westish(ralnotra),
        /// v is the index of the point north(syd)
        /// </summary>
        /// <param name="u"></param>
        /// <param name="v"></param>
        /// <returns>Map Value</returns>
        public int getPixel(int u, int v)
        {
            //Access tile level cs not indata cs, only difference is offset of origin. 
            int tx, ty;
            Geometry.calculateMapCell(u, v, mapres, out tx, out ty);
            int[] map = getTile(tx, ty);
            if (map == null)
            {
                return int.MinValue;
            }
            // Subtracting the tile's first cell index gives the local column and row used in the
            // row-major read below.
            int area_u = tx * mapres;
            int area_v = ty * mapres;
            int cell_u = u - area_u;
            int cell_v = v - area_v;
            return map[cell_u + cell_v * mapres];
        }

        /// <summary>
        /// Tries the normal bilinear read first. If that fails and the level is above stoplevel, it
        /// blends getInterpolatedz taken at the four corners of the point's cell, renormalising
        /// over the corners that gave a value. If all four are empty it repeats the whole procedure
        /// one level coarser, halving resolution each time until a value appears or stoplevel is
        /// reached.
        /// </summary>
        public double getInterpolatedz_at_any_cost(double e, double n, int stoplevel = 0)
        {
            //get average of cells in direction to parent level.
            double z = getInterpolatedz(e, n);
            if (z != int.MinValue)
            {
                return z;
            }

            // stoplevel bounds the recursion: with stoplevel 30 a call starting at level 32 can
            // try levels 32, 31 and 30.
            if (this.level <= stoplevel)
            {
                return int.MinValue;
            }

            double u, v;
            Geometry.calculateMapCell(e, n, (double)cellSize_cm, out u, out v);
            // Unlike getInterpolatedz there is no 0.5 shift here, so these four points are the
            // corners of the point's own cell, not neighbouring cell centres.
            int muX = (int)Math.Floor(u);
            int mvX = (int)Math.Floor(v);
            double cellcentrex1 = muX * cellSize_cm;
            double cellcentrey1 = mvX * cellSize_cm;
            double cellcentrex2 = (muX + 1) * cellSize_cm;
            double cellcentrey2 = (mvX + 1) * cellSize_cm;
            double val11 = getInterpolatedz(cellcentrex1, cellcentrey1);
            double val21 = getInterpolatedz(cellcentrex2, cellcentrey1);
            double val12 = getInterpolatedz(cellcentrex1, cellcentrey2);
            double val22 = getInterpolatedz(cellcentrex2, cellcentrey2);
            // du and dv are the point's fraction across its cell, so a point at the cell centre
            // weights every corner 0.25.
            double du = u - muX;
            double dv = v - mvX;

            double sumweight = 0;
            z = 0; 
            if (val11 != int.MinValue)
            {
                double weight = (1 - du) * (1 - dv);
                sumweight += weight;
                z += val11 * weight;
            }
            if (val21 != int.MinValue)
            {
                double weight = (du) * (1 - dv);
                sumweight += weight;
                z += val21 * weight;
            }
            if (val12 != int.MinValue)
            {
                double weight = (1 - du) * (dv);
                sumweight += weight;
                z += val12 * weight;
            }
            if (val22 != int.MinValue)
            {
                double weight = (du) * (dv);
                sumweight += weight;
                z += val22 * weight;
            }
            // Worked on the test grid 223 / 8 4 / 341 (bottom row v = 0, digits in hundreds, 100
            // cm cells): at (150,150) the centre cell is empty, and the corners give 500, 300, 400
            // and 300 at weight 0.25 each, so the result is 375.
            if (sumweight != 0)
            {
                return z / sumweight;
            }

            // Created once and kept, so later fallbacks reuse the tiles it has already loaded.
            if (parentlevel == null)
            {
                parentlevel = new TileCache(db, level - 1, mapid);
            }
            
            return parentlevel.getInterpolatedz_at_any_cost(e, n, stoplevel);
        }

        /// <summary>
        /// Treats each value as sitting at its cell centre and blends the four centres around the
        /// point bilinearly, skipping empty ones and dividing by the weights that remain. muX, mvX
        /// is the lower-left of those four cells and du, dv the fraction from its centre, so a
        /// point exactly at a centre (u 0.5) gives du 0 and returns that cell alone.
        /// </summary>
        public double getInterpolatedz(double e, double n)
        {
            double u, v;
            Geometry.calculateMapCell(e, n, (double)cellSize_cm, out u, out v);
            int muX = (int)Math.Floor(u - 0.5);
            int mvX = (int)Math.Floor(v - 0.5);
            double du = u - 0.5 - muX;
            double dv = v - 0.5 - mvX;
            int val11 = getPixel(muX, mvX);
            int val21 = getPixel(muX + 1, mvX);
            int val12 = getPixel(muX, mvX + 1);
            int val22 = getPixel(muX + 1, mvX + 1);

            bool val11isempty = val11 == int.MinValue;
            bool val21isempty = val21 == int.MinValue;
            bool val12isempty = val12 == int.MinValue;
            bool val22isempty = val22 == int.MinValue;

            // The cells the point touches decide emptiness: strictly inside a cell, that cell must
            // have a value; on an edge, one of the two cells sharing it; exactly on a corner, any
            // of the four. du or dv equals 0.5 only when the coordinate is whole, so the < and >
            // tests below cover every non-whole case.
            bool eisInteger = u.isInteger();
            bool nisInteger = v.isInteger();
            bool eisNOTInteger = !eisInteger;
            bool nisNOTInteger = !nisInteger;

            //Testing points that are adjacent to one cell only must be an exact match.
            //points in the corners must be a closer match than points on the edge
            if (nisInteger && eisNOTInteger)
            {
                // With v on a row border and du < 0.5, the point lies in column muX and touches
                // only val11 and val12. Example on the single row 23: (175, 0) gives du 0.25 and a
                // present val12 of 300, so 300 is returned.
                if (du < 0.5 && val11isempty && val12isempty)
                {
                    return int.MinValue;
                }
                if (du > 0.5 && val21isempty && val22isempty)
                {
                    return int.MinValue;
                }
            }
            if (eisInteger && nisNOTInteger)
            {
                // Same rule with rows and columns swapped.
                if (dv < 0.5 && val11isempty && val21isempty)
                {
                    return int.MinValue;
                }
                if (dv > 0.5 && val12isempty && val22isempty)
                {
                    return int.MinValue;
                }
            }
            if (eisNOTInteger && nisNOTInteger)
            {
                // Each test picks the one cell containing the point by which side of 0.5 du and dv
                // fall on.
                if (du < 0.5 && dv < 0.5 && val11 == int.MinValue)
                {
                    return int.MinValue;
                }
                if (du > 0.5 && dv < 0.5 && val21 == int.MinValue)
                {
                    return int.MinValue;
                }
                if (du < 0.5 && dv > 0.5 && val12 == int.MinValue)
                {
                    return int.MinValue;
                }
                if (du > 0.5 && dv > 0.5 && val22 == int.MinValue)
                {
                    return int.MinValue;
                }
            }

            // Example at the shared corner of grid 23 / 12: cells 100, 200, 200 and 300 weigh 0.25
            // each, giving 200.
            double sumweight = 0;
            double z = 0;
            if (val11 != int.MinValue)
            {
                double weight = (1 - du) * (1 - dv);
                sumweight += weight;
                z += val11 * weight;
            }
            if (val21 != int.MinValue)
            {
                double weight = (du) * (1 - dv);
                sumweight += weight;
                z += val21 * weight;
            }
            if (val12 != int.MinValue)
            {
                double weight = (1 - du) * (dv);
                sumweight += weight;
                z += val12 * weight;
            }
            if (val22 != int.MinValue)
            {
                double weight = (du) * (dv);
                sumweight += weight;
                z += val22 * weight;
            }
            // Reached only for a corner point with all four cells empty, since the checks above
            // otherwise guarantee a touched cell with positive weight.
            if (sumweight == 0)
            {
                return int.MinValue;
            }
            return z / sumweight;
        }

        /// <summary>
        /// Marches from the origin along the direction in steps of one tenth of a cell horizontally
        /// and reports where the difference to the surface changes sign. Example: 100 cm cells and
        /// direction (3, 4, 0) become unit (0.6, 0.8, 0), then step (7.5, 10, 0), because the
        /// larger horizontal part is scaled to 10 cm.
        /// </summary>
        public List<EVector3D> getRayIntersections(EVector3D origin_cm, EVector3D direction, double max_distance_cm = 2000.0, bool only_first = true)
        {
            List<EVector3D> r = new List<EVector3D>();
            direction.Scale(1 / direction.Length);
            direction.Scale(0.1 * CellSize_cm / Math.Max(Math.Abs(direction.x), Math.Abs(direction.y)));
            EVector3D pnew = new EVector3D(origin_cm);
            double d_new = getDistancetoSurface(pnew);
            // Stops once a step lands farther than max_distance_cm from the origin, measured in
            // 3D.
            while ((pnew - origin_cm).Length <= max_distance_cm)
            {
                double d_old = d_new;
                pnew = pnew + direction;
                d_new = getDistancetoSurface(pnew);
                // Steps into or out of an empty cell are skipped, so a crossing is only reported
                // between two readable cells.
                if (d_new == int.MaxValue || d_old == int.MaxValue)
                {
                    continue;
                }

                // A zero or negative product means the surface lies within this step.
                if (d_new * d_old <= 0)
                {
                    // r1 is the share of the step to move back from pnew: d_old 30 and d_new -10
                    // give r1 0.25, so the hit lies three quarters along the step; d_new 0 gives
                    // pnew itself.
                    double r1 = 1 - (d_old / (d_old - d_new));
                    EVector3D p_hit = pnew - new EVector3D(direction.x * r1, direction.y * r1, direction.z * r1);
                    r.Add(p_hit);
                    if (only_first)
                    {
                        break;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Positive when the point is below the cell value and negative above it; int.MaxValue
        /// signals no data, which getRayIntersections skips.
        /// </summary>
        public double getDistancetoSurface(EVector3D point_cm)
        {
            int u2, v2;
            Geometry.calculateMapCell(point_cm.x, point_cm.y, cellSize_cm, out u2, out v2);
            int zpix = getPixel(u2, v2);
            if (zpix == int.MinValue)
            {
                return int.MaxValue;
            }
            return zpix - point_cm.z;
        }

        /// <summary>
        /// Returns the cell array of tile (tx, ty) at this level, or null if the map list has no
        /// such tile. A hit moves to the front of the list; a miss is looked up, loaded if listed
        /// and cached even when null, so an absent tile costs one search only.
        /// </summary>
        public int[] getTile(int tx, int ty)
        {
            /* Optimize core loop with map cache */
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].tx == tx && tiles[i].ty == ty)
                {
                    moveTileToFrontForQuickerAccessNextTime(i);
                    // After the move the hit sits at index 0, so this returns the tile just found.
                    return tiles[0].map;
                }
            }

            int[] tilePos = { tx, ty, level };
            // BinarySearch needs the list sorted by this same comparer; a negative index means the
            // key is absent and no load is made.
            int index = existingMaps.BinarySearch(tilePos, new Alvetro.Common.DTM.Maps.Helpers.MapSorter());


            Alvetro.Common.DTM.DTMTileInfo dtmtileinfo= new Alvetro.Common.DTM.DTMTileInfo()
            {
                tX = tx,
                tY = ty,
                level = level,
                mapID = mapid
            };

            /* --Must use direct query--  */
            int[] map = index >= 0 ? db.loadMap(dtmtileinfo) : null; 
            Tile t = new Tile();
            t.tx = tx;
            t.ty = ty;
            t.map = map;

            // New tiles go to the front; on reaching 500 entries the least recently used one is
            // dropped, so at most 499 remain after each insert.
            tiles.Insert(0, t);
            if(tiles.Count == 500 )
            {
                tiles.RemoveAt(tiles.Count-1);
            }
            return t.map;
        }

        /// <summary>
        /// Shifts entries 0..i-1 up one place and puts entry i at the front, keeping the rest in
        /// recency order; i 0 needs no work.
        /// </summary>
        private void moveTileToFrontForQuickerAccessNextTime(int i)
        {
            if (i > 0)
            {
                Tile t = tiles[i];
                for (; i > 0; i--)
                {
                    tiles[i] = tiles[i - 1];
                }
                tiles[0] = t;
            }
        }
    }

    /// <summary>
    /// Self-checking routines that build small grids through the test helper and return true only
    /// if every expected value matches. Each check yields 1 or 0 and they are joined with
    /// non-short-circuit &amp;, so every call runs even after a failure. Per the first test's
    /// comments, a grid's bottom row is v = 0, a digit d reads as d * 100, and cells are 100 cm
    /// wide at level 32.
    /// </summary>
    public class TileCacheQuickTest
    {
        /// <summary>
        /// Cell centres return the cell itself; edges and the shared corner average their cells,
        /// e.g. (100, 50) between 100 and 200 gives 150.
        /// </summary>
        public static bool getInterpolatedz_returns_average_of_cells()
        {
            //check single cell return equavalent. 
            //   23 
            //   12
            // expecting z(50,50) == 100 ; z(150,50)==200; z(150,150)=300; z(50,150)=200; z(100,100)=200; z(100,150)=250;z(100,50)=150;z(50,100)=150;z(150,100)=250

            List<string> gridRows = new List<string>();
            gridRows.Add("23");
            gridRows.Add("12");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(gridRows);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            return
                (1
                & (testMap.getInterpolatedz(50, 50) == 100 ? 1 : 0)
                & (testMap.getInterpolatedz(150, 50) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(150, 150) == 300 ? 1 : 0)
                & (testMap.getInterpolatedz(50, 150) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(100, 100) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(100, 150) == 250 ? 1 : 0)
                & (testMap.getInterpolatedz(100, 50) == 150 ? 1 : 0)
                & (testMap.getInterpolatedz(50, 100) == 150 ? 1 : 0)
                & (testMap.getInterpolatedz(150, 100) == 250 ? 1 : 0)
                ) != 0;
        }
        /// <summary>
        /// A lone filled cell must still be returned at each of its four corners, because a corner
        /// point needs just one non-empty neighbour.
        /// </summary>
        public static bool getInterpolatedz_onedge_returns_cell()
        {

            //check single cell return equavalent. cell value 100
            //   1 
            //    
            List<string> gridRows = new List<string>();
            gridRows.Add(" 1");
            gridRows.Add("  ");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(gridRows);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            return
                 (1
                & (testMap.getInterpolatedz(100, 100) == 100 ? 1 : 0)
                & (testMap.getInterpolatedz(200, 100) == 100 ? 1 : 0)
                & (testMap.getInterpolatedz(200, 200) == 100 ? 1 : 0)
                & (testMap.getInterpolatedz(100, 200) == 100 ? 1 : 0)
                ) != 0;
        }
        /// <summary>
        /// One centimetre outside that lone cell, each point lies strictly inside an empty cell, so
        /// it must be empty.
        /// </summary>
        public static bool getInterpolatedz_outside_returns_empty()
        {
            //check single cell return equavalent. cell value 100
            //   1 
            //    
            List<string> gridRows = new List<string>();
            gridRows.Add(" 1");
            gridRows.Add("  ");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(gridRows);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            return
                (1 
                & (testMap.getInterpolatedz(99, 99) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(201, 99) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(201, 201) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(99, 201) == int.MinValue ? 1 : 0)
                ) != 0;
        }
        /// <summary>
        /// At the inner corner (100,100) the three filled cells 100, 400 and 100 average to 200;
        /// points inside the empty lower-left cell must stay empty.
        /// </summary>
        public static bool getInterpolatedz_ignore_empty_cells()
        {
            List<string> gridRows = new List<string>();
            gridRows.Add("14");
            gridRows.Add(" 1");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(gridRows);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            return
                  (1
                & (testMap.getInterpolatedz(100, 100) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(50, 50) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(99, 99) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(1, 1) == int.MinValue ? 1 : 0)
                ) != 0;
        }

        /// <summary>
        /// Probes just inside and outside the outer border of the ring of filled cells, and just
        /// inside the empty centre cell; each probe lies strictly inside a cell with no value.
        /// </summary>
        public static bool getInterpolatedz_HitEmptyCell_ReturnEmpty()
        {
            List<string> createMap = new List<string>();
            createMap.Add(" 123");
            createMap.Add(" 8 4");
            createMap.Add(" 765");
            createMap.Add("    ");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(createMap);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            return
                  (1

                & (testMap.getInterpolatedz(099, 099) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(101, 099) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(199, 099) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(201, 099) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(299, 099) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(301, 099) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(399, 099) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(401, 099) == int.MinValue ? 1 : 0)

                & (testMap.getInterpolatedz(099, 401) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(101, 401) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(199, 401) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(201, 401) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(299, 401) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(301, 401) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(399, 401) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(401, 401) == int.MinValue ? 1 : 0)

                & (testMap.getInterpolatedz(201, 201) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(299, 201) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(299, 299) == int.MinValue ? 1 : 0)
                & (testMap.getInterpolatedz(201, 299) == int.MinValue ? 1 : 0)
                ) != 0;
        }
        /// <summary>
        /// Scans a 20 cm lattice from 80 to 420 and compares each result with shouldbeinvalid, so
        /// each point on or within the filled region must have a value and each other point must
        /// not.
        /// </summary>
        public static bool getInterpolatedz_Empty_check()
        {
            List<string> createMap = new List<string>();
            createMap.Add(" 123");
            createMap.Add(" 8 4");
            createMap.Add(" 765");
            createMap.Add("    ");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(createMap);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            bool r = true;
            for (int y = 80; y <= 420; y += 20)
            {
                for (int x = 80; x <= 420; x += 20)
                {
                    double z = testMap.getInterpolatedz(x, y);
                    if (shouldbeinvalid(x, y))
                    {
                        if (z != int.MinValue)
                        {
                            r = false;
                        }
                    }
                    else
                    {
                        if (z == int.MinValue)
                        {
                            r = false;
                        }
                    }
                }
            }
            return
                r
                ;
        }
        /// <summary>
        /// Around an empty cell, corner points use the three filled cells (100, 200 and 300 give
        /// 200), and a point on an edge uses only the cells that share that edge.
        /// </summary>
        public static bool getInterpolatedz_inward_corner()
        {
            //should only calc with the cell left and up
            List<string> createMap = new List<string>();
            createMap.Add("234");
            createMap.Add("1 5");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(createMap);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            return
                (1
                & (testMap.getInterpolatedz(100, 100) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(200, 100) == 400 ? 1 : 0)
                & (testMap.getInterpolatedz(50, 100) == 150 ? 1 : 0)
                & (testMap.getInterpolatedz(250, 100) == 450 ? 1 : 0)
                ) != 0;
        }

        /// <summary>
        /// A single row has nothing above or below it, so points on its top and bottom edges and
        /// inside it must all return the row's values; between a cell's centre and the outer edge
        /// the value stays flat, e.g. 175 gives 300.
        /// </summary>
        public static bool getInterpolatedz_alongedge()
        {
            List<string> gridRows = new List<string>();
            gridRows.Add("23");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(gridRows);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            return
            (1
                & (testMap.getInterpolatedz(50, 50) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(150, 50) == 300 ? 1 : 0)

                & (testMap.getInterpolatedz(100, 000) == 250 ? 1 : 0)
                & (testMap.getInterpolatedz(100, 100) == 250 ? 1 : 0)


                &
                (testMap.getInterpolatedz(000, 000) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(025, 000) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(050, 000) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(075, 000) == 225 ? 1 : 0)
                & (testMap.getInterpolatedz(100, 000) == 250 ? 1 : 0)
                & (testMap.getInterpolatedz(125, 000) == 275 ? 1 : 0)
                & (testMap.getInterpolatedz(150, 000) == 300 ? 1 : 0)
                & (testMap.getInterpolatedz(175, 000) == 300 ? 1 : 0)
                & (testMap.getInterpolatedz(200, 000) == 300 ? 1 : 0) &

                (testMap.getInterpolatedz(000, 100) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(025, 100) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(050, 100) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(075, 100) == 225 ? 1 : 0)
                & (testMap.getInterpolatedz(100, 100) == 250 ? 1 : 0)
                & (testMap.getInterpolatedz(125, 100) == 275 ? 1 : 0)
                & (testMap.getInterpolatedz(150, 100) == 300 ? 1 : 0)
                & (testMap.getInterpolatedz(175, 100) == 300 ? 1 : 0)
                & (testMap.getInterpolatedz(200, 100) == 300 ? 1 : 0) &

                (testMap.getInterpolatedz(000, 050) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(025, 050) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(050, 050) == 200 ? 1 : 0)
                & (testMap.getInterpolatedz(075, 050) == 225 ? 1 : 0)
                & (testMap.getInterpolatedz(100, 050) == 250 ? 1 : 0)
                & (testMap.getInterpolatedz(125, 050) == 275 ? 1 : 0)
                & (testMap.getInterpolatedz(150, 050) == 300 ? 1 : 0)
                & (testMap.getInterpolatedz(175, 050) == 300 ? 1 : 0)
                & (testMap.getInterpolatedz(200, 050) == 300 ? 1 : 0)
                ) != 0;
        }

        /// <summary>
        /// The point lies inside the empty centre cell, so getInterpolatedz fails and the corner
        /// blend must give 375.
        /// </summary>
        public static bool getInterpolatedz_at_any_cost_middle_of_single_empty_cell()
        {
            List<string> gridRows = new List<string>();
            gridRows.Add("223");
            gridRows.Add("8 4");
            gridRows.Add("341");
            NaviModelBaseDB db = (NaviModelBaseDB)CaltaTec.DbTestHelper.createdb(gridRows);
            TileCache testMap = new TileCache(db, 32, "depth.map");
            return
            (1 & (testMap.getInterpolatedz_at_any_cost(150, 150, 0) == 375 ? 1 : 0)
             ) != 0;
        }

        /// <summary>
        /// The filled region of the ring grid spans 100 to 400 in both axes minus the open 200 to
        /// 300 square of the empty centre cell; its edges count as valid because they touch filled
        /// cells.
        /// </summary>
        private static bool shouldbeinvalid(double x, double y)
        {
            if (x < 100)
            {
                return true;
            }
            if (y < 100)
            {
                return true;
            }
            if (x > 400)
            {
                return true;
            }
            if (y > 400)
            {
                return true;
            }

            return 200 < x && x < 300 && 200 < y && y < 300;
        }
    }
}
