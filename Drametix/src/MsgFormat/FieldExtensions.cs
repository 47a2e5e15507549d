/*
 * Looks up a field in a list by its own name, returning the earliest entry whose name matches
 * exactly under ordinal comparison.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
    public static class FieldExtensions
    {
        [NotNull]
        public static Field Item([NotNull] this IList<Field> fields, [NotNull] string name)
        {
            ArgumentHelper.AssertNotNull(name, "name");
            ArgumentHelper.AssertNotNull(fields, "fields");

            for (int index = 0; index < fields.Count; index++)
            {
                if (fields[index].Name.Equals(name, System.StringComparison.Ordinal))
                {
                    return fields[index];
                }
            }

            // Reached when no entry matches, including on an empty list; the exception message is
            // the requested name.
            throw new KeyNotFoundException(name);
        }
    }
}
