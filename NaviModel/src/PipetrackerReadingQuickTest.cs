/*
 * Round-trips a one-record container through PtFormat. It saves the record to a temporary .pt
 * file, loads it back, and returns true only when the JSON forms of the original and reloaded
 * containers match, so any field lost or altered makes it false.
 */
using static Alvetro.GeneralObject.GPipe;
using Alvetro.Utils;
using NaviModel;
using System;

namespace NaviModel
{
    public class PipetrackerReadingQuickTest
    {
        public static bool save_load()
        {
            PipContainer original = new PipContainer();
            original.m_vPoints.Add(new Alvetro.Common.MGeometry.EVector3D());
            original.m_vKp.Add(5);
            original.m_vQuality.Add(6);
            original.m_vTime.Add(new DateTime(2023, 12, 31, 23, 59, 59, 999));
            original.m_vSource.Add(new PtSource("ppp", "nnn"));
            original.m_vMeta.Add(new MetaRecord());

            var filename = Alvetro.Utils.QuickTest.getTempFilename("pipetracker_534", ".pt");

            PtFormat.saveAsPt(original, filename);

            var readat = PtFormat.loadPt(filename);

            var j1 = Alvetro.Utils.EUtil.object2json(original);
            var j2 = Alvetro.Utils.EUtil.object2json(readat);

            return (j1 == j2);

        }
    }
}
