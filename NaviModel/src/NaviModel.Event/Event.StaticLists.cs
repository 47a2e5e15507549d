using Alvetro.Utils;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Event
{
    public partial class Event
    {
        // A list-valued static property carries its choices in its key, "Name[choice1;choice2;...]"
        // (the separator of the information library), and its value is the current choice or its
        // index. No file shows this layout: it is the program's own.

        /// <summary>The choices of a list-valued key ("Status[Open;Closed]" gives Open, Closed).</summary>
        public static List<string> GetListFromKey(string key)
        {
            int beg = key.IndexOf('[');
            int end = key.LastIndexOf(']');
            if (beg < 0 || end < beg)
                return new List<string>();
            return key.Substring(beg + 1, end - beg - 1).Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        /// <summary>The current choice of a list-valued key: the value itself, or the choice at the index it holds.</summary>
        public static string GetCurrentValueFromList(string key, string value)
        {
            var list = GetListFromKey(key);
            if (int.TryParse(value, out int index) && index >= 0 && index < list.Count && !list.Contains(value))
                return list[index];
            return value;
        }

        /// <summary>A static value; with currentFromList a list-valued key gives its current choice.</summary>
        public string GetStaticValue(string key, bool currentFromList)
        {
            var value = GetStaticValue(key);
            if (currentFromList && key.Contains("[") && key.Contains("]"))
                return GetCurrentValueFromList(key, value);
            return value;
        }

        /// <summary>Lets the user pick the current choice of a list-valued static property.</summary>
        public void OnStaticListClicked(object sender, string key, string value)
        {
            if (key == null)
                return;
            var list = GetListFromKey(key);
            var current = GetCurrentValueFromList(key, value);
            var rows = list.Select(s => new List<string> { s }).ToList();
            var selected = list.Contains(current) ? new List<int> { list.IndexOf(current) } : null;
            var dlg = new ListSelectWindow(new List<string> { key.Substring(0, key.IndexOf('[')) }, rows, false, "Select value", 0,
                                           System.Windows.Forms.ColumnHeaderAutoResizeStyle.ColumnContent, null, selected);
            if (dlg.ShowDialog(GlobalSingleton.MF) != System.Windows.Forms.DialogResult.OK || dlg.selectedIndex < 0)
                return;
            AddStaticValue(key, list[dlg.selectedIndex]);
            Refresh(this);
        }

        /// <summary>Lets the user move the event to another event type of its collection.</summary>
        public void EventTypeChange()
        {
            var ec = getParent<EventCollection>();
            if (ec == null)
                return;
            var types = ec.getSelectables<EventType>(false).Where(t => !(t is EventCollection)).ToList();
            var rows = types.Select(t => new List<string> { TypePath(t, ec) }).ToList();
            var dlg = new ListSelectWindow(new List<string> { "Event type" }, rows, false, "Change event type");
            if (dlg.ShowDialog(GlobalSingleton.MF) != System.Windows.Forms.DialogResult.OK || dlg.selectedIndex < 0)
                return;
            var newType = types[dlg.selectedIndex];
            if (newType == m_Parent)
                return;
            m_Parent.RemoveChild(this, RemoveEvents.WithoutPIR);
            newType.AddChild(this);
            Refresh(this);
        }

        /// <summary>The names from below the collection down to the type ("Type/SubType").</summary>
        private static string TypePath(EventType t, EventCollection ec)
        {
            var names = new List<string>();
            for (ENMSelectable s = t; s != null && s != ec; s = s.m_Parent as ENMSelectable)
                names.Insert(0, s.EModel.Name);
            return string.Join("/", names);
        }
    }
}
