using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel;
using NaviModel.TowProfileView;
using Tests.NaviModelProgram;
using Xunit;
using C = Tests.JobsC.Steps;

namespace Tests.JobsE2
{
    // E33 waypoint and cross profiles: "New Waypoint Profile" (DM.onNewWaypointProfile, the DEBUG menu's item) asks for
    // a name, a reference and a direction waypoint and adds a profile view along the line between them; a cross profile
    // runs across the line it is aligned to. The map view sets a profile's path, and its window draws the terrain
    // model's heights sampled along that path, on the colours of the skin chosen.
    public class ProfileTests
    {
        [Fact]
        public void WaypointAndCrossProfilesDrawTheTerrainHeightsAlongTheirPaths()
        {
            var w = MainWindow.Checked;
            // Heights rise 0.25 m a metre eastwards (10 m in the first 1 m column); the profile runs east across them.
            var dtm = w.Dtm("E2 profile", C.Xyz("E2 profile", 300, 20, 6, (i, j) => 10 + 0.25 * i));
            w.Answer();
            foreach (var (name, e) in new[] { ("PF West", 302.0), ("PF East", 318.0) })
                w.NewWaypoint(name, new EVector3D(C.E0 + e, C.N0 + 3, 12.5));
            w.Form.BeginInvoke(new Action(MainWindow.DM.onNewWaypointProfile));
            var form = w.Settings("New waypoint profile");
            w.Do(() =>
            {
                MainWindow.Row(form, "Name").Text = "E2 Profile";
                foreach (var (row, name) in new[] { ("Reference", "PF West"), ("Direction", "PF East") })
                {
                    var combo = (ComboBox)MainWindow.Row(form, row);
                    combo.SelectedIndex = combo.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(name);
                }
                MainWindow.Click(form, "OK");
            });
            var view = w.Until(() => MainWindow.DM.GetViews().getSelectables<WaypointProfile>().FirstOrDefault(p => p.EModel.Name == "E2 Profile"));
            Assert.Equal(("PF West", "PF East"), w.Do(() => (view.reference.Target.EModel.Name, view.direction.Target.EModel.Name)));
            Path(view, 16);
            DrawsTheTerrain(view, dtm);

            // The log command "skin +" steps the views' skin (from the theme's to Dark, then Light): the profile's
            // background takes the skin's colour.
            foreach (var background in new[] { Color.FromArgb(38, 45, 47), Color.FromArgb(102, 107, 108) })
            {
                w.Command("skin +");
                var b = Draw(view);
                var common = Enumerable.Range(0, b.Width / 4).SelectMany(i => Enumerable.Range(0, b.Height / 4).Select(j => b.GetPixel(i * 4, j * 4).ToArgb()))
                    .GroupBy(c => c).OrderByDescending(g => g.Count()).First().Key;
                Assert.Equal(background.ToArgb(), common);
            }
            w.Command("skin -");
            w.Command("skin -");


            // "New Cross Profile" (the DEBUG menu's item) aligns to no pipeline here; its "Align To" row picks a line
            // (north-south at 310 m east), and the profile runs 5 m to each side across it at its node nearest the view's target.
            w.Do(() => MainWindow.DM.addDigitizedLine(new[] { 0.0, 3, 6 }.Select(n => new EVector3D(C.E0 + 310, C.N0 + n, 12.5)).ToList(), "PF Axis"));
            w.Do(() => GlobalSingleton.setCameraTarget(new EVector3D((C.E0 + 310) * 100, (C.N0 + 3) * 100, 1250)));
            w.Form.BeginInvoke(new Action(MainWindow.DM.onNewCrossProfile));
            var cross = w.Until(() => MainWindow.DM.GetViews().getSelectables<ECrossProfile>().LastOrDefault());
            w.Form.BeginInvoke(new Action(() => MainWindow.Property(cross, "Align To", "Select...")));
            var list = w.Dialog<Alvetro.Utils.ListSelectWindow>();
            w.Do(() =>
            {
                list.getListSelectControl().listView1.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "PF Axis").Selected = true;
                list.DialogResult = DialogResult.OK;
            });
            Assert.True(w.Wait(() => cross.m_alignToSelectable?.GetLabel() == "PF Axis"));
            Path(cross, 10);
            DrawsTheTerrain(cross, dtm);
        }

