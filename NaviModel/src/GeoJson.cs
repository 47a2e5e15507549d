/*
 * Exports a selected map object to a GeoJSON text file. An instance holds its host selectable
 * through a reference, asks the user for a file name and, depending on the export, a minimum
 * segment length or a zone type, then writes the text built by the static methods. Those methods
 * assemble the JSON by string concatenation: lines become LineString features, boundary loops
 * become Polygon features, and single positions become Point features. Projected positions go
 * through the data model's geodesy (EN2LonLat_deg) before writing, and a conversion exception is
 * logged while the export goes on with whatever was converted. Small helpers return property
 * fragments, such as hex colours and names, that are spliced into each feature's "properties"
 * object.
 */
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;
using NaviModel.Geofences;
using Alvetro.Utils;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataModel = NaviModel.DataModel;
using NaviModel.MissionPlan.MissionItems;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// Each instance method works on the one host given to the constructor, while the static
    /// builders take their selectable as an argument, so they can be called without an instance.
    /// </summary>
    public class GeoJson
    {
        /// <summary>
        /// The user picks one of these values in the polygon export dialog. Its friendly name is
        /// used both as a property key and in the FeatureCollection name.
        /// </summary>
        public enum geoJsonPolygonType
        {
            [Extensions.FriendlyName("Survey Zone")]
            survey,
            [Extensions.FriendlyName("Exclusion Zone")]
            exclusion,
            [Extensions.FriendlyName("Confinement Zone")]
            inclusion,
        }

        //we used reference so that it's possible to save project after polygon ref has been lost from it's original parent
        public ENMSelectable _host { get => hostRef.Target; set => hostRef.Target = value; }
        /// <summary>
        /// Every instance method reads the host through this reference, including the match against
        /// exclusion zones.
        /// </summary>
        NMReference<ENMSelectable> hostRef = new NMReference<ENMSelectable>() { RequiredInTree = false };

        public GeoJson(ENMSelectable sel)
        {
            _host = sel;
        }

        public void SaveAsGeoJson()
        {
            // The early return happens only when the line count is exactly zero and the host is
            // not a Waypoint. A null host or a null link in the chain compares false, so the
            // method carries on to the dialogs.
            if (_host?.getPolylines()?.getLines()?.Count == 0 && !(_host is Waypoint))
                return;

            // A null result means the user cancelled the dialog, and nothing is written.
            string fileName = EFile.saveFileDialog("GeoJSON (*.geojson)|*.geojson");
            if (fileName == null)
                return;

            // The default of 1 is used as is for Waypoints and for hosts whose first line has a
            // single point, because no prompt is shown for them.
            double minSegmentLength_m = 1;
            if (!(_host is Waypoint))
            {
                if (_host?.getPolylines().getLines()[0].getPoints().Count > 1)
                {
                    // If the user cancels this prompt, the method returns before any file is
                    // created.
                    if (!EUtil.GetUserValueUseXYUnit("Minimum Segment Length", "GeoJSON Export Runline", ref minSegmentLength_m, "minSegmentLengthGeoJson")) //ask for minimum length of a segment
                    {
                        return;
                    }
                }
            }

            if (string.IsNullOrEmpty(fileName))
                return;

            StreamWriter sw = EFile.writeFile(fileName);
            if (sw == null)
                return;

            // The whole document is built in memory first and then written in one call.
            string file = GetGeoJsonCollection(_host, minSegmentLength_m);
            sw.WriteLine(file);

            sw.Close();

            if (!string.IsNullOrEmpty(fileName))
                EUtil.showFileReadyMessage(fileName, "File successfully saved", true, true);
        }

        public static string GetGeoJsonCollection(ENMSelectable _host, double minSegmentLength_m)
        {
            // If the host yields an empty string, the result is still a FeatureCollection, with an
            // empty "features" array.
            return "{ \"type\": \"FeatureCollection\"," +
                    "\"features\": [" +
                    GetGeoJsonCoordinates(_host, minSegmentLength_m)
                    + "]}";
        }

        public static string GetGeoJsonCoordinates(ENMSelectable _host, double minSegmentLength_m)
        {
            if (_host == null)
                return "";

            // The listed host types each build their own feature text. Every other selectable
            // falls through to the generic LineString built below.
            if (_host is NMRunline)
                return (_host as NMRunline).GetGeoJsonCoordinates(minSegmentLength_m);
            else if (_host is NMRunlineContainer)
                return (_host as NMRunlineContainer).GetGeoJsonCoordinates(minSegmentLength_m);
            else if (_host is EDigitizedLine)
                return (_host as EDigitizedLine).GetGeoJsonCoordinates(minSegmentLength_m);
            else if (_host is Waypoint)
                return (_host as Waypoint).GetGeoJsonCoordinates(minSegmentLength_m);
            else if (_host is WaypointFile)
                return (_host as WaypointFile).GetGeoJsonCoordinates(minSegmentLength_m);
            else
            {
                List<EVector3D> poly = _host.getPolylineCollectionLine();
                if (poly == null || poly.Count == 0)
                    return "";

                List<int> idx = new List<int>();
                // The 3D polyline is flattened to 2D and thinned with minSegmentLength_m as the
                // distance threshold. The indices returned through idx are not read here.
                List<EVector2D> poly2d = Geometry.simplifyPolylineMinDistance(Geometry.ConvertTo2D(poly).ToList(), minSegmentLength_m, ref idx);
                if (poly2d == null)
                {
                    return "";
                }
                List<EVector2D> pRadians = new List<EVector2D>();
                try
                {
                    pRadians = poly2d.Select((o => {
                        // Each point is scaled by 0.01 before conversion, the same scaling the
                        // point export applies to its _cm centre. If no data model or geodesy is
                        // available, the unconverted point is kept.
                        EVector2D lb2d = GlobalSingleton.DataModel?.GetGeodesy()?.EN2LonLat_deg(o * 0.01);
                        if (lb2d != null)
                        {
                            return new EVector2D(lb2d.x, lb2d.y);
                        }
                        return o; })).ToList();
                }
                catch (Exception ex)
                {
                    // On an exception, pRadians is left as the empty list it was given above, so
                    // the feature is written with an empty coordinate array.
                    GlobalSingleton.LogError("Exporting Geojson failed, converting to lat lon");

                    ECrashLog.writeLogLine(ex.ToString());
                }
                string collection;
                ETopping top = _host.m_Parent as ETopping;
                // The "collection" property is added only when the parent is an ETopping. Its
                // value is the file name of the topping's file, and it carries a leading comma so
                // it can follow "name".
                collection = top != null ? $",\"collection\":\"{Path.GetFileName(top.selFileInfo.filepath)}\"" : "";
                string txt = "{\"type\": \"Feature\"," +
                    $"\"properties\": {{\"name\": \"{_host.EModel.Name}\"{collection}}}," +
                    "\"geometry\": { " +
                    "\"type\": \"LineString\"," +
                    "\"coordinates\": [ ";



                for (int i = 0; i < pRadians.Count(); i++)
                {
                    EVector2D p = pRadians[i];
                    // Each point is written x then y, which GeoJSON reads as longitude then
                    // latitude. The comma is left off after the last point, and a newline follows
                    // every point.
                    txt += "[" + p.x.ToString(CultureInfo.InvariantCulture) + "," + p.y.ToString(CultureInfo.InvariantCulture) + "]" + (i == pRadians.Count - 1 ? "" : ",") + "\n";
                }
                // This closes the coordinates array, the geometry and the feature.
                txt += "]}}"; //line and geometry end
                return txt;
            }
        }

        public void SaveExclusionZoneAsGeoJSON(DataModel.programFeatures feature)
        {
            if (!DataModel.CheckProgramFeature(true, feature)) return;

            ExclusionZonesManager exMan = GlobalSingleton.DataModel.GetManager<GeofencesManager>().GetChild<ExclusionZonesManager>();

            // Only the first zone whose _hostRef equals the host's GUID is exported.
            ExclusionZone current = exMan?.getSelectables<ExclusionZone>().FirstOrDefault(o => { return o._hostRef.Equals(_host.GUID); });

            if (current == null)
            {
                return;
            }

            string fileName = EFile.saveFileDialog("GeoJSON (*.geojson)|*.geojson");
            if (fileName == null)
                return;

            StreamWriter sw = EFile.writeFile(fileName);
            if (sw == null)
                return;

            // The zone itself is passed instead of the host, so the feature names come from the
            // zone's HostNames.
            string file = GetGeoJsonGeoFenceZoneCoordinatesAsFeatureCollection(current, geoJsonPolygonType.exclusion);
            sw.WriteLine(file);

            sw.Close();

            if (!string.IsNullOrEmpty(fileName))
                EUtil.showFileReadyMessage(fileName, "File successfully saved", true, true /*reveal in explorer*/);
        }

        public void SavePolygonGeoJsonAs(DataModel.programFeatures feature)
        {
            try
            {
                if (!DataModel.CheckProgramFeature(true, feature)) return;

                string path = EFile.saveFileDialog("GeoJSON (*.geojson)|*.geojson");
                if (path == null)
                    return;
                StreamWriter sw = EFile.writeFile(path);
                if (sw == null)
                    return;

                string file = GetPolygonCoordinates();
                sw.WriteLine(file);

                sw.Close();

                if (!string.IsNullOrEmpty(path))
                    EUtil.showFileReadyMessage(path, "File successfully saved", true, true);
            }
            catch (Exception ex)
            {
                // Any exception from the dialogs, the writing or the text building ends here as an
                // error box. Nothing is rethrown.
                EMessageBox.ShowError("E876: " + ex.Message, "Error saving GeoJSON");
            }
        }


        class GeoJsonPolygonTypeSelector : AutoForm.Host
        {
            /// <summary>
            /// The field starts as survey, the enum's zero value, and RadioEnum writes the user's
            /// choice back into it.
            /// </summary>
            public geoJsonPolygonType g;
            public void ExposeGui(AutoControl.Handler v)
            {
                v.RadioEnum("Polygon Type", ref g);
            }
        }

        protected virtual string GetPolygonCoordinates()
        {
            GeoJsonPolygonTypeSelector polygonTypeSelector = new GeoJsonPolygonTypeSelector(); //initialisijem sucelje za izbor tipa u geojson-u

            //starting new form to get the type of the resulting polygon
            if (new AutoForm(polygonTypeSelector, "Select Polygon Type", 300).ShowDialog(GlobalSingleton.MF) == false)
            {
                // Cancelling returns an empty string, which SavePolygonGeoJsonAs writes to the
                // file it has already opened.
                return "";
            }

            geoJsonPolygonType geoConfitType = polygonTypeSelector.g; //popunjavamo varijablu za tip geojson-a

            // For example, two boundary loops produce a named FeatureCollection, while a single
            // loop produces one bare Feature object.
            if (_host.getPolylineCollectionBoundaryLoops(1).Count > 1)
            {
                return GetGeoJsonGeoFenceZoneCoordinatesAsFeatureCollection(_host, geoConfitType);
            }
            else
            {
                return GeoJsonGeoFenceZoneCoordinatesAsFeatures(_host, geoConfitType);
            }
        }

        public static string GetGeoJsonGeoFenceZoneCoordinatesAsFeatureCollection(ENMSelectable _host, geoJsonPolygonType polygonType)
        {
            // The collection name joins the host name and the type's friendly name. For example, a
            // host named "Area" exported as exclusion gives "Area Exclusion Zone".
            return "{ \"type\": \"FeatureCollection\"," +
                    "\"properties\": " + "{\"Name\": \"" + _host.EModel.Name + " " + polygonType.FriendlyName() + "\"}" + "," +
                    "\"features\": [\n" +
                    GeoJsonGeoFenceZoneCoordinatesAsFeatures(_host, polygonType)
                    + "]}";
        }

        public static string GeoJsonGeoFenceZoneCoordinatesAsFeatures(ENMSelectable _host, geoJsonPolygonType polygonType)
        {
            string txt = "";
            // Loop points are passed to EN2LonLat_deg as they are, without the 0.01 scaling
            // applied in the line export.
            List<List<EVector3D>> bound = _host.getPolylineCollectionBoundaryLoops(1);
            List<List<EVector2D>> pRadians = new List<List<EVector2D>>();
            try
            {
                foreach (List<EVector3D> item in bound)
                {
                    // Distinct removes every repeated vertex, not only neighbouring ones. This
                    // includes a closing copy of the first point, so the ring is closed again when
                    // it is written.
                    List<EVector2D> p1 = item.Select(pp =>
                    {
                        EVector3D lb = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(pp);
                        return new EVector2D(lb.x, lb.y);
                    }).Distinct().ToList();
                    pRadians.Add(p1);
                }
            }
            catch (Exception ex)
            {
                // Loops converted before the failure are kept, and the loop that threw and any
                // after it are dropped.
                GlobalSingleton.LogError("Exporting Geojson failed, converting to lat lon");

                ECrashLog.writeLogLine(ex.ToString());
            }
            for (int poly = 0; poly < pRadians.Count; poly++)
            {
                string sname = _host.EModel.Name.ToString(CultureInfo.InvariantCulture);

                // Names default to the host's boundary children, and an ExclusionZone supplies its
                // HostNames instead. When the list is not empty, it needs an entry for every loop
                // index, because it is indexed by poly.
                List<string> names = _host.GetChildren<ENMSelectable>().Where(o => o.isBoundary()).Select(o => o.EModel.Name.ToString(CultureInfo.InvariantCulture)).ToList();
                if (_host is ExclusionZone zone)
                {
                    names = zone.HostNames; 
                }
                if (names.Any())
                    sname = names[poly].ToString(CultureInfo.InvariantCulture);

                List<EVector2D> p = pRadians[poly];
                txt += "\n{\"type\": \"Feature\",";
                txt += $"\"properties\": {{\"Name\": \"{sname}\", {GetGeofenceZoneProperties(_host, polygonType)}}},";
                txt += "\"geometry\": { \"type\": \"Polygon\",";
                txt += "\"coordinates\": [ [ ";

                for (int i = 0; i < p.Count(); i++)
                {
                    EVector2D P = p.ElementAt(i);
                    txt += "[" + P.x.ToString(CultureInfo.InvariantCulture) + "," + P.y.ToString(CultureInfo.InvariantCulture) + "]" + (i == p.Count - 1 ? "" : ",");
                }
                // Example: a square stored as five points with a closing copy becomes four
                // distinct points, and the first point is appended again so five are written.
                // Rings of two or fewer points are left open.
                if (p.Count > 2)
                    if (!p.First().Equals(p.Last()))
                    {
                        EVector2D PP = p.First();
                        txt += ",[" + PP.x.ToString(CultureInfo.InvariantCulture) + "," + PP.y.ToString(CultureInfo.InvariantCulture) + "]";
                    }
                txt += "]]}"; //coordinates line and geometry end
                // A comma separates features, and none follows the last one.
                txt += "}" + (poly == pRadians.Count - 1 ? "" : ",");
            }
            return txt;
        }

        public static string GetGeofenceZoneProperties(ENMSelectable n, geoJsonPolygonType polygonType)
        {
            // Every case overwrites this initial value, so white is reached only by a value
            // outside the three defined types.
            Color c = ExclusionZone.MyColor;
            switch (polygonType)
            {
                case geoJsonPolygonType.survey:
                    c = Color.LightGreen;
                    break;
                case geoJsonPolygonType.exclusion:
                    c = ExclusionZone.MyColor;
                    break;
                case geoJsonPolygonType.inclusion:
                    c = Color.Yellow;
                    break;
                default:
                    c = Color.White;
                    break;
            }

            // For inclusion the result is a flag keyed by the friendly name with a leading space,
            // " Confinement Zone": "True", followed by the style properties with colour #FFFF00.
            return "\" " + polygonType.FriendlyName() + "\": \"True\", " +
                GetAreaProperties(c);
        }

        public static string GetAreaProperties(Color c)
        {
            // Only RGB is used and alpha is dropped. X2 gives two uppercase hex digits per
            // channel, so Color.Yellow (255, 255, 0) becomes #FFFF00.
            string hex = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            return "\"stroke\": \"" + hex + "\"," +
                "\"stroke-width\": \"2\"," +
                "\"fill\": \"" + hex + "\"," +
                "\"fill-opacity\": \"0.3\"";
        }

        public static string GetWaypointProperties(ENMSelectable sel)
        {
            // A selection that is not a Waypoint gets a white marker and no radius.
            Color c = Color.White;
            double r = 0;
            if (sel is Waypoint)
            {
                var wp = sel as Waypoint;
                c = wp.WPColor;
                r = wp.Radius_m;
            }

            string txt = "";
            var mwp = sel.m_Parent as MissionWaypoint;
            if (mwp != null)
            {
                txt = GetMissionWaypointProperties(mwp);
            }
            string hex = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            // The parent must be non-null, because its name is read directly. The Radius property
            // is left out when r is 0.
            return $"\"Collection\": \"{sel.m_Parent.EModel.Name}\", \"Name\": \"{sel.EModel.Name}\", " +
                (r == 0 ? "" : $"\"Radius\": \"{r}\", ") +
                $"\"marker-color\": \"{hex}\"," +
                $"\"marker-size\": \"medium\"," +
                $"\"marker-symbol\": \"{txt}\"";
        }

        public static string GetMissionWaypointProperties(ENMSelectable sel)
        {
            string txt = "";
            if (sel is MissionWaypoint)
            {
                var mwp = sel as MissionWaypoint;
                // The leading comma lets the caller append this text after other properties.
                // Non-mission selections get an empty string.
                txt += $",\"Action\": \"{mwp.GetAction().FriendlyName()}\", \"Speed\": \"{mwp.GetSpeed()}\"";
            }
            return txt;
        }

        public static string GetRunlineProperties(NMRunline r)
        {
            Color c = r.color;
            string hex = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            // This overload takes the NMRunline's own Name, while the EDigitizedLine overload uses
            // EModel.Name.
            return $"\"Collection\": \"{r.m_Parent.EModel.Name}\", \"Name\": \"{r.Name}\", \"stroke\": \"{hex}\",\"stroke-width\": \"2\",\"stroke-opacity\": \"1\"";
        }

        public static string GetRunlineProperties(EDigitizedLine l)
        {
            Color c = l.color;
            string hex = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
            return $"\"Collection\": \"{l.m_Parent.EModel.Name}\", \"Name\": \"{l.EModel.Name}\", \"stroke\": \"{hex}\",\"stroke-width\": \"2\",\"stroke-opacity\": \"1\"";
        }

        public static string GetGeoJsonCoordinates(ENMSelectable sel)
        {
            // The centre is scaled from its _cm position by 0.01 before the geodesy conversion.
            EVector3D p = sel.GetCenterPositionENZ_cm() * 0.01;

            EVector2D lb = new EVector2D();
            try
            {
                EVector3D lb3d = GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(p);
                lb = new EVector2D(lb3d.x, lb3d.y);
            }
            catch (Exception ex)
            {
                // After a failure, lb stays as newly constructed, and the point is still written
                // with those values.
                GlobalSingleton.LogError("Exporting Geojson failed, converting to lat lon");

                ECrashLog.writeLogLine(ex.ToString());
            }

            string radius = "";

            if (sel is Waypoint)
            {
                var w = sel as Waypoint;
                if (w.Ellipses.Count > 0)
                {
                    radius = ",\n\"Radius\": \"" + w.Ellipse_m[0] + "\"";
                }
            }

            string txt = "{\"type\": \"Feature\"," +
                "\"properties\": {" + GetWaypointProperties(sel) + "}," +
                "\"geometry\": { " +
                        "\"type\": \"Point\"," +
                        "\"coordinates\":  ";

            // The coordinates are written x then y, each on its own line, which JSON allows as
            // whitespace.
            txt += "[\n" + lb.x.ToString(CultureInfo.InvariantCulture) + ",\n" + lb.y.ToString(CultureInfo.InvariantCulture) + "\n]\n";

            txt += "}}"; //line and geometry end
            return txt;
        }

        bool MatchesHost(ExclusionZone o)
        {
            // This is the same test SaveExclusionZoneAsGeoJSON uses in its lookup.
            return o._hostRef.Equals(_host.GUID);
        }

        /// <summary>
        /// Whether an exclusion zone has this host, by the lookup SaveExclusionZoneAsGeoJSON makes (without creating
        /// the managers): the export items show only then.
        /// </summary>
        public bool HasExclusionZone()
        {
            // Comparing with true turns a null anywhere in the chain into false.
            return GlobalSingleton.DataModel?.GetManager<GeofencesManager>(false)?.GetChild<ExclusionZonesManager>(false)?
                .getSelectables<ExclusionZone>().Any(MatchesHost) == true;
        }
    }
}
