/*
 * Finds uncovered areas of a point database by taking the union of fixed-radius circles around
 * every non-rejected point, tile by tile. Each tile becomes a TilePoly job, and the jobs run on a
 * small thread pool through joblist. The resulting outlines are then merged pairwise in rounds of
 * Merge jobs until one remains. The final rings are converted from centimetres to metres. A tile
 * whose every sub-cell holds a point takes a shortcut that unions only the border-cell circles and
 * drops the inner hole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.FindGaps2
{
    public class TileByTileGapFinder
    {
        public static List<List<EVector3D>> findGaps_TileByTile(NaviModelBaseDB db, int radius_cm, int numCirclePoints, EPolygon2D boundary, progressCallback cb)
        {
            var tiles = getTiles(db, boundary);
            // Tiles are ordered by row and then by column (see cc).
            tiles.Sort(cc);

            List<job> jobs = new List<job>();
            for (int i = 0; i < tiles.Count; i++)
            {
                var map = tiles[i];
                var j = new TilePoly(map, db, radius_cm, numCirclePoints, boundary);
                jobs.Add(j);
            }

            joblist jl = new joblist(jobs.Cast<job>());
            jl.run_parallel(cb);

            List<polyowner> polylist = jobs.Cast<polyowner>().ToList();

            // Each round halves the count, rounding up; 5 outlines go to 3, then 2, then 1. With
            // no tiles a round has no jobs, all 100 rounds pass without work and the result is
            // empty.
            for (int i = 0; i < 100; i++)
            {
                var cjobs = makeMergeJobs(polylist);
                joblist jl2 = new joblist(cjobs.Cast<job>());
                jl2.run_parallel(cb);
                polylist = cjobs;
                if (polylist.Count == 1)
                    break;
            }

            var po = new List<List<EVector3D>>();
            foreach (var c1 in polylist)
                po.AddRange(c1.poly);
            for (int i = 0; i < po.Count; i++)
            {
                po[i] = Geometry.scale(po[i], 0.01);
            }
            return po;
        }

        private static List<int[]> getTiles(NaviModelBaseDB db, EPolygon2D boundary)
        {
            if (boundary == null)
            {
                // With no boundary every map of "count.map" is used. Otherwise only maps inside
                // the boundary are used, both at level 32.
                var allmaps = db.getAllMaps(db.getFileID("count.map",false),32);
                return allmaps;
            }
            return db.getMapsInBoundary(boundary, 32);
        }
        class TilePoly : polyowner
        {
            public int state = 0;
            NaviModelBaseDB db;
            int[] map;
            int radius_cm;
            int numCirclePoints;
            EPolygon2D boundary;
            public TilePoly(int[] map, NaviModelBaseDB db, int radius_cm, int numCirclePoints, EPolygon2D boundary)
            {
                this.db = db;
                this.map = map;
                this.radius_cm = radius_cm;
                this.numCirclePoints = numCirclePoints;
                this.boundary = boundary;
            }

            public override void execute()
            {
                var tc0 = HiPerfTimer.GetTime_ms();
                var pts_cm = new List<EVector3D>();
                foreach (var p in db.iteratePointsInTile(map[0], map[1]))
                {
                    if (!p.IsRejected)
                    {
                        EVector3D p3 = p.ToEVector3D_cm();
                        if (boundary != null)
                        {
                            if (!boundary.Contains(p3))
                                continue;
                        }
                        pts_cm.Add(p3);
                    }
                }
                var tc1 = HiPerfTimer.GetTime_ms();
                var ts0 = HiPerfTimer.GetTime_ms();
                // The shortcut returns null when it doesn't apply, and the full union of all
                // points is built then.
                poly = tryspecial(pts_cm, db, map, radius_cm, numCirclePoints);
                var ts1 = HiPerfTimer.GetTime_ms();
                if (poly != null)
                    return;
                var t0 = HiPerfTimer.GetTime_ms();

                poly = ClipperBridge.createUnionOfCircles(pts_cm, radius_cm, numCirclePoints);
                var t1 = HiPerfTimer.GetTime_ms();
            }

            /// <summary>
            /// Splits the tile into square cells whose diagonal is at most the radius, so a circle
            /// around any point in a cell covers that whole cell. For ms = 3200 and r = 100, d1 ≈
            /// 70.7, giving 46 cells per side of about 69.6 cm.
            /// </summary>
            private List<List<EVector3D>> tryspecial(List<EVector3D> pts_cm, NaviModelBaseDB db, int[] map, int radius_cm, int numCirclePoints)
            {
                double ms = (int)db.mapSize_cm(32);
                int xs = (int)(map[0] * ms);
                int ys = (int)(map[1] * ms);
                var d1 = Math.Sqrt(radius_cm * radius_cm * 0.5);
                int subdiv1 = (int)Math.Ceiling(ms / d1);
                var d2 = ms / subdiv1;
                int[] q = new int[subdiv1 * subdiv1];
                foreach (var p in pts_cm)
                {
                    int qx = (int)((p.x - xs) / d2);
                    int qy = (int)((p.y - ys) / d2);
                    // Points slightly outside the tile are clamped into an edge cell after the
                    // assertion.
                    EUtil.Assert(0 <= qx && qx < subdiv1);
                    EUtil.Assert(0 <= qy && qy < subdiv1);
                    if (qx < 0) qx = 0;
                    if (qx >= subdiv1) qx = subdiv1 - 1;
                    if (qy < 0) qy = 0;
                    if (qy >= subdiv1) qy = subdiv1 - 1;
                    q[qx + qy * subdiv1] = q[qx + qy * subdiv1] + 1;
                }

                // One empty cell may hide a gap, so the full union is needed.
                foreach (var k in q)
                {
                    if (k == 0)
                        return null;
                }

                var pts2 = new List<EVector3D>();
                foreach (var p in pts_cm)
                {
                    int qx = (int)((p.x - xs) / d2);
                    int qy = (int)((p.y - ys) / d2);
                    // With every cell covered, only the border-cell circles shape the outline.
                    // Inner points are dropped to cut the union's cost.
                    if (qx == 0 || qx == subdiv1-1 || qy == 0 || qy == subdiv1-1)
                        pts2.Add(p);
                }
                var poly = ClipperBridge.createUnionOfCircles(pts2, radius_cm, numCirclePoints);
                // Two rings are expected: the outer outline with positive area and an inner hole
                // with negative area. The hole lies in covered interior, so it is removed. Any
                // other count falls back to the full union.
                EUtil.Assert(poly.Count == 2);
                if (poly.Count == 2)
                {
                    EUtil.Assert(Geometry.area(poly[0]) > 0);
                    EUtil.Assert(Geometry.area(poly[1]) < 0);
                }
                if (poly.Count != 2)
                    return null;
                poly.RemoveAt(1);
                return poly;
            }
        }

        interface job
        {
            void execute();
        }

        private abstract class polyowner : job
        {
            public List<List<EVector3D>> poly;

            public abstract void execute();
        }

        private class Merge : polyowner
        {
            List<List<List<EVector3D>>> polygons = new List<List<List<EVector3D>>>();
            public override void execute()
            {
                // Folds each input's rings into a running union that starts empty. A Merge with
                // one input still passes through polygonUnion.
                poly = new List<List<EVector3D>>();
                foreach (var p in polygons)
                {
                    poly = ClipperBridge.polygonUnion(p, poly);
                }
            }

            internal void add(List<List<EVector3D>> poly)
            {
                polygons.Add(poly);
            }
        }

        class joblist
        {
            int i;
            int numdone = 0;
            List<job> jobs;
            Exception error;

            public joblist(IEnumerable<job> v) { jobs = v.ToList(); }

            public job next()
            {
                lock (jobs)
                {
                    // Each call hands out the next unclaimed job under the lock, so each job runs
                    // once.
                    if (i == jobs.Count)
                        return null;
                    return jobs[i++];
                }
            }
            public void jobdone()
            {
                lock (jobs)
                {
                    numdone++;
                }
            }
            public double progress()
            {
                lock (jobs)
                {
                    if (jobs.Count == 0)
                        return 1;
                    return (1.0 * numdone) / jobs.Count;
                }
            }

            /// <summary>
            /// Starts 8 workers and polls progress every 50 ms, reporting it to cb, until every job
            /// has finished. Only then is the last stored error rethrown, wrapped.
            /// </summary>
            internal void run_parallel(progressCallback cb)
            {
                var numthreads = 8;
                for (int i = 0; i < numthreads; i++)
                {
                    Task.Run(() => thread());
                }
                while (true)
                {
                    var prog = progress();
                    if (cb != null)
                        cb(prog, null);
                    if (prog == 1)
                        break;
                    System.Threading.Thread.Sleep(50);
                }
                lock (jobs)
                {
                    if (error != null)
                        throw new AggregateException(error);
                }
            }

            private void thread()
            {
                while (true)
                {
                    var j = next();
                    if (j == null)
                        break;
                    try
                    {
                        j.execute();
                    }
                    catch (Exception e)
                    {
                        lock (jobs)
                        {
                            error = e;
                        }
                    }
                    finally
                    {
                        // Counts failed jobs as done too; otherwise progress would never reach 1
                        // and run_parallel would keep polling forever.
                        jobdone();
                    }
                }
            }
        }
        /// <summary>
        /// Pairs neighbours by index: inputs 0–4 become merges {0,1}, {2,3} and {4}.
        /// </summary>
        private static List<polyowner> makeMergeJobs(List<polyowner> q)
        {
            var m2 = new List<Merge>();

            for (int i = 0; i < q.Count; i++)
            {
                var z = i / 2;
                while (m2.Count <= z)
                {
                    m2.Add(new Merge());
                }
                m2[z].add(q[i].poly);
            }
            return m2.Cast<polyowner>().ToList();
        }
        /// <summary>
        /// Compares map[1] first and map[0] second, so tiles sort row by row.
        /// </summary>
        private static int cc(int[] x, int[] y)
        {
            var c = x[1].CompareTo(y[1]);
            if (c != 0)
                return c;
            return x[0].CompareTo(y[0]);
        }
    }
}
