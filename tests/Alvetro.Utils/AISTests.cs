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

        [Fact]
        public void AddressedChannelManagementReadsBothDestinations()
        {
            // Type 22, addressed: destination 1 at bits 69-98, five spare bits, destination 2 at bits 104-133.
            string bits = Bits(22, 6) + Bits(0, 2) + Bits(2053999, 30) + Bits(0, 2) + Bits(2087, 12) + Bits(2088, 12) + Bits(0, 4) + Bits(0, 1)
                + Bits(244000001, 30) + Bits(0, 5) + Bits(211000002, 30) + Bits(0, 5) + Bits(1, 1) + Bits(0, 1) + Bits(0, 1) + Bits(4, 3) + Bits(0, 23);
            AISReport r = AISParser.Parse("!AIVDM,1,1,,A," + Payload(bits) + ",0*00");
            Assert.Equal(22u, r.MessageID);
            Assert.Equal(Addressed.Addressed, r.Parameters[AISParameter.Addressed]);
            Assert.Equal(244000001u, r.Parameters[AISParameter.DestinationMMSI1]);
            Assert.Equal(211000002u, r.Parameters[AISParameter.DestinationMMSI2]);
        }

        private static string Bits(long value, int length) => System.Convert.ToString(value, 2).PadLeft(length, '0');

        /// <summary>The six-bit armoured payload of the bits, padded with zeros to whole characters.</summary>
        private static string Payload(string bits)
        {
            bits = bits.PadRight((bits.Length + 5) / 6 * 6, '0');
            string payload = "";
            for (int i = 0; i < bits.Length; i += 6)
            {
                int v = System.Convert.ToInt32(bits.Substring(i, 6), 2);
                payload += (char)(v < 40 ? v + 48 : v + 56);
            }
            return payload;
        }

        [Fact]
        public void DeepDraughtIsReadAsUnsignedTenths()
        {
            // A static and voyage report (type 5) whose 8-bit draught field holds 150, i.e. 15.0 m.
            string bits = Bits(5, 6) + Bits(0, 2) + Bits(477553000, 30) + Bits(0, 256) + Bits(150, 8) + Bits(0, 121);
            AISReport r = AISParser.Parse("!AIVDM,1,1,,A," + Payload(bits) + ",2*00");
            Assert.Equal(5u, r.MessageID);
            Assert.Equal(15.0, (double)r.Parameters[AISParameter.Draught], 1);
        }
    }
}
