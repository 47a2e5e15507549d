using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static Alvetro.Utils.Extensions;

namespace NaviModel.Event
{
    /// <summary>
    /// An event type: the node under an <see cref="EventCollection"/> that holds the events logged
    /// with it; types nest, the leaves are the ones events are logged with. The static and dynamic
    /// value keys set on a type are the ones every event logged with it gets.
    /// </summary>
    public partial class EventType : ENMSelectable
    {
        /// <summary>The shape an event of this type is drawn with, or the click-to-move mode it logs with.</summary>
        public enum MouseMode
        {
            ModeNone, Point, Line, PolyLine, Polygon, Rectangle, EasyRectangle, Circle, Measure, ModePointCleaning,
            ClickToMoveDigi, ClickToMoveDigiFlag, ClickToMoveDigiNone, ClickToMoveDigiPipe, ClickToMoveDigiUserDefined,
            ClickToMoveFlags, ClickToMovePipe, ClickToMovePipeFlag,
            ClickToMoveInnerSeabedLeft, ClickToMoveInnerSeabedRight, ClickToMoveOuterSeabedLeft, ClickToMoveOuterSeabedRight
        }

        /// <summary>Size and place of the type's button on the eventing tablet.</summary>
        public class ButtonSettings
        {
            public enum buttonSizes { small, normal, big }

            public buttonSizes ButtonSize = buttonSizes.normal;
            public Point Location;
            public int Width;
            public int Height;

            /// <summary>A button at (0,0) has not been placed yet.</summary>
            public bool HasALocation()
            {
                return Location != Point.Empty;
            }
        }

        public EventGui m_EventGui;
        public ButtonSettings ButtonSettingsForTablet = new ButtonSettings();
        public MouseMode ShapeMouseMode = MouseMode.Point;
        public string CreateAtModeAfterCreation;
        public ButtonTagData.SnapToEnum SnapToAfterCreation = ButtonTagData.SnapToEnum.NoSnap;
        public ButtonTagData.EventingStandardMode EventingStandardMode = ButtonTagData.EventingStandardMode.Normal;
        public Shortcut ShortcutKey = Shortcut.None;
        public string ButtonImageInBase64;

        /// <summary>What the type's events stay on when it moves (the pipe, a digitized line) or None.</summary>
        public enum EventLockObject { None, Pipe, DigitizedLine }

        public EventLockObject LockToObject = EventLockObject.None;

        /// <summary>Diameter (m) a circle event of this type starts with; like the other shapes, 1 unless set.</summary>
        public double DefaultDiameter_m = 1;

        public double GetDefaultDiameterSize()
        {
            return DefaultDiameter_m;
        }

        /// <summary>The detector classes (model + class) whose detections are logged as this type.</summary>
        private List<DeepLearning.DlEventType> m_vDlClasses = new List<DeepLearning.DlEventType>();

        public IEnumerable<DeepLearning.DlEventType> GetDlClasses()
        {
            return m_vDlClasses;
        }

        public void AddDLClass(DeepLearning.DlEventType dlClass)
        {
            m_vDlClasses.Add(dlClass);
        }

        public void ResetDLClasses()
        {
            m_vDlClasses.Clear();
        }

        private Event.LinkType m_LinkType = Event.LinkType.None;
        private readonly Dictionary<string, string> m_vStaticValues = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_vDynamicValues = new Dictionary<string, string>();

        public EventType()
        {
            m_EventGui = new EventGui(this);
        }

        public EventType(string name) : base(name)
        {
            m_EventGui = new EventGui(this);
        }

        /// <summary>
        /// Adds a new event of this type, in the type's shape, at the view target, and selects it.
        /// sender is the button or view that asked for it.
        /// </summary>
        public Event CreateEvent(object sender = null)
        {
            Event ev = EventHelp.GetEvent(ShapeMouseMode, this, GlobalSingleton.getTargetENZ_cm(new Alvetro.Common.MGeometry.EVector3D()) * 0.01);
            if (ev == null)
                return null;
            AddEvent(ev);
            Select(ev);
            return ev;
        }

