using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    /// <summary>
    /// Indicates the dynamic properties of an associated class field.
    /// </summary>
    /// <seealso cref="FieldAttribute"/>
    /// <example>
    /// Example usage:
    /// <code>
    /// [DescribedData]
    /// public struct Message_820_t
    /// {
    ///     [Field]
    ///     public byte Count;
    ///     [Field]
    ///     public fixed byte Reserved[3];
    ///     [Field(FieldPurpose.DynamicArray)]
    ///     [Field(@"Count")]
    ///     public MsgPrimaryAcquisitionChannelsArray_t[] Elements;
    /// }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [Conditional("CODE_ANALYSIS")]
    public sealed class FieldAttribute : Attribute
    {
        /// <summary>
        /// Marker attributes are conditional on CODE_ANALYSIS, so reflection finds them only in
        /// builds that define that symbol.
        /// </summary>
        private readonly string m_Name;
        private readonly FieldPurpose m_FieldPurpose;
        /// <summary>
        /// Zero means not an array and -1 means an array of length zero, so zero is not a valid
        /// element count.
        /// </summary>
        private readonly int m_NumberOfArrayElements;

        [NotNull]
        public string Name
        {
            get { return m_Name; }
        }

        public FieldPurpose Purpose
        {
            get { return m_FieldPurpose; }
        }

        /// <summary>
        /// Gets the number of array members.
        /// If zero, then the field is not an array.
        /// If -1, the field is an array with size zero.
        /// </summary>
        public int NumberOfArrayElements
        {
            get { return m_NumberOfArrayElements; }
        }

        public FieldAttribute()
            : this(FieldPurpose.Normal)
        {
        }

        public FieldAttribute(FieldPurpose purpose)
            : this(purpose, 0)
        {
        }

        public FieldAttribute(int numberOfArrayElements)
            : this(FieldPurpose.Normal, numberOfArrayElements)
        {
        }

        /// <summary>
        /// An empty name is used when no reference field is given.
        /// </summary>
        public FieldAttribute(FieldPurpose purpose, int numberOfArrayElements)
            : this(string.Empty, purpose, numberOfArrayElements)
        {
        }

        public FieldAttribute([NotNull] string name)
            : this(name, FieldPurpose.Normal, 0)
        {
        }

        public FieldAttribute([NotNull] string name, FieldPurpose purpose)
            : this(name, purpose, 0)
        {
        }

        public FieldAttribute([NotNull] string name, FieldPurpose purpose, int numberOfArrayElements)
        {
            // A null name is rejected even though the parameterless overloads pass an empty
            // string.
            m_Name = name.NotNull("name");
            m_FieldPurpose = purpose;
            m_NumberOfArrayElements = numberOfArrayElements;
        }
    }
}
