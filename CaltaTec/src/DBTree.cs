/////////////////////////////////////////////////////////// DBTree ////////////////////////////////////////////////////////
using CaltaTec.Maps;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CaltaTec
{
    /// <summary>
    /// Per-database view tree. It owns the root DBNode and the current geometry and color
    /// displayers. Each frame it detects changed settings, resets nodes, draws the visible nodes
    /// and raw points, and then evicts nodes that have not been drawn recently. It also forwards
    /// height queries to the database.
    /// </summary>
    public class DBTree : DBBaseTree
    {
        #region Variables
        public DBNode root;
        public bool newNodes = false;
        public GeometryMapDisplayer m_currentGeometryMap;
        public ColorMapDisplayer m_currentColor;
        public CleanColor m_Clean;
        /// <summary>
        /// drawParams keeps last frame's settings by position, and drawParams_index is the slot
        /// being compared. Every frame must therefore test the same values in the same order.
        /// </summary>
        private int drawParams_index = 0;
        /// <summary>
        /// When set, DrawTransparentGL skips tree traversal, statistics, neighbor updates and
        /// cleaning, and redraws lastDraw unchanged.
        /// </summary>
        public bool FREEZE = false;
        private List<object> drawParams = new List<object>();
        /// <summary>
        /// Sorted visible nodes from the most recent non-frozen frame.
        /// </summary>
        List<DBNode.ScreenNode> lastDraw;
        public DrawEnv m_DrawEnv = new DrawEnv();
        public NaviModelBaseDB db { get { return dbQ; } }
        private string Id { get; set; }
        public dbRawPointPainter m_rawPoints;
        public rawPointStats drawnPointsStats = new rawPointStats();
        public bool m_bDrawSurface = true;
        #endregion
        #region Construction
        /// <summary>
        /// With a null database the constructor returns before root and the displayers are created.
        /// Any surface other than "Minimum" or "Maximum", including null, gets the average
        /// displayer.
        /// </summary>
        public DBTree(NaviModelBaseDB db, string surface = null) : base(db)
        {
            if (db == null)
                return;
            Id = Guid.NewGuid().ToString();
            m_DrawEnv.dbtree = this;
            root = new DBNode(this, 0, 0, 0);
            if(surface == "Minimum") m_currentGeometryMap      = new GeoMode_MinDisplayer(db.m_mapInfo);
            if(surface == "Maximum") m_currentGeometryMap      = new GeoMode_MaxDisplayer(db.m_mapInfo);
            if (m_currentGeometryMap == null) m_currentGeometryMap = new GeoMode_AverageDisplayer(db.m_mapInfo);
        }
        public int getTileResolution_px() => db.m_mapInfo.mapsize;
        #endregion
        #region Destruction
        /// <summary>
        /// Queued draw commands are stopped first, before the nodes they reference are disposed.
        /// </summary>
        public override void Dispose()
        {
            StopAllDrawingCommands();
            root.Dispose();
            base.Dispose();
        }
        private void StopAllDrawingCommands()
        {
            if (m_DrawEnv?.glp?.m_DrawCmds != null)
                m_DrawEnv.glp.m_DrawCmds.StopAllCommandsContainingId(Id);
        }

        #endregion
        #region Preprepare
        /// <summary>
        /// Runs as a queued draw command. obj is the array built in requestPrepare: {node,
        /// PrepareData}. The loading flag is cleared only after wPrepare returns.
        /// </summary>
        private void doPreprepare(object obj, progressCallback progress)
        {
            object[] oA = (object[])obj;
            DBNode n = oA[0] as DBNode;
            PrepareData pD = oA[1] as PrepareData;
            n.wPrepare(pD);
            n.m_bIsLoading = false;
        }
        /// <summary>
        /// m_bIsLoading keeps a node from being queued twice. The command name carries Id so
        /// StopAllCommandsContainingId can cancel it.
        /// </summary>
        public bool requestPrepare(GLParameters glp, DBNode n)
        {
            if (n.m_bIsLoading) return false;
            PrepareData pD = PrepareData.FromDrawEnv(m_DrawEnv);
            if (pD == null) return false;
            n.m_bIsLoading = true;
            glp.m_DrawCmds_Add(Id + " wPrepare " + n.queueName(), doPreprepare, new object[] { n, pD });
            return true;
        }
        /// <summary>
        /// Queues only when the command queue is empty, so background preparation never piles up
        /// behind other work.
        /// </summary>
        public bool softRequestPrepare(GLParameters glp, DBNode n)
        {
            if (glp.m_DrawCmds.queueSize() > 0)
                return false;
            return requestPrepare(glp, n);
        }

        #endregion
        #region OpenGl
        /// <summary>
        /// Local bChange here means "unchanged". Ints and doubles compare by value, vectors with
        /// equalTo, and displayers by reference. A differing value is stored in the slot, and a new
        /// slot is appended and counts as changed. On the first frame every call therefore returns
        /// true.
        /// </summary>
        private bool testParamChanged(object obj)
        {
            bool bChange = true;
            Type t = obj?.GetType();
            if (drawParams.Count > drawParams_index)
            {
                if (obj == null)
                    bChange = drawParams[drawParams_index] == null;
                else if (t == typeof(int))
                    bChange = (int)obj == (int)drawParams[drawParams_index];
                else if (t == typeof(double))
                    bChange = (double)obj == (double)drawParams[drawParams_index];
                else if (obj is EVector3D)
                    bChange = ((EVector3D)obj).equalTo((EVector3D)drawParams[drawParams_index]);
                else if (obj is ColorMapDisplayer || obj is GeometryMapDisplayer)
                    bChange = obj == drawParams[drawParams_index];
                else
                    bChange = obj.Equals(drawParams[drawParams_index]);
                if (!bChange)
                    drawParams[drawParams_index] = obj;

            }
            else
            {
                drawParams.Add(obj);
            }
            drawParams_index++;
            return !bChange;
        }
        /// <summary>
        /// Bit 1 covers lighting, contour and color settings and means data reload. Bit 2 covers
        /// fill mode, the identity of either displayer, and needsReload, and means a raster reset.
        /// Bit 4 covers raw point color mode. Every test runs in its own if, so all slots stay
        /// aligned even after an earlier change.
        /// </summary>
        private int getResetCode(GLParameters Glp)
        {
            int bChange = 0;
            drawParams_index = 0;
            if (testParamChanged(Glp.StaticPar.lightSettings.m_dSpecularIntensity_pct)) bChange |= 1;
            if (testParamChanged(Glp.StaticPar.lightSettings.m_dDiffuseRange_deg)) bChange |= 1;
            if (testParamChanged(Glp.StaticPar.lightSettings.m_dLightHeight_deg)) bChange |= 1;
            if (testParamChanged(Glp.StaticPar.lightSettings.m_dLightAzimuth_deg)) bChange |= 1;
            if (testParamChanged(Glp.StaticPar.lightSettings.m_dSpecularOpening_deg)) bChange |= 1;
            if (testParamChanged(m_DrawEnv.contourSettings.hash())) bChange |= 1;
            if (testParamChanged(Glp.StaticPar.lightSettings.m_bLightEnabled ? 1 : 0)) bChange |= 1;
            if (testParamChanged(m_currentColor.settingsCode)) bChange |= 1;
            if (testParamChanged(Glp.StaticPar.m_bFillSecondary ? 1 : 0)) bChange |= 2;
            if (testParamChanged(Glp.StaticPar.m_eRawPointsColorMode)) bChange |= 4;
            if (testParamChanged(m_currentColor)) bChange |= 2;
            if (testParamChanged(m_currentGeometryMap)) bChange |= 2;
            if (m_currentColor.needsReload()) bChange |= 2;
            return bChange;
        }

        public void collectRawPoints(List<DatabaseRecord> pts,ERect r,bool noDiskAccess, GLParameters Glp, bool cleanAllAfterUse)
        {
            if (m_rawPoints == null) return;
            m_rawPoints.getRawPoints(pts, r.GetPolygon(), noDiskAccess, Glp);
        }
        public void collectRawPoints(List<DatabaseRecord> pts, EPolygon2D poly, bool noDiskAccess, GLParameters Glp, bool cleanAllAfterUse)
        {
            if (m_rawPoints == null) return;
            m_rawPoints.getRawPoints(pts, poly, noDiskAccess, Glp);
        }

        public void DrawTransparentGL(GLParameters Glp)
        {
            int res = getResetCode(Glp);
            if (res > 0)
            {
                // Raster or data changes reset the whole tree. The raw point reset applies only
                // when bit 4 is the sole change.
                bool bReloadData = (res&1)!=0;
                bool bResetRaster = (res&2)!=0;
                bool bResetRawPoints = (res&4)!=0;

                if (bResetRaster || bReloadData)
                {
                    root.Reset(Glp, bResetRaster);
                }
                else if (bResetRawPoints)
                {
                    m_rawPoints?.reset(true, false);
                }
            }
            // Matched by PopAttributes at the end of this method.
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.TextureBit);

            if (Glp.StaticPar.Fog)
                Glp.EnableFog();

            // Linear texture generation with planes (1,0,0,0) and (0,1,0,0), since scale 1 and
            // offsets 0 are fixed here.
            double s = 1;
            double x = 0;
            double y = 0;
            double[] vec = { s, 0, 0, x };
            double[] vec2 = { 0, s, 0, y };
            eGl.EnableTextureGen_Linear(vec, vec2);

            if (Glp.StaticPar.m_bShowRawStatistics)
                drawnPointsStats.setMode(rawPointStats.statMode.Full);
            else
                drawnPointsStats.setMode(rawPointStats.statMode.Simple);
            // Draw Tree
            if (!FREEZE)
            {
                // Traversal only collects visible nodes. Drawing happens below in sorted order, so
                // a frozen frame can reuse the list.
                List<DBNode.ScreenNode> visibleNodes = new List<DBNode.ScreenNode>();
                root.DrawTransparentGL(Glp, false, visibleNodes);
                visibleNodes.Sort();
                lastDraw = visibleNodes;
            }

            // The raw point painter is created lazily and recreated by Reset.
            if (m_rawPoints == null)
                m_rawPoints = new dbRawPointPainter(this);
            if (Glp.StaticPar.m_bDrawRawPoints)
                m_rawPoints.DrawTransparentGL(Glp);

            int i = 0;
            if (m_bDrawSurface && lastDraw != null)
            {
                foreach (DBNode.ScreenNode n in lastDraw)
                {
                    // i is the running draw position handed to each node.
                    n.node.drawContents(Glp, n.mesh, n.lvl, i++);
                }
            }

            if (!FREEZE)
            {
                if (Glp.StaticPar.m_bDrawRawPoints)
                    drawnPointsStats.showDrawnPointsStatistics(Glp, db);
                root.updateNeighbors();
                // Clean
                Cleaning(Glp);
            }

            eGl.PopAttributes();
            drawnPointsStats.reset();
            return;
        }
        /// <summary>
        /// Keeps the 500 most recently drawn candidates and clears the rest. For example, 620
        /// candidates leave 120 cleared. The sort puts the newest frames first and, on equal
        /// frames, lower tz first, so deeper stale nodes go before coarser ones.
        /// </summary>
        private void Cleaning(GLParameters Glp)
        {
            List<DBNode> visibleNodes = new List<DBNode>();
            root.CollectCleanCandidates(visibleNodes, Glp, null);

            int clean_amount = 500;
            if (visibleNodes.Count > clean_amount)
            {
                visibleNodes.Sort(new nodeComare());
                for (int i = clean_amount; i < visibleNodes.Count; i++)
                    visibleNodes[i].Clear();
            }
        }

        private class nodeComare : IComparer<DBNode>
        {
            public int Compare(DBNode x, DBNode y)
            {
                int c = y.m_iLastDrawFrame.CompareTo(x.m_iLastDrawFrame);
                if (c != 0)
                    return c;
                c = x.tz.CompareTo(y.tz);
                return c;
            }
        }
        #endregion
        #region Fast DTM
        /// <summary>
        /// Returns int.MinValue when no node supplies a height at that position.
        /// </summary>
        public int GetFastZ(double e, double n, bool interpolate)
        {
            int iZ = int.MinValue;
            root.GetFastZ(e, n, ref iZ, interpolate);
            return iZ;
        }

        #endregion
        #region Handle
        /// <summary>
        /// Reset and ResetSoft replace the raw point painter. ResetRawPoints only resets the
        /// existing one and creates none.
        /// </summary>
        public void Reset(GLParameters Glp, bool reloadData)
        {
            if (m_rawPoints != null)
                m_rawPoints.reset(true, true);
            m_rawPoints = new dbRawPointPainter(this);
            root.Reset(Glp, reloadData);
        }
        public void ResetSoft(GLParameters Glp)
        {
            if (m_rawPoints != null)
                m_rawPoints.reset(true, true);
            m_rawPoints = new dbRawPointPainter(this);
            root.ResetSoft(Glp);
        }
        public void ResetRawPoints(bool loadFromDisk)
        {
            if (m_rawPoints != null)
                m_rawPoints.reset(true, true);
        }

        #endregion
        #region DTM
        /// <summary>
        /// Samples the line every cellSize units, plus its end point. For example, length 1000 with
        /// cellSize 300 gives n=3, so points at r=0, 1/3, 2/3 and the end. If the line is shorter
        /// than one cell, only the end point remains. Points still at int.MinValue after GetDTMZ
        /// have no height and are removed, and i steps back to re-check the shifted entry.
        /// </summary>
        public List<EVector3D> getCrossProfile(EVector2D begin, EVector2D end, GeometryMapDisplayer disp)
        {
            List<EVector3D> prof = new List<EVector3D>();

            EVector2D d = end - begin;
            int c = db.cellSize;
            int n = (int)(d.Length / c);
            for (int i = 0; i < n; i++)
            {
                double r = (double)i / n;
                prof.Add(new EVector3D(begin.x + d.x * r, begin.y + d.y * r, 0));
            }
            prof.Add(new EVector3D(end.x, end.y, 0));
            GetDTMZ(prof, 0, prof.Count - 1, 0, null, disp.GetMapFilename(), null);
            for (int i = 0; i < prof.Count; i++)
            {
                if (prof[i].z == int.MinValue)
                {
                    prof.RemoveAt(i);
                    i--;
                }
            }
            return prof;
        }
        /// <summary>
        /// Static variant that works on a caller-supplied database, for example one per thread. It
        /// does nothing without one.
        /// </summary>
        public static void GetDTMZ(IntMap map, Transform t, EPolygon2D bounding, geometryProgress cb, int mapid, NaviModelBaseDB threadDB)
        {
            if (threadDB == null)
                return;
            threadDB.GetDTMZ(map, t, bounding, cb, mapid);
        }

        public void GetDTMZ(List<EVector3D> vEN, int iBeg, int iEnd, int nCellSize, geometryProgress progressCallback, string mapname, pixelHandler lastPixelHandler = null)
        {
            NaviModelBaseDB db = this.db;
            if (db == null)
                return;
            db.GetDTMZ(vEN,mapname, iBeg, iEnd, nCellSize, progressCallback, lastPixelHandler);
        }

        public int GetDTMZ(EVector3D PointPosition, int nCellSize, GeometryMapDisplayer disp, pixelHandler lastPixelHandler = null)
        {
            NaviModelBaseDB db = this.db;
            if (db == null)
                return int.MinValue;
            return db.GetDTMZ(PointPosition, nCellSize, disp, lastPixelHandler);
        }
        #endregion
        #region Borrowed Results
        /// <summary>
        /// Reflects the last non-frozen draw: true only if at least one node was visible.
        /// </summary>
        public bool isOnScreen()
        {
            if (lastDraw == null)
                return false;
            if (lastDraw.Count == 0)
                return false;
            return true;
        }
        /// <summary>
        /// Applies tile data produced elsewhere. Tiles from a different map file are ignored. The
        /// raw map is replaced only when the found node is at the tile's exact level. Visible nodes
        /// are re-prepared in the background, and hidden nodes are reset instead.
        /// </summary>
        public void replaceMap(GLParameters glp,DTMTileInfo dtmTile,int[] data)
        {
            if (m_currentGeometryMap.getMapFileID(db) != dtmTile.mapID)
                return;
            DBNode n = (DBNode)root.diveFindNode(dtmTile.tX, dtmTile.tY, dtmTile.level);
            if (n == null)
                return;
            if (n.tz == dtmTile.level)
                n.tryReplaceRawMap(data);
            if (n.isOnScreen(glp))
                requestPrepare(glp, n);
            else
                n.Reset(glp, false);
        }
        /// <summary>
        /// Returns the node's current geometry grid, or null if the node, its mesh or the grid is
        /// missing.
        /// </summary>
        public int[] tryGetMap(int x,int y,int z)
        {
            DBNode n = (DBNode)root.diveFindNode(x,y,z);
            if (n == null) return null;
            DBMeshInfo m = n.m_Mesh;
            if (m == null) return null;
            if (m.geometryMap == null) return null;
            return m.geometryMap;
        }
        #endregion

        #region Run Methods
        /// <summary>
        /// Prepares a temporary node synchronously with the current draw environment and turns its
        /// texture into a square bitmap. The side is the square root of the pixel count, for
        /// example 65536 pixels give 256.
        /// </summary>
        public Bitmap createNodeBitmap(int[] xyz)
        {
            PrepareData pD = PrepareData.FromDrawEnv(m_DrawEnv);
            if (pD == null)  return null;
            DBNode n = new DBDummyNode(this,xyz[0],xyz[1],xyz[2],true,pD);
            n.wPrepare(pD);
            if(n.m_Mesh==null) return null;
            if(n.aTextureMap == null)  return null;
            if(n.aTextureMap.values == null) return null;
            int[] data = n.aTextureMap.values;
            int texRes = (int)Math.Sqrt(data.Length);
            Bitmap b = EUtil.getBitmapFromPixelsFlipped(data, texRes, texRes);
            n.Dispose();
            return b;
        }
        /// <summary>
        /// Same as createNodeBitmap, but with the given color mode instead of the current one, and
        /// it returns the mesh's color values.
        /// </summary>
        public double[] GetNodeData(int x,int y,int z,ColorMapDisplayer colormode)
        {
            PrepareData pD = PrepareData.FromDrawEnv(m_DrawEnv);
            if (pD == null) return null;
            pD.m_currentColor = colormode;
            DBNode n = new DBDummyNode(this, x, y, z,true, pD);
            n.wPrepare(pD);
            if(n.m_Mesh?.colorMapValues == null) return null;
            double[] data = n.m_Mesh.colorMapValues;
            n.Dispose();
            return data;
        }
        #endregion
    }

    /// <summary>
    /// Per-source depth statistics for the points drawn in one frame, keyed by file ID.
    /// DrawTransparentGL clears them after each frame.
    /// </summary>
    public class rawPointStats
    {
        /// <summary>
        /// Keeps running sums so the mean and deviation need no stored samples. It compares by
        /// fileID, so any instance can serve as the sort comparer.
        /// </summary>
        public class fileStatistics : IComparer<fileStatistics>
        {
            public int Samples { get { return _N; } }
            public int fileID = -1;
            public double mean;
            public double stddev;
            public double min = int.MaxValue;
            public double max = int.MinValue;
            private double _X, _XSQ;
            private int _N;
            public fileStatistics() { }
            public fileStatistics(int fileID)
            {
                this.fileID = fileID;
            }
            /// <summary>
            /// Population statistics: mean = sum/N and stddev = sqrt(sum of squares/N - mean²). For
            /// example, 2 and 4 give mean 3 and sqrt(10-9) = 1.
            /// </summary>
            public void calc()
            {
                double n = _X; n /= _N;
                mean = n;
                n = _XSQ; n /= _N;
                stddev = Math.Sqrt(n - (mean * mean));
            }
            public void Add(double p)
            {
                _X += p;
                _XSQ += p * p;
                _N++;
                if (p > max) max = p;
                if (p < min) min = p;
            }
            public void AddRange(IEnumerable<int> pts)
            {
                foreach (int p in pts)
                    Add(p);
            }
            /// <summary>
            /// Merges another set by adding its sums and widening min and max. The result matches
            /// adding its samples one by one.
            /// </summary>
            public void AddRange(fileStatistics stat)
            {
                _X += stat._X;
                _XSQ += stat._XSQ;
                _N += stat._N;
                if (stat.min < min) min = stat.min;
                if (stat.max > max) max = stat.max;
            }
            public int Compare(fileStatistics x, fileStatistics y)
            {
                return x.fileID.CompareTo(y.fileID);
            }
        }
        public enum statMode { Simple, Full }
        statMode currentMode;
        Dictionary<int, fileStatistics> stats = new Dictionary<int, fileStatistics>();
        public rawPointStats() { }
        public void setMode(statMode mode)
        {
            currentMode = mode;
        }
        public void reset()
        {
            stats.Clear();
        }
        /// <summary>
        /// depths and fileids are parallel arrays. int.MinValue depths are skipped. The last entry
        /// is cached, so runs of the same file ID skip the dictionary lookup.
        /// </summary>
        public void addStats(double[] depths, int[] fileids)
        {
            fileStatistics fs = null;
            int lastFileID = -1;
            for (int i = 0; i < depths.Length; i++)
            {
                double p = depths[i];
                if (p != int.MinValue)
                {
                    int fileid = fileids[i];
                    if (fileid != lastFileID)
                    {
                        lastFileID = fileid;
                        if (!stats.TryGetValue(lastFileID, out fs))
                        {
                            fs = new fileStatistics(lastFileID);
                            stats.Add(lastFileID, fs);
                        }
                    }
                    fs.Add(p);
                }
            }
        }
        public void add(fileStatistics fs,double depth)
        {
            fs.Add(depth);
        }
        public void addPoints(IEnumerable<DatabaseRecord> points)
        {
            foreach (DatabaseRecord drp in points)
                addPoint(drp);
        }
        /// <summary>
        /// Rejected points are not counted. Entries are keyed by sourceID and fed with depth_cm.
        /// </summary>
        public void addPoint(DatabaseRecord p)
        {
            if (p.IsRejected) return;
            fileStatistics fs = null;
            if(!stats.TryGetValue(p.sourceID,out fs))
            {
                fs = new fileStatistics(p.sourceID);
                stats.Add(p.sourceID, fs);
            }
            fs.Add(p.depth_cm);
        }
        /// <summary>
        /// Right-aligns a number in exactly n characters with a leading space as the sign slot,
        /// truncating on the right. For example, 12.5 with n=7 gives " 12.500000" cut to " 12.500".
        /// </summary>
        private string fixedConv(double d,int n)
        {
            string s = d.ToString("F6");
            if(s[0]!='-')
                s=" "+s;
            while (s.Length < n)
                s = " " + s;
            return s.Substring(0, n);
        }
        /// <summary>
        /// Integer version with the same layout. For example, 42 with n=4 gives "  42".
        /// </summary>
        private string fixedConv(int i, int n)
        {
            string s = i.ToString();
            if (s[0] != '-')
                s = " " + s;
            while (s.Length < n)
                s = " " + s;
            return s.Substring(0, n);
        }
        public static List<fileStatistics> getStats(IEnumerable<DatabaseRecord> points)
        {
            rawPointStats r = new rawPointStats();
            r.setMode(statMode.Full);
            r.addPoints(points);
            return r.getStats();
        }
        /// <summary>
        /// Returns the entries sorted by file ID, or an empty list.
        /// </summary>
        public List<fileStatistics> getStats()
        {
            List<fileStatistics> l = new List<fileStatistics>();
            foreach (KeyValuePair<int, fileStatistics> kvp in stats)
            {
                l.Add(kvp.Value);
            }
            if (l.Count == 0)
                return l;
            l.Sort(l[0]);
            return l;
        }
        /// <summary>
        /// Full mode prints a table with one row per file. Depths are divided by 100, so centimetre
        /// values print in metres. Simple mode prints only the count and the name. Both modes use a
        /// color box derived from the file ID and the database name's hash.
        /// </summary>
        public void showDrawnPointsStatistics(GLParameters Glp, NaviModelBaseDB db)
        {
            if (stats.Count < 1)
                return;
            List<fileStatistics> l = getStats();
            if (currentMode == statMode.Full)
            {
                Glp.AddMessage(@"[%FIXED%]Points    Mean    Diff     Max     Min  std.dev");
                double lastMean = 1e100;
                int maxPoints = 1;
                foreach (fileStatistics fs in l)
                {
                    if (fs.Samples > maxPoints)
                        maxPoints = fs.Samples;
                }
                // Width of the count column: the digits of the largest count plus one for the sign
                // slot. For example, 1234 loops four times and gives 5.
                int numDigits = 1;
                while (maxPoints > 0)
                {
                    numDigits++;
                    maxPoints = maxPoints / 10;
                }

                foreach (fileStatistics fs in l)
                {
                    fs.calc();
                    // 1e100 flags the first row, which shows a difference of 0. Each later row
                    // shows its mean minus the previous row's mean.
                    if (lastMean > 1e99)
                        lastMean = 0;
                    else
                        lastMean = fs.mean - lastMean;
                    string n = db.getFileName(fs.fileID);
                    Glp.AddMessage(n + "  [%BOX " + DBNode.getColor(fs.fileID, db.getDbName().GetHashCode()).ToString() + "%] [%FIXED%]" + fixedConv(fs.Samples, numDigits) + " " + fixedConv(fs.mean / 100.0, 7) + " " + fixedConv(lastMean / 100.0, 7) + " " + fixedConv(fs.max / 100.0, 7) + " " + fixedConv(fs.min / 100.0, 7) + " " + fixedConv(fs.stddev / 100.0, 7));
                    lastMean = fs.mean;
                }
            }
            else
            {
                foreach (fileStatistics fs in l)
                {
                    string n = db.getFileName(fs.fileID);
                    Glp.AddMessage("(" + fs.Samples.ToString() + ") " + n + " [%BOX " + DBNode.getColor(fs.fileID, db.getDbName().GetHashCode()).ToString() + "%]");
                }
            }
        }
    }
}
