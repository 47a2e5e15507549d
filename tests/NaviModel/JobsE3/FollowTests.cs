using System;
using System.Linq;
using System.Reflection;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Runline;
using Tests.NaviModelProgram;
using Xunit;
using C = Tests.JobsC.Steps;
using E = Tests.JobsE.Steps;

namespace Tests.JobsE3
{
    // What follows the main map view's camera, told on the window's timer (the view's camera reports its change, the
    // data model passes it on as CameraParameters): the KP axis ("kpaxis", its Auto-centre on) and the long profile
    // ("longprofile") centre on the KP of the view's target along the active runline. The long profile follows once
    // its switch is on (LongProfilePanel.Follow3D, whose toggle is not in the sources: the test turns it on).
    public class FollowTests
    {
        static MainWindow W => MainWindow.Checked;

        static double Field(object o, string name, string member) => W.Do(() =>
        {
            var d = o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
            return (double)d.GetType().GetField(member).GetValue(d);
        });

        [Fact]
        public void TheKpAxisAndTheLongProfileCentreOnTheViewsTarget()
        {
            // The data model hears the camera from the view's first frame on.
            MapViewTests.Map.ToString();
            // 400 m east from KP 0 to KP 0.4, activated as the project's KP line.
            var c = E.LoadRunlines(E.File(MainWindow.Dir(), "E3 kp.rlx", $"\"E3 kp\"; 65; 0; \"Meter\"\n{C.E0 + 5000}; {C.N0}; {C.E0 + 5400}; {C.N0}; 0; 0.4; 0; 1; 64\n")).Single();
            var line = W.Do(() => c.getSelectables<NMRunline>().Single());
            W.Context(line, "Activate");
            W.Until(() => MainWindow.DM.GetKpProvider() == line ? line : null);
            W.Menu("kpaxis");
            W.Menu("longprofile");
            // Both dock at the bottom, one behind the other's tab.
            var axis = W.Until(() => W.Form._KpAxisWindow.IsHidden ? null : W.Form._KpAxisWindow.kpAxisStripsPanel1);
            var profile = W.Until(() => W.Form._LongProfileWindow.IsHidden ? null : MainWindow.All(W.Form._LongProfileWindow).OfType<LongProfilePanel>().Single());
            W.Do(() => profile.Follow3D(true, false));

            foreach (double kp in new[] { 0.25, 0.1 })
            {
                W.Do(() => GlobalSingleton.setCameraTarget(new EVector3D(C.E0 + 5000 + kp * 1000, C.N0, 0) * 100));
                Assert.True(W.Wait(() => Math.Abs(Field(axis, "m_kpa", "m_dCenter_kp") - kp) < 1e-6 && Math.Abs(Field(profile, "m_Lpd", "m_dCenterX_Kp") - kp) < 1e-6),
                    $"KP {kp}: the axis at {Field(axis, "m_kpa", "m_dCenter_kp")}, the profile at {Field(profile, "m_Lpd", "m_dCenterX_Kp")}");
            }
        }
    }
}
