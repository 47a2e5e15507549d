using System;
using System.Linq;
using System.Windows.Forms;
using NaviModel.SVToolbox;
using Alvetro.Utils;
using SelroNor;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;
using Job = Tests.JobsB.Job;
using P2 = Tests.JobsP2.Steps;

namespace Tests.JobsP3
{
    // N67: the SV toolbox (log command "svtoolbox") on a model of two blocks, then its "Find overlaps...".
    public class SvToolboxTests
    {
        // Two survey lines across each other (its default filter takes pairs whose headings differ by 90 +- 15 degrees): p
        // runs east over 8 x 2 m, q north over 2 x 8 m from 4 m east: one overlap, the 2 x 2 m square where both lie (the
        // outlines are traced on twice the cell size, so the lines lie on a 2 m grid).
        [Fact]
        public void FindOverlapsGivesTheAreaWhereTwoCrossingLinesOverlap()
        {
            W.Dtm("ovl", Tests.JobsC.Steps.Xyz("p", 0, 8, 2, (i, j) => 20), Tests.JobsC.Steps.Xyz("q", 4, 2, 8, (i, j) => 21));
            var toolbox = Tests.JobsO.Steps.Toolbox("ovl");
            Func<bool> computing = () => P2.Field<bool>(toolbox, "IsComputing");
            var finder = W.Until(() => computing() ? null : P2.Field<OverlapFinder>(toolbox, "_overlapFinder"), 120);
            Assert.Equal(2, finder.OverlapItemsCount);

            W.Context(toolbox, "Find overlaps...");
            var area = W.Until(() => computing() ? null : finder.OverlapAreaList.FirstOrDefault(), 120);
            Assert.Single(finder.OverlapAreaList);
            Assert.True(area.HasOverlap);
            var polygon = area.OverlapPolygon2D.SelectMany(r => r).ToList();
            Assert.Equal(new[] { Job.E0 + 4, Job.E0 + 6, Job.N0, Job.N0 + 2 },
                new[] { polygon.Min(v => v.x), polygon.Max(v => v.x), polygon.Min(v => v.y), polygon.Max(v => v.y) });
            Assert.Equal(new[] { "p.xyz", "q.xyz" }, new[] { area.SubLabelAt(0), area.SubLabelAt(1) }.OrderBy(l => l));
        }
    }
}
