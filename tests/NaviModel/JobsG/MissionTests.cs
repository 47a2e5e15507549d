using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using Alvetro.Common.MGeometry;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.MissionItems;
using SelroNor;
using Newtonsoft.Json.Linq;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG.Steps;

namespace Tests.JobsG
{
    // G39: missions.
    public class MissionTests
    {
        // "alvetromissioncontrol" asks the vessel's name and type and adds the vehicle to the mission plan, then a view of
        // the plan whose window is WPF (it cannot show under Mono: the test takes it out before the window's timer
        // draws it). The view's header adds a mission, which gets two Go To Waypoint items; its actions save it as a
        // template (.EM) whose drop brings it back as a new mission, clone it, and export it as GeoJSON (its waypoints'
        // positions, the project's exclusion zones); abort needs the vessel.
        [Fact]
        public void MissionControlPlansAVesselsMissionsAndSavesExportsAndClonesThem()
        {
            W.Answer("OK");
            string[] views = null;
            W.Form.BeginInvoke(new System.Action(() =>
            {
                DM.OnLogWindowUserCommand("alvetromissioncontrol");
                var nodes = DM.GetViews().GetChildren<TreeViewViewNodeBase>().ToList();
                views = nodes.Select(n => n.EModel.Name).ToArray();
                nodes.ForEach(n => DM.GetViews().RemoveChild(n, ENMSelectable.RemoveEvents.Silent));
            }));
            var vessel = W.Settings("New Vessel Configuration");
            W.Do(() => All(vessel).OfType<RadioButton>().First(r => r.Text == "NaviSuitVessel").Checked = true);
            W.Fill("New Vessel Configuration", ("Vessel Name", "USV 1"));
            var v = W.Until(() => DM.GetManager<MissionPlan>(false)?.GetChildren<MissionVehicle>().FirstOrDefault(x => x.EModel.Name == "USV 1"));
            Assert.Equal(new[] { "Mission Plan 1" }, W.Until(() => views));

            W.Do(W.Action(v, "Add Mission").OnClick);
            var m = W.Until(() => v.GetChildren<Mission>().FirstOrDefault(x => x.EModel.Name == "Mission 1"));
            // Two items of the Add menu's "Waypoint" (their action is Go To Waypoint), each put on a project waypoint picked
            // through the "..." of its settings' "Position" row.
            var at = new[] { new EVector3D(500200, 6200300, 0), new EVector3D(500260, 6200340, 0) };
            for (int i = 0; i < at.Length; i++)
            {
                W.NewWaypoint("Mission WP " + i, at[i]);
                W.Click(W.Action(m, "Add", "Waypoint"));
                var f = W.Until(() => Application.OpenForms.OfType<AutoForm>().LastOrDefault(x => x.Visible && x.Text.StartsWith("Settings : ")));
                W.Form.BeginInvoke(new System.Action(() => All(f).SkipWhile(c => c.Text != "Position").OfType<Button>().First(b => b.Text == "...").PerformClick()));
                W.Pick("Mission WP " + i);
                W.Do(() => Click(f, "OK"));
                Assert.True(W.Wait(() => m.GetChildren<MissionWaypoint>().Count == i + 1));
            }
            Assert.All(W.Do(() => m.GetChildren<MissionWaypoint>()), x => Assert.Equal(ActionTypes.Go_To_Waypoint, x.GetAction()));
            W.Do(W.Action(m, "Clone mission").OnClick);
            Assert.Equal(new[] { "Mission 1", "Mission 1 - Clone" }, W.Do(() => v.GetChildren<Mission>().Select(x => x.EModel.Name).ToArray()));
            Assert.Equal(m.GetType(), W.Do(() => v.GetChildren<Mission>().Last().GetType()));

            string em = Path.Combine(Dir(), "Survey.EM");
            W.Click(W.Action(m, "Save Template"));
            W.FileDialog(em);
            Assert.True(W.Wait(() => System.IO.File.Exists(em) && new FileInfo(em).Length > 0));
            // The template dropped comes back as a mission with its waypoints where they were.
            var before = W.Do(() => DM.getSelectables<Mission>());
            W.Drop(em);
            var loaded = W.Until(() => DM.getSelectables<Mission>().Except(before).FirstOrDefault());
            Assert.Equal(m.GetType(), loaded.GetType());
            Assert.Equal(at.Select(p => p * 100), W.Do(() => loaded.GetChildren<MissionWaypoint>().Select(x => x.GetCenterPositionENZ_cm()).ToList()), new Near());

            string json = Path.Combine(Dir(), "mission.geojson");
            W.Click(W.Action(m, "Export Geojson"));
            var box = W.Dialog<EditBoxDialog>();
            W.Do(() => ((Button)box.AcceptButton).PerformClick());
            W.FileDialog(json);
            Assert.True(W.Wait(() => System.IO.File.Exists(json) && new FileInfo(json).Length > 0));
            var doc = JObject.Parse(System.IO.File.ReadAllText(json));
            Assert.Equal("Mission 1", (string)doc["properties"]["name"]);
            // The waypoints are its points, at their positions (longitude, latitude).
            var points = doc["features"].Where(x => (string)x["geometry"]["type"] == "Point").Select(x => W.Do(() =>
                DM.GetGeodesy().LonLat2EN_m(new EVector3D((double)x["geometry"]["coordinates"][0], (double)x["geometry"]["coordinates"][1], 0)))).ToList();
            Assert.Equal(at, points, new Near());
            int zones = W.Do(() => NaviModel.Geofences.ExclusionZone.GetAllNoGoZonesInProject().Sum(z => z.getPolylineCollectionBoundaryLoops(1).Count));
            Assert.Equal(zones, doc["features"].Count(x => (string)x["geometry"]["type"] == "Polygon"));

            // Without a vessel link the mission is not ready: abort sends nothing and changes nothing.
            W.Do(W.Action(m, "Abort Mission").OnClick);
            Assert.False(W.Do(() => m.ConnectionReady()));
        }

