using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.DBIO;
using NaviModel;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsC
{
    /// <summary>
    /// Steps of the C job tests beside the main window's own: survey files on a 1 m grid, a boundary line dropped as a
    /// GPX track, and a method the program runs after a check or a click started (by reflection where it is not public).
    /// </summary>
    static class Steps
    {
        public const double E0 = 500000, N0 = 6200000;
        static readonly CultureInfo C = CultureInfo.InvariantCulture;

        /// <summary>
        /// An "E N Z" file of w x h soundings at the centres of 1 m cells from (E0 + e, N0), z = z(i, j) (none where NaN);
        /// with intensities an "E N Z I" file (.xyzi).
        /// </summary>
        public static string Xyz(string name, double e, int w, int h, Func<int, int, double> z, Func<int, int, double> intensity = null)
        {
            var s = new StringBuilder();
            for (int i = 0; i < w; i++)
                for (int j = 0; j < h; j++)
                    if (!double.IsNaN(z(i, j)))
                        s.AppendFormat(C, "{0:F2} {1:F2} {2:F3}{3}\n", E0 + e + i + 0.5, N0 + j + 0.5, z(i, j), intensity == null ? "" : " " + intensity(i, j).ToString(C));
            string fn = Path.Combine(Dir(), name + (intensity == null ? ".xyz" : ".xyzi"));
            File.WriteAllText(fn, s.ToString());
            return fn;
        }

        /// <summary>A GPX track through the (E0 + e, N0 + n) points, dropped; the line the program makes of it.</summary>
        public static EDigitizedLine Line(string name, params (double e, double n)[] points)
        {
            var s = new StringBuilder("<gpx>\n<trk>\n<name>" + name + "</name>\n<trkseg>\n");
            foreach (var (e, n) in points)
            {
                var ll = W.Do(() => DM.GetGeodesy().EN2LonLat_deg(new EVector2D(E0 + e, N0 + n)));
                s.AppendFormat(C, "<trkpt lat=\"{0:R}\" lon=\"{1:R}\"/>\n", ll.y, ll.x);
            }
            string fn = Path.Combine(Dir(), name + ".gpx");
            File.WriteAllText(fn, s + "</trkseg>\n</trk>\n</gpx>\n");
            W.Drop(fn);
            return W.Until(() => DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == name));
        }

        /// <summary>Starts the (non-public) method of the object on the window's thread, not waiting (it may open dialogs).</summary>
        public static void Start(object o, string method, params object[] args) =>
            W.Form.BeginInvoke(new Action(() => o.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args)));

        /// <summary>A type of the program's assembly by its full name (for its internal classes).</summary>
        public static Type Type(string name) => typeof(DataModel).Assembly.GetType(name, true);
    }
}
