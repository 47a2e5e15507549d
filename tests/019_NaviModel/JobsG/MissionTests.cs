using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel;
using NaviModel.MissionPlan;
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
        // draws it). The view's header adds a mission; its actions save it as a template (.EM) that loads back as a
        // new mission, clone it, and export it as GeoJSON with the project's exclusion zones; abort needs the vessel.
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
            W.Fill("New Vessel Configuration", ("Vessel Name", "USV 1"));
            var v = W.Until(() => DM.GetManager<MissionPlan>(false)?.GetChildren<MissionVehicle>().FirstOrDefault(x => x.EModel.Name == "USV 1"));
            Assert.Equal(new[] { "Mission Plan 1" }, W.Until(() => views));

            W.Do(W.Action(v, "Add Mission").OnClick);
            var m = W.Until(() => v.GetChildren<Mission>().FirstOrDefault(x => x.EModel.Name == "Mission 1"));
            W.Do(W.Action(m, "Clone mission").OnClick);
            Assert.Equal(new[] { "Mission 1", "Mission 1 - Clone" }, W.Do(() => v.GetChildren<Mission>().Select(x => x.EModel.Name).ToArray()));
            Assert.Equal(m.GetType(), W.Do(() => v.GetChildren<Mission>().Last().GetType()));

            string em = Path.Combine(Dir(), "Survey.EM");
            W.Click(W.Action(m, "Save Template"));
            W.FileDialog(em);
            Assert.True(W.Wait(() => System.IO.File.Exists(em) && new FileInfo(em).Length > 0));
            W.Do(() => v.LoadTemplate(em));
            Assert.Equal(3, W.Do(() => v.GetChildren<Mission>().Count(x => x.GetType() == m.GetType())));

            string json = Path.Combine(Dir(), "mission.geojson");
            W.Click(W.Action(m, "Export Geojson"));
            var box = W.Dialog<EditBoxDialog>();
            W.Do(() => ((Button)box.AcceptButton).PerformClick());
            W.FileDialog(json);
            Assert.True(W.Wait(() => System.IO.File.Exists(json) && new FileInfo(json).Length > 0));
            var doc = JObject.Parse(System.IO.File.ReadAllText(json));
            Assert.Equal("Mission 1", (string)doc["properties"]["name"]);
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
    }
}
