using System.IO;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsA2
{
    // A8: the generic actions of a project-tree node (ENMSelectable.GetActions), clicked in its context menu, on two
    // lines of a dropped .gpx file at known places of UTM zone 32 (lon 9 is the zone's central meridian).
    public class NodeJobs
    {
        static readonly System.Lazy<EDigitizedLine[]> lines = new System.Lazy<EDigitizedLine[]>(() =>
        {
            var w = MainWindow.Instance;
            w.Command("utm 32 n");
            string fn = Path.Combine(MainWindow.Dir(), "Cables.gpx");
            // The program reads .gpx line by line: one tag a line.
            File.WriteAllText(fn, "<gpx>\n<trk>\n<name>Cable A</name>\n<trkseg>\n<trkpt lat=\"0\" lon=\"9\"/>\n<trkpt lat=\"0.001\" lon=\"9.001\"/>\n</trkseg>\n</trk>\n" +
                "<trk>\n<name>Cable B</name>\n<trkseg>\n<trkpt lat=\"0.002\" lon=\"9\"/>\n<trkpt lat=\"0.003\" lon=\"9.002\"/>\n<trkpt lat=\"0.004\" lon=\"9.001\"/>\n</trkseg>\n</trk>\n</gpx>\n");
            w.Answer("GPX files");
            w.Drop(fn);
            return w.Until(() =>
            {
                var l = MainWindow.DM.getSelectables<EDigitizedLine>().Where(x => x.EModel.Name.StartsWith("Cable ")).OrderBy(x => x.EModel.Name).ToArray();
                return l.Length == 2 ? l : null;
            });
        });

        // Move to: the 3D view's camera goes to the line (its target inside the line's box, not the project's centre
        // where the drop's zoom left it); Info window docks a window listing the line's box.
        [Fact]
        public void A8_MoveToAndInfoWindowActOnTheLine()
        {
            var w = MainWindow.Instance;
            var a = lines.Value[0];
            w.Context(a, "Move to");
            Assert.True(w.Wait(() =>
            {
                var t = GlobalSingleton.glp.Camera.TargetENZ_cm * 0.01;
                return t.x > 499999 && t.x < 500112 && t.y > -1 && t.y < 112;
            }));

            w.Context(a, "Info window");
            var info = w.Until(() => w.Form.DockPanel.Contents.OfType<NMInfoWindow>().FirstOrDefault(x => x.getOwner() == a));
            var rows = w.Do(() => MainWindow.All(info).OfType<ListView>().Single().Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.SubItems[1].Text));
            Assert.Equal("500000.00 m", rows["Easting min"]);
            Assert.Equal("0.00 m", rows["Northing min"]);
            Assert.Equal("Info - " + w.Do(() => a.GetLabel()), w.Do(() => info.Text));
        }

        // Info window on the 3D view's node: its CamZ rows are the view direction, the unit vector from the eye to the
        // target that its rows list (metres).
        [Fact]
        public void A8_The3DViewsInfoWindowShowsItsViewDirectionAsAUnitVector()
        {
            var w = MainWindow.Instance;
            var node = w.Do(() => MainWindow.DM.getSelectables<NM3DViewNode>().First());
            w.Context(node, "Info window");
            var info = w.Until(() => w.Form.DockPanel.Contents.OfType<NMInfoWindow>().FirstOrDefault(x => x.getOwner() == node));
            Alvetro.Common.MGeometry.EVector3D Rows(string group) => w.Do(() => new Alvetro.Common.MGeometry.EVector3D(MainWindow.All(info).OfType<ListView>().Single().Items
                .Cast<ListViewItem>().Where(i => i.Group.Header == group).Select(i => double.Parse(i.SubItems[1].Text.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture)).ToArray()));
            var view = Rows("Target Position") - Rows("Eye Position");
            var camZ = Rows("CamZ");
            Assert.Equal(1, camZ.Length, 4);
            Assert.True(camZ.Distance(view / view.Length) < 1e-3, camZ + " / " + view);
        }

        // Export custom on the lines' manager: both lines' nodes, one file each, as LAS (the form's first format), in
        // the project's Export folder; each header counts the line's points and spans its eastings.
        [Fact]
        public void A8_ExportCustomWritesEachLinesNodes()
        {
            var w = MainWindow.Instance;
            var manager = w.Do(() => (ENMSelectable)lines.Value[0].m_Parent);
            w.Answer();
            w.Context(manager, "Export custom...");
            w.Fill("Export custom");
            Assert.StartsWith("Export: 2 file(s) successfully exported.", w.Message("Export"));
            string folder = Path.Combine(Path.GetDirectoryName(w.Do(() => MainWindow.DM._ProjectFilePath)), "Export");
            foreach (var (name, count) in new[] { ("Cable A", 2), ("Cable B", 3) })
            {
                var las = File.ReadAllBytes(Path.Combine(folder, name + ".las"));
                Assert.Equal("LASF", System.Text.Encoding.ASCII.GetString(las, 0, 4));
                Assert.Equal(count, (int)System.BitConverter.ToUInt32(las, 107));
                // The header's max X and min X: each line starts on lon 9 (E 500000).
                Assert.Equal(500000, System.BitConverter.ToDouble(las, 187), 3);
                Assert.True(System.BitConverter.ToDouble(las, 179) > 500100);
                // The lines are flat (no heights in the .gpx): the z axis has no extent, yet its scale stays positive and
                // finite, and each point's stored Z stays within the 1e9 units either side of the centre.
                double zScale = System.BitConverter.ToDouble(las, 147);
                Assert.True(zScale > 0 && !double.IsInfinity(zScale), zScale.ToString());
                int offset = (int)System.BitConverter.ToUInt32(las, 96), length = System.BitConverter.ToUInt16(las, 105);
                for (int i = 0; i < count; i++)
                    Assert.InRange(System.BitConverter.ToInt32(las, offset + i * length + 8), -1000000000, 1000000000);
            }
        }

        // Remove takes the line out of the tree (and the project's lines).
        [Fact]
        public void A8_RemoveTakesTheLineOutOfTheTree()
        {
            var w = MainWindow.Instance;
            var b = lines.Value[1];
            w.Answer("Yes");
            w.Context(b, "Remove");
            Assert.True(w.Wait(() => b.m_Parent == null && !MainWindow.DM.getSelectables<EDigitizedLine>().Contains(b)), string.Join(" / ", w.Recent));
            Assert.Contains(lines.Value[0], w.Do(() => MainWindow.DM.getSelectables<EDigitizedLine>()));
        }

        // Float Window on the 3D view's node: its docked view floats over the middle of the main window (a tenth of the
        // window in from each side).
        [Fact]
        public void A8_FloatWindowFloatsTheNodesView()
        {
            var w = MainWindow.Instance;
            var node = w.Do(() => MainWindow.DM.getSelectables<NM3DViewNode>().First());
            var form = w.Do(() => node.getForm());
            Assert.False(w.Do(() => form.IsFloat));
            var expected = w.Do(() => { var r = w.Form.Bounds; r.Inflate(-r.Width / 10, -r.Height / 10); return r; });
            w.Context(node, "Float Window");
            Assert.True(w.Wait(() => form.IsFloat));
            var got = w.Do(() => form.Pane.FloatWindow.Bounds);
            // Its top is kept on the screen (Xvfb's screen is smaller than the window's middle reaches).
            Assert.Equal(new[] { expected.X, expected.Width, expected.Height }, new[] { got.X, got.Width, got.Height });
        }

        // Visibility Slider on the lines' manager (the remaining line and the A6 polyline): one sub-node shown at a
        // time, the first at start, the other once the slider is at its end.
        [Fact]
        public void A8_VisibilitySliderShowsOneSubnodeAtATime()
        {
            var w = MainWindow.Instance;
            var manager = w.Do(() => (ENMSelectable)lines.Value[0].m_Parent);
            var kids = w.Do(() => manager.m_Children.Cast<ENMSelectable>().ToArray());
            Assert.Equal(2, kids.Length);
            w.Context(manager, "Visibility Slider");
            var slider = w.Dialog<Alvetro.Utils.SliderForm>();
            Assert.Equal(w.Do(() => manager.GetLabel()) + " Visibility", w.Do(() => slider.Text));
            Assert.Equal(new[] { true, false }, w.Do(() => kids.Select(k => k.IsVisible()).ToArray()));
            w.Do(() => MainWindow.All(slider).OfType<TrackBar>().Single().Value = 1000);
            Assert.Equal(new[] { false, true }, w.Do(() => kids.Select(k => k.IsVisible()).ToArray()));
            w.Do(() => slider.Close());
        }
    }
}
