using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Alvetro.Utils.Extensions;

namespace NaviModel.Event
{
    /// <summary>
    /// Base of the logged events (point, line, polyline, polygon, rectangle, circle ...): a named
    /// project-tree node with a location in metres, kept as a child of its <see cref="EventType"/>.
    /// Static values are text the user or the logger set; dynamic values are tag texts ("[KP]",
    /// "[Depth]*2") that <see cref="DynamicEventData"/> fills in from the project when read.
    /// </summary>
    public partial class Event : ENMSelectable
    {
        /// <summary>Which of the two value lists a key belongs to.</summary>
        public enum DataType { Static, Dynamic }

        /// <summary>How two events are linked: none, or the start / end of a pair.</summary>
        public enum LinkType { None, Start, End }

        /// <summary>Turned off by the grids while they fill rows, so sorting waits until they are done.</summary>
        public static bool AllowSorting = true;

        /// <summary>The event's position in metres; null while the event is still being drawn.</summary>
        public EVector3D Location_m;

        /// <summary>Points clicked while the shape is being drawn, in centimetres.</summary>
        public List<EVector3D> CreationPoints_cm;

        public double Width;
        public double Length;
        public double Height;
        public double Rotation;
        public double Area;
        public double Volume;

        /// <summary>The shape follows the terrain when drawn.</summary>
        public bool draped;

        /// <summary>While the shape is being drawn: it is laid on the terrain when the mouse is on a survey.</summary>
        public bool isDraped()
        {
            return MouseTouchInfo.Selectable is BaseSurvey;
        }

        public bool Rejected;

        /// <summary>The picture shown with the event.</summary>
        public class ImageDisplay
        {
            public string m_imagePath = "";
        }

        public ImageDisplay imageDisplay = new ImageDisplay();

        /// <summary>The solid (cylinder or box) the event is turned into when exported as an object, or null.</summary>
        public ConvertObject ConvertToObject;

        public Event LinkedEvent;
        public LinkType LinkedType = LinkType.None;
        public double LinkedLength;
        public double LinkedHeight;
        public double LinkedHeight_KP;
        /// <summary>Width in metres of the span between the linked events; 0 when none was given.</summary>
        public double LinkWidth_m;

        private readonly Dictionary<string, string> m_vStaticValues = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_vDynamicValues = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_vLinkValues = new Dictionary<string, string>();

        /// <summary>The annotation shows the event type path, not just the event name.</summary>
        public bool IncludePathInAnnotation;

        /// <summary>Extra drawings of the event (measured heights ...), drawn with it.</summary>
        public List<EventDrawObject> m_vDrawObjects = new List<EventDrawObject>();

        /// <summary>Last volume measured and the hash of the points it was measured on.</summary>
        public Tuple<int, double> _volumeCache = new Tuple<int, double>(0, 0);

        public Event() { }

        public Event(string name) : base(name) { }

