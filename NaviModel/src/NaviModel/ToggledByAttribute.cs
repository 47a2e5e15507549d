using System;

namespace NaviModel
{
    /// <summary>
    /// The toggle (a "Toggle/..." path) that switches a JobIsToggle command; like the other command
    /// attributes of CommandAttributes.cs it only holds its value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ToggledByAttribute : Attribute
    {
        public string Toggle;

        public ToggledByAttribute(string toggle)
        {
            Toggle = toggle;
        }
    }
}
