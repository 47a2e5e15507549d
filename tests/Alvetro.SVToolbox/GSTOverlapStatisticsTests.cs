/*
 * Checks that GSTOverlapStatistics cross-checks the two survey lines of an overlap and leaves its
 * result on the area, and that an OverlapStatResult keeps its statistics through an ESerializer
 * save and load. The private Area class implements both the overlap-area and point-provider
 * interfaces. It hands out each line's record list whatever overlap index or callback is asked
 * for, so both lines are fully compared. The first test builds two lines on a shared grid that
 * differ only in height. The second writes a result to a temporary XML file and reads it into an
 * empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;
using Alvetro.SVToolbox.GST;
using Xunit;
using IOverlapStatistics = Alvetro.SVToolbox.IOverlapStatistics;

namespace Tests.SVToolbox
{
    public class GSTOverlapStatisticsTests
    {
        /// <summary>The two survey lines of an overlap, as the program's overlap area hands them out.</summary>
        private class Area : IOverlapArea, IPointProvider
        {
            /// <summary>
            /// Index 0 is the reference line and index 1 the other; SubLabelAt names them A and B,
            /// and GetPoints and GetAllPoints use only this index.
            /// </summary>
            public readonly List<DatabaseRecord>[] Lines = { new List<DatabaseRecord>(), new List<DatabaseRecord>() };
            public string SubLabelAt(int index) => index == 0 ? "A" : "B";
            public EVector3D MidPoint => new EVector3D(1000, 1000, 0);
            public IPointProvider CreatePointProvider() => this;
            /// <summary>
            /// ComputeStatistics stores its result here, and the first test reads it back from this
            /// property.
            /// </summary>
            public IOverlapStatistics Statistics { get; set; }
            public int DbCount => 2;
            public IEnumerable<DatabaseRecord> GetPoints(int from, int overlapping, progressCallback cb) => Lines[from];
            public IEnumerable<DatabaseRecord> GetAllPoints(int from, progressCallback cb) => Lines[from];

            public string Label => "A/B";
            public bool IsSelected { get; set; }
            public IOverlapFilter OverlapFilter { get; set; }
            public bool HasOverlap => true;
            public bool ValidOverlapFilter => false;
            public List<List<EVector2D>> OverlapPolygon2D => null;
            public void AssignOverlapItems(Dictionary<Guid, IOverlapItem> itemDictionary) { }
            public bool IsItemInOverlap(Guid itemId) => true;
            public void Serialize(Alvetro.Common.ESerializer.ESerializer ser) { }
            public void SerializeList(string name, List<ESerializable> v, bool saving) { }
            public string GetTypeName() => "Area";
        }

        [Fact]
        public void ComputeStatistics_CrossChecksTheAcceptedPointsOfBothLines()
        {
            var header = new AttributesInfo();
            header.GetOrCreateAttributeFloat(AttributesInfo.angle_deg);
            // The capacity exceeds the 21 × 21 × 2 + 1 = 883 records made below; the running index
            // i gives each record its own slot.
            var buffer = new AttributesBuffer(2 * 41 * 41 + 1, header);
            var area = new Area();
            int i = 0;
            for (int e = 0; e <= 20; e++)
                for (int n = 0; n <= 20; n++)
                    for (int line = 0; line < 2; line++)
                    {
                        // Both lines share every grid node and differ only by 0.2 in the third
                        // coordinate. The asserts below see this as a displacement of -0.20 from
                        // one side and +0.20 from the other.
                        var r = new DatabaseRecord(e, n, line == 0 ? 30.0 : 30.2, buffer, i++);
                        r.angle_deg = (line == 0 ? e : n) * 4 - 40;
                        area.Lines[line].Add(r);
                    }
            // a rejected spike on the reference line is left out
            area.Lines[0].Add(new DatabaseRecord(10, 10, 80, buffer, i) { deleted = true });

            var gst = new GSTOverlapStatistics(area);
            var progress = new List<string>();
            // The callback keeps only the message text, so the assert below expects exactly one
            // progress message.
            Assert.True(gst.ComputeStatistics((p, s) => progress.Add(s)));

            var result = Assert.IsType<OverlapStatResult>(area.Statistics);
            Assert.Equal(0, result.Status);
            Assert.Equal(-0.20, result.VerticalDisplacement_m, 2);
            // Switching to the cross-line statistics reverses which line is compared against
            // which, so the sign of the displacement flips.
            result.SelectStatistics(GSTOverlapStatistics.CrossLine);
            Assert.Equal(0.20, result.VerticalDisplacement_m, 2);
            Assert.Equal(new[] { "Computation completed" }, progress);
            Assert.StartsWith("Overlap: A/B", result.GetReportItem());
        }

        [Fact]
        public void OverlapStatResult_LoadedIntoAnEmptyResult_KeepsItsStatistics()
        {
            string fn = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".xml");
            // The cross-check depth difference of 0.12 is read back below as
            // VerticalDisplacement_m.
            var saved = new OverlapStatResult(new Alvetro.SVToolbox.CrossCheckCalculator.CrossCheckResults { Status = 0, DepthDifference_m = 0.12 }, new Area());
            var loaded = new OverlapStatResult();
            try
            {
                // Load runs only when Save returns true; the finally block removes the temporary
                // file either way.
                Assert.True(Alvetro.Common.ESerializer.ESerializer.Save(fn, saved, true) && Alvetro.Common.ESerializer.ESerializer.Load(fn, loaded, null));
            }
            finally { System.IO.File.Delete(fn); }

            Assert.True(loaded.HasValidCrossCheckResults);
            Assert.Equal(0, loaded.Status);
            Assert.Equal(0.12, loaded.VerticalDisplacement_m, 6);
        }
    }
}
