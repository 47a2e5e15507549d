/*
 * Tests GPipe, a pipe loaded from tab-separated .pip lines, covering record parsing, ordering by
 * KP, per-record attributes and recomputing KP against a runline. LoadPip writes the lines to a
 * temporary file, loads it, checks the pipe's name and deletes the file. The runline tests build a
 * two-point straight runline with RunlineBuilder in a fixed order: BuilderStartContainer, one
 * BuilderNewItem per point, then BuilderEndContainer. They then take the container's
 * ReferenceRunline.
 */
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.GeneralObject;
using Xunit;

namespace Tests.GeneralObject
{
    public class GPipeTests
    {
        private static GPipe LoadPip(params string[] lines)
        {
            // Uses a random name under the temp folder; the loaded pipe must be named after the
            // file name alone, without the folder.
            string fn = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pip");
            File.WriteAllLines(fn, lines);
            try
            {
                var pipe = new GPipe();
                Assert.True(pipe.Load(fn));
                Assert.Equal(Path.GetFileName(fn), pipe.name);
                return pipe;
            }
            finally { File.Delete(fn); }
        }

        [Fact]
        public void PipFile_BuildsAPipeSortedByKp_WithItsRecordsAttributes()
        {
            // The fields are time, easting, northing, KP, depth and a code, with an optional
            // seventh field. The middle line is not a record and is skipped.
            GPipe pipe = LoadPip(
                "2020:12:31:23:59:12.000\t500010\t6000000\t0.2\t-33\t15\t2",
                "not a pipe record",
                "2020:12:31:23:59:11.123\t500000\t6000000\t0.1\t-33\t16");

            // Records are ordered by KP, so the second file line comes first. Positions are kept
            // in centimetres, so easting 500010 m becomes 50001000 and -33 m becomes -3300.
            Assert.Equal(new[] { 0.1, 0.2 }, pipe.m_vKp);
            Assert.Equal(50001000, pipe.m_vPointsENZ_cm[1].x);
            Assert.Equal(-3300, pipe.m_vPointsENZ_cm[1].z);

            // A plain record exposes Status, Flags and System, with System reported as Unknown.
            GPipe.AttributeList accepted = pipe.m_vMeta[0].getAttributes();
            Assert.Equal(new[] { "Status", "Flags", "System" }, accepted.v.Select(a => a.name));
            Assert.Equal("ACCEPTED", accepted.getValue("Status"));
            Assert.Equal("NM Accepted", accepted.getValue("Flags"));
            Assert.Equal("Unknown", accepted.getValue("System"));

            GPipe.AttributeList rejected = pipe.m_vMeta[1].getAttributes();
            Assert.Equal("REJECTED", rejected.getValue("Status"));
            Assert.Equal("VRT Err", rejected.getValue("Flags"));
            // Asking for an attribute the record does not have, here a coil reading, gives an
            // empty string.
            Assert.Equal(string.Empty, rejected.getValue("Coil 1"));
        }

        [Fact]
        public void GetRecord_PassesTheQuickTestAndRejectsBadFieldCounts()
        {
            // GPipeQuickTest runs its own multi-format record check and must report success.
            Assert.True(GPipeQuickTest.getRecord_MultipleFormat_ReturnsCorrectRecord());
            // Three fields are too few for a record, so getRecord gives null.
            Assert.Null(GPipe.getRecord("2020:12:31:23:59:11.123\t500000\t6000000"));
            // With five fields and no code field, the quality defaults to 15, the value that the
            // loaded records treat as rejected.
            Assert.Equal(15, GPipe.getRecord("2020:12:31:23:59:11\t1\t2\t3\t4").quality);
        }

        [Fact]
        public void TrackerAttributes_UseFriendlyNamesAndUnits()
        {
            // A tracker record with check code 3, a latitude and a first-coil reading.
            var meta = new GPipe.MetaDataTSS340 { nCheckCode = 3, fLat = 1.5f, fChannel1 = 1234.6f };

            GPipe.AttributeList attributes = meta.getAttributes();

            Assert.Equal("TSS 340 / 440", attributes.getValue("System"));
            Assert.Contains("Coil 6", attributes.getDoubleAttributeNames());
            // get takes the raw key LAT, while the attribute list uses display names such as Coil
            // 1. Quality has no numeric value on this record and gives NaN.
            Assert.Equal(1.5, meta.get("LAT"));
            // Coil readings are shown with no decimals plus " uV". The expected text is formatted
            // the same way, so the current culture does not matter.
            Assert.Equal((1234.6f).ToString("F0") + " uV", attributes.get("Coil 1").asString());
            Assert.True(double.IsNaN(meta.get("Quality")));
        }