        public Event(string name, EVector3D location_m) : base(name)
        {
            Location_m = location_m;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static new string s_GetTypeName()
        {
            return "Event";
        }

        /// <summary>The look (symbol, colour, annotation) of the event's type.</summary>
        public EventGui m_EventGui => (m_Parent as EventType)?.m_EventGui;

        #region Static values

        public void AddStaticValue(string key, string value)
        {
            m_vStaticValues[key] = value;
        }

        public string GetStaticValue(string key)
        {
            return m_vStaticValues.TryGetValue(key, out var value) ? value : null;
        }

        public bool ContainsStatic(string key)
        {
            return m_vStaticValues.ContainsKey(key);
        }

        public void RemoveStaticValue(string key)
        {
            m_vStaticValues.Remove(key);
        }

        public List<string> GetStaticKeys()
        {
            return m_vStaticValues.Keys.ToList();
        }

        public Dictionary<string, string> GetStaticValues()
        {
            return m_vStaticValues;
        }

        #endregion

        #region Dynamic values

        /// <summary>Adds a dynamic value under the type's display name, worked out from its tag ("[KP]").</summary>
        public void AddDynamicValue(DynamicEventData.DynamicEventTypes type)
        {
            AddDynamicValue(type.FriendlyName(), "[" + type + "]");
        }

        /// <summary>Adds a dynamic value: a text of tags (and arithmetic) filled in from the project when read.</summary>
        public void AddDynamicValue(string name, string dataString)
        {
            m_vDynamicValues[name] = dataString;
        }

        public void RemoveDynamicValue(string name)
        {
            m_vDynamicValues.Remove(name);
        }

        public List<string> GetDynamicKeys()
        {
            return m_vDynamicValues.Keys.ToList();
        }

        public List<string> GetDynamicValues()
        {
            return m_vDynamicValues.Values.ToList();
        }

        /// <summary>Name to tag text of every dynamic value.</summary>
        public Dictionary<string, string> GetDynamicNameKeyPairs()
        {
            return m_vDynamicValues;
        }

        /// <summary>
        /// The tag text stored under a name. When there is none and <paramref name="tagWhenMissing"/> is
        /// set, a name of a dynamic type gives that type's tag, so "KP" reads as "[KP]".
        /// </summary>
        public string GetDynamicString(string name, bool tagWhenMissing = true)
        {
            if (name != null && m_vDynamicValues.TryGetValue(name, out var dataString))
                return dataString;
            if (!tagWhenMissing || name == null)
                return null;
            foreach (DynamicEventData.DynamicEventTypes t in Enum.GetValues(typeof(DynamicEventData.DynamicEventTypes)))
                if (t.ToString() == name || t.FriendlyName() == name)
                    return "[" + t + "]";
            return null;
        }

        /// <summary>The value of one dynamic type for this event, worked out now.</summary>
        public object GetDynamicData(DynamicEventData.DynamicEventTypes type)
        {
            return new DynamicEventData(this).GetDynamicDataValue(type);
        }

        /// <summary>A tag text filled in for display (KP formatted for viewing).</summary>
        public string GetDynamicValueStringForViewing(string dataString, int timePrecision = 3, string dateFormat = "yyyy/MM/dd HH:mm:ss.fff")
        {
            if (dataString == null)
                return null;
            var withKp = DynamicEventData.ReplaceKPKeysWithFormattedValueForViewing(this, dataString, timePrecision);
            return new DynamicEventData(this).GetDataString(withKp, timePrecision, dateFormat);
        }

        /// <summary>A tag text filled in for export (KP formatted for export).</summary>
        public string GetDynamicValueStringForExport(string dataString, int decimalCount = 6, string dateFormat = "yyyy/MM/dd HH:mm:ss.fff")
        {
            if (dataString == null)
                return null;
            var withKp = DynamicEventData.ReplaceKPKeysWithFormattedValueForExporting(this, dataString, decimalCount);
            return new DynamicEventData(this).GetDataString(withKp, decimalCount, dateFormat);
        }

        /// <summary>A tag text filled in as a typed value (int, double, DateTime or text).</summary>
        public object GetDynamicValueObject(string dataString, int decimalCount, string dateFormat)
        {
            var withKp = DynamicEventData.ReplaceKPKeysWithFormattedValueForExporting(this, dataString, decimalCount);
            return new DynamicEventData(this).GetDataObject(withKp, decimalCount, dateFormat);
        }

        /// <summary>One static or dynamic value by name, as text for an export.</summary>
        public string GetDataForExport(string name, DataType dataType, int nDecimals, string sDateFormat)
        {
            if (dataType == DataType.Static)
                return GetStaticValue(name);
            return GetDynamicValueStringForExport(GetDynamicString(name), nDecimals, sDateFormat);
        }

        #endregion

        #region Information library

        /// <summary>
        /// Adds the event's value of a library-backed static property (Comments, Source ...) to its
        /// collection's choices for its type, each part (split at the library's separator) once.
        /// </summary>
        public void AddComment(string staticName)
        {
            var ec = getParent<EventCollection>();
            var et = m_Parent as EventType;
            string value = GetStaticValue(staticName);
            if (ec == null || et == null || string.IsNullOrWhiteSpace(value))
                return;
            string separator = ec.InformationLibrary?.CommentSeparator ?? ";";
            foreach (var part in value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).Select(o => o.Trim()).Where(o => o.Length > 0))
                ec.AddCommentToInformationLibrary(staticName, et, part);
        }

        /// <summary>Lets the user pick the value of a library-backed static property from its type's choices.</summary>
        public void GetCommentFromUser(string staticName)
        {
            var et = m_Parent as EventType;
            if (et == null)
                return;
            var choices = EventLibraryInfomation.GetComments(staticName, et);
            if (choices.Count == 0)
                return;
            int index = Alvetro.Utils.EUtil.listSelect(new List<string> { staticName }, choices.Select(o => new List<string> { o }).ToList(),
                "Select " + staticName, -1, System.Windows.Forms.ColumnHeaderAutoResizeStyle.ColumnContent);
            if (index >= 0)
                AddStaticValue(staticName, choices[index]);
        }

        #endregion

