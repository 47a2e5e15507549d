using Alvetro.Common.ESerializer;

using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Event
{
    /// <summary>
    /// A set of event types and their events, one node under the <see cref="ProjectTree.EventManager"/>.
    /// It is the top event type: values set on it go to all its events.
    /// </summary>
    public partial class EventCollection : EventType
    {
        /// <summary>How the areas of the collection's shape events are drawn when not selected.</summary>
        public enum AreaStyle { Nothing, Edge, Fill }

        public AreaStyle m_AreaStyle = AreaStyle.Nothing;

        /// <summary>The event grid colours rows by event name rather than by type.</summary>
        public bool bColorByName;

        /// <summary>The comment, source, classification and status choices per event type; made on first use.</summary>
        public InformationLibrary InformationLibrary;

        /// <summary>The tabs of the event table window (one summary text per tab).</summary>
        public List<string> EventWindowTabs = new List<string>();

        /// <summary>Start/end pairs of linked events, by <see cref="Event.GetUserFriendlyPath"/>.</summary>
        private List<string> m_vEventLinks = new List<string>();

        public EventCollection() { }

        public EventCollection(string name) : base(name) { }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static new string s_GetTypeName()
        {
            return "EventCollection";
        }

        /// <summary>Adds one choice to an event type's list for a static property (Source, Comments ...), once.</summary>
        public void AddCommentToInformationLibrary(string staticProperty, EventType et, string comment)
        {
            InformationLibrary.AddLibraryToInformationLibrary(this, et, staticProperty);
            var list = InformationLibrary[staticProperty][et.EModel.Name];
            if (!list.Contains(comment))
                list.Add(comment);
        }

        /// <summary>Makes this the collection new events go to.</summary>
        public void onSetAsActive()
        {
            ProjectTree.EventManager.ActiveChild = this;
        }

        /// <summary>Makes this the active collection and shows the event table.</summary>
        public void onOpenEventWindow()
        {
            onSetAsActive();
            if (!GlobalSingleton.MF._EventWindow.Visible)
                GlobalSingleton.MF.toggleForm(GlobalSingleton.MF._EventWindow);
        }

        /// <summary>Shows the collection's eventing tablet, made (as a child node) on first use.</summary>
        public void onOpenEventTablet()
        {
            var tablet = getSelectable<NMEventTablet.EventTabletNode>();
            if (tablet == null)
            {
                tablet = new NMEventTablet.EventTabletNode(this);
                AddChild(tablet);
            }
            GlobalSingleton.MF.ShowForm(tablet.getForm());
        }

        /// <summary>Records that the event at the first path starts a pair ended by the event at the second.</summary>
        public void AddEventLink(string startPath, string endPath)
        {
            string link = startPath + "|" + endPath;
            if (!m_vEventLinks.Contains(link))
                m_vEventLinks.Add(link);
        }

        /// <summary>Links the events of every recorded pair (found by path) as start and end.</summary>
        public void LinkEvents()
        {
            var byPath = new Dictionary<string, Event>();
            foreach (var ev in GetEvents())
                byPath[ev.GetUserFriendlyPath()] = ev;
            foreach (var link in m_vEventLinks)
            {
                var parts = link.Split('|');
                if (parts.Length != 2 || !byPath.TryGetValue(parts[0], out var start) || !byPath.TryGetValue(parts[1], out var end))
                    continue;
                start.LinkEvent(end, Event.LinkType.Start);
                end.LinkEvent(start, Event.LinkType.End);
            }
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            SerializeOwnerAndFile(ser);
            int areaStyle = (int)m_AreaStyle;
            ser.SerializeInt(ref areaStyle, "AreaStyle", (int)AreaStyle.Nothing);
            ser.SerializeBool(ref bColorByName, "ColorByName", false);
            ser.SerializeStringList(ref EventWindowTabs, "EventWindowTabs");
            ser.SerializeStringList(ref m_vEventLinks, "EventLinks");
            if (ser.IsLoading())
            {
                m_AreaStyle = (AreaStyle)areaStyle;
                if (InformationLibrary == null)
                    InformationLibrary = new InformationLibrary();
            }
            ser.SerializeSerializable(InformationLibrary, "InformationLibrary");
        }
    }
}
