using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsC.Steps;

namespace Tests.JobsC
{
    // Jobs C24 (TPU/TPE) and C25 (GeoCoder mosaic) on a terrain model of two files with intensities, g1 (3 x 2 cells,
    // intensity 100 + 10 i + j) and g2 (the next 2 x 2 cells, intensity 7): both jobs hand its source files over to
    // outside parts, NaviEdit's blocks and the GeoCoder program.
    public class SurveyToolTests
    {
        static readonly Lazy<DBSurvey> Sonar = new Lazy<DBSurvey>(() => W.Dtm("sonar",
            Xyz("g1", 0, 3, 2, (i, j) => 30, (i, j) => 100 + 10 * i + j), Xyz("g2", 3, 2, 2, (i, j) => 31, (i, j) => 7)));

        // "GeoCoder" > "Mosaic" writes each source file's soundings with their intensities to an .edf file of the
        // GeoCoder folder (B0, B1), then starts GeoCoder's mosaic program on them, which is not installed here.
        [Fact]
        public void C25_MosaicWritesEachFilesIntensitiesThenStartsGeoCoder()
        {
            var s = Sonar.Value;
            W.Answer();
            W.Context(s, "GeoCoder", "Mosaic");
            Assert.Contains("GeoCoderMosaic.exe not found", W.Message("GeoCoder"));
            string dir = Path.Combine(DataModel.getTempFolder(), "ALVETRO", "GeoCoder");
            var b0 = File.ReadAllLines(Path.Combine(dir, "B0.edf"));
            var b1 = File.ReadAllLines(Path.Combine(dir, "B1.edf"));
            Assert.Equal("# Source " + W.Do(() => s.tree.db.getExternalPath(s.getSelectables<DBSurveyFile>()[0].fileID)), b0[1]);
            Assert.Equal(6, b0.Count(l => l.Split(' ').Length == 5));
            Assert.Contains(FormattableString.Invariant($"{E0 + 2.5:F2} {N0 + 1.5:F2} 30.00 121 0.00"), b0);
            Assert.Equal(4, b1.Count(l => l.EndsWith(" 7 0.00")));
        }

        // "TPU" > "Calculation..." stops at its TPU feature check without a word; behind it the job opens the model's
        // sources as NaviEdit blocks (openNaviEditBlocksInDb), and files are none: it says so and finds no block.
        [Fact]
        public void C24_TpuFindsNoNaviEditBlocksInAModelOfFiles()
        {
            var s = Sonar.Value;
            W.Answer();
            W.Context(s, "TPU", "Calculation...");
            Assert.False(W.Wait(() => W.Recent.Length > 0 || Application.OpenForms.OfType<NaviModel.TPUTPE.TPUCalculationForm>().Any(), 3));
            var blocks = (System.Collections.IList)Call(s, "openNaviEditBlocksInDb");
            Assert.Empty(blocks);
            Assert.Contains("Not a NaviEdit block URL: ", W.Message("Error reading block"));
        }

        // "Statistics" > "Vertical uncertainty analysis..." compares an "E N Z angle" file with the model (30 m here):
        // its USACE rows give the file's mean difference from the model (0.5 m) in US survey feet.
        [Fact]
        public void C18_VerticalUncertaintyGivesTheMeanDifferenceInUsSurveyFeet()
        {
            var s = Sonar.Value;
            string fn = Path.Combine(Dir(), "check.xyz");
            File.WriteAllText(fn, FormattableString.Invariant($"{E0 + 0.5} {N0 + 0.5} 30.5 10\n{E0 + 1.5} {N0 + 1.5} 30.5 -10\n"));
            W.Context(s, "Statistics", "Vertical uncertainty analysis...");
            W.FileDialog(fn);
            var t = Type("NaviModel.PerformanceTest");
            var pt = W.Until(() => W.Do(() => s.m_Children.Cast<object>().FirstOrDefault(t.IsInstanceOfType)));
            t.GetField("useUSACE", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pt, true);
            string rows = null;
            Assert.True(W.Wait(() => (rows = W.Do(() =>
            {
                var g = new SelroNor.dynamicGridContent { currentClientObject = pt };
                Call(pt, "localGetDynamicGrid", g);
                return string.Join("; ", Enumerable.Range(0, g.Count).Select(i => g[i].DisplayName + "=" + g[i].val));
            })).Contains("Mean difference=1.640;"), 30), rows);
        }
    }
}
