using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps.Indexers;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.DTM.Maps.Tiles
{
    /// <summary>
    /// Single-resolution mesh information - this is a representation of the DTM that can be used
    /// to render at one resolution.  The per-tile renderable data.
    /// 
    /// </summary>
    public class DBMeshInfo
    {
        public DBMeshInfo subMesh;

        /// <summary>
        /// The map: the actual depth.map field.
        /// </summary>
        public int[] geometryMap;

        /// <summary>
        /// The number of pickingLevels.
        /// That is, the number of zoom levels for the "picking tree"
        /// - minimum and maximum values for depths are calculated in a quad tree way, depth first,
        /// starting from the root node of the tree.
        /// Each node is calculated immediately after its children.
        /// </summary>
        public int numpickinglevels;

        /// <summary>
        /// Picking tree - the array of numpickinglevels zoom levels
        /// </summary>
        public int[] pickingTree;

        public static TileVertexCache vertexCache = new TileVertexCache();

        public static int pickingLeafSize_px = 2; // count of pixels to stop making the quad tree

        /// <summary>
        /// Priority map: the depth map plus one column on right and one row on bottom that corresponds to neighbors
        /// </summary>
        public int[] priMap;
        /// <summary>
        /// Secondary map: the priMap plus one column on right and one row on bottom, last pixel is only corner of that
        /// </summary>
        public int[] secMap;

        /// <summary>
        /// The list of color values to color in for this pass
        /// 
        /// This is the original data for the color: the color map will be created on-the-fly.
        /// </summary>
        public List<int[]> colorModeData = new List<int[]>();

        /// <summary>
        /// Position of this mesh
        /// </summary>
        public long cellSize_cm;
        public long m_nE0_cm;
        public long m_nN0_cm;
        public int pX;
        public int pY;
        public int pZ; // zoom level of this mesh

        /// <summary>
        /// Size of the map: should always be a power of two.
        /// </summary>
        public int mapSize;
        /// <summary>
        /// Size of the mesh: should always be one less than power of two and consistent with the mapSize.
        /// </summary>
        public int meshSize;

        public bool dirty;
        public int dbhashcode = -1;


        /// <summary>
        /// To be set to true when this mesh actually contains triangles
        /// to draw
        /// </summary>
        public bool m_bOnScreen;



        /// <summary>
        /// If this is a color map, this is the array listing the "depth" value that is represented by this particular
        /// one.
        /// 
        /// If we're rendering colors based on average depth, each depth[] value will be the actual depth in millimeters.
        /// 
        /// However if we're rendering the colors based on the max depth, then each depth[] will be the maximum depth along that
        /// (x,y) point and will be separate from the dataset's depth map, as well as the color modes.
        /// </summary>
        public double[] colorMapValues;

        /// <summary>
        /// Because this mesh excludes the neighbours, I need the ability to pick from neighbours
        /// 
        /// The function should return a mesh (the one corresponding to the desired neighbour)
        /// given the quad-tree neighbour offsets.
        /// 
        /// See DBBaseNode.m_Neighbors for more info.
        /// </summary>
        public Func<int, int, DBMeshInfo> neighborMeshFetcher;

        /// <summary>
        /// Every entry starts at 1e300, which serves as a "no value yet" level above any real
        /// value.
        /// </summary>
        public void allocateColorMapValues()
        {
            colorMapValues = new double[geometryMap.Length];
            for (int i = 0; i < colorMapValues.Length; i++)
            {
                colorMapValues[i] = 1e300;
            }
        }


        /// <summary>
        /// Use this for the raycast: the coordinates are in pixel space.  
        /// </summary>
        public int pickPixel(int x, int y)
        {
            // Inside this tile the value is read from geometryMap, row-major. A tile without a map
            // returns int.MinValue.
            if (0 <= x && x < mapSize && 0 <= y && y < mapSize)
            {
                if (geometryMap != null)
                {
                    return geometryMap[x + y * mapSize];
                }
                return int.MinValue;
            }
            else if( neighborMeshFetcher != null)
            {
                DBMeshInfo neighborM = null;
                int dx = 0;
                int dy = 0;

                // Outside the tile, x and y are shifted by one tile width into the neighbour's
                // pixel space. Only one step is taken per axis, so a point more than one tile away
                // may still be out of range in the neighbour, which then recurses.
                if( x < 0 )
                {
                    dx = -1;
                    x += mapSize;
                }
                if (y < 0)
                {
                    dy = -1;
                    y += mapSize;
                }
                if (x >= mapSize)
                {
                    dx = +1;
                    x -= mapSize;
                }
                if (y >= mapSize)
                {
                    dy = +1;
                    y -= mapSize;
                }

                neighborM = neighborMeshFetcher(dx, dy);

                if( neighborM == null )
                {
                    return int.MinValue;
                }
                // The neighbour resolves the point with its own fetcher, so a diagonal point may
                // be fetched directly or through a chain of fetches.
                return neighborM.pickPixel(x, y);
            }
            return int.MinValue;
        }

        /// <summary>
        /// Returns the color at said xy position. The coordinates are in pixel space. 
        /// If the coordinates are outside the range then a neighbour mesh is searched for the corresponding color. 
        /// If id doesn't exist either int.MinValue is returned.
        /// </summary>
        public int pickColor(int x, int y)
        {
            if (0 <= x && x < mapSize && 0 <= y && y < mapSize)
            {
                // Only the first colour layer is ever sampled.
                var colors = colorModeData?.FirstOrDefault();
                if (colors == null)
                {
                    return int.MinValue;
                }

                return colors[x + y * mapSize];
            }
            else if (neighborMeshFetcher != null)
            {
                DBMeshInfo neighborM = null;
                int dx = 0;
                int dy = 0;

                if (x < 0)
                {
                    dx = -1;
                    x += mapSize;
                }
                if (y < 0)
                {
                    dy = -1;
                    y += mapSize;
                }
                if (x >= mapSize)
                {
                    dx = +1;
                    x -= mapSize;
                }
                if (y >= mapSize)
                {
                    dy = +1;
                    y -= mapSize;
                }

                neighborM = neighborMeshFetcher(dx, dy);

                if (neighborM == null)
                {
                    return int.MinValue;
                }
                return neighborM.pickColor(x, y);
            }
            return int.MinValue;
        }


        /// <summary>
        /// The shared cached array for this width is overwritten with this mesh's z values, so a
        /// later call for the same width overwrites it again.
        /// </summary>
        public float[] getVertexArray()
        {
            float[] _pVertice1 = vertexCache.getVertexArrayInt(_nPriW);

            loadVertexBuffer(_pVertice1);

            return _pVertice1;
        }

        internal void loadVertexBuffer(float[] buf)
        {
            // Vertices are (x,y,z) triples; only z is written here. Primary vertices come first,
            // then secondary ones.
            int k = 2;      // start on the first Z value
            // With either map missing, the cached array keeps whatever z values it held before.
            if (priMap == null)
                return;
            if (secMap == null)
                return;

            for (int i = 0; i < priMap.Length; i++)
            {
                buf[k] = priMap[i];
                k += 3;
            }

            for (int i = 0; i < secMap.Length; i++)
            {
                buf[k] = secMap[i];
                k += 3;
            }
        }



        /// <summary>
        /// idx: points to the priority or secondary buffer data for this field - as per the priority buffer + secondary buffer mechanism
        /// If idx is past the end of the priority buffer, then this function retrieves this value from the secondary buffer.
        /// </summary>
        /// <param name="idx">index of value to retrieve</param>
        public int getBufferVal(int idx)
        {
            if( idx < priMap.Length )
            {
                return priMap[idx];
            }
            idx -= priMap.Length;
            return secMap[idx];
        }

        /// <summary>
        /// Set a buffer value.
        /// Like getBufferVal(), idx is first into the priority buffer, and then into the
        /// secondary buffer.
        /// </summary>
        private void setBufferVal(int idx, int val)
        {
            if (idx < priMap.Length)
            {
                priMap[idx] = val;
                return;
            }
            idx -= priMap.Length;
            secMap[idx] = val;
        }

        /// <summary>
        /// This fills an array with 2_G_15 -> 2_G_9 triangles and returns the count
        /// of filled elements.
        /// Does NOT fill in an element for cells without data.
        /// </summary>
        public static int updateIndexArray(int[] res, int _nPriW, int[] priMap)
        {

            int x = _nPriW;
            int x1 = x + 1; // length of a row of priMap

            int i = 0;
            int j = 0;

            // Secondary (corner) indices start after the x*x primary ones. The corner grid has x+1
            // columns, so j skips one extra column at the end of each row.
            int doff = x * x;

            int z = 0;

            for (int r = 0; r < x; r++)
            {
                for (int k = 0; k < x; k++)
                {
                    if (priMap[i] != int.MinValue)  // note, use i of priMap
                    {
                        // for this set of 4 depth map values,
                        // make 12 control points.
                        int p0 = i;
                        int p1 = doff + j;
                        int p2 = doff + j + 1;
                        int p3 = doff + j + x1 + 1;
                        int p4 = doff + j + x1;

                        // Create 4 triangles
                        // p0 p1 p2
                        // p0 p2 p3
                        // p0 p3 p4
                        // p0 p4 p1
                        {
                            res[z++] = p0;
                            res[z++] = p1;
                            res[z++] = p2;

                            res[z++] = p0;
                            res[z++] = p2;
                            res[z++] = p3;

                            res[z++] = p0;
                            res[z++] = p3;
                            res[z++] = p4;

                            res[z++] = p0;
                            res[z++] = p4;
                            res[z++] = p1;
                        }

                    }
                    i++;
                    j++;
                }
                j++;
            }
            return z;
        }

        private const int _nPriW_MAX = 512;
        private static Dictionary<int, int[]> _FullIndexArrays = new Dictionary<int, int[]>();
        private bool m_bUseFullIndex = false;
        /// <summary>
        /// One shared scratch buffer for all meshes, sized for the largest width. Its contents
        /// change on every call that does not use a cached full array.
        /// </summary>
        private static int[] _IndexArray = new int[_nPriW_MAX * _nPriW_MAX * 12];

        /// <summary>
        /// The returned array may be longer than len; only the first len entries are valid.
        /// </summary>
        public int[] getIndexArray(out int len)
        {
            int[] res;

            if( m_bUseFullIndex )
            {
                if (_FullIndexArrays.TryGetValue(_nPriW, out res))
                {
                    len = res.Length;
                    return res;
                }
            }

            len = updateIndexArray(_IndexArray, _nPriW, priMap);
            // A mesh with every cell filled gets a cached copy for its width, reused on later
            // calls. Once set, m_bUseFullIndex stays true even if priMap later gains holes.
            if( len == _nPriW * _nPriW * 12 )
            {
                m_bUseFullIndex = true;
                if( !_FullIndexArrays.ContainsKey(_nPriW) )
                {
                    res = new int[_nPriW * _nPriW * 12];
                    Array.Copy(_IndexArray, res, res.Length);
                    _FullIndexArrays.Add(_nPriW, res);
                }
            }

            return _IndexArray;

        }

        // value between 2 and _nPriW_MAX inclusive.
        public int _nPriW = 0;

        /// <summary>
        /// Sets the mesh width for the given level and, for every cell with data,
        /// fills the missing surrounding secondary values with that cell's value.
        /// </summary>
        public void BuildVertexArrays(int level, Alvetro.Common.DTM.Maps.Helpers.mapInfo m_mapInfo)
        {
            // Width = 2^(priScale + 3 - level). Example: priScale 6 at level 1 gives 256.
            int nLevDiff = 3 - level;

            int meshW = 1 << (m_mapInfo.priScale + nLevDiff);

            int x = meshW;
            int x1 = x + 1;

            _nPriW = meshW;

            int pv = 0;
            int j = 0;

            // The index space must hold meshW^2 + (meshW+1)^2 entries, so these indices are kept
            // as int.
            int doff = meshW * meshW;

            for (int k = 0; k < meshW; k++)
            {
                for (int p = 0; p < meshW; p++)
                {
                    int p0 = pv;
                    int p1 = doff + j;
                    int p2 = doff + j + 1;
                    int p3 = doff + j + x1 + 1;
                    int p4 = doff + j + x1;

                    // Corners with no value take the value of the first data cell next to them, in
                    // scan order. Corners with no neighbouring data stay empty.
                    if (priMap[pv] == int.MinValue)
                    {
                        p0 = -1;
                    }
                    if (p0 != -1)
                    {
                        if (getBufferVal(p1) == int.MinValue)
                        {
                            setBufferVal(p1, getBufferVal(p0));
                        }
                        if (getBufferVal(p2) == int.MinValue)
                        {
                            setBufferVal(p2, getBufferVal(p0));
                        }
                        if (getBufferVal(p3) == int.MinValue)
                        {
                            setBufferVal(p3, getBufferVal(p0));
                        }
                        if (getBufferVal(p4) == int.MinValue)
                        {
                            setBufferVal(p4, getBufferVal(p0));
                        }
                    }
                    pv += 1;
                    j += 1;
                }
                j += 1;
            }
        }

        public DBMeshInfo.simplifiedMeshInfo simplifiedMesh = null;
        
        public DBMeshInfo()
        {
        }

        /// <summary>
        ///    Create new mesh from an existing one. Used when initializing lower Z level
        /// </summary>
        public DBMeshInfo( DBMeshInfo parent )
        {
            mapSize = parent.mapSize;
            geometryMap = parent.geometryMap;
            neighborMeshFetcher = parent.neighborMeshFetcher;
            cellSize_cm = parent.cellSize_cm;
            m_nE0_cm = parent.m_nE0_cm;
            m_nN0_cm = parent.m_nN0_cm;
            colorModeData = parent.colorModeData;
            dbhashcode = parent.dbhashcode;
            colorMapValues = parent.colorMapValues;
            pX = parent.pX;
            pY = parent.pY;
            pZ = parent.pZ;
            sewings = parent.sewings;
        }

        /// <summary>
        /// Initiailize the picking tree - the quad-tree of extra levels of bounds
        /// in the depth map that make it faster to do ray-casting for picking
        /// points in the depth map.
        ///
        /// Uses the priMap array.
        /// 
        /// That is:
        /// 1) create a quad-tree structure
        /// 2) At the leaf levels, iterate the minimum and maximum values
        /// 3) At the non-leaf levels, find the minimum and maximum of the
        ///    child nodes (already calculated).
        /// 4) The ray-tracer then checks the minimum and maximum values of the tree going
        ///    in order: level
        /// </summary>
        /// <returns>
        /// The array of the values in the quad tree.
        /// </returns>
        public int[] buildPickingTree()
        {
            this.numpickinglevels = 1;
            int n = pickingLeafSize_px;
            // Assumes priMap is square. The number of levels is the count of doublings from the
            // leaf size up to the map width.
            int mapWidth = (int)Math.Sqrt(priMap.Length);
            while (n < mapWidth)
            {
                n *= 2;
                this.numpickinglevels++;
            }
            int treeSize = 0;
            int levelNodes = 1;
            // Sum of 4^i over the levels gives the node count; doubled, it holds a min and max per
            // node.
            for (int i = 0; i < this.numpickinglevels; i++)
            {
                treeSize += levelNodes;
                levelNodes *= 4;
            }
            // note, this creates min/max in the same space,
            // so the array has to be twice the size
            treeSize *= 2;

            int[] treeValues = new int[treeSize];
            int acount = treeSize;
            int zmin = int.MaxValue;
            int zmax = int.MinValue;

            buildquad(priMap, secMap, treeValues, mapWidth, 0, 0, ref acount, ref zmin, ref zmax);

            return treeValues;
        }

        /// <summary>
        /// Post-order and written backwards from the end of the array, so each node's pair lands
        /// before its children's, with the root at index 0 and 1.
        /// </summary>
        private void buildquad(int[] pri, int[] sec, int[] a, int tilesize, int x0, int y0, ref int acount, ref int zmin, ref int zmax)
        {
            // Leaves are only reached when the width is the leaf size times a power of two.
            if (tilesize == pickingLeafSize_px)
            {
                // we stop expanding the "pick tree" at tilesize == pickingLeafSize_px
                getRange(pri, sec, x0, y0, tilesize, ref zmin, ref zmax);
            }
            else
            {
                int halfSize = tilesize / 2;
                // quadtree construction order is 3,2,1,0
                // or, sw, se, nw, ne
                for (int i = 3; i >= 0; i--)
                {
                    // this is a typical tree select - i can be anything
                    // 3, 2, 1, 0, 3, 2, 1, 0, ....
                    // Take the lowest bit and the next bit up.
                    int quadX = i & 1; // west - or - east
                    int quadY = i >> 1; // south - or - north
                    int x = x0 + quadX * halfSize;
                    int y = y0 + quadY * halfSize;
                    int childMin = int.MaxValue;
                    int childMax = int.MinValue;
                    buildquad(pri, sec, a, halfSize, x, y, ref acount, ref childMin, ref childMax);
                    if (childMin < zmin)
                    {
                        zmin = childMin;
                    }
                    if (childMax > zmax)
                    {
                        zmax = childMax;
                    } 
                }
            }

            // remove from number of entries in result array
            // Fill from the end of the result array

            a[--acount] = zmax;
            a[--acount] = zmin;
        }


        private void getRange(int[] pri, int[] sec, int x0, int y0, int tilew, ref int z0, ref int z1)
        {
            this.expandRange(pri, x0, y0, tilew, ref z0, ref z1);
            // The secondary map is one wider, so its tile spans tilew+1 corners, which include the
            // shared edges.
            this.expandRange(sec, x0, y0, tilew + 1, ref z0, ref z1);
        }

        private void expandRange(int[] map, int x0, int y0, int tilew, ref int z0, ref int z1)
        {
            // Rows are the square root of the length long, so the map must be square.
            int rowLength = (int)Math.Sqrt((double)map.Length);
            int pos = x0 + y0 * rowLength;
            for (int i = 0; i < tilew; i++)
            {
                for (int j = 0; j < tilew; j++)
                {
                    int z = map[pos];
                    if (z != int.MinValue)
                    {
                        if (z < z0)
                        {
                            z0 = z;
                        }
                        if (z > z1)
                        {
                            z1 = z;
                        }
                    }
                    pos++;
                }
                pos += rowLength - tilew;
            }
        }

        
        public class simplifiedMeshInfo
        {
            /// <summary>
            /// Triangle-strip format vertex buffer
            /// </summary>
            public float[] vertexBuffer;
            public ushort[] indexBuffer;
            public int indexBufferLength;

            public int VertexBufferObject = -1;
            public int ElementBufferObject = -1;

            public bool isValid()
            {
                return vertexBuffer != null && indexBuffer != null && indexBuffer.Length > 0;
            }

            public bool isVBOReady()
            {
                return VertexBufferObject != -1 && ElementBufferObject != -1;
            }
        }

        public sewingInfo[] sewings = new sewingInfo[4]; // for added polygons

        public class sewingInfo
        {
            // Must belong to the same mesh
            public float[] vertexes;

            // has to be in the same space as vertexes, since FDBTile.BuildSimplified doesn't inject sewings, they're already in the modelview space.
            public ushort[] indexes;
            public int nIndexes;

            /// <summary>
            /// Stitches a strip of w edge points to a strip at double resolution, which starts at
            /// index w+1. It emits three triangles per edge step and skips any triangle that
            /// touches an empty z.
            /// </summary>
            public void createSewingIDXMap(int w) 
            {
                indexes = new ushort[ w * 3 * 3];

                nIndexes = 0;

                for ( int i = 0; i < w; i++ )
                {
                    emitTriangle(i, i * 2 + w + 1, i * 2 + w + 2);
                    emitTriangle(i, i + 1, i * 2 + w + 2);
                    emitTriangle(i + 1, i * 2 + w + 2, i * 2 + w + 3);
                }
            }

            private void emitTriangle(int idxA, int idxB, int idxC)
            {
                // Empty vertices hold int.MinValue in z, the same marker used in the vertex cache.
                if( vertexes[idxA * 3 + 2] == int.MinValue )
                {
                    return;
                }
                if( vertexes[idxB * 3 + 2] == int.MinValue )
                {
                    return;
                }
                if( vertexes[idxC * 3 + 2] == int.MinValue )
                {
                    return;
                }

                indexes[ nIndexes++ ] = (ushort)idxA;
                indexes[ nIndexes++ ] = (ushort)idxB;
                indexes[ nIndexes++ ] = (ushort)idxC;
            }


        }



    }
}
