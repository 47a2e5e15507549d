using System.Linq;
using NaviModel;
using NaviModel.Workspace;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD
{
    // E31: the view's "North Up" function (workspace key onnorthup) turns the map view's camera back to north.
    public class ViewTests
    {
        [Fact]
        public void NorthUpTurnsTheRotatedMapViewToNorth()
        {
            var w = MainWindow.Instance;
            var view = w.Until(() => GlobalSingleton.currentMapView);
            w.Do(() => view.m_Camera.ZAngle_deg = 40);
            Assert.Equal(40.0, w.Do(() => view.m_Camera.ZAngle_deg), 6);
            w.Do(() => Functions.GetFunction("onnorthup").Functionality(null));
            Assert.True(w.Wait(() => System.Math.Abs(view.m_Camera.ZAngle_deg) < 1e-6));
        }

        // "Go to KP" (gotokp) reads a KP, a time or a position: a KP without a runline is refused by the form's OK, a
        // position moves the view's target there.
        [Fact]
        public void GoToRefusesAKpWithoutRunlineAndMovesTheViewToAPosition()
        {
            var w = MainWindow.Instance;
            w.Menu("gotokp");
            var f = w.Fill("Go to", ("Where to go?", "12.5"));
            string refusal = w.Do(() => string.Join("|", MainWindow.All(f).Select(c => c.Text)));
            w.Fill("Go to", ("Where to go?", "1234.5 6789.25 -10"));
            Assert.True(refusal.Contains("No runline!"), refusal);
            Assert.True(w.Wait(() => System.Math.Abs(GlobalSingleton.getTargetENZ_m().x - 1234.5) < 1e-6));
            var t = w.Do(() => GlobalSingleton.getTargetENZ_m());
            Assert.Equal(1234.5, t.x, 6);
            Assert.Equal(6789.25, t.y, 6);
            Assert.Equal(-10.0, t.z, 6);
        }
    }
}
