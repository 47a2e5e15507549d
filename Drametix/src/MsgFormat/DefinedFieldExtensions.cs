/*
 * Looks up a defined field in a list by its field's name, using an ordinal, case-sensitive linear
 * scan.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    internal static class DefinedFieldExtensions
    {
        [NotNull]
        internal static DefinedField Item([NotNull] this IList<DefinedField> fields, [NotNull] string name)
        {
            for (int index = 0; index < fields.Count; index++)
            {
                if (fields[index].Field.Name.Equals(name, System.StringComparison.Ordinal))
                {
                    return fields[index];
                }
            }

            // Reached when nothing matches, including on an empty list; the exception message is
            // the requested name.
            throw new KeyNotFoundException(name);
        }
    }
}
