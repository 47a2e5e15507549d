/*
 * Drives the simulator started by the rovsim command through reflection: Simulator gives the
 * running simulation, whose parts (status, controller manager, frame) are read with Get and called
 * with Call. The first test sets a fore trim and measures the movement along the heading. The
 * second applies the thruster frame twice and counts the event handlers per owner.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Alvetro.Common.MGeometry;
using Xunit;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsK
{
    // I 54: vehicle control against the ROV Simulator (log command `rovsim`): the trims of the assisted-steering panel.
    public class VehicleControlTests
    {
        /// <summary>
        /// Returns northing, easting and heading in degrees, read on the UI thread.
        /// </summary>
        static double[] Pose(object status) => W.Do(() => new[] { Convert.ToDouble(Get(status, "SimulatorNorthing")), Convert.ToDouble(Get(status, "SimulatorEasting")), Convert.ToDouble(Get(status, "ROVHeading")) });

        [Fact]
        public void AForeTrimDrivesTheVehicleAheadUntilTheTrimsAreReset()
        {
            var sim = Simulator();
            var status = Get(sim, "status");
            // The sum stays NaN while any of the three values is NaN, so this waits until the
            // simulator reports a full pose.
            Assert.True(W.Wait(() => !double.IsNaN(Pose(status).Sum()), 10));
            var manager = Get(sim, "controllerManager");
            // As the panel's Fore/Aft slider at 60 %: the trim wrench is written back on each pass.
            var trims = new SE3.Wrench { 0, 0, 0, 60, 0, 0 };
            // The argument array is cast to object so that it reaches UpdateTrimController as a
            // single argument instead of being spread as the call's argument list.
            W.Do(() => Call(manager, "UpdateTrimController", (object)new object[] { "updatetrims", trims }));
            Assert.Equal(60, ((EMatrix)W.Do(() => Call(manager, "UpdateTrimController", (object)"gettrims")))[3, 0], 9);
            var start = Pose(status);
            Thread.Sleep(3000);
            var end = Pose(status);
            // The displacement is projected onto the heading direction, northing with cos and
            // easting with sin; at heading 0 only northing counts, and at 90 only easting.
            double h = start[2] * Math.PI / 180, ahead = (end[0] - start[0]) * Math.Cos(h) + (end[1] - start[1]) * Math.Sin(h);
            Assert.True(ahead > 0.5, "moved " + ahead + " m ahead");
            // "Reset trims" zeroes them again.
            W.Do(() => Call(manager, "UpdateTrimController", (object)new object[] { "updatetrims", new SE3.Wrench { 0, 0, 0, 0, 0, 0 } }));
            Assert.Equal(0, ((EMatrix)W.Do(() => Call(manager, "UpdateTrimController", (object)"gettrims")))[3, 0], 9);
        }

        [Fact]
        public void ApplyingTheFrameAgainLeavesOneFrameHandlerOfTheAllocationAndTheTuning()
        {
            var sim = Simulator();
            var frame = Get(sim, "rovFrame");
            var owners = new[] { Get(sim, "allocatorManager"), Get(sim, "controlParameterHandler") };
            // The frame panel's "Apply frame" on the vehicle's own (heavy) layout, twice.
            for (int i = 0; i < 2; i++)
                Call(frame, "InitializeFrame", NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.FrameType.Heavy);
            foreach (var ev in new[] { "OnChangingActuatorFrame", "OnActuatorFrameChanged" })
                foreach (var owner in owners)
                    Assert.Equal(1, W.Do(() => ((Delegate)Get(frame, ev)).GetInvocationList().Count(d => d.Target == owner)));
        }
    }
}
