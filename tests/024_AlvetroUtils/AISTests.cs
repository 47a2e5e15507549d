using Alvetro.Utils.AIS;
using Xunit;

namespace Tests.AlvetroUtils
{
    public class AISTests
    {
        [Fact]
        public void PositionReportIsDecoded()
        {
            // The position report example of the public AIVDM description (gpsd).
            AISReport r = AISParser.Parse("!AIVDM,1,1,,B,177KQJ5000G?tO`K>RA1wUbN0TKH,0*5C");
            Assert.Equal(1u, r.MessageID);
            Assert.Equal(477553000, r.MMSI);
            Assert.Equal(NavigationalStatus.Moored, r.Parameters[AISParameter.NavigationalStatus]);
            Assert.Equal(-122.3458, (double)r.Parameters[AISParameter.Longitude], 4);
            Assert.Equal(47.5828, (double)r.Parameters[AISParameter.Latitude], 4);
        }

        [Fact]
        public void FragmentsAreJoinedAndShortSentencesRefused()
        {
            Assert.Null(AISParser.Parse(""));
            Assert.Null(AISParser.Parse("!AIVDM,1,1"));
            // A position report split in two fragments: the first gives nothing, the second the report.
            Assert.Null(AISParser.Parse("!AIVDM,2,1,7,B,177KQJ5000G?tO`K,0*00"));
            AISReport r = AISParser.Parse("!AIVDM,2,2,7,B,>RA1wUbN0TKH,0*00");
            Assert.Equal(477553000, r.MMSI);
        }
    }
}
