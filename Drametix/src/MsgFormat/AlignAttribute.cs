using System;

namespace Drametix.MsgFormat
{
    /// <summary>
    /// Indicates a struct is to be aligned 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited=false)]
    public sealed class AlignAttribute : Attribute
    {
        public AlignAttribute()
        {
            
        }
    }
}
