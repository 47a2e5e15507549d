/*
 * Exercises DrametixStarfix readers and file checks against Starfix POS files that each test
 * writes to its own temporary path. WritePos builds a data definition with Time and ProcFlags
 * first and the named fields after, then writes one record per row. Each test then calls either
 * the Process*Reader methods, which fill EVector2D lists whose x is the record time in ticks and
 * whose y is the field value, or the Process*PosFile checks, which return a flag and set an error
 * text. xUnit makes a new instance per test, so each test gets its own m_Path, and Dispose deletes
 * that file afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Drametix.MsgFormat;
using Drametix.SlimPos;
using SymeMex;
using Xunit;

namespace Tests.SymeMex
{
    /// <summary>
    /// Each test writes a small Starfix POS file and runs DrametixStarfix over it.
    /// </summary>
    public class DrametixStarfixTests : IDisposable
    {
        /// <summary>
        /// Record r is stamped T0 plus r seconds, and the readers are expected to give T0.Ticks as
        /// x for record 0, so the asserts compare against this value.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2022, 7, 8, 9, 10, 11, DateTimeKind.Utc);
        /// <summary>
        /// A fresh GUID name per instance keeps tests from sharing or overwriting each other's
        /// file.
        /// </summary>
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pos");
        private readonly DrametixStarfix m_Starfix = new DrametixStarfix();

        public void Dispose()
        {
            File.Delete(m_Path);
        }

        /// <summary>
        /// Writes one record per row (row[0] is ProcFlags, then one value per field); the fields
        /// are Double unless the name is in <paramref name="singles"/>.
        /// </summary>
        private void WritePos(string[] names, string[] singles, params object[][] rows)
        {
            var builder = new DataDefinitionBuilder();
            builder.Start();
            // Time and ProcFlags always come before the caller's fields, which is why row[0] is
            // always the flags and row[f + 1] is field f.
            builder.Add(FieldType.Double, FieldPurpose.TimeGps, 0, "Time");
            builder.Add(FieldType.UInt32, FieldPurpose.ProcFlags, 0, "ProcFlags");
            // A field named Info is declared with count 5 and its value is written to element
            // Info[4]; every other field is a scalar.
            foreach (var name in names)
                builder.Add(singles.Contains(name) ? FieldType.Single : FieldType.Double, FieldPurpose.Normal, name == "Info" ? 5 : 0, name);
            using (var writer = new PosFileWriter(m_Path, builder.Finish()))
            {
                for (int r = 0; r < rows.Length; r++)
                {
                    writer.Definition.ObtainField("Time").Value = StarfixTime.FromDateTime(T0.AddSeconds(r));
                    // The boxed value is unboxed as ProcFlags before the uint cast, so row[0] must
                    // be a boxed ProcFlags, not a plain integer.
                    writer.Definition.ObtainField("ProcFlags").Value = (uint)(ProcFlags)rows[r][0];
                    for (int f = 0; f < names.Length; f++)
                    {
                        // Row values arrive as boxed doubles (or NaN); Convert narrows them to
                        // Single for the names listed in singles.
                        object value = rows[r][f + 1];
                        writer.Definition.ObtainField(names[f] == "Info" ? "Info[4]" : names[f]).Value =
                            singles.Contains(names[f]) ? (object)Convert.ToSingle(value) : Convert.ToDouble(value);
                    }
                    writer.WriteRecord();
                }
            }
        }

        [Fact]
        public void ProcessPositionReader_GivesTicksAndCentimetres()
        {
            // One good record at easting 512345.67 and northing 6543210.5; the reader is expected
            // to give centimetres, 512345.67 × 100 = 51234567 and 6543210.5 × 100 = 654321050,
            // compared to three decimals.
            WritePos(new[] { "CorrEasting", "CorrNorthing" }, new string[0],
                new object[] { ProcFlags.Good, 512345.67, 6543210.5 });
            var eastings = new List<EVector2D>();
            var northings = new List<EVector2D>();

            m_Starfix.ProcessPositionReader(m_Path, ref eastings, ref northings);

            Assert.Equal(T0.Ticks, eastings.Single().x);
            Assert.Equal(51234567.0, eastings.Single().y, 3);
            Assert.Equal(654321050.0, northings.Single().y, 3);
        }

        [Fact]
        public void SingleValueReaders_ScaleDepthButNotAngles()
        {
            // The same array serves as field list and singles list, so all five fields are stored
            // as Single; 12.5, 270.25, 0.75, -1.5 and 2.5 are exact in Single, which lets the
            // asserts compare without a tolerance.
            var singles = new[] { "CorrSubSeaDepth", "CorrHeading", "Tide", "CorrPitch", "CorrRoll" };
            WritePos(singles, singles, new object[] { ProcFlags.Good, 12.5, 270.25, 0.75, -1.5, 2.5 });
            var depth = new List<EVector2D>();
            var heading = new List<EVector2D>();
            var tide = new List<EVector2D>();
            var pitch = new List<EVector2D>();
            var roll = new List<EVector2D>();

            m_Starfix.ProcessSubSeaDepthReader(m_Path, ref depth);
            m_Starfix.ProcessHeadingReader(m_Path, ref heading);
            m_Starfix.ProcessTideReader(m_Path, ref tide);
            m_Starfix.ProcessPitchRollReader(m_Path, ref pitch, ref roll);

            // Depth comes back ×100 (12.5 → 1250), while heading, tide, pitch and roll come back
            // unchanged.
            Assert.Equal(1250.0, depth.Single().y);
            Assert.Equal(270.25, heading.Single().y);
            Assert.Equal(0.75, tide.Single().y);
            Assert.Equal(-1.5, pitch.Single().y);
            Assert.Equal(2.5, roll.Single().y);
            Assert.Equal(T0.Ticks, roll.Single().x);
        }

        [Fact]
        public void ProcessPipeTrackerReader_DropsRecordsWithoutPosition_AndFlagsRejected()
        {
            var names = new[] { "CorrDx", "CorrDy", "CorrDz", "CorrEasting", "CorrNorthing", "ReducedWaterDepth", "Info" };
            var singles = new[] { "ReducedWaterDepth" };
            // Row 1 is good and complete, row 2 has an easting of 0.0, and row 3 is Rejected with
            // a NaN water depth.
            WritePos(names, singles,
                new object[] { ProcFlags.Good, 0.1, 0.2, 0.3, 500000.0, 6000000.0, 40.5, 0.9 },
                new object[] { ProcFlags.Good, 0.1, 0.2, 0.3, 0.0, 6000000.0, 40.5, 0.9 },
                new object[] { ProcFlags.Rejected, 0.1, 0.2, 0.3, 500001.0, 6000001.0, double.NaN, 0.9 });
            var lists = Enumerable.Range(0, 7).Select(i => new List<EVector2D>()).ToArray();
            var e = lists[0]; var n = lists[1]; var dx = lists[2]; var dy = lists[3]; var dz = lists[4]; var wd = lists[5]; var q = lists[6];

            m_Starfix.ProcessPipeTrackerReader(m_Path, ref e, ref n, ref dx, ref dy, ref dz, ref wd, ref q);
            // With default arguments only row 1 survives: the zero easting drops row 2 and the
            // Rejected flag drops row 3; easting 500000 and depth 40.5 come back ×100, and the
            // Info value 0.9 comes back as 16.0.
            Assert.Equal(new[] { 50000000.0 }, e.Select(v => v.y));
            Assert.Equal(new[] { 4050.0 }, wd.Select(v => v.y));
            Assert.Equal(new[] { 16.0 }, q.Select(v => v.y));

            // Only e, wd and q are replaced; n, dx, dy and dz keep the entries from the first call
            // and are not checked again.
            e = new List<EVector2D>(); wd = new List<EVector2D>(); q = new List<EVector2D>();
            // With the trailing true the Rejected row 3 is kept, with 0.0 for its NaN water depth
            // and for its Info value, while row 2 is still dropped for its zero easting.
            m_Starfix.ProcessPipeTrackerReader(m_Path, ref e, ref n, ref dx, ref dy, ref dz, ref wd, ref q, true);
            Assert.Equal(new[] { 4050.0, 0.0 }, wd.Select(v => v.y));
            Assert.Equal(new[] { 16.0, 0.0 }, q.Select(v => v.y));
        }

        [Fact]
        public void PosFileChecks_ReportUnprocessedData()
        {
            string error = null;
            // A NaN easting marks the position as unprocessed while the depth of 5.0 is valid, so
            // the position check fails with the processing message and the depth check passes.
            WritePos(new[] { "CorrEasting", "CorrNorthing", "CorrSubSeaDepth" }, new[] { "CorrSubSeaDepth" },
                new object[] { ProcFlags.Good, double.NaN, 1.0, 5.0 });
            Assert.False(m_Starfix.ProcessPositionPosFile(m_Path, ref error));
            Assert.Equal("The data must first be processed in Sfx.Proc", error);
            Assert.True(m_Starfix.ProcessSubSeaDepthPosFile(m_Path, ref error));

            // Removes the first file so the second WritePos starts with no file at the same path.
            File.Delete(m_Path);
            // A file whose only record is Rejected also fails the position check, but with a
            // different error text from the unprocessed-data case.
            WritePos(new[] { "CorrEasting", "CorrNorthing" }, new string[0], new object[] { ProcFlags.Rejected, 1.0, 1.0 });
            Assert.False(m_Starfix.ProcessPositionPosFile(m_Path, ref error));
            Assert.Equal("", error);
        }

        [Fact]
        public void ProcessMultibeamReader_GivesTideOfEachPing()
        {
            // Builds a multibeam definition by hand: PingCounter, a Height-purpose Tide, two
            // per-beam flag values and a two-element XYZ structure of easting, northing and depth.
            var builder = new DataDefinitionBuilder();
            builder.Start();
            builder.Add(FieldType.Double, FieldPurpose.TimeGps, 0, "Time");
            builder.Add(FieldType.UInt32, FieldPurpose.ProcFlags, 0, "ProcFlags");
            builder.Add(FieldType.SInt32, FieldPurpose.Normal, 0, "PingCounter");
            builder.Add(FieldType.Single, FieldPurpose.Height, 0, "Tide");
            builder.Add(FieldType.SInt16, FieldPurpose.MultibeamPerBeamFlags, 2, "MBEProcFlags");
            builder.Add(FieldType.StructureStart, FieldPurpose.Normal, 2, "XYZ");
            builder.Add(FieldType.Double, FieldPurpose.Easting, 0, "Easting");
            builder.Add(FieldType.Double, FieldPurpose.Northing, 0, "Northing");
            builder.Add(FieldType.Single, FieldPurpose.Depth, 0, "WaterDepth");
            builder.Add(new Field(FieldType.StructureEnd));
            using (var writer = new PosFileWriter(m_Path, builder.Finish()))
            {
                // Only Time and Tide are set, and the reader is expected to yield one tide point
                // for the record from these alone.
                writer.Definition.ObtainField("Time").Value = StarfixTime.FromDateTime(T0);
                writer.Definition.ObtainField("Tide").Value = 1.25f;
                writer.WriteRecord();
            }
            var tide = new List<EVector2D>();
            string error = null;

            m_Starfix.ProcessMultibeamReader(m_Path, ref tide);

            Assert.Equal(T0.Ticks, tide.Single().x);
            Assert.Equal(1.25, tide.Single().y);
            // The same file passes the multibeam check, so the fields declared above are enough
            // for it.
            Assert.True(m_Starfix.ProcessMultibeamPosFile(m_Path, ref error));
        }

        [Fact]
        public void ProcessMultibeamPosFile_ReportsTheReaderError()
        {
            string error = null;
            // A plain file with only a Tide field lacks the multibeam fields.
            WritePos(new[] { "Tide" }, new[] { "Tide" }, new object[] { ProcFlags.Good, 1.0 });

            Assert.False(m_Starfix.ProcessMultibeamPosFile(m_Path, ref error));
            // The error text is the processing message, a space, then the reader's missing-fields
            // message; readerMultibeam itself throws InvalidOperationException for this file.
            Assert.Equal("The data must first be processed in Sfx.Proc File does not contain required fields, ensure the file has been processed", error);
            Assert.Throws<InvalidOperationException>(() => m_Starfix.readerMultibeam(m_Path));
        }
    }
}
