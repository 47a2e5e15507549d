/*
 * Builds DatabaseRecord points on a shared AttributesBuffer and checks how they keep positions,
 * flags and attribute values. Records read attributes through their buffer index, and the buffer's
 * layout follows the AttributesInfo header, so the tests also check what happens when that header
 * grows after values are stored. Other tests cover the binary blob format, including a truncated
 * blob, attributes of integer types narrower than 32 bits, and coordinate-based unique IDs.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Xunit;

namespace Tests.BasicStructure
{
    public class DatabaseRecordTests
    {
        [Fact]
        public void BinarySerialization_RoundTripsPositionsFlagsAndAttributes()
        {
            var header = new AttributesInfo();
            header.GetOrCreateAttributeFloat(AttributesInfo.intensity);
            // One buffer with two slots serves both records; the last constructor argument of each
            // record picks its slot, 0 or 1.
            var buffer = new AttributesBuffer(2, header);
            var a = new DatabaseRecord(1.5, 2.5, -3.25, buffer, 0) { deleted = true };
            var b = new DatabaseRecord(4, 5, 6, buffer, 1);
            a.SetFloatValue(AttributesInfo.intensity, 17f);
            b.SetFloatValue(AttributesInfo.intensity, 42f);

            byte[] blob = DatabaseRecordBinarySerialization.Serialize(new List<DatabaseRecord> { a, b }, header);
            // The second and third arguments come back as each record's sourceID and blobID (3 and
            // 9 here), and the header is passed as a copy of the one used to write.
            var back = DatabaseRecordBinarySerialization.Deserialize(blob, 3, 9, new AttributesInfo(header));

            // The lists must match, deleted flag included, and the checks below confirm the second
            // record's attribute and the ids given to Deserialize.
            Assert.True(DatabaseRecordUtilities.ListsAreSame(new List<DatabaseRecord> { a, b }, back));
            Assert.Equal(42f, back[1].GetFloatValue(AttributesInfo.intensity));
            Assert.Equal(9, back[0].blobID);
            Assert.Equal(3, back[0].sourceID);
        }

        [Fact]
        public void Deserialize_RejectsABlobShorterThanItsPointCount()
        {
            var header = new AttributesInfo();
            var pts = new List<DatabaseRecord> { new DatabaseRecord(1, 2, 3, new AttributesBuffer(1, header)) };
            byte[] blob = DatabaseRecordBinarySerialization.Serialize(pts, header);
            // Removing one byte leaves the blob too short for the single point it declares, and
            // Deserialize is expected to throw rather than read past the end.
            System.Array.Resize(ref blob, blob.Length - 1);
            Assert.Throws<System.ArgumentException>(() => DatabaseRecordBinarySerialization.Deserialize(blob, 1, 1, header));
        }

        [Fact]
        public void Buffer_KeepsStoredValuesWhenTheHeaderGainsTwoAttributesOfOneType()
        {
            var header = new AttributesInfo();
            header.GetOrCreateAttributeFloat(AttributesInfo.intensity);
            var buffer = new AttributesBuffer(2, header);
            var a = new DatabaseRecord(1, 2, 3, buffer, 0);
            var b = new DatabaseRecord(4, 5, 6, buffer, 1);
            a.SetFloatValue(AttributesInfo.intensity, 17f);
            b.SetFloatValue(AttributesInfo.intensity, 42f);

            // The header gains a second float attribute after both records have stored intensity,
            // so the buffer's layout must change without losing those values.
            header.GetOrCreateAttributeFloat(AttributesInfo.quality);
            // range_sec was never added to the header, yet the value set here is expected back
            // from b.
            b.SetFloatValue(AttributesInfo.range_sec, 3f);

            Assert.Equal(17f, a.GetFloatValue(AttributesInfo.intensity));
            Assert.Equal(42f, b.GetFloatValue(AttributesInfo.intensity));
            // An attribute that was never set on a reads back as float.MaxValue.
            Assert.Equal(float.MaxValue, a.GetFloatValue(AttributesInfo.quality));
            Assert.Equal(3f, b.GetFloatValue(AttributesInfo.range_sec));
        }

        [Theory]
        [InlineData(System.Data.DbType.Int16, -300)]
        [InlineData(System.Data.DbType.UInt16, 60000)]
        [InlineData(System.Data.DbType.SByte, -5)]
        public void AttributeOfANarrowType_KeepsValuesOutsideAByte(System.Data.DbType type, double value)
        {
            var att = EAttribute.NewAttributeByTypeSize("depth", type);
            // The header holds only this one attribute, so the record's single buffer slot has
            // just its storage.
            var record = new DatabaseRecord(1, 2, 3, new AttributesBuffer(1, new AttributesInfo(new List<EAttribute> { att })), 0);
            // Each case needs more than an unsigned byte can hold: -300 and 60000 are out of byte
            // range, and -5 is negative.
            att.SetValueAsDouble(record, value);
            Assert.Equal(value, att.GetValueAsDouble(record));
        }

        [Fact]
        public void GetUniqueID_DependsOnlyOnTheCoordinates()
        {
            Assert.Equal(DatabaseRecordUtilities.GetUniqueID(1, 2, 3), DatabaseRecordUtilities.GetUniqueID(1, 2, 3));
            // Changing only the third coordinate by 0.001 must change the ID.
            Assert.NotEqual(DatabaseRecordUtilities.GetUniqueID(1, 2, 3), DatabaseRecordUtilities.GetUniqueID(1, 2, 3.001));
        }
    }
}
