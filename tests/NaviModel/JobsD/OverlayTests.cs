using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsD
{
    // D26: overlays that the program reads itself, dropped as the program drops a file.
    public class OverlayTests
    {
        [Fact]
        public void ADroppedGpxTrackBecomesALineInTheProjectsGrid()
        {
            string fn = Jobs.File("Cable.gpx", "<gpx>\n<trk>\n<name>Cable 2</name>\n<trkseg>\n" +
                "<trkpt lat=\"59.900\" lon=\"10.700\"/>\n<trkpt lat=\"59.901\" lon=\"10.702\"/>\n<trkpt lat=\"59.903\" lon=\"10.705\"/>\n" +
                "</trkseg>\n</trk>\n</gpx>\n");
            var w = MainWindow.Instance;
            w.Drop(fn);
            var line = w.Until(() => GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == "Cable 2"));
            Assert.NotNull(line);
            var p = w.Do(() => line.m_vPointList_cm.ToList());
            Assert.Equal(3, p.Count);
            EVector2D en = w.Do(() => GlobalSingleton.DataModel.GetGeodesy().LonLat2EN_m(new EVector2D(10.705, 59.903)));
            Assert.Equal(en.x * 100, p[2].x, 3);
            Assert.Equal(en.y * 100, p[2].y, 3);
            Assert.True(p[1].y > p[0].y && p[1].x > p[0].x);
        }

        // .dis (and .pol .5pt .nmc .cdf), .etr, .rln and .wpt files go to loaders behind a program feature that the
        // licence table grants NaviModelProducer (the table is not in the sources; its stand-in grants none): each
        // drop runs to that check, which says which feature is missing, and adds nothing.
        [Fact]
        public void DropsBehindAProgramFeatureRunToTheFeatureCheck()
        {
            var w = MainWindow.Instance;
            foreach (var (name, feature) in new[] { ("Outline.dis", "LoadDisplayLine"), ("Dive.etr", "LoadTrack"), ("Survey.rln", "LoadRunline"), ("Targets.wpt", "LoadWayPoint") })
            {
                int nodes = w.Do(() => GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Count);
                w.Answer();
                w.Drop(Jobs.File(name, "\"L1\"\n1000.0,2000.0,-2\n1100.0,2000.0,-1\n"));
                Assert.True(w.Wait(() => w.Recent.Any(m => m.StartsWith("Missing Program Feature:") && m.Contains("\n" + feature + "\n"))), string.Join(" / ", w.Recent));
                Assert.Equal(nodes, w.Do(() => GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Count));
            }
        }
    }
}