        [Fact]
        public void RecalcKp_ProjectsThePipeOntoABuiltRunline()
        {
            // The runline runs east from E 500000 at KP 1 to E 502000 at KP 3, so KP grows by 1
            // per 1000 m.
            var builder = new RunlineBuilder();
            builder.BuilderStartContainer(new BuilderRecord(new BuilderRecord.Name("route")));
            foreach (var (x, kp) in new[] { (500000.0, 1.0), (502000.0, 3.0) })
            {
                var rec = new BuilderRecord();
                rec.addStraightSegmentToList(new BuilderRecord.X(x), new BuilderRecord.Y(6000000), new BuilderRecord.Z(0), new BuilderRecord.KP(kp));
                builder.BuilderNewItem(rec);
            }
            builder.BuilderEndContainer(null);
            GRunline route = ((RunlineContainer)builder.Container).ReferenceRunline;

            GPipe pipe = LoadPip(
                "2020:12:31:23:59:11\t500500\t6000010\t0\t-33\t16",
                "2020:12:31:23:59:12\t501500\t5999990\t0\t-33\t16");
            // Each record is projected onto the runline, so E 500500 gives KP 1.5 and E 501500
            // gives KP 2.5. The 10 m offset north or south of the line does not change the KP.
            GPipe.recalcresult result = pipe.RecalcKp(route);

            Assert.Equal(2, result.nNumChanged);
            Assert.Equal(1.5, pipe.m_vKp[0], 9);
            Assert.Equal(2.5, pipe.m_vKp[1], 9);
            // Both records were loaded with KP 0, so both count as changed and the largest change
            // is 2.5 - 0 = 2.5.
            Assert.Equal(2.5, result.dBiggestChange, 9);
        }

        [Theory]
        [InlineData(1.0, 3.0)]
        [InlineData(3.0, 1.0)]
        public void RunlineSegment_MatchesAKpBetweenItsEnds(double startKp, double endKp)
        {
            var builder = new RunlineBuilder();
            builder.BuilderStartContainer(new BuilderRecord(new BuilderRecord.Name("route")));
            foreach (var (x, kp) in new[] { (500000.0, startKp), (502000.0, endKp) })
            {
                var rec = new BuilderRecord();
                rec.addStraightSegmentToList(new BuilderRecord.X(x), new BuilderRecord.Y(6000000), new BuilderRecord.Z(0), new BuilderRecord.KP(kp));
                builder.BuilderNewItem(rec);
            }
            builder.BuilderEndContainer(null);
            // Two points make exactly one segment, and Single fails if the builder made none or
            // more than one.
            GRunline.Segment segment = ((RunlineContainer)builder.Container).ReferenceRunline.Objects.OfType<GRunline.Segment>().Single();

            // KP 2.0 lies midway, so it is inside the segment whichever way its KPs run.
            Assert.Equal(0, segment.CompareTo(2.0));
            // Past the segment's far end it lies before the KP, short of its near end after it.
            Assert.Equal(-1, segment.CompareTo(endKp + (endKp - startKp) / 4));
            // With KPs 1 to 3 this asks about 0.5, and with KPs 3 to 1 about 3.5.
            Assert.Equal(1, segment.CompareTo(startKp - (endKp - startKp) / 4));
        }

        [Fact]
        public void RecalcKp_KeepsEachRecordsRejection()
        {
            var builder = new RunlineBuilder();
            builder.BuilderStartContainer(new BuilderRecord(new BuilderRecord.Name("route")));
            foreach (var (x, kp) in new[] { (500000.0, 1.0), (502000.0, 3.0) })
            {
                var rec = new BuilderRecord();
                rec.addStraightSegmentToList(new BuilderRecord.X(x), new BuilderRecord.Y(6000000), new BuilderRecord.Z(0), new BuilderRecord.KP(kp));
                builder.BuilderNewItem(rec);
            }
            builder.BuilderEndContainer(null);

            GPipe pipe = LoadPip(
                "2020:12:31:23:59:11\t500500\t6000010\t0\t-33\t16",
                "2020:12:31:23:59:12\t501500\t5999990\t0\t-33\t15");
            // Recomputing KP rewrites the records, but acceptance must stay as loaded: code 16
            // stays accepted and code 15 stays rejected.
            pipe.RecalcKp(((RunlineContainer)builder.Container).ReferenceRunline);

            Assert.True(pipe.m_vMeta[0].isAccepted());
            Assert.False(pipe.m_vMeta[1].isAccepted());
        }
    }
}
