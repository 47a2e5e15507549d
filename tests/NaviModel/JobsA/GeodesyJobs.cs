using System;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Xunit;
using static Tests.JobsA.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsA
{
    // F. Geodesy, in the main window behind the licence check.
    public class GeodesyJobs
    {
        static EVector3D EN(double lon, double lat) => W.Do(() => DM.GetGeodesy().LonLat2EN_m(new EVector3D(lon, lat, 0)));

        [Fact] // F35: the log command utm sets the project's projection to a WGS 84 UTM zone; "utm +" steps to the next zone.
        public void UtmCommandSetsTheProjectProjection()
        {
            W.Command("utm 32 n");
            var p = EN(9, 60);
            Assert.Equal(500000, p.x, 2);
            Assert.Equal(6651411.19, p.y, 1);
            Assert.Equal(0, EN(9, 0).y, 2);
            W.Command("utm +");
            Assert.Equal(500000, EN(15, 60).x, 2);
            Assert.True(EN(9, 60).x < 200000);
        }

        [Fact] // F35's own check: a zone outside 1..60 is refused and the projection stays.
        public void UtmCommandRefusesAZoneOutOfRange()
        {
            W.Command("utm 31 n");
            var before = EN(3, 45);
            W.Command("utm 61");
            Assert.Equal(before.x, EN(3, 45).x, 3);
            Assert.Equal(before.y, EN(3, 45).y, 3);
        }

        [Fact] // F35: the LLZ => XYZ converter writes <file>.xyz with E,N,Z in the project's projection, lines of 3 numbers only.
        public void LlzConverterWritesEastingNorthingHeight()
        {
            W.Answer();
            W.Command("utm 32 n");
            string fn = Path.Combine(Dir(), "points.llz");
            File.WriteAllText(fn, "lon lat h\n9 60 -12.5\n9 0 -3\n");
            W.Menu("LLZXYZConverter");
            W.FileDialog(fn);
            Assert.StartsWith("LLZ => XYZ: Files converted", W.Message("LLZ => XYZ"));
            var rows = File.ReadAllLines(fn + ".xyz").Select(l => l.Split(',').Select(double.Parse).ToArray()).ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { 500000, 6651411.2, -12.5 }, rows[0].Select(v => Math.Round(v, 1)));
            Assert.Equal(new[] { 500000, 0, -3.0 }, rows[1].Select(v => Math.Round(v, 1)));
        }

        [Fact] // F34: Setup Geodesy opens 024/SelroNor's WPF reference-system selector: under Mono it stops there, the projection stays.
        public void SetupGeodesyRunsToTheWpfSelector()
        {
            W.Command("utm 32 n");
            var e = Record.Exception(() => W.Do(() => NaviModel.Workspace.Functions.GetFunction("SetupGeodesy").Functionality(null)));
            Assert.IsType<MissingMethodException>(e?.GetBaseException());
            Assert.Equal(500000, EN(9, 60).x, 2);
        }
    }
}
