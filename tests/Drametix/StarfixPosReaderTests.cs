/*
 * Checks a POS file round trip. WritePos builds a definition whose first two fields are GPS time
 * and ProcFlags, followed by the test's own fields. It writes one record per row to this
 * instance's temp file, and the reader under test then opens that file. The typed readers are
 * checked on their values and on what they do with records flagged Rejected. PosFileReader is
 * checked on seeking by time, enumeration descriptions, an extra delimiter, a corrupted header and
 * file release, and PosFileWriter on overwriting. xUnit builds a new instance per test, so each
 * test gets its own path, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Drametix.Alvetro.PosReader;
using Drametix.MsgFormat;
using Drametix.SlimPos;
using Xunit;

namespace Tests.Drametix
{
    /// <summary>
    /// Each test writes a small POS file with PosFileWriter and reads it back through a reader.
    /// </summary>
    public class StarfixPosReaderTests : IDisposable
    {
        /// <summary>
        /// Row r is stamped T0 plus r seconds, so the expected times in the tests can be worked out
        /// from the row index.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        /// <summary>
        /// A fresh GUID name per instance keeps parallel or repeated tests from sharing a file.
        /// </summary>
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pos");

        public void Dispose()
        {
            // File.Delete does nothing when the file is absent, so a test that failed before
            // writing still disposes without a second error.
            File.Delete(m_Path);
        }

        /// <summary>
        /// Writes one record per row; each row holds ProcFlags then the values of the extra fields.
        /// </summary>
        private void WritePos(Tuple<FieldType, string>[] fields, params object[][] rows)
        {
            // Time and ProcFlags always come first, which is why element 0 of every row is the
            // flags and the test's fields start at element 1.
            var builder = new DataDefinitionBuilder();
            builder.Start();
            builder.Add(FieldType.Double, FieldPurpose.TimeGps, 0, "Time");
            builder.Add(FieldType.UInt32, FieldPurpose.ProcFlags, 0, "ProcFlags");
            foreach (var field in fields)
                builder.Add(field.Item1, FieldPurpose.Normal, field.Item2 == "Info" ? 5 : 0, field.Item2);
            // Disposing the writer closes the file before any reader opens it.
            using (var writer = new PosFileWriter(m_Path, builder.Finish()))
            {
                for (int r = 0; r < rows.Length; r++)
                {
                    // For example, row 2 gets T0 + 2 s, that is 05:06:09 UTC.
                    writer.Definition.ObtainField("Time").Value = StarfixTime.FromDateTime(T0.AddSeconds(r));
                    // Rows hold the ProcFlags enum, and it is stored as its uint value.
                    writer.Definition.ObtainField("ProcFlags").Value = (uint)(ProcFlags)rows[r][0];
                    for (int f = 0; f < fields.Length; f++)
                        writer.Definition.ObtainField(fields[f].Item2 == "Info" ? "Info[4]" : fields[f].Item2).Value = rows[r][f + 1];
                    // Each call writes the values currently set on the definition as one record.
                    writer.WriteRecord();
                }
            }
        }

        private static Tuple<FieldType, string> F(FieldType type, string name)
        {
            return Tuple.Create(type, name);
        }

        [Fact]
        public void PositionReader_SkipsRejectedRecords_UnlessAcceptedByUser()
        {
            // Three records: good, rejected, and rejected but accepted by the user.
            WritePos(new[] { F(FieldType.Double, "CorrEasting"), F(FieldType.Double, "CorrNorthing") },
                new object[] { ProcFlags.Good, 512345.5, 6543210.25 },
                new object[] { ProcFlags.Rejected, 1.0, 2.0 },
                new object[] { ProcFlags.Rejected | ProcFlags.AcceptedByUser, 3.0, 4.0 });

            using (var reader = StarfixPositionReader.Create(m_Path))
            {
                var positions = reader.Read().ToList();
                // Only the second record is dropped, so the eastings are 512345.5 and 3.0.
                Assert.Equal(new[] { 512345.5, 3.0 }, positions.Select(x => x.Easting));
                Assert.Equal(6543210.25, positions[0].Northing);
                // The kept records keep their own times (row 0 and row 2), so skipping does not
                // shift the timestamps.
                Assert.Equal(new[] { T0, T0.AddSeconds(2) }, positions.Select(x => x.Time));
            }
        }

        [Fact]
        public void HeadingReader_ReadsCorrHeading()
        {
            // 123.5 is exact in single precision, so the widened double compares exactly; the same
            // holds for the values in the next three tests.
            WritePos(new[] { F(FieldType.Single, "CorrHeading") }, new object[] { ProcFlags.Good, 123.5f });
            using (var reader = StarfixHeadingReader.Create(m_Path))
                Assert.Equal(123.5, reader.Read().Single().Heading);
        }

        [Fact]
        public void PitchRollReader_ReadsCorrPitchAndRoll()
        {
            WritePos(new[] { F(FieldType.Single, "CorrPitch"), F(FieldType.Single, "CorrRoll") }, new object[] { ProcFlags.Good, -1.25f, 2.5f });
            using (var reader = StarfixPitchRollReader.Create(m_Path))
            {
                var pitchRoll = reader.Read().Single();
                Assert.Equal(-1.25, pitchRoll.Pitch);
                Assert.Equal(2.5, pitchRoll.Roll);
            }
        }

        [Fact]
        public void SubSeaDepthReader_ReadsCorrSubSeaDepth()
        {
            WritePos(new[] { F(FieldType.Single, "CorrSubSeaDepth") }, new object[] { ProcFlags.Good, 85.75f });
            using (var reader = StarfixSubSeaDepthReader.Create(m_Path))
                Assert.Equal(85.75, reader.Read().Single().SubSeaDepth);
        }

        [Fact]
        public void TideReader_ReadsTide()
        {
            WritePos(new[] { F(FieldType.Single, "Tide") }, new object[] { ProcFlags.Good, 0.5f });
            using (var reader = StarfixTideReader.Create(m_Path))
                Assert.Equal(0.5, reader.Read().Single().Tide);
        }

        [Fact]
        public void PipeTrackerReader_KeepsRejectedRecords_AndMarksThem()
        {
            // Info's element carries 0.9, which the reader exposes as Quality; ReducedWaterDepth
            // comes back as WaterDepth.
            var fields = new[]
            {
                F(FieldType.Double, "CorrDx"), F(FieldType.Double, "CorrDy"), F(FieldType.Double, "CorrDz"),
                F(FieldType.Double, "CorrEasting"), F(FieldType.Double, "CorrNorthing"),
                F(FieldType.Single, "ReducedWaterDepth"), F(FieldType.Double, "Info")
            };
            WritePos(fields,
                new object[] { ProcFlags.Good, 0.1, 0.2, 0.3, 500000.0, 6000000.0, 40.5f, 0.9 },
                new object[] { ProcFlags.Rejected, 0.0, 0.0, 0.0, 1.0, 1.0, 1f, 0.0 });

            using (var reader = StarfixPipeTrackerReader.Create(m_Path))
            {
                var records = reader.Read().ToList();
                // Unlike the position reader, this reader returns both records and sets Rejected
                // on the second.
                Assert.Equal(new[] { false, true }, records.Select(x => x.Rejected));
                Assert.Equal(0.3, records[0].Dz);
                Assert.Equal(40.5, records[0].WaterDepth);
                Assert.Equal(0.9, records[0].Quality);
            }
        }

        [Fact]
        public void PosFileReader_MovesToRecordByTime()
        {
            // Counts 10, 11 and 12 are stamped T0, T0 + 1 s and T0 + 2 s.
            WritePos(new[] { F(FieldType.SInt32, "Count") },
                new object[] { ProcFlags.Good, 10 }, new object[] { ProcFlags.Good, 11 }, new object[] { ProcFlags.Good, 12 });

            using (var reader = new PosFileReader(m_Path))
            {
                // A time of 1.5 s lands on the record at 1 s (Count 11), the last record not after
                // it.
                Assert.True(reader.MoveToRecord(T0.AddSeconds(1.5)));
                Assert.Equal(11, reader.Definition.ObtainField("Count").Value);
                // The time is compared to 6 decimals as a Starfix double.
                Assert.Equal(StarfixTime.FromDateTime(T0.AddSeconds(1)), (double)reader.Definition.ObtainField("Time").Value, 6);
                // A time before the first record finds nothing, so the call returns false.
                Assert.False(reader.MoveToRecord(T0.AddSeconds(-1)));
            }
        }

        [Fact]
        public void PosFileReader_ReadsEnumerationFromDescription()
        {
            var builder = new DataDefinitionBuilder();
            builder.Start();
            builder.Add(FieldType.Double, FieldPurpose.TimeGps, 0, "Time");
            // The members between the start and end entries describe the Mode field's values.
            builder.Add(new Field(FieldType.EnumerationStart, FieldPurpose.Normal, 0, "Mode"));
            builder.Add(new Field(FieldType.EnumerationMember, 0, "Off"));
            builder.Add(new Field(FieldType.EnumerationMember, 1, "On"));
            builder.Add(new Field(FieldType.EnumerationEnd));
            builder.Add(FieldType.SInt16, FieldPurpose.Normal, 0, "Count");
            using (var writer = new PosFileWriter(m_Path, builder.Finish()))
            {
                // 1 is the value of the member named "On".
                writer.Definition.ObtainField("Mode").Value = 1;
                writer.Definition.ObtainField("Count").Value = (short)-3;
                writer.WriteRecord();
            }

            using (var reader = new PosFileReader(m_Path))
            {
                var mode = reader.Definition.ObtainField("Mode");
                // Convert.ToInt32 keeps the check independent of the integer type the reader
                // returns.
                Assert.Equal(1, Convert.ToInt32(mode.Value));
                // The members come back as child fields of Mode, in their written order.
                Assert.Equal(new[] { "Off", "On" }, mode.ObtainFields().Select(x => x.Field.Name));
                Assert.Equal((short)-3, reader.Definition.ObtainField("Count").Value);
            }
        }

        [Fact]
        public void PosFileReader_ReadsFieldsAfterAnEmptyElementInTheDescription()
        {
            WritePos(new[] { F(FieldType.SInt32, "Count") }, new object[] { ProcFlags.Good, 12 });
            // The line break after "Time;" becomes a second delimiter: an empty element before
            // the ProcFlags and Count lines.
            byte[] bytes = File.ReadAllBytes(m_Path);
            // The ASCII decode maps each byte to one char, so this string index is also the byte
            // index of the character just after "Time;".
            int at = Encoding.ASCII.GetString(bytes).IndexOf("Time;", StringComparison.Ordinal) + "Time;".Length;
            bytes[at] = (byte)';';
            File.WriteAllBytes(m_Path, bytes);

            using (var reader = new PosFileReader(m_Path))
                Assert.Equal(12, reader.Definition.ObtainField("Count").Value);
        }

        [Fact]
        public void PosFileReader_ReportsCorruptGroupHeader()
        {
            WritePos(new[] { F(FieldType.SInt32, "Count") }, new object[] { ProcFlags.Good, 1 });
            byte[] bytes = File.ReadAllBytes(m_Path);
            // The first "01BD" in the file has its first byte replaced with 'X'.
            int header = Encoding.ASCII.GetString(bytes).IndexOf("01BD", StringComparison.Ordinal);
            bytes[header] = (byte)'X';
            File.WriteAllBytes(m_Path, bytes);

            // The constructor throws rather than returning a half-opened reader.
            var error = Assert.Throws<InvalidDataException>(() => new PosFileReader(m_Path));
            Assert.Equal("Unable to find header identifier.", error.Message);
            // CanOpen reports the same fault as false instead of throwing.
            Assert.False(PosFileReader.CanOpen(m_Path));
        }

        [Fact]
        public void PosFileReader_ThatCannotOpenAFile_LeavesItClosed()
        {
            WritePos(new[] { F(FieldType.SInt32, "Count") }, new object[] { ProcFlags.Good, 1 });
            byte[] bytes = File.ReadAllBytes(m_Path);
            bytes[Encoding.ASCII.GetString(bytes).IndexOf("01BD", StringComparison.Ordinal)] = (byte)'X';
            File.WriteAllBytes(m_Path, bytes);

            Assert.False(PosFileReader.CanOpen(m_Path));
            // An exclusive open fails if CanOpen left a handle on the file.
            using (File.Open(m_Path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void PosFileWriter_OverwritingALongerFile_LeavesNoOldBytes()
        {
            var fields = new[] { F(FieldType.SInt32, "Count") };
            // Three records are written first, so the later one-record file is shorter than what
            // is already on disk.
            WritePos(fields, new object[] { ProcFlags.Good, 1 }, new object[] { ProcFlags.Good, 2 }, new object[] { ProcFlags.Good, 3 });
            WritePos(fields, new object[] { ProcFlags.Good, 4 });
            byte[] overwritten = File.ReadAllBytes(m_Path);

            File.Delete(m_Path);
            WritePos(fields, new object[] { ProcFlags.Good, 4 });
            // A one-record file written to a fresh path is the reference, and any leftover tail
            // from the longer file would make the arrays differ.
            Assert.Equal(File.ReadAllBytes(m_Path), overwritten);
        }
    }
}
