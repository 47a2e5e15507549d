using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel;
using static NaviModel.GraphWindowNode;
using Tests.NaviModelProgram;
using Xunit;

namespace Tests.JobsE2
{
    // E33: the views of live values. The log command "rangebearingview" asks for two objects (each "..." picks one
    // from a list) and adds a range/bearing view, which publishes the range, bearing and offsets between them as
    // live data and shows them as tiles; the log command "dashboard" shows the live values picked from the list.
    public class LiveViewTests
    {
        /// <summary>Two waypoints 300 m east and 400 m north of each other and the range/bearing view between them, made once.</summary>
        static readonly Lazy<ENMSelectable> View = new Lazy<ENMSelectable>(() =>
        {
            var w = MainWindow.Checked;
            w.Answer();
            foreach (var (name, e, n) in new[] { ("RB From", 600000.0, 6500000.0), ("RB To", 600300.0, 6500400.0) })
                w.NewWaypoint(name, new EVector3D(e, n, 0));

            Run("rangebearingview");
            var form = w.Settings("New Range Bearing View");
            var buttons = w.Do(() => MainWindow.All(form).OfType<Button>().Where(b => b.Text == "...").ToList());
            foreach (var (button, name) in new[] { (buttons[0], "RB From"), (buttons[1], "RB To") })
            {
                w.Form.BeginInvoke(new Action(button.PerformClick));
                var list = w.Dialog<ListSelectWindow>();
                w.Do(() =>
                {
                    list.getListSelectControl().listView1.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
                    list.DialogResult = DialogResult.OK;
                });
                w.Wait(() => !list.Visible);
            }
            w.Do(() => MainWindow.Click(form, "OK"));
            return w.Until(() => MainWindow.DM.GetViews().getSelectables<ENMSelectable>().FirstOrDefault(v => v.GetTypeName() == "RangeBearingView"));
        });

        [Fact]
        public void RangeBearingViewAndDashboardShowTheRangeAndBearingBetweenTwoWaypoints()
        {
            var w = MainWindow.Checked;
            var view = View.Value;
            Assert.Equal("Range/Bearing: RB From \u2192 RB To", w.Do(() => view.EModel.Name));

            // The tiles follow on the program's timer, with the values between the waypoints (300 m east, 400 m north).
            var expected = new[] { ("Range 2D", 500.0), ("Range 3D", 500.0), ("dX", 300.0), ("dY", 400.0), ("Grid Bearing", Math.Atan2(300, 400) * 180 / Math.PI) };
            Assert.True(w.Wait(() => expected.All(x => Tile(view, x.Item1) != null), 30), string.Join(", ", w.Do(() => view.getSelectables<ENMSelectable>().Select(t => t.EModel.Name))));
            foreach (var (name, value) in expected)
                Assert.Equal(value, w.Do(() => GlobalSingleton.LiveDataHandler.Last<double>(view, name).Data), 6);
            Assert.StartsWith("500", w.Do(() => Value(Tile(view, "Range 2D"))));

            // "dashboard": the live data list; the range and dY of the view picked make its tiles.
            Run("dashboard");
            Pick(view, "Range 2D", "dY");
            var board = w.Until(() => MainWindow.DM.GetViews().getSelectables<ENMSelectable>().FirstOrDefault(v => v.GetTypeName() == "DashBoard"));
            Assert.True(w.Wait(() => Tile(board, "dY") != null && Tile(board, "Range 2D") != null));
            Assert.True(w.Wait(() => Value(Tile(board, "dY")).StartsWith("400") && Value(Tile(board, "Range 2D")).StartsWith("500")),
                w.Do(() => Value(Tile(board, "dY")) + " / " + Value(Tile(board, "Range 2D"))));
        }

