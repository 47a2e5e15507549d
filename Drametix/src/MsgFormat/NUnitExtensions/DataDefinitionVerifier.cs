/*
 * Compares a classic data definition against an NG one and returns text listing the differences,
 * or an empty string when none are found. The public entry checks the overall data size, then
 * walks the top-level defined fields of both sides in parallel. It descends into enumerations, bit
 * fields, structures and unions when both sides agree on the type. Each pair of fields is checked
 * for offset, size, optional name, type, purpose and element count. All messages go into one
 * StringBuilder, and its growing length is also how the walk notices a failure and stops.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace Drametix.MsgFormat.NUnitExtensions
{
    public static class DataDefinitionVerifier
    {
        [NotNull]
        public static string VerifyDataDefinition([NotNull] DataDefinition classic, [NotNull] DataDefinition ng, bool verifyNames)
        {
            ArgumentHelper.AssertNotNull(ng, "ng");
            ArgumentHelper.AssertNotNull(classic, "classic");

            var reasons = new StringBuilder();

            // The NG size may also be exactly 0x8000 larger: a classic size of 100 passes with an
            // NG size of 100 or 32868 and fails with anything else.
            if (classic.DataSize != ng.DataSize && classic.DataSize != ng.DataSize - 0x8000)
            {
                reasons.AppendFormat(CultureInfo.InvariantCulture, "DataSize differs. Expected {0}, but was {1}", classic.DataSize, ng.DataSize);
                reasons.AppendLine();
            }

            // The walk starts from the fields returned for a null parent; nested fields are
            // fetched later by passing their parent field.
            VerifyDefinedFields(reasons, classic, ng, classic.GetFields(null, false), ng.GetFields(null, false), verifyNames);

            return reasons.ToString();
        }

        private static void VerifyDefinedFields([NotNull] StringBuilder reasons, [NotNull] DataDefinition classic, [NotNull] DataDefinition ng, [NotNull] IList<DefinedField> classicFields, [NotNull] IList<DefinedField> ngFields, bool verifyName)
        {
            // NG has a special feature for enumerations: it adds a special first field that 
            // reference the whole enumeration. This messes up the offset validation - adjust for it.
            int ngOffset = 0;

            // The first NG entry is skipped only when NG has exactly one more field, that entry is
            // an EnumerationMember, and its element count is 0 or -1 while the classic first
            // field's count differs from it. For example, 3 classic fields against 4 NG fields
            // that start with such a member pairs classic[0] with ng[1].
            if (classicFields.Count == ngFields.Count - 1)
            {
                if (ngFields[0].Field.FieldType == FieldType.EnumerationMember)
                {
                    if (ngFields[0].Field.NumberOfArrayElements == 0 && classicFields[0].Field.NumberOfArrayElements != 0)
                    {
                        ngOffset = 1;
                    }

                    if (ngFields[0].Field.NumberOfArrayElements == -1 && classicFields[0].Field.NumberOfArrayElements != -1)
                    {
                        ngOffset = 1;
                    }
                }
            }

            // When the counts still differ and NG holds a single field, the fields nested under
            // that one field replace the NG list for the comparison.
            if (classicFields.Count != ngFields.Count && ngFields.Count == 1)
            {
                ngFields = ng.GetFields(ngFields.First(), false);
            }

            // A count mismatch is reported but the walk goes on, so individual missing or
            // differing fields are still listed.
            if (classicFields.Count != ngFields.Count - ngOffset)
            {
                reasons.AppendFormat(CultureInfo.InvariantCulture, "Number of fields differ. Expected {0}, but was {1}", classicFields.Count, ngFields.Count - ngOffset);
                reasons.AppendLine();
            }

            for (int index = 0; index < classicFields.Count; index++)
            {
                DefinedField classicField = classicFields[index];

                // Once the NG side runs out, each remaining classic field is reported as missing;
                // ngOffset no longer advances, so this repeats for every later classic field.
                if (ngOffset >= ngFields.Count)
                {
                    reasons.AppendFormat(CultureInfo.InvariantCulture, "Missing field: {0}", classicField.Field);
                    reasons.AppendLine();

                    continue;
                }

                // ngOffset is the NG cursor: it starts past any skipped enumeration member and
                // advances by one per classic field that matched.
                DefinedField ngs = ngFields[ngOffset];

                // Keeping the length lets the code tell whether this pair, or anything nested
                // beneath it, added a message.
                int originalReasonsLength = reasons.Length;

                VerifyDefinedField(reasons, classicField, ngs, verifyName);

                if (classicField.Field.FieldType == ngs.Field.FieldType)
                {
                    // Children are compared only for container fields whose types are equal on
                    // both sides; when the types differ, even in a tolerated way, the nested
                    // fields are not walked.
                    if (classicField.Field.FieldType == FieldType.EnumerationStart || classicField.Field.FieldType == FieldType.BitFieldStart || classicField.Field.FieldType == FieldType.StructureStart || classicField.Field.FieldType == FieldType.UnionStart)
                    {
                        VerifyDefinedFields(reasons, classic, ng, classic.GetFields(classicField, false), ng.GetFields(ngs, false), verifyName);
                    }
                }

                // The walk stops at the first pair that produced any message, including messages
                // from its nested fields. Because that also lengthens the text seen by the caller,
                // each enclosing level stops as well.
                if (originalReasonsLength != reasons.Length)
                {
                    return;
                }

                ngOffset++;
            }
        }

        /// <summary>
        /// Compares one pair of fields: offset and size always, the name only when verifyName is
        /// set, then the field's own type, purpose and element count.
        /// </summary>
        private static void VerifyDefinedField([NotNull] StringBuilder reasons, [NotNull] DefinedField classic, [NotNull] DefinedField ng, bool verifyName)
        {
            if (classic.Offset != ng.Offset)
            {
                reasons.AppendFormat(CultureInfo.InvariantCulture, "Offset of field {0} differs. Expected {1} but was {2}", classic.Field.Name, classic.Offset, ng.Offset);
                reasons.AppendLine();
            }

            if (classic.Size != ng.Size)
            {
                reasons.AppendFormat(CultureInfo.InvariantCulture, "Size of field {0} differs. Expected {1} but was {2}", classic.Field.Name, classic.Size, ng.Size);
                reasons.AppendLine();
            }

            if (verifyName && !classic.Field.Name.Equals(ng.Field.Name, System.StringComparison.Ordinal))
            {
                reasons.AppendFormat(CultureInfo.InvariantCulture, "Name of field differs. Expected {0} but was {1}", classic.Field.Name, ng.Field.Name);
                reasons.AppendLine();
            }

            VerifyField(reasons, classic.Field, ng.Field);
        }

        private static void VerifyField([NotNull] StringBuilder reasons, [NotNull] Field classic, [NotNull] Field ng)
        {
            // 64 bit shortened to 32 bit and some fields had their types fixed
            if (classic.FieldType != ng.FieldType)
            {
                // Three type swaps pass without a message: an SInt32 or UInt32 classic field
                // against an NG EnumerationStart or BitFieldStart, SInt32 against UInt32 either
                // way, and SChar against UChar either way; every other mismatch is reported.
                if (classic.FieldType != FieldType.SInt32 && classic.FieldType != FieldType.UInt32 ||
                    ng.FieldType != FieldType.EnumerationStart && ng.FieldType != FieldType.BitFieldStart)
                {
                    if ((classic.FieldType != FieldType.SInt32 && classic.FieldType != FieldType.UInt32) || (ng.FieldType != FieldType.SInt32 && ng.FieldType != FieldType.UInt32))
                    {
                        if ((classic.FieldType != FieldType.SChar && classic.FieldType != FieldType.UChar) || (ng.FieldType != FieldType.SChar && ng.FieldType != FieldType.UChar))
                        {
                            if (classic.FieldType != ng.FieldType)
                            {
                                reasons.AppendFormat(CultureInfo.InvariantCulture, "Type of field {0} incompatible. Expected {1} but was {2}", classic.Name, classic.FieldType, ng.FieldType);
                                reasons.AppendLine();
                            }
                        }
                    }
                }
            }

            // Purpose is compared even when a type difference was tolerated.
            if (classic.FieldPurpose != ng.FieldPurpose)
            {
                reasons.AppendFormat(CultureInfo.InvariantCulture, "Purpose of field {0} differs. Expected {1} but was {2}", classic.Name, classic.FieldPurpose, ng.FieldPurpose);
                reasons.AppendLine();
            }

            // ignore fields with 1 (which didn't actually do anything anyway)
            if (classic.NumberOfArrayElements == 1 && ng.NumberOfArrayElements == 0)
            {
                return;
            }

            // Apart from the classic 1 against NG 0 case, any difference is reported, for example
            // 1 against 2. The wording names array elements or member values depending on whether
            // the classic field is an array.
            if (classic.NumberOfArrayElements != ng.NumberOfArrayElements)
            {
                reasons.AppendFormat(CultureInfo.InvariantCulture, "{3} field {0} differ. Expected {1} but was {2}", classic.Name, classic.NumberOfArrayElements, ng.NumberOfArrayElements, classic.IsArray ? "Number of array elements for" : "Member values of");
                reasons.AppendLine();
            }
        }
    }
}
