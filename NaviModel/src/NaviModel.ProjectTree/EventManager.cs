using NaviModel.Event;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project tree folder of the event collections; one of them is the active one new events go to,
    /// and the windows that show it register to hear when it changes.
    /// </summary>
    public partial class EventManager : ProjectTreeManager
    {
        public interface IActiveEventCollectionListner
        {
            void NewActiveChild(EventCollection newCollection);
        }

        public enum EventNoticeType { EventAdded }

        public static string savefolder = "Events";

        /// <summary>Off while many events are changed at once, so the event windows are not redrawn for each.</summary>
        public static bool UpdateEventWindow = true;

        private static EventCollection s_ActiveChild;
        private static readonly List<IActiveEventCollectionListner> s_Listners = new List<IActiveEventCollectionListner>();

        /// <summary>The collection new events go to; setting it tells every listener.</summary>
        public static EventCollection ActiveChild
        {
            get { return s_ActiveChild; }
            set
            {
                s_ActiveChild = value;
                UpdateActiveChild();
            }
        }

        public static void AddActiveChildListner(IActiveEventCollectionListner listner)
        {
            lock (s_Listners)
                if (!s_Listners.Contains(listner))
                    s_Listners.Add(listner);
        }

        /// <summary>Tells every listener the active collection again (after it or its types changed).</summary>
        public static void UpdateActiveChild()
        {
            IActiveEventCollectionListner[] current;
            lock (s_Listners)
                current = s_Listners.ToArray();
            foreach (var l in current)
                l.NewActiveChild(s_ActiveChild);
        }

        /// <summary>The project's event folder; made when asked to and missing.</summary>
        public static string GetFolderPath(bool create)
        {
            var folder = GlobalSingleton.DataModel?.ProjectStyle?.GetDataFolderPath(savefolder);
            if (folder != null && create && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Shows the eventing tablet of the active collection (a new collection when none is active).</summary>
        public static void onOpenEventTablet()
        {
            var ec = ActiveChild ?? GlobalSingleton.DataModel.GetEventManager(true).AddNewEventCollection("EventTabletCollection", true);
            ec.onOpenEventTablet();
        }

        /// <summary>Adds an empty collection and makes it the active one.</summary>
        public static void onNewEventCollection()
        {
            var manager = GlobalSingleton.DataModel.GetEventManager(true);
            manager.AddNewEventCollection(manager.getUniqueChildName("Event Collection"), true);
        }

        public static new string s_GetTypeName()
        {
            return "EventManager";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public EventManager() : base(savefolder) { }

        public EventCollection AddEventCollection(string name)
        {
            return AddEventCollection(new EventCollection(name));
        }

        public EventCollection AddEventCollection(EventCollection ec)
        {
            AddChild(ec);
            if (ActiveChild == null)
                ActiveChild = ec;
            return ec;
        }

        /// <summary>
        /// Adds a collection under the name, numbered when the name is taken; it becomes the active one
        /// when asked to or when none is active.
        /// </summary>
        public EventCollection AddNewEventCollection(string name, bool setActive = false)
        {
            bool used = m_Children.OfType<EventCollection>().Any(o => o.EModel.Name == name);
            var ec = AddEventCollection(used ? getUniqueChildName(name) : name);
            if (setActive)
                ActiveChild = ec;
            return ec;
        }

        public override List<NaviModel.Event.Event> GetEvents()
        {
            return getSelectables<NaviModel.Event.Event>().ToList();
        }

        /// <summary>
        /// The event type at a path whose first part names the collection ("Collection/Type/SubType");
        /// the collection and types that do not exist yet are made.
        /// </summary>
        public EventType CreateEventTypePath(string path, bool bRefresh = true)
        {
            var parts = (path ?? "").Split(EventType.PathSeparators, 2, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return null;
            var ec = m_Children.OfType<EventCollection>().FirstOrDefault(o => o.EModel.Name == parts[0]) ?? AddEventCollection(parts[0]);
            return parts.Length == 1 ? ec : ec.CreateEventTypePath(parts[1], bRefresh);
        }

        /// <summary>The event types events are logged with (types with no types below them) of all collections.</summary>
        public static List<EventType> getLeafEventTypes()
        {
            var manager = GlobalSingleton.DataModel?.GetEventManager(false);
            if (manager == null)
                return new List<EventType>();
            return manager.getSelectables<EventType>().Where(o => !(o is EventCollection) && !o.m_Children.OfType<EventType>().Any()).ToList();
        }

        /// <summary>The visible event nearest to the location (metres, horizontally), or null.</summary>
        public static NaviModel.Event.Event GetNearestEvent(Alvetro.Common.MGeometry.EVector3D location_m)
        {
            var events = GlobalSingleton.DataModel?.GetVisibleEvents();
            return events?.Where(o => o.Location_m != null).OrderBy(o => o.Location_m.squaredHorizontalDistance(location_m)).FirstOrDefault();
        }

        public List<NaviModel.Event.Event> GetVisibleEvents()
        {
            return GetEvents().Where(o => o.IsVisible()).ToList();
        }
    }
}