        #region Links

        public void AddLinkValue(string key, string value)
        {
            m_vLinkValues[key] = value;
        }

        public string GetLinkValue(string key)
        {
            return m_vLinkValues.TryGetValue(key, out var value) ? value : null;
        }

        public bool ContainsLink(string key)
        {
            return m_vLinkValues.ContainsKey(key);
        }

        public List<string> GetLinkKeys()
        {
            return m_vLinkValues.Keys.ToList();
        }

        /// <summary>
        /// Links two events as start and end of a span, each carrying the span's length (KP units), the
        /// height measured in it (m) and where along it that height is (KP).
        /// </summary>
        public static void Link(Event start, Event end, double length, double height, double heightPos_kp)
        {
            start.LinkEvent(end, LinkType.Start);
            end.LinkEvent(start, LinkType.End);
            foreach (var ev in new[] { start, end })
            {
                ev.LinkedLength = length;
                ev.LinkedHeight = height;
                ev.LinkedHeight_KP = heightPos_kp;
            }
        }

        /// <summary>Where along the span the linked height is, as KP text for display.</summary>
        public string GetLinkedHeightLocationForViewing(int decimalCount = 6)
        {
            return DynamicEventData.GetFormattedKP(LinkedHeight_KP, decimalCount, false);
        }

        /// <summary>Where along the span the linked height is, as KP text for an export.</summary>
        public string GetLinkedHeightLocationForExport(int decimalCount)
        {
            return DynamicEventData.GetFormattedKP(LinkedHeight_KP, decimalCount, true);
        }

        /// <summary>Pairs this event with another as the start or end of a linked pair.</summary>
        public void LinkEvent(Event other, LinkType type, bool bRefresh = false)
        {
            LinkedEvent = other;
            LinkedType = other == null ? LinkType.None : type;
            if (bRefresh)
                Refresh(this);
        }

        #endregion

        #region Tree

        /// <summary>Names of the event types above the event, top first.</summary>
        private List<string> GetTypePath()
        {
            var names = new List<string>();
            for (var p = m_Parent as EventType; p != null; p = p.m_Parent as EventType)
                names.Insert(0, p.EModel.Name);
            return names;
        }

        /// <summary>The name of the event type <paramref name="level"/> steps below the collection (1 = top), or "".</summary>
        public string GetLevel(int level)
        {
            var names = GetTypePath();
            return level >= 1 && level <= names.Count ? names[level - 1] : string.Empty;
        }

        /// <summary>"Type.SubType.EventName": how the event is named in link lists.</summary>
        public string GetUserFriendlyPath()
        {
            var names = GetTypePath();
            names.Add(EModel.Name);
            return string.Join(".", names);
        }

        /// <summary>How the collection the event belongs to draws areas.</summary>
        public EventCollection.AreaStyle areastyle => getParent<EventCollection>()?.m_AreaStyle ?? EventCollection.AreaStyle.Nothing;

        #endregion

        #region Track and runline

        /// <summary>The track line the event's times are read from; null until found or picked.</summary>
        public TrackLine trackline;

        /// <summary>The runline KP and offsets are measured on; null ("Default") until picked or first needed.</summary>
        public Runline.NMRunline runline;

        public void SetTrackLine(TrackLine line)
        {
            trackline = line;
        }

        public void SetRunline(Runline.NMRunline line)
        {
            runline = line;
        }

        /// <summary>The event's runline; when none is set, the nearest one, which is then kept.</summary>
        public Runline.NMRunline GetNearestRunline()
        {
            return runline ?? (runline = EventRunline.GetNearestRunline(this));
        }

        /// <summary>The event's KP on its runline.</summary>
        public double KP()
        {
            return Convert.ToDouble(GetDynamicData(DynamicEventData.DynamicEventTypes.KP), CultureInfo.InvariantCulture);
        }

        /// <summary>True when the event's KP lies between the two (in either order).</summary>
        public bool InKpRange(double kp0, double kp1)
        {
            double kp = KP();
            return kp >= Math.Min(kp0, kp1) && kp <= Math.Max(kp0, kp1);
        }

        #endregion

        /// <summary>The event's position in metres.</summary>
        public virtual EVector3D GetLocation()
        {
            return Location_m;
        }

        #region Size

        public virtual double GetWidth() { return Width; }

        public virtual double GetLength() { return Length; }

        public virtual void SetLength(double dLength) { Length = dLength; }

