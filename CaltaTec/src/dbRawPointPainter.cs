/*
 * Draws raw database points around the camera target from a grid of square tiles held in a shared
 * cache, and collects the points inside a polygon from the same tiles. Each DrawTransparentGL call
 * sets up one of three colouring setups, picks the tiles around the target with the central ones
 * first, and draws the loaded ones through recorded play lists in order of depth along the camera
 * axis. Tiles not accessed for 10 frames are then dropped from the cache. Tiles load either in
 * background tasks, started only while fewer than two loads are counted, or synchronously for
 * polygon queries. Mouse picking only tests tiles drawn in the current frame, and the scan overlay
 * works on whatever point arrays the cache holds.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using CaltaTec.Maps;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CaltaTec
{
    /// <summary>
    /// Tiles are addressed by integer indices (X, Y) and cover X*yellowBoxSize_cm to
    /// (X+1)*yellowBoxSize_cm in easting, and likewise in northing with Y.
    /// </summary>
    public class dbRawPointPainter
    {
        private DBTree m_tree;
        /// <summary>
        /// Keyed by keyfromxy(X, Y). Every access is wrapped in lock(cache), because background
        /// loads, polygon queries and the render loop all reach it.
        /// </summary>
        private Dictionary<long, PointBox> cache = new Dictionary<long, PointBox>();
        /// <summary>
        /// Edge length of one tile in cm, derived once in the constructor.
        /// </summary>
        private int yellowBoxSize_cm;
        /// <summary>
        /// Created on the first depth-coloured frame and reused afterwards. It stays null until
        /// then, which PointBox.DrawGL checks for.
        /// </summary>
        private DepthColorTexture rainbowTexture;

        public dbRawPointPainter(DBTree tree)
        {
            if (tree == null)
            {
                throw new Exception("NullTree");
            }

            m_tree = tree;

var db = tree.db;
            if (db == null)
            {
                throw new Exception("NullDBIO");
            }

            // Integer arithmetic, so an odd product is truncated. For example, cellSize 50 and
            // mapsize 201 give 50*201/2 = 5025 cm.
            yellowBoxSize_cm = db.cellSize * db.m_mapInfo.mapsize / 2;
        }

        public void DrawTransparentGL(GLParameters Glp)
        {
            // This outer push of the current colour is matched by the last PopAttributes of the
            // method. The plain-colour branch below pushes and pops its own set inside it.
            eGl.PushAttributes(
                eGl.AttributeMask.CurrentBit
                );

            eGl.glColor(255, 255, 255, 255);

            // Point size comes in pixels and is clamped below at 1 px, so a zero or negative
            // setting still draws visible points.
            double pointsize = Glp.StaticPar.m_dRawPointsCubeSize_px;
            if (pointsize < 1.0)
            {
                pointsize = 1.0;
            }

            // Records which setup is active: 1 for clean mode, 2 for the depth texture, 3 for
            // plain per-point colours. It goes into the dirty check so that switching setups
            // re-records the play lists.
            int baseAttributesCounter = 0;
            if (m_tree.m_Clean != null)
            {
                m_tree.m_Clean.startDrawing();
                baseAttributesCounter = 1;
            }
            else
            {
                // Depth mode colours points through the texture, so the per-point colour calls in
                // drawPlayListGood are skipped in this mode.
                if (Glp.StaticPar.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Depth)
                {
                    if (rainbowTexture == null)
                    {
                        rainbowTexture = new DepthColorTexture();
                    }
                    rainbowTexture.startDrawing();
                    baseAttributesCounter = 2;
                }
                else
                {
                    // Plain colour mode saves these attribute groups before enabling colour
                    // material. The matching PopAttributes is in the else branch after drawing.
                    eGl.PushAttributes(
                    eGl.AttributeMask.EnableBit,
                    eGl.AttributeMask.LightingBit,
                    eGl.AttributeMask.CurrentBit,
                    eGl.AttributeMask.PointBit
                    );

                    eGl.DisableTexture2D();
                    eGl.EnableCullFace();
                    eGl.EnableColorMaterial();
                    baseAttributesCounter = 3;
                }
            }

            // Compares the deleted colour, the filtered colour and the setup number with the
            // values from the previous call. Any change clears only the recorded play lists,
            // keeping the loaded points, so each tile re-records with the new colours on its next
            // DrawGL.
            var dc = DirtyCheck.begin(this, "resetgfx");
            dc.add(Glp.StaticPar.DeletedPointsColor);
            dc.add(Glp.StaticPar.FilteredPointsColor);
            dc.add(baseAttributesCounter);
            if (dc.isDirty())
            {
                reset(true, false);
            }

            eGl.PointSize((float)pointsize);

            // This also creates missing tiles and starts background loads for them, nearest to the
            // window middle first.
            var boxesInWindow = getRawPointTilesInCenterOfView(Glp);

            drawBoxesWithinWindow(Glp, boxesInWindow);

            // The teardown must mirror the branch taken during setup. The same Glp is read both
            // times, so the same branch is chosen.
            if(m_tree.m_Clean != null)
            {
                m_tree.m_Clean.endDrawing();
            }
            else
            {
                if (Glp.StaticPar.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Depth)
                {
                    rainbowTexture.endDrawing();
                }
                else
                {
                    eGl.PopAttributes();
                }
            }

            // Flushing runs after this frame's tiles got their lastAccessFrame, so only tiles
            // outside the current window can be evicted.
            flushCache(Glp);

            // Vertices are sent relative to the camera target, as the recorded play lists are
            // translated by the same point.
            var mcenter = Glp.Camera.TargetENZ_cm;

            if (m_tree.m_Clean != null)
            {
                if (m_tree.m_Clean.points != null)
                {
                    // The clean polygon outline is drawn as a closed loop in a fixed yellow-green
                    // colour.
                    eGl.glColor(230, 255, 20, 220);

                    var points = m_tree.m_Clean.points;
                    eGl.BeginLineLoop();
                    foreach (var p in points)
                    {
                        eGl.glVertex(p.x - mcenter.x, p.y - mcenter.y, p.z - mcenter.z);
                    }
                    eGl.End();
                }
            }

            drawYellowBoxes(Glp);

            drawNearestScan(Glp);

            eGl.PopAttributes();
        }

        /// <summary>
        /// Tile indices cover the polygon's bounding box as a half-open range [xb, xe). Floor on
        /// the minimum and ceiling on the maximum include partly covered tiles. For example, with
        /// 5000 cm tiles, xmin -120 gives floor(-0.024) = -1 and xmax 7000 gives ceil(1.4) = 2, so
        /// tiles -1, 0 and 1. A box edge lying exactly on a tile border adds no extra tile.
        /// </summary>
        public void getRawPoints(List<DatabaseRecord> pts, EPolygon2D poly, bool noDiskAccess, GLParameters Glp)
        {
            lock (this)
            {
                int xb = (int)Math.Floor(poly.getBoundingBox().xmin / yellowBoxSize_cm);
                int yb = (int)Math.Floor(poly.getBoundingBox().ymin / yellowBoxSize_cm);

                int xe = (int)Math.Ceiling(poly.getBoundingBox().xmax / yellowBoxSize_cm);
                int ye = (int)Math.Ceiling(poly.getBoundingBox().ymax / yellowBoxSize_cm);

                collectPoints(poly, pts, xb, yb, xe, ye, Glp, noDiskAccess);
            }
        }

        /// <summary>
        /// The defaults clear both. DrawTransparentGL passes (true, false) to force re-recording
        /// while keeping tiles and points.
        /// </summary>
        public void reset(bool clearPlaylistsInCache = true, bool clearCache = true)
        {
            lock (cache)
            {
                if (clearPlaylistsInCache)
                {
                    foreach (var tile in cache)
                    {
                        tile.Value.reset();
                    }
                }

                if (clearCache)
                {
                    cache.Clear();
                }
            }
        }

        /// <summary>
        /// Tiles are snapshotted under the lock, and the ray tests then run outside it. Only tiles
        /// whose lastDrawFrame equals the current frame count are considered, so picking matches
        /// what was drawn. The result is null when nothing is hit.
        /// </summary>
        public DatabaseRecord getTouchedPoint(GLParameters Glp)
        {
            List<PointBox> visible_tiles = new List<PointBox>();
            lock (cache)
            {
                foreach (var tile in cache)
                {
                    if (tile.Value.lastDrawFrame == Glp.DynamicPar.m_nFrameCount)
                    {
                        visible_tiles.Add(tile.Value);
                    }
                }
            }

            List<TouchedPoint> found = new List<TouchedPoint>();
            foreach (var tile in visible_tiles)
            {
                tile.getMouseIntersections(Glp, found);
            }

            if (found.Count == 0)
            {
                return null;
            }

            foreach (var f in found)
            {
                // Replaces the plain ray-source distance set by getMouseIntersections with the
                // squared distance from the camera position. Sorting ascending then puts the
                // nearest hit first.
                f.camdistance = Glp.Camera.PositionENZ_cm.SquaredDistance(f);
            }

            found.Sort();

            return found[0].p;
        }
        /// <summary>
        /// Holds a hit record and its position in cm, and orders hits by camdistance so a List.Sort
        /// puts the smallest first.
        /// </summary>
        public class TouchedPoint : EVector3D, IComparable<TouchedPoint>
        {
            public DatabaseRecord p;
            public double camdistance;

            public TouchedPoint(DatabaseRecord p)
            {
                x = p.E_cm;
                y = p.N_cm;
                z = p.depth_cm;
                this.p = p;
                this.camdistance = 0.0;
            }

            public int CompareTo(TouchedPoint other)
            {
                return camdistance.CompareTo(other.camdistance);
            }
        }

        /// <summary>
        /// Writes x into the first and y into the second 32-bit half of the long's memory. Distinct
        /// (x, y) pairs therefore give distinct keys, including negative indices. Which half is the
        /// high one depends on the machine's byte order.
        /// </summary>
        private unsafe long keyfromxy(int x, int y)
        {
            long k = 0;
            int* int_data = (int*)&k;
            int_data[0] = x;
            int_data[1] = y;

            return k;
        }

        /// <summary>
        /// Returns the cached tile for (X, Y), creating it with origin (X*size, Y*size) on a miss.
        /// Only the lookup and insert are locked. With forceLoad, the tile is read from the
        /// database on the calling thread. Otherwise it is stamped as accessed this frame, which
        /// protects it from flushCache, and a background load is requested only while its state is
        /// empty. The forced path does not update lastAccessFrame.
        /// </summary>
        private PointBox getContainer(GLParameters glp, int X, int Y, bool forceLoad)
        {
            long key = keyfromxy(X, Y);

            PointBox ret = null;

            lock (cache)
            {
                if (cache.TryGetValue(key, out ret) == false)
                {
                    ret = new PointBox(X * yellowBoxSize_cm, Y * yellowBoxSize_cm, yellowBoxSize_cm);
                    ret.key = key;

                    cache.Add(key, ret);
                }
            }

            if (forceLoad)
            {
                ret.wLoad(m_tree);
            }
            else
            {
                ret.lastAccessFrame = glp.DynamicPar.m_nFrameCount;

                if (ret.isEmpty() == true)
                {
                    ret.startLoading(m_tree);
                }
            }

            return ret;
        }

        private void getBlockWindow(GLParameters Glp, out int txbeg, out int tybeg, out int txend, out int tyend)
        {
            var campos = new EVector3D(Glp.Camera.TargetENZ_cm);
            // The diameter setting is in metres: times 100 and halved gives a radius in cm. The
            // extra factor 1.5 widens the square. For example, 100 m gives 5000 cm, then 7500 cm.
            double winrad = Glp.StaticPar.m_dRawPointsWindowDiameterx_m * 100.0 * 0.5;

            winrad *= 1.5;

            // Tile indices for the lower-left and upper-right corners of the widened square come
            // from Geometry.calculateMapCell with the tile size. Both indices are used inclusively
            // by the caller.
            Geometry.calculateMapCell(campos.x - winrad, campos.y - winrad,
                yellowBoxSize_cm,
                out txbeg, out tybeg);
            Geometry.calculateMapCell(campos.x + winrad, campos.y + winrad,
                yellowBoxSize_cm,
                out txend, out tyend);
        }

        private List<PointBox> getRawPointTilesInCenterOfView(GLParameters Glp)
        {
            int txbeg, tybeg, txend, tyend;
            getBlockWindow(Glp, out txbeg, out tybeg, out txend, out tyend);

            // The middle of the index range may be fractional. For example, txbeg 3 and txend 6
            // give 4.5, so tiles 4 and 5 tie as closest.
            double midpointx = (txbeg + txend) / 2.0;
            double midpointy = (tybeg + tyend) / 2.0;

            List<double> sqdist = new List<double>();
            EVector2D mid = new EVector2D(midpointx, midpointy);
            List<EVector2D> order = new List<EVector2D>();
            for (int y = tybeg; y <= tyend; ++y)
                for (int x = txbeg; x <= txend; ++x)
                {
                    EVector2D p = new EVector2D(x, y);
                    double sqd = mid.SquaredDistance(p);
                    order.Add(p);
                    sqdist.Add(sqd);
                }
            // Tiles are ordered via Geometry.Sort with their squared distances as keys. Because
            // only two background loads are counted at a time, the central tiles are asked for
            // first, and outer tiles are retried on later frames.
            Geometry.Sort(order, sqdist);

            List<PointBox> rawPointTiles = new List<PointBox>(order.Count);
            for (int k = 0; k < order.Count; ++k)
            {
                int x = (int)order[k].x;
                int y = (int)order[k].y;

                var cont = getContainer(Glp, x, y, false);
                rawPointTiles.Add(cont);
            }

            return rawPointTiles;
        }

        private void flushCache(GLParameters Glp)
        {
            List<long> flushedKeys = new List<long>();
            lock (cache)
            {
                foreach (var tileKV in cache)
                {
                    var tile = tileKV.Value;

                    // A tile expires once 10 or more frames have passed since it was last
                    // accessed. For example, at frame 120 a tile last accessed at 110 is flushed,
                    // while one accessed at 111 stays.
                    if (Glp.DynamicPar.m_nFrameCount - tile.lastAccessFrame >= 10)
                    {
                        tile.useLessMemory();
                        flushedKeys.Add(tile.key);
                    }
                }

                // Keys are collected first and removed afterwards, because a Dictionary cannot be
                // modified while it is being enumerated.
                foreach (var k in flushedKeys)
                {
                    cache.Remove(k);
                }
            }
        }

        /// <summary>
        /// Recursively splits the half-open tile range [tx0, tx1) x [ty0, ty1) into four quadrants.
        /// It stops on an empty range or when the range's box does not touch the polygon, so areas
        /// the polygon does not touch are never loaded. A single-tile range hands off to that tile.
        /// </summary>
        private void collectPoints(EPolygon2D r, List<DatabaseRecord> pts, int tx0, int ty0, int tx1, int ty1, GLParameters Glp, bool noDiskAccess)
        {
            if (tx1 - tx0 == 0)
                return;
            if (ty1 - ty0 == 0)
                return;

            EBoundingBox b0 = new EBoundingBox();
            b0.xmin = tx0 * yellowBoxSize_cm;
            b0.ymin = ty0 * yellowBoxSize_cm;
            b0.xmax = tx1 * yellowBoxSize_cm;
            b0.ymax = ty1 * yellowBoxSize_cm;

            if (r.Touch(b0) == false)
                return;

            // With disk access allowed, getContainer reloads the tile from the database even if it
            // already holds points. With noDiskAccess, only points already in memory are used.
            if (tx1 - tx0 == 1 && ty1 - ty0 == 1)
            {
                getContainer(Glp, tx0, ty0, !noDiskAccess).collectPoints(pts, r, this, noDiskAccess);
                return;
            }

            // Integer division truncates toward zero, so one quadrant can be empty and then
            // returns at once. For example, tx0 0 and tx1 3 give halves [0,1) and [1,3). For tx0
            // -3 and tx1 0 the midpoint is -1, giving [-3,-1) and [-1,0).
            int xmid = (tx0 + tx1) / 2;
            int ymid = (ty0 + ty1) / 2;

            collectPoints(r, pts, tx0, ty0, xmid, ymid, Glp, noDiskAccess);
            collectPoints(r, pts, xmid, ty0, tx1, ymid, Glp, noDiskAccess);
            collectPoints(r, pts, tx0, ymid, xmid, ty1, Glp, noDiskAccess);
            collectPoints(r, pts, xmid, ymid, tx1, ty1, Glp, noDiskAccess);
        }

        private void drawBoxesWithinWindow(GLParameters Glp, List<PointBox> boxes)
        {
            var mcenter = Glp.Camera.TargetENZ_cm;
            // This uses the unwidened radius, so tiles kept loaded in the 1.5x margin are not
            // drawn.
            double winrad = Glp.StaticPar.m_dRawPointsWindowDiameterx_m * 0.5 * 100.0;

            var toDraw = new List<PointBox>();
            var distance = new List<double>();
            for (int i = 0; i < boxes.Count; ++i)
            {
                if (boxes[i].isLoaded() == false)
                {
                    continue;
                }

                if (LocalGeometry.boxTouchCircle(boxes[i].m_bb, mcenter, winrad) == true)
                {
                    // The sort key is minus the dot product of camera Z with the offset from the
                    // camera position to the tile centre, i.e. a signed depth along the camera
                    // axis. Tiles are drawn in ascending order of this key.
                    double dist = -Glp.Camera.m_CamZ.dot(boxes[i].getCenter() - Glp.Camera.PositionENZ_cm);
                    distance.Add(dist);
                    toDraw.Add(boxes[i]);
                }
            }
            Geometry.Sort(toDraw, distance);

            foreach (var b in toDraw)
            {
                b.DrawGL(Glp, m_tree, rainbowTexture);
            }
        }

        /// <summary>
        /// State 0 means empty, 1 a load is started, 2 loaded. numLoading is shared by all tiles
        /// and counts background loads in flight. Points are kept in shuffled order. depths and
        /// fileids are refilled whenever the good play list is recorded and are handed to the
        /// statistics on every draw.
        /// </summary>
        private class PointBox
        {
            int state;

            public long key;

            public static int numLoading = 0;
            public int lastAccessFrame = 0;
            public int lastDrawFrame = 0;
            public int e0_cm;
            public int n0_cm;
            public int size_cm;

            public EBoundingBox m_bb;

            public DatabaseRecord[] points;
            private double[] depths;
            private int[] fileids;
            /// <summary>
            /// The finalizer clears the recorded play lists.
            /// </summary>
            ~PointBox()
            {
                reset();
            }

            GLPlayList playListGood = new GLPlayList();
            GLPlayList playListDeleted = new GLPlayList();

            public PointBox(int e0_cm, int n0_cm, int size_cm)
            {
                this.e0_cm = e0_cm;
                this.n0_cm = n0_cm;
                this.size_cm = size_cm;

                m_bb = new EBoundingBox();
                m_bb.xmin = e0_cm;
                m_bb.ymin = n0_cm;
                m_bb.xmax = e0_cm + size_cm;
                m_bb.ymax = n0_cm + size_cm;
            }

            /// <summary>
            /// Fetches the records in this tile's square (limit 1000000) and widens the bounding
            /// box's Z range with their depths, which later lets drawBounding and the ray test
            /// work. The array is then shuffled and published. The view update and the switch to
            /// state 2, along with the counter decrement, happen only when the tree has a draw
            /// environment with parameters. The earlier returns leave the state and counter
            /// unchanged.
            /// </summary>
            public void wLoad(DBTree tr)
            {
var tree = tr;
                if (tree == null)
                {
                    return;
                }

var db = tree.db;
                if (db == null)
                {
                    return;
                }

                var vector_pointsDepths = db.getPointsInBox(e0_cm, n0_cm, size_cm, 1000000, false);

                var points = vector_pointsDepths.ToArray();

                foreach (var p in points)
                { m_bb.AddZ(p.depth_cm); }
                Geometry.shufflePoints(points);
                this.points = points;

var env = tree.m_DrawEnv;
                if (env == null)
                {
                    return;
                }

var glp = env.glp;
                if (glp == null)
                {
                    return;
                }

                glp.updateView();

                state = 2;
                System.Threading.Interlocked.Decrement(ref numLoading);
            }

            public int nPoints()
            {
                if (points == null)
                {
                    return 0;
                }
                return points.Length;
            }

            /// <summary>
            /// Clears only the recorded GL lists. Points and state are kept, so the next DrawGL
            /// re-records from the same array.
            /// </summary>
            public void reset()
            {
                playListGood.clear();
                playListDeleted.clear();
            }

            /// <summary>
            /// Releases the point array but leaves state at 2. Callers remove the tile from the
            /// cache right after this.
            /// </summary>
            public void useLessMemory()
            {
                points = null;
            }

            public bool isLoaded()
            {
                return state == 2;
            }

            public bool isEmpty()
            {
                return state == 0;
            }

            public void DrawGL(GLParameters Glp, DBTree tree, DepthColorTexture rainbowTexture)
            {
                // Stamped before the null checks, so even an unfilled tile counts as drawn this
                // frame for getTouchedPoint. getMouseIntersections skips it when points is null.
                lastDrawFrame = Glp.DynamicPar.m_nFrameCount;

                if (points == null)
                {
                    return;
                }
                else if (points.Length == 0)
                {
                    return;
                }

                // Both lists are recorded together, keyed on the good list only. This happens on
                // the first draw and again after reset cleared them.
                if (playListGood.isRecorded() == false)
                {
                    drawPlayListGood(Glp, tree, points);
                    drawPlayListDeleted(Glp, tree, points);
                }

                EVector3D mcenter = Glp.Camera.TargetENZ_cm;

                // The depth texture coordinates are set from the target depth, the recorded list's
                // centre depth (the first point's) and the configured colour range.
                if (Glp.StaticPar.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Depth &&
                    rainbowTexture != null &&
                    playListGood != null &&
                    playListGood.center != null)
                {
                    rainbowTexture.setupTexGen(mcenter.z, playListGood.center.z, Glp.depthColorModeRange_cm);
                }

                eGl.PushAttributes(
                    eGl.AttributeMask.CurrentBit,
                    eGl.AttributeMask.EnableBit
                    );

                if (Glp.StaticPar.m_bShowGoodPoints == true)
                {
                    playListGood.playTranslated(mcenter);
                }

                if (Glp.StaticPar.m_bShowDeletedPoints == true)
                {
                    // The 1D texture is turned off so deleted and filtered points keep their own
                    // colours instead of depth colours. PopAttributes restores it.
                    eGl.DisableTexture1D();
                    playListDeleted.playTranslated(mcenter);
                }

                if (depths != null)
                {
                    tree.drawnPointsStats.addStats(depths, fileids);
                }

                eGl.PopAttributes();
            }

            /// <summary>
            /// Draws the tile outline only once its Z range is valid, which wLoad provides: yellow
            /// when loaded, gray otherwise.
            /// </summary>
            public void drawBounding(GLParameters Glp)
            {
                if (m_bb == null)
                {
                    return;
                }
                if (m_bb.IsValidZ == false)
                {
                    return;
                }

                System.Drawing.Color c = System.Drawing.Color.Gray;
                if (state == 2)
                    c = System.Drawing.Color.Yellow;

                eGl.glColor(c);
                Glp.DrawLineBoxAbs(m_bb);
            }

            /// <summary>
            /// Records the non-rejected points as a GL point list. Vertices are relative to the
            /// first point, which is also passed to beginRecord, so pts must be non-empty (DrawGL
            /// checks this). In clean mode, setColor decides the colour, and a false result leaves
            /// the point out. In depth mode no colour call is made and the texture colours the
            /// points.
            /// </summary>
            public void drawPlayListGood(GLParameters Glp, DBTree tree, DatabaseRecord[] pts)
            {
                playListGood.beginRecord(new EVector3D(pts[0].E_cm, pts[0].N_cm, pts[0].depth_cm));

                eGl.BeginPoints();

                // The hash of the database name is passed with each source ID to DBNode.getColor
                // in the default colour mode.
                var hash = tree.db.getDbName().GetHashCode();
                byte[] noHeadCol = new byte[] { 100, 100, 100 };
                byte[] head1Col = new byte[] { 255, 200, 0 };
                byte[] head2Col = new byte[] { 200, 255, 0 };
                byte[] targetCol = noHeadCol;

var db = tree.db;
                foreach (var p in pts)
                {
                    if (!p.IsRejected)
                    {
                        if (tree.m_Clean != null)
                        {
                            bool setCol = tree.m_Clean.setColor(p);
                            if (!setCol)
                            {
                                continue;
                            }
                        }
                        else
                            if (Glp.StaticPar.m_eRawPointsColorMode != EStaticParameters.rawPointsColorMode.Depth)
                            {
                                if (Glp.StaticPar.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Scan)
                                {
                                    // Scan mode derives a colour from each point's scan index
                                    // through EUtil.getRandomColor.
                                    eGl.glColor(EUtil.getRandomColor(p.scanIndex));
                                }
                                else if (Glp.StaticPar.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Quality)
                                {
                                    eGl.glColor(System.Drawing.Color.Lime.ToArgb());
                                }
                                else if (Glp.StaticPar.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Beam)
                                {//Beam (Head 1 / Head 2)
                                    // Beam ranges are inclusive on both ends. Head 1 is tested
                                    // first, so a beam inside both ranges gets the head 1 colour.
                                    // A beam outside both gets gray.
                                    int beam = p.beamIndex;

                                    int q = 0;
                                    targetCol = noHeadCol;
                                    if (q == 0)
                                    {
                                        if (Glp.beamRanges.head1min <= beam && beam <= Glp.beamRanges.head1max)
                                        {
                                            targetCol = head1Col;
                                        }
                                    }
                                    if (targetCol == noHeadCol)
                                    {
                                        if (Glp.beamRanges.head2min <= beam && beam <= Glp.beamRanges.head2max)
                                        {
                                            targetCol = head2Col;
                                        }
                                    }

                                    eGl.glColor(targetCol);
                                }
                                else if (Glp.StaticPar.m_eRawPointsColorMode == EStaticParameters.rawPointsColorMode.Head)
                                {
                                    // Head mode looks up each point's raw info: head 0 gives red,
                                    // head 1 green, any other head yellow, and a missing lookup
                                    // gray.
                                    rawPointInfo rpinfo = null;
                                    if (tree != null)
                                    {
                                        if (db != null)
                                        {
                                            rpinfo = db.getRawPointInfo(p);
                                        }
                                    }

                                    if (rpinfo == null)
                                    {
                                        eGl.glColor(200, 200, 200);
                                    }
                                    else if (rpinfo.headIndex == 0)
                                    {
                                        eGl.glColor(255, 0, 0);
                                    }
                                    else if (rpinfo.headIndex == 1)
                                    {
                                        eGl.glColor(0, 255, 0);
                                    }
                                    else
                                    {
                                        eGl.glColor(255, 255, 0);
                                    }
                                }
                                else
                                {
                                    // The packed value is split as 0xRRGGBB. For example, 0x12AB34
                                    // gives r 0x12, g 0xAB, b 0x34.
                                    int v = DBNode.getColor(p.sourceID, hash);
                                    byte r = (byte)((v >> 16) & 0xFF);
                                    byte g = (byte)((v >> 8) & 0xFF);
                                    byte b = (byte)((v >> 0) & 0xFF);

                                    eGl.glColor(r, g, b);
                                }
                            }

                        eGl.glVertex(
                           p.E_cm - pts[0].E_cm,
                           p.N_cm - pts[0].N_cm,
                           p.depth_cm - pts[0].depth_cm
                           );
                    }
                }
                eGl.End();

                playListGood.endRecord();
                // The arrays cover every point, rejected ones included. Rejected depths are set to
                // int.MinValue as a double marker so the statistics can tell them apart.
                lock (this)
                {
                    this.depths = new double[pts.Length];
                    this.fileids = new int[pts.Length];
                    for (int i = 0; i < this.depths.Length; ++i)
                    {
                        this.fileids[i] = pts[i].sourceID;
                        this.depths[i] = pts[i].depth_cm;
                        if (pts[i].IsRejected)
                        {
                            this.depths[i] = -2147483648.0;
                        }
                    }
                }
            }

            /// <summary>
            /// When two loads are already counted, the tile stays in state 0 and getContainer asks
            /// again on a later frame. Otherwise the counter and state 1 are set before the task
            /// starts, so this tile does not start a second load.
            /// </summary>
            public void startLoading(DBTree tree)
            {
                if (numLoading >= 2)
                {
                    //we need to make sure that not many threads access the HD at once.
                    //We try with max 2, should be enough
                    return;
                }
                System.Threading.Interlocked.Increment(ref numLoading);
                state = 1;
                Task.Factory.StartNew(() => {
                    wLoad(tree);
                });
            }

            /// <summary>
            /// Records only rejected points, relative to the first point like the good list.
            /// Filtered ones take FilteredPointsColor and the rest DeletedPointsColor, and both
            /// colours are in the dirty check in DrawTransparentGL.
            /// </summary>
            public void drawPlayListDeleted(GLParameters Glp, DBTree tree, DatabaseRecord[] pts)
            {
                playListDeleted.beginRecord(new EVector3D(pts[0].E_cm, pts[0].N_cm, pts[0].depth_cm));
                eGl.BeginPoints();
                foreach (var p in pts)
                {
                    if (p.IsRejected)
                    {
                        if (tree.m_Clean != null)
                        {
                            bool setCol = tree.m_Clean.setColor(p);
                            if (!setCol)
                            {
                                continue;
                            }
                        }
                        else
                            if (p.ne_filtered)
                            {
                                eGl.glColor(Glp.StaticPar.FilteredPointsColor);
                            }
                            else
                            {
                                eGl.glColor(Glp.StaticPar.DeletedPointsColor);
                            }

                        eGl.glVertex(
                           p.E_cm - pts[0].E_cm,
                           p.N_cm - pts[0].N_cm,
                           p.depth_cm - pts[0].depth_cm
                           );
                    }
                }
                eGl.End();
                playListDeleted.endRecord();
            }

            /// <summary>
            /// Runs under this tile's lock. Without points and with noDiscAccess it adds nothing.
            /// Otherwise it loads synchronously, and still adds nothing if the load yields no
            /// array. Membership is tested on easting and northing only.
            /// </summary>
            public void collectPoints(List<DatabaseRecord> pts, EPolygon2D r, dbRawPointPainter dbrp, bool noDiscAccess)
            {
                lock (this)
                {
                    if (points == null)
                    {
                        if (noDiscAccess)
                        {
                            return;
                        }

                        wLoad(dbrp.m_tree);

                        if (points == null)
                            return;
                    }

                    foreach (var p in points)
                    {
                        if (r.Contains(p.E_cm, p.N_cm))
                        {
                            pts.Add(p);
                        }
                    }
                }
            }

            /// <summary>
            /// Quick rejection comes first: an invalid box, no points, or a mouse ray that misses
            /// the tile's box. Then each shown point is tested.
            /// </summary>
            public void getMouseIntersections(GLParameters Glp, List<TouchedPoint> v)
            {
                if (m_bb == null)
                {
                    return;
                }
                if (m_bb.IsValid == false)
                {
                    return;
                }
                if (points == null)
                {
                    return;
                }

                EVector3D start = Glp.Camera.MouseRaySource;
                EVector3D dir = Glp.Camera.MouseRayDirection;


                var bboxisect = m_bb.getIntersection(start, dir);
                if (bboxisect == null)
                {
                    return;
                }

                bool showDeleted = Glp.StaticPar.m_bShowDeletedPoints;
                EVector3D p = new EVector3D();

                double touchDist = GLParameters.mouseTouchDistance_px;
                foreach (var dbp in points)
                    if (showDeleted || !dbp.IsRejected)
                    {
                        p.set(dbp.E_cm, dbp.N_cm, dbp.depth_cm);
                        double distToCam = start.Distance(p);
                        double distToLine = p.DistanceToLine(start, dir);
                        // A point counts as a hit when its distance to the ray divided by its
                        // distance from the ray source is at most touchDist / Camera.k. For
                        // example, 10 px over k 1000 is 0.01, so at 5000 cm a point within 50 cm
                        // of the ray qualifies. The negated comparison also accepts a NaN ratio,
                        // as for a point at the ray source.
                        double ratToCam = touchDist / Glp.Camera.k;
                        if (!(distToLine / distToCam > ratToCam))
                        {
                            TouchedPoint tpoint = new TouchedPoint(dbp);
                            tpoint.camdistance = distToCam;
                            v.Add(tpoint);
                        }
                    }
            }

            public EVector3D getCenter()
            {
                return m_bb.Center;
            }
        }

        /// <summary>
        /// Tiles are snapshotted under the lock and outlined outside it. The 1D texture is disabled
        /// so outline colours are not replaced by depth colours.
        /// </summary>
        private void drawYellowBoxes(GLParameters Glp)
        {
            if (!Glp.StaticPar.m_bShowRawPointsBoxes)
            {
                return;
            }

            List<PointBox> allBoxes = new List<PointBox>();
            lock (cache)
            {
                foreach (var b in cache)
                {
                    allBoxes.Add(b.Value);
                }
            }

            eGl.PushAttributes(
                    eGl.AttributeMask.EnableBit,
                    eGl.AttributeMask.CurrentBit
                    );
            eGl.DisableTexture1D();

            foreach (var b in allBoxes)
            {
                b.drawBounding(Glp);
            }

            eGl.PopAttributes();
        }

        /// <summary>
        /// Finds the cached point horizontally nearest to the target, rejected points included.
        /// Using that point's head, it draws two overlays. The first covers all accepted points of
        /// the same scan, ordered by beam, with a line, bearing strokes and spheres. The second
        /// covers all accepted points of the same beam across scans, with a line and spheres.
        /// </summary>
        private void drawNearestScan(GLParameters glp)
        {
            if (!glp.StaticPar.m_bShowRawPointsScan)
            {
                return;
            }
            var allPointsInCache = getBoxPointsInCache();

            var target = findPointNearestTarget(glp, allPointsInCache);

            if (target == null)
            {//no points
                return;
            }

            var db = m_tree.db;
            if (db == null)
            {
                return;
            }

            var info = db.getRawPointInfo(target);

            if (info == null)
            {
                return;
            }

            var scanPoints = getScanPoints(db, info.headIndex, target.scanIndex, allPointsInCache);
            drawConnectingLine(
                glp, 
                scanPoints, 
                (p) => { return p.beamIndex; });

            drawBearingDirections(glp, scanPoints);

            drawFatPoints(glp, scanPoints);

            var beamPoints = getBeamPoints(db, info.headIndex, target.beamIndex, allPointsInCache);
            drawConnectingLine(glp, beamPoints, (p) => { return p.scanIndex; });
            drawFatPoints(glp, beamPoints);
        }

        /// <summary>
        /// Collects references to the tiles' current arrays under the lock. A later flush that
        /// nulls a tile's field does not affect the arrays already in this list.
        /// </summary>
        private List<DatabaseRecord[]> getBoxPointsInCache()
        {
            List<DatabaseRecord[]> ret = new List<DatabaseRecord[]>(cache.Count);

            lock (cache)
            {
                foreach (var b in cache)
                {
                    var pts = b.Value.points;
                    if (pts != null)
                    {
                        ret.Add(pts);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Keeps accepted points with the given scan index whose raw info reports the same head,
        /// ordered by beam index for the connecting line.
        /// </summary>
        private static List<DatabaseRecord> getScanPoints(NaviModelBaseDB db, uint headIndex, int nscanIndex, List<DatabaseRecord[]> points)
        {
            List<DatabaseRecord> scanPoints = new List<DatabaseRecord>();
            foreach (var allpts in points)
            {
                foreach (var p in allpts)
                {
                    if (!p.IsAccepted) continue;

                    if (p.scanIndex == nscanIndex)
                    {
                        var info = db.getRawPointInfo(p);
                        if (info != null && info.headIndex == headIndex)
                        {
                            scanPoints.Add(p);
                        }
                    }
                }
            }

            return scanPoints.OrderBy(k => { return k.beamIndex; }).ToList();
        }

        /// <summary>
        /// Keeps accepted points with the given beam index whose raw info reports the same head,
        /// ordered by scan index for the connecting line.
        /// </summary>
        private static List<DatabaseRecord> getBeamPoints(NaviModelBaseDB db, uint headIndex, int beamIndex, List<DatabaseRecord[]> points)
        {
            List<DatabaseRecord> beamPoints = new List<DatabaseRecord>();
            foreach (var allpts in points)
            {
                foreach (var p in allpts)
                {
                    if (!p.IsAccepted) continue;

                    if (p.beamIndex == beamIndex)
                    {
                        var info = db.getRawPointInfo(p);
                        if (info != null && info.headIndex == headIndex)
                        {
                            beamPoints.Add(p);
                        }
                    }
                }
            }

            return beamPoints.OrderBy(k => { return k.scanIndex; }).ToList();
        }

        /// <summary>
        /// Compares squared horizontal distances to the target, so depth is ignored. It starts from
        /// 1e300 and returns null when no arrays hold points. On ties, the first point found wins.
        /// </summary>
        private static DatabaseRecord findPointNearestTarget(GLParameters glp, List<DatabaseRecord[]> points)
        {
            double targetPointSqrDist = 1e300;
            DatabaseRecord ret = null;
            EVector2D p = new EVector2D();

            foreach (var allpts in points)
            {
                foreach (var q in allpts)
                {
                    p.x = q.E_cm;
                    p.y = q.N_cm;
                    double sqD = glp.Camera.TargetENZ_cm.squaredHorizontalDistance(p);
                    if (sqD < targetPointSqrDist)
                    {
                        targetPointSqrDist = sqD;
                        ret = q;
                    }
                }
            }

            return ret;
        }

        private static void drawFatPoints(GLParameters glp, List<DatabaseRecord> pts)
        {
            // The spheres are drawn in yellow with size 0.7 between CameraLightBeg and
            // CameraLightEnd.
            glp.CameraLightBeg();

            eGl.glColor(255, 255, 0);
            foreach (var p in pts)
            {
                glp.DrawSphereManip(p.ToEVector3D_cm(), 0.7);
            }

            glp.CameraLightEnd();
        }

        private static void drawBearingDirections(GLParameters glp, List<DatabaseRecord> pts)
        {
            // At least two points are needed, because getScanNormal fits a line through them.
            if (pts == null || pts.Count < 2)
            {
                return;
            }

            var scanNormal = getScanNormal(pts);
            var view = glp.Camera.TargetENZ_cm;

            eGl.BeginLines();
            EVector3D np = new EVector3D();
            EVector3D nb = new EVector3D();
            foreach (var p in pts)
            {
                float angle_deg = p.angle_deg;
                float len_m = 1.0f;

                // Each stroke starts as a 100 cm vector along -z and is rotated by the point's
                // angle about the scan normal. Both ends are drawn relative to the target.
                EVector3D normal = new EVector3D(0, 0, -len_m * 100.0f);

                normal = normal.rotate(angle_deg, scanNormal);

                np.x = p.E_cm;
                np.y = p.N_cm;
                np.z = p.depth_cm;

                nb.x = np.x + normal.x;
                nb.y = np.y + normal.y;
                nb.z = np.z + normal.z;

                eGl.glVertex(np.x - view.x, np.y - view.y, np.z - view.z);
                eGl.glVertex(nb.x - view.x, nb.y - view.y, nb.z - view.z);
            }

            eGl.End();
        }

        private static EVector3D getScanNormal(List<DatabaseRecord> pts)
        {
            // Fits a least-squares line through the points and flattens its direction onto the
            // horizontal plane, normalized to length 1.
            var line = Geometry.FitLineLeastSquares(pts.Select(k => { return k.ToEVector3D_cm(); }).ToList());
            var linepoint = line.Item1;
            var normal = line.Item2;
            linepoint.z = 0.0;// project on horizontal plane
            normal.z = 0.0;
            normal.normalize(1.0);

            EVector3D first = new EVector3D(pts.First().ToEVector3D_cm());
            EVector3D last = new EVector3D(pts.Last().ToEVector3D_cm());

            first.z = 0.0;// project in horizontal plane
            last.z = 0.0;

            // Flips the direction so it points from the first to the last point, which are in beam
            // order. This keeps the rotation sense of the bearing strokes consistent whichever way
            // the fit came out. The result is then passed through hatcw().
            if (!((last - first).dot(normal) > 0.0))
            {
                normal.Scale(-1.0);
            }

            return normal.hatcw();
        }

        /// <summary>
        /// Starts a new strip whenever an index does not follow the previous one by exactly 1, so
        /// gaps are not bridged. For example, beams 3,4,5,7,8 give the strips 3-5 and 7-8. Starting
        /// lastIndex at -10 makes the first point open a fresh strip, and a single isolated index
        /// leaves a strip with one vertex, which draws nothing.
        /// </summary>
        private static void drawConnectingLine(GLParameters glp, List<DatabaseRecord> pts, Func<DatabaseRecord, int> getIndex)
        {
            var view = glp.Camera.TargetENZ_cm;
            int lastIndex = -10;

            eGl.BeginLineStrip();
            foreach (var p in pts)
            {
                int idx = getIndex(p);

                if ((idx - lastIndex) != 1)
                {
                    eGl.End();
                    eGl.BeginLineStrip();
                }
                eGl.glVertex(p.E_cm - view.x, p.N_cm - view.y, p.depth_cm - view.z);

                lastIndex = idx;
            }
            eGl.End();
        }
    }
}
