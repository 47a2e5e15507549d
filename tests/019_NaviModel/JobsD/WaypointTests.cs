using System.Linq;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD
{
    // G37: "New Waypoint" (workspace key newwaypointbutton) asks for a name and places the waypoint at the view's target.
    public class WaypointTests
    {
        [Fact]
        public void NewWaypointsGoToTheViewsTargetUnderTheNamesGiven()
        {
            var w = MainWindow.Instance;
            foreach (var (name, e, n) in new[] { ("WP A", 1000.5, 2000.25), ("WP B", 1010.0, 2030.0) })
                w.NewWaypoint(name, new Alvetro.Common.MGeometry.EVector3D(e, n, 0));
            var wp = w.Do(() => GlobalSingleton.DataModel.getSelectables<Waypoint>().Where(x => x.EModel.Name.StartsWith("WP ")).ToList());
            Assert.Equal(new[] { "WP A", "WP B" }, wp.Select(x => x.EModel.Name));
            Assert.Equal(1000.5, wp[0].Easting, 3);
            Assert.Equal(2030.0, wp[1].Northing, 3);
            Assert.All(wp, x => Assert.IsType<WaypointFile>(x.m_Parent));
        }
    }
}
