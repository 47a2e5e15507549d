/*
 * Indexes a large text point file into an octree of cached binary files on a background thread,
 * then renders it with detail that depends on the view. Load deletes cache files from an earlier
 * run and starts wIndex. wIndex passes each parsed point to OcNode.addPoint, periodically flushes
 * leaf points to per-node files, and finally runs makeSimpleLevel, which redistributes the points
 * so each node's file holds a thinned subset and finer nodes hold the rest. DrawGL walks the
 * OcNode tree each frame: it culls by data extent, queues disk loads for visible nodes, and
 * descends while a node's projected size exceeds a threshold set by detailLevel. SortNode is a
 * temporary finer octree used only for the thinning step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Alvetro.Common.MGeometry;

using CaltaTec;

using Alvetro.Utils;

using SelroNor;

namespace NaviModel.CodeGraveyard
{
    class LargePointCloud : ETopping
    {
        /// <summary>
        /// Exponent of the split threshold: drawgl uses 1&lt;&lt;7 = 128 pixels at detailLevel 100
        /// as the projected node size above which children are drawn.
        /// </summary>
        public const int SPLIT_SIZE = 7;

        /*  Extentions:
         *      ocn = octal node
         *      
         */

        public bool drawBoxes = true;
        /// <summary>
        /// These public flags and the doubles below are named as strings in GetDynamicGrid, so a
        /// rename must be matched there.
        /// </summary>
        public bool drawNodeText = false;
        public bool drawPoints = true;
        public bool clearChildren = true;
        public bool startLoading = true;
        public bool performLoad = true;
        public bool smoothDetail = false;

        /// <summary>
        /// Point size in pixels; the slider edits it as an integer from 100 to 500, i.e. 1.0 to
        /// 5.0.
        /// </summary>
        public double pointSize = 1.0;
        /// <summary>
        /// Percentage, 20 to 100 when set by the slider; the split threshold is 12800/detailLevel
        /// pixels, so 100 gives 128 px and 20 gives 640 px, and lower values draw fewer levels.
        /// </summary>
        public double detailLevel = 100.0;

        /// <summary>
        /// Created on the first DrawGL call and reused for later frames.
        /// </summary>
        private DepthColorTexture rainbowTexture;

        /// <summary>
        /// Octree root, assigned by wIndex on the indexing thread with size 2^31 centred on the
        /// origin.
        /// </summary>
        private OcNode root;

        /// <summary>
        /// Indexing progress fraction written by doProgress and shown in DrawGL as a percentage.
        /// </summary>
        double progress = 0;

        /// <summary>
        /// Counts parsed points; it also drives the progress interval (every 32768 points) and the
        /// flush interval (every 1048576 points) in wIndex.
        /// </summary>
        int totalPointCount = 0;

        public LargePointCloud()
        {
        }

        /// <summary>
        /// Adds the read-only point count and the editable settings; the second string of each
        /// entry matches the name of the field it edits.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addIntReadOnly("Points", totalPointCount, "", 1, "Total number of points in data.");
            dgc.addBool("Draw Node Text", "drawNodeText", "");
            dgc.addBool("Draw Line Cubes", "drawBoxes", "");
            dgc.addBool("Draw Points", "drawPoints", "");
            dgc.addBool("Clear Children", "clearChildren", "");
            dgc.addBool("Enable Loading", "startLoading", "");
            dgc.addBool("Perform Load", "performLoad", "");
            dgc.addBool("Smooth Detail", "smoothDetail", "");
            dgc.addDouble("Point Size", "pointSize", "px", 1, "");
            dgc.addDouble("Detail", "detailLevel", "%", 1, "");
        }

        /// <summary>
        /// Per-frame state passed down the OcNode.drawgl recursion, accumulating the statistics
        /// that DrawGL reports afterwards.
        /// </summary>
        public class drawparms
        {
            public GLParameters glp;
            public DepthColorTexture rainbow;

            /// <summary>
            /// Points drawn per tree level, indexed as in addStats.
            /// </summary>
            public int[] levelPointCount = new int[32];
            public int pointsDrawn;
            public int pointListsDrawn;

            /// <summary>
            /// Derives the level as 32 minus the bit length of nodeSize, so the root size 2^31 (32
            /// bits) gives level 0 and 1024 (11 bits) gives level 21, matching the halving order
            /// DrawGL prints.
            /// </summary>
            internal void addStats(int pointsDrawn, uint nodeSize)
            {
                this.pointsDrawn += pointsDrawn;
                pointListsDrawn++;

                int level = 32;
                uint sizex = nodeSize;
                while (sizex!=0)
                {
                    sizex >>= 1;
                    level--;
                }

                levelPointCount[level] += pointsDrawn;
            }
        }

        /// <summary>
        /// Filled by OcNode.collectStats with the node count per depth and the number of nodes
        /// without children.
        /// </summary>
        public class TreeStats
        {
            public int leafs = 0;
            public List<int> levelNodeCount = new List<int>();
        }

        /// <summary>
        /// Draws the tree and then reports statistics; the point size and rainbow texture are set
        /// once here and apply to every node drawn inside the recursion.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            eGl.PushMatrix();
            EVector3D pos = Glp.Camera.TargetENZ_cm;

            if (rainbowTexture == null)
            {
                rainbowTexture = new DepthColorTexture();
            }

            rainbowTexture.startDrawing();
            eGl.PointSize((float)pointSize);

            drawparms dp = new drawparms();
            dp.glp = Glp;
            dp.rainbow = rainbowTexture;
            dp.pointsDrawn = 0;
            dp.pointListsDrawn = 0;

            // The recursion culls, draws loaded nodes and queues loads for unloaded ones.
            root.drawgl(dp);

            rainbowTexture.endDrawing();
            eGl.PopMatrix();

            Glp.AddMessage("Progress = " + (100 * progress) + "%");
            Glp.AddMessage("Points = " + totalPointCount);

            TreeStats ts = new TreeStats();
            root.collectStats(ts, 0);
            // Level 0 is the root size 2^31 and each further level halves it, matching the child
            // sizes created in OcNode.addPoint.
            uint size = 1u << 31;
            for (int i = 0; i < ts.levelNodeCount.Count; i++)
            {
                string m = "level=" + i + ",sz=0x" + size.ToString("x") + "=" + size + "cm," +
                    "totnodes=" + ts.levelNodeCount[i];
                m += ",ptsdrawn=" + EUtil.Format((long)dp.levelPointCount[i]);
                Glp.AddMessage(m);
                size /= 2;
            }
            Glp.AddMessage("Leafs=" + ts.leafs);
            Glp.AddMessage("PointsDrawn=" + EUtil.Format((long)dp.pointsDrawn));
            Glp.AddMessage("pointListsDrawn=" + dp.pointListsDrawn);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Slider...");
        }

        /// <summary>
        /// The base consumes its own items and returns the remaining index, so 0 here means
        /// "Slider..."; the post-decrement leaves the index reduced by one for any further handler.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {
                detailSlider();
            }

            return nIndex;
        }

        /// <summary>
        /// The detail slider spans 20 to 100, and the point-size slider works in hundredths, 100 to
        /// 500 for 1.0 to 5.0 px.
        /// </summary>
        private void detailSlider()
        {
            List<SliderForm> lo = new List<SliderForm>() 
            { 
                new SliderForm("Detail", "detail", 20, 100, (int)Math.Round(detailLevel), false),
                new SliderForm("Point Size", "ps", 100, 500, (int)Math.Round(pointSize*100), false),
            };
            SliderForm.showSliders(lo.ToArray(), GlobalSingleton.MF, sf_SliderChanged);
        }

        /// <summary>
        /// Detail is clamped to 20 to 100; point size is divided by 100, e.g. 250 gives 2.5. The
        /// view is refreshed either way.
        /// </summary>
        void sf_SliderChanged(string id, double fraction)
        {
            if (id == "detail")
            {
                detailLevel = Geometry.limit(fraction, 20, 100);
            }

            if (id == "ps")
            {
                pointSize = fraction * 0.01;
            }

            Refresh();
        }

        /// <summary>
        /// Removes cache files from an earlier run (the main file name, anything, then .ocn),
        /// starts indexing in the background and returns at once, so the tree fills after Load has
        /// returned true.
        /// </summary>
        protected override bool Load()
        {
            string dir = Path.GetDirectoryName(selFileInfo.filepath);
            string main = Path.GetFileName(selFileInfo.filepath);
            foreach(string fn in Directory.GetFiles(dir, main + "*.ocn"))
            {
                File.Delete(fn);
            }

            startIndexing();

            return true;
        }

        private void startIndexing()
        {
            // Runs at lowest priority; the path is passed as the single element of an object
            // array, which wIndex unpacks.
            Thread nt = new Thread(wIndex);
            nt.Name = "GenerateProjectThumbnail";
            nt.Priority = ThreadPriority.Lowest;
            nt.Start(new object[] { selFileInfo.filepath });
        }

        /// <summary>
        /// Temporary in-memory octree over a node's points, subdividing down to 2-unit cells;
        /// makeSimpleLevel uses it to pick one representative per cell and to push thinned levels
        /// up the OcNode tree.
        /// </summary>
        public class SortNode
        {
            /// <summary>
            /// The leaf test is exact equality; it holds because sizes are powers of two that halve
            /// exactly down to 2.
            /// </summary>
            const int LEAF_SIZE_CM = 2;

            /// <summary>
            /// Flat x,y,z triples: in leaf cells, all inserted points; in nodes collapsed by
            /// shavePoints, the representatives gathered from their children.
            /// </summary>
            List<double> pts;

            double ec, nc, zc;
            double size;

            public SortNode[] children;

            public SortNode(double size, double ec, double nc, double zc)
            {
                this.ec = ec;
                this.nc = nc;
                this.zc = zc;
                this.size = size;
            }

            /// <summary>
            /// Descends until the cell size reaches LEAF_SIZE_CM, creating octant children on
            /// demand.
            /// </summary>
            public void addPoint(double[] enz)
            {
                if (size == LEAF_SIZE_CM)
                {
                    if (pts == null)
                    {
                        pts = new List<double>();
                    }
                    pts.Add(enz[0]);
                    pts.Add(enz[1]);
                    pts.Add(enz[2]);
                    return;
                }

                if (children == null)
                {
                    children = new SortNode[8];
                }

                // Octant index bits: 1 when east is at or above the centre, 2 for north, 4 for z.
                int oc = 0;
                if (enz[0] >= ec)
                {
                    oc |= 1;
                }

                if (enz[1] >= nc)
                {
                    oc |= 2;
                }

                if (enz[2] >= zc)
                {
                    oc |= 4;
                }

                if (children[oc] == null)
                {
                    // A child has half the size and a centre offset by a quarter of this size;
                    // e.g. size 8 at centre 0 gives size 4 at centre ±2, so the child covers
                    // exactly one half on each axis.
                    double hsize = size / 4;
                    double nec = ec + (enz[0]>=ec? hsize : -hsize);
                    double nnc = nc + (enz[1]>=nc ? hsize : -hsize);
                    double nzc = zc + (enz[2]>=zc ? hsize : -hsize);
                    children[oc] = new SortNode(size / 2, nec, nnc, nzc);
                }

                children[oc].addPoint(enz);
            }

            /// <summary>
            /// Thins one level from the bottom. A childless node keeps the point nearest its
            /// bounding-box centre, returns it to the caller, and appends all its other points to
            /// shaved. A node with children gathers the representatives they return into its own
            /// pts and, if it got any, drops its children, becoming a leaf for the next call. Each
            /// call therefore moves the thinning up one level.
            /// </summary>
            internal List<double> shavePoints(List<double> shaved)
            {
                if (children == null)
                {
                    int mid = getBestRepresentative(pts);
                    List<double> rep = new List<double>(3);
                    for (int i = 0; i < pts.Count; i+=3)
                    {
                        if (i==mid)
                        {
                            rep.Add(pts[i + 0]);
                            rep.Add(pts[i + 1]);
                            rep.Add(pts[i + 2]);
                            continue;
                        }
                        shaved.Add(pts[i + 0]);
                        shaved.Add(pts[i + 1]);
                        shaved.Add(pts[i + 2]);
                    }
                    return rep;
                }
                // child present:
                for(int i=0; i<children.Length; i++)
                {
                    if (children[i] != null)
                    {
                        // Only childless children return a list; deeper subtrees return null after
                        // collapsing their own bottom level.
                        List<double> o = children[i].shavePoints(shaved);
                        if (o!=null)
                        {
                            if (pts == null)
                            {
                                pts = new List<double>();
                            }
                            pts.AddRange(o);    // Take at least one from each tree.
                        }
                    }
                }

                if (pts != null)
                {
                    children = null;
                }

                return null;
            }

            /// <summary>
            /// Returns the start index of the triple closest to the centre of the points' bounding
            /// box. When a match is stored, i already points past that triple, hence the minus 3.
            /// Ties keep the earlier point.
            /// </summary>
            private int getBestRepresentative(List<double> a)
            {
                EBoundingBox bb = new EBoundingBox();
                for (int i = 0; i < a.Count; )
                {
                    double x = a[i++];
                    double y = a[i++];
                    double z = a[i++];
                    bb.Add(x, y, z);
                }

                EVector3D c = bb.Center;
                int smi = -1;
                double sm = 1e300;
                for (int i = 0; i < a.Count; )
                {
                    EVector3D p = new EVector3D(
                        a[i++],
                        a[i++],
                        a[i++]);
                    double d = c.SquaredDistance(p);
                    if (d < sm)
                    {
                        sm = d;
                        smi = i;
                    }
                }
                return (smi - 3);
            }

            [Conditional("DEBUG")]
            internal void sanityCheck()
            {
                if (children != null)
                {
                    double hsize = size / 4;
                    for (int i = 0; i < 8; i++)
                    {
                        if (children[i] != null)
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// Appends every point still held by the subtree; used for the root, which keeps all
            /// remaining points instead of thinning further.
            /// </summary>
            internal void getPoints(List<double> v)
            {
                if (children != null)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if (children[i] != null)
                        {
                            children[i].getPoints(v);
                        }
                    }
                    return;
                }
                v.AddRange(pts);
            }
        }

        /// <summary>
        /// Persistent octree node with an integer centre and uint edge length; its points are
        /// cached in an .ocn file and loaded into renderPoints for drawing.
        /// </summary>
        public class OcNode
        {
            int ec, nc, zc;
            uint size;
            /// <summary>
            /// Number of point triples written to ocfile; while it is zero, the next save writes
            /// the centre header first.
            /// </summary>
            int numPointsDisk;

            /// <summary>
            /// Points gathered during indexing, only in nodes below the leaf size; cleared after
            /// each flush.
            /// </summary>
            List<double> points;
            OcNode[] children;
            /// <summary>
            /// Points loaded from disk relative to the node centre, or null when not loaded; drawgl
            /// tests it to decide whether to draw or queue a load.
            /// </summary>
            double[] renderPoints;

            LargePointCloud pc;
            /// <summary>
            /// Extent of the points actually added, used for view culling and label placement; the
            /// cube from GetBoundingBox is used for box drawing and screen size.
            /// </summary>
            EBoundingBox dataBox = new EBoundingBox();

            /// <summary>
            /// Cache path, set by the first flush and also used as the lock object for file access.
            /// </summary>
            string ocfile;

            public OcNode(LargePointCloud pc, uint size, int ec, int nc, int zc)
            {
                this.ec = ec;
                this.nc = nc;
                this.zc = zc;
                this.pc = pc;
                this.size = size;
            }

            /// <summary>
            /// Nodes smaller than 2000 store points; halving from 2^31, the first such size is
            /// 1024. Larger nodes route the point to an octant child created on demand, centred
            /// size&gt;&gt;2 (a quarter of this size) away.
            /// </summary>
            public void addPoint(double e, double n, double z)
            {
                // Every node along the path grows its data box, so an ancestor's box covers all
                // its descendants' points.
                dataBox.Add(e, n, z);

                const int bottom = 2000;
                if (size < bottom)
                {
                    if (points == null)
                    {
                        points = new List<double>();
                    }
                    points.Add(e);
                    points.Add(n);
                    points.Add(z);
                    return;
                }

                if (children == null)
                {
                    children = new OcNode[8];
                }

                int oc = 0;
                if (e >= ec)
                {
                    oc |= 1;
                }

                if (n >= nc)
                {
                    oc |= 2;
                }

                if (z >= zc)
                {
                    oc |= 4;
                }

                if (children[oc] == null)
                {
                    int hsize = (int)(size>>2);
                    int nec = ec + (e>=ec? hsize : -hsize);
                    int nnc = nc + (n >= nc ? hsize : -hsize);
                    int nzc = zc + (z >= zc ? hsize : -hsize);
                    children[oc] = new OcNode(pc, size/2, nec, nnc, nzc);
                }

                children[oc].addPoint(e, n, z);
            }

            /// <summary>
            /// Debug-only assertion that each coordinate's magnitude is below 1,000,000; expects
            /// whole triples.
            /// </summary>
            void checkPointsRangeSanity(List<double> points)
            {
                int index = 0;
                while (index < points.Count)
                {
                    double x = points[index++];
                    double y = points[index++];
                    double z = points[index++];
                    Debug.Assert(Math.Abs(x) < 1000000
                        && Math.Abs(y)<1000000
                        && Math.Abs(z)<1000000);
                }
            }

            /// <summary>
            /// Queues a deferred load through the global draw command list unless one is already
            /// queued for this node, so repeated frames don't add duplicates.
            /// </summary>
            void startLoadPoints()
            {
                if (!GlobalSingleton.glp.m_DrawCmds.SimpleCommandExist(this))
                {
                    GlobalSingleton.glp.m_DrawCmds.Add("OcNodeLoad", wLoadPoints, this);
                }
            }

            /// <summary>
            /// Runs the queued load. When loading is disabled it waits and returns, leaving
            /// renderPoints null so a later frame requests the load again. It loads relative
            /// coordinates, which drawgl offsets by the node centre.
            /// </summary>
            void wLoadPoints(object obj, progressCallback cb)
            {
                if (!pc.performLoad)
                {
                    Thread.Sleep(500);
                    return;
                }
                if (ocfile == null){
                    return;
                }
                lock (ocfile)
                {
                    Debug.Assert(renderPoints==null);
                    renderPoints = loadPointsFromDisk(false);
                    GlobalSingleton.updateAllViews();
                }
            }

            /// <summary>
            /// File layout: the centre as three doubles, written only while numPointsDisk is 0,
            /// then one x,y,z triple of doubles per point relative to the centre. Append adds to
            /// the count; Create replaces the file and sets the count to this list's size.
            /// </summary>
            private void savePointsToDisk(List<double> pts, bool abs, bool append)
            {
                if (pts == null || pts.Count == 0)
                {
                    return;
                }

                // Overwriting is expected only when no points are counted yet, since the header is
                // written only then.
                Debug.Assert(numPointsDisk == 0 || append);

                FileMode mode = append ? FileMode.Append : FileMode.Create;
                BinaryWriter bw = new BinaryWriter(new FileStream(ocfile, mode, FileAccess.Write));
                double cx = ec;
                double cy = nc;
                double cz = zc;
                if (numPointsDisk == 0)
                {
                    bw.Write(cx);
                    bw.Write(cy);
                    bw.Write(cz);
                }

                int si = 0;
                while (si<pts.Count)
                {
                    double x = pts[si++];
                    double y = pts[si++];
                    double z = pts[si++];
                    x -= ec;
                    y -= nc;
                    z -= zc;
                    bw.Write(x);
                    bw.Write(y);
                    bw.Write(z);
                }
                bw.Close();

                if (!append)
                {
                    numPointsDisk = pts.Count / 3;
                }
                else
                {
                    numPointsDisk += pts.Count / 3;
                }
            }

            /// <summary>
            /// Reads the whole file. The record count is the file length over 24 bytes, minus one
            /// for the header, e.g. 240 bytes give 9 points. With absolute true, the stored centre
            /// is added back. A missing file gives an empty array.
            /// </summary>
            public double[] loadPointsFromDisk(bool absolute)
            {
                double[] arr = new double[0];
                lock (ocfile)
                {
                    if (ocfile == null || !File.Exists(ocfile))
                    {
                        return arr;
                    }

                    BinaryReader br = new BinaryReader(new FileStream(ocfile, FileMode.Open, FileAccess.Read));

                    int numPts = (int)(br.BaseStream.Length / (3 * sizeof(double))) - 1;
                    double cx = br.ReadDouble();
                    double cy = br.ReadDouble();
                    double cz = br.ReadDouble();

                    arr = new double[3 * numPts];
                    int ti = 0;
                    for (int i = 0; i < numPts; i++)
                    {
                        double x = br.ReadDouble();
                        double y = br.ReadDouble();
                        double z = br.ReadDouble();
                        if (absolute)
                        {
                            x += cx;
                            y += cy;
                            z += cz;
                        }
                        
                        arr[ti++] = x;
                        arr[ti++] = y;
                        arr[ti++] = z;
                    }

                    br.Close();
                    checkPointsRangeSanity(new List<double>(arr));
                }
                return arr;
            }

            /// <summary>
            /// Culls by data extent, draws loaded points or else queues a load, then recurses while
            /// the node's projected size exceeds splitSize_px (12800/detailLevel, so 128 px at
            /// 100%). Children are visited only once this node's points are loaded or it has none
            /// on disk, so coarse levels appear before finer ones. When not splitting, leaf info is
            /// drawn and the children's loaded points are released.
            /// </summary>
            internal void drawgl(drawparms dp)
            {
                if (dp.glp.Camera.CalculateClipCode(dataBox) == ECamera.ClipCode.Outside)
                {
                    return;
                }

                int pointsDrawnHere = 0;
                EBoundingBox bb = GetBoundingBox();
                double nodeSize_px = dp.glp.Camera.ScreenSize_px(size, bb.Center);
                const double SPLIT_SIZE_FINE = (1<<SPLIT_SIZE);
                double splitSize_px = (SPLIT_SIZE_FINE*100)/pc.detailLevel;
                if (renderPoints == null)
                {
                    // Start loading?
                    if (pc.startLoading && numPointsDisk>0)
                    {
                        startLoadPoints();
                    }
                }
                else if (pc.drawPoints)
                {
                    int numRenderPoints = renderPoints.Length/3;
                    if (pc.smoothDetail)
                    {
                        numRenderPoints = calcNumPointsToDraw(nodeSize_px, splitSize_px);
                    }
                    EVector3D pos = dp.glp.Camera.TargetENZ_cm;
                    dp.rainbow.setupTexGen(pos.z, zc, 1000);
                    eGl.PushMatrix();
                    // Points are stored relative to the node centre, so this single translation
                    // places them relative to the camera target.
                    eGl.glTranslate(ec - pos.x, nc - pos.y, zc - pos.z);
                    eGl.DrawVertexArray(renderPoints, numRenderPoints);
                    eGl.PopMatrix();
                    pointsDrawnHere = numRenderPoints;
                    dp.addStats(pointsDrawnHere, size);
                }

                // If the node should split but its own points are still pending, nothing more is
                // drawn below it this frame.
                if (nodeSize_px > splitSize_px && children != null)
                {
                    if (renderPoints != null || numPointsDisk == 0)
                    {
                        foreach (OcNode sn in children)
                        {
                            if (sn != null)
                            {
                                sn.drawgl(dp);
                            }
                        }
                        return;
                    }
                }
                else
                {
                    drawLeafInfo(dp, nodeSize_px, pointsDrawnHere);
                }
            }

            /// <summary>
            /// Fades the point count with projected size: all points at or above splitSize_px, none
            /// at or below half of it, linear in between. Example: split 128 px and size 96 px give
            /// c = (96-64)/64 = 0.5, so half the points are drawn.
            /// </summary>
            private int calcNumPointsToDraw(double size_px, double splitSize_px)
            {
                if (size_px >= splitSize_px)
                {
                    return renderPoints.Length / 3;
                }
                double halfSplit = splitSize_px * 0.5;
                double c = (size_px - halfSplit) / halfSplit;

                int numrend = renderPoints.Length / 3;
                int numchild = 0;
                c = Geometry.limit(c, 0.0, 1.0);
                return (int)((numrend - numchild) * c + numchild);
            }

            /// <summary>
            /// Draws the node cube (red for childless nodes, white otherwise) and an optional label
            /// at the data-box centre. When clearChildren is set, it then releases the children's
            /// loaded points, since they aren't drawn at this detail.
            /// </summary>
            private void drawLeafInfo(drawparms dp, double size_px, int pointsDrawn)
            {
                EVector3D pos = dp.glp.Camera.TargetENZ_cm;
                if (pc.drawBoxes)
                {
                    eGl.PushAttributes(eGl.AttributeMask.EnableBit,
                        eGl.AttributeMask.CurrentBit);
                    if (children == null)
                    {
                        eGl.glColor((byte)255, (byte)0, (byte)0);
                    }
                    else
                    {
                        eGl.glColor((byte)255, (byte)255, (byte)255);
                    }
                    eGl.DisableTexture1D();
                    EBoundingBox bb = new EBoundingBox(GetBoundingBox());
                    dp.glp.DrawLineBoxAbs(bb);
                    eGl.PopAttributes();
                }

                if (pc.drawNodeText)
                {
                    eGl.PushMatrix();
                    double cx = dataBox.Center.x;
                    double cy = dataBox.Center.y;
                    double cz = dataBox.Center.z;
                    eGl.glTranslate(cx - pos.x, cy - pos.y, cz - pos.z);
                    string str = "";
                    if (ocfile != null)
                    {
                        str += "\n" + Path.GetFileName(ocfile);
                    }
                    str += "\nsize_px=" + Math.Round(size_px);
                    str += "\nptsDrawn=" + pointsDrawn;
                    str += "\nFile exist=" + (File.Exists(ocfile) ? "yes" : "no");
                    str += "\n";
                    dp.glp.DrawStringPost(str, 1, 2);
                    eGl.PopMatrix();
                }

                if (pc.clearChildren && children != null)
                {
                    foreach (OcNode sn in children)
                    {
                        if (sn != null)
                        {
                            sn.clear();
                        }
                    }
                }
            }

            /// <summary>
            /// Counts nodes per depth, growing the list as new depths are reached; childless nodes
            /// count as leafs.
            /// </summary>
            public void collectStats(TreeStats stats, int level)
            {
                while (stats.levelNodeCount.Count <= level)
                {
                    stats.levelNodeCount.Add(0);
                }
                stats.levelNodeCount[level]++;

                if (children != null)
                {
                    foreach (OcNode sn in children)
                    {
                        if (sn != null)
                        {
                            sn.collectStats(stats, level + 1);
                        }
                    }
                    return;
                }
                stats.leafs++;
            }

            /// <summary>
            /// Frees loaded points recursively, stopping at the first node that has none loaded.
            /// </summary>
            private void clear()
            {
                if (renderPoints == null)
                {
                    return;
                }
                renderPoints = null;
                if (children != null)
                {
                    foreach (OcNode sn in children)
                    {
                        if (sn != null)
                        {
                            sn.clear();
                        }
                    }
                }
            }

            /// <summary>
            /// Names the cache file on the first call: the prefix, one octant digit per level, then
            /// .ocn. For example, prefix "data.txt." gives "data.txt..ocn" for the root and
            /// "data.txt.35.ocn" for child 5 of child 3. Only childless nodes write; they append
            /// their accumulated points and drop them from memory.
            /// </summary>
            internal void flush(string fn)
            {
                if (ocfile == null)
                {
                    ocfile = fn + ".ocn";
                }
                if (children != null)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if (children[i] != null)
                        {
                            children[i].flush(fn + i);
                        }
                    }
                    return;
                }

                if (points != null && points.Count>0)
                {
                    checkPointsRangeSanity(points);

                    lock (ocfile)
                    {
                        savePointsToDisk(points, true, true);
                    }
                    points = null;
                }
            }

            /// <summary>
            /// Cube of edge size centred on the node centre, independent of the data inside.
            /// </summary>
            internal EBoundingBox GetBoundingBox()
            {
                EBoundingBox bb = new EBoundingBox();
                double hs = size * 0.5;
                bb.xmin = ec - hs;
                bb.xmax = ec + hs;
                bb.ymin = nc - hs;
                bb.ymax = nc + hs;
                bb.zmin = zc - hs;
                bb.zmax = zc + hs;

                return bb;
            }

            /// <summary>
            /// Rebuilds levels bottom-up after indexing. A childless node loads its absolute
            /// points, deletes its file and sorts the points into a SortNode tree of its own size;
            /// an internal node assembles the SortNodes its children return. One shavePoints pass
            /// writes the non-representatives to this node's file, overwriting it, while the
            /// representatives move up in the returned tree. The root instead takes every remaining
            /// point, so each point is written to one file.
            /// </summary>
            public SortNode makeSimpleLevel(ProgressHandler ip)
            {
                SortNode n = null;
                if (children != null)
                {
                    n = new SortNode(size, ec, nc, zc);
                    n.children = new SortNode[8];
                    for (int i = 0; i < children.Length; i++)
                    {
                        if (children[i] != null)
                        {
                            n.children[i] = children[i].makeSimpleLevel(ip);
                        }
                    }
                }
                else
                {
                    double[] arr;
                    lock (ocfile)
                    {
                        arr = loadPointsFromDisk(true);
                        // The file is deleted and the count reset so the following save starts a
                        // fresh file with a header.
                        File.Delete(ocfile);
                        numPointsDisk = 0;
                    }

                    n = buildTree(arr);
                }

                List<double> shave = new List<double>();
                if (size == 1u << 31)
                {
                    n.getPoints(shave);
                }
                else
                {
                    n.shavePoints(shave);
                }
                if (shave.Count > 0)
                {
                    lock (ocfile)
                    {
                        savePointsToDisk(shave, true, false);
                        renderPoints = null;
                    }
                }

                // One tick per node, matching the count from prepareProgress.
                ip.tick();
                return n;
            }

            private SortNode buildTree(double[] abs)
            {
                SortNode sn = new SortNode(size, ec, nc, zc);
                {
                    int ii = 0;
                    while (ii < abs.Length)
                    {
                        double x = abs[ii++];
                        double y = abs[ii++];
                        double z = abs[ii++];
                        double[] c = new double[3] { x, y, z };
                        sn.addPoint(c);
                    }
                }
                return sn;
            }

            /// <summary>
            /// Counts this node and all its descendants, the number of ticks makeSimpleLevel will
            /// give.
            /// </summary>
            internal int prepareProgress()
            {
                int cnt = 1;
                if (children!=null)
                {
                    for(int i=0; i<children.Length; i++)
                    {
                        if (children[i] != null)
                        {
                            cnt += children[i].prepareProgress();
                        }
                    }
                }
                return cnt;
            }
        }

        /// <summary>
        /// Indexing thread: parses the file line by line into the octree and the bounding box and
        /// reports progress every 32768 points. Every 1,048,576 points it appends leaf points to
        /// disk to bound memory; at the end it flushes the rest and builds the thinned levels. The
        /// progress handler gets two equal weights: file position in the first phase, node ticks in
        /// the second.
        /// </summary>
        private void wIndex(object args)
        {
            string fn = (args as object[])[0] as string;
            root = new OcNode(this, 1u<<31, 0,0,0);
            StreamReader sr = EFile.readTextFile(fn);
            double e=0, n=0, z=0;
            ProgressHandler ip = new ProgressHandler(doProgress, new double[] { 0.5, 0.5 });
            ip.nextPhase();
            while (true)
            {
                string l = sr.ReadLine();
                if (l == null)
                {
                    break;
                }
                if (Geometry.parseLine(l, ref e, ref n, ref z, 100))
                {
                    root.addPoint(e, n, z);
                    m_BoundingBox_cm.Add(e, n, z);
                    totalPointCount++;
                    // The masks test the low 15 and 20 bits, so these fire on multiples of 32768
                    // and 1048576.
                    if ((totalPointCount&0x7fff)==0)
                    {
                        FileStream fs = sr.BaseStream as FileStream;
                        ip.progress((double)fs.Position/(double)fs.Length);
                        GlobalSingleton.updateAllViews();
                    }
                    if ((totalPointCount&0xfffff)==0)
                    {
                        root.flush(fn+".");
                    }
                }
            }

            sr.Close();
            // Hard flush:
            root.flush(fn + ".");
            ip.nextPhase(root.prepareProgress());
            root.makeSimpleLevel(ip);
            
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Stores the fraction for the DrawGL message and redraws.
        /// </summary>
        private void doProgress(double frac)
        {
            progress = frac;
            GlobalSingleton.updateAllViews();
        }
    }
}
