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

        // Two Go To Waypoints, each put on a project waypoint picked through the "..." of its settings' "Position" row; the
        // second's Easting typed there moves it, 60 m east of the first: 60 s at its speed (1 m/s).
        [Fact]
        public void AGoToWaypointsTypedEastingMovesItAndSetsItsTime()
        {
            W.Answer("OK");
            W.Form.BeginInvoke(new Action(() =>
            {
                DM.OnLogWindowUserCommand("alvetromissioncontrol");
                DM.GetViews().GetChildren<TreeViewViewNodeBase>().ToList().ForEach(n => DM.GetViews().RemoveChild(n, ENMSelectable.RemoveEvents.Silent));
            }));
            var f = W.Settings("New Vessel Configuration");
            W.Do(() => All(f).OfType<RadioButton>().First(r => r.Text == "MobulaMission").Checked = true);
            W.Fill("New Vessel Configuration", ("Vessel Name", "ROV 2"));
            var v = W.Until(() => DM.GetManager<MissionPlan>(false)?.GetChildren<MissionVehicle>().FirstOrDefault(x => x.EModel.Name == "ROV 2"));
            W.Click(W.Action(v, "Add Mission"));
            var m = W.Until(() => v.GetChildren<MobulaMission>().FirstOrDefault());
            for (int i = 0; i < 2; i++)
            {
                W.NewWaypoint("Mobula WP " + i, new Alvetro.Common.MGeometry.EVector3D(500200 + 30 * i, 6200300, 0));
                W.Click(W.Action(m, "Go To Waypoint"));
                var s = W.Until(() => Application.OpenForms.OfType<SelroNor.AutoForm>().LastOrDefault(x => x.Visible && x.Text.StartsWith("Settings : Go To Waypoint")));
                W.Form.BeginInvoke(new Action(() => All(s).SkipWhile(c => c.Text != "Position").OfType<Button>().First(b => b.Text == "...").PerformClick()));
                W.Pick("Mobula WP " + i);
                W.Do(() => { if (i == 1) Row(s, " Easting").Text = "500260"; Click(s, "OK"); });
            }
            var wp = W.Do(() => m.GetChildren<NaviModel.RovMission.MissionBehavior>()[1]);
            Assert.Equal(50026000, W.Do(() => wp.GetCenterPositionENZ_cm().x), 3);
            Assert.Equal(60, W.Do(() => wp.GetTime()), 3);
        }

        // A Grid3D added to a Mobula mission, 2 m below its centre (its "Depth Offset") with two 10 m legs: the path its
        // timer builds runs the horizontal legs level, its first point with them (the vertical legs, built after them from
        // the same centre, leave it where it is).
        [Fact]
        public void AGrid3DsHorizontalLegsRunLevelFromTheirFirstPoint()
        {
            W.Answer("OK");
            W.Form.BeginInvoke(new Action(() =>
            {
                DM.OnLogWindowUserCommand("alvetromissioncontrol");
                DM.GetViews().GetChildren<TreeViewViewNodeBase>().ToList().ForEach(n => DM.GetViews().RemoveChild(n, ENMSelectable.RemoveEvents.Silent));
            }));
            var f = W.Settings("New Vessel Configuration");
            W.Do(() => All(f).OfType<RadioButton>().First(r => r.Text == "MobulaMission").Checked = true);
            W.Fill("New Vessel Configuration", ("Vessel Name", "ROV 3"));
            var v = W.Until(() => DM.GetManager<MissionPlan>(false)?.GetChildren<MissionVehicle>().FirstOrDefault(x => x.EModel.Name == "ROV 3"));
            W.Click(W.Action(v, "Add Mission"));
            var m = W.Until(() => v.GetChildren<MobulaMission>().FirstOrDefault());
            W.Click(W.Action(m, "Grid3D"));
            var grid = W.Until(() => m.GetChildren<Grid3D>().FirstOrDefault());
            var s = W.Until(() => Application.OpenForms.OfType<SelroNor.AutoForm>().LastOrDefault(x => x.Visible && x.Text.StartsWith("Settings : ")));
            W.Do(() =>
            {
                Row(s, "Depth Offset").Text = "2";
                Row(s, "Leg Length").Text = "10";
                Row(s, "Number of Legs").Text = "2";
                Click(s, "OK");
            });
            var points = W.Until(() => grid.GetPoints_m() is var p && p?.Count == 8 ? p : null);
            Assert.Equal(new[] { points[3].z, points[3].z, points[3].z }, points.Take(3).Select(p => p.z));
        }

        // A dock homing step's Ha, Hb, Hc and Hd each have their own key in its file, so all four come back as set.
        [Fact]
        public void DockHomingKeepsItsFourHomingValuesThroughSaveAndLoad()
        {
            string fn = System.IO.Path.Combine(Dir(), "homing.xml");
            var t = typeof(NMRoute).Assembly.GetType("NaviModel.RovHoming");
            NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovHomingModel Model(object o) =>
                (NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovHomingModel)t.GetProperty("EModel", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly).GetValue(o);
            var loaded = W.Do(() =>
            {
                var h = (ENMSelectable)Activator.CreateInstance(t);
                var r = (ENMSelectable)Activator.CreateInstance(t);
                (Model(h).Ha, Model(h).Hb, Model(h).Hc, Model(h).Hd) = (1.5, 2.5, 3.5, 4.5);
                Assert.True(Alvetro.Common.ESerializer.ESerializer.Save(fn, h, true) && Alvetro.Common.ESerializer.ESerializer.Load(fn, r, DM));
                return (Model(r).Ha, Model(r).Hb, Model(r).Hc, Model(r).Hd);
            });
            Assert.Equal((1.5, 2.5, 3.5, 4.5), loaded);
        }

        // An inspect step's type (set to Riser, as its settings' radio buttons set it) has its own key in its file, so the
        // loaded step exports the riser inspection.
        [Fact]
        public void AnInspectStepKeepsItsTypeThroughSaveAndLoad()
        {
            string fn = System.IO.Path.Combine(Dir(), "inspect.xml");
            var t = typeof(NMRoute).Assembly.GetType("NaviModel.RovInspectBehavior");
            var type = t.GetField("inspectType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var exported = W.Do(() =>
            {
                var s = (ENMSelectable)Activator.CreateInstance(t);
                var r = (ENMSelectable)Activator.CreateInstance(t);
                type.SetValue(s, Enum.Parse(type.FieldType, "Riser"));
                Assert.True(Alvetro.Common.ESerializer.ESerializer.Save(fn, s, true) && Alvetro.Common.ESerializer.ESerializer.Load(fn, r, DM));
                return (string)t.GetMethod("GetFlatfishExportString").Invoke(r, null);
            });
            Assert.StartsWith("INSPECT_Riser ", exported);
        }
    }
}
