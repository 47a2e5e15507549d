/*
 * Pushes rejection flags of edited points to a HIPS database through the HIPS_IO writer, which is
 * opened in the constructor and released by close.
 */
using Alvetro.Common.BasicStructure;
using HIPS_IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    class CarisWriter : ExternalWriter
    {
        HipsIO.IHipsWriter writer;

        public CarisWriter(string dbpath)
        {
            if (dbpath.StartsWith("hips://"))
                dbpath = dbpath.Substring(7);
            writer = HipsIO.createWriter(dbpath);
        }

        public override bool updatePoints(List<DatabaseRecord> pts)
        {
            // Each record's IsRejected becomes the HIPS deleted flag for its scan and beam pair.
            // The whole batch goes to updateBeams in one call.
            List<HipsIO.UpdatePoint> hipsPts = new List<HipsIO.UpdatePoint>(pts.Count);

            foreach (DatabaseRecord pt in pts)
            {
                var hipsPt = new HipsIO.UpdatePoint();
                hipsPt.deleted = pt.IsRejected;
                hipsPt.scanID = pt.scanIndex;
                hipsPt.beamID = pt.beamIndex;
                hipsPts.Add(hipsPt);
            }

            return writer.updateBeams(hipsPts);
        }

        public override void close()
        {
            writer.close();
        }

        public string findPath(string dbpath, List<string> targetDatabases)
        {
            return null;
        }
    }
}
