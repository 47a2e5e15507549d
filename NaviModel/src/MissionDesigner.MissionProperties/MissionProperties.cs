/*
 * Defines the named settings of mission tasks. A generic base class holds a public value together
 * with a name and an active flag. Thin subclasses fix the value type to double, int, bool, string
 * or a waypoint label.
 */
namespace MissionDesigner.MissionProperties
{
    /// <summary>
    /// A setting of a mission task. Required properties are always used; an optional one only
    /// while Active.
    /// </summary>
    public interface IMissionProperty
    {
        string Name { get; }
        bool Active { get; set; }
    }

    public abstract class MissionProperty<T> : IMissionProperty
    {
        /// <summary>
        /// This is a public field rather than a property, and MissionContainer's builder reads and
        /// writes it through a switch on the subclass.
        /// </summary>
        public T value;

        /// <summary>
        /// The setter is public even though the interface only asks for a getter; import finds a
        /// setting by matching this name.
        /// </summary>
        public string Name { get; set; }
        public bool Active { get; set; }

        protected MissionProperty(string name, T value, bool active)
        {
            Name = name;
            this.value = value;
            Active = active;
        }
    }

    public class DoubleProperty : MissionProperty<double>
    {
        public DoubleProperty(string name, double value = 0, bool active = false) : base(name, value, active) { }
    }

    public class IntProperty : MissionProperty<int>
    {
        public IntProperty(string name, int value = 0, bool active = false) : base(name, value, active) { }
    }

    public class BoolProperty : MissionProperty<bool>
    {
        public BoolProperty(string name, bool value = false, bool active = false) : base(name, value, active) { }
    }

    public class StringProperty : MissionProperty<string>
    {
        /// <summary>
        /// The default value is an empty string, not null.
        /// </summary>
        public StringProperty(string name, string value = "", bool active = false) : base(name, value, active) { }
    }

    /// <summary>A waypoint of the project, named by its label.</summary>
    public class WaypointProperty : MissionProperty<string>
    {
        /// <summary>
        /// This has the same value type as StringProperty but is a separate type, so code can tell
        /// a waypoint setting from free text by its type.
        /// </summary>
        public WaypointProperty(string name, string value = "", bool active = false) : base(name, value, active) { }
    }
}
