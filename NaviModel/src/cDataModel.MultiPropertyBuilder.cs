/*
 * Builds aggregated property-grid rows that edit one property across many model objects at once.
 * MultiBoolProperty and MultiColorProperty read and write a named property by reflection on every
 * selectable of type T under a parent. When the toggled "MultiProperties" flag is on,
 * MultiPropertyBuilder asks each child for its grid entries, groups them by name, value type and
 * category into MultiProperty rows, and adds those under a "Kids" category; its static add builds
 * one row for a given member across a list of objects. A MultiProperty shows a single value when
 * its entries agree and writes any edit to all of them.
 */
using SelroNor;
using static SelroNor.dynamicGridContent;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    class MultiBoolProperty<T> : IPropertyHost where T : ENMSelectable
    {
        string text;
        ENMSelectable parent;
        System.Reflection.PropertyInfo pi;
        public MultiBoolProperty(string text, ENMSelectable parent, string nameofproperty)
        {
            this.text = text;
            this.parent = parent;
            // Looks up a public property of T by name; getState casts its value to bool, so it
            // must be a bool property.
            pi = typeof(T).GetProperty(nameofproperty);
        }

        /// <summary>
        /// The grid binds to this property by the name "cc".
        /// </summary>
        string cc
        {
            get
            {
                var s = getState();
                if (s == 1) return "All";
                if (s == 2) return "None";
                return "VARIES";
            }
            set
            {
                // "VARIES" is display only and writes nothing; "All" sets every selectable true
                // and any other choice, such as "None", sets false.
                if (value == "VARIES") return;
                var b = value == "All";
                foreach (var v in parent.getSelectables<T>())
                    pi.SetValue(v, b);
            }
        }
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addList(text, "cc", getContextList());
        }

        private List<string> getContextList()
        {
            var state = getState();
            List<string> rc = new List<string>();
            // "VARIES" is offered only while the values actually differ.
            if (state == 0)
            {
                rc.Add("VARIES");
            }
            rc.Add("All");
            rc.Add("None");
            return rc;
        }

        /// <summary>
        /// 0: varies
        /// 1: all
        /// 2: none
        /// </summary>
        /// <returns></returns>
        int getState()
        {
            int nTrue = 0;
            int nFalse = 0;

            var sms = parent.getSelectables<T>();
            foreach (var sm2 in sms)
            {
                if ((bool)pi.GetValue(sm2)) nTrue++;
                else nFalse++;
            }
            // With three selectables, two true and one false, neither count equals 3 and the state
            // is 0; with no selectables both counts equal 0 and the state is 1 ("All").
            if (nTrue == sms.Count) return 1;
            if (nFalse == sms.Count) return 2;
            return 0;
        }

    }


    class MultiColorProperty<T> : IPropertyHost where T : ENMSelectable
    {
        string text;
        ENMSelectable parent;
        System.Reflection.PropertyInfo pi;
        public MultiColorProperty(string text, ENMSelectable parent, string nameofproperty)
        {
            this.text = text;
            this.parent = parent;
            pi = typeof(T).GetProperty(nameofproperty);
        }

        Color cc
        {
            get
            {
                return getState();
            }
            set
            {
                // Writes the chosen color to every selectable of type T under the parent.
                foreach (var v in parent.getSelectables<T>())
                    pi.SetValue(v, value);
            }
        }
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addColor(text, "cc");
        }

        private Color getState()
        {
            var sms = parent.getSelectables<T>();
            var ss = new List<Color>();
            foreach (var pi in sms)
            {
                Color c = (Color)this.pi.GetValue(pi);
                if (!ss.Contains(c))
                    ss.Add(c);
            }
            // The first distinct color is the color of the first selectable, so a mixed selection
            // shows that one.
            return ss.First();
        }
    }
    /// <summary>
    /// displays the properties of all the objects in the grid aggregated into 1.
    /// Example: Hide/Show All..
    /// </summary>
    partial class MultiPropertyBuilder
    {
        /// <summary>
        /// Key of the on/off flag kept in Temp, read by isEnabled.
        /// </summary>
        static string key = "MultiProperties";

        ENMSelectable parent;
        List<MultiProperty> properties = new List<MultiProperty>();

        public MultiPropertyBuilder(ENMSelectable parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Flips the stored flag, logs the new state, and refreshes the selected item so its grid
        /// is rebuilt with or without the shared rows.
        /// </summary>
        public static void s_onMultiProperties(ENMSelectable.logWindowParams p)
        {
            var x = !Temp.getBool(key, false);
            Temp.setBool(key, x);
            GlobalSingleton.LogMessage("Multiproperties is " + (x ? "on" : ("off ")));
            GlobalSingleton.DataModel.GetSelectedItem()?.Refresh();
        }

        /// <summary>
        /// groups all properties including their names..
        /// Example. the same of all these objects will show the same editor
        /// </summary>
        /// <param name="dgc"></param>
        public void addProperties(dynamicGridContent dgc)
        {
            // Entries from all children are grouped first; the read-only state is computed only
            // after each group is complete.
            foreach (ENMSelectable c in parent.m_Children)
            {
                foreach (var v in getProperties(c))
                {
                    findEntry(v).Add(v);
                }
            }

            foreach (var x in this.properties)
            {
                x.init();
            }

            dgc.addCategory("Kids");
            foreach (var v in properties)
            {
                // Editing any shared row refreshes every child.
                dgc.add(v).onChanged = refreshkids;
            }
        }
        /// <summary>
        /// extract dynamicentry from children of an object
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private static List<dynamicEntry> getProperties(ENMSelectable c)
        {
            // Builds a throwaway grid for the object so its entries can be collected without
            // showing them.
            dynamicGridContent dgc = new dynamicGridContent();
            dgc.currentClientObject = c;
            c.GetDynamicGrid(dgc);
            return dgc.Lst;
        }

        private void refreshkids()
        {
            foreach (ENMSelectable v in parent.m_Children)
                v.Refresh();
        }

        private MultiProperty findEntry(dynamicEntry de)
        {
            string name = de.Name;
            string type = de.getValueType().ToString();
            string cat = de.categoryAttr.ToString();


            foreach (var x in properties)
            {
                // Entries match only when name, value type and category all agree, so same-named
                // fields of different types stay in separate rows.
                if (x.Name == name && x.type == type && x.cat == cat)
                {
                    return x;
                }
            }
            var de2 = new MultiProperty(name);
            // The editor comes from the first entry that creates the group.
            de2.editor = de.GetEditor(null);

            de2.Name = name;
            de2.type = type;
            de2.cat = cat;
            properties.Add(de2);
            return de2;
        }

        private static bool isEnabled()
        {
            return Temp.getBool(key, false);
        }

        internal static void addSharedProperties(dynamicGridContent dgc)
        {
            // Does nothing when the flag is off or the grid's client object is not an
            // ENMSelectable.
            if (!isEnabled()) return;
            ENMSelectable s = dgc.currentClientObject as ENMSelectable;
            if (s == null) return;
            var mb = new MultiPropertyBuilder(s);
            mb.addProperties(dgc);
        }

        public static void add(dynamicGridContent dgc, string membername, IEnumerable<ENMSelectable> v)
        {
            // Entries not found for an object come back null and are dropped by MultiProperty.Add;
            // the row takes its name from the first found entry, or "?" when none is found.
            if (v==null || !v.Any()) return;
            var mp = new MultiProperty(null);
            foreach (var x in v)
            {
                var lst = getProperties(x);
                var de = find(membername, lst);
                mp.Add(de);
            }
            mp.Name = mp.getBestName();
            dgc.add(mp);
        }

        private static dynamicEntry find(string membername, List<dynamicEntry> gg)
        {
            foreach (var q in gg)
            {
                // Matches RefProperty entries by their variable name and KpProperty entries by
                // their member name; the first match wins.
                if (q is RefProperty rp)
                {
                    if (rp.VariableInfo.Name == membername)
                        return q;
                }
                if (q is KpProperty kp)
                {
                    if (kp.membername == membername)
                        return q;
                }
            }
            return null;
    }

        /// <summary>
        /// NOTE: does not merge only exposed dynamicentries
        /// </summary>
        partial class MultiProperty : dynamicEntry
        {
            public string cat;
            public string type;
            public object editor;
            public List<dynamicEntry> v = new List<dynamicEntry>();

            public MultiProperty(string name) : base(name, null, "")
            {
            }

            // The group's name, set once its entries are known (the grid's rows keep theirs).
            private string groupName;
            /// <summary>
            /// Hides the base Name so a group name set later takes over, while the base name passed
            /// to the constructor stays as the fallback.
            /// </summary>
            public new string Name { get => groupName ?? base.Name; set => groupName = value; }
            public override string DisplayName => Name;

            /// <summary>
            /// A stored editor wins; otherwise a list editor is built only when every entry has
            /// exactly the refStringListProperty type, subclasses not counting.
            /// </summary>
            public override object GetEditor(Type editorBaseType)
            {
                if (this.editor != null) return editor;

                if (allAre(typeof(refStringListProperty)))
                {
                    return tryGeEditor_refStringListProperty();
                }
                return null;
            }

            public string getBestName()
            {
                if (v.Count > 0)
                    return v[0].Name;
                return "?";
            }

            /// <summary>
            /// no differences EXIST: return the value
            /// Differences EXIST: returns
            /// color = transparent
            /// string = "** DIFFERS **"
            /// other type: the first value
            /// no value: "NA"
            /// </summary>
            public override object val
            {
                get 
                {
                    object b = null;
                    // Each value is compared with the first: for "a", "a", "b" a string row
                    // returns "** DIFFERS **", a color row returns Transparent, and other types
                    // keep the first value.
                    for (int i = 0; i < v.Count; i++)
                    {
                        object c = v[i].val;
                        if (i == 0)
                            b = c;
                        else if (!object.Equals(b, c))
                        {
                            if (b is System.Drawing.Color)
                                return Color.Transparent;
                            if (b is string)
                                return "** DIFFERS **";
                        }
                    }
                    return b ?? "NA";
                }
                set
                {
                    // An edit is written to every grouped entry before onChanged fires.
                    foreach (var q in v)
                        q.val = value;
                    onChanged?.Invoke();
                }
            }

            internal void init()
            {
                // The row is read-only only when every entry is; an empty group counts as
                // read-only.
                bool isro = true;
                foreach (var x in v)
                    isro &= x.IsReadOnly;
                setReadOnly(isro);
            }

            private void merge(IReadOnlyList<string> list, List<string> c)
            {
                // Keeps in c only the items also in list, stepping i back after each removal so
                // the shifted item is checked.
                for (int i = 0; i < c.Count; i++)
                {
                    if (!list.Contains(c[i]))
                    {
                        c.RemoveAt(i--);
                    }
                }
            }

            /// <summary>
            /// true if all children are of this type
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            private bool allAre(Type type)
            {
                foreach (var x in v)
                {
                    if (x.GetType() != type) return false;
                }
                return true;
            }

            internal void Add(dynamicEntry de)
            {
                // Null entries are skipped, so the group holds only entries that were found.
                if (de == null) return;
                v.Add(de);
            }
        }
    }
}
