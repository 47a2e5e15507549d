/*
 * Writes the points of one file in the point database to a text file through a PointWriter.
 * Execute first skips the whole file when its bounding box does not touch the optional boundary.
 * It then goes through the points in batches and skips each point by its accepted or rejected
 * state and by whether it lies inside the boundary. The writer is created only when the first
 * point passes, and progress is reported after every batch.
 */
using System;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Utils;

namespace NaviModel
{
    public class ExportPointsCommand : Command
    {
        /// <summary>
        /// Public fields are set by the caller before Execute; boundary_m is in metres, while the
        /// database stores centimetres.
        /// </summary>
        public NaviModelBaseDB model_db;

        public int fileID;
        public string filename;
        public uint count;
        public uint totalbeams;
        public EPolygon2D boundary_m;

        public bool exportRejected;
        public bool exportGood = true;

        /// <summary>
        /// If set in advance, this writer is used instead of one created from filename, and Execute
        /// closes it at the end.
        /// </summary>
        public PointWriter pointWriter;
        public Action<EVector3D, bool> writer;
        private readonly UnitScheme us;
        /// <summary>
        /// Factor applied to Z before the unit conversion in PointWriter.
        /// </summary>
        public double scalez = 1;
        /// <summary>
        /// Number of decimal digits as a format pattern: "00" gives two places.
        /// </summary>
        public string decimalPlaces = "00";

        public ExportPointsCommand(UnitScheme us) : base("Export Points")
        {
            this.us = us;
        }

        public override void Execute()
        {
            var valid = true;

            if (this.boundary_m != null)
            {
                var bb = this.model_db.getBoundingBox(this.fileID);
                if (bb != null)
                {
                    // The bounding box is in centimetres and is scaled to metres to compare it
                    // with boundary_m; a null box skips this check and exports.
                    bb.Scale(0.01);
                    valid = boundary_m.Touch(bb);
                }
            }

            if (valid)
            {
                foreach (var list in this.model_db.pointDB.iteratePoints(new []{this.fileID}, null))
                {
                    foreach (var p in list)
                    {
                        // A point is skipped if it is rejected and rejected points are excluded,
                        // if it is accepted and good points are excluded, or if it lies outside
                        // the boundary. Its integer centimetre coordinates are scaled to metres
                        // for the test.
                        if(!exportRejected && p.IsRejected ||
                           !exportGood && p.IsAccepted ||
                           boundary_m != null && !boundary_m.Contains(p.E_cm_asInteger * 0.01, p.N_cm_asInteger * 0.01)) continue;
                        
                        // Creating the writer here means no output file is made when no point
                        // passes the filters.
                        if (pointWriter == null)
                        {
                            pointWriter = new PointWriter(filename, us, decimalPlaces);
                            // When the file could not be opened, writing of the current batch
                            // stops.
                            if (!pointWriter.Valid) break;
                        }

                        pointWriter.WriteLine(new EVector3D(p.X, p.Y, p.Z * scalez), p.IsRejected);
                    }

                    // Adds the whole batch, skipped points included, so progress measures points
                    // scanned; totalbeams of 0 turns off reporting and avoids division by zero.
                    this.count += (uint) list.Count;
                    if(this.totalbeams > 0) this.OnProgressChanged((double) this.count / this.totalbeams, "");

                }
            }

            // The writer may still be null if no point passed, hence the null-conditional call.
            this.pointWriter?.Close();
        }
    }
}
