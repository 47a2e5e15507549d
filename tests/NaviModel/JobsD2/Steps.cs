using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using Tests.NaviModelProgram;

namespace Tests.JobsD2
{
    // Steps of the D2 tests beside the window's own: the line a dropped .gpx makes (once per process).
    static class Steps
    {
        public static readonly double[][] LonLat = { new[] { 10.700, 59.900 }, new[] { 10.702, 59.901 }, new[] { 10.705, 59.903 } };

        static EDigitizedLine line;

        public static EDigitizedLine Line()
        {
            if (line != null) return line;
            string fn = Path.Combine(MainWindow.Dir(), "Export.gpx");
            File.WriteAllText(fn, "<gpx>\n<trk>\n<name>Export 1</name>\n<trkseg>\n" +
                string.Concat(LonLat.Select(p => $"<trkpt lat=\"{p[1]:F3}\" lon=\"{p[0]:F3}\"/>\n")) + "</trkseg>\n</trk>\n</gpx>\n");
            var w = MainWindow.Instance;
            w.Drop(fn);
            return line = w.Until(() => GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == "Export 1"));
        }

        /// <summary>The input vertex i in grid metres, as the program's geodesy puts it.</summary>
        public static EVector2D EN(int i) => MainWindow.Instance.Do(() => GlobalSingleton.DataModel.GetGeodesy().LonLat2EN_m(new EVector2D(LonLat[i][0], LonLat[i][1])));

        /// <summary>The line's export action (hidden when its feature is missing) as its menu item runs it.</summary>
        public static void Export(EDigitizedLine l, string item) => MainWindow.Instance.Form.BeginInvoke(new System.Action(() =>
            l.getPolylines().GetActionItems().OfType<NaviModel.ActionItems.ActionCollection>().First(c => c.Name == "Export")
                .Items.OfType<NaviModel.ActionItems.ActionItem>().First(a => a.Name == item).OnClick()));
    }
}
