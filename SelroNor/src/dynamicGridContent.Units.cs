namespace SelroNor
{
    /// <summary>The unit rows in the further forms callers use (a target object, decimals, a read-only value).</summary>
    public partial class dynamicGridContent
    {
        public dynamicEntry addDoubleWithXYUnit(string name, object target, string property, double scale, string description) => Member(name + Unit(AutoControl.XYUnit), target, property, description, scale);

        public dynamicEntry addDoubleWithXYUnit(string name, object target, string property, double scale, int decimals, string description) => Member(name + Unit(AutoControl.XYUnit), target, property, description, scale, decimals);

        public dynamicEntry addDoubleWithXYUnit(string name, string property, double scale, int decimals, string description) => Member(name + Unit(AutoControl.XYUnit), currentClientObject, property, description, scale, decimals);

        public dynamicEntry addDoubleWithAreaUnit(string name, object target, string property, double scale, int decimals, string description) => Member(name + Unit(AutoControl.AreaUnit), target, property, description, scale, decimals);

        /// <summary>A read-only area in square metres.</summary>
        public dynamicEntry addDoubleWithAreaUnit(string name, double value_m2, string description) => addDoubleReadOnly(name, value_m2, AutoControl.AreaUnit, 1, description);

        public dynamicEntry addDoubleWithDirectionUnit(string name, object target, string property, double scale, int decimals, string description) => Member(name + Unit(DirectionUnit), target, property, description, scale, decimals);
    }
}
