using NaviModel.Event;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace NaviModel.ProjectTree
{
    public partial class EventManager
    {
        /// <summary>
        /// Saves the event collections and their event types (no events), with each type's tablet button
        /// (image, size, shortcut, shape mode), to an XML file, for a setup bundle. The layout is this
        /// program's own; the button images are kept inside it, so no other file is written (the list of
        /// further files it returns is empty).
        /// </summary>
        public List<string> SaveEventHierarchy(string file)
        {
            var root = new XElement("EventHierarchy", m_Children.OfType<EventCollection>().Select(HierarchyElement));
            new XDocument(root).Save(file);
            return new List<string>();
        }

        private static XElement HierarchyElement(EventType et)
        {
            return new XElement(et is EventCollection ? "Collection" : "EventType",
                new XAttribute("Name", et.EModel.Name),
                new XAttribute("ShapeMouseMode", et.ShapeMouseMode),
                new XAttribute("ShortcutKey", et.ShortcutKey),
                new XAttribute("ButtonSize", et.ButtonSettingsForTablet.ButtonSize),
                et.ButtonImageInBase64 == null ? null : new XAttribute("ButtonImage", et.ButtonImageInBase64),
                et.m_Children.OfType<EventType>().Select(HierarchyElement));
        }

        /// <summary>Makes the collections and event types a SaveEventHierarchy file holds (the ones missing).</summary>
        public void LoadEventHierarchy(string file)
        {
            foreach (var e in XDocument.Load(file).Root.Elements("Collection"))
                LoadHierarchyElement(e, "");
            GlobalSingleton.DataModel.Refresh();
        }

        private void LoadHierarchyElement(XElement e, string parentPath)
        {
            string path = parentPath + (string)e.Attribute("Name");
            EventType et = CreateEventTypePath(path, false);
            et.ShapeMouseMode = (EventType.MouseMode)System.Enum.Parse(typeof(EventType.MouseMode), (string)e.Attribute("ShapeMouseMode"));
            et.ShortcutKey = (Shortcut)System.Enum.Parse(typeof(Shortcut), (string)e.Attribute("ShortcutKey"));
            et.ButtonSettingsForTablet.ButtonSize = (EventType.ButtonSettings.buttonSizes)System.Enum.Parse(typeof(EventType.ButtonSettings.buttonSizes), (string)e.Attribute("ButtonSize"));
            et.ButtonImageInBase64 = (string)e.Attribute("ButtonImage");
            foreach (var child in e.Elements("EventType"))
                LoadHierarchyElement(child, path + "/");
        }
    }
}
