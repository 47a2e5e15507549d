/*
 * Turns the description text stored in a POSPac CPIO archive into a PosDataDefinition.
 * GetDescriptionFromPosFile finds the entry named "description" among the archive headers and
 * reads its bytes as a string. Read strips comments from that text, parses it into a
 * DefinitionScope and passes it to PosFileType.FileTypeParses. BuildEnum, GetFieldType and
 * GetPurpose turn parsed description parts into fields, mapping type and purpose names through
 * GmlTypes when they are not built in.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Drametix.Collections;
using Drametix.MsgFormat;
using Drametix.SlimPos.Cpio;
using Drametix.SlimPos.Description;
using Drametix.SlimPos.Gml;
using JetBrains.Annotations;

namespace Drametix.SlimPos
{
    internal static class PosDescriptionReader
    {
        public static void BuildEnum(
            [NotNull] DataDefinitionBuilder builder, [NotNull] DefinitionPart part)
        {
            ArgumentHelper.AssertNotNull(builder, "builder");
            ArgumentHelper.AssertNotNull(part, "part");
            
            var enumScope = (DefinitionScope) part;

            var enumBuilder = new DataDefinitionBuilder();

            // Members are collected between EnumerationStart and EnumerationEnd markers in a
            // separate builder, and the finished definition is added to builder as a single unit.
            enumBuilder.Start();
            enumBuilder.Add(new Field(FieldType.EnumerationStart, part.Name));
            // Content is split on every comma; entries without '=' are added as they stand,
            // surrounding whitespace included.
            var split = enumScope.Content.Split(',');
            foreach (var v in split)
            {
                var value = v;
                // For an entry such as "A = 3" only the name before '=' is kept; the assigned
                // number is discarded and every value is added as a member with value 0.
                if (v.Contains('='))
                    value = DefinitionScope.CleanWhiteSpaces(v.Split('=').First());

                enumBuilder.Add(FieldType.EnumerationMember, FieldPurpose.Normal, 0, value);
            }

            enumBuilder.Add(new Field(FieldType.EnumerationEnd));
            builder.Add(enumBuilder.Finish());
        }

        public static FieldType GetFieldType([NotNull] string typeName)
        {
            ArgumentHelper.AssertNotNull(typeName, "typeName");
            
            // The original name is kept for the error message, since typeName is overwritten by
            // each alias lookup.
            var attribute = typeName;
            // Each pass checks the built-in names and then replaces typeName with the name
            // GmlTypes maps it to, so an alias chain ending in "double" yields Double. When the
            // lookup gives null or an empty string, the loop stops and the name is rejected.
            while (!string.IsNullOrEmpty(typeName))
            {
                if (typeName == "float")
                    return FieldType.Single;
                if (typeName == "double")
                    return FieldType.Double;
                // Both "int" and "long" map to a 32-bit signed field.
                if (typeName == "int" || typeName == "long")
                    return FieldType.SInt32;
                if (typeName == "short")
                    return FieldType.SInt16;
                if (typeName == "char")
                    return FieldType.UChar;
                
                typeName = GmlTypes.Instance.GetTypeName(typeName);
            }

            throw new InvalidOperationException("Unsupported field type " + attribute);
        }

        /// <summary>
        /// Get the purpose (or Unknown if not present)
        /// </summary>
        public static FieldPurpose GetPurpose(
            [NotNull] DefinitionLine definitionLine)
        {
            FieldPurpose purpose = FieldPurpose.Unknown;
            var el = definitionLine.Elements.FirstOrDefault(x => x.Name == "purpose");
            if (el != null && el.Attribute != null)
            {
                int intPurpose;
                // A numeric attribute such as "3" is cast straight to FieldPurpose; anything else
                // must name a GmlTypes integer constant or an exception is thrown.
                if (Int32.TryParse(el.Attribute, NumberStyles.Integer, CultureInfo.InvariantCulture, out intPurpose))
                {
                    purpose = (FieldPurpose)intPurpose;
                }
                else
                {
                    var tmpValue = GmlTypes.Instance.GetConstantInteger(el.Attribute);
                    if (tmpValue != null)
                    {
                        purpose = (FieldPurpose)tmpValue.Value;
                    }
                    else
                    {
                        throw new InvalidOperationException("Unable to retrieve purpose named " + el.Attribute);
                    }
                }
            }
            return purpose;
        }
        
        /// <summary>
        /// Parses the description text of a POSPac file into a data definition.
        /// </summary>
        [CanBeNull]
        public static PosDataDefinition Read([NotNull] string description)
        {
            ArgumentHelper.AssertNotNull(description, "description");

            description = RemoveComments(description);

            // Parse the definition
            var contentOfDefinition = DefinitionScope.Parse(description);

            var defScope = contentOfDefinition as DefinitionScope;
            if (defScope != null)
                return PosFileType.FileTypeParses(defScope);
            return null;
        }

        /// <summary>
        /// Read and extract the raw description text from a pos file stream
        /// </summary>
        [NotNull]
        public static string GetDescriptionFromPosFile([NotNull] Stream stream)
        {
            // All headers are read into an array before seeking, because ReadHeaders advances the
            // stream as it is enumerated.
            var entries = CpioReader.ReadHeaders(stream).ToArray();
            return GetDescriptionFromPosFile(stream, entries);
        }

        /// <summary>
        /// Read and extract the raw description text from a pos file stream
        /// </summary>
        [NotNull]
        public static string GetDescriptionFromPosFile([NotNull] Stream stream, [NotNull] CpioEntry[] entries)
        {
            ArgumentHelper.AssertNotNull(entries, "entries");

            // SingleOrDefault throws if more than one entry is named "description".
            var descriptionEntry = entries.SingleOrDefault(x => x.Name == "description");
            if (descriptionEntry == null)
                throw new InvalidDataException("Unable to find description in pos file.");
            
            // FileOffset is the stream position right after the entry's header, so seeking there
            // lands on the entry's data.
            stream.Seek(descriptionEntry.FileOffset, SeekOrigin.Begin);
            var description = stream.ReadString((int)descriptionEntry.Size);
            if (description == null)
                throw new InvalidOperationException("Unable to read description from pos file.");
            return description;
        }

        [NotNull]
        private static string RemoveComments([NotNull] string value)
        {
            return Regex.Replace(value, @"/\*(.*?)\*/|#(.*?)\r?\n", me =>
            {
                if (me.Value.StartsWith("/*", StringComparison.Ordinal))
                    return string.Empty;
                if (me.Value.StartsWith("#", StringComparison.Ordinal))
                    return Environment.NewLine;
                return me.Value;
            }, RegexOptions.Singleline);
        }
    }
}
