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

        // A vessel heading 350 degrees towards a waypoint at bearing 10 degrees is 20 degrees to port of it: steer to
        // starboard. Its first report, stationary, gives no heading off target (NaN), as the NMEA output reads it.
        [Fact]
        public void AVesselLeftOfItsWaypointAcrossNorthIsToldToSteerRightByTheAngleBetween()
        {
            var w = MainWindow.Instance;
            var live = GlobalSingleton.LiveDataHandler;
            var type = typeof(Waypoint).Assembly.GetType("NaviModel.WaypointLiveDataProducer");
            var producer = System.Activator.CreateInstance(type, live);
            var produce = type.GetMethod("ProduceWaypointLiveData", new[] { typeof(ENMSelectable), typeof(E3DLink), typeof(Alvetro.Common.MGeometry.EVector3D) });
            var target_cm = new Alvetro.Common.MGeometry.EVector3D(100000 + 1000 * System.Math.Sin(System.Math.PI / 18), 200000 + 1000 * System.Math.Cos(System.Math.PI / 18), 0);
            var vessel = w.Do(() =>
            {
                var v = new Vessel { Cmg = 350 };
                v.SetPositionEND_cm(100000, 200000, 0);
                produce.Invoke(producer, new object[] { v, v, target_cm });
                return v;
            });
            Assert.True(w.Do(() => double.IsNaN(live.Last<double>(vessel, "Heading off Target").Data)));
            w.Do(() => { vessel.Smg = 1; produce.Invoke(producer, new object[] { vessel, vessel, target_cm }); });
            Assert.Equal("R", w.Do(() => live.Last<string>(vessel, "Direction To Steer").Data));
            Assert.Equal(20, w.Do(() => live.Last<double>(vessel, "Heading off Target").Data), 6);
        }
    }
}
