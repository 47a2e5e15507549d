using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using NaviModel.ProjectStyles;
using SelroNor.WPF.GeodesyGUI;
using Xunit;
using static Tests.JobsC.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA4
{
    // F34: a datum shift set on the project, and a new project made with it.
    public class GeodesyJobs
    {
        static EVector3D EN(double lon, double lat) => W.Do(() => DM.GetGeodesy().WGS84LonLat2EN_m(new EVector3D(lon, lat, 0)));

        // Setup Geodesy's pickers are WPF windows, which Mono can't show (JobsA checks that stop); behind them the program
        // runs setGeodesy with the geodesy picked. Here the projection picked is ED50 / UTM 32N and then its datum shift ED50
        // to WGS 84 (1) (EPSG 1133, -87 -98 -121 m), each made as SelroNor's picker makes it from the line chosen. WGS 84
        // positions then land where PROJ puts them through that shift (values from PROJ: +towgs84 inverted, International
        // 1924, UTM 32). The start wizard's Create (WPF) runs createNewProject with its chosen geodesy: a project made with
        // the project's present one opens with the shift.
        [Fact]
        public void ADatumShiftSetOnTheProjectMovesWgs84PositionsAndANewProjectKeepsIt()
        {
            var ed50 = ReferenceSystemChoices.FromLine("23032 - ED50 / UTM zone 32N");
            Call(W.Do(() => DM), "setGeodesy", ed50, true);
            Assert.Equal(new[] { 500000.0, 6651566.7 }, new[] { EN(9, 60).x, EN(9, 60).y }.Select(v => System.Math.Round(v, 1)));

            var current = W.Do(() => SimpleGeodesy.Load(DM.GetGeodesy().Save()));
            var shift = ReferenceSystemChoices.DatumShifts(current).Single(s => s.ID == 1133);
            Call(DM, "setGeodesy", ReferenceSystemChoices.WithDatumShift(current, shift), true);
            var expected = new[] { (9.0, 60.0, 500083.15, 6651618.75), (10.5, 56.5, 592419.81, 6262944.30) };
            foreach (var (lon, lat, e, n) in expected)
            {
                Assert.Equal(e, EN(lon, lat).x, 1);
                Assert.Equal(n, EN(lon, lat).y, 1);
            }

            var style = ProjectStyle.createNewProject(Path.Combine(Dir(), "Shifted.nmp"), W.Do(() => DM.GetGeodesy().GetAlvetroReferenceSystem()), null, out string error);
            Assert.Null(error);
            string nmp = style.GetNMPfullpath();
            W.Command("utm 31 n");
            W.Menu("openToolStripButton");
            W.FileDialog(nmp);
            W.Until(() => DM._ProjectFilePath == nmp ? nmp : null);
            Assert.True(W.Do(() => DM.GetGeodesy().DatumShiftDefined));
            foreach (var (lon, lat, e, n) in expected)
            {
                Assert.Equal(e, EN(lon, lat).x, 1);
                Assert.Equal(n, EN(lon, lat).y, 1);
            }
        }
    }
}
