using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Pointcloud.Database;
using NaviModel.Runline;
using Tests.NaviModelProgram;
using Xunit;
using C = Tests.JobsC.Steps;
using D4 = Tests.JobsD4.Steps;
using E = Tests.JobsE.Steps;

namespace Tests.JobsE3
{
    // The main map view, driven by nothing but the window's own timer: the data model's ticks hand it its draw root
    // (MapForm.Notify) and redraw it; what it shows is the last frame it drew. A terrain model made by "Create DTM", a
    // point cloud dropped as "Point Cloud (Database)", a line, a runline and a waypoint's 3D model show where they lie;
    // beside them the view shows its background. A boundary draws the lawn mower pattern set up on it.
    public class MapViewTests
    {
        static MainWindow W => MainWindow.Checked;

        /// <summary>The main map view, once it has drawn a frame from the data model (its draw root).</summary>
        internal static MapForm Map => W.Until(() => W.MapForms.FirstOrDefault(m =>
            m.Map3D.GlParam.DynamicPar.m_nFrameCount > 0 && ReferenceEquals(DrawRoot.GetValue(m.Map3D), MainWindow.DM)));

        static readonly System.Reflection.FieldInfo DrawRoot =
            typeof(CaltaTec.MapView3D).GetField("m_DrawRoot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        /// <summary>
        /// Whether the view's last frame, drawn with the camera looking at target from 60 m, 45 degrees down, differs
        /// around the point inside from the point outside (all in metres).
        /// </summary>
        internal static bool Shows(MapForm map, EVector3D target, EVector3D inside, EVector3D outside)
        {
            var view = map.Map3D;
            var cam = view.GlParam.Camera;
            int set = Look(map, target);
            return W.Wait(() =>
            {
                // A frame drawn with the camera set.
                if (view.GlParam.DynamicPar.m_nFrameCount == set)
                    return false;
                EVector2D i = cam.ProjectToScreen(inside * 100), o = cam.ProjectToScreen(outside * 100);
                using (var shot = view.GrabScreenshot())
                {
                    if (!(o.x >= 0 && o.y >= 0 && o.x < shot.Width && o.y < shot.Height))
                        return false;
                    Color background = shot.GetPixel((int)o.x, (int)o.y);
                    return Enumerable.Range(-3, 7).Any(dx => Enumerable.Range(-3, 7).Any(dy => shot.GetPixel((int)i.x + dx, (int)i.y + dy) != background));
                }
            }, 60);
        }

        /// <summary>The camera set to look at target (in metres) from 60 m, 45 degrees down; the view's frame count then.</summary>
        internal static int Look(MapForm map, EVector3D target) => W.Do(() =>
        {
            map.Map3D.GlParam.Camera.SetupCamera(target * 100, 6000, 30, 45);
            map.Map3D.GlParam.updateView();
            return map.Map3D.GlParam.DynamicPar.m_nFrameCount;
        });

        /// <summary>
        /// The mouse moved onto the point (in metres) in the view as its last frame shows it, then, with click, its left
        /// button pressed and let go there; the view's frame count before.
        /// </summary>
        internal static int Mouse(MapForm map, EVector3D p, bool click) => W.Do(() =>
        {
            var view = map.Map3D;
            int frame = view.GlParam.DynamicPar.m_nFrameCount;
            EVector2D s = view.GlParam.Camera.ProjectToScreen(p * 100);
            MainWindow.Call(view, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, (int)s.x, (int)s.y, 0));
            foreach (var e in click ? new[] { "OnMouseDown", "OnMouseUp" } : new string[0])
                MainWindow.Call(view, e, new MouseEventArgs(MouseButtons.Left, 1, (int)s.x, (int)s.y, 0));
            return frame;
        });

        [Fact]
        public void ATerrainModelShowsWhereItLies()
        {
            var map = Map;
            // 20 x 20 m, 10 m deep in the west falling to 29 m in the east.
            W.Dtm("E3 terrain", C.Xyz("E3 terrain", 0, 20, 20, (i, j) => -10 - i));
            Assert.True(Shows(map, new EVector3D(C.E0 + 10, C.N0 + 10, -20), new EVector3D(C.E0 + 13.5, C.N0 + 13.5, -23), new EVector3D(C.E0 + 10, C.N0 + 35, -20)));
        }

