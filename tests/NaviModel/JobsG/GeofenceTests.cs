using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Geofences;
using NaviModel.GeoFences.ConfinementZones;
using Newtonsoft.Json.Linq;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG.Steps;
using static Tests.JobsD.Jobs;

namespace Tests.JobsG
{
    // G38: an exclusion zone around a boundary line ("Add Exclusion Zone" on the selected line), exported as GeoJSON; a
    // waypoint's confinement zone.
    public class GeofenceTests
    {
        // The waypoint's "Add Confinement Zone" (its Attributes menu) files a zone inside the waypoint's ellipse under the
        // geofences' confinement zones.
        [Fact]
        public void AWaypointsConfinementZoneShowsUnderTheConfinementZones()
        {
            W.Menu("newwaypointbutton");
            W.Fill("New Waypoint", ("Name", "Berth"));
            var wp = W.Until(() => DM.getSelectables<Waypoint>().FirstOrDefault(x => x.EModel.Name == "Berth"));
            W.Context(wp, "Attributes", "Add " + ConfinementZone.s_GetMenuName());
            var zone = W.Until(() => DM.GetManager<GeofencesManager>(false)?.GetChild<ConfinementZonesManager>(false)?.getSelectables<ConfinementZoneWaypoint>().FirstOrDefault());
            Assert.Same(wp, zone.Host);
            Assert.Equal("Berth Confinement Zone", zone.GetLabel());
        }

        [Fact]
        public void ExclusionZoneAroundALineExportsItsPolygonAsGeoJson()
        {
            var lonlat = new[] { (10.70, 59.90), (10.71, 59.90), (10.71, 59.91), (10.70, 59.91) };
            W.Drop(File("Harbour.gpx", "<gpx>\n<trk>\n<name>Harbour</name>\n<trkseg>\n" +
                string.Concat(lonlat.Select(p => $"<trkpt lat=\"{p.Item2:F2}\" lon=\"{p.Item1:F2}\"/>\n")) + "</trkseg>\n</trk>\n</gpx>\n"));
            var line = W.Until(() => DM.getSelectables<EDigitizedLine>().FirstOrDefault(l => l.EModel.Name == "Harbour"));
            ExclusionZone[] Zones() => W.Do(() => DM.GetManager<GeofencesManager>(false)?.GetChild<ExclusionZonesManager>(false)?
                .getSelectables<ExclusionZone>().Where(z => z._hostRef == line.GUID).ToArray() ?? new ExclusionZone[0]);

            // Twice: the second zone for the same line is refused (one zone a host), without a word.
            for (int i = 0; i < 2; i++)
            {
                W.Do(() => DM.Select(line));
                Assert.True(W.Wait(() => DM.GetSelectedItem() == line));
                W.Form.BeginInvoke(new System.Action(ExclusionZone.AddExclusionZone));
                var f = W.Settings("Add Exclusion Zone");
                Assert.Equal("Harbour", W.Do(() => Row(f, "Boundary").Text));
                W.Do(() => Click(f, "OK"));
                Assert.True(W.Wait(() => Zones().Length == 1));
            }
            var zone = Zones().Single();
            Assert.Equal(new[] { "Harbour" }, zone.HostNames);

            // The line's Export menu offers the zone's export, which stops at its feature check; behind it, the program
            // writes the zone's polygon as below.
            W.Answer();
            W.Context(line, "Export", "GeoJSON Exclusion Zone (*.geojson)");
            Assert.Contains("LineExportGeoJson", W.Message("Missing Program Feature"));
            var json = JObject.Parse(W.Do(() => GeoJson.GetGeoJsonGeoFenceZoneCoordinatesAsFeatureCollection(zone, GeoJson.geoJsonPolygonType.exclusion)));
            var feature = json["features"].Single();
            Assert.Equal("Harbour", (string)feature["properties"]["Name"]);
            Assert.Equal("Polygon", (string)feature["geometry"]["type"]);
            var ring = feature["geometry"]["coordinates"][0].Select(c => (x: (double)c[0], y: (double)c[1])).ToList();
            Assert.Equal(5, ring.Count);
            Assert.Equal(ring[0], ring[4]);
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(lonlat[i].Item1, ring[i].x, 6);
                Assert.Equal(lonlat[i].Item2, ring[i].y, 6);
            }
        }

