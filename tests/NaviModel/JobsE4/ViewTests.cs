using System;
using System.Linq;
using System.Reflection;
using CaltaTec;
using NaviModel;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsE4
{
    // E31: the map view's camera modes (the 2D toolbar key and the log commands toggle3d, togglesideview, cycleview), the
    // bounding-box and quick-profile toggles, as the model holds them (the map view draws no frames here: README).
    public class ViewTests
    {
        static ECamera Camera => W.Until(() => GlobalSingleton.currentMapView).m_Camera;

        static ECamera.viewmode Mode() => W.Do(() => Camera.ViewMode);

        [Fact]
        public void E31_ViewKeysAndCommandsSwitchTheCamerasMode()
        {
            var camera = Camera;
            W.Command("toggle3d");
            if (Mode() != ECamera.viewmode.THREED)
                W.Command("toggle3d");
            Assert.Equal(ECamera.viewmode.THREED, Mode());
            W.Menu("toggle2dbutton");
            // The camera turns to look straight down (an animation on the program's timer).
            Assert.True(W.Wait(() => camera.Display2D, 30));
            W.Command("cycleview");
            Assert.Equal(ECamera.viewmode.SIDE, Mode());
            W.Command("cycleview");
            Assert.Equal(ECamera.viewmode.THREED, Mode());
            W.Command("togglesideview");
            Assert.Equal(ECamera.viewmode.SIDE, Mode());
            W.Command("togglesideview");
            Assert.Equal(ECamera.viewmode.THREED, Mode());
            W.Command("toggle3d");
            Assert.Equal(ECamera.viewmode.TWOD, Mode());
            W.Command("toggle3d");
            Assert.Equal(ECamera.viewmode.THREED, Mode());
        }

        // "Toggle Bounding Box" flips the views' bounding-box flag; "Toggle Profile" lays a "Quick Profile" line across
        // the view's target (0.2 camera distances each side, across the heading), and takes it away again.
        [Fact]
        public void E31_BoundingBoxAndProfileTogglesSetTheFlagAndTheQuickProfileLine()
        {
            bool box = W.Do(() => DM.getStaticPar().DrawBoundingBox);
            W.Menu("ontoggleboundingbox");
            Assert.True(W.Wait(() => DM.getStaticPar().DrawBoundingBox != box));
            W.Menu("ontoggleboundingbox");
            Assert.True(W.Wait(() => DM.getStaticPar().DrawBoundingBox == box));

            var camera = Camera;
            W.Do(() => { camera.ZAngle_deg = 0; camera.SetTarget(new Alvetro.Common.MGeometry.EVector3D(100000, 200000, 0)); camera.CameraDistance_cm = 5000; });
            EDigitizedLine Quick() => DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == "Quick Profile");
            if (W.Do(() => Quick()) != null)
                W.Menu("toggleprofilebutton");
            W.Menu("toggleprofilebutton");
            var line = W.Until(() => Quick());
            var pts = W.Do(() => line.m_vPointList_cm.Select(p => (p.x, p.y)).ToArray());
            Assert.Equal(new[] { (99000.0, 200000.0), (101000.0, 200000.0) }, pts);
            W.Menu("toggleprofilebutton");
            Assert.True(W.Wait(() => Quick() == null));
        }
    }
}