        [Fact]
        public void APointCloudShowsWhereItLies()
        {
            var map = Map;
            string f = C.Xyz("E3 cloud", 100, 30, 30, (i, j) => -5 - 0.2 * i);
            W.Answer("Point Cloud");
            W.Drop(f);
            W.Until(() => MainWindow.DM.getSelectables<DatabasePointcloud>().FirstOrDefault(x => x.GetLabel() == "E3 cloud"));
            Assert.True(Shows(map, new EVector3D(C.E0 + 115, C.N0 + 15, -8), new EVector3D(C.E0 + 110.5, C.N0 + 10.5, -7), new EVector3D(C.E0 + 115, C.N0 + 40, -8)));
        }

        // A digitized line ("Create line..."'s DM.addDigitizedLine) 40 m long at 15 m depth.
        [Fact]
        public void ALineShowsWhereItLies()
        {
            var map = Map;
            D4.Line("E3 line", (2000, 0, -15), (2040, 0, -15));
            Assert.True(Shows(map, new EVector3D(C.E0 + 2020, C.N0, -15), new EVector3D(C.E0 + 2030, C.N0, -15), new EVector3D(C.E0 + 2030, C.N0 + 25, -15)));
        }

        // A runline loaded from an .rlx file, 40 m long east-west.
        [Fact]
        public void ARunlineShowsWhereItLies()
        {
            var map = Map;
            E.LoadRunlines(E.File(MainWindow.Dir(), "E3.rlx", $"\"E3 run\"; 65; 0; \"Meter\"\n{C.E0 + 3000}; {C.N0}; {C.E0 + 3040}; {C.N0}; 0; 0.04; 0; 1; 64\n"));
            Assert.True(Shows(map, new EVector3D(C.E0 + 3020, C.N0, 0), new EVector3D(C.E0 + 3030, C.N0, 0), new EVector3D(C.E0 + 3030, C.N0 + 25, 0)));
        }

        // A 3D model (an .obj box of 20 m, centred on its owner) attached to a waypoint made at the view's target
        // ("Attach 3D Model").
        [Fact]
        public void AnAttachedModelShowsWhereItLies()
        {
            var map = Map;
            string box = string.Concat(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }.Select(i => $"v {(i + 1) / 2 % 2 * 20} {i / 2 % 2 * 20} {i / 4 * 20}\n"));
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(DataModel.get3DModelsDir()).FullName, "E3 box.obj"), box +
                "f 1 2 3\nf 1 3 4\nf 5 6 7\nf 5 7 8\nf 1 2 6\nf 1 6 5\nf 2 3 7\nf 2 7 6\nf 3 4 8\nf 3 8 7\nf 4 1 5\nf 4 5 8\n");
            var at = new EVector3D(C.E0 + 4000, C.N0, -20);
            var wp = W.NewWaypoint("E3 mast", at);
            W.Context(wp, "Attach 3D Model", "E3 box.obj");
            W.Until(() => wp.m_Object?.GetLabel() == "E3 box" ? wp.m_Object : null);
            Assert.True(Shows(map, at, at + new EVector3D(7, -7, 0), at + new EVector3D(7, 25, 0)));
        }

        // JobsG3's lawn mower pattern (four runlines across a 40 m x 60 m boundary) made in view: while its form is open
        // the view draws the pattern from the boundary, which sets its end KP (with start KP 0, the shortest line's
        // length in metres a hundredth: 0.6), and the runlines made on OK run from KP 0 to it.
        [Fact]
        public void LawnMowerRunlinesEndAtTheKpTheViewDrawsForThem()
        {
            var map = Map;
            double e = C.E0 + 8000, n = C.N0;
            Look(map, new EVector3D(e + 20, n + 30, 0));
            int before = W.Do(() => MainWindow.DM.getSelectables<NMRunlineContainer>().Count);
            var (pattern, form) = Tests.JobsG3.RunlineToolTests.LawnMower("E3 mow", (e, n), (e + 40, n), (e + 40, n + 60), (e, n + 60), (e, n));
            Assert.True(W.Wait(() => pattern.endKP > 0));
            W.Do(() => MainWindow.Click(form, "OK"));
            var c = W.Until(() => MainWindow.DM.getSelectables<NMRunlineContainer>().Skip(before).FirstOrDefault(x => x.getSelectables<NMRunline>().Count == 4));
            foreach (var line in W.Do(() => c.getSelectables<NMRunline>()))
                Assert.Equal((0.0, 0.6), (E.Points(line).Min(p => p.kp), Math.Round(E.Points(line).Max(p => p.kp), 9)));
        }
    }
}
