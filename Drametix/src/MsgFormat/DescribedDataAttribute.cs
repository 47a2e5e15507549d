/*
 * Empty marker for types that describe data, emitted only in builds defining CODE_ANALYSIS.
 */
using System;
using System.Diagnostics;

namespace Drametix.MsgFormat
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
    [Conditional("CODE_ANALYSIS")]
    public sealed class DescribedDataAttribute : Attribute
    {
    }
}
