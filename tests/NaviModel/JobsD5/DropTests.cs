using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsD5
{
    // Drops of D26 (.eff pipes, .dig lines), G41 (pipe tracker .pip/.nep/.pt), G36/G37 (waypoint and runline XML) and
    // G39 (.m3 missions) into the main window, on files the tests write.
    public class DropTests
    {
        const double E0 = 500000, N0 = 6200000;

        static string File(string name, string text) => JobsD.Jobs.File(name, text);

        /// <summary>A value of the (internal) behaviour's model.</summary>
        static object Model(object behaviour, string name) => W.Do(() =>
        {
            var t = behaviour.GetType();
            while (t.GetProperty("EModel", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly) == null)
                t = t.BaseType;
            var model = t.GetProperty("EModel", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly).GetValue(behaviour);
            return Convert.ToDouble(model.GetType().GetProperty(name).GetValue(model));
        });

        /// <summary>The ASCII import form a drop opens for the files no loader took, closed.</summary>
        static void CloseAsciiImport() => W.Do(() =>
        {
            foreach (var f in Application.OpenForms.OfType<Form>().Where(f => f.GetType().Name.Contains("AsciiImport")).ToList())
                f.Close();
        });

        // A pipe file of format 1 (a header of KP range, flag distances, KP step and offsets, then per KP the pipe's and its
        // cover line's x y z): the drop reads it, then stops at LoadPipe; behind it the pipe is the one read.
        [Fact]
        public void D26_APipeFileDropStopsAtItsFeatureAndIsReadWithItsCoverLine()
        {
            var eff = File("Export.eff", "KP(0.0 - 0.2) Dist: [0;2] Delta=0.1 E=0 N=0 D=0\nKP Status Pipe_X Pipe_Y Pipe_Z Cover_X Cover_Y Cover_Z\n" +
                $"0.0 {E0} {N0} -20 {E0} {N0 + 2} -19.5 OK\n0.1 {E0 + 100} {N0} -21 {E0 + 100} {N0 + 2} -20.5 OK\n0.2 {E0 + 200} {N0} -22 {E0 + 200} {N0 + 2} -21.5 OK\n");
            W.Answer();
            W.Drop(eff);
            // (Every drop also meets the CAD loader's LoadCADFiles check first.)
            W.Until(() => W.Recent.FirstOrDefault(m => m.StartsWith("Missing Program Feature") && m.Contains("\nLoadPipe\n")));
            CloseAsciiImport();
            var pipe = W.Do(() => EPipeLineSaveLoad.LoadPipeLine(eff, DM.projectSettings?.flagSettings));
            Assert.Equal(new[] { (E0, N0, -20.0), (E0 + 100, N0, -21.0), (E0 + 200, N0, -22.0) }, W.Do(() => pipe.m_vPoints_cm.Select(p => (p.x / 100, p.y / 100, p.z / 100)).ToArray()));
            Assert.Equal(new[] { 0, 0.1, 0.2 }, W.Do(() => pipe.m_vKPList.ToArray()));
            var cover = W.Do(() => pipe.getSelectables<EFlagLine>().Single());
            Assert.Equal(EDigitizedLine.Types.Cover, W.Do(() => cover.m_type));
            Assert.Equal(N0 + 2, W.Do(() => cover.m_vPointList_cm[1].y / 100), 6);
        }

        // A pipe file of format 7 (the one Save writes) with a user defined flag line named "Top Up": its header columns
        // (spaces written as '_') are read back, so the line keeps its type and its distance.
        [Fact]
        public void D26_AUserFlagLineNamedWithACapitalUKeepsItsTypeAndDistance()
        {
            string Row(double kp, double e) => FormattableString.Invariant($"{kp:F5} Digitized OK Calc Exposed Calc {e:F6} {N0:F6} -20.000000 False 0.50000 {e:F3} {N0 + 3:F3} -19.500 False 0.00\n");
            var eff = File("UserFlag.eff", "#Alvetro Flag Format Version 7\n#FlagDist:[0m;3m] DealtKP:0.1 Diameter:0.5000\n#FlagColor:[-65536;]\n#Reversed: False\n#UserFlagZ: \n" +
                "#KP(km) BasedOn Status SSource Burial BSource Pipe_X Pipe_Y Pipe_Z Pipe_U Pipe_D UserDefined|Top_Up_X UserDefined|Top_Up_Y UserDefined|Top_Up_Z UserDefined|Top_Up_U DCC\n" +
                Row(0, E0) + Row(0.1, E0 + 100));
            var pipe = W.Do(() => EPipeLineSaveLoad.LoadPipeLine(eff, DM.projectSettings?.flagSettings));
            var flag = W.Do(() => pipe.getSelectables<EFlagLine>().Single());
            Assert.Equal(EDigitizedLine.Types.UserDefined, W.Do(() => flag.m_type));
            Assert.Equal(3.0, W.Do(() => flag.GetDistance()));
        }

        // A Kalman line file (.kal) has no reader: the drop hands it to the ASCII import, which stops at its feature.
        [Fact]
        public void D26_AKalmanLineFileGoesToTheAsciiImportsFeatureStop()
        {
            W.Answer();
            W.Drop(File("Filtered.kal", $"{E0} {N0} -10\n{E0 + 10} {N0} -10\n"));
            W.Until(() => W.Recent.FirstOrDefault(m => m.StartsWith("Missing Program Feature") && m.Contains("\nAsciiImporter\n")));
            CloseAsciiImport();
        }

        // Two line files (.dig: "#key=value" headers, then "x y z" lines in the #unit given) dropped as "Load Digitized
        // Lines" become two lines of their type, named after their files.
        [Fact]
        public void D26_DroppedLineFilesBecomeLinesOfTheirTypeAndUnit()
        {
            var a = File("Route north.dig", $"#unit=m\n#type=Cover\n{E0} {N0} -10\n{E0 + 50} {N0 + 20} -11\n");
            var b = File("Cable.dig", $"#unit=cm\n{E0 * 100} {N0 * 100} -1200\n{E0 * 100 + 3000} {N0 * 100} -1250\n{E0 * 100 + 6000} {N0 * 100 + 1000} -1300\n");
            W.Answer("Load Digitized Lines");
            W.Drop(a, b);
            EDigitizedLine Line(string name) => W.Until(() => DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == name));
            var north = Line("Route north");
            var cable = Line("Cable");
            Assert.Equal(EDigitizedLine.Types.Cover, W.Do(() => north.m_type));
            Assert.Equal(new[] { (E0, N0, -10.0), (E0 + 50, N0 + 20, -11.0) }, W.Do(() => north.m_vPointList_cm.Select(p => (p.x / 100, p.y / 100, p.z / 100)).ToArray()));
            Assert.Equal(new[] { (E0, N0, -12.0), (E0 + 30, N0, -12.5), (E0 + 60, N0 + 10, -13.0) }, W.Do(() => cable.m_vPointList_cm.Select(p => (p.x / 100, p.y / 100, p.z / 100)).ToArray()));
        }

        // Pipe tracker files dropped together as "Pipetracker": a .pip (time, east, north, KP, z, quality), a .nep (east,
        // north, z) and a .pt (the program's own binary, written by its PtFormat) add their records to the pipe tracker.
        [Fact]
        public void G41_PipetrackerPipNepAndPtFilesAddTheirRecords()
        {
            var pip = File("track.pip", $"2024:05:01:10:00:00.000 {E0 + 10}.00 {N0 + 20}.00 0.010 -20.50 16\n2024:05:01:10:00:01.000 {E0 + 11}.00 {N0 + 21}.00 0.011 -20.60 16\n");
            var nep = File("fixes.nep", $"{E0 + 30} {N0 + 40} -21.5\n{E0 + 31} {N0 + 41} -21.6\n{E0 + 32} {N0 + 42} -21.7\n");
            var pt = Path.Combine(Dir(), "saved.pt");
            var pc = new PipContainer();
            pc.AddRecord(new EVector3D((E0 + 50) * 100, (N0 + 60) * 100, -2250), 16, 0.05, new DateTime(2024, 5, 2, 8, 0, 0), new PtSource(pt, "saved.pt"), new Alvetro.GeneralObject.GPipe.MetaRecord());
            PtFormat.saveAsPt(pc, pt);
            W.Answer("Pipetracker");
            W.Drop(pip, nep, pt);
            var all = W.Until(() => DM.getSelectable<PipetrackerManager>()?.getAllRecords() is PipContainer c && c.Count >= 6 ? c : null);
            var points = W.Do(() => all.m_vPoints.Select(p => (Math.Round(p.x / 100, 2), Math.Round(p.y / 100, 2), Math.Round(p.z / 100, 2))).ToList());
            Assert.Equal(6, points.Count);
            Assert.Contains((E0 + 10, N0 + 20, -20.5), points);
            Assert.Contains((E0 + 32, N0 + 42, -21.7), points);
            Assert.Contains((E0 + 50, N0 + 60, -22.5), points);
        }

        // The pipe tracker's "Remove NaviModel flags" takes away NaviModel's own flags (NM rejected, bit 15; NM accepted,
        // bit 31) and keeps those set outside NaviModel (NaviEdit's spike detection, bit 11).
        [Fact]
        public void G41_RemoveNaviModelFlagsKeepsTheFlagsSetOutsideNaviModel()
        {
            var meta = new Alvetro.GeneralObject.GPipe.MetaRecord { nRejectionFlag = (1 << 11) | (1 << 15) | int.MinValue };
            var pc = new PipContainer();
            pc.AddRecord(new EVector3D(E0 * 100, (N0 + 500) * 100, -2000), 16, 0, new DateTime(2024, 5, 3, 9, 0, 0), new PtSource("flags.pt", "flags.pt"), meta);
            var mpt = W.Do(() => DM.GetPipeTrackerManager());
            W.Do(() => { mpt.LoadNewPipetrackerData(pc); mpt.onRecalculate(); });
            W.Answer("Yes");
            W.Context(mpt, "Remove NaviModel flags");
            Assert.True(W.Wait(() => W.Recent.Any(m => m.StartsWith("Remove NaviModel Flags"))));
            Assert.True(W.Wait(() => meta.nRejectionFlag == 1 << 11), "flag " + meta.nRejectionFlag);
        }

        // An attribute graph of the pipe tracker (here LAT, which a plain record does not carry) gives each record its own
        // value at its KP, NaN where the record has none.
        [Fact]
        public void G41_AttributeGraphKeepsEachRecordsValueAtItsKp()
        {
            var plain = new Alvetro.GeneralObject.GPipe.MetaRecord();
            var tss = new Alvetro.GeneralObject.GPipe.MetaDataTSS340 { fLat = 1.5f };
            var pc = new PipContainer();
            pc.AddRecord(new EVector3D(E0 * 100, (N0 + 600) * 100, -2000), 16, 0, new DateTime(2024, 5, 4, 9, 0, 0), new PtSource("graph.pt", "graph.pt"), plain);
            pc.AddRecord(new EVector3D((E0 + 1) * 100, (N0 + 600) * 100, -2000), 16, 0, new DateTime(2024, 5, 4, 9, 0, 1), new PtSource("graph.pt", "graph.pt"), tss);
            var mpt = W.Do(() => DM.GetPipeTrackerManager());
            W.Do(() => { mpt.LoadNewPipetrackerData(pc); mpt.onRecalculate(); });
            var values = W.Do(() =>
            {
                var vp = mpt.getValueProvider("LAT");
                var all = mpt.getAllRecords();
                double x = 0, y = 0;
                var byRecord = new System.Collections.Generic.Dictionary<object, (double, double)>();
                for (int i = 0; i < vp.getNumPoints(); i++)
                {
                    vp.getXY(i, ref x, ref y);
                    byRecord[all.m_vMeta[i]] = (x, y);
                }
                return (plain: byRecord[plain], tss: byRecord[tss], kpPlain: all.m_vKp[all.m_vMeta.IndexOf(plain)], kpTss: all.m_vKp[all.m_vMeta.IndexOf(tss)]);
            });
            Assert.True(double.IsNaN(values.plain.Item2));
            Assert.Equal(1.5, values.tss.Item2);
            Assert.Equal((values.kpPlain, values.kpTss), (values.plain.Item1, values.tss.Item1));
        }

        // The pipe tracker's "Reject Spikes..." at its strongest, 100 % (its dialog takes it), rejects every accepted point.
        [Fact]
        public void G41_RejectSpikesAtFullStrengthRejectsEveryPoint()
        {
            var pc = new PipContainer();
            for (int i = 0; i < 10; i++)
                pc.AddRecord(new EVector3D((E0 + i) * 100, N0 * 100, i == 5 ? -1500 : -2000), 16, i * 0.001, new DateTime(2024, 5, 1, 10, 0, i), new PtSource("spikes.pt", "spikes.pt"), new Alvetro.GeneralObject.GPipe.MetaRecord());
            var tool = Activator.CreateInstance(typeof(PipContainer).Assembly.GetType("NaviModel.RejectSpikesTool"), pc);
            Exception error = null;
            bool done = false;
            W.Form.BeginInvoke(new Action(() =>
            {
                try { tool.GetType().GetMethod("execute").Invoke(tool, null); }
                catch (System.Reflection.TargetInvocationException e) { error = e.InnerException; }
                done = true;
            }));
            W.Fill("Reject Spikes", ("Strength", "100"));
            Assert.True(W.Wait(() => done));
            Assert.Null(error);
            Assert.DoesNotContain(true, W.Do(() => pc.m_vMeta.Select(m => m.isAccepted()).ToArray()));
        }

        // A waypoint/runline XML file (its second line "<sls"): receiver drops whose id holds "Rx" become waypoints of
        // "<file>_Rx", tow lines become two-point runlines of "<file>_Tx".
        [Fact]
        public void G36_SlsXmlReceiversBecomeWaypointsAndTowLinesRunlines()
        {
            var xml = File("Spread.xml", "<?xml version=\"1.0\"?>\n<sls version=\"1\">\n<receiverdrops>\n" +
                $"<drop id=\"Rx1\"><position northing=\"{N0 + 10}\" easting=\"{E0 + 10}\"/></drop>\n" +
                $"<drop id=\"Rx2\"><position northing=\"{N0 + 20}\" easting=\"{E0 + 30}\"/></drop>\n" +
                $"<drop id=\"Spare\"><position northing=\"{N0 + 90}\" easting=\"{E0 + 90}\"/></drop>\n</receiverdrops>\n<towlines>\n" +
                $"<towline id=\"T1\"><sol><position northing=\"{N0}\" easting=\"{E0}\"/></sol><eol><position northing=\"{N0}\" easting=\"{E0 + 100}\"/></eol></towline>\n" +
                $"<towline id=\"T2\"><sol><position northing=\"{N0 + 50}\" easting=\"{E0}\"/></sol><eol><position northing=\"{N0 + 50}\" easting=\"{E0 + 100}\"/></eol></towline>\n" +
                "</towlines>\n</sls>\n");
            W.Answer("WaypointsRunlines XML file");
            W.Drop(xml);
            var rx = W.Until(() => DM.getSelectables<WaypointFile>().FirstOrDefault(f => f.Name == "Spread_Rx" && f.getSelectables<Waypoint>().Count == 2));
            Assert.Equal(new[] { ("Rx1", E0 + 10, N0 + 10), ("Rx2", E0 + 30, N0 + 20) }, W.Do(() => rx.getSelectables<Waypoint>().Select(p => (p.EModel.Name, p.Position.x, p.Position.y)).ToArray()));
            var tx = W.Until(() => DM.getSelectables<NMRunlineContainer>().FirstOrDefault(c => c.Name == "Spread_Tx"));
            var lines = W.Do(() => tx.getSelectables<NMRunline>().Select(l => l.EModel.Name + ": " + string.Join(" ", l.getPoints().Select(p => p.x + "," + p.y))).ToArray());
            Assert.Equal(new[] { $"T1: {E0},{N0} {E0 + 100},{N0}", $"T2: {E0},{N0 + 50} {E0 + 100},{N0 + 50}" }, lines);
        }

        // A waypoint/runline XML file with no tow lines gives its receivers and an empty "_Tx" folder, and the file dropped
        // with it is read too.
        [Fact]
        public void G36_SlsXmlWithoutTowLinesKeepsItsReceiversAndTheNextFileLoads()
        {
            string Sls(string rx, string towlines) => "<?xml version=\"1.0\"?>\n<sls version=\"1\">\n<receiverdrops>\n" +
                $"<drop id=\"{rx}\"><position northing=\"{N0 + 70}\" easting=\"{E0 + 70}\"/></drop>\n</receiverdrops>\n<towlines>\n{towlines}</towlines>\n</sls>\n";
            var rxOnly = File("RxOnly.xml", Sls("Rx7", ""));
            var next = File("Next.xml", Sls("Rx8", $"<towline id=\"T8\"><sol><position northing=\"{N0}\" easting=\"{E0}\"/></sol><eol><position northing=\"{N0}\" easting=\"{E0 + 80}\"/></eol></towline>\n"));
            W.Answer("WaypointsRunlines XML file");
            W.Drop(rxOnly, next);
            W.Until(() => DM.getSelectables<NMRunlineContainer>().FirstOrDefault(c => c.Name == "Next_Tx" && c.getSelectables<NMRunline>().Count == 1));
            Assert.Equal(new[] { "Rx7" }, W.Do(() => DM.getSelectables<WaypointFile>().Single(f => f.Name == "RxOnly_Rx").getSelectables<Waypoint>().Select(p => p.EModel.Name).ToArray()));
            Assert.Empty(W.Do(() => DM.getSelectables<NMRunlineContainer>().Single(c => c.Name == "RxOnly_Tx").getSelectables<NMRunline>()));
        }

        // A mission file (.m3) in the action-list format ("type" names the class): its Dive, Wait and Surface behaviours
        // become the mission's. (A Route's waypoints need the newer mission as their parent: README.)
        [Fact]
        public void G39_AMissionFileBecomesAMissionOfItsBehaviours()
        {
            var m3 = File("Survey.m3", "{\n\"mission_id\": \"M7\",\n\"actions\": [ { \"type\": \"NewBehaviors\", \"behaviors\": [\n" +
                "  { \"type\": \"Dive\", \"id\": \"1\", \"zmode\": \"depth\", \"z\": 25 },\n" +
                "  { \"type\": \"Wait\", \"id\": \"2\", \"minutes\": 5 },\n" +
                "  { \"type\": \"Surface\", \"id\": \"3\" }\n" +
                "] } ]\n}\n");
            W.Answer("Missions");
            W.Drop(m3);
            var mission = W.Until(() => DM.getSelectables<RovMission_Not_Used>().FirstOrDefault(m => m.EModel.Name == "Survey"));
            var behaviours = W.Do(() => mission.getSelectables<NaviModel.RovMission.MissionBehavior>());
            Assert.Equal(new[] { "RovDive", "RovWait", "RovSurface" }, behaviours.Select(b => b.GetType().Name));
            Assert.Equal(new[] { "1", "2", "3" }, behaviours.Select(b => b.Id));
            Assert.Equal(25.0, Model(behaviours[0], "z_m"));
            Assert.Equal(5.0, Model(behaviours[1], "time"));
            // The program's timer reaches the behaviours in the tree (their check runs every 100 ticks) and goes on.
            int Ticks() => (int)typeof(MainForm).GetField("_tickCounter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(W.Form);
            int start = W.Do(Ticks);
            Assert.True(W.Wait(() => Ticks() > start + 200, 60));
            Assert.Null(W.Failure);
        }
    }
}
