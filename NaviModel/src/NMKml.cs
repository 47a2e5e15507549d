using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Google Earth (KML) output of the project; its type name has its place in the project's type order. The
    /// log window's "kml" command writes the lines of the selected item, in longitude/latitude, to a .kml file
    /// with GoogleEarthFile, as the lines' own "Google Earth (*.kml)" export does.
    /// </summary>
    public class NMKml : ENMSelectable
    {
        public static string s_GetTypeName()
        {
            return "NMKml";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static void onKml()
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.LineExportKml)) return;
            ENMSelectable host = GlobalSingleton.DataModel.GetSelectedItem();
            if (host == null) return;
            PolylineCollectionParameters pcp = host.getPolylines();
            if (pcp.vv_m.Count == 0)
            {
                EMessageBox.Show("The object contains no lines", "Nothing to save", MessageIcon.Warning);
                return;
            }
            if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out SimpleGeodesy geodesy)) return;
            string fn = UI.GUI.saveFileDialog(host, ".kml", "Export Google Earth (*.kml)");
            if (fn == null) return;

            GoogleEarthFile gef = new GoogleEarthFile();
            foreach (var pcl in pcp.getLines())
            {
                var ll = pcl.getPoints().Select(p =>
                {
                    var a = geodesy.EN2LonLat_deg(new EVector2D(p));
                    return new EVector3D(a.x, a.y, p.z);
                }).ToList();
                gef.addPolyline_LL(ll, pcl.getName("Line"));
            }
            gef.Save(fn);
            EUtil.showFileReadyMessage(fn, "File successfully saved");
        }
    }
}
