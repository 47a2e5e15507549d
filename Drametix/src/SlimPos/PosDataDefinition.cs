using System.Collections.Generic;
using System.Linq;
using Drametix.Collections;
using Drametix.MsgFormat;
using JetBrains.Annotations;

namespace Drametix.SlimPos
{
    /// <summary>
    /// Combines all elements of a strongly typed and described header block in the binary part of a pos file.
    /// Immutable.
    /// </summary>
    internal sealed class PosDataDefinition : IImmutable
    {
        private readonly ImmutableList<DataDefinition> m_Groups;

        public PosDataDefinition([NotNull] DataDefinition[] groups)
        {
            // The groups are copied into an immutable list, so later changes to the caller's array
            // do not affect this definition.
            m_Groups = groups.NotNull("groups").ToImmutableList();
        }

        /// <summary>
        /// The complete list of variable lengthed groups
        /// </summary>
        [NotNull]
        public IEnumerable<DataDefinition> Groups
        {
            get { return m_Groups; }
        }

        /// <summary>
        /// Combines all groups in this definition into a single datadefinition for all groups
        /// Time fields ansi will be replaced with double precision time fields.
        /// </summary>
        [NotNull]
        public DataDefinition ToSingleDefinition()
        {
            // Fields are added in group order, so the combined layout is group 0's fields followed
            // by group 1's, matching the buffer order used by the file reader.
            var builder = new DataDefinitionBuilder();
            builder.Start();
            foreach (var group in m_Groups)
            {
                foreach (var field in group.RawFields.Select(ConvertTimeField))
                {
                    builder.Add(field);
                }
            }
            return builder.Finish();
        }

        [NotNull]
        private Field ConvertTimeField([NotNull] Field field)
        {
            // If time ansi is being used its not possible to immediately decide if it is used as an element of a
            // group. Therefore we make a choice upfront, either ansi or GPS and replace the data type in the
            // returned (joined) data definition, then convert the values in the file reader.
            if (field.FieldPurpose == FieldPurpose.TimeAnsi)
            {
                // Only the purpose changes; the field type, array size and name are kept, so the
                // combined definition has the same byte layout as the raw groups.
                return new Field(field.FieldType, FieldPurpose.TimeGps, field.NumberOfArrayElements, field.Name);
            }
            return field;
        }
    }
}
