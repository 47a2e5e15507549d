/*
 * Builds PropertyGrid rows at run time and serves them through ICustomTypeDescriptor. A host's
 * GetDynamicGrid calls the add methods. Each call creates a dynamicEntry bound by name to a field
 * or property of currentClientObject (or of an explicit target), filed under the category last set
 * by addCategory. Add gives every entry a key p0, p1, ... that becomes its Name. GetProperties
 * hands the visible entries to the grid, and the grid reads and writes through each entry's val,
 * which scales numbers, clamps to min/max and runs onChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace SelroNor
{
    /// <summary>
    /// The rows a PropertyGrid shows for an object: each add call binds a row to a field or
    /// property (public or not) of currentClientObject, or of the object passed, by name. Set as a
    /// PropertyGrid's SelectedObject, edits are written straight into those members.
    /// </summary>
    public partial class dynamicGridContent : ICustomTypeDescriptor
    {
        /// <summary>An object that lists its own rows.</summary>
        public interface IPropertyHost
        {
            /// <summary>
            /// Called with currentClientObject already set to the host, so the host's add calls
            /// bind to its own members.
            /// </summary>
            void GetDynamicGrid(dynamicGridContent dgc);
        }

        /// <summary>The object later add calls bind to.</summary>
        public object currentClientObject;

        /// <summary>
        /// Starts empty and stays in force for every later row until addCategory changes it.
        /// </summary>
        private string category = "";
        /// <summary>
        /// Rows in the order they were added; this order also decides their keys.
        /// </summary>
        private readonly List<dynamicEntry> entries = new List<dynamicEntry>();

        public dynamicGridContent()
        {
        }

        public dynamicGridContent(IPropertyHost host)
        {
            // Must be set before GetDynamicGrid runs, or the host's rows would bind to nothing.
            currentClientObject = host;
            host.GetDynamicGrid(this);
        }

        /// <summary>Rows added from now on go under this category.</summary>
        public void addCategory(string name)
        {
            category = name;
        }

        /// <summary>Adds the rows of another host, bound to that host, under the current category.</summary>
        public void addClass(object o)
        {
            var host = o as IPropertyHost;
            // An object that is not a host adds no rows and raises no error.
            if (host == null)
                return;
            // The saved object is put back afterwards, so rows added after addClass bind to the
            // outer object again. Nested addClass calls each restore their own saved object.
            object keep = currentClientObject;
            currentClientObject = o;
            host.GetDynamicGrid(this);
            currentClientObject = keep;
        }

        /// <summary>
        /// A row for the member of currentClientObject named value when there is one, else a row
        /// that shows value as a fixed text.
        /// </summary>
        public dynamicEntry add(string name, string value)
        {
            // value is tried first as a member name. add("Title", "Caption") binds to a member
            // Caption if there is one; otherwise the row shows the text "Caption", read-only. A
            // bound row made this way gets no description.
            if (currentClientObject != null && dynamicEntry.HasMember(currentClientObject, value))
                return Member(name, currentClientObject, value, "");
            return Add(new dynamicEntry(name, category, "", value));
        }

        /// <summary>
        /// The typed add methods differ only in their parameters: each binds by name through
        /// Member, and the row's type comes from the member itself.
        /// </summary>
        public dynamicEntry addBool(string name, string property, string description = "") => Member(name, currentClientObject, property, description);

        public dynamicEntry addBool(string name, object target, string property) => Member(name, target, property, "");

        public dynamicEntry addColor(string name, string property, string description = "") => Member(name, currentClientObject, property, description);

        public dynamicEntry addColor(string name, object target, string property) => Member(name, target, property, "");

        public dynamicEntry addEnum(string name, string property, string description = "") => Member(name, currentClientObject, property, description);

        public dynamicEntry addString(string name, string property, string description = "") => Member(name, currentClientObject, property, description);

        /// <summary>
        /// The unit goes into the row's displayed name through Unit.
        /// </summary>
        public dynamicEntry addDouble(string name, string property, string unit = "", double step = 1, string description = "") => Member(name + Unit(unit), currentClientObject, property, description);

        /// <summary>A number shown as member * scale with the given decimals.</summary>
        public dynamicEntry addDouble(string name, object target, string property, string unit, double scale, int decimals) => Member(name + Unit(unit), target, property, "", scale, decimals);

        public dynamicEntry addFloat(string name, string property, string unit = "", double step = 1, string description = "") => Member(name + Unit(unit), currentClientObject, property, description);

        public dynamicEntry addInt(string name, string property, string unit = "", double step = 1, string description = "") => Member(name + Unit(unit), currentClientObject, property, description);

        public dynamicEntry addIntReadOnly(string name, int value, string unit = "", double step = 1, string description = "")
        {
            // The int is copied now, so later changes to its source do not show in the row.
            return Add(new dynamicEntry(name + Unit(unit), category, description, value));
        }

        /// <summary>A horizontal distance: member * scale is metres (0.01 for a member in cm), shown in the project's XY unit.</summary>
        public dynamicEntry addDoubleWithXYUnit(string name, string property, double scale = 1, string description = "") => Member(name + Unit(AutoControl.XYUnit), currentClientObject, property, description, scale * AutoControl.XYScale);

        /// <summary>
        /// The factors multiply. An int member in cm with scale 0.01 and XYScale 1 shows 150 as
        /// 1.5, and an edit of 2.37 is written back as 237.
        /// </summary>
        public dynamicEntry addIntWithXYUnit(string name, string property, double scale, string description = "") => Member(name + Unit(AutoControl.XYUnit), currentClientObject, property, description, scale * AutoControl.XYScale);

        /// <summary>A vertical distance: member * scale is metres.</summary>
        public dynamicEntry addDoubleWithZUnit(string name, string property, double scale = 1, string description = "") => Member(name + Unit(AutoControl.ZUnit), currentClientObject, property, description, scale * AutoControl.ZScale);

        /// <summary>A number kept within min..max.</summary>
        public dynamicEntry addSlider(string name, object target, string property, string unit, double step, double min, double max, string description = "", bool logarithmic = false) =>
            Slider(name + Unit(unit), target, property, 1, min, max, description);

        internal dynamicEntry Slider(string name, object target, string property, double scale, double min, double max, string description)
        {
            // min and max are applied in the val setter after dividing by scale, so they are in
            // member units. Editing 12 on a row with max 10 writes 10.
            dynamicEntry e = Member(name, target, property, description, scale);
            e.min = min;
            e.max = max;
            return e;
        }

        /// <summary>
        /// "m" gives " [m]"; null or empty gives no suffix.
        /// </summary>
        internal static string Unit(string unit) => string.IsNullOrEmpty(unit) ? "" : " [" + unit + "]";

        internal dynamicEntry Member(string name, object target, string property, string description, double scale = 1, int decimals = -1)
        {
            return Add(new RefProperty(name, category, description, target, property, scale, decimals));
        }

        internal dynamicEntry Add(dynamicEntry e)
        {
            e.owner = this;
            // Keys only grow with the list, so they are unique within one content. Using them as
            // Name keeps two rows with the same display name apart in the grid.
            e.key = "p" + entries.Count;
            entries.Add(e);
            return e;
        }

        /// <summary>
        /// Rebuilt on every call, so it reflects each entry's current isVisible.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() => new PropertyDescriptorCollection(entries.Where(e => e.isVisible).ToArray());

        /// <summary>
        /// The attribute filter is ignored; the grid always gets every visible row.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) => GetProperties();

        /// <summary>
        /// The grid then passes this object as the component to GetValue and SetValue. Those ignore
        /// it and use each entry's own target.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) => this;

        public AttributeCollection GetAttributes() => TypeDescriptor.GetAttributes(this, true);

        public string GetClassName() => TypeDescriptor.GetClassName(this, true);

        public string GetComponentName() => TypeDescriptor.GetComponentName(this, true);

        public TypeConverter GetConverter() => TypeDescriptor.GetConverter(this, true);

        public EventDescriptor GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

        /// <summary>
        /// No row is marked as the default property.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty() => null;

        public object GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);

        public EventDescriptorCollection GetEvents() => TypeDescriptor.GetEvents(this, true);

        public EventDescriptorCollection GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);
    }

    /// <summary>
    /// One row of a dynamicGridContent: a field or property of an object, or a fixed value. A
    /// numeric member is shown as member * scale and written back divided by scale.
    /// </summary>
    public partial class dynamicEntry : PropertyDescriptor
    {
        /// <summary>
        /// Set by Add; until then Name falls back to the display name.
        /// </summary>
        internal string key;
        private readonly string name;
        private readonly object target;
        private readonly FieldInfo fieldInfo;
        private readonly PropertyInfo propInfo;
        /// <summary>
        /// The value of a row with no member. For such rows the setter also stores edits here.
        /// </summary>
        private object fixedValue;
        private readonly double scale = 1;
        /// <summary>
        /// -1 means no rounding.
        /// </summary>
        private readonly int decimals = -1;
        private bool readOnly;
        /// <summary>
        /// Both limits stay infinite, meaning no clamping, unless Slider sets them.
        /// </summary>
        internal double min = double.NegativeInfinity, max = double.PositiveInfinity;

        public delegate void onChangedDel();

        /// <summary>Run after an edit has been written into the member.</summary>
        public onChangedDel onChanged;

        internal dynamicEntry(string name, string category, string description, object value)
            : base(name, Attrs(category, description))
        {
            this.name = name;
            fixedValue = value;
            // A fixed row stays read-only unless setReadOnly(false) is called.
            readOnly = true;
        }

        internal dynamicEntry(string name, string category, string description, object target, string member, double scale, int decimals)
            : base(name, Attrs(category, description))
        {
            this.name = name;
            this.target = target;
            this.scale = scale;
            this.decimals = decimals;
            // Find fills fieldInfo or propInfo for the member on target. If neither is found, the
            // exception stops the row from being made.
            Find(target, member, out fieldInfo, out propInfo);
            if (fieldInfo == null && propInfo == null)
                throw new ArgumentException("No fieldInfo or property '" + member + "' in " + target.GetType().Name);
            // A property without a setter is read-only; a field is writable unless setReadOnly
            // says otherwise.
            readOnly = propInfo != null && !propInfo.CanWrite;
        }

        private static Attribute[] Attrs(string category, string description) =>
            new Attribute[] { new CategoryAttribute(category), new DescriptionAttribute(description ?? "") };

        /// <summary>
        /// Returns this so it can be chained after an add call.
        /// </summary>
        public dynamicEntry setReadOnly(bool readOnly = true)
        {
            this.readOnly = readOnly;
            return this;
        }

        /// <summary>
        /// Lookup order is field, then property, then the fixed value's type. A null fixed value
        /// counts as string.
        /// </summary>
        internal Type MemberType => fieldInfo?.FieldType ?? propInfo?.PropertyType ?? fixedValue?.GetType() ?? typeof(string);

        /// <summary>
        /// Setting decimals alone also makes a row scaled, which turns it into a double row.
        /// </summary>
        private bool Scaled => scale != 1 || decimals >= 0;

        public override string Name => key ?? name;

        public override string DisplayName => name;

        public override Type ComponentType => typeof(dynamicGridContent);

        public override bool IsReadOnly => readOnly;

        /// <summary>
        /// A scaled row is edited as a double whatever its member type, so an int member with scale
        /// 0.01 shows as 1.5.
        /// </summary>
        public override Type PropertyType => Scaled ? typeof(double) : MemberType;

        public override bool CanResetValue(object component) => false;

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component) => false;

        /// <summary>
        /// The component argument is ignored; the value always comes from this entry's own target.
        /// </summary>
        public override object GetValue(object component) => val;

        public override void SetValue(object component, object value)
        {
            val = value;
            OnValueChanged(component, EventArgs.Empty);
            // The change is announced both through the descriptor's listeners and to the owning
            // content.
            owner?.RaisePropertyChanged(this);
        }

        /// <summary>The row's value (member * scale for scaled rows); setting it writes the member and runs onChanged.</summary>
        public virtual object val
        {
            get
            {
                // Read order: textFunc wins, then overwrite, then the fixed value, then the
                // member.
                if (textFunc != null)
                    return textFunc();
                if (overwrite != null)
                    return overwrite;
                if (fieldInfo == null && propInfo == null)
                    return fixedValue;
                object v = fieldInfo != null ? fieldInfo.GetValue(target) : propInfo.GetValue(target, null);
                if (!Scaled)
                    return v;
                // For example, a member of 150 with scale 0.01 and decimals 1 reads as 1.5.
                double d = Convert.ToDouble(v) * scale;
                return decimals >= 0 ? Math.Round(d, decimals) : d;
            }
            set
            {
                // A row with textFunc ignores edits.
                if (textFunc != null)
                    return;
                object v = value;
                // Rows that are scaled or clamped go through the conversion; other rows hand the
                // edited value on as it is.
                if (Scaled || !double.IsInfinity(min) || !double.IsInfinity(max))
                {
                    // An edit of 2.37 with scale 0.01 becomes 237, and is clamped only then.
                    double d = Math.Max(min, Math.Min(max, Convert.ToDouble(value) / scale));
                    Type t = MemberType;
                    bool whole = t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte);
                    // Whole-number members are rounded first, so 236.6 is written to an int as
                    // 237. Any other type is converted by Convert.ChangeType.
                    v = Convert.ChangeType(whole ? Math.Round(d) : d, t);
                }
                // onPreChanged can veto the edit: returning false leaves the member unchanged and
                // skips onChanged.
                if (onPreChanged != null && !onPreChanged(target, v))
                    return;
                if (fieldInfo != null)
                    fieldInfo.SetValue(target, v);
                else if (propInfo != null)
                    propInfo.SetValue(target, v, null);
                else
                    fixedValue = v;
                // Once the write succeeds, overwrite is cleared so the getter shows the member
                // again.
                overwrite = null;
                onChanged?.Invoke();
            }
        }
    }
}
