using System;
using System.IO;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Event;
using Xunit;
using static Tests.JobsC.Steps;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsH2
{
    // Files dropped in the main window behind the licence check: touch panels (P69), MAKAI cable shapes (H52), eventing
    // XML and the event table (J59).
    public class DropJobs
    {
        // Two touch panels (.tpp) as "Export panel..." saves them are dropped together: one touch-pad view joins the views,
        // holding both panels with their widgets.
        [Fact]
        public void DroppedTouchPanelsMakeOneViewOfThem()
        {
            var files = new[] { ("Engine", 2), ("Winch", 1) }.Select(p => W.Do(() =>
            {
                var panel = (ENMSelectable)Activator.CreateInstance(Type("NaviModel.Touchpad.UltimateContainer"));
                panel.EModel.Name = p.Item1;
                for (int i = 0; i < p.Item2; i++)
                {
                    var label = (ENMSelectable)Activator.CreateInstance(Type("NaviModel.Touchpad.LabelWidget"));
                    label.EModel.Name = p.Item1 + " " + i;
                    panel.AddChild(label);
                }
                string fn = Path.Combine(Dir(), p.Item1 + ".tpp");
                Assert.True(Alvetro.Common.ESerializer.ESerializer.Save(fn, panel, true));
                return fn;
            })).ToArray();
            int before = W.Do(() => DM.GetViews().m_Children.Count);
            W.Answer("Touch pad panel");
            W.Drop(files);
            var view = W.Until(() => DM.GetViews().m_Children.OfType<ENMSelectable>().Skip(before).FirstOrDefault(v => v.GetType().Name == "TouchpadViewNode"));
            var panels = W.Do(() => view.m_Children.Cast<ENMSelectable>().ToArray());
            Assert.Equal(new[] { "Engine", "Winch" }, panels.Select(p => p.EModel.Name));
            Assert.Equal(new[] { "Engine 0|Engine 1", "Winch 0" }, W.Do(() => panels.Select(p => string.Join("|", p.m_Children.Cast<ENMSelectable>().Select(c => c.EModel.Name))).ToArray()));
        }

        // Two files of MAKAI $MOECS cable shape telegrams dropped ("Load Makai lines") become two cables, each of its file's
        // points at their WGS 84 positions and depths in metres (the height in cm below the surface).
        [Fact]
        public void DroppedMakaiLinesBecomeCables()
        {
            W.Command("utm 32 n");
            var shapes = new[] { new[] { (59.90, 10.70, 210), (59.905, 10.705, 120), (59.91, 10.71, 0) }, new[] { (59.80, 10.60, 350), (59.81, 10.61, 0) } };
            int before = W.Do(() => DM.getSelectables<NMMakaiCable>().Count);
            var files = shapes.Select(s =>
            {
                string fn = Path.Combine(Dir(), "cable.txt");
                File.WriteAllText(fn, "$MOECS,CBL,SHP,7," + (s.Length - 1) + ",1," + string.Join(",", s.Select(p =>
                    string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.000000},{1:0.000000},{2},0,N", p.Item1, p.Item2, p.Item3))) + "\r\n");
                return fn;
            }).ToArray();
            W.Answer("Load Makai lines");
            W.Drop(files);
            var cables = W.Until(() => DM.getSelectables<NMMakaiCable>().Skip(before).ToList() is var l && l.Count == 2 ? l : null);
            var geodesy = W.Do(() => DM.GetGeodesy());
            foreach (var (cable, shape) in cables.OrderByDescending(c => c.pts.Count).Zip(shapes, (c, s) => (c, s)))
            {
                Assert.Equal(shape.Select(p => -(double)p.Item3 / 100.0), cable.pts.Select(p => p.z));
                var last = geodesy.WGS84LonLat2EN_m(new EVector3D(shape.Last().Item2, shape.Last().Item1, 0));
                Assert.Equal(last.x, cable.pts.Last().x, 3);
                Assert.Equal(last.y, cable.pts.Last().y, 3);
            }
        }

        // An eventing XML (an event collection as the program's serializer writes it under the Events element that the drop
        // looks for: its event type and two events, with their GUIDs) dropped ("Load Events") becomes an event collection, the
        // active one, whose events the event table window lists. The same file dropped again clashes with the collection now
        // in the project: "Continue" loads it with new GUIDs for the collection and its event type; "Cancel" loads nothing.
        [Fact]
        public void AnEventingXmlDroppedTwiceIsLoadedWithNewGuidsOrNotAtAll()
        {
            string fn = Path.Combine(Dir(), "Debris.xml");
            var (collection, type) = W.Do(() =>
            {
                var ec = new EventCollection("Debris survey");
                var t = new EventType("Debris");
                ec.AddChild(t);
                t.AddChild(new PointEvent("Can 1", new EVector3D(500010, 6200020, -30.5)));
                t.AddChild(new PointEvent("Can 2", new EVector3D(500012, 6200022, -32)));
                Assert.True(new Alvetro.Common.ESerializer.ESerializer(fn, true).Save(ec, "Events"));
                return (ec.GUID, t.GUID);
            });

            var manager = W.Do(() => DM.GetEventManager(true));
            Func<EventCollection[]> loaded = () => manager.m_Children.OfType<EventCollection>().Where(c => c.getSelectables<EventType>().Any(t => t.EModel.Name == "Debris")).ToArray();
            W.Answer("Load Events", "Continue");
            W.Drop(fn);
            var first = W.Until(() => loaded().SingleOrDefault());
            Assert.Equal(collection, W.Do(() => first.GUID));
            Assert.Same(first, W.Do(() => NaviModel.ProjectTree.EventManager.ActiveChild));
            W.Menu("eventwindow");
            var table = W.Until(() => W.Form._EventWindow.Visible ? W.Form._EventWindow : null);
            Assert.Equal(new[] { "Can 1", "Can 2" }, W.Until(() => table.GetEventGridControls().First().GetItems().Select(i => i.m_Ev.EModel.Name).OrderBy(n => n).ToArray() is var a && a.Length == 2 ? a : null));

            W.Drop(fn);
            var both = W.Until(() => loaded() is var l && l.Length == 2 ? l : null);
            Assert.StartsWith("Error loading " + fn + ": This Document has conflicting Guids", W.Message("Error loading"));
            var second = both.Single(c => c != first);
            Assert.NotEqual(collection, W.Do(() => second.GUID));
            Assert.NotEqual(type, W.Do(() => second.getSelectables<EventType>().Single(t => t.EModel.Name == "Debris").GUID));
            Assert.Equal(type, W.Do(() => first.getSelectables<EventType>().Single(t => t.EModel.Name == "Debris").GUID));
            Assert.Equal(2, W.Do(() => second.GetEvents().Count()));

            W.Answer("Load Events", "Cancel");
            W.Drop(fn);
            W.Message("Error loading");
            Assert.Equal(2, W.Do(() => loaded().Length));
        }
    }
}
