using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;
using static Tests.JobsE3.MapViewTests;
using C = Tests.JobsC.Steps;
using D4 = Tests.JobsD4.Steps;

namespace Tests.JobsE3
{
    // Mouse digitising in the main map view: the view's mouse events go to the data model's input listener, which
    // works on the point where the mouse ray meets the plane of the view's target (no terrain under it here).
    public class DigitisingTests
    {
        static MainWindow W => MainWindow.Checked;

        // "New Digitized Pipe" (16 inch asked) adds a pipe line and stops at the EditDigitizedLines check before the mouse
        // digitises (JobsG); behind it the line takes the mouse as StartDigitizing does after its check (adding mode, the
        // data model's input listener). A click puts a node under the mouse; with "Auto Forward" (workspace key
        // AutoForward) toggled on, the camera also flies to the new node.
        [Fact]
        public void ClicksDigitiseAPipeAndAutoForwardFliesToEachNewNode()
        {
            var map = Map;
            W.Answer();
            Tests.JobsG.Steps.NewDigitizedPipe("16");
            Assert.Contains("\nEditDigitizedLines\n", W.Message("Missing Program Feature"));
            var pipe = W.Until(() => MainWindow.DM.getSelectables<EDigitizedLine>().LastOrDefault(l => l.m_type == EDigitizedLine.Types.Pipe));
            W.Do(() => { pipe.m_eMouseMode = EDigitizer.mousemode.adding; MainWindow.DM.SetInputListener(pipe, null, "SquareCross.cur"); });

            var target = new EVector3D(C.E0 + 6000, C.N0, -10);
            int frame = Look(map, target);
            Assert.True(W.Wait(() => map.Map3D.GlParam.DynamicPar.m_nFrameCount > frame));
            var cam = map.Map3D.GlParam.Camera;
            foreach (var (p, fly) in new[] { (target + new EVector3D(10, 0, 0), false), (target + new EVector3D(0, 10, 0), true) })
            {
                if (fly)
                    W.Menu("AutoForward");
                Mouse(map, p, true);
                var node = W.Until(() => pipe.m_vPointList_cm.FirstOrDefault(q => q.Distance(p * 100) < 20));
                // A flight runs as the camera's animation on the window's timer.
                Assert.True(W.Wait(() => !EAnimationManager.Instance().IsAnimating() && cam.TargetENZ_cm.Distance(fly ? node : target * 100) < 1, 10),
                    W.Do(() => cam.TargetENZ_cm * 0.01).ToString());
            }
            Assert.Equal(2, W.Do(() => pipe.m_vPointList_cm.Count));
        }

        // A line's "Local smooth tool..." (shown with LineSmooth; the action itself has no check) follows the mouse: each
        // frame smooths the nodes around the one nearest the mouse (window 1: a node and its two neighbours averaged) and
        // a click in the view applies it to the line.
        [Fact]
        public void TheLocalSmoothToolSmoothsTheNodeUnderTheMouseOnAClick()
        {
            var map = Map;
            var line = D4.Line("E3 zigzag", (7000, 0, -10), (7010, 4, -10), (7020, 0, -10), (7030, 4, -10), (7040, 0, -10));
            int frame = Look(map, new EVector3D(D4.E0 + 7020, D4.N0 - 10, -10));
            Assert.True(W.Wait(() => map.Map3D.GlParam.DynamicPar.m_nFrameCount > frame));
            W.Click(W.Action(line, "Modify", "Local smooth tool..."));
            W.Settings("Local smooth");
            frame = Mouse(map, new EVector3D(D4.E0 + 7020, D4.N0, -10), false);
            Assert.True(W.Wait(() => map.Map3D.GlParam.DynamicPar.m_nFrameCount > frame));
            Mouse(map, new EVector3D(D4.E0 + 7020, D4.N0, -10), true);
            Assert.True(W.Wait(() => D4.Points(line)[2].n > 1), string.Join(" / ", D4.Points(line)));
            var p = D4.Points(line);
            Assert.Equal((7020.0, System.Math.Round(8 / 3.0, 6), -10.0), (p[2].e, System.Math.Round(p[2].n, 6), p[2].z));
            Assert.Equal(new[] { (7010.0, 4.0), (7030.0, 4.0) }, new[] { p[1], p[3] }.Select(q => (q.e, q.n)));
        }
    }
}
