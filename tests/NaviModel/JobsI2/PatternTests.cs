using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Xunit;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;
using static Tests.JobsI2.Steps;

namespace Tests.JobsI2
{
    // I 54: patterns and trajectories on the ROV Simulator (log command `rovsim`).
    public class PatternTests
    {
        [Fact]
        public void TheScanWallPanelLaysOutTheWallPatternAndItsLegsStepTheDepthHoldDown()
        {
            var sim = Simulator();
            var status = Get(sim, "status");
            // NaviScan's DVL line: the seabed 2.8 m below the vehicle (its velocity flagged not valid, so only the altitude counts
            // and the vehicle's position stays the simulator's).
            Assert.True(W.Wait(() => { NaviScan("$NSDVL,100.0,0.0,0.0,0.0,2.8,0"); return Convert.ToDouble(Get(status, "DVLAltitude")) == 2.8; }, 10));

            // The "Scan Wall" view of the vehicle (GetSettings of its view id 14) as the user fills it in: wall 1.5 m away,
            // legs of 4 m to starboard, 0.5 m apart, down to 1 m above the seabed, at 1 m/s; then its Start button.
            var panel = W.Do(() => Call(sim, "GetSettings", 14));
            Set(panel, "distanceReference", 1.5);
            Set(panel, "maxHorizontalReference", 4.0);
            Set(panel, "MinAltitudeReference", 1.0);
            Set(panel, "spacingReference", 0.5);
            Set(panel, "averageVelocity", 1.0);
            Set(panel, "startDirectionIndex", 1);
            W.Do(() => Call(panel, "OnStart"));
            var scan = Get(Get(sim, "controllerManager"), "complexController");
            Assert.Equal("VerticalScanWall", scan.GetType().Name);
            var handler = Get(scan, "patternHandler");
            var legs = W.Do(() => new[] { Get(handler, "currentPatternElement") }
                .Concat(((IEnumerable)Get(Get(handler, "scanWallPattern"), "scanWallPattern")).Cast<object>())
                .Select(e => new[] { D(e, "Y_initial"), D(e, "Z_initial"), D(e, "Y_final"), D(e, "Z_final") }).ToArray());

            // From where the vehicle is (sideways 0, its depth z0): across 4 m, down 0.5 m, back, ... until the next step
            // would pass 2.8 - 1 = 1.8 m below the start; a last, shorter step lands on 1.8 m and a last leg runs across.
            double z0 = legs[0][1];
            var expected = new[,] { { 0, 0, 4, 0 }, { 4, 0, 4, .5 }, { 4, .5, 0, .5 }, { 0, .5, 0, 1 }, { 0, 1, 4, 1 },
                                    { 4, 1, 4, 1.5 }, { 4, 1.5, 0, 1.5 }, { 0, 1.5, 0, 1.8 }, { 0, 1.8, 4, 1.8 } };
            Assert.Equal(expected.GetLength(0), legs.Length);
            for (int i = 0; i < legs.Length; i++)
            {
                Assert.Equal(expected[i, 0], legs[i][0], 9);
                Assert.Equal(expected[i, 1] + z0, legs[i][1], 9);
                Assert.Equal(expected[i, 2], legs[i][2], 9);
                Assert.Equal(expected[i, 3] + z0, legs[i][3], 9);
            }

            // The vehicle loop walks the legs' trajectories: the vertical ones step the vehicle's depth hold down to the last leg's
            // depth (the hold keeps it to 0.1 m).
            Assert.True(W.Wait(() => Math.Abs(Convert.ToDouble(Get(Get(Get(sim, "controlState"), "ModeState"), "DepthReference")) - (z0 + 1.8)) < 0.1, 60));
            W.Do(() => Call(Get(sim, "controllerManager"), "RemoveComplexController"));
        }

        [Fact]
        public void GoToWaypointTakesTheVehicleToTheChosenWaypoint()
        {
            var sim = Simulator();
            var status = Get(sim, "status");
            double n0 = D(status, "SimulatorNorthing"), e0 = D(status, "SimulatorEasting");
            // A waypoint 3 m north and 2 m east of the vehicle, 1 m deep, made as the vehicle's own target waypoints are.
            var wp = W.Do(() =>
            {
                Call(Program("NaviModel.ROV_Protocols.Utility"), "CreateOrUpdateTargetWaypoint", "Target I2", n0 + 3, e0 + 2, 1.0);
                return Tests.NaviModelProgram.MainWindow.DM.getSelectables<NaviModel.Waypoint>().Single(x => x.EModel.Name == "Target I2");
            });
            // The "Go to waypoint" view (id 16): the waypoint chosen with its "..." selector, 0.5 m/s, then Start.
            var panel = W.Do(() => Call(sim, "GetSettings", 16));
            var mode = Get(Get(sim, "controlState"), "ModeState");
            Set(mode, "WaypointPositionReference", wp);
            Set(panel, "averageVelocity", 0.5);
            W.Do(() => panel.GetType().BaseType.GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, null));
            var manager = Get(sim, "controllerManager");
            Assert.Equal("WaypointController", Get(manager, "complexController").GetType().Name);
            // The displacement's trajectory runs at that speed, not at the 0.2 m/s a new target starts with.
            var displace = W.Do(() => ((IEnumerable)Get(Get(manager, "basicControllers"), "Values")).Cast<object>().Single(c => c.GetType().Name == "DisplaceController"));
            Assert.Equal(0.5, D(displace, "averageVelocity"), 9);
            Assert.True((bool)W.Do(() => Call(manager, "UpdateComplexController", (object)new object[] { "isnavigating" })));
            // Its own check: the position can't be initialised while the vehicle navigates.
            W.Answer();
            W.Do(() => Call(sim, "OnInitializePositionClickSimulator"));
            Assert.Equal("Unable to initialize position: Cannot initialize position while in automatic navigation mode.", W.Message("Unable to initialize position"));

            // The displacement's trajectory brings the vehicle there; the controller then holds it (navigation ends).
            Assert.True(W.Wait(() => !(bool)Call(manager, "UpdateComplexController", (object)new object[] { "isnavigating" }), 90));
            Assert.InRange(D(status, "SimulatorNorthing") - n0, 2.7, 3.3);
            Assert.InRange(D(status, "SimulatorEasting") - e0, 1.7, 2.3);
            W.Do(() => Call(manager, "RemoveComplexController"));
        }
    }
}
