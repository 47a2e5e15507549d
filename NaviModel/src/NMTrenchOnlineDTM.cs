/*
 * Queues terrain edits from callers and applies them one at a time to a survey's live DTM from a
 * loop registered with the global command manager. dredgePolygon, buildCone and dumpMaterial each
 * wrap their input in a DtmEdit and enqueue it under a lock on the shared queue. tmpRun dequeues
 * one edit at a time and asks it for new points and points to delete. It passes both lists to the
 * survey's live DTM builder and records the edit in a 100-slot ring buffer that drawEditHistory
 * renders. The TinEdit subclasses supply a triangulated surface and a dig or build mode, and share
 * one merge routine. That routine samples the surface on the database cell grid and compares it
 * with the existing terrain. Where the surface lies beyond the terrain in the mode's direction, it
 * creates new points and marks the older points in those cells as deleted. The loop ends when the
 * survey is cleared or no longer sits under the global data model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System.Threading;
using CaltaTec;

namespace NaviModel
{
    public class NMTrenchOnlineDTM
    {
        /// <summary>
        /// Ring buffer holding the most recently applied edits; once 100 have been added, each new
        /// edit overwrites the oldest.
        /// </summary>
        private class EditHistory
        {
            /// <summary>
            /// Fixed capacity of 100; slots that have never been written stay null, and DrawGL
            /// skips them.
            /// </summary>
            private DtmEdit[] polygonHistory = new DtmEdit[100];
            /// <summary>
            /// Index of the next slot to write rather than a true count: it wraps back to 0 after
            /// reaching 100.
            /// </summary>
            private int historyCount;
            internal void addEdit(DtmEdit edit)
            {
                // Writes first and then advances. For example, after the 100th edit the index
                // wraps to 0, so the 101st edit replaces the first.
                polygonHistory[historyCount++] = edit;
                if (historyCount == polygonHistory.Length)
                {
                    historyCount = 0;
                }
            }

            /// <summary>
            /// Draws up to num entries, walking backwards from the newest. The walk wraps from slot
            /// 0 to slot 99, so a num above 100 revisits entries.
            /// </summary>
            internal void DrawGL(GLParameters glp, int num)
            {
                int i = historyCount;
                for (int l = 0; l < num; l++)
                {
                    // Decrements before reading because historyCount points at the next free slot,
                    // not at the newest entry.
                    i--;
                    if (i < 0)
                    {
                        i = polygonHistory.Length - 1;
                    }
                    var k = polygonHistory[i];
                    // Slots are null until the buffer has filled once.
                    if(k != null)
                        k.DrawGL(glp);
                }

            }
        }

        /// <summary>
        /// Written only by tmpRun after an edit has been applied; drawEditHistory reads it for
        /// rendering.
        /// </summary>
        EditHistory editHistory = new EditHistory();

        /// <summary>
        /// Pending edits, shared between the public enqueue methods and tmpRun; every access takes
        /// lock(edits).
        /// </summary>
        Queue<DtmEdit> edits = new Queue<DtmEdit>();

        /// <summary>
        /// Ensures UpdateDelay_ms on the live DTM builder is set once, when the first edit is
        /// processed.
        /// </summary>
        private bool _updateChanged;

        /// <summary>
        /// Base edit. The default edit reports null point lists and the default merge method, and
        /// DrawGL draws nothing.
        /// </summary>
        public class DtmEdit
        {
            public virtual void DrawGL(GLParameters glp)
            {
            }
            /// <summary>
            /// Contract: fill newPoints with points to add for fileId, delPoints with existing
            /// points to remove, and editMethod with how the builder should merge the new points.
            /// </summary>
            public virtual void edit(DBSurvey ss, out List<DatabaseRecord> newPoints, out List<DatabaseRecord> delPoints,int fileId, out DatabaseRecordUtilities.EditPointMethod editMethod)
            {
                newPoints = null;
                delPoints = null;
                editMethod = default(DatabaseRecordUtilities.EditPointMethod);
            }
        }

        /// <summary>
        /// Set by the constructor and re-read by tmpRun on each pass; tmpRun sets it to null when
        /// its loop breaks.
        /// </summary>
        public DBSurvey survey;

        /// <summary>
        /// Returns the text after the last '/', or the whole string if there is none; for example
        /// "a/b/c" gives "c".
        /// </summary>
        private static string getSourceName(string n)
        {
            string[] parts = n.Split('/');
            return parts[parts.Length - 1];
        }

        /// <summary>
        /// Stores the survey and registers tmpRun under "TrenchDTM"; queued edits are applied only
        /// by tmpRun.
        /// </summary>
        public NMTrenchOnlineDTM(DBSurvey sur, string fn)
        {
            survey = sur;

            ECmdManager.GlobalManager.Add("TrenchDTM", tmpRun, null, true);
        }

        /// <summary>
        /// Draws the numHistory most recent applied edits, newest first.
        /// </summary>
        public void drawEditHistory(GLParameters glp,int numHistory)
        {
            editHistory?.DrawGL(glp, numHistory);
        }

        /// <summary>
        /// Input is in meters; PolygonEdit scales it to centimeters. Fewer than three points cannot
        /// enclose an area, so such input is dropped. The edit is only queued here and applied
        /// later by tmpRun.
        /// </summary>
        public void dredgePolygon(List<EVector3D> points)
        {
            if (points == null || points.Count < 3)
                return;
            DtmEdit pe = new PolygonEdit(points);
            lock (edits)
            {
                edits.Enqueue(pe);
            }
        }

        /// <summary>
        /// Build up a cone
        /// </summary>
        /// <param name="p0">Top of cone (in meters)</param>
        /// <param name="coneSideAngle_deg">Angle on the side of the cone.</param>
        public void buildCone(EVector3D p0, double coneSideAngle_deg)
        {
            // A null cone top is ignored, and nothing is queued.
            if (p0 == null)
            {
                return;
            }
            // Queued as a building edit and applied later by tmpRun.
            DtmEdit pe = new BuildConeEdit(p0, coneSideAngle_deg, 5.0);
            lock (edits)
            {
                edits.Enqueue(pe);
            }
        }

        /// <summary>
        /// Dump material in cone around one point
        /// </summary>
        /// <param name="p0">Cone top or mass centre. In meters</param>
        /// <param name="volume_m3">Build up compact volume in metres cubed</param>
        /// <param name="coneAngle_deg">Side angle of the cone</param>
        public void dumpMaterial(EVector3D p0,double volume_m3, double coneAngle_deg)
        {
            // The cone's final height is solved when tmpRun applies the edit, using the terrain as
            // it is at that time.
            DtmEdit pe = new DumpEdit(p0, volume_m3, coneAngle_deg);
            lock (edits)
            {
                edits.Enqueue(pe);
            }
        }




        /// <summary>
        /// Polling loop that runs until the survey is cleared or detached. Each pass applies at
        /// most one queued edit, or sleeps for 100 ms when the queue is empty.
        /// </summary>
        private void tmpRun(object param, progressCallback progress)
        {
            while (true)
            {
                // Takes a snapshot of the field so that the check and the edit below work on the
                // same survey object.
                var current = survey;
                if (current == null || !current.HasAncestor(GlobalSingleton.DataModel))
                    break;

                DtmEdit edit = null;
                // Only the dequeue happens inside the lock, so callers can keep enqueuing while
                // the slower edit runs outside it.
                lock (edits)
                {
                    if (edits.Count > 0)
                    {
                        edit = edits.Dequeue();
                    }
                }

                if(edit == null)
                {
                    // Idle wait between polls when no edit is queued.
                    Thread.Sleep(100);
                }
                else
                {
                    var sur = survey;
                    // Returns directly and skips the survey = null at the end of the method.
                    if (sur == null)
                        return;

                    var dzb = sur.GetLiveDTMBuilder();
                    if (!_updateChanged)
                    {
                        // The 500 ms builder delay is applied once, before the first edit.
                        dzb.UpdateDelay_ms = 500;
                        _updateChanged = true;
                    }

                    // The edit computes its point lists against the survey snapshot taken at the
                    // top of this pass.
                    edit.edit(current, out var newPoints, out var delPoints, dzb.FileId, out var editMethod);
                    // Deletions are queued before the new points are added.
                    dzb.EnqueuePointsToRemove(delPoints);
                    dzb.EnqueueNewPoints(newPoints, editMethod);
                    // Recorded only after its points have been handed to the builder, so the
                    // history shows edits that have been applied.
                    editHistory.addEdit(edit);
                }
            }

            survey = null;
        }

        /// <summary>
        /// Subclasses supply the surface through getTin and the dig or build direction through
        /// getManipMode; the merge and the drawing are shared here.
        /// </summary>
        public abstract class TinEdit : DtmEdit
        {
            /// <summary>
            /// Cached by edit for drawing; it stays null until edit has run, and DrawGL draws
            /// nothing while it is null.
            /// </summary>
            private Triangulator tin = null;

            public override void DrawGL(GLParameters glp)
            {
                if (tin == null)
                    return;
                // Vertices are drawn relative to the camera target, and each triangle gets its own
                // Begin/End pair.
                EVector3D cam = glp.Camera.TargetENZ_cm;
                foreach (Triangulator.tinTriangle tri in tin.GetTriangles())
                {
                    eGl.BeginTriangles();
                    foreach (Triangulator.tinPoint pt in tri.points)
                    {
                        eGl.glVertex(pt.sourcePoint - cam);
                    }
                    eGl.End();
                }
            }

            public abstract Triangulator getTin(DBSurvey ss);
            /// <summary>
            /// Fetches the surface, builds the point lists, and then picks the merge method:
            /// building uses RemoveAllDeeperInWater and digging uses RemoveAllHigherInWater.
            /// </summary>
            public override void edit(DBSurvey ss, out List<DatabaseRecord> newPoints, out List<DatabaseRecord> delPoints, int fileID, out DatabaseRecordUtilities.EditPointMethod editMethod )
            {
                tin = getTin(ss);
                calculateTinMergePointLists(tin, ss, out delPoints, out newPoints, fileID, getManipMode());


                if (getManipMode() == ManipMode.building)
                    editMethod = DatabaseRecordUtilities.EditPointMethod.RemoveAllDeeperInWater;
                else
                {                                                           //ManipMode.digging
                    editMethod = DatabaseRecordUtilities.EditPointMethod.RemoveAllHigherInWater;
                }
            }


            protected enum ManipMode
            {
                digging,
                building,
            }

            protected abstract ManipMode getManipMode();
            /// <summary>
            /// Samples the surface at the database cell size and keeps the samples that lie beyond
            /// the terrain in the mode's direction. It records their cells in a grid, then marks
            /// the existing records in those cells as deleted. Any early return leaves both lists
            /// empty, never null.
            /// </summary>
            private static void calculateTinMergePointLists(Triangulator tin, DBSurvey sur, out List<DatabaseRecord> delPoints, out List<DatabaseRecord> newPoints, int fileID, ManipMode mode)
            {
                delPoints = new List<DatabaseRecord>();
                newPoints = new List<DatabaseRecord>();
                var db = sur?.tree?.db;
                if (db == null)
                    return;
                int cs = db.cellSize;
                // Surface samples use centimeter coordinates, which is why records are later built
                // with a 0.01 scale.
                var points = tin.createGrid(cs);
                if (points.Count == 0)
                    return;

                // Copies the surface heights first, because the following GetDTMZ call leaves the
                // terrain height in each point's z. The loop below treats int.MinValue in z as
                // having no terrain height.
                var absz = points.Select(x => x.z).ToList();
                sur.GetDTMZ(points, 0);

                var bounds = tin.GetBoundingBox();
                // Snaps the box to the cell size so that cell indices computed from xxmin and
                // yymin line up with database cells.
                bounds.SnapBounding(cs);

                int xxmin = (int)bounds.xmin;
                int xxmax = (int)bounds.xmax;
                int yymin = (int)bounds.ymin;
                int yymax = (int)bounds.ymax;
                // w and h are spans in coordinate units. An empty span, or one above 2000, skips
                // the edit. For example, xmin 1000 and xmax 1500 give w = 500.
                int w = xxmax - xxmin;
                int h = yymax - yymin;
                if (w <= 0) return;
                if (h <= 0) return;
                if (w > 2000) return;
                if (h > 2000) return;

                // Marks the cells that received a new point; the deletion pass checks it.
                bool[] grid = new bool[w * h];

                newPoints = new List<DatabaseRecord>(points.Count);
                for (int index = 0; index < points.Count; index++)
                {
                    // Samples with no terrain height are skipped entirely.
                    if (points[index].z != int.MinValue)
                        if (mode == ManipMode.digging)
                        {
                            // Digging keeps samples whose surface z is greater than the terrain z.
                            // For example, with xxmin 1000 and cs 50, x = 1250 falls in cell 5.
                            if (absz[index] > points[index].z)
                            {
                                int xIndex = (int)(points[index].x - xxmin) / cs;
                                int yIndex = (int)(points[index].y - yymin) / cs;
                                if (xIndex >= 0 && xIndex < w && yIndex >= 0 && yIndex < h)
                                {
                                    int gi = xIndex + yIndex * w;
                                    grid[gi] = true;

                                    // The new record takes the surface height, not the terrain
                                    // height, is scaled by 0.01, and is tagged with fileID as its
                                    // source.
                                    DatabaseRecord gdr = new DatabaseRecord(points[index].x * 0.01, points[index].y * 0.01, absz[index] * 0.01, new AttributesBuffer(1, db.pointDB.GetAttributesInfo(fileID)), 0);
                                    gdr.sourceID = fileID;
                                    newPoints.Add(gdr);
                                }
                            }
                        }
                        else if (mode == ManipMode.building)
                        {
                            // Building keeps the opposite case, where the surface z is below the
                            // terrain z; the cell indexing is the same as for digging.
                            if (absz[index] < points[index].z)
                            {
                                int xIndex = (int)(points[index].x - xxmin) / cs;
                                int yIndex = (int)(points[index].y - yymin) / cs;
                                if (xIndex >= 0 && xIndex < w && yIndex >= 0 && yIndex < h)
                                {
                                    int gi = xIndex + yIndex * w;
                                    grid[gi] = true;

                                    DatabaseRecord gdr = new DatabaseRecord(points[index].x * 0.01, points[index].y * 0.01, absz[index] * 0.01, new AttributesBuffer(1, db.pointDB.GetAttributesInfo(fileID)), 0);
                                    gdr.sourceID = fileID;
                                    newPoints.Add(gdr);
                                }
                            }
                        }
                }


                //RECORDS
                delPoints = new List<DatabaseRecord>();

                //go through all records within the bounding box of the surface and delete the live survey points within the edited grid cells
                foreach (List<DatabaseRecord> records in db.pointDB.iteratePointsInBox(bounds, null))
                {
                    // Each list is treated as coming from one source by checking only its first
                    // record, so points this edit file created earlier are never deleted here.
                    if (records.Count == 0) continue;
                    if (records[0].sourceID == fileID) continue;

                    foreach (DatabaseRecord record in records)
                    {
                        // Records already flagged are skipped, which keeps them out of delPoints a
                        // second time.
                        if (record.deleted == true) continue;
                        int xIndex = (record.E_cm_asInteger - xxmin) / cs;
                        int yIndex = (record.N_cm_asInteger - yymin) / cs;
                        if (xIndex >= 0 && xIndex < w && yIndex >= 0 && yIndex < h)
                        {
                            int gi = xIndex + yIndex * w;
                            if (grid[gi])
                            {
                                // The flag is set directly on the database record as well as being
                                // reported in delPoints.
                                record.deleted = true;
                                delPoints.Add(record);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Digging edit whose surface is triangulated once, in the constructor, from the polygon
        /// points scaled from meters to centimeters; every edit call returns that same surface.
        /// </summary>
        public class PolygonEdit : TinEdit
        {
            Triangulator tin;

            public PolygonEdit(List<EVector3D> points)
            {
                tin = new Triangulator(Geometry.scale(points, 100), null);
            }

            public override Triangulator getTin(DBSurvey ss)
            {
                return tin;
            }


            protected override ManipMode getManipMode()
            {
                return ManipMode.digging;
            }
        }

        /// <summary>
        /// Building edit whose cone surface is triangulated once, in the constructor, and reused on
        /// every edit call.
        /// </summary>
        public class BuildConeEdit : TinEdit
        {

            Triangulator tin;

            public BuildConeEdit(EVector3D top,double coneSideAngle_deg,double height)
            {
                // The top is scaled by 100 to centimeters, and the cone is triangulated with a
                // height of 500 in the scaled units.
                tin = Cone.TinFromSideAngleAndHeight(top * 100.0, coneSideAngle_deg, 500.0);

            }

            public override Triangulator getTin(DBSurvey ss)
            {
                return tin;
            }

            protected override ManipMode getManipMode()
            {
                return ManipMode.building;
            }
        }

        /// <summary>
        /// Building edit that lowers a cone until the material between it and the terrain matches
        /// the requested volume, then returns that cone as the surface.
        /// </summary>
        public class DumpEdit : TinEdit
        {

            EVector3D p;
            double volume_m3;
            double coneAngle_deg;

            public DumpEdit(EVector3D p, double volume_m3, double coneAngle_deg)
            {
                this.p = p;
                this.volume_m3 = volume_m3;
                this.coneAngle_deg = coneAngle_deg;
            }

            public override Triangulator getTin(DBSurvey ss)
            {
                // Multiplying by 1,000,000 (100³) converts the volume from cubic meters to cubic
                // centimeters before solving for the cone's radius and height.
                Cone.getRadiusAndHeightFromAngleAndVolume(coneAngle_deg, volume_m3 * 1000000, out var coneRadius, out var coneHeigth);


                // The cone is built with three times the solved height and radius, at the original
                // top.
                var cone = Cone.TinFromHeightAndRadius(p * 100.0, coneHeigth * 3.0, coneRadius * 3.0);
                var cs = ss.GetCellsize();
                var points = cone.createGrid(cs);

                //work out how much is overlapping the base surface within the cone

                var pointsConeBase = points.Select(x => new EVector3D(x)).ToList();
                // The copies receive interpolated terrain heights, while points keeps the cone
                // heights.
                ss.getdtmz_interpolated(pointsConeBase, "Average");


                // baseZ holds the cone heights and coneZ holds the terrain heights; VolumeFinder
                // receives them in that order and uses them as cone and terrain.
                double[] baseZ = points.Select(x => x.z).ToArray();
                double[] coneZ = pointsConeBase.Select(x => x.z).ToArray();

                var finder = new VolumeFinder(baseZ, coneZ, cs, (p.z * 100.0));


                //binary search for the absolute z of the cone top that corresponds to the volume

                minmaxd zminmax_tmp = new minmaxd();
                // The search range is taken from the lowest and highest terrain height inside the
                // cone grid.
                for (int i = 0; i < coneZ.Length; i++)
                {
                    zminmax_tmp.add(coneZ[i]);
                }
                double min = zminmax_tmp.min - coneHeigth;
                double max = zminmax_tmp.max - coneHeigth;

                // Holds the last midpoint tried, which becomes the cone's final top height.
                double mid = max;

                // Bisection: volume falls as the top rises, so too much volume moves the lower
                // bound up. Ten halvings shrink the range by a factor of 1024; for example, a
                // 100-unit range ends about 0.1 wide.
                for (int i = 0; i < 10; i++)
                {
                    mid = (min + max) * 0.5;
                    double tryV = finder.calculateVolume(mid);
                    if (tryV > volume_m3)
                    {
                        min = mid;
                    }
                    else
                    {
                        max = mid;
                    }
                }

                // Starts from the top height the cone was built at, so moveto shifts the surface
                // by mid minus that height. The cone is changed in place and then returned.
                var pos = new TinPositioner(cone, p.z * 100.0);
                pos.moveto(mid);
                return cone;
            }

            class VolumeFinder
            {

                double[] conez;
                double[] dtmz;
                double cellSize_cm;
                double z0;

                public VolumeFinder(double[] conez, double[] dtmz, double cellSize_cm, double z0)
                {
                    this.conez = conez;
                    this.dtmz = dtmz;
                    this.cellSize_cm = cellSize_cm;
                    this.z0 = z0;
                }

                /// <summary>
                /// Shifts the cone so that its top sits at absz and sums only the places where the
                /// terrain is above the cone. Multiplying by the cell area and dividing by
                /// 1,000,000 converts to cubic meters; for example, a 50 cm cell and a depth sum of
                /// 4000 give 50·50·4000/1e6 = 10.
                /// </summary>
                public double calculateVolume(double absz)
                {
                    double res = 0.0;
                    for (int i = 0; i < conez.Length; i++)
                    {
                        double dtmpos = dtmz[i];
                        double conepos = conez[i] + (absz - z0);
                        double depth = dtmpos - conepos;
                        if (!(depth < 0))
                            res += depth;
                    }
                    return cellSize_cm * cellSize_cm * res / 1000000.0;
                }
            }

            /// <summary>
            /// Keeps track of the surface's current top height so that each moveto applies only the
            /// difference; repeated calls therefore compose correctly.
            /// </summary>
            class TinPositioner
            {
                public Triangulator tin;
                public double currentz;
                public TinPositioner(Triangulator tin, double z0)
                {
                    this.tin = tin;
                    currentz = z0;
                }

                public void moveto(double absolute_z)
                {
                    tin.offset_z(absolute_z - currentz);
                    currentz = absolute_z;
                }
            }

            protected override ManipMode getManipMode()
            {
                return ManipMode.building;
            }
        }
    }
}
