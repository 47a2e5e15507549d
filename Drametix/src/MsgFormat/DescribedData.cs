using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    /// <summary>
    /// Provides access to a chunk of binary data. The data properties are described 
    /// </summary>
    public sealed class DescribedData
    {
        private DataDefinition m_Definition;
        private byte[] m_Buffer;
        private readonly bool m_ReadOnly;
        private bool m_BufferModified;
        private readonly Action<byte[], int> m_DataSupplier;

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        [NotNull]
        public byte[] ReadOnlyBufferDirect
        {
            get
            {
                // A supplier, when present, refills the buffer before every access so readers see
                // current data rather than a stale copy.
                if (m_DataSupplier != null) m_DataSupplier(m_Buffer, m_Definition.DataSize);
                return m_Buffer;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        [NotNull]
        internal byte[] WritableBufferDirect
        {
            get
            {
                if (m_ReadOnly)
                    throw new InvalidOperationException("Data is read-only, can't get a write access");
                if (m_DataSupplier != null) m_DataSupplier(m_Buffer, m_Definition.DataSize);
                // The modified flag is set on any write access, even if the caller then writes
                // nothing.
                m_BufferModified = true;
                return m_Buffer;
            }
        }

        /// <summary>
        /// Gets the definition of the data.
        /// </summary>
        [NotNull]
        public DataDefinition Definition
        {
            get { return m_Definition; }
        }

        public int DataSize
        {
            get { return m_Definition.DataSize; }
        }

        public bool BufferModified
        {
            get { return m_BufferModified; }
        }

        private void SetDefinition([NotNull] DataDefinition definition)
        {
            m_Definition = definition;
            // Replacing the definition allocates a fresh zeroed buffer sized to the new
            // definition.
            m_Buffer = new byte[m_Definition.DataSize];
            m_BufferModified = false;
        }

        public DescribedData([NotNull] DataDefinition definition)
        {
            ArgumentHelper.AssertNotNull(definition, "definition");
            SetDefinition(definition);
        }

        public DescribedData([NotNull] DataDefinition definition, [CanBeNull] Action<byte[], int> supplier, bool readOnly)
        {
            ArgumentHelper.AssertNotNull(definition, "definition");
            SetDefinition(definition);
            m_DataSupplier = supplier;
            m_ReadOnly = readOnly;
        }

        public bool HasField([NotNull] string name)
        {
            ArgumentHelper.AssertNotEmpty(name, "name");
            try
            {
                // Lookup failure is signalled by an exception, so any exception from GetField is
                // taken to mean the name is absent.
                m_Definition.GetField(name);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a <see cref="DataField"/> that corresponds to the specified name.
        /// </summary>
        /// <param name="name">Name of the field.</param>
        /// <returns>The <see cref="DataField"/> that corresponds to the specified name.</returns>
        /// <exception cref="ArgumentException">Thrown if the field can't be found in the <see cref="DataDefinition"/></exception>
        [NotNull]
        public DataField ObtainField([NotNull] string name)
        {
            ArgumentHelper.AssertNotEmpty(name, "name");

            var definedField = m_Definition.GetField(name);
            return new DataField(this, definedField);
        }

        /// <summary>
        /// Creates a collection of fields that are members of the collection represented by the parent <see cref="DataField"/> argument. 
        /// </summary>
        /// <param name="parent">The parent to iterate of, or <code>null</code> to iterate of the entire structure</param>
        /// <returns>A collection of fields and the type of each collection item.</returns>
        [NotNull]
        public IList<DataField> ObtainFields([CanBeNull] DataField parent)
        {
            var parentDefinedField = parent == null ? null : parent.DefinedField;
            var parentField = parent == null ? null : parent.Field;
            List<DataField> dataFields;

            // Arrays expand into their elements; every other parent expands into its member
            // fields.
            if (parentField != null && parentField.IsArray)
            {
                dataFields = new List<DataField>(parentField.NumberOfArrayElements);
                for (var i = 0; i < parentField.NumberOfArrayElements; i++)
                    dataFields.Add(new DataField(this, parentDefinedField.Element(i)));
            }
            else
            {
                var parentOffset = parentField == null ? 0 : parentDefinedField.Offset;

                var definedFields = m_Definition.GetFields(parentDefinedField);
                dataFields = new List<DataField>(definedFields.Count);
                foreach (var definedField in definedFields)
                {
                    if (definedField.Field.FieldPurpose == FieldPurpose.Align)
                        continue;

                    var name = definedField.Field.Name;

                    // Fields named "deleted" are hidden from listings but stay in the definition
                    // and buffer layout.
                    if (name.Equals("deleted", StringComparison.Ordinal))
                        continue; // Filter hidden fields

                    var offset = definedField.Offset;
                    // Member offsets are relative to the parent and are made absolute here;
                    // enumeration members are skipped because their offset slot holds no buffer
                    // position.
                    if (parentOffset != 0 && definedField.Field.FieldType != FieldType.EnumerationMember)
                        offset += parentOffset;

                    dataFields.Add(new DataField(this, new DefinedField(definedField.Field, offset, definedField.Size, definedField.FieldIndex)));
                }
            }

            return dataFields;
        }

        /// <summary>
        /// Gets all fields of the message.
        /// </summary>
        /// <returns>A collection of fields and the type of each field.</returns>
        [NotNull]
        public IList<DataField> ObtainFields()
        {
            return ObtainFields(null);
        }

        public void GetData([NotNull] byte[] buffer, int offset)
        {
            ArgumentHelper.AssertNotNull(buffer, "buffer");
            ArgumentHelper.AssertGreaterOrEqual(buffer.Length, "buffer", m_Definition.DataSize);
            // The offset range guarantees the whole DataSize block fits in the target: a 100-byte
            // buffer and DataSize 40 allow offsets 0 to 60.
            ArgumentHelper.AssertRange(offset, "offset", 0, buffer.Length - m_Definition.DataSize);
            Buffer.BlockCopy(m_Buffer, 0, buffer, offset, m_Definition.DataSize);
        }

        public void GetData([NotNull] byte[] buffer)
        {
            ArgumentHelper.AssertNotNull(buffer, "buffer");
            GetData(buffer, 0);
        }

        public void SetData([NotNull] byte[] buffer, int offset)
        {
            ArgumentHelper.AssertNotNull(buffer, "buffer");
            ArgumentHelper.AssertGreaterOrEqual(buffer.Length, "buffer", m_Definition.DataSize);
            ArgumentHelper.AssertRange(offset, "offset", 0, buffer.Length - m_Definition.DataSize);
            Buffer.BlockCopy(buffer, offset, m_Buffer, 0, m_Definition.DataSize);
            // Bulk copies count as a modification, unlike SetDataDirect.
            m_BufferModified = true;
        }

        public void SetData([NotNull] byte[] buffer)
        {
            ArgumentHelper.AssertNotNull(buffer, "buffer");
            SetData(buffer, 0);
        }

        public void SetDataDirect([NotNull] byte[] buffer)
        {
            ArgumentHelper.AssertNotNull(buffer, "buffer");
            ArgumentHelper.AssertGreaterOrEqual(buffer.Length, "buffer", m_Definition.DataSize);
            // The given array is adopted by reference, not copied, so later changes by the caller
            // show through and the data is treated as unmodified.
            m_Buffer = buffer;
            m_BufferModified = false;
        }

        public void ResetBufferModified()
        {
            m_BufferModified = false;
        }

        /// <summary>
        /// Iterates over the fields in the MsgDefinition object, expanding arrays based on values
        /// of 'reference fields'.
        /// </summary>
        /// <param name="expandArray">true for elements to be iterated over, false otherwise.</param>
        /// <param name="maximumArrayExpansion">Limit to expand large arrays, or 0 for unlimited.</param>
        /// <param name="action">The action delegate receiving each iterated field.</param>
        public void Iterate(bool expandArray, int maximumArrayExpansion, [NotNull] Action<DataField> action)
        {
            ArgumentHelper.AssertNotNull(action, "action");
            m_Definition.Iterate(expandArray, maximumArrayExpansion,
                                arrayReferenceField => (int)new DataField(this, arrayReferenceField).Value,
                                definedField => action(new DataField(this, definedField)));
        }

        /// <summary>
        /// Iterates over the fields in the MsgDefinition.
        /// </summary>
        /// <param name="action">The action delegate receiving each iterated field.</param>
        public void Iterate([NotNull] Action<DataField> action)
        {
            ArgumentHelper.AssertNotNull(action, "action");
            // Expands arrays with no expansion limit.
            Iterate(true, 0, action);
        }
    }
}
