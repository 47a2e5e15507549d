using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroNor
{
    /// <summary>More forms of the rows that 019's grids call: members of another object, values handed back through a callback.</summary>
    public partial class dynamicGridContent
    {
        public dynamicEntry addColor(string name, object target, string property, string description) => Member(name, target, property, description);

        /// <summary>An enum member of target.</summary>
        public dynamicEntry addEnum(string name, string property, string description, object target) => Member(name, target, property, description);

        /// <summary>A dropdown of objects (shown by ToString); target's member holds the object chosen.</summary>
        public dynamicEntry addList<T>(string name, object target, string property, IEnumerable<T> listitems, string description = "")
        {
            dynamicEntry e = Member(name, target, property, description);
            e.choiceObjects = listitems.Cast<object>().ToList();
            e.choices = e.choiceObjects.Select(o => o?.ToString() ?? "").ToList();
            return e;
        }

        /// <summary>A dropdown of objects of currentClientObject's member, from a list of any kind.</summary>
        public dynamicEntry addList(string name, string property, System.Collections.IEnumerable listitems, string description = "") => addList(name, property, listitems.Cast<object>(), description);

        /// <summary>A dropdown of objects whose choice is held by wr's Target; nullAsChoice offers "none" (null) too.</summary>
        public dynamicEntry addList<T>(string name, WeakReference wr, IEnumerable<T> listitems, string description, bool nullAsChoice = false)
        {
            dynamicEntry e = Add(new dynamicEntry(name, category, description, wr.Target));
            e.choiceObjects = (nullAsChoice ? new object[] { null } : new object[0]).Concat(listitems.Cast<object>()).ToList();
            e.choices = e.choiceObjects.Select(o => o?.ToString() ?? "").ToList();
            e.setReadOnly(false);
            e.onChanged = () => wr.Target = e.val;
            return e;
        }

        /// <summary>A vertical distance member of target, shown as value * scale.</summary>
        public dynamicEntry addDoubleWithZUnit(string name, object target, string property, double scale) => Member(name + Unit(AutoControl.ZUnit), target, property, "", scale * AutoControl.ZScale);

        /// <summary>An editable text; an edit hands the new text and tag to onChanged.</summary>
        public dynamicEntry add(string name, string value, Action<string, object> onChanged, object tag)
        {
            dynamicEntry e = Add(new dynamicEntry(name, category, "", value));
            e.setReadOnly(false);
            e.onChanged = () => onChanged(Convert.ToString(e.val), tag);
            return e;
        }

        /// <summary>A whole-number member chosen as an index into items; -1 is shown as nullText.</summary>
        public dynamicEntry addIndex(string name, string property, IEnumerable<string> items, string nullText, string description = "")
        {
            dynamicEntry e = Member(name, currentClientObject, property, description);
            List<string> texts = items.ToList();
            e.choiceObjects = Enumerable.Range(-1, texts.Count + 1).Cast<object>().ToList();
            e.choices = new[] { nullText }.Concat(texts).ToList();
            return e;
        }
    }
}
