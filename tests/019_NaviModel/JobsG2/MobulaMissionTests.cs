using System;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.MissionTypes;
using static Tests.NaviModelProgram.MainWindow;
using Xunit;
using static Tests.JobsG2.Steps;

namespace Tests.JobsG2
{
    // G39: a vehicle's start and abort. A Mobula ROV vehicle (its type chosen in "alvetromissioncontrol"'s form) with
    // a mission of two waypoints: "Start Mission" opens the mission controller, which stands in for the vehicle (its
    // "Complete Action" button reports an action done), and sends the mission: its id, the waypoints' ids and the
    // first as current; one completed action makes the second current; "Abort Mission" clears them.
    public class MobulaMissionTests
    {
        [Fact]
        public void MobulaVehicleStartsItsMissionAtTheFirstWaypointAdvancesAndAborts()
        {
            W.Answer("OK");
            W.Form.BeginInvoke(new Action(() =>
            {
                // The plan's view is WPF (it cannot show under Mono): it is taken out before the window's timer draws it.
                DM.OnLogWindowUserCommand("alvetromissioncontrol");
                DM.GetViews().GetChildren<TreeViewViewNodeBase>().ToList().ForEach(n => DM.GetViews().RemoveChild(n, ENMSelectable.RemoveEvents.Silent));
            }));
            var f = W.Settings("New Vessel Configuration");
            W.Do(() => All(f).OfType<RadioButton>().First(r => r.Text == "MobulaMission").Checked = true);
            W.Fill("New Vessel Configuration", ("Vessel Name", "ROV 1"));
            var v = W.Until(() => DM.GetManager<MissionPlan>(false)?.GetChildren<MissionVehicle>().FirstOrDefault(x => x.EModel.Name == "ROV 1"));
            W.Click(W.Action(v, "Add Mission"));
            var m = W.Until(() => v.GetChildren<MobulaMission>().FirstOrDefault());
            W.Click(W.Action(m, "Go To Waypoint"));
            W.Click(W.Action(m, "Go To Waypoint"));
            var wps = W.Until(() => { var w = m.GetChildren<NaviModel.RovMission.MissionBehavior>(); return w.Count == 2 ? w : null; });

            W.Click(W.Action(m, "Start Mission"));
            var controller = W.Settings("Mobula Mission Controller");
            VehicleMissionSettings s = null;
            Assert.True(W.Wait(() => (s = m.GetMissionSettings()).GetMissionState() == MissionPlanStates.Started));
            Assert.Equal(m.Id, s.GetCurrentMissionID());
            Assert.Equal(wps.Select(w => w.Id), s.GetWaypointIds());
            Assert.Equal(wps[0].Id, s.GetCurrentWaypointID());

            W.Do(() => Click(controller, "Complete Action"));
            Assert.Equal(wps[1].Id, W.Do(() => s.GetCurrentWaypointID()));
            Assert.Equal(new[] { wps[1].Id }, W.Do(() => s.GetWaypointIds().ToArray()));

            W.Click(W.Action(m, "Abort Mission"));
            Assert.True(W.Wait(() => s.GetMissionState() == MissionPlanStates.Aborted));
            Assert.Equal(("0", "-1", 0), (s.GetCurrentMissionID(), s.GetCurrentWaypointID(), s.GetWaypointIds().Count));
            // The controller and the waypoints' settings windows (opened as each was added) are closed.
            W.Do(() => Application.OpenForms.OfType<SelroNor.AutoForm>().Where(x => x == controller || x.Text.StartsWith("Settings : Go To Waypoint")).ToList().ForEach(x => x.Close()));
        }
    }
}
