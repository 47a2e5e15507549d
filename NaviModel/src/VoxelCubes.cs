/*
 * Renders values from a chosen point database as colored voxels in cube-shaped tiles around the
 * camera target. Each tile holds voxelres voxels per side, each voxelsize_cm wide. updateCubes
 * keeps every tile within r0 + 1 tiles of the target's tile, draws those within r0 and holds the
 * outer ring as a cache. A tile fills its grid on a background task through loadjob and makegrid,
 * which calls iteratePointsInBox on the database. Once the grid arrives, makeVoxelCubePlayList
 * records the visible voxels into a playlist that is replayed each frame. OnTimer resolves the
 * database from the selected host and drops all tiles when the host or the tile layout changes.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static CaltaTec.eGl;

namespace NaviModel
{
    public class VoxelCubes : ENMSelectable
    {
        /// <summary>
        /// Selection is set before drawing so picks on the voxels resolve to this object, and the
        /// enable-bit push restores the cull-face state that drawGL changes.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            CaltaTec.eGl.SetMouseSelectionObject(this);
            CaltaTec.eGl.PushAttributes(CaltaTec.eGl.AttributeMask.EnableBit);
            drawGL(Glp);
            CaltaTec.eGl.PopAttributes();
            CaltaTec.eGl.SetMouseSelectionObject(null);
        }
        public void drawGL(GLParameters Glp)
        {
            // Tile edge in cm. The field defaults of 50 cm voxels and 32 voxels per side give 1600
            // cm tiles.
            var cubesize_cm = voxelsize_cm * voxelres;
            CaltaTec.eGl.CullFaceBack();
            CaltaTec.eGl.EnableCullFace();
            // Without a live host the database is dropped, so load jobs started from now on get
            // empty grids; tiles already loaded keep their grids.
            if (pointhost.Target == null)
                db = null;
            // Tile states are refreshed for the current camera target before any tile is drawn, so
            // drawgl and drawLineBoxes act on current state values.
            updateCubes(Glp.Camera.TargetENZ_cm, cubesize_cm);
            
            drawLineBoxes(Glp, cubesize_cm);

            var dd = new drawdata();
            dd.db = db;
            dd.cubesize_cm = cubesize_cm;
            dd.voxelsize_cm = voxelsize_cm;
            dd.voxelres = voxelres;
            dd.numvoxels = 0;
            dd.numdrawn = 0;
            dd.isInFilterRange = isInFilterRange;
            dd.getColor = getColor;
            // True when the filter range, color range or palette hash differ from those last
            // recorded under this key. It makes every loaded tile re-record its playlist this
            // frame.
            dd.dirty = DirtyCheck.begin(this, "bhjny").add(t0).add(t1).add(c0).add(c1).add(palette.getHash()).isDirty();
            for (var k = 0; k < cubes.Count; k++)
                cubes[k].drawgl(Glp, dd);
            // Integer percentage of filter-passing voxels that are actually drawn, guarded against
            // a zero count. For example, 300 drawn of 1200 gives 25.
            var pct = (dd.numvoxels == 0 ? 0 : (100 * dd.numdrawn) / dd.numvoxels);
            Glp.AddDebugMessage("CUBES=" + dd.numdrawn + "/" + dd.numvoxels + " (" + pct + "%)");
        }

        /// <summary>
        /// Both ends are inclusive. NaN values never reach here because makeVoxelCubePlayList skips
        /// empty voxels first.
        /// </summary>
        private bool isInFilterRange(float k)
        {
            return t0 <= k && k <= t1;
        }

        /// <summary>
        /// Places the value within the color range c0 to c1 on the current palette and returns that
        /// color as ARGB.
        /// </summary>
        private int getColor(float k)
        {
            var p = palette.getColors();
            return ColorMapDisplayer.getPaletteColor(k, p, c0, c1, false).toArgb();
        }

        /// <summary>
        /// Cache tiles are outlined in translucent red and tiles in draw range in translucent
        /// white. The optional overall box encloses every tile in draw range.
        /// </summary>
        private void drawLineBoxes(GLParameters Glp, int cubesize_cm)
        {
            if (drawCache)
            {
                CaltaTec.eGl.glColor(255, 0, 0, 50);
                for (var k = 0; k < cubes.Count; k++)
                    if(cubes[k].state == 1)
                        cubes[k].drawbox(Glp, cubesize_cm);
            }

            if (drawBoxes)
            {
                CaltaTec.eGl.glColor(255, 255, 255, 50);
                for (var k = 0; k < cubes.Count; k++)
                    if (cubes[k].state == 0)
                        cubes[k].drawbox(Glp, cubesize_cm);
            }


            if(drawBox)
            {
                var mmx = new minmax();
                var mmy = new minmax();
                var mmz = new minmax();
                for(var k=0; k<cubes.Count; k++)
                    if (cubes[k].state == 0)
                    {
                        mmx.add(cubes[k].tx);
                        mmy.add(cubes[k].ty);
                        mmz.add(cubes[k].tz);
                    }

                // Tile indices become cm bounds, with the upper index plus one reaching the far
                // face. For example, tiles 4 through 6 at 1600 cm span 6400 to 11200.
                double x0 = mmx.min * cubesize_cm;
                double y0 = mmy.min * cubesize_cm;
                double z0 = mmz.min * cubesize_cm;
                double x1 = (mmx.max+1) * cubesize_cm;
                double y1 = (mmy.max+1) * cubesize_cm;
                double z1 = (mmz.max+1) * cubesize_cm;

                var bb = new EBoundingBox();
                bb.Add(x0,y0,z0);
                bb.Add(x1,y1,z1);
                CaltaTec.eGl.glColor(255, 255, 255, 100);
                Glp.DrawLineBoxAbs(bb);
            }
            
        }

        /// <summary>
        /// One tile of the voxel field, addressed by integer indices. state is 0 in draw range and
        /// 1 in the cache ring, as set by updateCubes. grid stays null until loaded, is empty when
        /// there is nothing to draw, and otherwise holds one value per voxel, with NaN for empty
        /// voxels.
        /// </summary>
        private class cube
        {
            public int tx, ty, tz;
            internal int state;
            private float[] grid = null;
            private loadjob job = null;
            private int numvoxels = 0, numdrawn = 0;
            public GLPlayList playlist = new GLPlayList();
            public cube(int tx, int ty, int tz)
            {
                this.tx = tx;
                this.ty = ty;
                this.tz = tz;
            }

            public bool equals(int tx, int ty, int tz)
            {
                return this.tx == tx && this.ty == ty && this.tz == tz;
            }

            /// <summary>
            /// Adding 0.5 to the index gives the tile's center, so tile 2 at 1600 cm is centered at
            /// 4000.
            /// </summary>
            internal void drawbox(GLParameters glp, double cubesize_cm)
            {
                double x0 = (tx+0.5) * cubesize_cm;
                double y0 = (ty+0.5) * cubesize_cm;
                double z0 = (tz+0.5) * cubesize_cm;
                glp.DrawLineBoxAbs(new EVector3D(x0, y0, z0), cubesize_cm);
            }

            
            public void drawgl(GLParameters Glp, drawdata dd)
            {
                
                // Keeping grid while clearing the playlist lets a tile that returns to draw range
                // rebuild without querying the database again.
                if (state == 1)
                {
                    // Out of cache range, clear the cache if we have one
                    playlist.clear();
                    return;
                }
                
                // The first draw starts a load. Later frames poll it, take the result once done is
                // set, and drop the job.
                if (grid == null)
                {
                    if(job == null)
                    {
                        job = new loadjob();
                        job.start(tx, ty, tz, dd);
                    }

                    if(job.done)
                    {
                        grid = job.result;
                        job = null;
                    }
                }
                
                // While loading, a blue outline stands in for the tile.
                if(job != null)
                {
                    CaltaTec.eGl.glColor(0, 0, 255, 100);
                    drawbox(Glp, dd.cubesize_cm);
                    return;
                }
                // An empty grid means there was no database or no points in the tile.
                if (grid.Length == 0)
                    return;
                if (!playlist.isRecorded() || dd.dirty)
                    // Remake if old playlist is invalid/empty, or if filter data changed.
                    makeVoxelCubePlayList(grid, ref numvoxels, ref numdrawn, dd.voxelres, dd.isInFilterRange, dd.getColor, playlist);

                // Tiles with nothing drawn add nothing to the frame totals.
                if (numdrawn == 0)
                    return;

                dd.numvoxels += numvoxels;
                dd.numdrawn += numdrawn;

                // The playlist holds unit cubes at voxel indices. Translating to the tile origin
                // relative to the camera target and scaling by the voxel size places voxel index 3
                // at 150 cm from the tile origin when voxels are 50 cm.
                var cx = this.tx * dd.cubesize_cm;
                var cy = this.ty * dd.cubesize_cm;
                var cz = this.tz * dd.cubesize_cm;
                CaltaTec.eGl.PushMatrix();
                CaltaTec.eGl.glTranslate(new EVector3D(cx, cy, cz) - Glp.Camera.TargetENZ_cm);
                CaltaTec.eGl.Scale(dd.voxelsize_cm, dd.voxelsize_cm, dd.voxelsize_cm);
                playlist.play();
                CaltaTec.eGl.PopMatrix();
            }

            private int getnumvalids(float[] a)
            {
                int n = 0;
                for (int k = 0; k < grid.Length; k++)
                    if (!float.IsNaN(grid[k]))
                        n++;
                return n;
            }

            private class threadinfo
            {
                public bool stoprequest = false;
            }
            /// <summary>
            /// Runs on a worker thread and builds a flat grid, indexed x + y*voxelres +
            /// z*voxelres², from the points inside the tile's cm bounds, with NaN marking empty
            /// voxels. Returns an empty array when there is no database or no points, and null when
            /// a stop is requested.
            /// </summary>
            private static float[] makegrid(int tx, int ty, int tz, drawdata dd, threadinfo ti)
            {
                if (dd.db == null)
                    return new float[0];

                var vx = 1;
                var vy = dd.voxelres;
                var vz = dd.voxelres * dd.voxelres;

                var q = new float[dd.voxelres * dd.voxelres * dd.voxelres];
                for (int k = 0; k < q.Length; k++)
                    q[k] = float.NaN;

                // Get all points and backscatter within cube range
                var x0 = tx * dd.cubesize_cm;
                var y0 = ty * dd.cubesize_cm;
                var z0 = tz * dd.cubesize_cm;
                var x1 = x0 + dd.cubesize_cm;
                var y1 = y0 + dd.cubesize_cm;
                var z1 = z0 + dd.cubesize_cm;
                var bb = new EBoundingBox();
                bb.Add(x0, y0, z0);
                bb.Add(x1, y1, z1);

                var t0 = HiPerfTimer.GetTime_ms();
                var k00 = 0;
                foreach (var rr in dd.db.iteratePointsInBox(bb, null, false))
                {
                    foreach (var r in rr)
                    {
                        var px = r.E_cm_asInteger;
                        var py = r.N_cm_asInteger;
                        var pz = r.Depth_cm_asInteger;
                        // A half-open test per axis puts a point on a shared face into only one
                        // tile and keeps each voxel index below voxelres.
                        if (x0 <= px && px < x1 && y0 <= py && py < y1 && z0 <= pz && pz < z1)
                        {
                            // Integer division picks the voxel. For example, a point 175 cm past
                            // the tile origin with 50 cm voxels lands in index 3.
                            int i = (r.E_cm_asInteger - x0) / dd.voxelsize_cm;
                            int j = (r.N_cm_asInteger - y0) / dd.voxelsize_cm;
                            int k = (r.Depth_cm_asInteger - z0) / dd.voxelsize_cm;
                            var nn = i * vx + j * vy + k * vz;
                            // A later point in the same voxel overwrites an earlier one. Points
                            // without backscatter still mark the voxel, with 0.
                            if (r.hasbackscatter)
                                q[nn] = r.backscatter;
                            else
                                q[nn] = 0;
                            k00++;
                        }

                        // The stop flag is checked after each record, so the query for a killed
                        // tile ends early.
                        if (ti.stoprequest)
                            return null;
                    }
                }
                var t1 = HiPerfTimer.GetTime_ms();
                var delta = (int)(t1 - t0);
                var rate = (int)(k00 / (t1 - t0));
                GlobalSingleton.LogMessage("Iterated " + k00 + " points in " + delta + " ms => " + rate + " pts/ms");
                if (k00 == 0)
                    return new float[0];
                return q;
            }
            /// <summary>
            /// Carries one background grid build. result is assigned before done, and all views are
            /// asked to redraw so the waiting tile's next drawgl picks up the grid.
            /// </summary>
            class loadjob
            {
                public float[] result = null;
                public bool done = false;
                public void start(int tx, int ty, int tz, drawdata dd)
                {
                    Task.Run(() => qq(tx, ty, tz, dd));
                }
                public void qq(int tx, int ty, int tz, drawdata dd)
                {
                    result = cube.makegrid(tx, ty, tz, dd,ti);
                    done = true;
                    GlobalSingleton.updateAllViews();
                }
                threadinfo ti = new threadinfo();

                internal void stop()
                {
                    ti.stoprequest = true;
                }
            }
            /// <summary>
            /// Called when a tile leaves the kept block: frees its playlist and asks any running
            /// load to stop.
            /// </summary>
            internal void kill()
            {
                playlist.clear();
                if (job != null)
                    job.stop();
            }
        }


        /// <summary>
        /// Filter range on voxel values; values outside t0 to t1 are not drawn.
        /// </summary>
        private double t0;
        private double t1 = 1000;
        /// <summary>
        /// Value range spread across the palette.
        /// </summary>
        private double c0;
        private double c1 = 1000;
        /// <summary>
        /// Draw radius in tiles around the target tile; one more ring beyond it is kept as cache.
        /// </summary>
        private int r0 = 1;
        private int voxelsize_cm = 50;
        private int voxelres = 32;
        private List<cube> cubes = new List<cube>();
        private bool drawBoxes;
        private bool drawCache;
        private bool drawBox = true;
        private NMReference<ENMSelectable> pointhost = new NMReference<ENMSelectable>();
        private PaletteBridge palette = new PaletteBridge();
        /// <summary>
        /// Database in use. OnTimer sets it from pointhost, and drawGL clears it when the host is
        /// gone.
        /// </summary>
        private IPointDB db = null;

        /// <summary>
        /// Records a tile's visible voxels into playlist. numvoxels returns the count of non-NaN
        /// voxels that pass isOn, and numdrawn the count actually recorded. When no voxel passes,
        /// it returns before touching the playlist and numdrawn stays 0, so drawgl skips playing
        /// it.
        /// </summary>
        public static void makeVoxelCubePlayList(float[] grid, ref int numvoxels, ref int numdrawn, int voxelres, Func<float, bool> isOn, Func<float, int> getColor, GLPlayList playlist)
        {
            var vx = 1;
            var vy = voxelres;
            var vz = voxelres * voxelres;
            // Neighbour offsets in the flat index; with voxelres 32 they are plus or minus 1, 32
            // and 1024.
            var n0x = -1 * vx;
            var n1x = +1 * vx;
            var n0y = -1 * vy;
            var n1y = +1 * vy;
            var n0z = -1 * vz;
            var n1z = +1 * vz;

            var valid = new bool[grid.Length];
            var drawme = new bool[grid.Length];
            numvoxels = 0;
            numdrawn = 0;

            var p = 0;
            p = 0;
            // First pass marks every voxel whose value lies inside the filter range. It walks in
            // the same x-fastest order that makegrid uses for indexing.
            for (var z = 0; z < voxelres; z++)
                for (var y = 0; y < voxelres; y++)
                    for (var x = 0; x < voxelres; x++)
                    {
                        var t = grid[p];
                        if (!float.IsNaN(t))
                            if (isOn(t))
                            {
                                valid[p] = true;
                                drawme[p] = true;
                                numvoxels++;
                            }
                        p++;
                    }
            
            // Second pass hides interior voxels whose six face neighbours are all marked, since
            // none of their faces can be seen. The outermost layer is skipped so neighbour offsets
            // stay inside the tile, which means those voxels always draw.
            for (var z = 1; z < voxelres - 1; z++)
                for (var y = 1; y < voxelres - 1; y++)
                    for (var x = 1; x < voxelres - 1; x++)
                    {
                        p = x * vx + y * vy + z * vz;
                        if (valid[p])
                        {
                            var h = 0;
                            if (valid[p + n0x]) h++;
                            if (valid[p + n1x]) h++;
                            if (valid[p + n0y]) h++;
                            if (valid[p + n1y]) h++;
                            if (valid[p + n0z]) h++;
                            if (valid[p + n1z]) h++;
                            if (h == 6)
                                drawme[p] = false;
                            else
                                drawme[p] = true;
                        }
                    }

            if (numvoxels == 0)
                return;

            playlist.clear();
            playlist.beginRecord();
            GLCube.start();
            p = 0;

            // Third pass records one unit cube per visible voxel, translated to its index and
            // colored by its value.
            for (var z = 0; z < voxelres; z++)
                for (var y = 0; y < voxelres; y++)
                    for (var x = 0; x < voxelres; x++)
                    {
                        if(drawme[p])
                        {
                            var colorArgb = getColor(grid[p]);
                            CaltaTec.eGl.PushMatrix();
                            CaltaTec.eGl.glTranslate(x, y, z);
                            CaltaTec.eGl.glColor(colorArgb);
                            GLCube.paint();
                            CaltaTec.eGl.PopMatrix();
                            numdrawn++;
                        }

                        p++;
                    }
            GLCube.stop();
            playlist.endRecord();
        }

        private void updateCubes(EVector3D targetENZ_cm, double cubesize_cm)
        {
            // Floor rather than truncation keeps negative coordinates in the right tile. For
            // example, x = -100 cm with 1600 cm tiles gives tile -1, not 0.
            var ctx = (int)Math.Floor(targetENZ_cm.x / cubesize_cm);
            var cty = (int)Math.Floor(targetENZ_cm.y / cubesize_cm);
            var ctz = (int)Math.Floor(targetENZ_cm.z / cubesize_cm);
            var r1 = r0 + 1;
            // Update validated cubes
            for (var k = 0; k < cubes.Count; k++)
            {
                // Tiles beyond r1 are killed and removed; the rest take their new state.
                var state = getstate(cubes[k], ctx, cty, ctz, r0, r1);
                if (state == 2)
                {
                    cubes[k].kill();
                    // k-- makes the loop revisit the slot that the next tile shifts into.
                    cubes.RemoveAt(k--);
                }
                else
                    cubes[k].state = state;
            }

            // Make new cubes around center
            for (var z = -r1; z <= r1; z++)
                for (var y = -r1; y <= r1; y++)
                    for (var x = -r1; x <= r1; x++)
                    {
                        // Ensures every tile within r1 of the target tile exists; getcube's linear
                        // search prevents duplicates. With r0 of 1 that is 125 tiles, of which 27
                        // are drawn and 98 cached.
                        var c = getcube(ctx + x, cty + y, ctz + z);
                        if (c == null)
                        {
                            c = new cube(ctx + x, cty + y, ctz + z);
                            c.state = getstate(c, ctx, cty, ctz, r0, r1);
                            cubes.Add(c);
                        }
                    }
        }

        /// <summary>
        /// Chebyshev distance in tiles decides the state: beyond r1 gives 2 (remove), beyond r0
        /// gives 1 (cache), otherwise 0 (draw). With r0 of 1, a tile 2 away is cached and one 3
        /// away is removed.
        /// </summary>
        private static int getstate(cube c, int center_tx, int center_ty, int center_tz, int r0, int r1)
        {
            var dx = Math.Abs(c.tx - center_tx);
            var dy = Math.Abs(c.ty - center_ty);
            var dz = Math.Abs(c.tz - center_tz);
            if (dx > r1 || dy > r1 || dz > r1)
                return 2;
            if (dx > r0 || dy > r0 || dz > r0)
                return 1;
            return 0;
        }

        private cube getcube(int tx, int ty, int tz)
        {
            for (var k = 0; k < cubes.Count; k++)
                if (cubes[k].equals(tx, ty, tz))
                    return cubes[k];
            return null;
        }

        public static void s_onVoxelCubes()
        {
            new VoxelCubes().addToProject();
        }

        /// <summary>
        /// The cube size line is computed when the grid is built, so it shows the values at that
        /// moment.
        /// </summary>
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("Host", getss, onSelectHost);
            dgc.addRange("Filter", "t0", "t1");
            dgc.addCategory("Color");
            dgc.addClass(palette);
            dgc.addRange("Color", "c0", "c1", "", 1, new PaletteBridgeColorHost(palette, () => false));
            dgc.addCategory("Visuals");
            dgc.addBool("Box", "drawBox");
            dgc.addBool("Boxes", "drawBoxes");
            dgc.addBool("Cache", "drawCache");
            dgc.addCategory("Cube layout");
            dgc.addInt("Range", "r0");
            dgc.addInt("Resolution", "voxelres", "voxels");
            dgc.addInt("Voxel size", "voxelsize_cm", "cm");
            dgc.addStringReadOnly("Cube size", (voxelres * voxelsize_cm).ToString() + " cm");
        }

        /// <summary>
        /// Two separate DirtyCheck keys tell a host change apart from a layout change. A host
        /// change re-resolves the database, which becomes null when the target is empty or is not
        /// an IPointDBHost. Either change drops all tiles so they reload under the new source or
        /// geometry. Returns whether anything changed.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            var db_dirty = DirtyCheck.begin(this, "A").add(pointhost.guid).isDirty();
            var layout_dirty = DirtyCheck.begin(this, "B").add(voxelres).add(voxelsize_cm).isDirty();
            
            if (db_dirty)
            {
                var host = pointhost.Target as IPointDBHost;
                this.db = host?.getPointDB();
            }

            if (db_dirty || layout_dirty)
                clearCubes();

            return db_dirty || layout_dirty;
        }

        /// <summary>
        /// Clears each tile's playlist before emptying the list; updateCubes recreates the tiles on
        /// the next draw.
        /// </summary>
        private void clearCubes()
        {
            for (var k = 0; k < cubes.Count; k++)
                cubes[k].playlist.clear();
            cubes.Clear();
        }

        /// <summary>
        /// Each value falls back to the given default when its key is absent, so a loaded object
        /// with no VoxelSize key gets 100 cm voxels.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(pointhost, "PointHost");
            ser.SerializeInt(ref voxelsize_cm, "VoxelSize", 100);
            ser.SerializeInt(ref voxelres, "CubeResolution", 32);
            ser.SerializeDouble(ref t0, "T0", 0);
            ser.SerializeDouble(ref t1, "T1", 1000);
            ser.SerializeDouble(ref c0, "C0", 0);
            ser.SerializeDouble(ref c1, "C1", 1000);
            ser.SerializeBool(ref drawBoxes, "DrawBoxes", true);
            ser.SerializeBool(ref drawCache, "DrawCache", true);
        }

        /// <summary>
        /// Offers only selectables that implement IPointDBHost, and cancelling keeps the current
        /// host. OnTimer watches pointhost.guid to pick up a new target.
        /// </summary>
        private void onSelectHost()
        {
            var hosts = GetDataModel().getSelectables<ENMSelectable>().Where(k => k is IPointDBHost).ToList();
            var host = GetDataModel().getSelectableFromUser("Select host", GlobalSingleton.MF, hosts);
            if (host == null) return;
            pointhost.Target = host;
        }

        /// <summary>
        /// Label for the Host button, or &lt;NONE&gt; when no host is set.
        /// </summary>
        private string getss()
        {
            var sel = pointhost.Target;
            if(sel != null)
                return sel.GetLabel();
            return "<NONE>";
        }

        /// <summary>
        /// Per-frame snapshot of settings passed to every tile, with numvoxels and numdrawn
        /// accumulating the frame totals. A load job keeps the snapshot from the frame that started
        /// it, so its database and sizes stay fixed for that build.
        /// </summary>
        private class drawdata
        {
            public Alvetro.Common.BasicStructure.IPointDB db;
            public int cubesize_cm;
            public int voxelsize_cm;
            public int voxelres;
            public int numvoxels;
            public int numdrawn;
            public Func<float, bool> isInFilterRange;
            public Func<float, int> getColor;
            public bool dirty;
        }
    }
}
