/*
 * Checks that a NaviScan package is read back from its bytes, as a header followed by as many
 * values as the header's point count says. It also checks that bytes shorter than that count, or
 * shorter than the header itself, are refused with ArgumentException.
 */
using System;
using System.Linq;
using NaviScanCommunication;
using Xunit;
using static NaviScanCommunication.NaviScanPackages;

namespace Tests.NaviScanMapping
{
    /// <summary>
    /// NaviScan TCP packages read back from their bytes, as the online connection reads them.
    /// </summary>
    public class NSOnlineReaderTests
    {
        [Fact]
        public void HeaderWithPointsIsReadBack()
        {
            var header = new CommonInstrumentData
            {
                sensorType = (byte)NSSensorType.NSMagnetometerSensor, sensorSeq = 3, numpoints = 2,
                abs_time = new TIMEVAL { tv_sec = 1700000000, tv_usec = 250000 }, crp_easting = 512000.5
            };
            // The header bytes are followed by exactly two floats, which matches numpoints = 2.
            byte[] bytes = header.Serialize().Concat(BitConverter.GetBytes(1.5f)).Concat(BitConverter.GetBytes(-2f)).ToArray();

            // The selector takes the element count from the parsed header, and
            // BitConverter.ToSingle turns each 4-byte slice into one value.
            var read = bytes.ReadDataPackage<CommonInstrumentData, float>(h => h.numpoints, BitConverter.ToSingle);

            Assert.Equal(512000.5, read.Item1.crp_easting);
            Assert.Equal(new[] { 1.5f, -2f }, read.Item2);
        }

        [Fact]
        public void PackageShorterThanItsCountOrHeaderIsRejected()
        {
            var header = new CommonInstrumentData { numpoints = 3 };
            byte[] bytes = header.Serialize().Concat(BitConverter.GetBytes(1f)).ToArray();

            // The header promises 3 floats, but only one follows it.
            Assert.Throws<ArgumentException>(() => bytes.ReadDataPackage<CommonInstrumentData, float>(h => h.numpoints, BitConverter.ToSingle));
            // Four bytes are fewer than the serialised header needs, so the untyped overload has
            // to throw before it reads any points.
            Assert.Throws<ArgumentException>(() => NSOnlineReader.ReadDataPackage(new byte[4], typeof(CommonInstrumentData)));
        }
    }
}
