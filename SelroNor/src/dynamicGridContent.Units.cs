namespace SelroNor
{
    /// <summary>The unit rows in the further forms callers use (a target object, decimals, a read-only value).</summary>
    public partial class dynamicGridContent
    {
        public dynamicEntry addDoubleWithXYUnit(string name, object target, string property, double scale, string description) => Member(name + Unit(AutoControl.XYUnit), target, property, description, scale * AutoControl.XYScale);

        public dynamicEntry addDoubleWithXYUnit(string name, object target, string property, double scale, int decimals, string description) => Member(name + Unit(AutoControl.XYUnit), target, property, description, scale * AutoControl.XYScale, decimals);

        public dynamicEntry addDoubleWithXYUnit(string name, string property, double scale, int decimals, string description) => Member(name + Unit(AutoControl.XYUnit), currentClientObject, property, description, scale * AutoControl.XYScale, decimals);

        public dynamicEntry addDoubleWithAreaUnit(string name, object target, string property, double scale, int decimals, string description) => Member(name + Unit(AutoControl.AreaUnit), target, property, description, scale, decimals);

        /// <summary>A read-only area in square metres.</summary>
        public dynamicEntry addDoubleWithAreaUnit(string name, double value_m2, string description) => addDoubleReadOnly(name, value_m2, AutoControl.AreaUnit, 1, description);

        public dynamicEntry addDoubleWithDirectionUnit(string name, object target, string property, double scale, int decimals, string description) => Member(name + Unit(DirectionUnit), target, property, description, scale, decimals);
    }
}

namespace SelroNor
{
    public partial class dynamicGridContent
    {
        /// <summary>A TimeSpan member of the current object.</summary>
        public dynamicEntry addTimeSpan(string name, string property, string description = "") => Member(name, currentClientObject, property, description);

        /// <summary>The text the grid shows for the whole content when it is folded up (its ToString); null: the default.</summary>
        public string OverrideToString;

        public override string ToString() => OverrideToString ?? base.ToString();
    }

    public partial class dynamicEntry
    {
        /// <summary>The type of the row's value (the member's type, or the fixed value's).</summary>
        public System.Type getValueType() => MemberType;
    }
}
