/*
 * Gathers static helpers for survey events. They filter events by a user-drawn boundary or by the
 * rejected flag, sort them through a dialog, and create new events by mouse mode. They also
 * serialize property dictionaries and geometry, build WinForms context menus that add, remove,
 * relocate or lock properties, and turn events into export cells. EventNode is the handle the menu
 * code passes around: GetEvents resolves it to a list of events, and Refresh redraws the affected
 * tree nodes afterwards. Export first registers column names under category tags in GetDataTypes,
 * then GetDataOfType resolves each cell per event through GetDataForType. OldEventData maps a
 * legacy field set onto an Event, and EventValidation is an AutoForm host whose ExposeGui must run
 * before GetInvalidEvents reads the limits it collected.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Event
{

    /// <summary>
    /// Every direct member is static or a nested type; shared program state is reached through
    /// GlobalSingleton, GlobalUnitScheme, VideoManager and EventManager rather than held here.
    /// </summary>
    public class EventHelp
    {
        /// <summary>
        /// Wraps whatever a tree node or menu acts on: a single Event, a loose list of events, an
        /// EventType, an EventCollection, or the triple of collection, type and event. Each
        /// constructor fills only its own fields and leaves the rest null, and Refresh and
        /// GetEvents both decide what to do by checking which fields are non-null.
        /// </summary>
        public class EventNode
        {
            /// <summary>
            /// Several of these may be set at once through the three-argument constructor; in that
            /// case GetEvents returns just m_Event while Refresh touches all that are set.
            /// </summary>
            public Event m_Event;
            public List<Event> m_vEvents;
            public EventType m_EventType;
            public EventCollection m_EventCollection;

            public EventNode(Event mEvent)
            {
                m_Event = mEvent;
            }

            public EventNode(List<Event> vEvent)
            {
                m_vEvents = vEvent;
            }

            public EventNode(EventType mEventType)
            {
                m_EventType = mEventType;
            }

            public EventNode(EventCollection mEventCollection)
            {
                m_EventCollection = mEventCollection;
            }

            /// <summary>
            /// With all three given, GetEvents resolves to the single event, but Refresh refreshes
            /// the event, its type and its collection together so all three redraw.
            /// </summary>
            public EventNode(EventCollection mEventCollection, EventType mEventType, Event mEvent)
            {
                m_Event = mEvent;
                m_EventType = mEventType;
                m_EventCollection = mEventCollection;
            }

            /// <summary>
            /// Each set reference refreshes itself by being passed as its own argument. After that
            /// the global EventManager updates its active child once, whatever was refreshed.
            /// </summary>
            public void Refresh()
            {
                m_Event?.Refresh(m_Event);
                m_EventType?.Refresh(m_EventType);
                m_EventCollection?.Refresh(m_EventCollection);
                if (m_vEvents != null)
                {
                    // A loose list can span several types, so refresh runs per distinct parent
                    // rather than per event: ten events under two parents cause two parent
                    // refreshes.
                    foreach (var e in m_vEvents.Select(x => x.m_Parent).Distinct())
                    {
                        e.Refresh(e);
                    }
                }
                NaviModel.ProjectTree.EventManager.UpdateActiveChild();
            }

            /// <summary>
            /// Resolution follows a fixed priority: single event, then type, then collection, then
            /// list. A node with nothing set yields a new empty list rather than null, so callers
            /// can iterate without a check.
            /// </summary>
            public List<Event> GetEvents()
            {
                if (m_Event != null)
                    return new List<Event> { m_Event };
                if (m_EventType != null)
                    return m_EventType.GetEvents();
                if (m_EventCollection != null)
                    return m_EventCollection.GetEvents();
                // The stored list itself is returned, not a copy, so a caller that alters the
                // result alters the node's list.
                if (m_vEvents != null)
                    return m_vEvents;
                return new List<Event>();
            }
        }
        /// <summary>
        /// Collects every event below a tree item. Rejected events are dropped only when the
        /// project setting b_IgnoreRejectedEvents is false; when it is true, the list from
        /// GetEvents is returned unchanged.
        /// </summary>
        public static List<Event> getEventsUnder(ENMSelectable root)
        {
            List<Event> evs = root.GetEvents();
            if (!GlobalSingleton.DataModel.projectSettings.eventSettings.b_IgnoreRejectedEvents)
            {
                evs = evs.Where(k => !k.Rejected).ToList();
            }
            return evs;
        }
        /// <summary>
        /// Asks the user for a boundary and removes each given event whose location lies within it,
        /// through the event's parent type and without logging. A cancelled or missing boundary
        /// returns before anything is removed.
        /// </summary>
        public static void DeleteInsideBoundary(List<Event> vEvents)
        {
            // The null-conditional call turns a null answer from getBoundaryFromUser into a null
            // polygon, which the check below treats as a cancel.
            EPolygon2D boundaryCoordinates = GlobalSingleton.DataModel.getBoundaryFromUser()?.getPolylineCollectionBoundary(1);
            var remove = new List<Event>();

            if (boundaryCoordinates == null)
                return;

            // Matches are collected first and removed in a separate pass, so no removal happens
            // while vEvents is being enumerated.
            foreach (var ev in vEvents)
            {
                if (boundaryCoordinates.Contains(ev.Location_m))
                {
                    remove.Add(ev);
                }
            }

            // Events whose parent is not an EventType, or that have no parent, are passed over by
            // the as-cast and the null-conditional call.
            foreach (var ev in remove)
            {
                (ev.m_Parent as EventType)?.RemoveChildNoLog(ev, ENMSelectable.RemoveEvents.NonMemory);
            }
        }
        /// <summary>
        /// Same as DeleteInsideBoundary with the test negated: events outside the polygon are
        /// removed and those inside are kept. The same cancel rule applies.
        /// </summary>
        public static void DeleteOutsideBoundary(List<Event> vEvents)
        {
            EPolygon2D boundaryCoordinates = GlobalSingleton.DataModel.getBoundaryFromUser()?.getPolylineCollectionBoundary(1);
            var remove = new List<Event>();

            if (boundaryCoordinates == null)
                return;

            foreach (var ev in vEvents)
            {
                if (!boundaryCoordinates.Contains(ev.Location_m))
                {
                    remove.Add(ev);
                }
            }

            foreach (var ev in remove)
            {
                (ev.m_Parent as EventType)?.RemoveChildNoLog(ev, ENMSelectable.RemoveEvents.NonMemory);
            }
        }
        /// <summary>
        /// Shows the sort dialog and returns the resulting list; the input list itself is never
        /// reordered, because the sorts build new lists. If the dialog is cancelled the order is
        /// kept, but the end-link filter below still runs on whatever m_bRemoveEndLink holds, which
        /// starts false.
        /// </summary>
        public static List<Event> OrderEvents(List<Event> vEvents)
        {
            EventSort es = new EventSort();

            var af = new AutoForm(es, "Sort Events");

            if (af.ShowDialog(GlobalSingleton.MF))
            {
                // Sort keys come from GetDynamicData for KP or Date. OrderBy is a stable sort, so
                // events with equal keys keep their incoming order.
                switch (es.sortBy)
                {
                    case EventSort.SortBy.KP:
                        vEvents = vEvents.OrderBy(x => x.GetDynamicData(DynamicEventData.DynamicEventTypes.KP)).ToList();
                        break;
                    case EventSort.SortBy.DesKp:
                        vEvents = vEvents.OrderByDescending(x => x.GetDynamicData(DynamicEventData.DynamicEventTypes.KP)).ToList();
                        break;
                    case EventSort.SortBy.Time:
                        vEvents = vEvents.OrderBy(x => x.GetDynamicData(DynamicEventData.DynamicEventTypes.Date)).ToList();
                        break;
                    case EventSort.SortBy.DesTime:
                        vEvents = vEvents.OrderByDescending(x => x.GetDynamicData(DynamicEventData.DynamicEventTypes.Date)).ToList();
                        break;
                }
            }

            if (es.m_bRemoveEndLink)
            {
                // An event is dropped only when it has a linked event and is marked as the End
                // side of the link; unlinked events and events with any other link type stay.
                vEvents = vEvents.Where(x => x.LinkedEvent == null || !(x.LinkedType == Event.LinkType.End)).ToList();
            }

            return vEvents;
        }
        /// <summary>
        /// Dialog model for OrderEvents. sb holds the combo index the user chose and sortBy casts
        /// it to SortBy, so the display strings in ExposeGui must stay in the same order as the
        /// enum members: index 0 is KP, 1 descending KP, 2 Time, 3 descending Time, 4 Type.
        /// </summary>
        private class EventSort : AutoForm.Host
        {
            public bool m_bRemoveEndLink;
            int sb;

            public SortBy sortBy
            {
                get { return (SortBy)sb; }
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Label("How should the events be sorted?");

                v.Combo("Sort", ref sb, new List<string> { "KP", "Descending KP", "Time", "Descending Time", "Type" });

                // The checkbox writes into m_bRemoveEndLink by reference, and OrderEvents reads it
                // after the dialog closes.
                v.Check("Should End Link be removed from export result?", ref m_bRemoveEndLink, false, true, true);
            }

            public enum SortBy
            {
                KP,
                DesKp,
                Time,
                DesTime,
                Type,
            }
        }
        /// <summary>
        /// Stores each dictionary as a string list of "key|value" entries named DynamicData and
        /// StaticData. On loading it clears the dictionaries and rebuilds them from those lists,
        /// and both branches use the same names, so what one writes the other reads back.
        /// </summary>
        public static void SerializedataLists(ESerializer ser, ref Dictionary<string, string> vDynamicList, ref Dictionary<string, string> vStaticList)
        {
            if (ser.IsSaving())
            {
                // Example: a pair with key Depth and value [KP] is written as "Depth|[KP]".
                var dd = vDynamicList.Select(x => string.Format("{0}|{1}", x.Key, x.Value)).ToList();
                ser.SerializeStringList(ref dd, "DynamicData");
                var dd2 = vStaticList.Select(x => string.Format("{0}|{1}", x.Key, x.Value)).ToList();
                ser.SerializeStringList(ref dd2, "StaticData");
            }
            if (ser.IsLoading())
            {
                List<string> dd = new List<string>();
                ser.SerializeStringList(ref dd, "DynamicData");
                // Clearing first means the loaded entries replace what the dictionary held instead
                // of merging with it.
                vDynamicList.Clear();
                foreach (var i in dd)
                {
                    // Only the first and last split pieces are used, so keys and values must not
                    // contain '|' to round-trip. An entry with no '|' gives a key equal to its
                    // value, and a repeated key makes Dictionary.Add throw.
                    var item = i.Split('|');
                    vDynamicList.Add(item.First(), item.Last());
                }

                List<string> dd2 = new List<string>();
                ser.SerializeStringList(ref dd2, "StaticData");
                vStaticList.Clear();
                foreach (var i in dd2)
                {
                    var item = i.Split('|');
                    vStaticList.Add(item.First(), item.Last());
                }
            }
        }
        /// <summary>
        /// Extends the two-list overload with a third list named LinkData in the same "key|value"
        /// encoding; the dynamic and static lists are handled first by delegating to the shorter
        /// overload.
        /// </summary>
        public static void SerializedataLists(ESerializer ser, ref Dictionary<string, string> vDynamicList, ref Dictionary<string, string> vStaticList, ref Dictionary<string, string> vLinkList)
        {
            SerializedataLists(ser, ref vDynamicList, ref vStaticList);
            if (ser.IsSaving())
            {
                var dd2 = vLinkList.Select(x => string.Format("{0}|{1}", x.Key, x.Value)).ToList();
                ser.SerializeStringList(ref dd2, "LinkData");
            }
            if (ser.IsLoading())
            {
                List<string> dd2 = new List<string>();
                ser.SerializeStringList(ref dd2, "LinkData");
                vLinkList.Clear();
                foreach (var i in dd2)
                {
                    var item = i.Split('|');
                    // Link entries follow the same split rule as the property lists, with the link
                    // title as key and the link text as value, as AddUserLink stores them.
                    vLinkList.Add(item.First(), item.Last());
                }
            }
        }
        /// <summary>
        /// Writes or reads a point list as a count named nPoints followed by one vector per point,
        /// named relativeCoordinates_0, relativeCoordinates_1 and so on. On loading the points are
        /// appended after any existing entries, so the caller should pass an empty list.
        /// </summary>
        public static void serializeGeometry(ESerializer ser, List<EVector3D> relativeCoordinates_cm)
        {
            EVector3D point = null;
            int nPoints = relativeCoordinates_cm.Count;
            // The count is serialized before branching, so the same call writes it when saving and
            // replaces it with the stored value when loading; the load loop then runs that many
            // times.
            ser.SerializeInt(ref nPoints, "nPoints");
            if (ser.IsSaving())
            {
                for (int i = 0; i < nPoints; i++)
                {
                    point = relativeCoordinates_cm[i];
                    ser.SerializeVector(ref point, string.Format("relativeCoordinates_{0}", i));
                }
            }
            if (ser.IsLoading())
            {
                for (int i = 0; i < nPoints; i++)
                {
                    ser.SerializeVector(ref point, string.Format("relativeCoordinates_{0}", i));
                    relativeCoordinates_cm.Add(point);
                }
            }
        }
        /// <summary>
        /// Builds a closed rectangle outline centred on the origin, in centimetres relative to the
        /// event position. Width and length are in metres and rotation in degrees; the result has
        /// five points, the last a copy of the first so the ring closes.
        /// </summary>
        public static List<EVector3D> getRectShape_rel(double width_m, double length_m, double rotation)
        {
            var v1 = new EVector2D(0, 1);
            // The axis starts as (0,1) and is rotated by the negated angle; at rotation 0 it stays
            // (0,1), so length runs along y.
            v1.rotateDEG(-rotation);
            var v2 = v1.hatcw();
            // Multiplying by 100 converts metres to centimetres and by 0.5 gives the half extent.
            // At rotation 0 a length of 4 m makes v1 (0, 200), and a width of 2 m makes v2 the
            // hatcw result of the axis scaled by 100.
            v1 *= (length_m * 100 * 0.5);
            v2 *= (width_m * 100 * 0.5);


            var center = new EVector3D(0, 0, 0);


            // Corners run centre - v2 + v1, + v2 + v1, + v2 - v1, - v2 - v1, so consecutive
            // entries are neighbouring corners and the outline walks around the rectangle in one
            // direction.
            var result = new List<EVector3D> { center - v2 + v1, center + v2 + v1, center + v2 - v1, center - v2 - v1 };
            // The first corner is copied through the EVector3D constructor and appended to close
            // the outline.
            result.Add(new EVector3D(result[0]));
            return result;
        }
        /// <summary>
        /// Lets the user pick E3DLink objects and adds one new event type named Imported Events to
        /// the collection. The type holds one event per link, placed at the link centre. A null
        /// selection or an empty one returns without adding any type.
        /// </summary>
        public static void ImportE3dLinks(EventCollection ec)
        {
            var links = GlobalSingleton.DataModel.getSelectablesFromUser<E3DLink>("Import as Events");
            if (links == null)
                return;

            if (!links.Any())
                return;

            EventType newE = new EventType("Imported Events");

            foreach (var link in links)
            {
                // Plain Event instances are created, not a shape subclass. The centre comes back
                // in centimetres and is scaled by 0.01 into metres, so 12345 cm becomes 123.45 m.
                var point = new Event
                {
                    Location_m = link.GetCenterPositionENZ_cm() * 0.01,
                };
                newE.AddEvent(point);
            }
            ec.AddEventType(newE);
        }
        /// <summary>
        /// Factory that maps a drawing mouse mode to a new event subclass placed at location_m and
        /// named after the event type. Rectangles start at 1 by 1 with rotation 0, lines at 1 with
        /// rotation 0, and circles take the type's default diameter. A mode with no case returns
        /// null, so callers must check.
        /// </summary>
        public static Event GetEvent(EventType.MouseMode vType, EventType type, EVector3D location_m)
        {
            switch (vType)
            {
                case EventType.MouseMode.Point:
                    return new PointEvent(type.GetName(), location_m);
                case EventType.MouseMode.Circle:
                    return new CircleEvent(type.GetName(), location_m, type.GetDefaultDiameterSize());
                case EventType.MouseMode.Rectangle:
                    return new RectangleEvent(type.GetName(), location_m, 1, 1, 0);
                case EventType.MouseMode.Line:
                    return new LineEvent(type.GetName(), location_m, 1, 0);
                case EventType.MouseMode.Polygon:
                    return new PolygonEvent(type.GetName(), location_m);
                case EventType.MouseMode.PolyLine:
                    return new PolyLineEvent(type.GetName(), location_m);
                case EventType.MouseMode.EasyRectangle:
                    return new EasyRectangleEvent(type.GetName(), location_m);
            }
            return null;
        }

        /// <summary>
        /// Same mapping without a location, for events positioned later. Circles still get the
        /// type's default diameter, while the other shapes rely on their own constructors; an
        /// unmatched mode again returns null.
        /// </summary>
        public static Event GetEvent(EventType.MouseMode vType, EventType type)
        {
            switch (vType)
            {
                case EventType.MouseMode.Point:
                    return new PointEvent(type.GetName());
                case EventType.MouseMode.Circle:
                    return new CircleEvent(type.GetName(), type.GetDefaultDiameterSize());
                case EventType.MouseMode.Rectangle:
                    return new RectangleEvent(type.GetName());
                case EventType.MouseMode.Line:
                    return new LineEvent(type.GetName());
                case EventType.MouseMode.Polygon:
                    return new PolygonEvent(type.GetName());
                case EventType.MouseMode.PolyLine:
                    return new PolyLineEvent(type.GetName());
                case EventType.MouseMode.EasyRectangle:
                    return new EasyRectangleEvent(type.GetName());
            }
            return null;
        }
        /// <summary>
        /// Builds context menu items for event nodes. Each item holds a lambda that captures the
        /// dictionary and EventNode it was built with, so a click acts on their contents at click
        /// time. Methods without PerEvent in their name change the shared property dictionary,
        /// while the PerEvent ones write into each event the node resolves to.
        /// </summary>
        public class MenuStuff
        {
            /// <summary>
            /// The member names double as property keys: RemoveValue compares keys with
            /// TDate.Date.ToString() and the other two, so renaming a member changes which keys get
            /// per-event removal.
            /// </summary>
            private enum TDate
            {
                Date,
                Time,
                DateTime
            }

            /// <summary>
            /// Static Property submenu. The three time entries stamp each event with a value taken
            /// from its Date dynamic value; the user-defined entry opens an expression window that
            /// writes to the shared dictionary.
            /// </summary>
            public static ToolStripMenuItem AddStaticContextItems(Dictionary<string, string> vStaticData, EventHelp.EventNode ev)
            {
                return new ToolStripMenuItem("New Static Property")
                {
                    DropDownItems =
                    {
                        new ToolStripMenuItem("Date", null, (s, e) => { AddStaticDateTimeValue(vStaticData, ev, TDate.Date); }),
                        new ToolStripMenuItem("Time", null, (s, e) => { AddStaticDateTimeValue(vStaticData, ev, TDate.Time); }),
                        new ToolStripMenuItem("DateTime", null, (s, e) => { AddStaticDateTimeValue(vStaticData, ev, TDate.DateTime); }),
                        new ToolStripSeparator(),
                        new ToolStripMenuItem("Userdefined Value", null, (s, e) => { AddStaticUserValue(vStaticData, ev); })
                    }
                };
            }

            private static void AddStaticDateTimeValue(Dictionary<string, string> vStaticData, EventHelp.EventNode ev, TDate t)
            {
                // First the shared dictionary gets the key with an empty expression, which also
                // refreshes the node once. Then each event gets its own formatted value.
                if (t == TDate.Date)
                    AddUserProperty("Date", "", vStaticData, ev);
                if (t == TDate.Time)
                    AddUserProperty("Time", "", vStaticData, ev);
                if (t == TDate.DateTime)
                    AddUserProperty("DateTime", "", vStaticData, ev);

                foreach (var item in ev.GetEvents())
                {
                    // The formats are custom .NET date patterns, where '/' and ':' become the
                    // current culture's date and time separators and fff gives milliseconds;
                    // DateTime combines the Date and Time patterns.
                    var d = item.GetDynamicData(DynamicEventData.DynamicEventTypes.Date);

                    if (t == TDate.Date)
                        item.AddStaticValue("Date", $"{d:yyyy/MM/dd}");
                    if (t == TDate.Time)
                        item.AddStaticValue("Time", $"{d:HH:mm:ss.fff}");
                    if (t == TDate.DateTime)
                        item.AddStaticValue("DateTime", $"{d:yyyy/MM/dd HH:mm:ss.fff}");
                }
                // A second refresh runs after the per-event values are written, because the one
                // inside AddUserProperty came before them.
                ev.Refresh();
            }

            /// <summary>
            /// Builds a removal submenu with one entry per key of the shared dictionary. It returns
            /// null when the dictionary is empty, so callers must check before adding the result to
            /// a menu.
            /// </summary>
            public static ToolStripMenuItem RemovePropertyContextItems(string itemName, Dictionary<string, string> vDynamicData, EventHelp.EventNode ev)
            {
                if (vDynamicData.Count > 0)
                {
                    var mi = new ToolStripMenuItem(itemName);
                    foreach (var field in vDynamicData)
                    {
                        // The key is copied into a local, so each lambda removes its own entry.
                        string toRemove = field.Key;
                        mi.DropDownItems.Add(new ToolStripMenuItem(field.Key, null, (s, e) => { RemoveValue(toRemove, vDynamicData, ev); }));
                    }
                    return mi;
                }
                return null;
            }

            /// <summary>
            /// Like RemovePropertyContextItems, but removes the key from every event rather than
            /// from the dictionary. datatype picks dynamic or static removal; any other DataType
            /// value adds no entries and leaves an empty submenu.
            /// </summary>
            public static ToolStripMenuItem RemovePropertyContextItemsPerEvent(string itemName, Dictionary<string, string> vDynamicOrStaticData, EventHelp.EventNode ev, Event.DataType datatype)
            {
                if (vDynamicOrStaticData.Count > 0)
                {
                    var mi = new ToolStripMenuItem(itemName);
                    foreach (var field in vDynamicOrStaticData)
                    {
                        string toRemove = field.Key;
                        if (datatype == Event.DataType.Dynamic)
                            mi.DropDownItems.Add(new ToolStripMenuItem(field.Key, null, (s, e) => { RemoveDynamicPropertyPerEvent(toRemove, vDynamicOrStaticData, ev); }));
                        if (datatype == Event.DataType.Static)
                            mi.DropDownItems.Add(new ToolStripMenuItem(field.Key, null, (s, e) => { RemoveStaticPropertyPerEvent(toRemove, vDynamicOrStaticData, ev); }));
                    }
                    return mi;
                }
                return null;
            }
            /// <summary>
            /// Dynamic Property submenu for the shared dictionary. Each built-in type is stored
            /// under its friendly name with the expression "[Name]" formatted from the enum value,
            /// so the KP type gives "[KP]". A videos submenu and a user-defined entry follow
            /// between separators, and vStatickeys goes to the expression window.
            /// </summary>
            public static ToolStripMenuItem AddDynamicContextItems(Dictionary<string, string> vDynamicData, EventHelp.EventNode ev, List<string> vStatickeys = null)
            {
                var relocate = new ToolStripMenuItem("New Dynamic Property");

                foreach (var value in DynamicEventData.GetDynamicTypesForGui())
                {
                    relocate.DropDownItems.Add(new ToolStripMenuItem(value.FriendlyName(), null, (s, e) => { AddUserProperty(value.FriendlyName(), string.Format("[{0}]", value), vDynamicData, ev); }));
                }


                relocate.DropDownItems.Add(new ToolStripSeparator());

                var videos = AddVideoToolStrip(vDynamicData, ev);

                relocate.DropDownItems.Add(videos);


                relocate.DropDownItems.Add(new ToolStripSeparator());
                relocate.DropDownItems.Add(new ToolStripMenuItem("Userdefined", null, (s, e) => { AddDynamicUserValue(vDynamicData, ev, vStatickeys); }));
                return relocate;
            }

            /// <summary>
            /// Per-event twin of AddDynamicContextItems. The built-in and video entries call the
            /// three-argument AddUserPropertyPerEvent, which writes a dynamic value into each event
            /// instead of the dictionary; vDynamicData reaches only the user-defined entry.
            /// </summary>
            public static ToolStripMenuItem AddDynamicContextItemsPerEvent(Dictionary<string, string> vDynamicData, EventHelp.EventNode ev, List<string> vStatickeys)
            {
                var relocate = new ToolStripMenuItem("New Dynamic Property");

                foreach (var value in DynamicEventData.GetDynamicTypesForGui())
                {
                    relocate.DropDownItems.Add(new ToolStripMenuItem(value.FriendlyName(), null, (s, e) => { AddUserPropertyPerEvent(value.FriendlyName(), string.Format("[{0}]", value), ev); }));
                }


                relocate.DropDownItems.Add(new ToolStripSeparator());
                var videos = AddVideoToolStripPerEvent(ev);
                relocate.DropDownItems.Add(videos);

                relocate.DropDownItems.Add(new ToolStripSeparator());
                relocate.DropDownItems.Add(new ToolStripMenuItem("Userdefined", null, (s, e) => { AddDynamicUserValuePerEvent(vDynamicData, ev, vStatickeys); }));
                return relocate;
            }
            /// <summary>
            /// Only the user-defined entry differs from AddStaticContextItems. The Date, Time and
            /// DateTime entries still go through AddStaticDateTimeValue, which also writes the key
            /// into vStaticData.
            /// </summary>
            public static ToolStripMenuItem AddStaticContextItemsPerEvent(Dictionary<string, string> vStaticData, EventHelp.EventNode ev, List<string> vStatickeys)
            {
                return new ToolStripMenuItem("New Static Property")
                {
                    DropDownItems =
                    {
                        new ToolStripMenuItem("Date", null, (s, e) => { AddStaticDateTimeValue(vStaticData, ev, TDate.Date); }),
                        new ToolStripMenuItem("Time", null, (s, e) => { AddStaticDateTimeValue(vStaticData, ev, TDate.Time); }),
                        new ToolStripMenuItem("DateTime", null, (s, e) => { AddStaticDateTimeValue(vStaticData, ev, TDate.DateTime); }),
                        new ToolStripSeparator(),
                        new ToolStripMenuItem("Userdefined Value", null, (s, e) => { AddStaticUserValuePerEvent(vStaticData, ev); })
                    }
                };
            }



            /// <summary>
            /// Videos submenu. Three bulk entries add every source, clip or image type at once,
            /// followed by one entry per single clip type and image type; source types are
            /// reachable only through their bulk entry.
            /// </summary>
            private static ToolStripMenuItem AddVideoToolStrip(Dictionary<string, string> vDynamicData, EventHelp.EventNode ev)
            {
                var videos = new ToolStripMenuItem("Videos");
                videos.DropDownItems.Add(new ToolStripMenuItem("Add All Video Sources", null, (s, e) => { AddDynamicEventType(vDynamicData, ev, DynamicEventData.GetDynamicVideoSourcesForGui()); }));
                videos.DropDownItems.Add(new ToolStripMenuItem("Add All Video Clips", null, (s, e) => { AddDynamicEventType(vDynamicData, ev, DynamicEventData.GetDynamicVideoClipsTypesForGui()); }));
                videos.DropDownItems.Add(new ToolStripMenuItem("Add All Video Images", null, (s, e) => { AddDynamicEventType(vDynamicData, ev, DynamicEventData.GetDynamicVideoImageTypesForGui()); }));
                foreach (var value in DynamicEventData.GetDynamicVideoClipsTypesForGui().Concat(DynamicEventData.GetDynamicVideoImageTypesForGui()))
                {
                    videos.DropDownItems.Add(new ToolStripMenuItem("Add " + value.FriendlyName(), null, (s, e) => { AddUserProperty(value.FriendlyName(), string.Format("[{0}]", value), vDynamicData, ev); }));
                }
                return videos;
            }

            /// <summary>
            /// Same layout as AddVideoToolStrip, but every entry writes dynamic values into each
            /// event through the per-event overload.
            /// </summary>
            private static ToolStripMenuItem AddVideoToolStripPerEvent(EventHelp.EventNode ev)
            {
                var videos = new ToolStripMenuItem("Videos");
                videos.DropDownItems.Add(new ToolStripMenuItem("Add All Video Sources", null, (s, e) => { AddDynamicEventTypePerEvent(ev, DynamicEventData.GetDynamicVideoSourcesForGui()); }));
                videos.DropDownItems.Add(new ToolStripMenuItem("Add All Video Clips", null, (s, e) => { AddDynamicEventTypePerEvent(ev, DynamicEventData.GetDynamicVideoClipsTypesForGui()); }));
                videos.DropDownItems.Add(new ToolStripMenuItem("Add All Video Images", null, (s, e) => { AddDynamicEventTypePerEvent(ev, DynamicEventData.GetDynamicVideoImageTypesForGui()); }));
                foreach (var value in DynamicEventData.GetDynamicVideoClipsTypesForGui().Concat(DynamicEventData.GetDynamicVideoImageTypesForGui()))
                {
                    videos.DropDownItems.Add(new ToolStripMenuItem("Add " + value.FriendlyName(), null, (s, e) => { AddUserPropertyPerEvent(value.FriendlyName(), string.Format("[{0}]", value), ev); }));
                }
                return videos;
            }
            /// <summary>
            /// Adds each listed type in turn. AddUserProperty refreshes the node after every key,
            /// so a list of n types causes n refreshes.
            /// </summary>
            private static void AddDynamicEventType(Dictionary<string, string> vDynamicData, EventHelp.EventNode ev, List<DynamicEventData.DynamicEventTypes> dynamicEventType)
            {
                foreach (var e in dynamicEventType)
                {
                    AddUserProperty(e.FriendlyName(), string.Format("[{0}]", e), vDynamicData, ev);
                }
            }
            /// <summary>
            /// Adds each type to every event; each call ends with an EventManager update, so n
            /// types cause n updates.
            /// </summary>
            private static void AddDynamicEventTypePerEvent(EventHelp.EventNode ev, List<DynamicEventData.DynamicEventTypes> dynamicEventType)
            {
                foreach (var e in dynamicEventType)
                {
                    AddUserPropertyPerEvent(e.FriendlyName(), string.Format("[{0}]", e), ev);
                }
            }

            /// <summary>
            /// Builds the Relocate to submenu. Every entry calls recalcPosition with a BasedOn
            /// source, an optional property type and name, and true. Enabled flags are evaluated
            /// once when the menu is built, from whether a survey, a pipeline, a track with lines,
            /// a digitized line, a KP provider or a video exists; Target is always enabled.
            /// </summary>
            public static ToolStripMenuItem MoveEventContextItems(Action<EventRelocation.BasedOn, EventRelocation.PropertyType?, string, bool> recalcPosition, List<string> vStaticProperties, List<string> vDynamicProperties)
            {
                var moveMenu = new ToolStripMenuItem("Relocate to")
                {
                    DropDownItems =
                    {
                        new ToolStripMenuItem("DTM", null, (s,e) => { recalcPosition(EventRelocation.BasedOn.DTM, null, null, true); }) {Enabled = GlobalSingleton.DataModel.GetSurvey() != null},
                        new ToolStripMenuItem("Pipe (based on $KP)", null, (s,e) => { recalcPosition(EventRelocation.BasedOn.Pipe, null, null, true); }) {Enabled = GlobalSingleton.DataModel.getSelectables<EPipeLine>().Count > 0 }
                    }
                };

                moveMenu.DropDownItems.Add(new ToolStripMenuItem("Track (based on $KP)", null, (s, e) => { recalcPosition(EventRelocation.BasedOn.Track, null, null, true); }) { Enabled = GlobalSingleton.DataModel.getSelectables<ETrack>().Any(x => x.numLines > 0) });

                moveMenu.DropDownItems.Add(new ToolStripMenuItem("Digitized Line (based on $KP)", null, (s, e) => { recalcPosition(EventRelocation.BasedOn.DigitizedLine, null, null, true); }) { Enabled = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>().Any() });

                moveMenu.DropDownItems.Add(new ToolStripMenuItem("Runline (based on $KP)", null, (s, e) => { recalcPosition(EventRelocation.BasedOn.Runline, null, null, true); }) { Enabled = GlobalSingleton.DataModel.GetKpProvider() != null });
                moveMenu.DropDownItems.Add(new ToolStripMenuItem("Video Position", null, (s, e) => { recalcPosition(EventRelocation.BasedOn.VideoCursor, null, null, true); }) { Enabled = VideoManager.VideoCount() > 0 });
                moveMenu.DropDownItems.Add(new ToolStripMenuItem("Target", null, (s, e) => { recalcPosition(EventRelocation.BasedOn.CameraTarget, null, null, true); }));


                // Property-based relocation first asks for the property through a dialog listing
                // the given names, and calls recalcPosition only when the dialog returns OK.
                moveMenu.DropDownItems.Add(new ToolStripMenuItem("Static Property", null, (s, e) =>
                {
                    var frm = new RecalculateBasedOnPropertyForm(vStaticProperties, "Static");

                    if (frm.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                    {
                        recalcPosition(EventRelocation.BasedOn.StaticProperty, frm.PropertyType, frm.PropertyName, true);
                    }
                }));

                moveMenu.DropDownItems.Add(new ToolStripMenuItem("Dynamic Property", null, (s, e) =>
                {
                    var frm = new RecalculateBasedOnPropertyForm(vDynamicProperties, "Dynamic");

                    if (frm.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                    {
                        recalcPosition(EventRelocation.BasedOn.Dynamicproperty, frm.PropertyType, frm.PropertyName, true);
                    }
                }));



                // Called after every item is added, so it receives the whole item list, including
                // the labels that carry the $KP tag.
                EUtil.replaceTagsInMenu(moveMenu.DropDownItems);

                return moveMenu;
            }

            /// <summary>
            /// Offers a lock or unlock entry for each of the Pipe and DigitizedLine targets of one
            /// event type.
            /// </summary>
            public static ToolStripMenuItem LockEventContextItems(Action<EventRelocation.BasedOn, EventRelocation.PropertyType?, string, bool> recalcPosition, EventType eventType)
            {
                var menuLock = new ToolStripMenuItem("Lock location to object");


                AddLockMenu(eventType, EventType.EventLockObject.Pipe, menuLock);
                AddLockMenu(eventType, EventType.EventLockObject.DigitizedLine, menuLock);

                return menuLock;
            }

            /// <summary>
            /// Collection-wide lock menu. Each entry sets LockToObject to None, Pipe or
            /// DigitizedLine on every direct child that is an EventType; OfType skips all other
            /// children.
            /// </summary>
            public static ToolStripMenuItem LockEventContextItems(Action<EventRelocation.BasedOn, EventRelocation.PropertyType?, string, bool> recalcPosition, EventCollection eventCollection)
            {
                return new ToolStripMenuItem("Lock location to object")
                {
                    DropDownItems =
                    {
                        new ToolStripMenuItem(string.Format("{0}", "UnLock all Event Types"), null, (s, e) =>{
                            foreach(var child in eventCollection.m_Children.OfType<EventType>())
                            {
                                child.LockToObject = EventType.EventLockObject.None;
                            }
                        }),
                        new ToolStripMenuItem(string.Format("{0}", "Lock all Event Types to Pipe"), null, (s, e) =>{
                            foreach(var child in eventCollection.m_Children.OfType<EventType>())
                            {
                                child.LockToObject = EventType.EventLockObject.Pipe;
                            }
                        }),
                        new ToolStripMenuItem(string.Format("{0}", "Lock all Event Types to Digitized Line"), null, (s, e) =>{
                            foreach(var child in eventCollection.m_Children.OfType<EventType>())
                            {
                                child.LockToObject = EventType.EventLockObject.DigitizedLine;
                            }
                        }),
                    }
                };
            }

            /// <summary>
            /// Shows an unlock entry when the type is already locked to this target, otherwise a
            /// lock entry. The label is chosen at build time, so only a menu rebuilt after a click
            /// shows the opposite action.
            /// </summary>
            private static void AddLockMenu(EventType eventType, EventType.EventLockObject type, ToolStripMenuItem menuLock)
            {
                if (eventType.LockToObject == type)
                {
                    menuLock.DropDownItems.Add(new ToolStripMenuItem(string.Format("UnLock from {0}", type.FriendlyName()), null, (s, e) => { eventType.LockToObject = EventType.EventLockObject.None; }));
                }
                else
                {
                    menuLock.DropDownItems.Add(new ToolStripMenuItem(string.Format("Lock to {0}", type.FriendlyName()), null, (s, e) => { eventType.LockToObject = type; }));
                }
            }

            /// <summary>
            /// Inserts or overwrites the expression under name, so a duplicate name replaces the
            /// old expression, then refreshes the node.
            /// </summary>
            public static void AddUserProperty(string name, string expression, Dictionary<string, string> vPropertyData, EventHelp.EventNode ev)
            {
                if (!vPropertyData.ContainsKey(name))
                    vPropertyData.Add(name, expression);
                else
                    vPropertyData[name] = expression;

                ev.Refresh();
            }

            /// <summary>
            /// This four-argument overload writes static values into each event, while the
            /// three-argument one below writes dynamic values; the argument count alone picks
            /// which. It ends with a full node refresh.
            /// </summary>
            public static void AddUserPropertyPerEvent(string name, string expression, Dictionary<string, string> vPropertyData, EventHelp.EventNode ev)
            {
                foreach (var item in ev.GetEvents())
                {
                    item.AddStaticValue(name, expression);
                }
                ev.Refresh();
            }

            /// <summary>
            /// Writes a dynamic value into each event and then only updates the EventManager's
            /// active child, without the node Refresh the four-argument overload runs.
            /// </summary>
            public static void AddUserPropertyPerEvent(string name, string expression, EventHelp.EventNode ev)
            {
                foreach (var item in ev.GetEvents())
                {
                    item.AddDynamicValue(name, expression);
                }
                NaviModel.ProjectTree.EventManager.UpdateActiveChild();
            }

            /// <summary>
            /// Insert-or-overwrite for links keyed by title, followed by a node refresh.
            /// </summary>
            public static void AddUserLink(string name, string link, Dictionary<string, string> vLinkData, EventHelp.EventNode ev)
            {
                if (!vLinkData.ContainsKey(name))
                    vLinkData.Add(name, link);
                else
                    vLinkData[name] = link;

                ev.Refresh();
            }

            /// <summary>
            /// Removes the key from the shared dictionary. AddStaticDateTimeValue also stamped
            /// Date, Time and DateTime into each event, so for those three keys the per-event
            /// static values are removed too; other keys stay on the events.
            /// </summary>
            public static void RemoveValue(string toRemove, Dictionary<string, string> vPropertData, EventHelp.EventNode ev)
            {
                foreach (var item in ev.GetEvents())
                {
                    if (toRemove == TDate.Date.ToString() ||
                        toRemove == TDate.Time.ToString() ||
                        toRemove == TDate.DateTime.ToString())
                    {
                        item.RemoveStaticValue(toRemove);
                    }
                }

                vPropertData.Remove(toRemove);
                ev.Refresh();
            }

            /// <summary>
            /// Removes the static key from each event and updates the active child; the shared
            /// dictionary is left as it is.
            /// </summary>
            public static void RemoveStaticPropertyPerEvent(string toRemove, Dictionary<string, string> vPropertData, EventHelp.EventNode ev)
            {
                foreach (var item in ev.GetEvents())
                {
                    item.RemoveStaticValue(toRemove);
                }
                NaviModel.ProjectTree.EventManager.UpdateActiveChild();
            }

            /// <summary>
            /// Removes the dynamic key from each event and updates the active child; the shared
            /// dictionary is left as it is.
            /// </summary>
            public static void RemoveDynamicPropertyPerEvent(string toRemove, Dictionary<string, string> vPropertData, EventHelp.EventNode ev)
            {
                foreach (var item in ev.GetEvents())
                {
                    item.RemoveDynamicValue(toRemove);
                }
                NaviModel.ProjectTree.EventManager.UpdateActiveChild();
            }

            /// <summary>
            /// Opens the expression window seeded with the node's single event. That event is null
            /// when the node was built from a type, collection or list. On OK the returned name and
            /// expression are stored in the shared dictionary.
            /// </summary>
            public static void AddDynamicUserValue(Dictionary<string, string> vDynamicData, EventHelp.EventNode ev, List<string> vStatickeys = null)
            {
                var val = new EventExpressionWindow("Dynamic Event Window", ev.m_Event, vStatickeys);

                if (val.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                {
                    AddUserProperty(val.EventName, val.Expression, vDynamicData, ev);
                }
            }

            /// <summary>
            /// Same dialog, but on OK the result is written as a dynamic value into each event.
            /// </summary>
            public static void AddDynamicUserValuePerEvent(Dictionary<string, string> vDynamicData, EventHelp.EventNode ev, List<string> vStatickeys = null)
            {
                var val = new EventExpressionWindow("Dynamic Event Window", ev.m_Event, vStatickeys);

                if (val.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                {
                    AddUserPropertyPerEvent(val.EventName, val.Expression, ev);
                }
            }

            /// <summary>
            /// Opens the static window against the shared dictionary. A name containing both '['
            /// and ']' has its expression passed through Event.GetCurrentValueFromList before
            /// storing, so the stored text is what that call returns rather than what was typed.
            /// </summary>
            public static void AddStaticUserValue(Dictionary<string, string> vStaticData, EventHelp.EventNode ev)
            {
                var val = new EventExpressionWindow("Static Event Window", vStaticData);

                if (val.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                {
                    var eventValue = val.Expression;
                    if (val.EventName.Contains("[") && val.EventName.Contains("]"))
                    {
                        eventValue = Event.GetCurrentValueFromList(val.EventName, eventValue);
                    }

                    AddUserProperty(val.EventName, eventValue, vStaticData, ev);
                }
            }

            /// <summary>
            /// Per-event variant: the typed expression is written as a static value into each
            /// event, with no bracket handling.
            /// </summary>
            public static void AddStaticUserValuePerEvent(Dictionary<string, string> vStaticData, EventHelp.EventNode ev)
            {
                var val = new EventExpressionWindow("Static Event Window", vStaticData);

                if (val.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
                {
                    AddUserPropertyPerEvent(val.EventName, val.Expression, vStaticData, ev);
                }
            }

            /// <summary>
            /// Asks for a title and a link in one dialog. Nothing is stored when the dialog returns
            /// null or when any field is empty; otherwise the first answer becomes the key and the
            /// last the value.
            /// </summary>
            public static void AddLinkValue(Dictionary<string, string> vLinkData, EventHelp.EventNode ev)
            {
                var inputs = new List<EUtil.InputVar>
                {
                    new EUtil.InputVar("Title:"),
                    new EUtil.InputVar("Link:")
                };

                var valid = EUtil.GetMultiUserString("Link Input\n\nTitle will be displayed in the properties\nLink can be to a file/folder or url", "Event Link", inputs);

                if (valid != null)
                {
                    if (valid.All(x => !string.IsNullOrEmpty(x)))
                    {
                        AddUserLink(valid.First(), valid.Last(), vLinkData, ev);
                    }
                }
            }


            /// <summary>
            /// Single menu entry that opens the link dialog for the given dictionary and node.
            /// </summary>
            public static ToolStripMenuItem AddLinkContextItems(Dictionary<string, string> vLinkData, EventHelp.EventNode ev)
            {
                return new ToolStripMenuItem("Add Hyperlink", null, (s, e) => { AddLinkValue(vLinkData, ev); });
            }
        }

        /// <summary>
        /// Turns events into export cells. GetDataTypes registers the selectable columns with
        /// category tags, and GetDataOfType walks the events, asking GetDataForType for one value
        /// per event and appending it to the column data.
        /// </summary>
        public class ExportStuff
        {
            /// <summary>
            /// antal is the maximum number of rows, and a negative value means no limit. Only
            /// events whose KP lies in the column's start-to-end range are exported, and progress
            /// is set to the smaller of the limit and the number in range.
            /// </summary>
            public static void GetDataOfType(int antal, ENMSelectable.ColumnData cd, List<Event> vEvents, List<string> vDynamicProperties, List<string> vStaticProperties)
            {
                int index = 0;
                int lines = antal;

                if (antal < 0)
                    lines = vEvents.Count;

                // The Where is deferred, so Count and the loop below each run InKpRange over the
                // list.
                var events = vEvents.Where(x => x.InKpRange(cd.dStartKP, cd.dEndKP));

                cd.InitProgress(Math.Min(lines, events.Count()));

                foreach (var ev in events)
                {
                    // The post-increment stops the loop once antal rows are written. With antal 3,
                    // indexes 0 to 2 pass and the fourth event sees 3 and returns. A negative
                    // antal never equals the non-negative index, so every event in range runs.
                    if (index++ == antal)
                        return;
                    // A null result becomes an empty string, so the type checks below always see a
                    // value.
                    var data = GetDataForType(ev, cd.DataType, cd.sSep, cd.DecimalCount, cd.sDateFormat, vDynamicProperties, vStaticProperties, cd.us) ?? "";
                    // int.MinValue is the missing-value sentinel, also used by OldEventData. It is
                    // turned into an empty string before the string check, so it is still added as
                    // a blank cell.
                    if (data is double)
                    {
                        var tmp = (double)data;
                        if (tmp == int.MinValue)
                            data = "";
                    }

                    if (data is DateTime)
                    {
                        var tmp = (DateTime)data;
                        var format = cd.sDateFormat;
                        // Without a configured format, dates fall back to year-month-day with time
                        // to milliseconds.
                        if (string.IsNullOrEmpty(format))
                            format = "yyyy-MM-dd HH:mm:ss.fff";
                        cd.AddData(tmp, format);
                    }

                    if (data is string)
                    {
                        cd.AddData((string)data);
                    }
                    if (data is double)
                    {
                        cd.AddData((double)data);
                    }
                    // Guids are written in their default string form.
                    if (data is Guid)
                    {
                        cd.AddData(data.ToString());
                    }
                }

            }
            /// <summary>
            /// Resolves one column for one event. dataType is read as "Event", a category, sep,
            /// then the column name. With sep ':', "EventLocation:Easting" gives tag1 Location and
            /// dType Easting, and "Event:GUID" gives an empty tag1. Comparisons are
            /// case-insensitive through ToLower. Most results are strings already formatted in the
            /// invariant culture; location coordinates, GUID and rotation come back raw for
            /// GetDataOfType to write. No match returns an empty string.
            /// </summary>
            private static object GetDataForType(Event ev, string dataType, string sep, int nDecimals, string sDateFormat, List<string> vDynamicProperties, List<string> vStaticProperties, UnitScheme us)
            {
                if (us == null)
                    us = GlobalUnitScheme.instance;
                // "F" plus the decimal count, so 2 gives F2 and 3.14159 prints as 3.14.
                var format = string.Format("F{0}", nDecimals);
                // dType is everything after the first separator; tag1 is what lies between the
                // leading word Event and that separator.
                var tag = dataType.IndexOf(sep) + sep.Length;
                var dType = dataType.Substring(tag, dataType.Length - tag);

                var tag1 = dataType.Substring("Event".Length, dataType.IndexOf(sep, StringComparison.Ordinal) - "Event".Length);

                // Combined columns prefer the linked measurement and fall back to the event's own
                // one when the linked value is not positive. A linked length of 0 and an own
                // length of 2.5 export 2.5 converted by the unit scheme and formatted with the
                // requested decimals.
                if (tag1.ToLower() == "combined")
                {
                    if (dType.ToLower() == "linked length / size length")
                    {
                        var linkLength = us.GetXYValue((double)ev.LinkedLength).ToString(format, CultureInfo.InvariantCulture);

                        if (ev.LinkedLength > 0)
                            return linkLength;

                        return us.GetXYValue((double)ev.Length).ToString(format, CultureInfo.InvariantCulture);

                    }
                    if (dType.ToLower() == "linked height / size height")
                    {
                        if (ev.LinkedHeight > 0)
                            return us.GetZValue((double)ev.LinkedHeight).ToString(format, CultureInfo.InvariantCulture);
                        return us.GetZValue((double)ev.Height).ToString(format, CultureInfo.InvariantCulture);
                    }
                    // The local-time column uses the static property named Creation Time (Local)
                    // only when it exists, is non-empty, parses as a date and is not
                    // DateTime.MinValue. In every other case, including a value that fails to
                    // parse, the dynamic local time is exported.
                    if (dType.ToLower() == "creation time (local) / dynamic time (local)")
                    {
                        var timeLocal = ev.GetDataForExport("Dynamic Time (Local)", Event.DataType.Dynamic, nDecimals, sDateFormat);
                        var staticTimeLocal = vStaticProperties.FirstOrDefault(x => x.ToLower().Equals("creation time (local)"));

                        if (!string.IsNullOrEmpty(staticTimeLocal))
                        {
                            var creationTimeLocal = ev.GetDataForExport(staticTimeLocal, Event.DataType.Static, nDecimals, sDateFormat);

                            if (string.IsNullOrEmpty(creationTimeLocal))
                                return timeLocal;

                            DateTime n;
                            if (DateTime.TryParse(creationTimeLocal, out n))
                            {
                                if (n == DateTime.MinValue)
                                    return timeLocal;
                                return creationTimeLocal;
                            }
                        }
                        return timeLocal;
                    }
                    // Same choice as the local column, with the UTC property names.
                    if (dType.ToLower() == "creation time (utc) / dynamic time (utc)")
                    {
                        var timeUtc = ev.GetDataForExport("Dynamic Time (UTC)", Event.DataType.Dynamic, nDecimals, sDateFormat);
                        var staticTimeUtc = vStaticProperties.FirstOrDefault(x => x.ToLower().Equals("creation time (utc)"));

                        if (!string.IsNullOrEmpty(staticTimeUtc))
                        {
                            var creationTimeUtc = ev.GetDataForExport(staticTimeUtc, Event.DataType.Static, nDecimals, sDateFormat);

                            if (string.IsNullOrEmpty(creationTimeUtc))
                                return timeUtc;

                            DateTime n;
                            if (DateTime.TryParse(creationTimeUtc, out n))
                            {
                                if (n == DateTime.MinValue)
                                    return timeUtc;
                                return creationTimeUtc;
                            }
                        }
                        return timeUtc;
                    }
                }


                // Linked columns read from the linked event and give an empty string when there is
                // none. Length and height come from the event's own linked measurements and have
                // no such check.
                if (tag1.ToLower() == "linked")
                {
                    if (dType.ToLower() == "guid")
                    {

                        if (ev.LinkedEvent == null)
                            return string.Empty;

                        return ev.LinkedEvent.GUID;
                    }
                    // The KP column is matched by the unit scheme's KP unit name rather than a
                    // fixed word, the same value GetDataTypes uses as the column label.
                    if (dType.ToLower() == (us.GetKPUnit().ToString().ToLower()))
                    {
                        if (ev.LinkedEvent == null)
                            return string.Empty;

                        // The KP is printed with six decimals in the invariant culture before
                        // GetFormattedKP reduces it to the requested decimal count.
                        return DynamicEventData.GetFormattedKP(ev.LinkedEvent.KP().ToString("F6", CultureInfo.InvariantCulture), nDecimals, true);
                    }
                    if (dType.ToLower() == "easting")
                    {
                        if (ev.LinkedEvent == null)
                            return string.Empty;
                        return us.GetXYValue(ev.LinkedEvent.Location_m.x).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "northing")
                    {
                        if (ev.LinkedEvent == null)
                            return string.Empty;
                        return us.GetXYValue(ev.LinkedEvent.Location_m.y).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "depth")
                    {
                        if (ev.LinkedEvent == null)
                            return string.Empty;
                        return us.GetZValue(ev.LinkedEvent.Location_m.z).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "name")
                    {
                        if (ev.LinkedEvent == null)
                            return string.Empty;
                        return ev.LinkedEvent.EModel.Name;
                    }
                    if (dType.ToLower() == "length")
                    {
                        return us.GetXYValue((double)ev.LinkedLength).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "height")
                    {
                        return us.GetZValue((double)ev.LinkedHeight).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "height " + GlobalUnitScheme.GetKPUnit().ToString().ToLower())
                    {
                        return ev.GetLinkedHeightLocationForExport(nDecimals);
                    }
                }
                // Handles the empty tag1 and Location. Easting, northing and depth return
                // unit-converted doubles, while sizes come back as formatted strings. This block
                // answers width, length and rotation for these tags, so the shape blocks below
                // answer those names only for other tags. Diameter is not handled here and falls
                // through to the circle block.
                if (string.IsNullOrEmpty(tag1) || tag1.ToLower() == "location")
                {
                    if (dType.ToLower() == "easting")
                    {
                        return us.GetXYValue(ev.Location_m.x);
                    }
                    if (dType.ToLower() == "northing")
                    {
                        return us.GetXYValue(ev.Location_m.y);
                    }
                    if (dType.ToLower() == "depth")
                    {
                        return us.GetZValue(ev.Location_m.z);
                    }
                    if (dType.ToLower() == (us.GetKPUnit().ToString().ToLower()))
                    {
                        return ev.GetDataForExport(DynamicEventData.DynamicEventTypes.KP.ToString(), Event.DataType.Dynamic, nDecimals, sDateFormat);
                    }
                    if (dType.ToLower() == "name")
                    {
                        return ev.EModel.Name;
                    }
                    if (dType.ToLower() == "height")
                    {
                        return us.GetZValue((double)ev.Height).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "width")
                    {
                        return us.GetXYValue((double)ev.Width).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "length")
                    {
                        return us.GetXYValue((double)ev.Length).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "rotation")
                    {
                        return ev.Rotation;
                    }
                    if (dType.ToLower() == "guid")
                    {
                        return ev.GUID;
                    }
                }

                // Shape blocks are reached for any tag whose earlier block did not return, and
                // each applies only when the event is that subclass.
                LineEvent line = ev as LineEvent;
                if (line != null)
                {
                    if (dType.ToLower() == "width")
                    {
                        return us.GetXYValue(line.Width).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "length")
                    {
                        return us.GetXYValue(line.Length).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "rotation")
                    {
                        return line.Rotation;
                    }
                }

                var circle = ev as CircleEvent;
                if (circle != null)
                {
                    if (dType.ToLower() == "diameter")
                    {
                        return us.GetXYValue(circle.Diameter_m).ToString(format, CultureInfo.InvariantCulture);
                    }
                }

                var rec = ev as RectangleEvent;
                if (rec != null)
                {
                    if (dType.ToLower() == "width")
                    {
                        return us.GetXYValue(rec.Width).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "length")
                    {
                        return us.GetXYValue(rec.Length).ToString(format, CultureInfo.InvariantCulture);
                    }
                    if (dType.ToLower() == "rotation")
                    {
                        return rec.Rotation;
                    }
                }




                // Name and level columns are matched by column name alone, whatever the tag.
                // Levels are looked up as dynamic values under the friendly names of Level1 to
                // Level3.
                if (dType.ToLower() == "parent event type name")
                {
                    if (ev.m_Parent == null)
                        return string.Empty;
                    return ev.m_Parent.EModel.Name;
                }
                if (dType.ToLower() == "grandparents event type name")
                {
                    if (ev.m_Parent.m_Parent == null)
                        return string.Empty;
                    return ev.m_Parent.m_Parent.EModel.Name;
                }
                if (dType.ToLower() == "event collection name")
                {
                    // The collection name comes from the nearest EventCollection ancestor found by
                    // getParent.
                    return ev.getParent<EventCollection>().EModel.Name;
                }
                if (dType.ToLower() == "level 3")
                {
                    return ev.GetDataForExport(DynamicEventData.DynamicEventTypes.Level3.FriendlyName(), Event.DataType.Dynamic, nDecimals, sDateFormat);
                }
                if (dType.ToLower() == "level 2")
                {
                    return ev.GetDataForExport(DynamicEventData.DynamicEventTypes.Level2.FriendlyName(), Event.DataType.Dynamic, nDecimals, sDateFormat);
                }
                if (dType.ToLower() == "level 1")
                {
                    return ev.GetDataForExport(DynamicEventData.DynamicEventTypes.Level1.FriendlyName(), Event.DataType.Dynamic, nDecimals, sDateFormat);
                }




                // When a dynamic property named date exists, both the Date column and the extra
                // Time column export that same Date value; GetDataTypes offers Time only in that
                // case.
                if (tag1.ToLower() == "dynamic")
                {
                    if (vDynamicProperties.Any(x => x.ToLower().Equals("date")))
                    {
                        if (dType.ToLower() == "time")
                        {
                            return ev.GetDataForExport("Date", Event.DataType.Dynamic, nDecimals, sDateFormat);
                        }
                        if (dType.ToLower() == "date")
                        {
                            return ev.GetDataForExport("Date", Event.DataType.Dynamic, nDecimals, sDateFormat);
                        }
                    }
                    // Other dynamic columns find the property case-insensitively but pass the
                    // stored spelling of the key. An empty value falls through and ends as an
                    // empty string.
                    if (vDynamicProperties.Any(x => x.ToLower().Equals(dType.ToLower())))
                    {
                        var key = vDynamicProperties.First(x => x.ToLower().Equals(dType.ToLower()));
                        var data = ev.GetDataForExport(key, Event.DataType.Dynamic, nDecimals, sDateFormat);
                        if (!string.IsNullOrEmpty(data))
                        {
                            return data;
                        }
                    }
                }

                // Static columns return whatever the event holds, empty included.
                if (tag1.ToLower() == "static")
                {
                    if (vStaticProperties.Any(x => x.ToLower().Equals(dType.ToLower())))
                    {
                        var key = vStaticProperties.First(x => x.ToLower().Equals(dType.ToLower()));
                        var data = ev.GetDataForExport(key, Event.DataType.Static, nDecimals, sDateFormat);
                        return data;
                    }
                }

                return string.Empty;
            }

            /// <summary>
            /// Registers every selectable export column with a description and a category. The
            /// category strings all start with Event, like the prefix GetDataForType strips before
            /// branching on the rest, so a column added here needs a matching branch there. Dynamic
            /// and static property names come from getProperties, and the KP columns are labelled
            /// with the scheme's KP unit.
            /// </summary>
            public static void GetDataTypes(AsciiExportForm.ExportTypes et, Func<Event.DataType, Dictionary<string, string>> getProperties, UnitScheme us)
            {
                if (us == null)
                    us = GlobalUnitScheme.instance;
                var dynProperties = getProperties(Event.DataType.Dynamic);
                foreach (var property in dynProperties)
                {
                    et.Add(property.Key, string.Empty, "EventDynamic");
                }
                // Time is offered only when a dynamic property named date exists, matching the
                // date branch in GetDataForType.
                if (dynProperties.Any(x => x.Key.ToLower().Equals("date")))
                {
                    et.Add("Time", string.Empty, "EventDynamic");
                }
                var staticProperties = getProperties(Event.DataType.Static);
                foreach (var property in staticProperties)
                {
                    et.Add(property.Key, string.Empty, "EventStatic");
                }
                et.Add(string.Format("{0}", us.GetKPUnit()), string.Empty, "Event");
                et.Add("Easting", string.Empty, "EventLocation");
                et.Add("Northing", string.Empty, "EventLocation");
                et.Add("Depth", string.Empty, "EventLocation");
                et.Add("Name", string.Empty, "Event");
                et.Add("GUID", string.Empty, "Event");

                et.Add(string.Format("{0}", us.GetKPUnit()), string.Empty, "EventLinked");
                et.Add("Easting", string.Empty, "EventLinked");
                et.Add("Northing", string.Empty, "EventLinked");
                et.Add("Depth", string.Empty, "EventLinked");
                et.Add("Length", string.Empty, "EventLinked");
                et.Add("Height", string.Empty, "EventLinked");
                et.Add(string.Format("Height {0}", us.GetKPUnit()), string.Empty, "EventLinked");
                et.Add("GUID", string.Empty, "EventLinked");
                et.Add("Diameter", string.Empty, "Event");
                et.Add("Width", string.Empty, "Event");
                et.Add("Length", string.Empty, "Event");
                et.Add("Height", string.Empty, "Event");
                et.Add("Rotation", string.Empty, "Event");
                et.Add("Grandparents Event Type Name", "Name of this events parent parent", "Event");
                et.Add("Parent Event Type Name", "Name of this events parent", "Event");
                et.Add("Event Collection Name", "Name of the event collection this event is a part of", "Event");
                et.Add("Level 1", "Name of Level 1", "Event");
                et.Add("Level 2", "Name of Level 2", "Event");
                et.Add("Level 3", "Name of Level 3", "Event");

                // These labels must match, once lower-cased, the strings compared in the combined
                // branch of GetDataForType word for word.
                et.Add("Linked Length / Size Length", string.Empty, "EventCombined");
                et.Add("Linked Height / Size Height", string.Empty, "EventCombined");
                et.Add("Creation Time (Local) / Dynamic Time (Local)", string.Empty, "EventCombined");
                et.Add("Creation Time (UTC) / Dynamic Time (UTC)", string.Empty, "EventCombined");
            }
        }

        /// <summary>
        /// Maps an older stored event layout onto a current Event.
        /// </summary>
        public class OldEventData
        {
            /// <summary>
            /// Every number starts at int.MinValue and every string empty, and these starting
            /// values are passed to the serializer as defaults. Afterwards, a field still equal to
            /// its sentinel is treated as absent and skipped. Present values become the location,
            /// the shape, static values or dynamic value types.
            /// </summary>
            public static void LoadDatafromOldEvents(Event ev, ESerializer ser)
            {
                #region variables
                string m_sEvent = string.Empty;
                double m_dEasting = int.MinValue;
                double m_dNorthing = int.MinValue;
                double m_kp = int.MinValue;
                double m_dDepth_m = int.MinValue;
                double m_dWidth = int.MinValue;
                double m_dLength = int.MinValue;
                double m_dHeight = int.MinValue;
                double m_dRadius = int.MinValue;
                bool m_bCircleEvent = false;
                double m_dGeoEast = int.MinValue;
                double m_dGeoNorth = int.MinValue;
                double m_dGyro = int.MinValue;
                double m_dPitch = int.MinValue;
                double m_dRoll = int.MinValue;
                double m_dStd = int.MinValue;
                double m_dDal = int.MinValue;
                double m_dDol = int.MinValue;
                double m_dAltitude = int.MinValue;
                DateTime m_datetime = DateTime.MinValue;
                string m_sObject = string.Empty;
                string m_sComment = string.Empty;
                string m_sCpValue = string.Empty;
                string m_sObservedCamera = string.Empty;
                string m_sObservedSideOfPipe = string.Empty;
                string m_sClockPositionOnPipe = string.Empty;
                string m_sClockStart = string.Empty;
                string m_sClockEnd = string.Empty;
                string m_sDefinedClockPosition = string.Empty;
                string m_sDefinedClockStart = string.Empty;
                string m_sDefinedClockEnd = string.Empty;
                string m_sTemperature = string.Empty;
                int m_id = int.MinValue;
                string m_sUniqEventId = string.Empty;
                int m_EventID = int.MinValue;
                string m_EventType = string.Empty;
                #endregion

                // The circle flag decides below whether the radius or the width, length and height
                // set drives the shape.
                ser.SerializeBool(ref m_bCircleEvent, "CircleEvent", false);

                // Location
                ser.SerializeInt(ref m_id, "Id", int.MinValue);
                ser.SerializeDouble(ref m_kp, "Kp", int.MinValue);
                ser.SerializeString(ref m_sEvent, "Event", string.Empty);
                ser.SerializeString(ref m_EventType, "Type", string.Empty);
                ser.SerializeInt(ref m_EventID, "EventID", int.MinValue);
                ser.SerializeString(ref m_sUniqEventId, "UniqEventId", string.Empty);
                ser.SerializeDouble(ref m_dEasting, "m_dEasting", int.MinValue);
                ser.SerializeDouble(ref m_dNorthing, "m_dNorthing", int.MinValue);
                ser.SerializeDouble(ref m_dGeoEast, "m_dGeoEast", int.MinValue);
                ser.SerializeDouble(ref m_dGeoNorth, "m_dGeoNorth", int.MinValue);
                ser.SerializeDouble(ref m_dWidth, "m_dWidth", int.MinValue);
                ser.SerializeDouble(ref m_dLength, "m_dLength", int.MinValue);
                ser.SerializeDouble(ref m_dHeight, "m_dHeight", int.MinValue);
                ser.SerializeDouble(ref m_dRadius, "m_dRadius", int.MinValue);
                ser.SerializeDouble(ref m_dDepth_m, "m_dDepth_m", int.MinValue);
                ser.SerializeDouble(ref m_dGyro, "m_dGyro", int.MinValue);
                ser.SerializeDouble(ref m_dPitch, "m_dPitch", int.MinValue);
                ser.SerializeDouble(ref m_dRoll, "m_dRoll", int.MinValue);
                ser.SerializeDouble(ref m_dStd, "m_dStd", int.MinValue);
                ser.SerializeDouble(ref m_dDal, "m_dDal", int.MinValue);
                ser.SerializeDouble(ref m_dDol, "m_dDol", int.MinValue);
                ser.SerializeDouble(ref m_dAltitude, "m_dAltitude", int.MinValue);
                ser.SerializeDateTime(ref m_datetime, "Datetime", DateTime.MinValue);
                ser.SerializeString(ref m_sObject, "Object", string.Empty);
                ser.SerializeString(ref m_sComment, "Comment", string.Empty);
                ser.SerializeString(ref m_sCpValue, "CPValue", string.Empty);
                ser.SerializeString(ref m_sObservedCamera, "ObservedCamera", string.Empty);
                ser.SerializeString(ref m_sObservedSideOfPipe, "ObservedSideOfPipe", string.Empty);
                ser.SerializeString(ref m_sClockPositionOnPipe, "ClockPositionOnPipe", string.Empty);
                ser.SerializeString(ref m_sClockStart, "ClockStart", string.Empty);
                ser.SerializeString(ref m_sClockEnd, "ClockEnd", string.Empty);
                ser.SerializeString(ref m_sDefinedClockPosition, "DefinedClockPosition", string.Empty);
                ser.SerializeString(ref m_sDefinedClockStart, "DefinedClockStart", string.Empty);
                ser.SerializeString(ref m_sDefinedClockEnd, "DefinedClockEnd", string.Empty);
                ser.SerializeString(ref m_sTemperature, "m_sTemperature", string.Empty);

                // A location needs both easting and northing; depth is optional, and without it z
                // stays 0.
                if (m_dEasting != int.MinValue && m_dNorthing != int.MinValue)
                {
                    ev.Location_m = (new EVector3D(m_dEasting, m_dNorthing, 0));

                    if (m_dDepth_m != int.MinValue)
                        ev.Location_m.z = m_dDepth_m;
                }

                if (!string.IsNullOrEmpty(m_sEvent))
                {
                    ev.EModel.Name = m_sEvent;
                }

                //ConvertObject Information
                if (m_bCircleEvent)
                {
                    // Circles convert radius to diameter, so a radius of 0.75 gives 1.5.
                    if (m_dRadius != int.MinValue)
                    {
                        ev.ConvertToObject = new ConvertObject(2 * m_dRadius);
                    }

                }
                else if (m_dWidth != int.MinValue && m_dLength != int.MinValue && m_dHeight != int.MinValue)
                {
                    // Rectangles need all three sizes present, but only width and length are
                    // passed on, with 0 as the third argument.
                    ev.ConvertToObject = new ConvertObject(m_dWidth, m_dLength, 0);
                }

                // For KP only the dynamic KP type is added; the old number is not kept as a static
                // value.
                if (m_kp != int.MinValue)
                    ev.AddDynamicValue(DynamicEventData.DynamicEventTypes.KP);
                if (m_dHeight != int.MinValue)
                {
                    ev.AddDynamicValue(DynamicEventData.DynamicEventTypes.Height);
                    // Static numbers use F2 in the invariant culture, so 1.5 is stored as "1.50"
                    // with a dot whatever the user's locale.
                    ev.AddStaticValue("Height", m_dHeight.ToString("F2", CultureInfo.InvariantCulture));
                }
                if (m_dGeoEast != int.MinValue)
                {
                    ev.AddStaticValue("GeoEast", m_dGeoEast.ToString("F2", CultureInfo.InvariantCulture));
                    ev.AddDynamicValue(DynamicEventData.DynamicEventTypes.GeoEast);
                }
                if (m_dGeoNorth != int.MinValue)
                {
                    ev.AddStaticValue("GeoNorth", m_dGeoNorth.ToString("F2", CultureInfo.InvariantCulture));
                    ev.AddDynamicValue(DynamicEventData.DynamicEventTypes.GeoNorth);
                }
                if (m_dPitch != int.MinValue)
                {
                    ev.AddStaticValue("Pitch", m_dPitch.ToString("F2", CultureInfo.InvariantCulture));
                }
                if (m_dRoll != int.MinValue)
                {
                    ev.AddStaticValue("Roll", m_dRoll.ToString("F2", CultureInfo.InvariantCulture));
                }
                if (m_dStd != int.MinValue)
                {
                    ev.AddStaticValue("Std", m_dStd.ToString("F2", CultureInfo.InvariantCulture));
                }
                if (m_dDal != int.MinValue)
                {
                    ev.AddStaticValue("Dal", m_dDal.ToString("F2", CultureInfo.InvariantCulture));
                    ev.AddDynamicValue(DynamicEventData.DynamicEventTypes.DistanceAlongRunline);
                }
                if (m_dDol != int.MinValue)
                {
                    ev.AddStaticValue("Dol", m_dDol.ToString("F2", CultureInfo.InvariantCulture));
                    ev.AddDynamicValue(DynamicEventData.DynamicEventTypes.DistanceToRunline);
                }
                if (m_dAltitude != int.MinValue)
                {
                    ev.AddStaticValue("Altitude", m_dAltitude.ToString("F2", CultureInfo.InvariantCulture));
                }
                if (m_datetime != DateTime.MinValue)
                {
                    // The timestamp is stored in the invariant culture's default pattern, and the
                    // Date dynamic type is added alongside it.
                    ev.AddStaticValue("DateTime", m_datetime.ToString(CultureInfo.InvariantCulture));
                    ev.AddDynamicValue(DynamicEventData.DynamicEventTypes.Date);
                }
                if (!string.IsNullOrEmpty(m_sObject))
                {
                    ev.AddStaticValue("Object", m_sObject);
                }
                if (!string.IsNullOrEmpty(m_sComment))
                {
                    ev.AddStaticValue("Comment", m_sComment);
                }
                if (!string.IsNullOrEmpty(m_sCpValue))
                {
                    ev.AddStaticValue("Cp Value", m_sCpValue);
                }
                if (!string.IsNullOrEmpty(m_sObservedCamera))
                {
                    ev.AddStaticValue("Observed Camera", m_sObservedCamera);
                }
                // Clock values are taken from the Defined fields and stored under shorter names.
                if (!string.IsNullOrEmpty(m_sDefinedClockPosition))
                {
                    ev.AddStaticValue("Clock Position", m_sDefinedClockPosition);
                }
                if (!string.IsNullOrEmpty(m_sDefinedClockStart))
                {
                    ev.AddStaticValue("Clock Start", m_sDefinedClockStart);
                }
                if (!string.IsNullOrEmpty(m_sDefinedClockEnd))
                {
                    ev.AddStaticValue("Clock End", m_sDefinedClockEnd);
                }
                if (!string.IsNullOrEmpty(m_sTemperature))
                {
                    ev.AddStaticValue("Temperature", m_sTemperature);
                }
            }
        }

        /// <summary>
        /// AutoForm host that collects validation limits for a set of events and then reports which
        /// events break them. ExposeGui creates the input arrays on its first call and rebuilds the
        /// lookup maps on every call. GetInvalidEvents must run after it, because it reads those
        /// arrays and maps.
        /// </summary>
        public class EventValidation : AutoForm.Host
        {
            private readonly Dictionary<string, string> _dynProperties;
            private readonly Dictionary<string, string> _staProperties;
            private readonly List<Event> _events;
            /// <summary>
            /// The min and max arrays hold the raw text typed for each dynamic property, in the
            /// dictionary's enumeration order; _StaCheckValues holds the may-be-empty flag for each
            /// static property.
            /// </summary>
            private string[] _DynMinValues = null;
            private string[] _DynMaxValues = null;
            private bool[] _StaCheckValues = null;
            /// <summary>
            /// These map "Dyn_&lt;key&gt;" and "Sta_&lt;key&gt;" to the array index of that
            /// property, so validation can find the right limit from an event's key.
            /// </summary>
            private readonly Dictionary<string, int> _DynMinMaxCheck = new Dictionary<string, int>();
            private readonly Dictionary<string, int> _StaEmptyCheck = new Dictionary<string, int>();
            /// <summary>
            /// A null limit means no bound on that side.
            /// </summary>
            private double? _MinDiameter = null;
            private double? _MaxDiameter = null;
            private double? _MinWidth = null;
            private double? _MaxWidth = null;
            private double? _MinLength = null;
            private double? _MaxLength = null;
            private bool _LengthHaveToBeLongerThanWidth = false;
            private bool _AllowPointEvent = true;
            private bool _AllowCircleEvent = true;
            private bool _AllowRectangleEvent = true;
            private bool _AllowLineEvent = true;
            private bool _AllowPolygoneEvent = true;
            private bool _AllowPolyLineEvent = true;
            public EventValidation(Dictionary<string, string> dynProperties, Dictionary<string, string> staProperties, List<Event> events)
            {
                _dynProperties = dynProperties;
                _staProperties = staProperties;
                _events = events;
            }
            public void ExposeGui(AutoControl.Handler v)
            {
                _DynMinMaxCheck.Clear();
                _StaEmptyCheck.Clear();

                // The arrays are created only once, so re-running ExposeGui keeps what the user
                // typed. The maps are cleared above and rebuilt, because Add would otherwise throw
                // on the second call.
                if (_DynMinValues == null)
                    _DynMinValues = new string[_dynProperties.Count];

                if (_DynMaxValues == null)
                    _DynMaxValues = new string[_dynProperties.Count];

                if (_StaCheckValues == null)
                {
                    _StaCheckValues = new bool[_staProperties.Count];
                    for (int i = 0; i < _StaCheckValues.Length; i++)
                    {
                        // Static properties start allowed to be empty, so no static check runs
                        // until the user clears a box.
                        _StaCheckValues[i] = true;
                    }
                }

                int index = 0;
                if (_dynProperties.Any())
                {
                    v.Section("Dynamic Properties (Min/Max Value)", false);

                    foreach (var property in _dynProperties)
                    {

                        string keyMin = string.Format("{0} Minimum:", property.Key);
                        v.String(keyMin, ref _DynMinValues[index], null, true, null, true);

                        string keyMax = string.Format("{0} Maximum:", property.Key);
                        v.String(keyMax, ref _DynMaxValues[index], null, true, null, true);

                        // The index is the one used for the two arrays above, tying each key to
                        // its text boxes.
                        _DynMinMaxCheck.Add(string.Format("Dyn_{0}", property.Key), index);

                        index++;
                    }
                }

                index = 0;
                if (_staProperties.Any())
                {
                    v.Section("Static Properties (Allow Empty Properties)", false);

                    foreach (var property in _staProperties)
                    {
                        var keyCheck = string.Format("{0} may be empty", property.Key);
                        v.Check(keyCheck, ref _StaCheckValues[index], false, true, true);

                        _StaEmptyCheck.Add(string.Format("Sta_{0}", property.Key), index);

                        index++;
                    }
                }

                v.Section("Event shape", false);
                v.Check("Allow Point Event", ref _AllowPointEvent, false, true, true);
                v.Check("Allow Circle Event", ref _AllowCircleEvent, false, true, true);
                v.Check("Allow Rectangle Event", ref _AllowRectangleEvent, false, true, true);
                v.Check("Allow Line Event", ref _AllowLineEvent, false, true, true);
                v.Check("Allow Polygone Event", ref _AllowPolygoneEvent, false, true, true);

                // Diameter and size limits are shown only when such events exist; otherwise they
                // stay null and their checks add nothing.
                if (_events.Any(x => x is CircleEvent))
                {
                    v.Section("Circel Events (Min/Max Radius)", false);
                    v.Double("Minimum Diameter:", ref _MinDiameter, "Meter");
                    v.Double("Maximum Diameter:", ref _MaxDiameter, "Meter");
                }

                if (_events.Any(x => x is RectangleEvent))
                {
                    v.Section("Rectangle Event (Min/Max Size)", false);
                    v.Double("Minimum Width:", ref _MinWidth, "Meter");
                    v.Double("Maximum Width:", ref _MaxWidth, "Meter");
                    v.Double("Minimum Length:", ref _MinLength, "Meter");
                    v.Double("Maximum Length:", ref _MaxLength, "Meter");
                    v.Check("Length have to be longer than width", ref _LengthHaveToBeLongerThanWidth, false, true, true);
                }
            }

            /// <summary>
            /// Returns one tuple per broken rule, so one event can appear several times with
            /// different messages.
            /// </summary>
            public List<Tuple<Event, string>> GetInvalidEvents()
            {
                List<Tuple<Event, string>> invalidEvents = new List<Tuple<Event, string>>();

                // Dynamic checks run only if any min or max text was entered, and static checks
                // only if some box was unchecked.
                bool dynCheck = _DynMinValues.Any(x => !string.IsNullOrEmpty(x)) || _DynMaxValues.Any(x => !string.IsNullOrEmpty(x));
                bool staCheck = _StaCheckValues.Any(x => !x);

                // The cache is shared across all events, so each property's limits are parsed
                // once.
                Dictionary<string, Tuple<double, double>> dynCache = new Dictionary<string, Tuple<double, double>>();

                foreach (var ev in _events)
                {
                    if (dynCheck)
                        ValidateDynamicProperties(ev, dynCache, ref invalidEvents);

                    if (staCheck)
                        ValidateStaticProperties(ev, ref invalidEvents);

                    if (ev is CircleEvent)
                    {
                        ValidateCircleEvents(ev as CircleEvent, _MinDiameter, _MaxDiameter, ref invalidEvents);
                    }

                    if (ev is RectangleEvent)
                    {
                        ValidateRectangleEvents(ev as RectangleEvent, _MinWidth, _MaxWidth, _MinLength, _MaxLength, _LengthHaveToBeLongerThanWidth, ref invalidEvents);
                    }

                    // Shape is checked for every event, whether or not the other checks ran.
                    ValidateShape(ev, _AllowPointEvent, _AllowCircleEvent, _AllowRectangleEvent, _AllowLineEvent, _AllowPolygoneEvent, _AllowPolyLineEvent, ref invalidEvents);
                }



                return invalidEvents;
            }

            /// <summary>
            /// The first matching type wins and returns. An event that is none of the five listed
            /// types is judged by the point setting.
            /// </summary>
            private void ValidateShape(Event ev, bool allowPointEvent, bool allowCircleEvent, bool allowRectangleEvent, bool allowLineEvent, bool allowPolygoneEvent, bool allowPolyLineEvent, ref List<Tuple<Event, string>> vInvalidEvents)
            {
                if (ev is CircleEvent)
                {
                    if (!allowCircleEvent)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(ev, string.Format("Circle shape is not allowed")));
                    }
                    return;
                }
                if (ev is RectangleEvent)
                {
                    if (!allowRectangleEvent)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(ev, string.Format("Rectangle shape is not allowed")));
                    }
                    return;
                }
                if (ev is LineEvent)
                {
                    if (!allowLineEvent)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(ev, string.Format("Line event is not allowed")));
                    }
                    return;
                }
                if (ev is PolygonEvent)
                {
                    if (!allowPolygoneEvent)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(ev, string.Format("Polygon shape is not allowed")));
                    }
                    return;
                }
                if (ev is PolyLineEvent)
                {
                    if (!allowPolyLineEvent)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(ev, string.Format("PolyLine shape is not allowed")));
                    }
                    return;
                }

                if (!allowPointEvent)
                {
                    vInvalidEvents.Add(new Tuple<Event, string>(ev, string.Format("Point event is not allowed")));
                }
            }
            /// <summary>
            /// Bounds are inclusive. With both limits set, an out-of-range width yields one "not
            /// between" message; with one limit, a "below" or "above" message. Length follows the
            /// same pattern.
            /// </summary>
            private void ValidateRectangleEvents(RectangleEvent rec, double? minWidth, double? maxWidth, double? minLength, double? maxLength, bool lengthHaveToBeLongerThanWidth, ref List<Tuple<Event, string>> vInvalidEvents)
            {
                if (minWidth != null && maxWidth != null)
                {
                    if (rec.Width < minWidth.Value || rec.Width > maxWidth.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(rec, string.Format("Width: {0:0.00} is not between {1} and {2}", rec.Width, minWidth, maxWidth)));
                    }
                }
                else
                {
                    if (minWidth != null && rec.Width < minWidth.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(rec, string.Format("Width: {0:0.00} is below {1}", rec.Width, minWidth.Value)));
                    }

                    if (maxWidth != null && rec.Width > maxWidth.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(rec, string.Format("Width: {0:0.00} is above {1}", rec.Width, maxWidth.Value)));
                    }
                }

                if (minLength != null && maxLength != null)
                {
                    if (rec.Length < minLength.Value || rec.Length > maxLength.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(rec, string.Format("Length: {0:0.00} is not between {1} and {2}", rec.Length, minLength.Value, maxLength.Value)));
                    }
                }
                else
                {
                    if (minLength != null && rec.Length < minLength.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(rec, string.Format("Length: {0:0.00} is below {1}", rec.Length, minLength.Value)));
                    }

                    if (maxLength != null && rec.Length > maxLength.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(rec, string.Format("Length: {0:0.00} is above {1}", rec.Length, maxLength.Value)));
                    }
                }

                // A width equal to the length also fails, so with this option on a 2 by 2
                // rectangle is reported.
                if (lengthHaveToBeLongerThanWidth && rec.Width >= rec.Length)
                {
                    vInvalidEvents.Add(new Tuple<Event, string>(rec, string.Format("Width: {0:0.00} is longer than Length: {1:0.00}", rec.Width, rec.Length)));
                }
            }

            /// <summary>
            /// Same inclusive scheme on Diameter_m: with limits 1 and 3, diameters 1 and 3 pass and
            /// 3.5 gives "not between 1 and 3".
            /// </summary>
            private void ValidateCircleEvents(CircleEvent cir, double? min, double? max, ref List<Tuple<Event, string>> vInvalidEvents)
            {
                if (min != null && max != null)
                {
                    if (cir.Diameter_m < min.Value || cir.Diameter_m > max.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(cir, string.Format("Diameter: {0:0.00} is not between {1} and {2}", cir.Diameter_m, min, max)));
                        return;
                    }
                }
                else
                {
                    if (min != null && cir.Diameter_m < min.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(cir, string.Format("Diameter: {0:0.00} is below {1}", cir.Diameter_m, min.Value)));
                    }

                    if (max != null && cir.Diameter_m > max.Value)
                    {
                        vInvalidEvents.Add(new Tuple<Event, string>(cir, string.Format("Diameter: {0:0.00} is above {1}", cir.Diameter_m, max.Value)));
                    }
                }
            }

            /// <summary>
            /// Only keys that the event has and that appear on the form are checked. A null or
            /// empty value is reported when its box is unchecked.
            /// </summary>
            private void ValidateStaticProperties(Event ev, ref List<Tuple<Event, string>> vInvalidEvents)
            {
                foreach (var key in ev.GetStaticKeys())
                {
                    string keyToFind = string.Format("Sta_{0}", key);

                    if (_StaEmptyCheck.ContainsKey(keyToFind))
                    {
                        int idValue = _StaEmptyCheck[keyToFind];

                        if (!_StaCheckValues[idValue] &&
                            string.IsNullOrEmpty(ev.GetStaticValue(key)))
                        {
                            vInvalidEvents.Add(new Tuple<Event, string>(ev, string.Format("{0} was empty", key)));
                        }
                    }
                }
            }

            /// <summary>
            /// Checks each dynamic key of the event against the typed limits. Both limit texts are
            /// parsed in the invariant culture; the single &amp; evaluates both TryParse calls, and
            /// the pair is cached for later events only when both succeed.
            /// </summary>
            private void ValidateDynamicProperties(Event ev, Dictionary<string, Tuple<double, double>> dynCache, ref List<Tuple<Event, string>> vInvalidEvents)
            {
                bool validMaxMinCheck = true;

                foreach (var key in ev.GetDynamicKeys())
                {
                    string keyToFind = string.Format("Dyn_{0}", key);

                    // Keys with no form entry keep min and max at 0, and equal limits skip the
                    // check below.
                    double min = 0;
                    double max = 0;

                    if (dynCache.ContainsKey(keyToFind))
                    {
                        min = dynCache[keyToFind].Item1;
                        max = dynCache[keyToFind].Item2;
                    }
                    else if (_DynMinMaxCheck.ContainsKey(keyToFind))
                    {
                        int idValue = _DynMinMaxCheck[keyToFind];

                        if (validMaxMinCheck &
                            double.TryParse(_DynMinValues[idValue], NumberStyles.Any, CultureInfo.InvariantCulture, out min) &
                            double.TryParse(_DynMaxValues[idValue], NumberStyles.Any, CultureInfo.InvariantCulture, out max))
                        {
                            dynCache.Add(keyToFind, new Tuple<double, double>(min, max));
                        }
                    }

                    double data;

                    // The value is rendered for viewing with three decimals and parsed back;
                    // values that do not parse as a number are skipped. With limits 0 and 10, a KP
                    // value of 12.5 reports "KP: 12.5 is not between 0 and 10".
                    if (min != max && double.TryParse(ev.GetDynamicValueStringForViewing(ev.GetDynamicString(key), 3, "yyyy/MM/dd HH:mm:ss.fff"), NumberStyles.Any, CultureInfo.InvariantCulture, out data))
                    {
                        if (data > max || data < min)
                        {
                            vInvalidEvents.Add(new Tuple<Event, string>(ev, string.Format("{3}: {0} is not between {1} and {2}", data, min, max, key)));
                        }
                    }
                }
            }
        }
    }
}
