using System;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    /// <summary>
    /// Value equality on category and action. GetHashCode is not overridden, so dictionary lookups
    /// by key use reference identity.
    /// </summary>
    public class ButtonAction : IEquatable<ButtonAction>
    {
        public Category Category { get; }
        public Action Action { get; }

        public ButtonAction(Category category, Action action)
        {
            this.Category = category;
            this.Action = action;
        }

        public bool Equals(ButtonAction other)
        {
            if (other == null)
            {
                return false;
            }

            return Category == other.Category && Action == other.Action;
        }
    }
}
