using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG.Steps;
using static Tests.JobsD.Jobs;

namespace Tests.JobsG
{
    // G41: pipes.
    public class PipeTests
    {
        static readonly (double e, double n, double z)[] Route = { (500100.0, 6640000.0, -120.5), (500150.0, 6640050.0, -121.0), (500230.0, 6640080.0, -119.8) };

        // A UKOOA P5/94 record: the position fields the reader checks, then easting, northing and depth at columns 46-69.
        static string P(double e, double n, double z) =>
            ("PEXPORT A".PadRight(17) + "12345678" + "123456.78" + "N" + "0123456.78" + "E" + e.ToString("F1", CultureInfo.InvariantCulture).PadLeft(9) +
             n.ToString("F1", CultureInfo.InvariantCulture).PadLeft(9) + z.ToString("F1", CultureInfo.InvariantCulture).PadLeft(6)).PadRight(80) + "\n";

        [Fact] // A dropped P5/94 file becomes a pipe with the header's name and diameter (12 inch) and the records' positions.
        public void DroppedUkooaP594FileBecomesAPipe()
        {
            W.Answer("UKooa", "Use Project Geodesy");
            W.Drop(File("export.p594", "H31 PIPELINE NAME".PadRight(32) + "Export line A\n" + "H32 PIPE DIAMETER".PadRight(32) + "12 inch\n" +
                string.Concat(Route.Select(p => P(p.e, p.n, p.z)))));
            var pipe = W.Until(() => DM.getSelectables<EUkooaP5Pipe>().FirstOrDefault(x => x.Source == "export.p594"));
            Assert.Equal("Export line A", pipe.Name);
            Assert.Equal(0.3048, pipe.Diameter, 6);
            var points = W.Do(() => pipe.Coordinates.m_vPoints.ToList());
            Assert.Equal(Route.Length, points.Count);
            for (int i = 0; i < Route.Length; i++)
                Assert.Equal((Route[i].e, Route[i].n, Route[i].z), (points[i].x, points[i].y, points[i].z));
        }

        [Fact] // The reader's own check: records with no header ask whether to use the project's geodesy; Cancel adds nothing.
        public void UkooaFileWithoutHeaderIsDroppedOnCancel()
        {
            int pipes = W.Do(() => DM.getSelectables<EUkooaP5Pipe>().Count);
            W.Answer("UKooa", "Cancel");
            W.Drop(File("bare.p594", P(500100, 6640000, -120) + P(500200, 6640000, -121)));
            Assert.Contains("no Header records", W.Message("Missing Geodesy Definition"));
            Assert.Equal(pipes, W.Do(() => DM.getSelectables<EUkooaP5Pipe>().Count));
        }

        [Fact] // New Digitized Pipe asks the project's pipe diameter (inches, kept in cm), adds a pipe line and stops at the
        // EditDigitizedLines feature check before the mouse digitises; a cover takes the same diameter without asking;
        // New Pipe stays refused without the pipe dongle; Snap Pipe needs a runline.
        public void PipeToolsAddPipeAndCoverLinesAndStopAtTheirChecks()
        {
            W.Answer();
            NewDigitizedPipe("16");
            Assert.Contains("\nEditDigitizedLines\n", W.Message("Missing Program Feature"));
            Assert.Equal(40.64, W.Do(() => DM.projectSettings.pipeSettings.m_dDiameter_cm), 3);
            W.Menu("newdigitizedcover");
            Assert.True(W.Wait(() => DM.getSelectables<EDigitizedLine>().Count(l => l.m_type == EDigitizedLine.Types.Cover) == 1));
            Assert.Equal(1, W.Do(() => DM.getSelectables<EDigitizedLine>().Count(l => l.m_type == EDigitizedLine.Types.Pipe)));
            Assert.Equal(0, W.Do(() => Application.OpenForms.OfType<EditBoxDialog>().Count()));

            W.Menu("newpipe");
            W.Message("No Valid Pipe Dongle found");
            W.Menu("snappipe");
            Assert.Equal("Can't snap: No runline in project!", W.Message("Can't snap"));
        }

        [Fact] // The ASCII import's "Pipe" (as the import form runs it): a template with no seabed marker columns gives the
               // pipe its points and no flag lines.
        public void PipeImportWithoutMarkerColumnsAddsNoFlagLines()
        {
            string fn = File("pipe.txt", string.Concat(Route.Select(p => FormattableString.Invariant($"{p.e} {p.n} {p.z}\n"))));
            var pipe = W.Do(() =>
            {
                var b = ((System.Collections.Generic.List<EImportableBuilder>)Call(DM, "getImportables")).Single(x => x.GetObjectName() == "Pipe");
                var t = (PipeImporter.ImportTemplate)b.CreateImportableTemplate();
                (t.m_sE, t.m_sN, t.m_sZ) = ("1", "2", "3");
                b.CreateImportableInstance().LoadFromTemplate(t, fn);
                return DM.GetPipesManager(true).getSelectables<EPipeLine>().Last();
            });
            Assert.Equal(Route.Length, W.Do(() => pipe.m_vPoints_cm.Count));
            Assert.Empty(W.Do(() => pipe.getSelectables<EFlagLine>()));
        }

        [Fact] // The interactive pipe finder is drawn and ticked while open; its Close takes it out of both lists.
        public void AClosedPipeFinderIsNoLongerDrawnOrTicked()
        {
            var finder = W.Do(() => new PipeAutoDetectorParameters(null));
            W.Do(() => finder.Show(W.Form, false));
            var form = W.Settings("Interactive pipe finder");
            Assert.True(W.Do(() => Listed("drawObjects", finder) && Listed("timerTargets", finder)));
            W.Do(() => Click(form, "Close"));
            Assert.False(W.Do(() => Listed("drawObjects", finder) || Listed("timerTargets", finder)));
        }

        static bool Listed(string list, object o) => ((System.Collections.Generic.List<WeakReference>)typeof(DataModel)
            .GetField(list, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(DM)).Any(r => r.Target == o);
    }
}
