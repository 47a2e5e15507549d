using System;
using System.Linq;
using System.Threading;
using Alvetro.Common.MGeometry;
using NaviModel;
using OpenTK.Graphics.OpenGL;
using Xunit;
using static Tests.JobsI.Job;
using static Tests.JobsK.Steps;
using static Tests.NaviModelProgram.MainWindow;
using E = Tests.JobsE.Steps;
using static Tests.JobsC.Steps;

namespace Tests.JobsI
{
    // I 56 the vessel simulator (`vesselsimulator`), L 63 a new MOVE3 network (`newnetwork`, up to the hand-over to
    // the MOVE3 COM engine, which is not here), M 65 a new S-DIG excavator setup.
    public class VesselAndNetworkTests
    {
        [Fact]
        public void TheVesselSimulatorSendsTheVehicleToTheTargetAndAlongItsRunline()
        {
            W.Command("vesselsimulator");
            var sim = Nodes("VesselSimulator").Single();
            Assert.Equal("simulatedNaviScan", W.Do(() => ((ENMSelectable)Get(sim, "Receiver")).EModel.Name));
            Func<EVector3D> at = () => ((EVector3D)Call(Get(sim, "Vehicle"), "GetCenterPositionENZ_cm")) * 0.01;
            // "Use Position" = Target at "Speed" 1: each timer tick sends the 3D view's target (inside the boundary below, which
            // the coverage assist that Prepare starts sails the vessel out of when it is outside).
            Property(sim, "Use Position", "Target");
            Property(sim, "Speed", "1");
            var t = new EVector3D(5100, 6250, 0);
            W.Do(() => GlobalSingleton.glp.Camera.SetTarget(t * 100));
            Assert.True(W.Wait(() => at().horizontalDistance(t) < 0.01), "the vessel at " + at());
            // Preparing a run without a boundary line is refused.
            W.Context(sim, "Prepare Simulation");
            Assert.True(W.Wait(() => W.Log().Contains("Set a boundary on the simulator")));

            // Along a 500 m runline north-east (0.6, 0.8) at 20 cm a tick ("Step" 2 x 10 cm), inside a boundary line.
            E.LoadRunlines(E.File(Dir(), "Sim.rlx", "\"Sim line\"; 65; 0; \"Meter\"\n5000; 6000; 5300; 6400; 0; 0.5; 0; 1; 64\n")).Single();
            var start = new EVector3D(5000, 6000, 0);
            W.Do(() => DM.addDigitizedLine(new[] { (4900, 5900), (5400, 5900), (5400, 6500), (4900, 6500) }.Select(p => new EVector3D(p.Item1, p.Item2, 0)).ToList(), "Sim boundary"));
            Choose(sim, "Boundary", "Sim boundary");
            Property(sim, "Speed", "0");
            Property(sim, "Use Position", "Runline");
            Property(sim, "Step", "2");
            // Prepare asks for the coverage settings, the sensor's model and the vehicle's runline, then sends the vessel to the line's start.
            W.Context(sim, "Prepare Simulation");
            W.Fill("Coverage Assist [Supervisor]");
            W.Fill("Dtm Sensor Settings");
            W.Pick("Sim line");
            Assert.True(W.Wait(() => at().horizontalDistance(start) < 0.01), "the vessel at " + at());
            // The scans it sends make the receiver's echo sounder, and its Start runs at speed 1: away from the start along the line.
            W.Until(() => ((ENMSelectable)Get(sim, "Receiver")).getSelectable<NaviModel.NaviScan.Instruments.PointCloudInstrument>());
            W.Context(sim, "Start Simulation");
            Assert.True(W.Wait(() => at().horizontalDistance(start) > 2), "the vessel at " + at());
            var d = at() - start;
            Assert.Equal(0.6, d.x / d.LengthXY, 3);
            Assert.Equal(0.8, d.y / d.LengthXY, 3);
            // Speed -1 runs it back towards the start.
            Property(sim, "Speed", "-1");
            double along = at().horizontalDistance(start);
            Assert.True(W.Wait(() => at().horizontalDistance(start) < along - 1), "the vessel at " + at());
            // Send To Start Of Line at speed 0 puts it back at the start.
            Property(sim, "Speed", "0");
            W.Context(sim, "Send To Start Of Line");
            Assert.True(W.Wait(() => at().horizontalDistance(start) < 0.01), "the vessel at " + at());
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

        [Fact] // The network's circle is drawn at the scale it is given: 20 px round the centre of a 64 x 64 px frame.
        public void ANetworkCircleIsDrawnAtItsScale()
        {
            int onRing = W.Do(() =>
            {
                var form = new System.Windows.Forms.Form { ClientSize = new System.Drawing.Size(64, 64) };
                var view = new CaltaTec.Controls.OpenGLWinFormsControl { Dock = System.Windows.Forms.DockStyle.Fill };
                form.Controls.Add(view);
                try
                {
                    form.Show();
                    view.MakeCurrent();
                    var fbo = new CaltaTec.Shaders.Fbo();
                    Assert.True(fbo.init(64, 64) && fbo.initColor(PixelInternalFormat.Rgba, PixelFormat.Rgba, PixelType.UnsignedByte, TextureMagFilter.Nearest) && fbo.Start());
                    GL.MatrixMode(MatrixMode.Projection); GL.LoadIdentity(); GL.Ortho(-32, 32, -32, 32, -10, 10);
                    GL.MatrixMode(MatrixMode.Modelview); GL.LoadIdentity();
                    GL.ClearColor(0, 0, 0, 1); GL.Clear(ClearBufferMask.ColorBufferBit);
                    GL.Color3((byte)255, (byte)255, (byte)255);
                    new NaviModel.MOVE3.Helper.GlpHelper().DrawCircle(20);
                    var px = new byte[64 * 64 * 4];
                    GL.ReadPixels(0, 0, 64, 64, PixelFormat.Rgba, PixelType.UnsignedByte, px);
                    fbo.Stop();
                    fbo.Reset();
                    return Enumerable.Range(0, 64 * 64).Count(i => px[i * 4] > 0 && Math.Abs(Math.Sqrt(Math.Pow(i % 64 - 31.5, 2) + Math.Pow(i / 64 - 31.5, 2)) - 20) < 2);
                }
                finally
                {
                    form.Close();
                }
            });
            Assert.True(onRing > 60, onRing + " px on the ring");
        }

        // A total station's zenith typed in the direction unit goes through the network's converter (the observation itself
        // lives in the MOVE3 engine, not here), held to a quarter turn in that unit: 95 gon is taken, 2 rad is not.
        [Fact]
        public void AZenithIsHeldToAQuarterTurnInTheDirectionUnit()
        {
            var (gon, rad) = W.Do(() =>
            {
                var u = Alvetro.Utils.GlobalUnitScheme.instance;
                var unit = u.GetDirectionUnit();
                void Unit(Alvetro.Utils.UnitScheme.DirectionUnits d) => u.set(u.GetXYUnit(), u.GetZUnit(), u.GetKPUnit(), u.GetAreaUnit(), u.GetVolumeUnit(), d, u.GetTravelTimeUnit(), u.GetSpeedUnit());
                try
                {
                    Unit(Alvetro.Utils.UnitScheme.DirectionUnits.Grade);
                    double g = NaviModel.MOVE3.Helper.DirectionConverter.UnitToRadHeight(95);
                    Unit(Alvetro.Utils.UnitScheme.DirectionUnits.Radians);
                    return (g, NaviModel.MOVE3.Helper.DirectionConverter.UnitToRadHeight(2));
                }
                finally { Unit(unit); }
            });
            Assert.Equal(95 * Math.PI / 200, gon, 12);
            Assert.True(double.IsNaN(rad), rad + " rad");
        }

        [Fact]
        public void ANewExcavatorSetupBuildsAConeAtItsBucketTipAndDumpsMaterialIntoItsDtm()
        {
            // Before a setup exists, the dredging tools say so; the new S-DIG setup then joins the project.
            W.Do(() => DM.onDumpMaterial());
            Assert.Contains("Dump material: No excavator", W.Messages);
            W.Do(() => DataModel.onNewExcavatorRoot());
            var setup = Nodes("ExcavatorSetupNode").Single();
            Assert.Same(W.Do(() => DM.getSelectable<EProject>()), W.Do(() => setup.m_Parent));
            // Its tools ask for a DTM while its "DTM Model" row is empty (not following the newest model loaded).
            Property(setup, "Use newest loaded DTM Model", false);
            Property(setup, "DTM Model", "");
            W.Do(() => DM.onBuildConeAtTip());
            Assert.Contains("No DTM Model specified: Please select a DTM Model from the Excavator setup node to use this feature", W.Messages);

            // A flat bottom 10 m deep on 20 x 20 m; the bucket 2 m above it at (10.5, 10.5), its row linked to a waypoint's position:
            // a 45° cone with its tip there (the bottom 2 m shallower at the tip, as it was 7 m away).
            var dtm = W.Dtm("M65", Tests.JobsC.Steps.Xyz("M65", 0, 20, 20, (i, j) => 10));
            Func<double, double, double> z = (e, n) => W.Do(() => dtm.GetDTMZ((E0 + e) * 100, (N0 + n) * 100));
            var bottom = z(10.5, 10.5);
            Choose(setup, "DTM Model", W.Do(() => dtm.GetLabel()));
            var tip = W.NewWaypoint("M65 tip", new EVector3D(E0 + 10.5, N0 + 10.5, 8));
            Choose(setup, "Bucket", W.Do(() => tip.GetLabel()), "Position");
            W.Do(() => DM.onBuildConeAtTip());
            Assert.True(W.Wait(() => z(10.5, 10.5) != bottom), "the bottom at the tip " + z(10.5, 10.5) + ", was " + bottom);
            Assert.Equal(bottom - 200, z(10.5, 10.5), 0);
            Assert.Equal(bottom, z(17.5, 10.5));
            Assert.Equal(bottom, z(10.5, 3.5));
            var cone = z(10.5, 10.5);
            // The bucket's 5 m3 dumped at another waypoint: a 45° mound there, (3 x 5 / pi)^(1/3) = 1.68 m high; the cone and the rest as they were.
            var dump = W.NewWaypoint("M65 dump", new EVector3D(E0 + 4.5, N0 + 15.5, 8));
            Choose(setup, "Bucket", W.Do(() => dump.GetLabel()), "Position");
            W.Do(() => DM.onDumpMaterial());
            Assert.True(W.Wait(() => z(4.5, 15.5) != bottom), "the bottom at the dump " + z(4.5, 15.5) + ", was " + bottom);
            Assert.Equal(bottom - 168, z(4.5, 15.5), 0);
            Assert.Equal(cone, z(10.5, 10.5));
            Assert.Equal(bottom, z(17.5, 10.5));
        }

        [Fact]
        public void AnExcavatorSetupWithACustomParameterKeepsItsBucketCalibrationWhenSaved()
        {
            // A setup with a custom parameter (as "New Custom Parameter..." adds it) and a single-bucket calibration of
            // 12.5°, saved by the setup selector's "Save current setup" after its name prompt: the angle stays, in the
            // setup and in its file.
            var setup = W.Do(() => new NaviModel.Dredging.ExcavatorSetupNode());
            var size = Call(typeof(NaviModel.Dredging.ExcavatorSetupNode).GetNestedType("ExcavatorSize", System.Reflection.BindingFlags.NonPublic), "FromSerializeString", "Boom:3:Length:");
            W.Do(() => ((System.Collections.IList)Get(setup, "_excavatorSizeValues")).Add(size));
            Call(setup, "UpdateExcavatorSizeValuesWithCalibration", new Alvetro.Dredging.Calibration.UcaCalibrationResult(setup.GUID, new EVector3D(12.5, 0, 0)));
            var file = System.IO.Path.Combine(Dir(), "M65 calibrated.ucaSetup");
            Call(W.Do(() => new NaviModel.Dredging.SetupSelectorDialog(setup, new NaviModel.Dredging.ManageExternalPrograms())), "SaveSetup", file);
            Assert.Equal(12.5, (double)Get(setup, "UcaCalibrationSingleBucketResult"));
            Assert.Contains("12.5", System.IO.File.ReadAllText(file));
        }

        [Fact]
        public void AReferenceModelWithNoModelSetGivesNoHeightsAndKeepsThePositions()
        {
            // A dredging reference model before a model is chosen for it: the heights asked for at points are NaN, their
            // east and north (cm) stay.
            var reference = W.Do(() => new NaviModel.Dredging.ReferenceSurvey.ReferenceSurveyBase());
            var points = new System.Collections.Generic.List<EVector3D> { new EVector3D(100000, 200000, 0) };
            W.Do(() => reference.GetBestZ(ref points));
            Assert.Equal((100000.0, 200000.0), (points[0].x, points[0].y));
            Assert.True(double.IsNaN(points[0].z));
        }

        [Fact]
        public void APointCloudInstrumentKeepsItsDtmAndPointCloudLoggingOptionsThroughSaveAndLoad()
        {
            // DTM only while logging, the point cloud always: each option has its own key, so both read back as set.
            var file = System.IO.Path.Combine(Dir(), "I56 instrument.xml");
            var (dtm, pc) = W.Do(() =>
            {
                var saved = new NaviModel.NaviScan.Instruments.PointCloudInstrument { _onlineDTMOnlyLogging = true, onlinePCOnlyWhenLogging = false };
                var loaded = new NaviModel.NaviScan.Instruments.PointCloudInstrument();
                Assert.True(Alvetro.Common.ESerializer.ESerializer.Save(file, saved, true) && Alvetro.Common.ESerializer.ESerializer.Load(file, loaded, null));
                return (loaded._onlineDTMOnlyLogging, loaded.onlinePCOnlyWhenLogging);
            });
            Assert.Equal((true, false), (dtm, pc));
        }

        [Fact]
        public void TheOnlineCleaningPipelineEndsWhenItsLastScansAreDropped()
        {
            // Two steps, the second dropping every item (as a scan filter that removes a whole scan): ending the pipeline
            // while one item is in the second step and one waits for it ends it once both are dropped.
            var gate = new ManualResetEventSlim();
            var builder = new NaviModel.PipesAndFilters.PipeLineBuilder<string, string>();
            builder.AddStep<string, string>(s => s);
            builder.AddStep<string, string>(s => { gate.Wait(); return null; });
            var pipeline = builder.GetPipeline();
            bool terminated = false;
            pipeline.OnTerminated += () => terminated = true;
            pipeline.Execute("a");
            pipeline.Execute("b");
            Thread.Sleep(300);
            var wait = System.Threading.Tasks.Task.Run(() => pipeline.TerminateWait());
            Thread.Sleep(300);
            gate.Set();
            Assert.True(wait.Wait(5000));
            Assert.True(terminated);
        }
    }
}
