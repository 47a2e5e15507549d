using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Alvetro.Common.DTM.Maps.Indexers;
using NaviModel;
using NaviModel.Pointcloud.Memory;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB3
{
    // Job B16: the log commands of corrected backscatter on the active terrain model.
    public class BackscatterTests
    {
        // "bsmap" shows the angle/range table (TVG map) stored for each file and head as a point cloud of its cells and
        // logs its mean (the median of its cells' means). The tables are written here as "fixbackscatter" stores them (its statistics need soundings with their
        // pings' heads: README).
        [Fact]
        public void B16_BsmapShowsEachStoredTableAsACloudAndLogsItsMean()
        {
            var d = Dir();
            var s = W.Dtm("bs", Xyz(Path.Combine(d, "port.xyz"), E0, N0, 3, (i, j) => 10), Xyz(Path.Combine(d, "stbd.xyz"), E0 + 3, N0, 3, (i, j) => 10));
            var files = W.Do(() => s.getSelectables<DBSurveyFile>().OrderBy(f => f.GetLabel()).ToList());
            var port = new TvgMap();
            port.add(10, 0.01f, -20);
            port.add(40, 0.02f, -30);
            var stbd = new TvgMap();
            stbd.add(20, 0.01f, -40);
            W.Do(() =>
            {
                s.tree.db.setBackscatterTvgMap(files[0].fileID, 0, port.asString());
                s.tree.db.setBackscatterTvgMap(files[1].fileID, 1, stbd.asString());
                DM.SetSurvey(s);
            });
            // The clouds go into the project's point-cloud folder, which a new project gets with its first cloud.
            W.Do(() => DM.GetManager<NaviModel.ProjectTree.PointCloudManager>(true));
            W.Command("bsmap");
            var clouds = W.Do(() => DM.getSelectables<MemoryPointCloud>().Where(c => c.GetLabel().Contains(" file=")).Select(c => (c.GetLabel(), c.GetAllrgbiPoints().Count())).ToList());
            string Name(int k, int head) => W.Do(() => s.tree.db.getFileName(files[k].fileID)) + " file=" + files[k].fileID + " head=" + head;
            Assert.Equal(new[] { (Name(0, 0), 2), (Name(1, 1), 1) }, clouds);
            string log = W.Log();
            Assert.Contains($"fileid={files[0].fileID} head=0 globalavg=-20", log);
            Assert.Contains($"fileid={files[1].fileID} head=1 globalavg=-40", log);
        }

        // The backscatter workbench's "Fan Tvg" filter with "Interpolated" ticked divides by the average interpolated
        // between the angle cells: at 0.2 deg, 0.4 of the way from the 0 deg cell (average 100) to the 0.5 deg one (300),
        // that is 180, so 100 becomes 300 (the median of the cells) x 100 / 180.
        [Fact]
        public void B16_FanTvgInterpolatedDividesByTheAverageBetweenCells()
        {
            var filter = (NaviModel.Equalization.BsFilter)Activator.CreateInstance(typeof(NaviModel.Equalization.BsFilter).Assembly.GetType("NaviModel.BackscatterWorkbench.Filters.FanTvgFilter"));
            filter.GetType().GetField("interpolated", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(filter, true);
            var pc = new NaviModel.Equalization.PC();
            pc.scans.Add(new NaviModel.Equalization.scan(new[] { 0f, 0.2f, 0.5f }.Select(a => new NaviModel.Equalization.point(0, 0, 0, 0, a, a == 0.5f ? 300 : 100)).ToList()));
            filter.writebs(pc);
            Assert.Equal(166.7, filter.pc.scans[0].points[1].i, 1);
        }
    }
}
