/*
 * Acts as both a point-database host and the database itself, generating a synthetic grid of
 * points instead of reading stored data. Three cell counts size the grid and are editable and
 * serialized. The bounding box reports them scaled by 100, and iteratePointsInBox divides query
 * bounds by 100 to map back to cells. Each generated point sits at a cell center and carries its
 * distance from the grid center as backscatter, which gives a consumer such as VoxelCubes a radial
 * pattern to render.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    public class FakeVoxelHost : ENMSelectable, IPointDB, IPointDBHost
    {
        /// <summary>
        /// Cell counts along x, y and z. Each default of 32 matches the default given in Serialize,
        /// so new and loaded objects agree.
        /// </summary>
        private int resx = 32;
        private int resy = 32;
        private int resz = 32;
        /// <summary>
        /// Creates an instance with the default 32 by 32 by 32 grid and registers it with the
        /// project.
        /// </summary>
        public static void s_onFakeVoxelHost()
        {
            new FakeVoxelHost().addToProject();
        }

        /// <summary>
        /// Adds a Size category with one integer entry per axis, labelled in m; the second argument
        /// of each call equals the name of the field it edits.
        /// </summary>
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Size");
            dgc.addInt("Size x", "resx", "m");
            dgc.addInt("Size y", "resy", "m");
            dgc.addInt("Size z", "resz", "m");
        }

        /// <summary>
        /// Reads or writes each cell count under its field name, falling back to 32 when a key is
        /// absent.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref resx, "resx", 32);
            ser.SerializeInt(ref resy, "resy", 32);
            ser.SerializeInt(ref resz, "resz", 32);
        }

        /// <summary>
        /// Spans from the origin to each cell count times 100, so the default 32 cells give a box
        /// from 0 to 3200 on every axis, the same scale that iteratePointsInBox divides out.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            var outp = new EBoundingBox();
            outp.Add(0, 0, 0);
            outp.Add(resx * 100, resy * 100, resz * 100);
            return outp;
        }

        /// <summary>
        /// Returns the object itself, so a host lookup such as the one in VoxelCubes.OnTimer gets
        /// this instance as its database.
        /// </summary>
        public IPointDB getPointDB()
        {
            return this;
        }

        public void BatchInsert(int fileID, List<List<DatabaseRecord>> points)
        {
            throw new NotImplementedException();
        }

        public void closeConnection()
        {
            throw new NotImplementedException();
        }

        public void deleteRawPoints(int fileID)
        {
            throw new NotImplementedException();
        }

        public void doOptimize(progressCallback cb)
        {
            throw new NotImplementedException();
        }

        public AttributesInfo GetAttributesInfo(int fileID)
        {
            throw new NotImplementedException();
        }

        public bool getEMax(int fileID, out double value)
        {
            throw new NotImplementedException();
        }

        public bool getEMin(int fileID, out double value)
        {
            throw new NotImplementedException();
        }

        public int getFileID(string fileName, bool create = true)
        {
            throw new NotImplementedException();
        }

        public string getFileName(int fileID)
        {
            throw new NotImplementedException();
        }

        public bool getNbPoints(int fileID, out int value)
        {
            throw new NotImplementedException();
        }

        public bool getNMax(int fileID, out double value)
        {
            throw new NotImplementedException();
        }

        public bool getNMin(int fileID, out double value)
        {
            throw new NotImplementedException();
        }

        public bool getZMax(int fileID, out double value)
        {
            throw new NotImplementedException();
        }

        public bool getZMin(int fileID, out double value)
        {
            throw new NotImplementedException();
        }

        public uint insert(int fileID, List<DatabaseRecord> points)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<List<DatabaseRecord>> iteratePoints(progressCallback cb)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<List<DatabaseRecord>> iteratePoints(int[] fileIDs, progressCallback cb)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Yields one batch with a record for every grid cell that lies wholly inside the query box
        /// and whose center lies inside the grid.
        /// </summary>
        public IEnumerable<List<DatabaseRecord>> iteratePointsInBox(EBoundingBox bb, progressCallback cb, bool includePointsOnMaxEdge = true)
        {
            // Grid extent in unscaled cell units. It rejects cells outside 0 to res and supplies
            // the center used for backscatter.
            var bb_range = new EBoundingBox();
            bb_range.Add(0, 0, 0);
            bb_range.Add(resx, resy, resz);

            var points_loc = new List<EVector3D>();
            var points_distance_m = new List<float>();
            // Ceiling on the minimum and floor on the maximum, with an exclusive loop bound, keep
            // only cells lying wholly inside the query box. For example, xmin 150 and xmax 1000
            // give x0 2 and x1 10, so x runs 2 through 9 with cell centers 2.5 through 9.5.
            var x0 = (int)Math.Ceiling(bb.xmin / 100);
            var x1 = (int)Math.Floor(bb.xmax / 100);
            var y0 = (int)Math.Ceiling(bb.ymin / 100);
            var y1 = (int)Math.Floor(bb.ymax / 100);
            var z0 = (int)Math.Ceiling(bb.zmin / 100);
            var z1 = (int)Math.Floor(bb.zmax / 100);
            for (var z = z0; z < z1; z++)
            {
                for (var y = y0; y < y1; y++)
                {
                    for (var x = x0; x < x1; x++)
                    {
                        var px = x + 0.5;
                        var py = y + 0.5;
                        var pz = z + 0.5;
                        // Cells from a query box reaching past the grid are dropped here. With the
                        // default 32 cells, a center at 32.5 fails and one at 31.5 passes.
                        if (bb_range.contains3D(px, py, pz))
                        {
                            points_loc.Add(new EVector3D(px, py, pz));
                            // Backscatter is the distance from the grid center. With 32 cells the
                            // center is at 16, 16, 16, so the cell centered at 0.5, 0.5, 0.5 gets
                            // about 26.85.
                            points_distance_m.Add((float)bb_range.Center.Distance(px, py, pz));
                        }
                    }
                }
            }

            var outp_il = new List<DatabaseRecord>();
            AttributesInfo ai = new AttributesInfo();
            // One attribute buffer sized to the point count is shared by every record, and each
            // record refers to its own index k.
            AttributesBuffer ab = new AttributesBuffer(points_loc.Count, ai);
            for (var k = 0; k < points_loc.Count; k++)
            {
                var l = points_loc[k];
                var r = new DatabaseRecord(l.x, l.y, l.z, ab, k);
                r.backscatter = points_distance_m[k];
                outp_il.Add(r);
            }
            // Everything goes out as one list, so a caller's foreach sees exactly one batch.
            yield return outp_il;
        }

        public IEnumerable<List<DatabaseRecord>> iteratePointsInPolygon(EPolygon2D polygon, progressCallback cb)
        {
            throw new NotImplementedException();
        }

        public List<DatabaseRecord> loadblob(int blobid)
        {
            throw new NotImplementedException();
        }

        public void removeBeamFiles(progressCallback cb, int[] fileIDs)
        {
            throw new NotImplementedException();
        }

        public void SetAttributesInfo(int fileID, AttributesInfo attributesInfo)
        {
            throw new NotImplementedException();
        }

        public void setEMax(int fileID, double value)
        {
            throw new NotImplementedException();
        }

        public void setEMin(int fileID, double value)
        {
            throw new NotImplementedException();
        }

        public void setNMax(int fileID, double value)
        {
            throw new NotImplementedException();
        }

        public void setNMin(int fileID, double value)
        {
            throw new NotImplementedException();
        }

        public void setZMax(int fileID, double value)
        {
            throw new NotImplementedException();
        }

        public void setZMin(int fileID, double value)
        {
            throw new NotImplementedException();
        }

        public void update(List<DatabaseRecord> points)
        {
            throw new NotImplementedException();
        }
    }
}