        // A waypoint with an exclusion zone (radius 25 m) offers "Export Exclusion Zone .geojson", found by the zone's
        // host as the export finds it; the export stops at its feature check, and behind it writes the zone's ring: the
        // waypoint's circle. A waypoint without a zone does not offer the item.
        [Fact]
        public void AWaypointsExclusionZoneIsOfferedForExportAndExportsItsCircle()
        {
            var geo = W.Do(() => DM.GetGeodesy());
            var centre = geo.LonLat2EN_m(new EVector3D(10.72, 59.92, 0));
            Waypoint New(string name)
            {
                W.Do(() => GlobalSingleton.setCameraTarget(centre * 100));
                W.Menu("newwaypointbutton");
                W.Fill("New Waypoint", ("Name", name));
                return W.Until(() => DM.getSelectables<Waypoint>().FirstOrDefault(x => x.EModel.Name == name));
            }
            var (zoned, plain) = (New("Zoned"), New("Plain"));
            string[] Items(Waypoint wp) => W.Do(() =>
            {
                var menu = new System.Windows.Forms.ContextMenuStrip();
                wp.GetContextMenuItems(menu.Items);
                return menu.Items.Cast<System.Windows.Forms.ToolStripItem>().Select(i => i.Text).ToArray();
            });
            W.Do(() => DM.Select(zoned));
            Assert.True(W.Wait(() => DM.GetSelectedItem() == zoned));
            W.Form.BeginInvoke(new System.Action(ExclusionZone.AddExclusionZone));
            W.Fill("Add Exclusion Zone", ("Radius", "25"));
            var zone = W.Until(() => DM.GetManager<GeofencesManager>(false)?.GetChild<ExclusionZonesManager>(false)?
                .getSelectables<ExclusionZone>().FirstOrDefault(z => z._hostRef == zoned.GUID));

            Assert.Contains("Export Exclusion Zone .geojson", Items(zoned));
            Assert.DoesNotContain("Export Exclusion Zone .geojson", Items(plain));
            W.Answer();
            W.Context(zoned, "Export Exclusion Zone .geojson");
            Assert.Contains("LineExportGeoJson", W.Message("Missing Program Feature"));
            var json = JObject.Parse(W.Do(() => GeoJson.GetGeoJsonGeoFenceZoneCoordinatesAsFeatureCollection(zone, GeoJson.geoJsonPolygonType.exclusion)));
            var ring = json["features"].Single()["geometry"]["coordinates"][0].Select(c => geo.LonLat2EN_m(new EVector3D((double)c[0], (double)c[1], 0))).ToList();
            Assert.True(ring.Count > 8);
            Assert.All(ring, p => Assert.Equal(25, System.Math.Sqrt((p.x - centre.x) * (p.x - centre.x) + (p.y - centre.y) * (p.y - centre.y)), 2));
        }

        // A runline assigned to a vessel is checked against every no-go zone: one across the first of two digitized pipes'
        // zones (40 m wide) is found though it misses the last.
        [Fact]
        public void ARunlineAcrossAnEarlierOfTwoPipeZonesPassesThroughANoGoZone()
        {
            var c = W.Do(() => DM.GetGeodesy().LonLat2EN_m(new EVector3D(10.90, 59.80, 0)));
            var zones = W.Do(() => new[] { 0.0, 1000.0 }.Select(e => new ExclusionZone(new EDigitizedLine(EDigitizedLine.Types.Pipe,
                new[] { 0.0, 100 }.Select(n => new EVector3D(c.x + e + 50, c.y + n, 0) * 100)) { m_diameter = 40 })).ToList());
            W.Do(() => zones.ForEach(z => DM.GetManager<GeofencesManager>(true).GetChild<ExclusionZonesManager>(true).AddChild(z)));
            string rlx = System.IO.Path.Combine(Dir(), "Through.rlx");
            System.IO.File.WriteAllText(rlx, System.FormattableString.Invariant($"\"Through\"; 65; 0; \"Meter\"\n{c.x - 100}; {c.y + 50}; {c.x + 200}; {c.y + 50}; 0; 0.1; 0; 1; 64\n"));
            var kp = W.Do(() => DM.GetKpProvider());
            var runlines = W.Do(() => Tests.JobsE.Steps.LoadRunlines(rlx).Single());
            try
            {
                Assert.True(W.Do(() => ExclusionZone.NavigationOfRunlineThroughNoGoZone(runlines.getSelectables<NaviModel.Runline.NMRunline>().Single(), new Vessel())));
            }
            finally
            {
                // The zones and the runline go again, so the later jobs find the project without them.
                W.Do(() =>
                {
                    zones.ForEach(z => z.m_Parent.RemoveChild(z, ENMSelectable.RemoveEvents.Silent));
                    runlines.m_Parent.RemoveChild(runlines, ENMSelectable.RemoveEvents.Silent);
                    DM.SetKpProvider(kp);
                });
            }
        }
    }
}
