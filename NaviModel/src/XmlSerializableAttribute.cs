using System;

namespace NaviModel
{
    /// <summary>
    /// Marks a project tree class whose state is saved as XML through its Serialize method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class XmlSerializableAttribute : Attribute
    {
    }
}
