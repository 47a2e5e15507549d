using System;
using System.Linq;
using System.Threading;
using Alvetro.Common.MGeometry;
using NaviModel;
using Xunit;
using static Tests.JobsI.Job;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsI
{
    // I 56 the vessel simulator (`vesselsimulator`), L 63 a new MOVE3 network (`newnetwork`, up to the hand-over to
    // the MOVE3 COM engine, which is not here), M 65 a new S-DIG excavator setup.
    public class VesselAndNetworkTests
    {
        [Fact]
        public void TheVesselSimulatorSendsTheVehicleToEachTargetThroughItsSimulatedNaviScan()
        {
            W.Command("vesselsimulator");
            var sim = Nodes("VesselSimulator").Single();
            Assert.Equal("simulatedNaviScan", W.Do(() => ((ENMSelectable)Get(sim, "Receiver")).EModel.Name));
            // The grid's "Use Position" = Target and "Speed" = 1: each timer tick sends the 3D view's target.
            var type = sim.GetType().GetField("_positionType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            W.Do(() => { type.SetValue(sim, Enum.Parse(type.FieldType, "Target")); sim.GetType().GetField("speed").SetValue(sim, 1.0); });
            foreach (var t in new[] { new EVector3D(501234, 6543210, 0), new EVector3D(501300, 6543150, 0) })
            {
                W.Do(() => GlobalSingleton.glp.Camera.SetTarget(t * 100));
                var at = Until(() => ((EVector3D)Call(Get(sim, "Vehicle"), "GetCenterPositionENZ_cm")) * 0.01, p => p != null && Math.Abs(p.x - t.x) < 0.01 && Math.Abs(p.y - t.y) < 0.01, 20);
                Assert.Equal(t.x, at.x, 2);
                Assert.Equal(t.y, at.y, 2);
            }
            // Preparing a run without a boundary line is refused.
            W.Do(() => sim.OnContextMenuCommand(1));
            Assert.Contains("Set a boundary on the simulator", W.Log());
        }

        [Fact]
        public void ANewNetworkIsAskedForAndStopsWhereTheMove3EngineIsCreated()
        {
            // The command asks for the stations' type and radius (a modal form), then makes the project, whose
            // MOVE3 engine is the registered COM server: not here, so the project is not made.
            // Mono has no COM activation (it aborts): COM creation answers as Windows does for a class not registered.
            typeof(Alvetro.GeodeticNetworks.MOVE3.COMFactory).GetField("_creationWrapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new Func<Func<object>, object>(f => throw new System.Runtime.InteropServices.COMException("Class not registered", unchecked((int)0x80040154))));
            Exception caught = null;
            var done = new ManualResetEvent(false);
            W.Form.BeginInvoke(new Action(() =>
            {
                try { DM.OnLogWindowUserCommand("newnetwork"); } catch (Exception e) { caught = e; }
                done.Set();
            }));
            W.Fill("New network");
            Assert.True(done.WaitOne(20000));
            while (caught is System.Reflection.TargetInvocationException) caught = caught.InnerException;
            Assert.IsType<Alvetro.GeodeticNetworks.MOVE3.EMOVE3Exception>(caught);
            Assert.StartsWith("Error initializing MOVE3.", caught.Message);
            var manager = Nodes("NmMove3ProjectManager").Single();
            Assert.Equal("Geodetic Networks", manager.EModel.Name);
            Assert.Empty(W.Do(() => manager.getSelectables<NaviModel.MOVE3.NmMove3Project>()));
        }

        [Fact]
        public void ANewExcavatorSetupJoinsTheProjectAndItsDtmToolsAskForADtmFirst()
        {
            // Before a setup exists, the dredging tools say so; the new S-DIG setup then joins the project.
            W.Do(() => DM.onDumpMaterial());
            Assert.Contains("Dump material: No excavator", W.Messages);
            W.Do(() => DataModel.onNewExcavatorRoot());
            var setup = Nodes("ExcavatorSetupNode").Single();
            Assert.Same(W.Do(() => DM.getSelectable<EProject>()), W.Do(() => setup.m_Parent));
            W.Do(() => DM.onBuildConeAtTip());
            W.Do(() => DM.onDumpMaterial());
            Assert.Equal(2, W.Messages.Count(m => m == "No DTM Model specified: Please select a DTM Model from the Excavator setup node to use this feature"));
        }
    }
}
