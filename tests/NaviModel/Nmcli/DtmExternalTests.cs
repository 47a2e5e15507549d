using System;
using System.IO;
using Xunit;

namespace Tests.Nmcli
{
    /// <summary>
    /// The commands that hand the createdtm database to what is not here: S-CAN (scanscore), the EC-3D licence
    /// feature (ec3d) and NaviEdit's block server (writeback). Each runs to that point and reports it.
    /// </summary>
    [Collection("NmcliDtm")]
    public class DtmExternalTests
    {
        [Fact]
        public void Scanscore_StopsWhereSCanIsMissing()
        {
            var dir = DtmJob.NewDir();
            var msg = DtmJob.Error("scanscore", dir, "<ScanScore><Input dbfile=\"" + DtmJob.Db + "\" threshold=\"50\" TempFolder=\"" + Path.Combine(dir, "tmp") + "\" DeletePatchFile=\"yes\"/></ScanScore>");
            Assert.Equal("S-CAN not installed", msg);
        }

        // EC-3D is a licensed feature: with no dongle the command stops at its licence check.
        [Fact]
        public void Ec3d_StopsAtItsLicenceFeature()
        {
            var dir = DtmJob.NewDir();
            var msg = DtmJob.Error("ec3d", dir, "<EC3D><Input dbfile=\"" + DtmJob.Db + "\" method=\"NearestNeighbour\" threshold_min=\"0\" threshold_max=\"0.5\"/></EC3D>");
            Assert.Contains("No dongle", msg);
        }

        [Fact]
        public void Writeback_FindsNoBlocksInAFileBuiltDatabase()
        {
            var dir = DtmJob.NewDir();
            var msg = DtmJob.Error("writeback", dir, "<WriteBack><Input path=\"" + DtmJob.Db + "\"/></WriteBack>");
            Assert.Equal("No blocks in db to write back.", msg);
        }
    }
}
