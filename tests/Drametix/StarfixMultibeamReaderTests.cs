/*
 * Tests that the multibeam reader turns POS records into pings with per-beam positions and flags.
 * MultibeamDefinition builds a record layout with three beams: a flag array and an XYZ structure
 * with Easting, Northing and WaterDepth, plus an optional intensity array. SetPing fills one
 * record through the writer's definition before each WriteRecord. The reader must skip rejected
 * records and mark rejected beams, and it must refuse a file that lacks the multibeam fields.
 */
using System;
using System.IO;
using System.Linq;
using Drametix.Alvetro.PosReader;
using Drametix.MsgFormat;
using Drametix.SlimPos;
using Xunit;

namespace Tests.Drametix
{
    public class StarfixMultibeamReaderTests : IDisposable
    {
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pos");

        public void Dispose()
        {
            File.Delete(m_Path);
        }

        /// <summary>
        /// The count argument of 3 makes MBEProcFlags, XYZ and Intensity arrays with one entry per
        /// beam. The fields between StructureStart and StructureEnd are the members of each XYZ
        /// element.
        /// </summary>
        private static DataDefinition MultibeamDefinition(bool withIntensity)
        {
            var builder = new DataDefinitionBuilder();
            builder.Start();
            builder.Add(FieldType.Double, FieldPurpose.TimeGps, 0, "Time");
            builder.Add(FieldType.UInt32, FieldPurpose.ProcFlags, 0, "ProcFlags");
            builder.Add(FieldType.SInt32, FieldPurpose.Normal, 0, "PingCounter");
            builder.Add(FieldType.Single, FieldPurpose.Height, 0, "Tide");
            builder.Add(FieldType.SInt16, FieldPurpose.MultibeamPerBeamFlags, 3, "MBEProcFlags");
            builder.Add(FieldType.StructureStart, FieldPurpose.Normal, 3, "XYZ");
            builder.Add(FieldType.Double, FieldPurpose.Easting, 0, "Easting");
            builder.Add(FieldType.Double, FieldPurpose.Northing, 0, "Northing");
            builder.Add(FieldType.Single, FieldPurpose.Depth, 0, "WaterDepth");
            builder.Add(new Field(FieldType.StructureEnd));
            if (withIntensity)
                builder.Add(FieldType.SInt16, FieldPurpose.Intensity, 3, "Intensity");
            return builder.Finish();
        }

        private static void SetPing(DescribedData data, DateTime time, uint procFlags, int ping)
        {
            data.ObtainField("Time").Value = StarfixTime.FromDateTime(time);
            data.ObtainField("ProcFlags").Value = procFlags;
            data.ObtainField("PingCounter").Value = ping;
            data.ObtainField("Tide").Value = 1.5f;
            // ObtainFields on an array field gives its elements. Only beam 1 is flagged
            // RejectedOnConvert, so the reader should report beams as {true, false, true}.
            var flags = data.ObtainFields(data.ObtainField("MBEProcFlags"));
            flags[0].Value = (short)0;
            flags[1].Value = (short)MultibeamBeamProcFlags.RejectedOnConvert;
            flags[2].Value = (short)0;
            var beams = data.ObtainFields(data.ObtainField("XYZ"));
            // Beam i gets Easting 1000+i, Northing 2000+i and depth 10+i. So beam 2 has Easting
            // 1002 and beam 1 has Northing 2001.
            for (int i = 0; i < beams.Count; i++)
            {
                var members = beams[i].ObtainFields();
                members[0].Value = 1000.0 + i;
                members[1].Value = 2000.0 + i;
                members[2].Value = 10f + i;
            }
        }

        [Fact]
        public void Read_ReturnsPingsWrittenToPosFile_AndSkipsRejectedRecords()
        {
            var time = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            using (var writer = new PosFileWriter(m_Path, MultibeamDefinition(false)))
            {
                SetPing(writer.Definition, time, 0, 7);
                writer.WriteRecord();
                // The second record is marked Rejected at record level, so Read must leave it out.
                SetPing(writer.Definition, time.AddSeconds(1), (uint)MultibeamRecordProcFlags.Rejected, 8);
                writer.WriteRecord();
            }

            using (var reader = StarfixMultibeamReader.Create(m_Path))
            {
                // The record count includes the rejected record, while Read yields only the one
                // accepted ping.
                Assert.Equal(2, reader.NumberOfRecordsInFile);
                var ping = reader.Read().Single();
                Assert.Equal(7, ping.PingCounter);
                Assert.Equal(time, ping.Time);
                Assert.Equal(1.5, ping.Tide);
                Assert.Equal(new[] { true, false, true }, ping.ShouldUseBeams);
                Assert.Equal(1002.0, ping.Xyz[2].Easting);
                Assert.Equal(2001.0, ping.Xyz[1].Northing);
                Assert.Equal(10.0, ping.Xyz[0].WaterDepth);
                // Intensity is null because this definition was built without the intensity array.
                Assert.Null(ping.Intensity);
            }
        }

        [Fact]
        public void Create_OnFileWithoutMultibeamFields_ReportsMissingFields()
        {
            var builder = new DataDefinitionBuilder();
            builder.Start();
            builder.Add(FieldType.Double, FieldPurpose.TimeGps, 0, "Time");
            builder.Add(FieldType.UInt32, FieldPurpose.ProcFlags, 0, "ProcFlags");
            using (var writer = new PosFileWriter(m_Path, builder.Finish()))
                writer.WriteRecord();

            // The missing multibeam fields surface as a MissingFieldException wrapped in an
            // InvalidOperationException from Create.
            var error = Assert.Throws<InvalidOperationException>(() => StarfixMultibeamReader.Create(m_Path));
            Assert.IsType<MissingFieldException>(error.InnerException);
        }
    }
}
