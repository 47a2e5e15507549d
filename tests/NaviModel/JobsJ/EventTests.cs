using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NaviModel;
using NaviModel.Event;
using NaviModel.ProjectTree;
using Xunit;
using static Tests.NaviModelProgram.MainWindow;

namespace Tests.JobsJ
{
    public class EventTests
    {
        const string Lines = "Debris/Can|0|Debris/Can||Start event|None||NoSnap|10|40|-65536|80|50|normal\n" +
                             "Debris/Anchor|0|Debris/Anchor||Start event|None||NoSnap|95|40|-16711936|80|50|normal\n" +
                             "Pipe/Free span|0|Pipe/Free span||Start event|None||NoSnap|10|95|-16776961|90|60|normal\n";

        [Fact] // J59: a new event collection (no template folder: a blank one), then a dropped eventing-tablet file (.etf) gives the
               // collection its event types and the tablet its buttons; the tablet's save writes them back (positions, colours, sizes).
        public void NewCollectionTakesTabletFileAndSavesItBack()
        {
            W.Answer();
            int before = W.Do(() => DM.GetEventManager(true).m_Children.OfType<EventCollection>().Count());
            W.Do(() => onNewEventCollection.execute());
            Assert.Contains(W.Messages, m => m.StartsWith("New Event Collection: 168452 Error getting templates."));
            var ec = W.Do(() => EventManager.ActiveChild);
            Assert.Equal(before + 1, W.Do(() => DM.GetEventManager(true).m_Children.OfType<EventCollection>().Count()));

            string d = Dir(), setup = Path.Combine(d, "Setup.txt"), etf = Path.Combine(d, "Survey.etf");
            File.WriteAllText(setup, "#Version 1.5\n" + Lines);
            new ZipPacker().PackageFiles(new List<string> { setup }, etf, true);
            W.Do(() => DM.OnDragDrop(new[] { etf }, false));
            var leaves = W.Until(() => ec.getSelectables<EventType>().Where(t => t != ec && !t.m_Children.OfType<EventType>().Any()).Select(t => t.EModel.Name).OrderBy(n => n).ToArray() is var a && a.Length == 3 ? a : null);
            Assert.Equal(new[] { "Anchor", "Can", "Free span" }, leaves);

            string saved = Path.Combine(d, "Saved.etf"), back = Directory.CreateDirectory(Path.Combine(d, "back")).FullName;
            W.Do(() => GlobalSingleton.MF._EventingTablet.SaveSetup(saved));
            Assert.True(new ZipPacker().UncompressFile(back, saved, true).Success);
            var rows = File.ReadAllLines(Path.Combine(back, "Setup.txt")).Where(l => l.Length > 0).ToList();
            Assert.Equal("#Version 1.5", rows[0]);
            Assert.Equal(Lines.Split('\n').Where(l => l.Length > 0).Select(Key), rows.Skip(1).Select(Key));
        }

        [Fact] // J59: a dropped tablet file with a button line that stops after its position (10 fields) still gives every button.
        public void TabletFileWithAShortButtonLineKeepsEveryButton()
        {
            W.Answer();
            W.Do(() => onNewEventCollection.execute());
            string d = Dir(), setup = Path.Combine(d, "Setup.txt"), etf = Path.Combine(d, "Short.etf");
            File.WriteAllText(setup, "#Version 1.5\n" + Lines + "Debris/Tyre|0|Debris/Tyre||Start event|None||NoSnap|95|95\n");
            new ZipPacker().PackageFiles(new List<string> { setup }, etf, true);
            W.Do(() => DM.OnDragDrop(new[] { etf }, false));
            Assert.Equal(new[] { "Debris/Anchor", "Debris/Can", "Debris/Tyre", "Pipe/Free span" },
                W.Do(() => GlobalSingleton.MF._EventingTablet.vEventTabletButtons.Select(b => b.Name).OrderBy(n => n).ToArray()));
        }

