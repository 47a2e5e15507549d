using System;
using System.Linq;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using SharpDX.DirectInput;
using Xunit;
using static Tests.JobsI.Job;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI
{
    // I 53-55: the ROV Simulator (log command `rovsim`: the vehicle loop integrating the thrust of its controllers),
    // driven by the assisted-steering commands and by a gamepad on the DirectInput stand-in. The wizard's command
    // `simulator` runs to the live-data loggers, which the licence's feature table (RealtimeData) refuses.
    public class RovTests
    {
        static double[] Pose(object sim)
        {
            var st = Get(sim, "status");
            return W.Do(() => new[] { D(st, "SimulatorNorthing"), D(st, "SimulatorEasting"), D(st, "PressureDepth"), D(st, "ROVHeading") });
        }

        [Fact]
        public void TheRovSimCommandSetsUpOneSimulatedVehicleWhoseLoopRuns()
        {
            var sim = Simulator();
            Assert.True((bool)Get(Get(Get(sim, "controlState"), "MotorState"), "Armed"));
            // The loop integrates the vehicle's state: the depth becomes a number (NaN before the first pass).
            var pose = Until(() => Pose(sim), p => !double.IsNaN(p[2]), 10);
            Assert.False(double.IsNaN(pose[2]));
            // A second vehicle is refused: the command returns on the one that exists.
            W.Command("rovsim");
            Assert.Same(sim, Nodes("Simulator").Single());
        }

        [Fact]
        public void DepthAndHeadingCommandsDriveTheSimulatedVehicleThere()
        {
            var sim = Simulator();
            var cm = Get(sim, "controllerManager");
            // As the assisted-steering window does: switch the hold on, then set its reference.
            W.Do(() =>
            {
                Call(cm, "AddBasicController", BasicControllerType.Depth);
                Call(cm, "UpdateBasicController", BasicControllerType.Depth, 2.5);
                Call(cm, "AddBasicController", BasicControllerType.Yaw);
                Call(cm, "UpdateBasicController", BasicControllerType.Yaw, 60.0);
            });
            var pose = Until(() => Pose(sim), p => Math.Abs(p[2] - 2.5) < 0.1 && Math.Abs(p[3] - 60) < 2, 40);
            Assert.InRange(pose[2], 2.4, 2.6);
            Assert.InRange(pose[3], 58, 62);
        }

        [Fact]
        public void AGamepadOnTheStandInDrivesTheVehicleAheadAlongItsHeading()
        {
            var sim = Simulator();
            var pad = DirectInput.Attach(new DeviceInstance { InstanceGuid = Guid.NewGuid(), ProductName = "Test pad", Type = DeviceType.Gamepad });
            try
            {
                var handler = typeof(NaviModel.DataModel).Assembly.GetType("NaviModel.ROV_Protocols.ROV").GetField("JoystickHandler").GetValue(null);
                Assert.True(Until(() => (bool)Get(handler, "Connected"), c => c, 10));
                Assert.Equal("Test pad", Get(handler, "JoystickName"));
                var start = Pose(sim);
                pad.Set(JoystickOffset.Y, 0);   // left stick fully forward
                var surge = Until(() => (double)((System.Collections.IDictionary)Get(handler, "JoystickValues"))[JoystickAxis.Surge], v => v > 0, 5);
                Assert.True(surge > 0);
                System.Threading.Thread.Sleep(3000);
                var end = Pose(sim);
                double h = start[3] * Math.PI / 180, ahead = (end[0] - start[0]) * Math.Cos(h) + (end[1] - start[1]) * Math.Sin(h);
                Assert.True(ahead > 0.5, "moved " + ahead + " m ahead");
            }
            finally
            {
                pad.Set(JoystickOffset.Y, AttachedDevice.AxisMax / 2);
                DirectInput.Detach(pad);
            }
        }
    }
}
