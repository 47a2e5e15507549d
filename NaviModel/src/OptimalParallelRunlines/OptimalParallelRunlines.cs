/*
 * Plans parallel survey runlines over a boundary polygon from the currently loaded terrain
 * surface. The timer tick watches hashes of the boundary, survey and settings and starts two
 * background jobs in order. The first reduces the terrain inside the area to a one-dimensional
 * profile across the survey axis. The second walks that profile to place lines whose swath edges
 * meet at the seabed. Each job's result is published through a DelayedData slot that the timer
 * polls. The GUI, the OpenGL painters, the summary labels and the line-file export all read the
 * published data.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel.OptimalParallelRunlines {
    /// <summary>
    /// Acts as form host, draw listener and timer target at once. Show registers it with the data
    /// model and onCancel unregisters it, so the tick and drawing run only while the form is open.
    /// </summary>
    public class OptimalParallelRunlines : AutoForm.Host, DataModel.DrawListener, DataModel.TimerTarget {
        /// <summary>
        /// Runs one ISomeTask on the thread pool and holds its outcome until the timer thread
        /// collects it.
        /// </summary>
        class Executor {
            /// <summary>
            /// Stays null until the task returns, and DelayedData treats any non-null value as
            /// completion. A task that returns null is therefore never published.
            /// </summary>
            public object result;
            public Status status = new Status();

            /// <summary>
            /// Passed by reference into the task, so a later stop() from the timer thread is seen
            /// by a task that polls it while it runs.
            /// </summary>
            bool active = true;

            /// <summary>
            /// Only asks the task to stop. A task that never reads its active flag runs to the end
            /// anyway.
            /// </summary>
            public void stop() {
                active = false;
            }
            /// <summary>
            /// Returns at once; the result appears later in result.
            /// </summary>
            public void run(ISomeTask ci) {
                Task.Run(() => { execute(ci); }) ;
            }
            /// <summary>
            /// Hands the task references to this Executor's own status and active fields. Progress
            /// written by the task lands in status, and stop() reaches it through active.
            /// </summary>
            void execute(ISomeTask ci) {
                result = ci.run(ref status, ref active);
            }
        }
        /// <summary>
        /// Builds the across-track terrain profile. The polygon is projected onto an axis derived
        /// from the heading. Every valid surface cell inside the polygon is binned along that axis,
        /// and each bin keeps the lowest z that falls into it.
        /// </summary>
        public class profilecalculator : ISomeTask {
            readonly EPolygon2D polygon;
            readonly NaviModelBaseDB db;
            readonly double angle;
            readonly string surface;

            public profilecalculator(EPolygon2D polygon, NaviModelBaseDB db, double angle, string surface) {
                this.polygon = polygon;
                this.db = db;
                this.angle = angle;
                this.surface = surface;
            }
            public string verifyParameters() {
                if (db == null) {
                    return "No DTM";
                } else if (polygon == null) {
                    return "No boundary";
                } else {
                    return null;
                }
            }

            /// <summary>
            /// Marks bins that no cell reached. The marker is larger than any real z, so the
            /// minimum test in run replaces it with the first cell's value.
            /// </summary>
            const int INVALID = int.MaxValue;
            /// <summary>
            /// Loops over every surface tile, skips tiles that lie outside the polygon and bins the
            /// cells that lie inside. It reports progress per tile and fills bins that stay empty
            /// before returning. It returns null only when stopped; the other early exits return a
            /// Profile.
            /// </summary>
            public object run(ref Status status, ref bool active) {
                // Missing input gives an empty Profile, not null, so DelayedData still publishes
                // it and bumps its revision.
                if (polygon == null) {
                    return new Profile(null, null, null, 0, null);
                }
                if (db == null) {
                    return new Profile(null, null, null, 0, null);
                }
                // Resolves the surface file to its id and lists its tiles, each as an int triple
                // read below as tile x, tile y and level.
                int surfaceId = db.getFileID(surface, false);
                List<int[]> mapids = db.getAllMaps(surfaceId, 32);
                List<EVector2D> pts = polygon.getPoints();
                // Fewer than three vertices cannot enclose an area, so an empty Profile is
                // returned.
                if (pts.Count < 3) {
                    return new Profile(null, null, null, 0, null);
                }
                // The profile is measured along this axis. runlinecalculator later lays each line
                // along the hat of the L to R direction.
                EVector2D axis = new EVector2D(angle).hatcw();
                EVector2D midpoint = getPolygonCenter(pts);
                EVector2D L, R;
                // L and R are the bounding-box center pushed to the smallest and largest
                // projections of the vertices onto the axis. Together they span the whole polygon
                // across track.
                getLeftAndRightPoints(pts, axis, midpoint, out L, out R);
                // Bins are one and a half surface cells wide, so each bin usually gets at least
                // one cell centre. For example, a cell size of 4 gives bins of 6. A width that
                // truncates to 0 is raised to 1 to avoid dividing by zero.
                int cs = (int)(db.cellSize * 1.5);
                if (cs < 1) {
                    cs = 1;
                }
                // The bin count rounds up to cover all of L to R. For example, a span of 1000 with
                // bins of 6 gives ceil(166.67) = 167 bins.
                double[] terrainprofile = new double[(int)Math.Ceiling(L.Distance(R) / cs)];
                for (int i=0; i<terrainprofile.Length; i++) {
                    terrainprofile[i] = INVALID;
                }
                List<EVector3D> cellcenters = new List<EVector3D>();
                minmaxd range = new minmaxd();
                DTMTileInfo ti = new DTMTileInfo { mapID = surfaceId };
                for (int mapi = 0; mapi < mapids.Count; mapi++) {
                    int[] mapid = mapids[mapi];
                    // Cancellation is checked once per tile. A stopped job returns null, so its
                    // partial profile is never published.
                    if (!active) {
                        return null;
                    }
                    // The box is flattened to z 0 before the purely two-dimensional clip test
                    // against the polygon.
                    EBoundingBox bbox = db.getMapBoundingBox(mapid);
                    bbox.zmin = 0;
                    bbox.zmax = 0;
                    var clip = polygon.calculateClipCode(bbox);
                    // Tiles wholly outside the polygon are never loaded. Tiles wholly inside skip
                    // the per-cell point-in-polygon test further down.
                    if (clip != EPolygon2D.ClipCodes.BoxOusidePolygon) {
                        ti.tX = mapid[0];
                        ti.tY = mapid[1];
                        ti.level = mapid[2];
                        int[] terrain = db.loadMap(ti);
                        int c = 0;
                        // Tile data is read as 64 by 64 values, row by row. The running index c
                        // walks them in that order, which the assert after the loop checks.
                        for (int r = 0; r < 64; r++) {
                            for (int cc = 0; cc < 64; cc++) {
                                int z = terrain[c];
                                // int.MinValue marks a cell with no depth; such cells are skipped.
                                if (z != int.MinValue) {
                                    double x = bbox.xmin + (cc + .5) * db.cellSize;
                                    double y = bbox.ymin + (r + .5) * db.cellSize;
                                    bool inside = true;
                                    // Only tiles that cross the polygon edge need the exact point
                                    // test.
                                    if (clip != EPolygon2D.ClipCodes.BoxInsidePolygon) {
                                        inside = polygon.pointInside(x, y);
                                    }
                                    if (inside) {
                                        EVector2D p = new EVector2D(x, y);
                                        // Distance from L along the axis divided by the bin width,
                                        // truncated toward zero. Cells slightly before L, between
                                        // -cs and 0, still land in bin 0; others outside 0 to
                                        // Length-1 are not binned.
                                        int k = (int)(axis.dot(p - L) / cs);
                                        range.add(k);
                                        if (0 <= k && k < terrainprofile.Length) {
                                            // Keeps the smallest z seen in the bin, as described
                                            // above.
                                            if (z < terrainprofile[k]) {
                                                terrainprofile[k] = z;
                                            }
                                        }
                                        // Every inside cell is kept for the debug cell drawing,
                                        // including cells whose bin index fell outside the
                                        // profile.
                                        cellcenters.Add(new EVector3D(p, z));
                                    }
                                }
                                c++;
                            }
                        }
                        EUtil.Assert(c == 64 * 64);
                       
                    }
                    // Progress is the share of tiles done. For example, after the 3rd of 12 tiles
                    // it is 0.25.
                    status = new Status((mapi + 1.0) / mapids.Count);
                }
                status = new Status(1);
                // Bins still holding INVALID are handed to InterpolateInvalid_z, so the walk in
                // runlinecalculator gets a value in each bin.
                Geometry.InterpolateInvalid_z(terrainprofile, INVALID);
                return new Profile(L, R, terrainprofile, cs, cellcenters);
            }

            /// <summary>
            /// Uses the center of the vertices' bounding box, not a true centroid, with z forced to
            /// 0.
            /// </summary>
            static EVector2D getPolygonCenter(List<EVector2D> pts) {
                EBoundingBox bb = new EBoundingBox();
                bb.Add(pts);
                bb.zmin = 0;
                bb.zmax = 0;
                return new EVector2D(bb.Center);
            }
            /// <summary>
            /// Projects each vertex onto X relative to C and keeps the extreme projections. p0 and
            /// p1 are C moved along X to the minimum and the maximum.
            /// </summary>
            static void getLeftAndRightPoints(List<EVector2D> pts, EVector2D X, EVector2D C, out EVector2D p0, out EVector2D p1) {
                minmaxd mm = new minmaxd();
                foreach (var p in pts) {
                    double x = X.dot(p - C);
                    mm.add(x);
                }
                p0 = C + X * mm.min;
                p1 = C + X * mm.max;
            }
        }
        /// <summary>
        /// Turns a published Profile into runlines. It refines the profile, walks it to find line
        /// positions, and clips a long segment through each position to the clip polygon.
        /// </summary>
        public class runlinecalculator : ISomeTask {
            double swathangle;
            double sonarz;
            double[] terrainprofile;
            double cellsize;
            EVector2D p0;
            EVector2D p1;
            EPolygon2D polygon;
            bool extend;

            public runlinecalculator(Profile p, EPolygon2D polygon, double swathangle, double sonarz, bool extend) {
                // With no profile or profile data the fields stay unset. verifyParameters then
                // reports "No profile" and run returns null.
                if (p == null) {
                    return;
                }
                if (p.terrainprofile == null) {
                    return;
                }
                double[] terrainprofile;
                double cellsize;
                // Refines the profile before it is stored. Each original sample j lands at index
                // 2j with half the cell size, so every x = index * cellsize still measures from
                // p0.
                increaseResolution(p.terrainprofile, p.cellsize, out terrainprofile, out  cellsize);
                this.swathangle = swathangle;
                this.sonarz = sonarz;
                this.terrainprofile = terrainprofile;
                this.cellsize = cellsize;
                this.p0 = p.p0;
                this.p1 = p.p1;
                this.polygon = polygon;
                this.extend = extend;
            }

            /// <summary>
            /// Halves the sample spacing up to 8 times. It stops after the pass that brings the
            /// cell size below 5 or the length above 10000, so at least one halving always happens.
            /// </summary>
            static void increaseResolution(double[] terrainprofile, double cellsize, out double[] newterrain, out double newcellsize) {
                for (int i = 0; i < 8; i++) {
                    increateNow(terrainprofile, cellsize, out terrainprofile, out cellsize);
                    if (cellsize < 5 || terrainprofile.Length > 10000) {
                        break;
                    }
                }
                newterrain = terrainprofile;
                newcellsize = cellsize;
            }
            /// <summary>
            /// Inserts the mean between each neighbouring pair, so n samples become 2n - 1. For
            /// example, [10, 20] at cell size 4 becomes [10, 15, 20] at cell size 2.
            /// </summary>
            static void increateNow(double[] terrainprofile, double cellsize, out double[] newterrain, out double newcellsize) {
                List<double> newterrainlist = new List<double>(terrainprofile.Length * 2 + 1);
                newterrainlist.Add(terrainprofile[0]);
                for (int i = 1; i < terrainprofile.Length; i++) {
                    double left = terrainprofile[i - 1];
                    double right = terrainprofile[i];
                    newterrainlist.Add((left + right) * 0.5);
                    newterrainlist.Add(right);
                }
                newterrain = newterrainlist.ToArray();
                newcellsize = cellsize * 0.5;
            }
            public string verifyParameters() {
                if (terrainprofile == null) {
                    return "No profile";
                }
                return null;
            }

            /// <summary>
            /// Converts the swath angle into the z change of a swath edge per profile cell, finds
            /// line positions along the profile, then builds one long perpendicular segment per
            /// position. The clipper cuts it to the polygon and may return several pieces; each
            /// piece keeps the line index i.
            /// </summary>
            public object run(ref Status status, ref bool active) {
                if (terrainprofile == null) {
                    return null;
                }
                // With half the swath measured from vertical, the edge gains tan(90 - half angle)
                // in z per unit across. For example, a 90° swath gives tan 45° = 1, so dz_per_cell
                // equals cellsize; a 120° swath gives about 0.577 per unit.
                double dz_per_cell = Math.Tan((90 - swathangle * .5) * Math.PI / 180.0) * cellsize;
                List<runlineinfo> runlines = gggggg(terrainprofile, dz_per_cell, sonarz, cellsize);
                List<Runline> ll = new List<Runline>();
                EVector2D axis = (p1 - p0).normalize();
                EVector2D hat = axis.hat();
                LineClipper clipper = getClipper();
                for (int i=0; i<runlines.Count; i++) {
                    // 5E7 in both directions makes the segment longer than any polygon it is
                    // clipped against, leaving the clipper to set its real ends.
                    EVector2D p00 = p0 + axis * runlines[i].x - hat * 5E7;;
                    EVector2D p11 = p0 + axis * runlines[i].x + hat * 5E7;
                    // The across-track widths covered on each side: half the gap to each
                    // neighbouring line, or the distance to the profile start or end for the
                    // outermost lines.
                    double wL = getWidthLSide(i, runlines, 0, terrainprofile.Length * cellsize);
                    double wR = getWidthRSide(i, runlines, 0, terrainprofile.Length * cellsize);
                    foreach (var l in clipper.calculateLines(p00, p11, polygon, wL, wR)) {
                        ll.Add(new Runline(i, l.a, l.b, sonarz, runlines[i], wL, wR));
                    }
                }
                return new Runlines(ll);
            }

            /// <summary>
            /// extendToEdge picks ClassicExtend; otherwise SimpleClipper is used.
            /// </summary>
            LineClipper getClipper() {
                if (extend) {
                    return new ClassicExtend();
                } else {
                    return new SimpleClipper();
                }
            }

            /// <summary>
            /// The first line covers everything from the profile start, so its left width is its
            /// own x.
            /// </summary>
            static double getWidthLSide(int i, List<runlineinfo> runlinesx, double xmin, double xmax) {
                if (i==0) {
                    return runlinesx[0].x;
                }
                double prev = runlinesx[i - 1].x;
                return (runlinesx[i].x - prev) * .5;
            }
            /// <summary>
            /// The last line covers up to xmax, the full profile length passed in by run.
            /// </summary>
            static double getWidthRSide(int i, List<runlineinfo> runlinesx, double xmin, double xmax) {
                if (i == runlinesx.Count-1) {
                    return xmax - runlinesx[i].x;
                }
                double cur = runlinesx[i].x;
                return (runlinesx[i + 1].x - cur) * .5;
            }

            /// <summary>
            /// Walks the profile as a swath edge. z steps down by dz per cell from the terrain and
            /// is clamped to terrain below it. Where z reaches sonarz, the current line's x is
            /// fixed and z turns to climb. Where the climbing z passes the terrain, a new line
            /// starts there. For flat terrain 10, sonarz 6 and dz 1: z reaches 6 at cell 4 (line at
            /// x = 4 cells), climbs back to 10 at cell 8, and the next line lands at cell 12, so
            /// lines sit 8 cells apart.
            /// </summary>
            public static List<runlineinfo> gggggg(double[] terrainprofile, double dz_per_cell, double sonarz, double cellsize) {
                EUtil.Assert(dz_per_cell > 0);
                // Cells whose z is below sonarz plus two steps are set to int.MaxValue. They are
                // then never lower than the walking z and never exceeded by the climbing z, so
                // they do not stop the walk.
                terrainprofile = removeSonarUnderTerrain(terrainprofile, sonarz + dz_per_cell * 2);
                int numInvalid = 0;
                for (int i = 0; i < terrainprofile.Length; i++) {
                    if (terrainprofile[i] == int.MaxValue) {
                        numInvalid++;
                    }
                }
                // If every cell was removed there is nowhere to place a line and the list is
                // empty.
                if (numInvalid == terrainprofile.Length) {
                    return new List<runlineinfo>();
                }
                // The first line's accumulator starts from the first profile value. The sign of
                // dz_per_cell then doubles as the direction flag: negative while walking down
                // toward sonarz, positive while climbing.
                double z = terrainprofile[0];
                dz_per_cell *= -1;
                List<runlineinfo> runlines = new List<runlineinfo> { new runlineinfo(z) };
                for (int i = 1; i < terrainprofile.Length; i++) {
                    z += dz_per_cell;
                    if (dz_per_cell < 0) {
                        if (terrainprofile[i] < z) {
                            z = terrainprofile[i];
                        }
                        // Going past sonarz steps i back one cell, so the loop revisits this cell
                        // climbing from exactly sonarz.
                        if (z < sonarz) {
                            i--;
                            z = sonarz;
                            dz_per_cell *= -1;
                        }
                        // Updated on every descending step, so the line ends up at the last cell
                        // reached before the turn.
                        runlines.Last().x = i * cellsize;
                    } else {
                        // The climbing edge meets the terrain here. i steps back, z restarts from
                        // that cell's value, and a new line begins unless that cell is the last
                        // one.
                        if (z > terrainprofile[i]) {
                            i--;
                            z = terrainprofile[i];
                            dz_per_cell *= -1;
                            if (i != terrainprofile.Length - 1) {
                                runlines.Add(new runlineinfo(z));
                            }
                        }
                    }
                    // Each visited cell's terrain is added to the current line's runlineinfo.
                    // Cells visited twice because of a step back are added twice.
                    runlines.Last().addz(terrainprofile[i]);
                }


                return runlines;
            }
            /// <summary>
            /// Returns a copy and leaves the caller's array untouched. The threshold passed in is
            /// sonarz plus two steps, not sonarz alone.
            /// </summary>
            static double[] removeSonarUnderTerrain(double[] terrainprofile, double sonarz) {
                double[] result = new double[terrainprofile.Length];
                for (int i = 0; i < result.Length; i++) {
                    double z = terrainprofile[i];
                    if (z < sonarz) {
                        z = int.MaxValue;
                    }
                    result[i] = z;
                }
                return result;
            }
        }
        /// <summary>
        /// A background job. It may replace status with fresh objects to report progress and should
        /// return null if it sees active turn false.
        /// </summary>
        interface ISomeTask {
            object run(ref Status status, ref bool active);
        }

        /// <summary>
        /// Progress from 0 to 1. A fresh instance is assigned on each update instead of changing
        /// frac in place.
        /// </summary>
        public class Status {
            public double frac;
            public Status() { }
            public Status(double frac) {
                this.frac = frac;
            }
        }
        /// <summary>
        /// The result of profilecalculator. Sample i lies at p0 + i * cellsize along the p0 to p1
        /// direction. All fields are null or 0 when there was nothing to profile.
        /// </summary>
        public class Profile {
            public double[] terrainprofile;
            public EVector2D p0, p1;
            public double cellsize;
            public List<EVector3D> _cellcenters;
            public Profile(EVector2D p0, EVector2D p1, double[] profile, double cellsize, List<EVector3D> cellcenters) {
                this.p0 = p0;
                this.p1 = p1;
                this.terrainprofile = profile;
                this.cellsize = cellsize;
                this._cellcenters = cellcenters;
            }
        }
        /// <summary>
        /// Shared with both IsleSets, so their pickers can exclude whatever is currently the outer
        /// boundary.
        /// </summary>
        private NMReference<ENMSelectable> boundary = new NMReference<ENMSelectable>();
        IsleSet ignoreareas;
        IsleSet islandareas;
        public OptimalParallelRunlines() {
            ignoreareas = new IsleSet("Ignore", boundary);
            islandareas = new IsleSet("Islands", boundary);
        }
        /// <summary>
        /// Replaces the lists held by the IsleSets. The next tick picks up the change through the
        /// boundary hash.
        /// </summary>
        public void setBoundaries(ENMSelectable outer, List<ENMSelectable> islands, List<ENMSelectable> ignore) {
            boundary.Target = outer;
            islandareas.v = islands;
            ignoreareas.v = ignore;
        }
        double angle = 3;
        double swathangle = 90;
        double sonarz;
        /// <summary>
        /// Pairs a running job with the last published result. data keeps the previous result until
        /// the new job finishes, so drawing never sees a gap.
        /// </summary>
        class DelayedData {
            public Executor job;
            public object data;
            /// <summary>
            /// Bumped on each publish. The runlines dirty check watches it, so a new profile always
            /// triggers new runlines even if the values are equal.
            /// </summary>
            public int rev;
            /// <summary>
            /// Stops any job still running before starting the next, so a late result from an older
            /// job is never copied into data.
            /// </summary>
            internal void run(ISomeTask t) {
                if (job != null) {
                    job.stop();
                }
                job = new Executor();
                job.run(t);
            }
            /// <summary>
            /// Called from the tick. It publishes the result, drops the job and redraws all views.
            /// </summary>
            internal void onTimer() {
                if (job != null) {
                    if (job.result != null) {
                        this.data = job.result;
                        job = null;
                        rev++;
                        GlobalSingleton.updateAllViews();
                    }
                }
            }
        }
        DelayedData profile = new DelayedData();
        DelayedData runlines = new DelayedData();
        /// <summary>
        /// Needs a profile with both end points. Runlines, profile and cell drawings are shown only
        /// once runlines exist, each under its own toggle. The transparent swath pass is queued on
        /// every call that gets past the missing-profile check.
        /// </summary>
        public void DrawGL(GLParameters glp) {
            Profile p = profile.data as Profile;
            if (p == null) {
                return;
            }

            EVector3D p0 = null, p1 = null;
            if (p.p0 != null) {
                // sonarz is scaled by 100 for drawing, the same factor applied when it is passed
                // to runlinecalculator.
                p0 = new EVector3D(p.p0, sonarz * 100);
            }
            if (p.p1 != null) {
                p1 = new EVector3D(p.p1, sonarz * 100);
            }
            if (p0 != null && p1 != null) {
                eGl.PushAttributes(eGl.AttributeMask.EnableBit);

                Runlines rl = runlines.data as Runlines;
                if (rl != null) {
                    if (drawRunlines) {
                        Painter.doDrawRunlines(glp, rl, swathangle, speed, beams_per_ping, pings_per_sec);
                    }
                    if (drawProfile) {
                        Painter.doDrawProfile(glp, p, p0, p1, swathangle);
                    }
                    if (drawCells) {
                        Painter.doDrawTerrainCells(glp, p);
                    }
                }

                eGl.PopAttributes();
            }
            glp.transparentDraw.Add(DrawTransparentGL);
        }

        /// <summary>
        /// Runs in the transparent pass queued by DrawGL. doDrawSwaths itself returns when either
        /// result is missing.
        /// </summary>
        public void DrawTransparentGL(GLParameters glp) {
            Profile p = profile.data as Profile;
            Runlines rl = runlines.data as Runlines;

            if (drawSwaths) {
                Painter.doDrawSwaths(glp, p, rl, sonarz, swathangle);
            }
        }
        class Painter {
            /// <summary>
            /// Draws the profile as a yellow strip with a white sphere at each sample, on a
            /// vertical plane across the survey direction. The plane is moved sideways so it passes
            /// under the camera target.
            /// </summary>
            public static void doDrawProfile(GLParameters glp, Profile r, EVector3D p0, EVector3D p1, double swathangle) {
                EVector3D cam = glp.Camera.TargetENZ_cm;
                EVector3D axis = (p1 - p0).normalize();
                EVector3D sideaxis = axis.hat();

                double[] terrainprofile = r.terrainprofile;
                List<EVector3D> pts = new List<EVector3D>();
                // The camera target's offset from p0 along the side axis, measured at p0's z. It
                // moves the drawn profile into view as the camera pans along track.
                double along = sideaxis.dot(new EVector3D(cam.x, cam.y, p0.z) - p0);
                EVector3D midpoint = p0 + sideaxis * along;
                for (int i = 0; i < terrainprofile.Length; i++) {
                    EVector3D p = midpoint + axis * (i * r.cellsize);
                    p.z = terrainprofile[i];
                    pts.Add(p);
                }

                glp.DrawLineStripList(pts, Color.Yellow, 3);


                eGl.glColor((byte)(255), (byte)(255), (byte)(255));
                foreach (var x in pts) {
                    glp.DrawSphereManip(x, 1);
                }
            }

            /// <summary>
            /// Draws every binned cell centre as a white point.
            /// </summary>
            public static void doDrawTerrainCells(GLParameters glp, Profile r) {
                var cam = glp.Camera.TargetENZ_cm;
                eGl.glColor(System.Drawing.Color.White);
                var cellcenters = r._cellcenters;
                if (cellcenters != null) {
                    int[] v = new int[cellcenters.Count * 3];
                    int c = 0;
                    for (int i = 0; i < cellcenters.Count; i++) {
                        // Vertices are sent relative to the camera target and truncated to ints,
                        // keeping the numbers small for the int vertex array.
                        v[c++] = (int)(cellcenters[i].x - cam.x);
                        v[c++] = (int)(cellcenters[i].y - cam.y);
                        v[c++] = (int)(cellcenters[i].z - cam.z);
                    }
                    eGl.DrawVertexArray(v);
                }
            }
            /// <summary>
            /// Draws each clipped runline as a red line at sonar depth.
            /// </summary>
            public static void doDrawRunlines(GLParameters glp, Runlines rr, double swathangle, double speed_mps, double beams_per_ping, double pings_per_sec) {
                for (int i = 0; i < rr.runlines.Count; i++) {
                    Runline r = rr.runlines[i];
                    glp.DrawLine(r.A, r.B, System.Drawing.Color.Red, 1);
                }
            }

            /// <summary>
            /// Draws two translucent blue quads per runline, one on each side. Each reaches out by
            /// that line's wL or wR across track and rises by width * md, giving the same
            /// swath-edge slope the placement walk used.
            /// </summary>
            public static void doDrawSwaths(GLParameters glp, Profile r, Runlines rr, double sonarz, double swathangle) {
                if (r == null) {
                    return;
                }
                if (rr == null) {
                    return;
                }
                EVector3D p0 = null, p1 = null;
                if (r.p0 != null) {
                    p0 = new EVector3D(r.p0, sonarz * 100);
                }
                if (r.p1 != null) {
                    p1 = new EVector3D(r.p1, sonarz * 100);
                }
                if (p0 == null || p1 == null) {
                    return;
                }


                eGl.PushAttributes(eGl.AttributeMask.EnableBit);

                EVector3D cam = glp.Camera.TargetENZ_cm;
                EVector3D axis = (p1 - p0).normalize();
                EVector3D ax = new EVector3D(0, 0, 1);

                // For example, a 90° swath gives md = 1, so a side 10 wide rises 10. A 60° swath
                // gives md = tan 60° ≈ 1.73.
                double md = Math.Tan((90 - swathangle * .5) * Math.PI / 180.0);
                for (int i = 0; i < rr.runlines.Count; i++) {
                    Runline q = rr.runlines[i];

                    EVector3D a = q.A;
                    EVector3D b = q.B;


                    eGl.glColor(0, 0, 255, 100);
                    double wL = rr.runlines[i].wL;
                    // The left quad's far edge is the runline shifted back along the profile axis
                    // by wL.
                    EVector3D p00 = a - axis * wL + ax * (wL * md);
                    EVector3D p11 = b - axis * wL + ax * (wL * md);

                    eGl.BeginQuads();
                    eGl.glVertex(p00 - cam);
                    eGl.glVertex(a - cam);
                    eGl.glVertex(b - cam);
                    eGl.glVertex(p11 - cam);
                    eGl.End();

                    wL = rr.runlines[i].wR;
                    // The right quad reuses wL to hold wR and shifts forward along the axis.
                    EVector3D p01 = a + axis * wL + ax * (wL * md);
                    EVector3D p10 = b + axis * wL + ax * (wL * md);

                    eGl.BeginQuads();
                    eGl.glVertex(p01 - cam);
                    eGl.glVertex(a - cam);
                    eGl.glVertex(b - cam);
                    eGl.glVertex(p10 - cam);
                    eGl.End();

                }
                eGl.PopAttributes();
            }

        }
        /// <summary>
        /// The sliders and checks write straight into the fields read by onTick and the draw
        /// methods, so the next tick sees edits through its dirty checks.
        /// </summary>
        public void ExposeGui(Handler v) {
            v.addBoundary2("Boundary", boundary);
            ignoreareas.ExposeGui(v);
            islandareas.ExposeGui(v);

            v.Separator("ffdd");
            v.Slider("Survey heading", ref angle, 0, 360, false, true, "°", 7, 1);
            v.Slider("Swath angle", ref swathangle, 5, 170, false, true, "°", 7, 1);
            v.DoubleWithXYUnit("Sonar z", ref sonarz);
            v.Check("Extend to edge", ref extendToEdge, false, true);
            
            v.Separator("rere");
            v.SliderWithSpeedUnit("Speed", ref speed, 0.1, 3, 1, true, 7);
            v.Double("Turning time", ref turntime_min, "min", 1);


            // Two rows of three labels. Each callback is called with the column index 0 to 2.
            v.KRow("aa")
                .label(headerlabel)
                .label(headerlabel)
                .label(headerlabel)
                ;
            v.KRow("bb")
                .label(valuelabel)
                .label(valuelabel)
                .label(valuelabel)
                ;

            v.Separator("efgg");
            v.Check("Swaths", ref drawSwaths, false, true);
            v.Check("Runlines", ref drawRunlines, false, true);

            v.Separator("jnkk");
            // The export button is enabled only once runlines have been published.
            v.KRow("fgb")
                .button("Make Runlines", cc1, null, -1, runlines.data != null)
                ;

            // Redraws when any control changed so the view follows the settings at once.
            if (v.varsChanged()) {
                GlobalSingleton.updateAllViews();
            }
        }

        bool extendToEdge = true;
        private void densitylabel(LabelSettings m, int index) {
            if (index == 0) {
                m.text = "Points per DTM cell";
            }
            m.status = LabelSettings.eStatus.Normal;
        }
        int beams_per_ping = 256;
        double pings_per_sec = 10;
        private void densityvaluelabel(LabelSettings m, int index) {
            Runlines r = runlines.data as Runlines;
            if (r != null) {
                double mind = 100_000;
                foreach (var l in r.runlines) {
                    DensityCalculator.Result res =  DensityCalculator.calculateDensity(swathangle, l.info.zmax * .01, speed, beams_per_ping, pings_per_sec);
                    if (res.beams_per_m2 < mind) {
                        mind = res.beams_per_m2;
                    }
                }
                double density = cellsize_m * cellsize_m * mind;
                m.text = Alvetro.Common.MGeometry.Geometry.formatSignificantDigits(density, 3);
            } else {
                m.text = "NA";
            }
        }
        private void cpaint(Graphics g, ERectangle r) {
            int left = (int)r.Left;
            int top = (int)r.Top;
            int right = (int)r.Right;
            int bottom = (int)r.Bottom;
            g.FillRectangle(Brushes.DarkRed, left, top, right - left, bottom - top);
            g.DrawLine(Pens.Red, left, top, right, bottom);
            g.DrawString(DateTime.Now.ToStringZZ(), AlvetroFonts.getFont("Roboto", 14, false), Brushes.Yellow, left, top);
        }

        /// <summary>
        /// Writes one record per clipped runline to Lines.rln in the export path, then loads the
        /// file through the drag-and-drop handler.
        /// </summary>
        private void cc1(string obj) {
            Runlines r = runlines.data as Runlines;

            string path = System.IO.Path.Combine(GlobalSingleton.DataModel.ExportPath, "Lines.rln");
            var writer = new System.IO.StreamWriter(path);
            for (int i = 0; i < r.runlines.Count; i++) {
                var pair = r.runlines[i];


                // Coordinates are scaled by 0.01 and printed with two decimals in invariant
                // culture. For example, x = 123456 is written as 1234.56.
                double length = pair.a.Distance(pair.b) * .01;
                string px0 = (pair.a.x * .01).ToString("F2", CultureInfo.InvariantCulture);
                string py0 = (pair.a.y * .01).ToString("F2", CultureInfo.InvariantCulture);
                string px1 = (pair.b.x * .01).ToString("F2", CultureInfo.InvariantCulture);
                string py1 = (pair.b.y * .01).ToString("F2", CultureInfo.InvariantCulture);
                string lengthmeters = (0.001 * length).ToString("F3", CultureInfo.InvariantCulture);


                writer.WriteLine("\"Line " + (i + 1).ToString("00") + "\"");
                writer.WriteLine(px0 + " " + py0 + " " + 0.ToString());
                writer.WriteLine(px1 + " " + py1 + " " + lengthmeters);
            }
            writer.Close();
            GlobalSingleton.DataModel.OnDragDrop(path, false);
        }
        private void headerlabel(LabelSettings m, int index) {
            if (index == 0) m.text = "Lines";
            if (index == 1) m.text = "Length";
            if (index == 2) m.text = "Time";
            m.status = LabelSettings.eStatus.Normal;
        }

        double speed = 1;
        double turntime_min = 1;
        /// <summary>
        /// Column 0 shows the piece count, column 1 the summed length scaled by 0.01, and column 2
        /// the estimated time.
        /// </summary>
        private void valuelabel(LabelSettings s, int index) {
            Runlines rr = runlines.data as Runlines;
            if (rr != null) {
                int numlines = rr.runlines.Count;
                double totaldist = 0;
                foreach (Runline l in rr.runlines) {
                    totaldist += l.a.Distance(l.b) * .01;
                }
                // Sailing time plus one turn between consecutive pieces. For example, 2 pieces
                // totalling 1000 at speed 1 with 1-minute turns give 1000 + 60 = 1060 seconds.
                double seconds = totaldist / speed;
                seconds += (numlines - 1) * turntime_min * 60;

                TimeSpan ts = new TimeSpan(0, 0, (int)seconds);
                if (index == 0) {
                    s.text = numlines.ToString();
                }
                if (index == 1) {
                    s.text = Alvetro.Utils.EUtil.Format(totaldist, GlobalUnitScheme.GetXYUnitShortName(), GlobalUnitScheme.GetXYUnitScale(), 0);
                }
                if (index == 2) {
                    s.text = Alvetro.Utils.EUtil.formatTimeSpan(ts);
                }
            } else {
                s.text = "NA";
            }
        }

        bool drawCells;
        bool drawProfile;
        bool drawRunlines = true;
        bool drawSwaths = true;
        double cellsize_m = 0.1;

        EPolygon2D polygonOuter;
        EPolygon2D polygonIgnore;
        EPolygon2D polygonClip;

        /// <summary>
        /// Runs the pipeline in order: polygons, heading, profile job, runlines job, then polling.
        /// Each stage has its own dirty check keyed on the inputs it depends on, so only the
        /// affected jobs restart.
        /// </summary>
        public void onTick() {
            DBSurvey sur = GlobalSingleton.DataModel.getDbSurvey(null);
            ENMSelectable b = boundary.Target;
            var surface = sur?.m_currentGeometryMode.GetMapFilename();
            // bhash0 changes only when a different boundary object is chosen. bhash also changes
            // when the boundary, islands or ignore areas are edited.
            int bhash0 = getBoundaryInstanceHash(boundary.Target);
            int bhash = getBoundaryHash(b);

            // Rebuilds the three polygons from the current boundary, islands and ignore areas.
            if (DirtyCheck.begin(this, "boundary")   
                .add(bhash)
                .isDirty()) {
                polygonOuter = getPolygonOuter();
                polygonIgnore = getPolygonIgnore();
                polygonClip = getPolygonClip();
            }
            // Only a new boundary object resets the heading, to the longest edge's heading. This
            // replaces any value set with the slider.
            if (DirtyCheck.begin(this, "survey_direction")   
                .add(bhash0)
                .isDirty()) {
                angle = calculateBestAngle(polygonOuter);
            }
            // A new profile is needed when the survey, surface, area or heading changes.
            if (DirtyCheck.begin(this, "profile")
                .add(getSurveyHash(sur, surface))
                .add(bhash)
                .add(angle)
                .isDirty()) {
                // The profile is taken over the boundary minus islands and ignore areas, while the
                // lines are clipped to the boundary minus islands only.
                this.profile.run(new profilecalculator(polygonIgnore, sur?.tree?.db, angle, surface));
            }
            // Keyed on profile.rev, not on the profile object, so each publish reruns the line
            // placement.
            if (DirtyCheck.begin(this, "runlines")
                .add(extendToEdge)
                .add(profile.rev)
                .add(swathangle)
                .add(sonarz)
                .isDirty()) {
                // sonarz is scaled by 100 to match the scale used for drawing.
                runlines.run(new runlinecalculator(profile.data as Profile, polygonClip, swathangle, sonarz * 100d, extendToEdge));
            }


            // Polling both slots after the dirty checks lets a finished profile publish and bump
            // rev. The runlines check then sees it on the next tick.
            profile.onTimer();
            runlines.onTimer();
        }
        EPolygon2D getPolygonOuter() {
            ENMSelectable b = boundary.Target;
            if (b == null) {
                return null;
            }
            // Merges the boundary's polylines into one polygon with a 0.01 tolerance.
            return b.getPolylineCollectionBoundary(.01);
        }
        /// <summary>
        /// Returns the heading of the polygon's longest edge; on a tie the first edge wins. It
        /// returns 0 without a polygon.
        /// </summary>
        double calculateBestAngle(EPolygon2D poly) {
            if (poly == null) {
                return 0;
            }
            double maxlen = 0;
            double maxang = 0;
            foreach (var l in poly.lines) {
                double m = l.A.Distance(l.B);
                if (m > maxlen) {
                    maxlen = m;
                    maxang = (l.B - l.A).heading_deg();
                }
            }
            return maxang;
        }
        /// <summary>
        /// Hashes only the object's GUID, so geometry edits do not change it.
        /// </summary>
        private int getBoundaryInstanceHash(ENMSelectable boundary) {
            if (boundary == null) {
                return 0;
            }
            return boundary.GUID.GetHashCode();
        }
        /// <summary>
        /// Combines the outer outline with both isle sets. Any edit to these shapes reruns the
        /// polygon and profile stages.
        /// </summary>
        private int getBoundaryHash(ENMSelectable boundary) {
            if (boundary == null) {
                return 0;
            }
            Alvetro.Common.MGeometry.Hash sb = new Alvetro.Common.MGeometry.Hash();
            sb.add(boundary.getPolylineCollectionHash());
            sb.add(ignoreareas.getHash());
            sb.add(islandareas.getHash());
            return sb.val;
        }
        /// <summary>
        /// Keyed on the survey's GUID and the surface file name.
        /// </summary>
        private int getSurveyHash(DBSurvey sur, string surface) {
            if (sur == null) {
                return 0;
            }
            Alvetro.Common.MGeometry.Hash sb = new Alvetro.Common.MGeometry.Hash();
            sb.add(sur.GUID.GetHashCode());
            sb.add(surface);
            return sb.val;
        }

        /// <summary>
        /// One clipped runline piece. lineindex ties pieces cut from the same line, and info holds
        /// the runlineinfo gathered for it during placement.
        /// </summary>
        class Runline {
            public runlineinfo info;
            public EVector2D a;
            public EVector2D b;
            public double sonarz;
            public int lineindex;
            public double wL, wR;

            /// <summary>
            /// A and B lift the 2D ends to the scaled sonar z for drawing.
            /// </summary>
            public EVector3D A {
                get {
                    return new EVector3D(a, sonarz);
                }
            }
            public EVector3D B {
                get {
                    return new EVector3D(b, sonarz);
                }
            }
            public Runline(int lineindex, EVector2D a, EVector2D b, double sonarz, runlineinfo info, double wL, double wR) {
                this.lineindex = lineindex;
                this.a = a;
                this.b = b;
                this.sonarz = sonarz;
                this.info = info;
                this.wL = wL;
                this.wR = wR;
            }
        }
        /// <summary>
        /// Wraps the list so DelayedData can hold it as a plain object.
        /// </summary>
        class Runlines {
            public List<Runline> runlines;
            public Runlines(List<Runline> lines) {
                runlines = lines;
            }
        }
        /// <summary>
        /// The form's close callback calls onCancel, undoing both registrations.
        /// </summary>
        public void Show() {
            GlobalSingleton.DataModel.addDrawObject(this);
            GlobalSingleton.DataModel.addTimerTarget(this);

            AutoForm autoform = new AutoForm(this, "Optimal Runlines", 300, false);
            autoform.Show(GlobalSingleton.MF, false, host => {
                onCancel();
            });
        }

        private void onCancel() {
            GlobalSingleton.DataModel.removeTimerTarget(this);
            GlobalSingleton.DataModel.removeDrawObject(this);
        }

        /// <summary>
        /// Test-only panel that toggles the host's drawing and extend flags directly by reference.
        /// </summary>
        class DebugInfo : FloatingTool {
            OptimalParallelRunlines host;
            public DebugInfo(OptimalParallelRunlines host) {
                this.host = host;
            }
            public override void DrawGL(GLParameters glp) { }
            public override void ExposeGui(Handler v) {
                v.Check("Extend", ref host.extendToEdge, false, true);
                v.Separator("ff");
                v.Check("Cells", ref host.drawCells, false, true);
                v.Check("Profile", ref host.drawProfile, false, true);
                v.Check("Runlines", ref host.drawRunlines, false, true);
            }

            public override ENMSelectable getOwner() {
                return null;
            }

            public override void onTimer() { }
        }
        /// <summary>
        /// Subtracts every island and then every ignore area from the outer loops. This is the area
        /// the terrain profile is taken over.
        /// </summary>
        private EPolygon2D getPolygonIgnore() {
            List<List<EVector3D>> ppp = boundary.Target?.getPolylineCollectionBoundaryLoops(.01);
            if (ppp == null) {
                return null;
            }
            foreach (var island in islandareas.v) {
                var pp = island.getPolylineCollectionBoundaryLoops(.01);
                ppp = Alvetro.Utils.LocalGeometry.polygonDifference(ppp, pp);
            }
            foreach (var ignore in ignoreareas.v) {
                var pp = ignore.getPolylineCollectionBoundaryLoops(.01);
                ppp = Alvetro.Utils.LocalGeometry.polygonDifference(ppp, pp);
            }
            return new EPolygon2D(ppp);
        }
        /// <summary>
        /// Subtracts only the islands. Ignore areas still get runlines but are left out of the
        /// profile.
        /// </summary>
        private EPolygon2D getPolygonClip() {
            List<List<EVector3D>> ppp = boundary.Target?.getPolylineCollectionBoundaryLoops(.01);
            if (ppp == null) {
                return null;
            }
            foreach (var island in islandareas.v) {
                var pp = island.getPolylineCollectionBoundaryLoops(.01);
                ppp = Alvetro.Utils.LocalGeometry.polygonDifference(ppp, pp);
            }
            return new EPolygon2D(ppp);
        }

        /// <summary>
        /// Creates a tool preloaded with selectables whose model name is "boundary", "island" or
        /// "ignore", matched without regard to case.
        /// </summary>
        public static void s_onMakeRunlines() {
            OptimalParallelRunlines o = new OptimalParallelRunlines();

            var areas = GlobalSingleton.DataModel.getSelectables<ENMSelectable>();
            // Only the first selectable named boundary is used; islands and ignore areas take
            // every match.
            ENMSelectable outerBoundary = areas.FirstOrDefault(k => k.EModel.Name.ToLower() == "boundary");
            List<ENMSelectable> islands = areas.Where(k => k.EModel.Name.ToLower() == "island").ToList();
            List<ENMSelectable> ignore = areas.Where(k => k.EModel.Name.ToLower() == "ignore").ToList();
            o.setBoundaries(outerBoundary, islands, ignore);
            o.Show();
            // The debug panel is added only in test versions.
            if (DataModel.IsTestVersion()) {
                AutoForm af = new AutoForm(new DebugInfo(o), "DEBUG", 300, false);
                af.Show(GlobalSingleton.MF, false, null);
            }
        }

        /// <summary>
        /// A named list of boundary objects with a picker button. Its hash feeds the boundary dirty
        /// check.
        /// </summary>
        class IsleSet {
            string name;
            /// <summary>
            /// The same reference the host edits, so the picker always excludes the current outer
            /// boundary.
            /// </summary>
            NMReference<ENMSelectable> outerbounds;
            public List<ENMSelectable> v = new List<ENMSelectable>();
            public IsleSet(string name, NMReference<ENMSelectable> outerbounds) {
                this.name = name;
                this.outerbounds = outerbounds;
            }
            public void ExposeGui(Handler v) {
                v.StringButtonsReadOnly(name, new[] { "..." }, getLabel, onSelect);
            }
            /// <summary>
            /// Combines the polyline hashes of all members in list order.
            /// </summary>
            public int getHash() {
                Alvetro.Common.MGeometry.Hash hash = new Alvetro.Common.MGeometry.Hash();
                foreach (ENMSelectable s in v) {
                    hash.add(s.getPolylineCollectionHash());
                }
                return hash.val;
            }
            /// <summary>
            /// Shows "&lt;NONE&gt;" when empty, otherwise the member count.
            /// </summary>
            String getLabel() {
                if (v.Count == 0) {
                    return "<NONE>";
                } else {
                    return v.Count.ToString();
                }
            }
            /// <summary>
            /// A null result from the picker means it was cancelled and keeps the current list;
            /// otherwise the whole list is replaced.
            /// </summary>
            private void onSelect(int obj) {
                List<ENMSelectable> m = GlobalSingleton.DataModel.getSelectablesFromUser<ENMSelectable>(name, isUsableBoundary, isCurrent, null, "Boundary", getcols);
                if (m == null) {
                    return;
                }
                v = m;
            }
            bool isCurrent(ENMSelectable k) {
                return v.Contains(k);
            }
            /// <summary>
            /// Accepts only childless boundary selectables that are not cleaned regions and not the
            /// current outer boundary.
            /// </summary>
            bool isUsableBoundary(SelroNor.ESelectable o) {
                if (o.m_Children.Count == 0) {
                    if (o is NMCleanedRegion) {
                        return false;
                    }
                    if (o == outerbounds.Target) {
                        return false;
                    }
                    return ((ENMSelectable)o).isBoundary();
                }
                return false;
            }
            private string getcols(SelroNor.ESelectable arg) {
                return arg.GetLabel();
            }

        }
    }
}
