/*
 * Sends rejection flags of edited points to a Starfix store through a writer opened in the
 * constructor. It keeps the base close, which does nothing.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.GeneralObject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    class StarfixWriter : ExternalWriter
    {
        Starfix.IStarfixWriter writer;

        public StarfixWriter(string path)
        {

            if(path.StartsWith("starfix://"))
                path = path.Substring(10);
            writer = Starfix.createWriter(path);
        }

        public override bool updatePoints(List<DatabaseRecord> pts)
        {
            // Like the HIPS writer, it maps IsRejected to deleted by scan and beam and sends the
            // list in one updateBeams call, whose result is returned.
            var updatePts = new List<Starfix.UpdatePoint>(pts.Count);

            foreach (DatabaseRecord pt in pts)
            {
                var scanIndex = pt.scanIndex;
                var beamIndex = pt.beamIndex;

                var updatePt = new Starfix.UpdatePoint();
                updatePt.deleted = pt.IsRejected;
                updatePt.scanID = scanIndex;
                updatePt.beamID = beamIndex;
                updatePts.Add(updatePt);
            }

            return writer.updateBeams(updatePts);
        }
    }
}