        [Fact] // SaberTooth mission control needs the MissionPlanner feature (whose dongle check never grants it): refused.
        public void SaberToothMissionControlStaysRefusedByItsLicenceCheck()
        {
            W.Answer();
            W.Command("sabertoothmissioncontrol");
            Assert.Contains("\nMissionPlanner\n", W.Message("Missing Program Feature"));
            Assert.Null(W.Do(() => DM.GetManager<MissionPlan>(false)?.GetChildren<NaviModel.MissionPlan.SaberToothMissionPlan.SaberToothMissionManager>().FirstOrDefault()));
        }

        // An instrument's decimal setting, edited in its settings window under a comma-decimal culture, keeps the invariant
        // form ("1.5") that the settings read back and the mission export writes.
        [Fact]
        public void AnInstrumentsDecimalSettingKeepsItsPointUnderACommaCulture()
        {
            var gain = new NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument.InstrumentValueConfig { Name = "Gain", DisplayName = "Gain", Type = "DOUBLE", Value = "1.5", Min = "0", Max = "10", Unit = "dB" };
            var instrument = new NaviModel.RovMission.RovInstrument();
            instrument.Model.m_sName = "Sonar";
            instrument.Attributes.Add(gain);
            // The window's thread runs what the test hands it in the test thread's culture.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal("1,5", W.Do(() => 1.5.ToString()));
                W.Form.BeginInvoke(new System.Action(() => Call(instrument, "OnInstrumentSettingsClicked")));
                var f = W.Settings("Sonar Instrument Settings");
                W.Do(() => Click(f, "OK"));
                Assert.Equal("1.5", gain.Value);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        // The Sabertooth undock step exports its garage heading, as the dock step does.
        [Fact]
        public void TheUndockStepExportsItsGarageHeading()
        {
            var undock = W.Do(() => new RovUndockSabertooth());
            undock.EModel.heading = 135;
            Assert.Equal("135", (string)W.Do(() => undock.GetSaberToothExportString()).Element("Undock").Element("HeadingDeg"));
        }

        class Near : System.Collections.Generic.IEqualityComparer<EVector3D>
        {
            public bool Equals(EVector3D a, EVector3D b) => System.Math.Abs(a.x - b.x) < 0.01 && System.Math.Abs(a.y - b.y) < 0.01;
            public int GetHashCode(EVector3D v) => 0;
        }
    }
}