        /// <summary>Opens a properties window of the event; activate brings it to the front.</summary>
        public void ActOnPopupProperties(Event ev, bool activate)
        {
            var win = new EventProperties { Ev = ev };
            win.Show(GlobalSingleton.MF.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.Float);
            if (activate)
                win.Activate();
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static new string s_GetTypeName()
        {
            return "EventType";
        }

        /// <summary>Whether the type's tablet button can log an event now; types that hand out items override it.</summary>
        public virtual bool IsEventButtonEnabled => true;

        public Event.LinkType GetLinkType()
        {
            return m_LinkType;
        }

        /// <summary>Sets a static value on the type's events, and on the events logged with it later.</summary>
        public void AddStaticValue(string key, string value)
        {
            m_vStaticValues[key] = value;
            foreach (var ev in GetEvents())
                ev.AddStaticValue(key, value);
        }

        public bool StaticValueExist(string key)
        {
            return m_vStaticValues.ContainsKey(key);
        }

        public void AddDynamicValue(DynamicEventData.DynamicEventTypes type)
        {
            AddDynamicValue(type.FriendlyName(), "[" + type + "]");
        }

        /// <summary>Sets a dynamic value on the type's events, and on the events logged with it later.</summary>
        public void AddDynamicValue(string name, string dataString)
        {
            m_vDynamicValues[name] = dataString;
            foreach (var ev in GetEvents())
                ev.AddDynamicValue(name, dataString);
        }

        /// <summary>Adds a new event type with this name directly under this one.</summary>
        public EventType AddEventType(string name)
        {
            var et = new EventType(name);
            AddChild(et);
            return et;
        }

        public EventType AddEventType(EventType et, bool bRefresh = false)
        {
            AddChild(et);
            if (bRefresh)
                Refresh(this);
            return et;
        }

        /// <summary>
        /// The event type at a path ("Root/Child/Leaf", '\\' also separates) below this one; the types
        /// on the path that do not exist yet are made.
        /// </summary>
        public EventType CreateEventTypePath(string path, bool bRefresh = true)
        {
            ENMSelectable parent = this;
            EventType et = null;
            foreach (var name in (path ?? "").Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                et = parent.m_Children.OfType<EventType>().FirstOrDefault(o => o.EModel.Name == name);
                if (et == null)
                {
                    et = new EventType(name);
                    parent.AddChild(et);
                }
                parent = et;
            }
            if (bRefresh && et != null)
                Refresh(this);
            return et;
        }

        internal static readonly char[] PathSeparators = { '/', '\\' };

        /// <summary>The events of this type and of the types below it.</summary>
        /// <summary>
        /// The events logged with this type (its Event children); adding one puts it under this
        /// type. Enumerating reads a copy, so events may be moved away while enumerating.
        /// </summary>
        public EventChildList EventChildren => new EventChildList(this);

        public class EventChildList : IEnumerable<Event>
        {
            private readonly EventType _type;

            public EventChildList(EventType type)
            {
                _type = type;
            }

            public int Count => _type.getSelectables<Event>().Count;

            public void Add(Event ev)
            {
                _type.AddChild(ev);
            }

            public IEnumerator<Event> GetEnumerator() => _type.getSelectables<Event>().GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public override List<Event> GetEvents()
        {
            return getSelectables<Event>().ToList();
        }

        /// <summary>The events logged with this type (its event children).</summary>
        public List<Event> GetChildEvents()
        {
            return m_Children.OfType<Event>().ToList();
        }

        /// <summary>
        /// Adds an event to this type. A logged event gets the type's static keys (with their default
        /// text, where it has none of its own) and dynamic keys.
        /// </summary>
        public void AddEvent(Event ev, bool bLog = true, bool bNoRefresh = false)
        {
            if (bLog)
            {
                foreach (var pair in m_vStaticValues)
                    if (!ev.ContainsStatic(pair.Key))
                        ev.AddStaticValue(pair.Key, pair.Value);
                foreach (var pair in m_vDynamicValues)
                    ev.AddDynamicValue(pair.Key, pair.Value);
            }
            AddChild(ev);
            if (!bNoRefresh)
                Refresh(this);
        }

        public void AddEvents(IEnumerable<Event> events)
        {
            foreach (var ev in events)
                AddEvent(ev, true, true);
            Refresh(this);
        }

        public EventGui GetEventGui()
        {
            return m_EventGui;
        }

        public void SetShortcut(Shortcut shortcut)
        {
            ShortcutKey = shortcut;
        }

        public void AddEventNoLog(Event ev)
        {
            AddEvent(ev, false);
        }

        public static string ImageToBase64(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>Null for no text (a button without an image).</summary>
        public static Image Base64ToImage(string base64)
        {
            if (string.IsNullOrEmpty(base64))
                return null;
            using (var ms = new MemoryStream(Convert.FromBase64String(base64)))
                return new Bitmap(Image.FromStream(ms));
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            int shape = (int)ShapeMouseMode;
            ser.SerializeInt(ref shape, "ShapeMouseMode", (int)MouseMode.Point);
            int lockTo = (int)LockToObject;
            ser.SerializeInt(ref lockTo, "LockToObject", 0);
            int link = (int)m_LinkType;
            ser.SerializeInt(ref link, "LinkType", 0);
            ser.SerializeString(ref CreateAtModeAfterCreation, "CreateAtModeAfterCreation", null);
            ser.SerializeString(ref ButtonImageInBase64, "ButtonImageInBase64", null);
            ser.SerializeDouble(ref DefaultDiameter_m, "DefaultDiameter_m", 1);
            int shortcut = (int)ShortcutKey;
            ser.SerializeInt(ref shortcut, "ShortcutKey", (int)Shortcut.None);
            ser.SerializeList(ref m_vDlClasses, "DlClasses");
            int size = (int)ButtonSettingsForTablet.ButtonSize;
            ser.SerializeInt(ref size, "ButtonSize", (int)ButtonSettings.buttonSizes.normal);

            var keys = m_vStaticValues.Keys.ToList();
            var values = keys.Select(k => m_vStaticValues[k] ?? "").ToList();
            ser.SerializeStringList(ref keys, "StaticKeys");
            ser.SerializeStringList(ref values, "StaticValues");
            var dynKeys = m_vDynamicValues.Keys.ToList();
            var dynValues = dynKeys.Select(k => m_vDynamicValues[k] ?? "").ToList();
            ser.SerializeStringList(ref dynKeys, "DynamicKeys");
            ser.SerializeStringList(ref dynValues, "DynamicValues");
            if (ser.IsLoading())
            {
                ShapeMouseMode = (MouseMode)shape;
                m_LinkType = (Event.LinkType)link;
                LockToObject = (EventLockObject)lockTo;
                ShortcutKey = (Shortcut)shortcut;
                ButtonSettingsForTablet.ButtonSize = (ButtonSettings.buttonSizes)size;
                m_vStaticValues.Clear();
                for (int i = 0; i < keys.Count && i < values.Count; i++)
                    m_vStaticValues[keys[i]] = values[i];
                m_vDynamicValues.Clear();
                for (int i = 0; i < dynKeys.Count && i < dynValues.Count; i++)
                    m_vDynamicValues[dynKeys[i]] = dynValues[i];
            }
        }
    }
}