        // "Long Profile" (workspace key longprofile) opens its window. With a runline as the KP axis (a dropped .rlx, KP 0 at
        // its west end, 100 m east) and a track along it 5 m down, the window, zoomed to the runline, draws the track's line
        // in the track's colour at 5 m down over the track's KPs.
        [Fact]
        public void TheLongProfileDrawsTheTrackAtItsHeightAlongTheRunline()
        {
            var w = MainWindow.Checked;
            string dir = MainWindow.Dir();
            string rlx = System.IO.Path.Combine(dir, "LP axis.rlx");
            System.IO.File.WriteAllText(rlx, FormattableString.Invariant($"\"LP axis\"; 65; 0; \"Meter\"\n{C.E0 + 400}; {C.N0}; {C.E0 + 500}; {C.N0}; 0; 0.1; 0; 1; 64\n"));
            var runline = w.Do(() => Tests.JobsE.Steps.LoadRunlines(rlx).Single().getSelectables<NaviModel.Runline.NMRunline>().Single());
            w.Do(() => MainWindow.DM.SetKpProvider(runline));
            Tests.JobsD3.Steps.Drop(new[] { "Create a new track" }, Tests.JobsD3.Steps.File("LP run.mgtr", Enumerable.Range(0, 41).Select(i =>
                FormattableString.Invariant($"2026-12-13,10.{i / 30:00}.{2 * i % 60:00}.000,{C.E0 + 410 + 2 * i},{C.N0},-5,0,0,0,0,0,1.5707963,0,0,0")).ToArray()));
            var track = Tests.JobsD3.Steps.Track("LP run");
            Assert.Same(track, w.Do(() => MainWindow.DM.getTrack()));

            w.Menu("longprofile");
            var panel = w.Until(() => MainWindow.All(GlobalSingleton.MF._LongProfileWindow).OfType<LongProfilePanel>().FirstOrDefault(c => c.Visible));
            w.Do(() => panel.ZoomRunline());
            var bmp = Paint(panel);
            var lpd = panel.m_Lpd;
            var colour = w.Do(() => track.Color);
            // The line is drawn smoothed, 2 px wide: near the track's colour (the background and grid are far from it).
            int row = (int)Math.Round(w.Do(() => lpd.Meter2Px(-5)));
            bool Line(double kp) => Enumerable.Range(row - 2, 5).Any(y => Distance(bmp.GetPixel((int)Math.Round(w.Do(() => lpd.Kp2Px(kp))), y), colour) < 200);
            foreach (double kp in new[] { 0.025, 0.055, 0.085 })
                Assert.True(Line(kp), $"KP {kp}: no track line at row {row}");
            // Before the track's first KP (0.01) nothing of it is drawn.
            Assert.False(Line(0.005));
        }

        class RestrictedSet : NaviModel.CrossProfileAnalyzers.ProfileSet
        {
            public bool reset;
            public System.Collections.Generic.IEnumerable<NaviModel.CrossProfileAnalyzers.Profile> GetPreviewProfiles(int nStart, int count) => null;
            public System.Collections.Generic.IEnumerable<NaviModel.CrossProfileAnalyzers.Profile> GetSelectedProfiles() => null;
            public int Count() => 0;
            public void SetRestriction(System.Collections.Generic.List<EVector3D> list, double dist) { }
            public void ResetRestriction() => reset = true;
            public string GetLabel() => "Set";
            public int GetIndexForProfileAroundCameraTarget() => 0;
            public string GetGUID() => "";
            public EProfile GetProfile() => null;
        }

        class NoAnalyzer : NaviModel.CrossProfileAnalyzers.ProfileAnalyzer
        {
            public override string AnalyzerName() => "No analysis";
            public override string AnalyzerDescription() => "";
            public override SelroNor.AutoForm.Host AnalyzerSettings(Func<System.Collections.Generic.IEnumerable<NaviModel.CrossProfileAnalyzers.Profile>> profileSubset, EProfile profile) => null;
            public override void PresentResults() { }
            public override void AnalyzeProfiles(NaviModel.CrossProfileAnalyzers.ProfileSet profileSet, SelroNor.AutoForm.Host settings, progressCallback progress) { }
        }