        [Fact] // Recalculating positions from a static Location property moves the events to the decimal coordinates it holds.
        public void EventsMoveToTheDecimalLocationInTheirStaticProperty()
        {
            var ev = W.Do(() =>
            {
                var e = new PointEvent("Can 3", new Alvetro.Common.MGeometry.EVector3D(500000, 6640000, -30));
                e.AddStaticValue("Position", "500100.5 6640200.25 -30.75");
                EventRelocation.RelocateEvent(new List<NaviModel.Event.Event> { e }, EventRelocation.BasedOn.StaticProperty, EventRelocation.PropertyType.Location, "Position", false);
                return e;
            });
            Assert.Equal((500100.5, 6640200.25, -30.75), W.Do(() => (ev.Location_m.x, ev.Location_m.y, ev.Location_m.z)));
        }

        [Fact] // A flat triangle, 10 m long and 1 m high (its longest side joins neighbouring vertices), is 1 m wide.
        public void FlatTrianglePolygonIsAsWideAsItsHeight()
        {
            var pts = new List<Alvetro.Common.MGeometry.EVector3D> { new Alvetro.Common.MGeometry.EVector3D(0, 0, 0), new Alvetro.Common.MGeometry.EVector3D(1000, 0, 0), new Alvetro.Common.MGeometry.EVector3D(500, 100, 0) };
            Assert.Equal(1.0, W.Do(() => new PolygonEvent("Tri", new Alvetro.Common.MGeometry.EVector3D(500000, 6640000, -30), pts).GetWidth()), 6);
        }

        [Fact] // An old-format circle record converts to a circle of twice its stored radius; an old box record keeps no rotation.
        public void OldEventRecordsConvertToTheirCircleAndBox()
        {
            ConvertObject Old(params (string, string)[] fields) => W.Do(() =>
            {
                var ser = new Alvetro.Common.ESerializer.ESerializer("");
                ser.NMCLISetup("Event");
                foreach (var (name, value) in fields) ser.Peek().Add(new System.Xml.Linq.XElement(name, value));
                var ev = new NaviModel.Event.Event();
                EventHelp.OldEventData.LoadDatafromOldEvents(ev, ser);
                return ev.ConvertToObject;
            });
            var circle = Old(("CircleEvent", "TRUE"), ("m_dRadius", "2.5"));
            Assert.Equal((ConvertObject.ConvertTo.CircleEvent, 5.0), (circle?.m_ConvertTo, circle?.m_Diameter));
            var box = Old(("m_dWidth", "2"), ("m_dLength", "3"), ("m_dHeight", "1.5"));
            Assert.Equal((2.0, 3.0, 0.0), (box.m_Width, box.m_Length, box.m_Rotation));
        }

        [Fact] // A collection saved by the JSON event adapter loads back from the same file: its type, and its event at its position.
        public void JsonSavedCollectionLoadsBack()
        {
            string fn = Path.Combine(Dir(), "Events.json");
            var back = W.Do(() =>
            {
                var ec = new EventCollection("Saved");
                var et = new EventType("Debris");
                ec.AddEventType(et);
                et.AddChildNoLog(new PointEvent("Can", new Alvetro.Common.MGeometry.EVector3D(500000, 6640000, -30)));
                new JsonEventAdapter(fn).SaveEvents(ec);
                var loaded = new EventCollection("Loaded");
                new JsonEventAdapter(fn).LoadEvents(loaded);
                return loaded.GetEvents().Select(e => (EventCollectionComparer.EventTypeLite.TypePath(e), e.EModel.Name, e.Location_m.x, e.Location_m.y, e.Location_m.z)).ToArray();
            });
            Assert.Equal(new[] { ("Debris", "Can", 500000.0, 6640000.0, -30.0) }, back);
        }

        /// <summary>A tablet line's name, tree path, position, colour and size.</summary>
        static string Key(string line)
        {
            var f = line.Split('|');
            return string.Join("|", f[0], f[2], f[8], f[9], f[10], f[11], f[12]);
        }
    }
}