        // The project's "New Graph View" and "New Data View" show the range picked with their "Add Live Data" items
        // (the graph's line holds its samples); the left/right indicator (what Live Data's "New Left/Right
        // Indicator" runs behind its RealtimeData check) draws its bar from the centre to dX of the axis.
        [Fact]
        public void GraphDataAndLeftRightViewsFollowThePickedLiveValues()
        {
            var w = MainWindow.Checked;
            var view = View.Value;
            foreach (var (item, add, type) in new[] { ("New Graph View", "Add Live Data", typeof(GraphWindowNode)), ("New Data View", "Add/Remove Live Data", typeof(DataViewWindowNode)) })
            {
                w.Context(MainWindow.DM.GetProjectManager(), item);
                var node = w.Until(() => MainWindow.DM.GetViews().getSelectables<ENMSelectable>().LastOrDefault(type.IsInstanceOfType), 10);
                w.Context(node, add);
                Pick(view, "Range 2D");
                var series = w.Until(() => node.getSelectables<GraphSeries>().FirstOrDefault());
                // A data view's series shows its last value in its item; a graph's series keeps the samples on its line.
                Func<double[]> values = () => series is DataViewWindowNode.LiveDataSerie d ? new[] { ((SelroNor.GenericItem)d.Item).DoubleValue } : series.line.pts.Select(p => p.y).ToArray();
                Assert.True(w.Wait(() => values().Length > 0), type.Name);
                Assert.All(w.Do(values), y => Assert.Equal(500, y, 6));
            }

            w.Form.BeginInvoke(new Action(MainWindow.DM.onNewLeftRightIndicator));
            Pick(view, "dX");
            var lr = w.Until(() => MainWindow.DM.GetViews().getSelectables<LeftRightIndicatorNode>().LastOrDefault());
            MainWindow.Property(lr, "Dynamic Axis", false);
            MainWindow.Property(lr, "Max Axis Value", 600.0);
            var (bmp, size) = w.Do(() =>
            {
                var c = MainWindow.All(lr.getForm()).OfType<SelroNor.LeftRightIndicatorControl>().Single();
                var b = new System.Drawing.Bitmap(c.Width, c.Height);
                c.DrawToBitmap(b, new System.Drawing.Rectangle(0, 0, c.Width, c.Height));
                return (b, c.Size);
            });
            var bar = bmp.GetPixel((int)(size.Width * 0.7), size.Height / 2);
            Assert.NotEqual(bar, bmp.GetPixel((int)(size.Width * 0.3), size.Height / 2));
            Assert.NotEqual(bar, bmp.GetPixel((int)(size.Width * 0.8), size.Height / 2));
        }

        // A graph on the Count axis keeps numbering its samples once its line holds Max Series Size points: each new sample
        // lands one further right.
        [Fact]
        public void ACountAxisGraphKeepsNumberingItsSamplesOnceItsLineIsFull()
        {
            var line = new GraphPainter.GraphLine { maxSize = 3 };
            var series = MainWindow.Checked.Do(() => new LiveGraphSeries());
            for (int i = 0; i < 5; i++)
                series.AddData(line, 10 + i, DateTime.Now, new DateTime(1970, 1, 1), XAxisDomain.Count);
            Assert.Equal(new[] { (2.0, 12.0), (3, 13), (4, 14) }, line.pts.Select(p => (p.x, p.y)));
        }

        /// <summary>The live data list, once it shows, with the view's rows of these names ticked (or the one selected), then OK.</summary>
        static void Pick(ENMSelectable provider, params string[] names)
        {
            var w = MainWindow.Checked;
            var list = w.Dialog<ListSelectWindow>();
            // A list may open with a search filter (the left/right indicator's is "DOL"), which it applies on its next tick:
            // the window's Clear button clears it, and the rows are taken once the list is filled (fillIndex -1) for that.
            w.Do(() => MainWindow.Click(list, "Clear"));
            var control = list.getListSelectControl();
            Func<ListViewItem[]> rows = () => w.Do(() => (int)typeof(ListSelectControl).GetField("fillIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control) != -1
                ? new ListViewItem[0] : control.listView1.Items.Cast<ListViewItem>()
                .Where(i => i.SubItems[0].Text == provider.GetLabel() && names.Contains(i.SubItems[1].Text)).ToArray());
            Assert.True(w.Wait(() => rows().Length == names.Length));
            w.Do(() =>
            {
                foreach (var i in rows())
                    i.Checked = i.Selected = true;
                list.DialogResult = DialogResult.OK;
            });
            // The next pick must not find this list again while it closes.
            Assert.True(w.Wait(() => w.Do(() => !list.Visible)));
        }

        static void Run(string command) => MainWindow.Checked.Form.BeginInvoke(new Action(() => MainWindow.DM.OnLogWindowUserCommand(command)));

        static ENMSelectable Tile(ENMSelectable view, string name) => view.getSelectables<ENMSelectable>().FirstOrDefault(t => t.EModel.Name == name);

        /// <summary>The value text a tile shows.</summary>
        static string Value(ENMSelectable tile) => (string)tile.GetType().GetMethod("asString").Invoke(tile, null);
    }
}