        // The profile analyser's run, when done, clears the corridor restriction on its profile set, also when the
        // analyser's form has been opened again meanwhile (which clears the form's last settings).
        [Fact]
        public void TheProfileAnalyserClearsItsRunsRestrictionWhenItsFormWasOpenedAgain()
        {
            var w = MainWindow.Checked;
            var type = typeof(NaviModel.CrossProfileAnalyzers.CrossProfileAnalyzerForm);
            var set = new RestrictedSet();
            var analyzer = new NoAnalyzer();
            var settings = Activator.CreateInstance(type.GetNestedType("AnalyzerSettings", BindingFlags.NonPublic),
                new System.Collections.Generic.List<NaviModel.CrossProfileAnalyzers.ProfileAnalyzer> { analyzer }, new System.Collections.Generic.List<NaviModel.CrossProfileAnalyzers.ProfileSet> { set });
            var runType = type.GetNestedType("ProfileAnalyzerAndAutoForm", BindingFlags.NonPublic);
            var runs = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(runType));
            runs.Add(Activator.CreateInstance(runType, new object[] { analyzer, null }));
            // The form opened again while the run goes on.
            w.Do(() => NaviModel.CrossProfileAnalyzers.CrossProfileAnalyzerForm.TestForm());
            MainWindow.Call(type, "RunAnalyzers", settings, runs);
            Assert.True(w.Wait(() => set.reset), "not reset: " + w.Failure);
            w.Do(() => Application.OpenForms.OfType<SelroNor.AutoForm>().First(f => f.Text.StartsWith("Profile Analyser")).Close());
        }

        /// <summary>The path that the map view's frames (EProfile.DrawGL) set for the profile, once its length (in m, at the
        /// profile's width) is that.</summary>
        static void Path(EProfile view, double length) => Assert.True(MainWindow.Checked.Wait(() =>
            view.profile?.segments != null && Math.Abs((view.profile.smax - view.profile.smin) / view.m_profileWidth_pct - length) < 1e-6));

        /// <summary>The profile's window, drawn: its line of the terrain model lies at the heights along the path (0.25 m a metre east of 300.5 m, 10 m there).</summary>
        static void DrawsTheTerrain(EProfile view, DBSurvey dtm)
        {
            var w = MainWindow.Checked;
            var bmp = Draw(view);
            var p = view.profile;
            var colour = w.Do(() => dtm.EModel.m_ProfileDTMColor);
            double tolerance = 0.25 * 100 / Math.Abs(p.z_cm_pr_pixel) + 2;
            foreach (double along in new[] { 0.25, 0.5, 0.75 })
            {
                // The terrain is sampled evenly along the drawn path, one sample a pixel.
                int x = (int)(bmp.Width * along);
                double east = (p.points.First().x + (p.points.Last().x - p.points.First().x) * x / bmp.Width) / 100 - C.E0;
                double expected = p.globalZtoLocalY((10 + 0.25 * (east - 300.5)) * 100);
                // The line is drawn smoothed: the row of the column whose colour is nearest the model's.
                int y = Enumerable.Range(0, bmp.Height).OrderBy(r => Distance(bmp.GetPixel(x, r), colour)).First();
                Assert.True(Math.Abs(y - expected) <= tolerance, $"{view.GetLabel()} at {east:F1} m: the terrain line at row {y}, {expected:F0} expected (±{tolerance:F0})");
            }
        }

        // The tow profile (KP along the runline against depth) labels its grid's KP in the KP unit and its depth in the
        // depth unit: with KP shown in metres, a view 100 m deep is still labelled 0 to 100.
        [Fact]
        public void TheTowProfileGridLabelsDepthInTheDepthUnitWhateverTheKpUnit()
        {
            var depths = MainWindow.Checked.Do(() =>
            {
                var tow = new TowDisplay();
                var vd = (ViewTransformer)typeof(TowDisplay).GetField("vd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tow);
                vd.icenter = 0.5; vd.iwidth = 1; vd.jcenter = 50.5; vd.iheight = 100;
                typeof(ViewTransformer).GetMethod("init", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vd, new object[] { 201, 101 });
                var u = GlobalUnitScheme.instance;
                var kp = u.GetKPUnit();
                void Kp(UnitScheme.LengthUnits k) => u.set(u.GetXYUnit(), u.GetZUnit(), k, u.GetAreaUnit(), u.GetVolumeUnit(), u.GetDirectionUnit(), u.GetTravelTimeUnit(), u.GetSpeedUnit());
                Kp(UnitScheme.LengthUnits.Meter);
                try
                {
                    using (var b = new Bitmap(201, 101))
                    using (var g = Graphics.FromImage(b))
                    {
                        var texts = new Texts(g, new Rectangle(0, 0, 201, 101));
                        typeof(TowDisplay).GetMethod("drawgrid", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tow, new object[] { texts });
                        return texts.Drawn.Where(t => t.ax == 0 && t.ay == 1).Select(t => t.s).ToArray(); // the depth labels
                    }
                }
                finally { Kp(kp); }
            });
            Assert.Equal(Enumerable.Range(0, 11).Select(i => (i * 10).ToString()), depths);
        }

        /// <summary>Graphics on a bitmap that keeps each text drawn with its alignment.</summary>
        sealed class Texts : FormGraphicsWrapper
        {
            public readonly List<(string s, int ax, int ay)> Drawn = new List<(string, int, int)>();
            public Texts(Graphics g, Rectangle r) : base(g, r) { }
            public override void DrawString(string s, GraphicsFont f, GraphicsBrush b, double x, double y, int ax, int ay)
            {
                Drawn.Add((s, ax, ay));
                base.DrawString(s, f, b, x, y, ax, ay);
            }
        }

        /// <summary>The profile's window painted into a bitmap.</summary>
        static Bitmap Draw(EProfile view) => Paint(MainWindow.Checked.Do(() => (Control)view.getForm()));

        static Bitmap Paint(Control c) => MainWindow.Checked.Do(() =>
        {
            var b = new Bitmap(c.ClientSize.Width, c.ClientSize.Height);
            using (var g = Graphics.FromImage(b))
                typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new PaintEventArgs(g, c.ClientRectangle) });
            return b;
        });

        static int Distance(Color a, Color b) => Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);
    }
}
