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

        [Fact]
        public void DisarmingMidTurnStopsTheSimulatedVehicleTurning()
        {
            var sim = Simulator();
            var cm = Get(sim, "controllerManager");
            try
            {
                // A heading hold 150 degrees away turns the vehicle on its thrusters; the pilot disarms mid-turn.
                double h0 = Pose(sim)[3];
                W.Do(() =>
                {
                    Call(cm, "AddBasicController", BasicControllerType.Yaw);
                    Call(cm, "UpdateBasicController", BasicControllerType.Yaw, (h0 + 150) % 360);
                });
                System.Threading.Thread.Sleep(1500);
                Call(sim, "ArmDisarmMotors", false);
                // Without thrust the water stops the turn, and the vehicle stays level.
                System.Threading.Thread.Sleep(2000);
                double h1 = Pose(sim)[3];
                System.Threading.Thread.Sleep(1000);
                double turned = Math.Abs(((Pose(sim)[3] - h1) % 360 + 540) % 360 - 180);
                Assert.True(turned < 1, "turned " + turned + " degrees in 1 s while disarmed");
                Assert.InRange(D(Get(sim, "status"), "ROVPitch"), -5, 5);
            }
            finally
            {
                Call(sim, "ArmDisarmMotors", true);
                Call(cm, "RemoveBasicController", BasicControllerType.Yaw);
            }
        }

        // The gamepad's pitch-assist button toggles the assist: a press while it is on (not locked) switches it off, on the
        // simulator and on a Flappy vehicle (made with its constructor; the gamepad mapping it installs is put back).
        [Fact]
        public void ThePitchAssistButtonSwitchesAnActiveAssistOff()
        {
            var sim = Simulator();
            var field = Program("NaviModel.ROV_Protocols.ROV").GetField("JoystickHandler");
            var mapping = field.GetValue(null);
            object flappy;
            try { flappy = W.Do(() => Activator.CreateInstance(Program("NaviModel.ROV_Protocols.Code_Name_Flappy.Flappy"), true)); }
            finally { field.SetValue(null, mapping); }
            foreach (var (rov, press) in new[] { (sim, "BlueROVJoystickHandler_OnTogglePitchAssist"), (flappy, "FlappyJoystickHandler_OnTogglePitchAssist") })
            {
                var mode = Get(Get(rov, "controlState"), "ModeState");
                Call(rov, press, null, EventArgs.Empty);
                Assert.True((bool)Get(mode, "PitchAssistOn"));
                Call(rov, press, null, EventArgs.Empty);
                Assert.False((bool)Get(mode, "PitchAssistOn"));
            }
        }

        // The PRO4 (VideoRay) vehicle's Stop after StartLooping ends its thrust loop (this machine has no port to open).
        [Fact]
        public void StopEndsThePro4VehiclesThrustLoop()
        {
            var rov = Activator.CreateInstance(Program("NaviModel.ROV_Protocols.PRO4PROTOCOL.PRO4ROV"));
            Call(rov, "InitializeComponents");
            Call(rov, "StartLooping");
            var worker = (System.ComponentModel.BackgroundWorker)Get(rov, "runWorker");
            Assert.True(Until(() => worker.IsBusy, busy => busy, 5));
            Call(rov, "Stop");
            Assert.False(Until(() => worker.IsBusy, busy => !busy, 5));
        }

        [Fact]
        public void OneAltimeterGivesTheDistanceWhileTheOtherReportsItsErrorCode()
        {
            var sim = Simulator();
            var st = Get(sim, "status");
            var instruments = Get(Get(sim, "controlState"), "InstrumentState");
            var handler = Program("NaviModel.ROV_Protocols.Sensor_Data_Handlers.Distance_Handling.DistanceHandler");
            try
            {
                // Left altimeter 4 m, right one its error code 9999.
                W.Do(() => { Set(st, "AltitudeLeft", 4.0); Set(st, "AltitudeRight", 9999.0); Set(instruments, "DistanceAltimeterOn", true); });
                var distance = Until(() => D(Call(handler, "GetDistanceSource"), "Distance"), d => d == 4.0, 10);
                Assert.Equal(4.0, distance);
                Assert.True((bool)Get(handler, "DistanceAvailable"));
            }
            finally
            {
                W.Do(() => { Set(instruments, "DistanceAltimeterOn", false); Set(st, "AltitudeLeft", double.NaN); Set(st, "AltitudeRight", double.NaN); });
            }
        }
    }
}
