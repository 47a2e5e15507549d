namespace Drametix.SlimPos
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using JetBrains.Annotations;

    using MsgFormat;

    using Description;

    /// <summary>
    ///   Helper class to support the serialization of the POS-File header definition.
    /// </summary>
    internal static class PosFileType
    {
        #region Constants

        /// <summary>
        ///   Represents the <c> define type struct </c> part in a POS-File.
        /// </summary>
        public const string FileType = "filetype";

        /// <summary>
        ///   Represents the <c> struct </c> part in the POS-File header.
        /// </summary>
        public const string Struct = "struct";

        /// <summary>
        ///   Represents the <c> enum </c> part in the POS-File header.
        /// </summary>
        public const string Enum = "enum";

        /// <summary>
        ///   Represents the <c> group </c> part in the POS-File header.
        /// </summary>
        public const string Group = "group";

        /// <summary>
        ///   Represents the <c> purpose </c> part in a POS-File element definition.
        /// </summary>
        public const string Purpose = "purpose";

        /// <summary>
        ///   Represents the <c> define </c> part in the POS-File.
        /// </summary>
        public const string Define = "define";

        /// <summary>
        ///   Represents the <c> type </c> part in a POS-File element definition.
        /// </summary>
        public const string Type = "type";

        /// <summary>
        ///   Represents the <c> global </c> part in a POS-File element definition.
        /// </summary>
        public const string Global = "global";

        /// <summary>
        ///   Represents the <c> const </c> part in a POS-File element definition.
        /// </summary>
        public const string Constant = "const";

        /// <summary>
        ///   Represents the <c> = </c> part in a POS-File element definition.
        /// </summary>
        public const string Assignment = "=";

        /// <summary>
        ///   Represents the <c> int </c> type in a POS-File element definition.
        /// </summary>
        public const string Integer = "int";

        /// <summary>
        ///   Represents the tab spacer in a POS-File element definition.
        /// </summary>
        public const string FlatTab = "        ";

        #endregion

        #region Methods

        /// <summary>
        ///   Parses the POS-File header definition.
        /// </summary>
        /// <param name="scope">Stream to read the definition from.</param>
        /// <returns>Data definition within the given file.</returns>
        [CanBeNull]
        public static PosDataDefinition FileTypeParses([NotNull] DefinitionScope scope)
        {
            ArgumentHelper.AssertNotNull(scope, "scope");

            // Only top-level elements named "group" whose definition is "struct" become record
            // definitions; anything else at this level is ignored, so a scope with no groups
            // yields an empty definition.
            var elements = scope.Elements.Where(x => x.Name == Group && x.Definition == Struct).ToArray();

            var definitions = new List<DataDefinition>();
            // Elements that matched but are not scopes are skipped by OfType, so a single-line
            // group declaration adds nothing.
            foreach (DefinitionScope element in elements.OfType<DefinitionScope>())
            {
                // Each group gets its own builder, so the field lists of two groups never mix.
                var builder = new DataDefinitionBuilder();
                builder.Start();
                BuildGroup(builder, element);
                DataDefinition definition = builder.Finish();
                definitions.Add(definition);
            }

            // The resulting definitions keep the order in which the groups appear in the
            // description.
            return new PosDataDefinition(definitions.ToArray());
        }

        /// <summary>
        ///   Creates the string definition for the given data definitions.
        /// </summary>
        /// <param name="definitions">Definition object to format as string.</param>
        /// <returns>String representation of the given data definition.</returns>
        [NotNull]
        public static string CreateDescription([NotNull] params DataDefinition[] definitions)
        {
            ArgumentHelper.AssertNotNull(definitions, "definitions");

            var builder = new StringBuilder();
            // The text mirrors the layout parsed by FileTypeParses: an outer "filetype" struct
            // holding one "group" struct per definition.
            builder.AppendLine("define\ttype\tstruct {");
            foreach (DataDefinition definition in definitions)
            {
                builder.AppendLine("    struct {");

                builder.Append(CreateFields(definition.RawFields));

                builder.AppendLine("    } group;");
            }

            builder.AppendLine("} filetype;");

            return builder.ToString();
        }

        [NotNull]
        private static string CreateFields([NotNull] IEnumerable<Field> rawFields)
        {
            var builder = new StringBuilder();
            // A shared enumerator is passed down so nested enum and struct writers consume their
            // own fields, including the end markers, before control returns here.
            IEnumerator<Field> enumerator = rawFields.GetEnumerator();
            while (enumerator.MoveNext())
            {
                builder.Append(CreateField(enumerator));
            }

            return builder.ToString();
        }

        [NotNull]
        private static string CreateField([NotNull] IEnumerator<Field> enumerator)
        {
            Field field = enumerator.Current;
            // Start markers hand off to a writer that advances the enumerator past the matching
            // end marker.
            if (field.FieldType == FieldType.EnumerationStart)
            {
                return CreateEnumeration(enumerator);
            }

            if (field.FieldType == FieldType.StructureStart)
            {
                return CreateStructure(enumerator);
            }

            return CreateField(enumerator.Current);
        }

        [NotNull]
        private static string CreateEnumeration([NotNull] IEnumerator<Field> enumerator)
        {
            var builder = new StringBuilder();

            Field enumField = enumerator.Current;
            builder.Append(FlatTab);
            builder.AppendLine("enum {");

            bool isFirstField = true;
            // Stops at the end marker or when the fields run out; an unterminated enumeration is
            // therefore written up to the last field.
            while (enumerator.MoveNext() && enumerator.Current.FieldType != FieldType.EnumerationEnd)
            {
                if (!isFirstField)
                {
                    builder.AppendLine(",");
                    builder.Append(FlatTab);
                }

                Field field = enumerator.Current;
                builder.Append(field.Name);
                // For enumeration members the array-element count carries the member value.
                int value = field.NumberOfArrayElements;
                // The first member omits "= 0", matching the implicit start value; every later
                // member always writes its value, even when it is zero.
                if (!isFirstField || value != 0)
                {
                    builder.AppendFormat(" = {0}", value);
                }

                isFirstField = false;
            }

            builder.AppendLine();
            builder.Append(FlatTab);
            builder.Append("} ");
            builder.Append(enumField.Name);
            if (enumField.NumberOfArrayElements > 0)
            {
                builder.AppendFormat("[{0}]", enumField.NumberOfArrayElements);
            }

            builder.AppendLine(";");

            return builder.ToString();
        }

        [NotNull]
        private static string CreateStructure([NotNull] IEnumerator<Field> enumerator)
        {
            var builder = new StringBuilder();

            Field structField = enumerator.Current;
            builder.Append(FlatTab);
            builder.AppendLine("struct {");

            // Nested enums and structs recurse through CreateField, so any depth of nesting is
            // written in order.
            while (enumerator.MoveNext() && enumerator.Current.FieldType != FieldType.StructureEnd)
            {
                builder.Append(CreateField(enumerator));
            }

            builder.Append(FlatTab);
            builder.Append("} ");
            builder.Append(structField.Name);
            if (structField.NumberOfArrayElements > 0)
            {
                builder.AppendFormat("[{0}]", structField.NumberOfArrayElements);
            }

            builder.AppendLine(";");

            return builder.ToString();
        }

        [NotNull]
        private static string CreateField([NotNull] Field field)
        {
            var builder = new StringBuilder();

            builder.Append(FlatTab);
            string typeName = GetTypeName(field.FieldType);
            builder.Append(typeName);
            builder.Append("\t");

            WritePurpose(builder, field.FieldPurpose);

            builder.Append(field.Name);

            if (field.NumberOfArrayElements > 0)
            {
                // Character arrays are stored one longer for the terminating NULL added in
                // AddElement, so one is subtracted here to write the declared length; for example
                // a stored 9 is written as [8].
                builder.AppendFormat("[{0}]", field.NumberOfArrayElements - ((field.FieldType == FieldType.SChar || field.FieldType == FieldType.UChar) ? 1 : 0));
            }

            builder.AppendLine(";");

            return builder.ToString();
        }

        /// <summary>
        ///   Serializes the <see cref="F:PosFileType.Purpose" /> element in the POS-file definition.
        /// </summary>
        /// <param name="builder">Writer representing the content being written till now.</param>
        /// <param name="purpose">Purpose to serialize.</param>
        internal static void WritePurpose([NotNull] StringBuilder builder, FieldPurpose purpose)
        {
            // Zero and Unknown purposes write no purpose clause at all.
            if ((byte)purpose != 0 && purpose != FieldPurpose.Unknown)
            {
                // In memory time stamps carry the TimeGps purpose, but the archive stores them as
                // TimeAnsi; the writer converts their values, so the description must name the
                // on-disk purpose.
                if (purpose == FieldPurpose.TimeGps)
                {
                    purpose = FieldPurpose.TimeAnsi;
                }

                builder.AppendFormat("purpose({0})\t", (int)(byte)purpose);
            }
        }

        /// <summary>
        ///   Returns the valid type name for the given field type.
        /// </summary>
        /// <param name="fieldType">Type of field to return the name for.</param>
        /// <returns>Valid POS-File type name.</returns>
        [NotNull]
        private static string GetTypeName(FieldType fieldType)
        {
            switch (fieldType)
            {
                case FieldType.Double:
                    return "double";
                case FieldType.SInt32:
                case FieldType.UInt32:
                    // The tab pads the three-letter name so field names line up with the longer
                    // type names.
                    return "int\t";
                case FieldType.SInt16:
                case FieldType.UInt16:
                    return "short";
                case FieldType.Single:
                    return "float";
                case FieldType.SChar:
                case FieldType.UChar:
                    return "char";
                default:
                    // Structure and enumeration markers never reach here because CreateField
                    // routes them away first.
                    throw new NotSupportedException("The specified type is not supported: " + fieldType);
            }
        }

        /// <summary>
        ///   Builds the definition element for the given group element.
        /// </summary>
        /// <param name="builder">Builder to add the element to.</param>
        /// <param name="scope">Structure of the 'group' element.</param>
        private static void BuildGroup([NotNull] DataDefinitionBuilder builder, [NotNull] DefinitionScope scope)
        {
            foreach (DefinitionPart element in scope.Elements)
            {
                AddElement(builder, element);
            }
        }

        /// <summary>
        ///   Adds the structure. Which can contain another structure or line.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="element">Element to add to the builder.</param>
        private static void AddStructure([NotNull] DataDefinitionBuilder builder, [NotNull] DefinitionPart element)
        {
            var line = element as DefinitionLine;
            // A three-part line names an existing structure type by its second part rather than
            // declaring its fields inline.
            if (line != null && line.Elements.Count == 3)
            {
                // Structures defined as 'struct struct.raw.header h01'?
                IEnumerable<DefinitionPart> structure = Gml.GmlTypes.Instance.GetStructure((string)line.Elements[1]);
                // No element-count string means the structure is not an array and gets count 0.
                int numberOfElements = line.NameElement.NumberOfElementsString != null
                                           ? int.Parse(line.NameElement.NumberOfElementsString, System.Globalization.CultureInfo.InvariantCulture)
                                           : 0;
                // When the named type is not known, control falls through to the scope branch, and
                // a plain line then ends in the exception below.
                if (structure != null)
                {
                    // Start and end markers must stay paired, because the writer matches them when
                    // producing the description again.
                    builder.Add(FieldType.StructureStart, FieldPurpose.Normal, numberOfElements, line.NameElement.Name);
                    foreach (DefinitionPart e in structure)
                    {
                        AddElement(builder, e);
                    }

                    builder.Add(FieldType.StructureEnd, FieldPurpose.Normal, 0, string.Empty);
                    return;
                }
            }

            var scope = element as DefinitionScope;
            if (scope != null)
            {
                var nameElement = DefinitionElement.Create(scope.Name);

                builder.Add(FieldType.StructureStart, FieldPurpose.Normal, nameElement.NumberOfElements, nameElement.Name);
                foreach (DefinitionPart e in scope.Elements)
                {
                    AddElement(builder, e);
                }

                builder.Add(FieldType.StructureEnd, FieldPurpose.Normal, 0, string.Empty);
                return;
            }

            throw new InvalidOperationException("Unknown structure definition.");
        }

        /// <summary>
        ///   Adds the element.
        /// </summary>
        /// <param name="builder">Builder to add the element to.</param>
        /// <param name="element">Element to add to the builder.</param>
        private static void AddElement([NotNull] DataDefinitionBuilder builder, [NotNull] DefinitionPart element)
        {
            // Enumerations and structures are checked before the line cast, because they may be
            // scopes rather than lines.
            if (element.Definition == Enum)
            {
                PosDescriptionReader.BuildEnum(builder, element);
                return;
            }

            if (element.Definition == Struct)
            {
                AddStructure(builder, element);
                return;
            }

            var line = element as DefinitionLine;
            if (line == null)
            {
                throw new InvalidOperationException("Invalid construct in the POS-file definition.");
            }

            FieldType fieldType = PosDescriptionReader.GetFieldType(element.Definition);
            FieldPurpose purpose = PosDescriptionReader.GetPurpose(line);
            int arrayElements = line.NameElement.NumberOfElements;
            string name = line.NameElement.Name;

            // Only arrays get the extra byte; a single char stays one byte.
            if (arrayElements > 0)
            {
                // One additional terminating NULL when string.
                if (fieldType == FieldType.SChar || fieldType == FieldType.UChar)
                {
                    arrayElements++;
                }
            }

            builder.Add(new Field(fieldType, purpose, arrayElements, name));
        }

        #endregion
    }
}