        /// <summary>Raised when a property of the event changes (rows showing it re-read it).</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised with PropertyChanged, for property windows to rebuild their content.</summary>
        public event NaviModelOptions.SettingsTab.UpdateGridDelegate OnUpdateGrid;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            OnUpdateGrid?.Invoke();
        }

        /// <summary>Changes whenever the event's drawn geometry changes (location and size here).</summary>
        public virtual int getGeometryHash()
        {
            return (Location_m == null ? 0 : Location_m.x.GetHashCode() ^ Location_m.y.GetHashCode() ^ Location_m.z.GetHashCode())
                ^ Width.GetHashCode() ^ Length.GetHashCode() ^ Rotation.GetHashCode();
        }

        public virtual double GetRotation() { return Rotation; }

        public virtual double GetDiameter() { return Width; }

        /// <summary>Points the height and volume are measured on; an event with no area has its location only.</summary>
        public virtual List<EVector3D> GetHeightMeasurePoints(int nNumberOfPoints)
        {
            return Location_m == null ? new List<EVector3D>() : new List<EVector3D> { Location_m };
        }

        #endregion

        /// <summary>Moves the event by the given rule (pipe, track, DTM, a property ...).</summary>
        public void RecalcPosition(EventRelocation.BasedOn basedOn, EventRelocation.PropertyType? propertyType = null, string propertyName = null, bool refreshEvent = true)
        {
            EventRelocation.RelocateEvent(this, basedOn, propertyType ?? EventRelocation.PropertyType.Time, propertyName, refreshEvent);
        }

        /// <summary>Brings an event loaded from an older project up to date; the shapes add their own steps.</summary>
        public virtual void UpgradeEvent() { }

        /// <summary>
        /// Formats a value after a template such as "XXX.XXX": the integer part is padded with zeros to
        /// the template's width (never cut), the fraction is rounded to <paramref name="decimals"/> places.
        /// </summary>
        public static string RoundAndFormat(double value, string template, int decimals)
        {
            int point = template.IndexOf('.');
            int intWidth = point < 0 ? template.Length : point;
            string text = Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture);
            int dot = text.IndexOf('.');
            string intPart = dot < 0 ? text : text.Substring(0, dot);
            string rest = dot < 0 ? "" : text.Substring(dot);
            bool negative = intPart.StartsWith("-");
            if (negative) intPart = intPart.Substring(1);
            intPart = intPart.PadLeft(intWidth, '0');
            return (negative ? "-" : "") + intPart + rest;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeVector(ref Location_m, "Location_m", null);
            ser.SerializeDouble(ref Width, "Width", 0);
            ser.SerializeDouble(ref Length, "Length", 0);
            ser.SerializeDouble(ref Height, "Height", 0);
            ser.SerializeDouble(ref Rotation, "Rotation", 0);
            ser.SerializeDouble(ref Area, "Area", 0);
            ser.SerializeDouble(ref Volume, "Volume", 0);
            ser.SerializeBool(ref draped, "Draped", false);
            ser.SerializeBool(ref Rejected, "Rejected", false);
            ser.SerializeString(ref imageDisplay.m_imagePath, "ImagePath", "");

            var keys = m_vStaticValues.Keys.ToList();
            var values = keys.Select(k => m_vStaticValues[k] ?? "").ToList();
            ser.SerializeStringList(ref keys, "StaticKeys");
            ser.SerializeStringList(ref values, "StaticValues");
            var dynKeys = m_vDynamicValues.Keys.ToList();
            var dynValues = dynKeys.Select(k => m_vDynamicValues[k] ?? "").ToList();
            ser.SerializeStringList(ref dynKeys, "DynamicKeys");
            ser.SerializeStringList(ref dynValues, "DynamicValues");
            var linkKeys = m_vLinkValues.Keys.ToList();
            var linkValues = linkKeys.Select(k => m_vLinkValues[k] ?? "").ToList();
            ser.SerializeStringList(ref linkKeys, "LinkKeys");
            ser.SerializeStringList(ref linkValues, "LinkValues");
            if (ser.IsLoading())
            {
                m_vStaticValues.Clear();
                for (int i = 0; i < keys.Count && i < values.Count; i++)
                    m_vStaticValues[keys[i]] = values[i];
                m_vDynamicValues.Clear();
                for (int i = 0; i < dynKeys.Count && i < dynValues.Count; i++)
                    m_vDynamicValues[dynKeys[i]] = dynValues[i];
                m_vLinkValues.Clear();
                for (int i = 0; i < linkKeys.Count && i < linkValues.Count; i++)
                    m_vLinkValues[linkKeys[i]] = linkValues[i];
            }
        }
    }
}
