/*
 * Empty marker for properties, emitted only in builds defining CODE_ANALYSIS.
 */
using System;
using System.Diagnostics;

namespace Drametix.MsgFormat
{
    [AttributeUsage(AttributeTargets.Property)]
    [Conditional("CODE_ANALYSIS")]
    public sealed class ExcludeFieldAttribute : Attribute
    {
    }
}
