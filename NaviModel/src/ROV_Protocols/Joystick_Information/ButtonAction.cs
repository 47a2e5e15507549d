using System;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    /// <summary>
    /// Value equality on category and action. GetHashCode is consistent with Equals, so dictionary lookups
    /// by key use value equality.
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

        public override bool Equals(object obj)
        {
            return Equals(obj as ButtonAction);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Category.GetHashCode() * 397) ^ Action.GetHashCode();
            }
        }
    }
}
