using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// A dockable read-only list of name/value lines, grouped in categories, that a Host fills in
    /// getInfo. The host is asked again every second, so the window follows live values.
    /// </summary>
    public class InfoWindow : EDockForm
    {
        /// <summary>An object that describes itself in lines of an InfoWindow.</summary>
        public interface Host
        {
            void getInfo(InfoWindowItems iw);

            string GetLabel();
        }

        /// <summary>One line: its category, name, value text and, for status lines, a colour.</summary>
        public class Item
        {
            public string category;
            public string name;
            public string value;
            public Color? color;
        }

        /// <summary>The lines a host adds, in order; each belongs to the last category added.</summary>
        public class InfoWindowItems
        {
            private readonly List<Item> items = new List<Item>();
            private string category = "";

            public IEnumerable<Item> GetItems() => items;

            public void addCategory(string name)
            {
                category = name;
            }

            public void addString(string name, string value)
            {
                items.Add(new Item { category = category, name = name, value = value ?? "" });
            }

            /// <summary>value * scale with decimals decimals (-1: as many as needed), then the unit.</summary>
            public void addDouble(string name, double value, double scale = 1, string unit = "", int decimals = -1, string tooltip = null)
            {
                double v = value * scale;
                string s = decimals >= 0 ? v.ToString("F" + decimals, CultureInfo.InvariantCulture) : v.ToString("R", CultureInfo.InvariantCulture);
                addString(name, string.IsNullOrEmpty(unit) ? s : s + " " + unit);
            }

            /// <summary>The box's extent as three rows: name E, N and Z, each "min .. max" with decimals decimals.</summary>
            public void addBoundingBox(Alvetro.Common.MGeometry.EBoundingBox box, int decimals, string name)
            {
                string f = "F" + decimals;
                addString(name + " E", box.xmin.ToString(f, CultureInfo.InvariantCulture) + " .. " + box.xmax.ToString(f, CultureInfo.InvariantCulture));
                addString(name + " N", box.ymin.ToString(f, CultureInfo.InvariantCulture) + " .. " + box.ymax.ToString(f, CultureInfo.InvariantCulture));
                addString(name + " Z", box.zmin.ToString(f, CultureInfo.InvariantCulture) + " .. " + box.zmax.ToString(f, CultureInfo.InvariantCulture));
            }

            public void addInt(string name, long value, double scale = 1, string unit = "", int decimals = 0)
            {
                if (scale == 1 && decimals == 0)
                    addString(name, string.IsNullOrEmpty(unit) ? value.ToString(CultureInfo.InvariantCulture) : value.ToString(CultureInfo.InvariantCulture) + " " + unit);
                else
                    addDouble(name, value, scale, unit, decimals);
            }

            public void addBool(string name, bool value)
            {
                addString(name, value ? "Yes" : "No");
            }

            public void addColor(string name, Color value)
            {
                items.Add(new Item { category = category, name = name, value = "", color = value });
            }

            /// <summary>A status line: its text shown in the given colour.</summary>
            public void addStatus(string name, string status, Color color)
            {
                items.Add(new Item { category = category, name = name, value = status ?? "", color = color });
            }
        }

        private readonly Host host;
        private readonly ListView list;
        private readonly Timer timer;

        public InfoWindow(Host host)
        {
            this.host = host;
            Text = TabText = "Info - " + host.GetLabel();
            Name = "InfoWindow";
            ClientSize = new Size(300, 300);
            list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            list.Columns.Add("Name", 140);
            list.Columns.Add("Value", 140);
            Controls.Add(list);
            timer = new Timer { Interval = 1000 };
            timer.Tick += (s, e) => UpdateInfo();
            UpdateInfo();
            timer.Start();
        }

        /// <summary>Asks the host again and shows its lines (the list is rebuilt only when they changed).</summary>
        private void UpdateInfo()
        {
            var items = new InfoWindowItems();
            host.getInfo(items);
            var now = items.GetItems().ToList();
            var shown = list.Items.Cast<ListViewItem>().Select(x => (Item)x.Tag).ToList();
            if (now.Count == shown.Count && now.Zip(shown, (a, b) => a.category == b.category && a.name == b.name && a.value == b.value && a.color == b.color).All(x => x))
                return;
            list.BeginUpdate();
            list.Items.Clear();
            list.Groups.Clear();
            var groups = new Dictionary<string, ListViewGroup>();
            foreach (Item it in now)
            {
                ListViewGroup g;
                if (!groups.TryGetValue(it.category, out g))
                {
                    g = new ListViewGroup(it.category);
                    groups[it.category] = g;
                    list.Groups.Add(g);
                }
                var li = new ListViewItem(new[] { it.name, it.value }, g) { Tag = it, UseItemStyleForSubItems = false };
                if (it.color.HasValue)
                {
                    if (it.value == "")
                        li.SubItems[1].BackColor = it.color.Value;
                    else
                        li.SubItems[1].ForeColor = it.color.Value;
                }
                list.Items.Add(li);
            }
            list.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
