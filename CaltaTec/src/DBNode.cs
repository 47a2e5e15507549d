using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using CaltaTec.Maps;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    /// <summary>
    /// A terrain tile of a DBTree: it loads its depth map into a mesh (wLoad), colours it with the tree's colour
    /// mode and light into a texture (wPrepare) and draws it. Drawing walks the quad tree from the root and draws a
    /// node's own map where it is fine enough for the camera distance, else its children's.
    /// </summary>
    public class DBNode : DBBaseNode
    {
        /// <summary>A node picked for drawing this frame, with the mesh and mesh level it is drawn with.</summary>
        public class ScreenNode : IComparable<ScreenNode>
        {
            public DBNode node;
            public DBMeshInfo mesh;
            public int lvl;

            /// <summary>Coarse tiles first, so finer ones drawn later win equal depths.</summary>
            public int CompareTo(ScreenNode other)
            {
                return node.tz.CompareTo(other.node.tz);
            }
        }

        /// <summary>A tile texture: size x size pixels 0xAARRGGBB, rows south to north.</summary>
        public class TextureMap
        {
            public int[] values;
            public int size;
        }

        /// <summary>Refine a tile while the camera is nearer than this many tile sizes.</summary>
        public static double RefineDistanceFactor = 2.0;

        /// <summary>The map file IDs tiles have loaded from.</summary>
        public static readonly HashSet<int> MapIDs = new HashSet<int>();
        /// <summary>Colours of source files, keyed by file ID and database.</summary>
        public static readonly Dictionary<long, int> colors = new Dictionary<long, int>();

        public DBTree m_Tree;
        public DBMeshInfo m_Mesh;
        public TextureMap aTextureMap;
        public volatile bool m_bIsLoading;
        public bool m_bIsPrepared;
        public bool m_bExists = true;
        public int m_iLastDrawFrame = -1;

        private int[] m_RawMap;
        private eGl.GlTextureMap m_Texture;
        private bool m_bTextureDirty;
        private bool m_bZRangeKnown;

        public DBNode(DBTree tree, int x, int y, int z) : base(tree, x, y, z)
        {
            m_Tree = tree;
        }

        public override DBBaseNode createNode(DBBaseTree tree, int x, int y, int z)
        {
            return new DBNode((DBTree)tree, x, y, z);
        }

        protected override void initNeighbors()
        {
            m_Neighbors = new DBNode[9];
        }

        private DBNode Neighbor(int dx, int dy)
        {
            return m_Neighbors?[(dy + 1) * 3 + dx + 1] as DBNode;
        }

        /// <summary>Finds the loaded neighbours of this node and its children (3 x 3 slots, this node in the middle).</summary>
        public void updateNeighbors()
        {
            if (m_Neighbors != null && m_Tree?.root != null)
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                        if (dx != 0 || dy != 0)
                            m_Neighbors[(dy + 1) * 3 + dx + 1] = m_Tree.root.diveFindNode(tx + dx, ty + dy, tz) as DBNode;
            foreach (var c in Children())
                c.updateNeighbors();
        }

        private IEnumerable<DBNode> Children()
        {
            if (m_Children == null)
                yield break;
            foreach (var c in m_Children)
                if (c is DBNode n)
                    yield return n;
        }

        public string queueName()
        {
            return tx + "_" + ty + "_" + tz;
        }

        #region existence of maps
        private static readonly ConditionalWeakTable<DBTree, Dictionary<int, HashSet<long>>> s_existing = new ConditionalWeakTable<DBTree, Dictionary<int, HashSet<long>>>();

        private static long Key(int x, int y) { return ((long)x << 32) ^ (uint)y; }

        /// <summary>Whether the shown surface has a map at this tile (tile lists read once per tree and level).</summary>
        private bool HasMap()
        {
            var db = m_Tree?.db;
            if (db == null || m_Tree.m_currentGeometryMap == null)
                return false;
            var levels = s_existing.GetOrCreateValue(m_Tree);
            HashSet<long> set;
            lock (levels)
            {
                if (!levels.TryGetValue(tz, out set))
                {
                    set = new HashSet<long>();
                    foreach (var m in db.getAllMaps(m_Tree.m_currentGeometryMap.getMapFileID(db), tz))
                        set.Add(Key(m[0], m[1]));
                    levels.Add(tz, set);
                }
            }
            return set.Contains(Key(tx, ty));
        }
        #endregion

        #region loading
        /// <summary>The mesh level that keeps a tile's vertex count within 16-bit indices (at most 128 x 128 cells).</summary>
        private static int MeshLevel(Alvetro.Common.DTM.Maps.Helpers.mapInfo mi)
        {
            return Math.Max(0, mi.mapsizeShift - 7);
        }

        /// <summary>Loads the tile's depth map and builds its mesh; null when the tile has no map.</summary>
        public DBMeshInfo wLoad(PrepareData pd)
        {
            double zmin = 0, zmax = 0;
            int[] map = m_RawMap ?? pd.m_currentGeometryMap.loadGeometryMap(tx, ty, tz, ref zmin, ref zmax, pd.db);
            if (map == null)
                return null;
            int fileID = pd.m_currentGeometryMap.getMapFileID(pd.db);
            lock (MapIDs)
                MapIDs.Add(fileID);
            if (m_RawMap != null)
                pd.m_currentGeometryMap.getZRange(tx, ty, tz, ref zmin, ref zmax, pd.db);
            var mi = pd.m_mapInfo;
            var mesh = new DBMeshInfo
            {
                geometryMap = map,
                mapSize = mi.mapsize,
                cellSize_cm = m_nSize_cm / mi.mapsize,
                m_nE0_cm = m_nE0_cm,
                m_nN0_cm = m_nN0_cm,
                pX = tx,
                pY = ty,
                pZ = tz,
                dbhashcode = pd.db.getDbName().GetHashCode(),
                neighborMeshFetcher = (dx, dy) => Neighbor(dx, dy)?.m_Mesh,
            };
            int lvl = MeshLevel(mi);
            pd.m_currentGeometryMap.CreateMesh(mesh, lvl);
            if (pd.fillSecondary)
                pd.m_currentGeometryMap.fillSecondary(mesh, 1);
            mesh.BuildVertexArrays(lvl, mi);
            if (zmin <= zmax)
            {
                m_DataBox.zmin = zmin;
                m_DataBox.zmax = zmax;
                m_bZRangeKnown = true;
            }
            return mesh;
        }

        /// <summary>Loads the mesh when missing and colours it into the tile texture.</summary>
        public void wPrepare(PrepareData pd)
        {
            var mesh = m_Mesh ?? wLoad(pd);
            if (mesh == null)
            {
                m_bExists = false;
                return;
            }
            mesh.colorModeData = pd.m_currentColor.loadColorMap(tx, ty, tz, pd.db);
            double az = pd.lightSettings.m_dLightAzimuth_deg * Math.PI / 180, h = pd.lightSettings.m_dLightHeight_deg * Math.PI / 180;
            var light = new EVector3D(Math.Sin(az) * Math.Cos(h), Math.Cos(az) * Math.Cos(h), -Math.Sin(h));
            int[] angleMap = Alvetro.Common.DTM.Maps.ColorMapDisplayer.CreateLightMap(mesh, light, pd.m_mapInfo);
            pd.m_currentColor.CreateTextureMap(pd.db, mesh, out int[] texture, out int size, pd.getColors(), angleMap, pd.applyLight);
            aTextureMap = new TextureMap { values = texture, size = size };
            m_Mesh = mesh;
            m_bTextureDirty = true;
            m_bIsPrepared = true;
            // Tells the survey node's timer (DBSurvey.ColorModeRefreshCheck) that a tile is ready, so the views redraw.
            if (m_Tree != null)
                m_Tree.newNodes = true;
            if (pd.glp != null)
                pd.glp.DynamicPar.m_nNumNodesPrepared++;
        }

        /// <summary>Uses a map handed in from outside instead of the stored one on the next load.</summary>
        public void tryReplaceRawMap(int[] data)
        {
            m_RawMap = data;
            m_Mesh = null;
            m_bIsPrepared = false;
            m_bExists = true;
        }
        #endregion

        #region drawing
        public bool isOnScreen(GLParameters glp)
        {
            if (!m_bZRangeKnown)
            {
                // Heights not loaded yet: the tile is tested as a column through all depths.
                var column = new EBoundingBox(m_DataBox);
                column.zmin = -1e9;
                column.zmax = 1e9;
                return glp.Camera.CalculateClipCode(column) != ECamera.ClipCode.Outside;
            }
            return glp.Camera.CalculateClipCode(m_DataBox) != ECamera.ClipCode.Outside;
        }

        private bool WantsRefinement(GLParameters glp)
        {
            if (tz >= 32)
                return false;
            var c = glp.Camera.PositionENZ_cm;
            double dx = Math.Max(0, Math.Max(m_DataBox.xmin - c.x, c.x - m_DataBox.xmax));
            double dy = Math.Max(0, Math.Max(m_DataBox.ymin - c.y, c.y - m_DataBox.ymax));
            double dz = m_bZRangeKnown ? Math.Max(0, Math.Max(m_DataBox.zmin - c.z, c.z - m_DataBox.zmax)) : 0;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz) < m_nSize_cm * RefineDistanceFactor;
        }

        /// <summary>
        /// Collects the tiles to draw under this node: this tile when it is fine enough (or its children are not
        /// ready), else its children's. Missing meshes are queued for loading.
        /// </summary>
        public void DrawTransparentGL(GLParameters glp, bool parentDrawn, List<ScreenNode> visibleNodes)
        {
            if (tz > 0 && (!m_bExists || !(m_bExists = HasMap())))
                return;
            if (!isOnScreen(glp))
                return;
            bool refine = tz == 0 || WantsRefinement(glp);
            if (refine)
            {
                createChilds();
                var kids = new List<DBNode>();
                foreach (var c in Children())
                    if (c.HasMap() && c.isOnScreen(glp))
                        kids.Add(c);
                bool ready = kids.TrueForAll(c => c.m_Mesh != null || !c.m_bExists);
                if (ready || tz == 0 || m_Mesh == null)
                {
                    foreach (var c in kids)
                        c.DrawTransparentGL(glp, false, visibleNodes);
                    return;
                }
                foreach (var c in kids)
                    if (c.m_Mesh == null)
                        m_Tree.requestPrepare(glp, c);
            }
            if (m_Mesh == null)
            {
                m_Tree.requestPrepare(glp, this);
                return;
            }
            m_iLastDrawFrame = glp.DynamicPar.m_nFrameCount;
            visibleNodes.Add(new ScreenNode { node = this, mesh = m_Mesh, lvl = MeshLevel(m_Tree.db.m_mapInfo) });
        }

        /// <summary>Draws the mesh with the tile texture, placed relative to the camera target.</summary>
        public void drawContents(GLParameters glp, DBMeshInfo mesh, int lvl, int index)
        {
            if (mesh?.priMap == null || mesh.secMap == null)
                return;
            if (aTextureMap?.values != null && (m_bTextureDirty || !m_Texture.isValid()))
            {
                if (m_Texture == null || !m_Texture.isValid())
                    m_Texture = eGl.glGenTextures();
                eGl.BindTexture2D(m_Texture.ID);
                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear, eGl.eTextureMagFilter.Linear);
                eGl.Texture2DWrap(eGl.eTextureWrapMode.ClampToEdge);
                eGl.TexImage2DAlpha(aTextureMap.size, aTextureMap.size, aTextureMap.values);
                m_bTextureDirty = false;
            }
            float[] vertices = mesh.getVertexArray();
            int[] indices = mesh.getIndexArray(out int len);
            if (len == 0)
                return;
            EVector3D o = glp.Camera.TargetENZ_cm;
            eGl.PushMatrix();
            eGl.glTranslate(m_nE0_cm - o.x, m_nN0_cm - o.y, -o.z);
            eGl.Scale(m_nSize_cm, m_nSize_cm, 1);
            if (m_Texture != null)
            {
                eGl.EnableTexture2D();
                eGl.BindTexture2D(m_Texture.ID);
                eGl.TextureEnvMode_Replace();
            }
            GL.PushClientAttrib(ClientAttribMask.ClientVertexArrayBit);
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.VertexPointer(3, VertexPointerType.Float, 0, vertices);
            GL.DrawElements(PrimitiveType.Triangles, len, DrawElementsType.UnsignedInt, indices);
            GL.PopClientAttrib();
            if (m_Texture != null)
                eGl.DisableTexture2D();
            eGl.PopMatrix();
            glp.DynamicPar.m_nNumNodesDrawn++;
        }
        #endregion

        #region housekeeping
        /// <summary>Drops loaded data (reloadData: the meshes too) so the tiles are prepared again.</summary>
        public void Reset(GLParameters glp, bool reloadData)
        {
            if (reloadData)
            {
                if (tz == 0 && m_Tree != null)
                    s_existing.Remove(m_Tree);
                m_Mesh = null;
                m_RawMap = null;
                m_bExists = true;
            }
            aTextureMap = null;
            m_bIsPrepared = false;
            foreach (var c in Children())
                c.Reset(glp, reloadData);
        }

        /// <summary>Marks the textures for rebuilding and keeps what is drawn until then.</summary>
        public void ResetSoft(GLParameters glp)
        {
            m_bIsPrepared = false;
            if (m_Mesh != null && glp != null && isOnScreen(glp))
                m_Tree.requestPrepare(glp, this);
            foreach (var c in Children())
                c.ResetSoft(glp);
        }

        /// <summary>Frees the tile's data and texture.</summary>
        public void Clear()
        {
            m_Mesh = null;
            aTextureMap = null;
            m_bIsPrepared = false;
            eGl.glDeleteTextures(m_Texture);
            m_Texture = null;
            if (m_Tree?.m_DrawEnv?.glp != null)
                m_Tree.m_DrawEnv.glp.DynamicPar.m_nNumNodesCleared++;
        }

        public override void Dispose()
        {
            base.Dispose();
            Clear();
        }

        /// <summary>Nodes holding data, for the tree to clear the least recently drawn.</summary>
        public void CollectCleanCandidates(List<DBNode> nodes, GLParameters glp, DBNode parent)
        {
            if (m_Mesh != null)
                nodes.Add(this);
            foreach (var c in Children())
                c.CollectCleanCandidates(nodes, glp, this);
        }

        public void CollectNodes(List<DBNode> nodes)
        {
            nodes.Add(this);
            foreach (var c in Children())
                c.CollectNodes(nodes);
        }

        /// <summary>
        /// Adds where the ray from source along direction (cm) meets the loaded meshes of this node and its
        /// children, one point per tile hit (the nearest), with its tree level, normal and distance from source.
        /// </summary>
        public void CollectTerrainIntersections3D(EVector3D source, EVector3D direction, List<EMouseIntersectionPoint3D> hits)
        {
            if (!RayHitsBox(source, direction))
                return;
            if (m_Mesh?.priMap != null)
            {
                float[] v = m_Mesh.getVertexArray();
                int[] idx = m_Mesh.getIndexArray(out int len);
                double best = double.MaxValue;
                EVector3D bestN = null;
                for (int i = 0; i + 2 < len; i += 3)
                {
                    EVector3D a = Vertex(v, idx[i]), b = Vertex(v, idx[i + 1]), c = Vertex(v, idx[i + 2]);
                    EVector3D e1 = b - a, e2 = c - a, p = direction.cross(e2);
                    double det = e1.dot(p);
                    if (Math.Abs(det) < 1e-12)
                        continue;
                    EVector3D s = source - a, q = s.cross(e1);
                    double u = s.dot(p) / det, w = direction.dot(q) / det, t = e2.dot(q) / det;
                    if (u < 0 || w < 0 || u + w > 1 || t < 0 || t >= best)
                        continue;
                    best = t;
                    bestN = e1.cross(e2);
                }
                if (bestN != null)
                {
                    EVector3D hit = source + direction * best;
                    bestN = bestN.normalize();
                    if (bestN.z < 0)
                        bestN = -bestN;
                    hits.Add(new EMouseIntersectionPoint3D { x = hit.x, y = hit.y, z = hit.z, m_N = bestN, node = this, treeLevel = tz, m_dCameraDistance_cm = best * direction.Length });
                }
            }
            foreach (var c in Children())
                c.CollectTerrainIntersections3D(source, direction, hits);
        }

        private EVector3D Vertex(float[] v, int i)
        {
            return new EVector3D(m_nE0_cm + v[3 * i] * (double)m_nSize_cm, m_nN0_cm + v[3 * i + 1] * (double)m_nSize_cm, v[3 * i + 2]);
        }

        // Slab test against the data box (a column through all depths while the heights are not known).
        private bool RayHitsBox(EVector3D o, EVector3D d)
        {
            double t0 = 0, t1 = double.MaxValue;
            double[] lo = { m_DataBox.xmin, m_DataBox.ymin, m_bZRangeKnown ? m_DataBox.zmin : -1e9 };
            double[] hi = { m_DataBox.xmax, m_DataBox.ymax, m_bZRangeKnown ? m_DataBox.zmax : 1e9 };
            double[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z };
            for (int k = 0; k < 3; k++)
            {
                if (Math.Abs(ds[k]) < 1e-12)
                {
                    if (os[k] < lo[k] || os[k] > hi[k])
                        return false;
                    continue;
                }
                double a = (lo[k] - os[k]) / ds[k], b = (hi[k] - os[k]) / ds[k];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
                if (t0 > t1)
                    return false;
            }
            return true;
        }

        /// <summary>Widens min..max (cm) by the height ranges of the tiles drawn in frame currentFrame.</summary>
        public void collectMinMaxZOnScreen(int currentFrame, ref int min, ref int max)
        {
            if (m_iLastDrawFrame == currentFrame && m_bZRangeKnown)
            {
                min = Math.Min(min, (int)Math.Floor(m_DataBox.zmin));
                max = Math.Max(max, (int)Math.Ceiling(m_DataBox.zmax));
            }
            foreach (var c in Children())
                c.collectMinMaxZOnScreen(currentFrame, ref min, ref max);
        }

        /// <summary>Logs a line per node of the tree under this one (indented by level): tile, state and last frame drawn.</summary>
        public void DEBUG_ALL_NODES(Action<string> log, string indent)
        {
            log(indent + queueName() + (m_Mesh != null ? " mesh" : "") + (m_bIsPrepared ? " prepared" : "") + (m_bIsLoading ? " loading" : "")
                + (m_bExists ? "" : " empty") + " frame " + m_iLastDrawFrame);
            foreach (var c in Children())
                c.DEBUG_ALL_NODES(log, indent + "  ");
        }

        /// <summary>Nearer to the root loads first, then by position.</summary>
        public int loadPriorityCompareTo(DBNode other)
        {
            int c = tz.CompareTo(other.tz);
            if (c != 0)
                return c;
            c = tx.CompareTo(other.tx);
            return c != 0 ? c : ty.CompareTo(other.ty);
        }
        #endregion

        /// <summary>
        /// The depth at e, n (cm) from the finest loaded tile there; interpolate blends the four nearest cells.
        /// iZ stays as it is where no tile has a value.
        /// </summary>
        public void GetFastZ(double e, double n, ref int iZ, bool interpolate)
        {
            if (e < m_nE0_cm || e >= m_nE1_cm || n < m_nN0_cm || n >= m_nN1_cm)
                return;
            var m = m_Mesh;
            if (m?.geometryMap != null)
            {
                double u = (e - m_nE0_cm) * m.mapSize / m_nSize_cm - (interpolate ? 0.5 : 0);
                double v = (n - m_nN0_cm) * m.mapSize / m_nSize_cm - (interpolate ? 0.5 : 0);
                int x = (int)Math.Floor(u), y = (int)Math.Floor(v);
                if (!interpolate)
                {
                    int z = m.pickPixel(x, y);
                    if (z != int.MinValue) iZ = z;
                }
                else
                {
                    double fx = u - x, fy = v - y, sum = 0, wsum = 0;
                    for (int j = 0; j < 2; j++)
                        for (int i = 0; i < 2; i++)
                        {
                            int z = m.pickPixel(x + i, y + j);
                            if (z == int.MinValue) continue;
                            double w = (i == 0 ? 1 - fx : fx) * (j == 0 ? 1 - fy : fy);
                            sum += w * z;
                            wsum += w;
                        }
                    if (wsum > 0) iZ = (int)Math.Round(sum / wsum);
                }
            }
            foreach (var c in Children())
                c.GetFastZ(e, n, ref iZ, interpolate);
        }

        #region file colours
        private static long ColorKey(int fileID, int dbHash) { return ((long)dbHash << 32) ^ (uint)fileID; }

        /// <summary>The colour (0xRRGGBB) of a source file; a file without one gets a colour made from its ID.</summary>
        public static int getColor(int fileID, int dbHash)
        {
            lock (colors)
            {
                if (!colors.TryGetValue(ColorKey(fileID, dbHash), out int c))
                {
                    double hue = (fileID * 0.618033988749895) % 1.0;
                    c = HueToRgb(hue);
                    colors.Add(ColorKey(fileID, dbHash), c);
                }
                return c;
            }
        }

        public static void setColor(int fileID, int dbHash, int color)
        {
            lock (colors)
                colors[ColorKey(fileID, dbHash)] = color;
        }

        /// <summary>Draws the records as red points, relative to the camera target like all geometry here.</summary>
        public static void drawPoints(List<Alvetro.Common.BasicStructure.DatabaseRecord> points, GLParameters Glp)
        {
            var mcenter = Glp.Camera.TargetENZ_cm;
            eGl.glColor(255, 0, 0);
            eGl.BeginPoints();
            foreach (var p in points)
                eGl.glVertex(p.X - mcenter.x, p.Y - mcenter.y, p.Z - mcenter.z);
            eGl.End();
        }

        private static int HueToRgb(double hue)
        {
            double h = hue * 6;
            int i = (int)h;
            double f = h - i;
            int up = (int)(255 * f), down = 255 - up;
            switch (i % 6)
            {
                case 0: return (255 << 16) | (up << 8);
                case 1: return (down << 16) | (255 << 8);
                case 2: return (255 << 8) | up;
                case 3: return (down << 8) | 255;
                case 4: return (up << 16) | 255;
                default: return (255 << 16) | down;
            }
        }
        #endregion
    }
}
