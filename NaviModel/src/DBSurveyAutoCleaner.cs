/*
 * Removes depth spikes from survey records tile by tile. run queues every map entry at the
 * database's createLevels level and starts two workers. Each worker takes entries one at a time,
 * loads that tile's points into a fresh stddevCleaner and collects what it flags, while run polls
 * the queue to report progress. The cleaner fits a plane to the tile again and again and marks
 * points too far from it as deleted, unless a dense cluster backs them up. After the user
 * confirms, one commit job writes all collected points back and the tree is reset.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    public class DBSurveyAutoCleaner
    {
        /// <summary>
        /// Base for per-tile cleaners: points holds the input, and modifyedPoints receives the
        /// records whose deleted flag clean set, for the caller to collect.
        /// </summary>
        public abstract class DBSurveyCleaner
        {
            protected List<DatabaseRecord> points = new List<DatabaseRecord>();

            public List<DatabaseRecord> modifyedPoints = new List<DatabaseRecord>();

            public abstract void clean();

            public virtual void addPoints(IEnumerable<DatabaseRecord> points)
            {
                foreach (DatabaseRecord point in points)
                {
                    addPoint(point);
                }
            }

            public virtual void addPoint(DatabaseRecord point)
            {
                // Records already deleted are never taken in, so clean sees only live points and
                // its minimum-count check counts only those.
                if (!point.deleted)
                {
                    lock (points)
                    {
                        points.Add(point);
                    }
                }
            }

            /// <summary>
            /// Clears input and results together under the same lock that addPoint uses.
            /// </summary>
            public virtual void reset()
            {
                lock (points)
                {
                    points.Clear();
                    modifyedPoints.Clear();
                }
            }

            /// <summary>
            /// Empty hook; subclasses register their editable fields by name with dgc.
            /// </summary>
            public virtual void GetDynamicGrid(dynamicGridContent dgc)
            {
            }
        }

        public class stddevCleaner : DBSurveyCleaner
        {
            /// <summary>
            /// Each cleaner's constructor copies these values, so a cleaner keeps the settings as
            /// they were when it was made.
            /// </summary>
            public class stddevCleanerSettings
            {
                public double stddevFactor = 5.0;

                public double specialThreshold_cm = 50.0;

                public int neighbors = 10;

                public int neighborDistance = 20;
            }

            /// <summary>
            /// Orders by E, then N, in integer cm; clean relies on this E order to end the neighbor
            /// scan early.
            /// </summary>
            private class DataIOPointENSorter : IComparer<DatabaseRecord>
            {
                public int Compare(DatabaseRecord x, DatabaseRecord y)
                {
                    int result = x.E_cm_asInteger.CompareTo(y.E_cm_asInteger);
                    if (result == 0)
                    {
                        result = x.N_cm_asInteger.CompareTo(y.N_cm_asInteger);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Va and Vb are the plane's in-plane directions (1, 0, slope in E) and (0, 1, slope in
            /// N). Pc holds the first live point's E and N and, after a fit, the fitted depth
            /// there.
            /// </summary>
            private EVector3D Va;

            private EVector3D Vb;

            private EVector3D Pc;

            private EMatrix3D mat = new EMatrix3D();

            private EVector3D R = new EVector3D();

            public double stddevFactor = 5.0;

            public double specialThreshold_cm = 50.0;

            public int neighbors = 10;

            private int neighborDistanceSQ = 20 * 20;

            private int _neighborDistance = 20;

            public stddevCleaner(stddevCleanerSettings set)
            {
                stddevFactor = set.stddevFactor;
                specialThreshold_cm = set.specialThreshold_cm;
                neighbors = set.neighbors;
                neighborDistance = set.neighborDistance;
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                base.GetDynamicGrid(dgc);
                dgc.add("stdDev Factor", "stddevFactor").setDescription("Points more than this times the standard deviation\nfrom the plane may be marked as spines.");
                dgc.add("Threshold", "specialThreshold_cm").setDescription("Points below this (in cm) is only marked as a spike\nif it is not part of a larger cluster");
                dgc.add("Neighbors", "neighbors").setDescription("Number of beams needed to form a cluster");
                dgc.add("cluster size", "neighborDistance").setDescription("Maximum distance to cluster neighbors");
            }

            /// <summary>
            /// Depth of the fitted plane at (e, n). Example: slope 0.1 in E, slope 0 in N and Pc
            /// (0, 0, 500) give 503 at e = 30, n = 0.
            /// </summary>
            private double planeZ(double e, double n)
            {
                return (e - Pc.x) * Va.z + (n - Pc.y) * Vb.z + Pc.z;
            }

            /// <summary>
            /// Setting this also keeps neighborDistanceSQ equal to the square of the distance.
            /// </summary>
            public int neighborDistance
            {
                get
                {
                    return _neighborDistance;
                }
                set
                {
                    _neighborDistance = value;
                    neighborDistanceSQ = value * value;
                }
            }

            /// <summary>
            /// A box test, not a squared distance: true when E, N and depth each differ by at most
            /// maxDist, inclusive. With maxDist 20, differences of 20, -5 and 0 pass, while 21
            /// fails. A point always passes against itself.
            /// </summary>
            private bool sqDistLess(DatabaseRecord pt, DatabaseRecord p, int maxDist)
            {
                int diff = pt.E_cm_asInteger - p.E_cm_asInteger;
                if (diff > maxDist)
                {
                    return false;
                }
                if (diff < -maxDist)
                {
                    return false;
                }
                diff = pt.N_cm_asInteger - p.N_cm_asInteger;
                if (diff > maxDist)
                {
                    return false;
                }
                if (diff < -maxDist)
                {
                    return false;
                }
                diff = pt.Depth_cm_asInteger - p.Depth_cm_asInteger;
                if (diff > maxDist)
                {
                    return false;
                }
                if (diff < -maxDist)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Tiles with fewer than 10 live points are left untouched. Each pass refits the plane
            /// to the points still live and deletes outliers, and passes repeat until one deletes
            /// nothing, so the plane tightens as spikes go.
            /// </summary>
            public override void clean()
            {
                bool changed = true;
                if (points.Count < 10)
                {
                    return;
                }
                lock (points)
                {
                    points.Sort(new DataIOPointENSorter());
                }
                while (changed)
                {
                    // Resets the fit state so doCalc picks a fresh reference point and sums from
                    // zero.
                    Pc = null;
                    mat = new EMatrix3D();
                    R = new EVector3D();
                    doCalc();
                    // No plane can be fitted (for example, every point on one line), so the tile
                    // is left as it is from here on.
                    if (mat is null)
                    {
                        return;
                    }
                    // The limit is stddevFactor times the RMS residual, divided by the full count
                    // including points deleted in earlier passes. Example: 10 points with squared
                    // residuals summing to 40 cm² give an RMS of 2 cm, and a factor of 5 gives 10
                    // cm.
                    double limit = 0.0;
                    lock (points)
                    {
                        foreach (DatabaseRecord point in points)
                        {
                            if (!point.deleted)
                            {
                                double residual = (double)point.Depth_cm_asInteger - planeZ(point.E_cm_asInteger, point.N_cm_asInteger);
                                limit += residual * residual;
                            }
                        }
                    }
                    limit /= (double)points.Count;
                    limit = Math.Sqrt(limit);
                    limit *= stddevFactor;
                    changed = false;
                    lock (points)
                    {
                        foreach (DatabaseRecord point2 in points)
                        {
                            if (point2.deleted)
                            {
                                continue;
                            }
                            double deviation = (double)point2.Depth_cm_asInteger - planeZ(point2.E_cm_asInteger, point2.N_cm_asInteger);
                            if (deviation < 0.0)
                            {
                                deviation = 0.0 - deviation;
                            }
                            // Outliers at or beyond specialThreshold_cm are deleted outright;
                            // smaller ones survive if more than neighbors records lie in the box
                            // around them.
                            if (deviation > limit)
                            {
                                if (deviation < specialThreshold_cm)
                                {
                                    int neighborCount = 0;
                                    int minE = point2.E_cm_asInteger - _neighborDistance;
                                    int maxE = point2.E_cm_asInteger + _neighborDistance;
                                    // Skips entries with E below minE and stops at the first past
                                    // maxE, which works only because the list is sorted by E.
                                    // Every entry in the box counts, including the point itself
                                    // and earlier-deleted ones, and counting stops once it exceeds
                                    // neighbors.
                                    foreach (DatabaseRecord point3 in points)
                                    {
                                        if (point3.E_cm_asInteger < minE)
                                        {
                                            continue;
                                        }
                                        if (point3.E_cm_asInteger > maxE)
                                        {
                                            break;
                                        }
                                        if (sqDistLess(point3, point2, _neighborDistance))
                                        {
                                            neighborCount++;
                                        }
                                        if (neighborCount > neighbors)
                                        {
                                            break;
                                        }
                                    }
                                    if (neighborCount > neighbors)
                                    {
                                        continue;
                                    }
                                }
                                point2.deleted = true;
                            }
                            // Only points deleted in this pass reach here, since earlier ones were
                            // skipped above; any deletion forces another pass.
                            if (point2.deleted)
                            {
                                modifyedPoints.Add(point2);
                                changed = true;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Weighted least-squares fit of depth = c + a·(E−Pc.x) + b·(N−Pc.y). Each row is
            /// scaled by 1/depth, so errors count relative to depth, and the target depth/depth is
            /// 1. mat gathers the upper triangle of the 3×3 normal matrix and R the right-hand
            /// side.
            /// </summary>
            private void doCalc()
            {
                lock (points)
                {
                    foreach (DatabaseRecord point in points)
                    {
                        if (point.deleted)
                        {
                            continue;
                        }
                        if (Pc is null)
                        {
                            Pc = new EVector3D(point.E_cm_asInteger, point.N_cm_asInteger, point.Depth_cm_asInteger);
                        }
                        double depth = point.Depth_cm_asInteger;
                        double weight = 1.0 / depth;
                        double dx = ((double)point.E_cm_asInteger - Pc.x) / depth;
                        double dy = ((double)point.N_cm_asInteger - Pc.y) / depth;
                        mat[0, 0] += weight * weight;
                        mat[0, 1] += weight * dx;
                        mat[0, 2] += weight * dy;
                        mat[1, 1] += dx * dx;
                        mat[1, 2] += dx * dy;
                        mat[2, 2] += dy * dy;
                        R.x += weight * depth / depth;
                        R.y += dx * depth / depth;
                        R.z += dy * depth / depth;
                    }
                }
                // Mirrors the upper triangle to complete the symmetric matrix before inverting.
                mat[1, 0] = mat[0, 1];
                mat[2, 0] = mat[0, 2];
                mat[2, 1] = mat[1, 2];
                mat = mat.Inverse();
                // When the matrix cannot be inverted, mat is null and Va, Vb and Pc.z are left as
                // they were; clean then stops.
                if (!(mat is null))
                {
                    // The solution is (c, a, b): c becomes the plane's depth at Pc, and a and b
                    // become the slopes.
                    EVector3D eVector3D = mat * R;
                    Va = new EVector3D(1.0, 0.0, eVector3D.y);
                    Vb = new EVector3D(0.0, 1.0, eVector3D.z);
                    Pc.z = eVector3D.x;
                }
            }
        }

        /// <summary>
        /// Count of queued jobs still running; run polls it, and the jobs decrement it under
        /// lock(this).
        /// </summary>
        public int runners;

        public DBTree tree;

        public List<DatabaseRecord> cleanPoints = new List<DatabaseRecord>();

        /// <summary>
        /// Queue of map entries to clean. mapInfo[0] and mapInfo[1] go to iteratePointsInTile and
        /// mapInfo[2] is compared with createLevels. Workers share it under its own lock.
        /// </summary>
        public List<int[]> recreateMaps = new List<int[]>();

        /// <summary>
        /// Set by run on each poll and echoed by the workers' progress callbacks.
        /// </summary>
        public double progress;

        public stddevCleaner.stddevCleanerSettings settings = new stddevCleaner.stddevCleanerSettings();

        public DBSurveyAutoCleaner(DBTree tree)
        {
            this.tree = tree;
        }

        /// <summary>
        /// Blocks until both workers finish, polling every 100 ms, then asks before writing
        /// anything.
        /// </summary>
        public void run(object obj, progressCallback cb)
        {
            foreach (int[] mapInfo in tree.db.getAllMaps(tree.m_currentGeometryMap.getMapFileID(tree.db)))
            {
                if (mapInfo[2] == tree.db.m_mapInfo.createLevels)
                {
                    recreateMaps.Add(mapInfo);
                }
            }
            double totalvalues = recreateMaps.Count;
            runners = 2;
            GlobalSingleton.CmdManager.Add("Recreate worker", cleanerRun);
            GlobalSingleton.CmdManager.Add("Recreate worker", cleanerRun);
            while (runners > 0)
            {
                System.Threading.Thread.Sleep(100);
                double fraction;
                lock (recreateMaps)
                {
                    // Progress counts entries taken from the queue, not finished ones: 8 entries
                    // with 3 left give 5/8 = 0.625.
                    fraction = totalvalues - (double)recreateMaps.Count;
                }
                fraction /= totalvalues;
                progress = fraction;
                cb.Invoke(fraction, "Cleaning");
            }
            // Nothing is written back unless the user answers Yes.
            if (EMessageBox.Show("Delete " + cleanPoints.Count + " points?", "delete?", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Reuses runners as the completion flag for the single commit job.
                runners = 1;
                GlobalSingleton.CmdManager.Add("Recreating maps", commit);
                while (runners > 0)
                {
                    System.Threading.Thread.Sleep(100);
                }
                tree.Reset(GlobalSingleton.glp, true);
            }
        }

        /// <summary>
        /// Writes all collected records through modifyPoints, then signals run by decrementing
        /// runners.
        /// </summary>
        private void commit(object state, progressCallback cb)
        {
            tree.db.modifyPoints(cleanPoints, null);
            lock (this)
            {
                runners--;
            }
        }

        private void cleanerRun(object state, progressCallback cb)
        {
            while (true)
            {
                // A new cleaner for each tile, so no points or results carry over between tiles.
                DBSurveyCleaner dBSurveyCleaner = new stddevCleaner(settings);
                cb.Invoke(progress, "Auto cleaning");
                int[] mapInfo;
                // Taking and removing the head under the lock keeps the two workers from getting
                // the same entry; an empty queue ends this worker.
                lock (recreateMaps)
                {
                    if (recreateMaps.Count == 0)
                    {
                        lock (this)
                        {
                            runners--;
                        }
                        break;
                    }
                    mapInfo = recreateMaps[0];
                    recreateMaps.RemoveAt(0);
                }
                IEnumerable<DatabaseRecord> tilePoints = tree.db.iteratePointsInTile(mapInfo[0], mapInfo[1]);
                dBSurveyCleaner.addPoints(tilePoints);
                dBSurveyCleaner.clean();
                // Both workers append here, hence the lock.
                lock (cleanPoints)
                {
                    cleanPoints.AddRange(dBSurveyCleaner.modifyedPoints);
                }
            }
        }
    }
}
