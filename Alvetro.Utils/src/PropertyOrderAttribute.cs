using System;

namespace Alvetro.Utils
{
    /// <summary>
    /// The position of a property among the others of its category when a property grid lists them
    /// (import templates and settings pages give 0, 1, 2, ... to their "Columns" properties).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public int Order { get; }

        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }
    }
}
