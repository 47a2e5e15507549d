using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Drametix.MsgFormat;
using Drametix.SlimPos;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsH
{
    // H48: connect to Starfix: the folder is searched recursively; each folder with .pos files is a session, under
    // the folder that holds it as a project of the Starfix node (the importer files a source starfix://<session
    // folder>/<file>.pos under its session's name). The entry stops at the program-feature check (see below).
    public class StarfixTests
    {
        [Fact]
        public void AStarfixFolderGivesASessionPerFolderOfPosFilesUnderItsProject()
        {
            var w = MainWindow.Instance;
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sfx-" + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;
            foreach (var f in new[] { "P1/North/Line1.pos", "P1/North/Line2.pos", "P1/South/Line3.pos", "P2/Day2/Line7.pos", "Notes/readme.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
                File.WriteAllText(Path.Combine(root, f), "12:00:00.000 500000.00 6700000.00 0.00\r\n");
            }
            // The entry checks the program feature ConnectToStarfix, which the licence table (not in the sources)
            // grants no product: the job stops there with the program's message.
            w.Do(() => GlobalSingleton.DataModel.onConnectToStarfix(root));
            Assert.Contains(w.Messages, m => m.StartsWith("Missing Program Feature") && m.Contains("ConnectToStarfix"));

            // Behind that check, what the entry then runs: a folder with no .pos files adds nothing; the survey folder
            // gives the projects and sessions.
            var connect = typeof(DataModel).GetMethod("connectToStarfix", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False(w.Do(() => (bool)connect.Invoke(GlobalSingleton.DataModel, new object[] { Path.Combine(root, "Notes") })));
            Assert.Null(w.Do(() => GlobalSingleton.DataModel.getSelectable<StarfixRoot>()));
            Assert.True(w.Do(() => (bool)connect.Invoke(GlobalSingleton.DataModel, new object[] { root })));
            var tree = w.Do(() => GlobalSingleton.DataModel.getSelectable<StarfixRoot>()?.getChildren<StarfixSessionGroup>()
                .Select(p => p.GetName() + ":" + string.Join(",", p.getChildren<StarfixSession>().Select(s => s.GetName()).OrderBy(s => s)))
                .OrderBy(s => s).ToList());
            Assert.Equal(new[] { "P1:North,South", "P2:Day2" }, tree);
        }

        const double E0 = 500000, N0 = 6200000;

        /// <summary>A Starfix multibeam .pos file of one ping: three beams across the row n m north of N0, 10 to 12 m deep.</summary>
        static void Pos(string fn, double n)
        {
            var b = new DataDefinitionBuilder();
            b.Start();
            b.Add(FieldType.Double, FieldPurpose.TimeGps, 0, "Time");
            b.Add(FieldType.UInt32, FieldPurpose.ProcFlags, 0, "ProcFlags");
            b.Add(FieldType.SInt32, FieldPurpose.Normal, 0, "PingCounter");
            b.Add(FieldType.Single, FieldPurpose.Height, 0, "Tide");
            b.Add(FieldType.SInt16, FieldPurpose.MultibeamPerBeamFlags, 3, "MBEProcFlags");
            b.Add(FieldType.StructureStart, FieldPurpose.Normal, 3, "XYZ");
            b.Add(FieldType.Double, FieldPurpose.Easting, 0, "Easting");
            b.Add(FieldType.Double, FieldPurpose.Northing, 0, "Northing");
            b.Add(FieldType.Single, FieldPurpose.Depth, 0, "WaterDepth");
            b.Add(new Field(FieldType.StructureEnd));
            using (var w = new PosFileWriter(fn, b.Finish()))
            {
                var d = w.Definition;
                d.ObtainField("Time").Value = StarfixTime.FromDateTime(new DateTime(2024, 1, 2, 10, 0, 0, DateTimeKind.Utc));
                d.ObtainField("ProcFlags").Value = 0u;
                d.ObtainField("PingCounter").Value = 1;
                d.ObtainField("Tide").Value = 0f;
                foreach (var f in d.ObtainFields(d.ObtainField("MBEProcFlags")))
                    f.Value = (short)0;
                var beams = d.ObtainFields(d.ObtainField("XYZ"));
                for (int i = 0; i < beams.Count; i++)
                {
                    var xyz = beams[i].ObtainFields();
                    xyz[0].Value = E0 + i + 0.5;
                    xyz[1].Value = N0 + n;
                    xyz[2].Value = 10f + i;
                }
                w.WriteRecord();
            }
        }

        // H48 behind its feature check: a session's "Import MBE points to DTM..." reads its .pos files as the survey
        // sources starfix://<file> into a new model, filed under the session's name, with each file's soundings.
        [Fact]
        public void ASessionsPosFilesAreImportedIntoAModelWithTheirSoundings()
        {
            var w = MainWindow.Instance;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sfx-" + Guid.NewGuid().ToString("N").Substring(0, 8), "Block9")).FullName;
            Pos(Path.Combine(folder, "Line1.pos"), 0.5);
            Pos(Path.Combine(folder, "Line2.pos"), 2.5);
            var connect = typeof(DataModel).GetMethod("connectToStarfix", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(w.Do(() => (bool)connect.Invoke(GlobalSingleton.DataModel, new object[] { folder })));
            var session = w.Do(() => GlobalSingleton.DataModel.getSelectables<StarfixSession>().Single(g => g.GetName() == "Block9"));

            w.Answer("Just one model", "No, create a new model");
            w.Context(session, "Import MBE points to DTM...");
            var index = w.Dialog<Alvetro.DBIO.IndexDTMWindow>();
            w.Do(() =>
            {
                index.Controls.Find("NameTextBox", true)[0].Text = "block9";
                index.Controls.Find("CellSize_TextBox", true)[0].Text = "1";
                ((Button)index.AcceptButton).PerformClick();
            });
            var dtm = w.Until(() => GlobalSingleton.DataModel.GetSurveyManager(true).getSelectables<DBSurvey>()
                .FirstOrDefault(s => Path.GetFileNameWithoutExtension(s.tree?.db?.FileName ?? "") == "block9"), 120);
            Func<double, double, double> z = (e, n) => dtm.GetDTMZ((E0 + e) * 100, (N0 + n) * 100);
            Assert.True(w.Wait(() => z(0.5, 0.5) != int.MinValue && z(1.5, 2.5) != int.MinValue, 120));
            Assert.Equal(new double[] { 1000, 1200, 1100 }, w.Do(() => new[] { z(0.5, 0.5), z(2.5, 0.5), z(1.5, 2.5) }.Select(Math.Abs).ToArray()));
            Assert.Equal(int.MinValue, w.Do(() => z(0.5, 1.5)));
            Assert.Equal(new[] { "Block9" }, w.Do(() => dtm.tree.db.getSourceFiles().Select(dtm.tree.db.getFileName).ToArray()));
        }
    }
}
