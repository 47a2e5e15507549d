using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SelroNor
{
    public partial class dynamicGridContent
    {
        public dynamicEntry add<T>(string name, T value) => Add(new dynamicEntry(name, category, "", value));

        /// <summary>Adds a row made elsewhere, under the current category.</summary>
        /// <summary>Adds a row built by the caller; one without a category joins the current one.</summary>
        public dynamicEntry add(dynamicEntry entry)
        {
            if (string.IsNullOrEmpty(entry.Category))
                entry.setCategory(category);
            return Add(entry);
        }

        public dynamicEntry addBool(string name, object target, string property, string description) => Member(name, target, property, description);

        public dynamicEntry addString(string name, object target, string property, string description = "") => Member(name, target, property, description);

        public dynamicEntry addStringReadOnly(string name, string value, string description = "") => Add(new dynamicEntry(name, category, description, value ?? ""));

        public dynamicEntry addDouble(string name, object target, string property, string unit = "") => Member(name + Unit(unit), target, property, "");

        public dynamicEntry addDouble(string name, object target, string property, string unit, double scale, string description) => Member(name + Unit(unit), target, property, description, scale);

        public dynamicEntry addDouble(string name, object target, string property, string unit, double scale, int decimals, string description) => Member(name + Unit(unit), target, property, description, scale, decimals);

        /// <summary>A whole number member of target; step is the spin step of the cell (typed values are taken as they are).</summary>
        public dynamicEntry addInt(string name, object target, string property, string unit, double step, string description) => Member(name + Unit(unit), target, property, description);

        /// <summary>A number shown with the given decimals.</summary>
        public dynamicEntry addDouble(string name, string property, string unit, double step, int decimals, string description = "") => Member(name + Unit(unit), currentClientObject, property, description, 1, decimals);

        /// <summary>A fixed number, value * scale.</summary>
        public dynamicEntry addDoubleReadOnly(string name, double value, string unit = "", double scale = 1, string description = "") => Add(new dynamicEntry(name + Unit(unit), category, description, value * scale));

        public dynamicEntry addDoubleWithXYUnitReadOnly(string name, double value, double scale = 1, string description = "") => addDoubleReadOnly(name, value, AutoControl.XYUnit, scale * AutoControl.XYScale, description);

        /// <summary>A vertical distance of target's member: member * scale is metres, shown with decimals.</summary>
        public dynamicEntry addDoubleWithZUnit(string name, object target, string property, double scale, int decimals, string description = "") => Member(name + Unit(AutoControl.ZUnit), target, property, description, scale * AutoControl.ZScale, decimals);

        /// <summary>An angle in degrees.</summary>
        public dynamicEntry addDoubleWithDirectionUnit(string name, string property, double scale = 1, string description = "") => Member(name + Unit(DirectionUnit), currentClientObject, property, description, scale);

        public dynamicEntry addDoubleWithDirectionUnit(string name, string property, string description) => addDoubleWithDirectionUnit(name, property, 1, description);

        /// <summary>A number of currentClientObject kept within min..max.</summary>
        public dynamicEntry addSlider(string name, string property, string unit, double step, double min, double max, string description = "", bool logarithmic = false) =>
            addSlider(name, currentClientObject, property, unit, step, min, max, description, logarithmic);

        /// <summary>An enum member offered only the values in only (all of the enum's when null) that are not in except.</summary>
        public dynamicEntry addEnum(string name, string property, string description, IEnumerable<object> only, IEnumerable<object> except = null)
        {
            dynamicEntry e = Member(name, currentClientObject, property, description);
            e.choiceObjects = (only ?? Enum.GetValues(e.MemberType).Cast<object>()).Where(v => except == null || !except.Contains(v)).ToList();
            e.choices = e.choiceObjects.Select(o => o.ToString()).ToList();
            return e;
        }

        /// <summary>A member chosen from a list of texts (a string member takes the text, a number the index).</summary>
        public dynamicEntry addList(string name, string property, IEnumerable<string> listitems, string description = "") => addList(name, currentClientObject, property, listitems, description);

        /// <summary>A dropdown of objects (shown by ToString); the member holds the object chosen.</summary>
        public dynamicEntry addList<T>(string name, string property, IEnumerable<T> listitems, string description = "")
        {
            dynamicEntry e = Member(name, currentClientObject, property, description);
            e.choiceObjects = listitems.Cast<object>().ToList();
            e.choices = e.choiceObjects.Select(o => o?.ToString() ?? "").ToList();
            return e;
        }

        public dynamicEntry addList(string name, object target, string property, IEnumerable<string> listitems, string description = "")
        {
            dynamicEntry e = Add(new refStringListProperty(name, category, description, target, property));
            e.choices = listitems.ToList();
            return e;
        }

        /// <summary>A row showing text() with a button that runs onClick.</summary>
        public dynamicEntry addTextButton(string name, Func<string> text, Action onClick, string description = "")
        {
            dynamicEntry e = Add(new dynamicEntry(name, category, description, (object)null));
            e.textFunc = text;
            e.onButton = onClick;
            e.setReadOnly(false);
            return e;
        }

        /// <summary>A file path member with a browse button; filter as for an OpenFileDialog.</summary>
        public dynamicEntry addFile(string name, string property, string extension, string filter, string description = "")
        {
            dynamicEntry e = Member(name, currentClientObject, property, description);
            e.fileFilter = string.IsNullOrEmpty(filter) ? "*." + extension + "|*." + extension : filter;
            return e;
        }

        /// <summary>A slider over a horizontal distance in metres, kept within min..max, shown in the project's XY unit.</summary>
        public dynamicEntry addSliderWithXYUnit(string name, string property, double min, double max, string description = "", bool logarithmic = false) =>
            addSliderWithXYUnit(name, currentClientObject, property, min, max, description, logarithmic);

        public dynamicEntry addSliderWithXYUnit(string name, object target, string property, double min, double max, string description = "", bool logarithmic = false) =>
            Slider(name + Unit(AutoControl.XYUnit), target, property, AutoControl.XYScale, min, max, description);

        /// <summary>A kilometre post (KP) value, shown as held.</summary>
        public dynamicEntry addDoubleWithKPUnit(string name, string property, string description = "") => Add(new KpProperty(name + Unit(KPUnit), category, description, currentClientObject, property));

        /// <summary>A whole vertical distance: member * scale is metres.</summary>
        public dynamicEntry addIntWithZUnit(string name, string property, double scale = 1, string description = "") => Member(name + Unit(AutoControl.ZUnit), currentClientObject, property, description, scale * AutoControl.ZScale);

        public dynamicEntry addDoubleWithZUnitReadOnly(string name, double value, double scale = 1, string description = "") => addDoubleReadOnly(name, value, AutoControl.ZUnit, scale * AutoControl.ZScale, description);

        /// <summary>A speed in metres per second.</summary>
        public dynamicEntry addDoubleWithSpeedUnit(string name, string property, string description = "") => Member(name + Unit(SpeedUnit), currentClientObject, property, description);

        public dynamicEntry addDoubleWithSpeedUnit(string name, object target, string property, string description = "") => Member(name + Unit(SpeedUnit), target, property, description);

        /// <summary>A time held as text by the member; format is the form the text takes.</summary>
        public dynamicEntry addDateTime(string name, string property, string format = "yyyy-MM-dd HH:mm:ss", string description = "") =>
            Member(name, currentClientObject, property, string.IsNullOrEmpty(description) ? format : description + " (" + format + ")");

        /// <summary>A travel time in seconds, shown with decimals.</summary>
        public dynamicEntry addDoubleWithTravelTimeUnit(string name, string property, int decimals = -1, string description = "") =>
            Member(name + Unit(AutoControl.TravelTimeUnit), currentClientObject, property, description, 1, decimals);

        /// <summary>A folder path member with a browse button.</summary>
        public dynamicEntry addDirectory(string name, string property, string description = "")
        {
            dynamicEntry e = Member(name, currentClientObject, property, description);
            e.folder = true;
            return e;
        }

        internal const string KPUnit = "KP";
        internal const string SpeedUnit = "m/s";

        /// <summary>The rows added so far, in order.</summary>
        public List<dynamicEntry> Lst => entries;

        internal const string DirectionUnit = "deg";
    }

    public partial class dynamicEntry
    {
        /// <summary>A row with no member of its own (a derived row supplies val); category null for none, name null
        /// for one named later (a grouped row, "?" until then: a descriptor needs a name).</summary>
        public dynamicEntry(string name, string category, string description) : this(name ?? "?", category ?? "", description, (object)null)
        {
            readOnly = false;
        }

        public delegate bool onPreChangedDel(object target, object newValue);

        /// <summary>Asked before an edit is written (with the row's object and the new value); false keeps the old value.</summary>
        public onPreChangedDel onPreChanged;

        private string descriptionText;

        public override string Description => descriptionText ?? base.Description;

        /// <summary>The help text shown under the grid for this row.</summary>
        public dynamicEntry setDescription(string text)
        {
            descriptionText = text;
            return this;
        }

        /// <summary>False hides the row from the grid.</summary>
        public bool isVisible = true;

        public CategoryAttribute categoryAttr => (CategoryAttribute)Attributes[typeof(CategoryAttribute)];

        internal List<string> choices;
        internal List<object> choiceObjects;
        internal Func<string> textFunc;
        internal Action onButton;
        internal string fileFilter;
        internal bool folder;

        internal static bool HasMember(object target, string member)
        {
            FieldInfo f;
            PropertyInfo p;
            Find(target, member, out f, out p);
            return f != null || p != null;
        }

        private static void Find(object target, string member, out FieldInfo field, out PropertyInfo prop)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            field = null;
            prop = null;
            for (Type t = target.GetType(); t != null && field == null && prop == null; t = t.BaseType)
            {
                field = t.GetField(member, all | BindingFlags.DeclaredOnly);
                prop = field == null ? t.GetProperty(member, all | BindingFlags.DeclaredOnly) : null;
            }
        }

        /// <summary>The converter the grid uses for this row when set (for example to expand a child grid).</summary>
        public TypeConverter TypeConverter;

        public override TypeConverter Converter => TypeConverter ?? (choices != null ? new ChoiceConverter(this) : base.Converter);

        public override object GetEditor(Type editorBaseType)
        {
            if (editorBaseType == typeof(UITypeEditor) && (onButton != null || fileFilter != null || folder))
                return new ButtonEditor(this);
            return base.GetEditor(editorBaseType);
        }

        /// <summary>Shows the list's texts; a number member holds the index of the text chosen.</summary>
        private class ChoiceConverter : TypeConverter
        {
            private readonly dynamicEntry e;

            public ChoiceConverter(dynamicEntry e) { this.e = e; }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) => new StandardValuesCollection(e.choices.Select(Value).ToList());

            private object Value(string text) => e.choiceObjects != null ? e.choiceObjects[e.choices.IndexOf(text)]
                : e.MemberType == typeof(string) ? (object)text : Convert.ChangeType(e.choices.IndexOf(text), e.MemberType);

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                int i = e.choices.IndexOf((string)value);
                if (i < 0)
                    throw new ArgumentException("'" + value + "' is not one of the choices");
                return Value((string)value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string) && value != null && e.choiceObjects != null)
                {
                    int k = e.choiceObjects.IndexOf(value);
                    return k >= 0 ? e.choices[k] : value.ToString();
                }
                if (destinationType == typeof(string) && value != null && e.MemberType != typeof(string))
                {
                    int i = Convert.ToInt32(value);
                    return i >= 0 && i < e.choices.Count ? e.choices[i] : "";
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        /// <summary>The "..." button of a text-button row (runs its action) or a file row (picks a file).</summary>
        private class ButtonEditor : UITypeEditor
        {
            private readonly dynamicEntry e;

            public ButtonEditor(dynamicEntry e) { this.e = e; }

            public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

            public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
                if (e.onButton != null)
                {
                    e.onButton();
                    return e.GetValue(null);
                }
                if (e.folder)
                    using (var f = new FolderBrowserDialog { SelectedPath = value as string ?? "" })
                        return f.ShowDialog() == DialogResult.OK ? f.SelectedPath : value;
                using (var d = new OpenFileDialog { Filter = e.fileFilter, FileName = value as string ?? "" })
                    return d.ShowDialog() == DialogResult.OK ? d.FileName : value;
            }
        }
    }
}
