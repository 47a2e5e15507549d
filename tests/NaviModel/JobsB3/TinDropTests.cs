using System.IO;
using System.Linq;
using NaviModel;
using Xunit;
using static Tests.JobsB.Job;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsB3
{
    // Job C21: the program's TIN file (.tin), a LandXML surface and an .edm grid dropped together as "TIN model"
    // become three TIN surveys, each carrying its plane.
    public class TinDropTests
    {
        [Fact]
        public void C21_DroppedTinLandXmlAndEdmFilesBecomeTinsOfTheirPlanes()
        {
            var d = Dir();
            // .tin: points in metres, then triangles by point index; depth 10 + (e - E0).
            var tin = Path.Combine(d, "plan.tin");
            File.WriteAllText(tin, "#TINMODEL 1.0\n" + $"P {E0} {N0} 10\nP {E0 + 4} {N0} 14\nP {E0} {N0 + 4} 10\nP {E0 + 4} {N0 + 4} 14\nT 0 1 2\nT 1 3 2\n");
            // LandXML: "northing easting elevation" in metres; depth 20 + (n - N0).
            var xml = Path.Combine(d, "seabed.xml");
            File.WriteAllText(xml, "<?xml version=\"1.0\"?>\n<LandXML version=\"1.2\">\n<Units><Metric areaUnit=\"squareMeter\" linearUnit=\"meter\" volumeUnit=\"cubicMeter\"/></Units>\n" +
                "<Surfaces><Surface name=\"seabed\"><Definition surfType=\"TIN\"><Pnts>" +
                $"<P id=\"1\">{N0} {E0} -20</P><P id=\"2\">{N0} {E0 + 4} -20</P><P id=\"3\">{N0 + 4} {E0} -24</P><P id=\"4\">{N0 + 4} {E0 + 4} -24</P>" +
                "</Pnts><Faces><F>1 2 3</F><F>2 4 3</F></Faces></Definition></Surface></Surfaces>\n</LandXML>\n");
            // .edm: a header row of eastings, then a row per northing with its depths; 30 + (e - E0) / 2 + 1.5 (n - N0).
            var edm = Path.Combine(d, "grid.edm");
            File.WriteAllText(edm, $",{E0},{E0 + 2},{E0 + 4}\n{N0},30,31,32\n{N0 + 2},33,34,35\n");
            W.Answer("TIN model");
            W.Drop(tin, xml, edm);
            TinSurvey Tin(string name) => W.Until(() => DM.GetProjectManager(false).getSelectables<TinSurvey>().FirstOrDefault(x => x.EModel.Name == name));
            double Z(TinSurvey t, double e, double n) => W.Do(() => t.GetFastZ((E0 + e) * 100, (N0 + n) * 100));
            Assert.Equal(1250, Z(Tin("plan"), 2.5, 1), 0);
            Assert.Equal(2300, Z(Tin("seabed"), 1, 3), 0);
            var g = Tin("grid");
            Assert.Equal(3300, Z(g, 3, 1), 0);
            Assert.Equal(3250, Z(g, 0.5, 1.5), 0);
        }
    }
}
