namespace Alvetro.Common.Licence.Annotations
{
    using System;

    /// <summary>
    /// Indicates that the marked parameter, field, or property is a path to a file or folder.
    /// Base of the ASP.NET MVC view attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property)]
    public class PathReferenceAttribute : Attribute
    {
    }
}
