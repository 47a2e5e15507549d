/*
 * Computes a layout of offsets, sizes and alignment for an ordered list of field descriptors and
 * packages it as a DataDefinition. Callers call Start, then Add fields in order, optionally call
 * SetVersion, then call Finish. Add keeps a stack of open nesting levels (structures, unions,
 * enumerations, bit fields, array indices and dimensions) and pads each level's running offset to
 * each field's alignment. Once a dynamic array is added, offsets are no longer computed and become
 * -1. The static CreateDataDefinition overloads drive the same builder; the Type-based one walks
 * public properties by reflection and turns nested classes and enums into start/end blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;

using JetBrains.Annotations;

namespace Drametix.MsgFormat
{
	/// <summary>
	/// Holds state between Start and Finish, so one instance builds one definition at a time.
	/// Finish resets it, and Start must be called again before the next Add.
	/// </summary>
	public class DataDefinitionBuilder
	{
		/// <summary>
		/// Parallel to m_Offsets and m_Sizes: the same index describes the same field in all three
		/// lists.
		/// </summary>
		[NotNull]
		private readonly List<Field> m_Fields = new List<Field>();
		[NotNull]
		private readonly List<int> m_Offsets = new List<int>();
		/// <summary>
		/// For a leaf field this is the size of one element. For a block start field it is the
		/// padded size of one instance of the block, filled in when the block closes. End and
		/// enumeration member fields hold 0.
		/// </summary>
		[NotNull]
		private readonly List<int> m_Sizes = new List<int>();
		/// <summary>
		/// Open nesting levels, where index 0 is the whole definition. Entries above m_LevelIndex
		/// are left over from closed levels and are reused.
		/// </summary>
		[NotNull]
		private readonly List<LevelInfo> m_Levels = new List<LevelInfo>();
		/// <summary>
		/// Number of fields added so far, which is also the index the next field will get.
		/// </summary>
		private int m_FieldIndex;
		private int m_LevelIndex;
		/// <summary>
		/// Set after a DynamicArray field; from then on, offsets are -1 and padding is skipped.
		/// </summary>
		private bool m_Dynamic;
		/// <summary>
		/// Upper bound on a leaf field's alignment; a block's alignment comes from its members.
		/// </summary>
		private int m_MaximumAlignment;
		private string m_Version;

		private const int DefaultAlignment = 4;

		/// <summary>
		/// Base size per type, indexed by the FieldType's byte value. Add uses it for leaf sizes,
		/// for leaf alignment and as a new level's starting offset.
		/// </summary>
		private static readonly int[] s_TypeSize = new[]
		{
			0, 0, 1, 1, 2, 2, 4, 4, 4, 8,
			0, 0, 0, 0, 0, 4, 0, 4, 0, 0,
			0, 4, 0, 0, 0, 0, 0, 8, 8
		};

		[PublicAPI]
		public DataDefinitionBuilder() { }

		private static int TypeSize(FieldType type)
		{
			return s_TypeSize[(byte)type];
		}

		/// <summary>
		/// Zero array elements means a scalar, so the single element size is the total. For
		/// example, 3 elements of size 4 give 12, and 0 elements of size 4 give 4.
		/// </summary>
		private static int TotalSize(int numberOfArrayElements, int elementSize)
		{
			if (numberOfArrayElements != 0)
			{
				return numberOfArrayElements * elementSize;
			}
			return elementSize;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Unavoidable")]
		internal void Start(int alignment)
		{
			m_FieldIndex = 0;
			m_Fields.Clear();
			m_Offsets.Clear();
			m_Sizes.Clear();

			m_LevelIndex = 0;
			m_Levels.Clear();
			m_Levels.Add(new LevelInfo(FieldType.StructureStart, 0, 1, 0));
			m_Dynamic = false;
			switch (alignment)
			{
				case 0:
					m_MaximumAlignment = DefaultAlignment;
					break;

				case 1:
				case 2:
				case 4:
				case 8:
				case 16:
					m_MaximumAlignment = alignment;
					break;

				default:
					throw new ArgumentOutOfRangeException("alignment", alignment, "Invalid alignment value, valid values are: 0,1,2,4,8,16");
			}
			// Reset so that a version from an earlier build is not carried over.
			m_Version = String.Empty;
		}

		[PublicAPI]
		public void Start()
		{
			Start(DefaultAlignment);
		}

		[PublicAPI]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Unavoidable")]
		public void Add([NotNull] Field newField)
		{
			ArgumentHelper.AssertNotNull(newField, "newField");

			// m_Levels is empty before the first Start and after each Finish.
			if (m_Levels.Count == 0)
			{
				throw new InvalidOperationException("AddField called without start");
			}
			// A String field must be the last field; Finish relies on this when it enlarges the
			// size.
			if (m_FieldIndex > 0)
			{
				if (m_Fields[m_FieldIndex - 1].FieldType == FieldType.String)
				{
					throw new InvalidOperationException("Can't add fields after a String field");
				}
			}
			// An unnamed StructureStart is allowed only at the top level. Other unnamed fields
			// pass and skip the duplicate check.
			if (String.IsNullOrEmpty(newField.Name))
			{
				if (newField.FieldType == FieldType.StructureStart)
				{
					if (m_LevelIndex != 0)
					{
						throw new ArgumentException("Empty name not allowed", "newField");
					}
				}
			}
			else
			{
				// Fields named "deleted" skip the duplicate check, so that name may repeat. The
				// scan starts at the current level's start field, and checkLevel follows nesting
				// through start and end types so names are compared ordinally at one depth only.
				if (!newField.Name.Equals("deleted", StringComparison.Ordinal))
				{
					int checkLevel = m_LevelIndex;
					for (int checkLoop = m_Levels[m_LevelIndex].StartIndex; checkLoop < m_FieldIndex; checkLoop++)
					{
						Field checkField = m_Fields[checkLoop];
						if (checkField.FieldType == FieldType.StructureStart || checkField.FieldType == FieldType.UnionStart || checkField.FieldType == FieldType.EnumerationStart || checkField.FieldType == FieldType.BitFieldStart || checkField.FieldType == FieldType.ArrayIndexStart || checkField.FieldType == FieldType.Dimension)
						{
							checkLevel++;
						}
						else if (checkField.FieldType == FieldType.StructureEnd || checkField.FieldType == FieldType.UnionEnd || checkField.FieldType == FieldType.EnumerationEnd || checkField.FieldType == FieldType.BitFieldEnd || checkField.FieldType == FieldType.ArrayIndexEnd)
						{
							checkLevel--;
						}
						if (checkLevel == m_LevelIndex)
						{
							if (newField.Name.Equals(checkField.Name, StringComparison.Ordinal))
							{
								throw new InvalidOperationException("There is already a field with the same name: " + newField.Name);
							}
						}
					}
				}
			}
			// Rejects Unknown types other than Align fields and any type past ArrayIndexEnd. It
			// also rejects an end field at the root, one whose value is not its level's start type
			// plus one, or one that would close a level with no members.
			if (newField.FieldType == FieldType.Unknown && newField.FieldPurpose != FieldPurpose.Align ||
				(newField.FieldType == FieldType.StructureEnd || newField.FieldType == FieldType.UnionEnd || newField.FieldType == FieldType.EnumerationEnd || newField.FieldType == FieldType.BitFieldEnd || newField.FieldType == FieldType.ArrayIndexEnd) &&
				(m_LevelIndex == 0 || m_Levels[m_LevelIndex].FieldType != newField.FieldType - 1 || m_Levels[m_LevelIndex].StartIndex == m_FieldIndex - 1) ||
				newField.FieldType > FieldType.ArrayIndexEnd)
			{
				throw new InvalidOperationException("Type value not valid at this time");
			}
			if (newField.FieldType == FieldType.StructureStart || newField.FieldType == FieldType.UnionStart || newField.FieldType == FieldType.EnumerationStart || newField.FieldType == FieldType.BitFieldStart || newField.FieldType == FieldType.ArrayIndexStart || newField.FieldType == FieldType.Dimension)
			{
				// Enumerations and bit fields may hold only members, never nested blocks.
				if (m_Levels[m_LevelIndex].FieldType == FieldType.EnumerationStart || m_Levels[m_LevelIndex].FieldType == FieldType.BitFieldStart)
				{
					throw new InvalidOperationException("No nesting allowed for " + m_Levels[m_LevelIndex].FieldType);
				}
				// Opening a level reuses or appends a LevelInfo, starts its offset at the type's
				// base size and its alignment at 1. A Dimension instead continues at the parent's
				// offset. Start fields get placeholder offset and size until the level closes.
				m_LevelIndex++;
				if (m_Levels.Count <= m_LevelIndex)
				{
					m_Levels.Add(new LevelInfo());
				}
				m_Levels[m_LevelIndex].FieldType = newField.FieldType;
				m_Levels[m_LevelIndex].Offset = TypeSize(newField.FieldType);
				m_Levels[m_LevelIndex].Alignment = 1;
				if (newField.FieldType == FieldType.Dimension)
				{
					m_Levels[m_LevelIndex].Offset = m_Levels[m_LevelIndex - 1].Offset;
				}
				m_Levels[m_LevelIndex].StartIndex = m_FieldIndex;
				m_Fields.Add(newField);
				m_Offsets.Add(0);
				m_Sizes.Add(0);
			}
			else
			{
				int baseType = 0;
				int fieldAlignment;
				int fieldIndex;
				if (newField.FieldType == FieldType.StructureEnd || newField.FieldType == FieldType.UnionEnd || newField.FieldType == FieldType.EnumerationEnd || newField.FieldType == FieldType.BitFieldEnd || newField.FieldType == FieldType.ArrayIndexEnd)
				{
					// The closed block's alignment is the strictest alignment among its members.
					fieldAlignment = m_Levels[m_LevelIndex].Alignment;
					if (newField.FieldType == FieldType.UnionEnd)
					{
						// All union members sit at the same offset, so the union's size is that of
						// its largest member, counting array lengths. For example, members of
						// total size 4 and 12 give 12. Enumeration members have no size and are
						// skipped.
						int unionSize = 0;
						for (int unionFieldIndex = m_Levels[m_LevelIndex].StartIndex + 1; unionFieldIndex < m_FieldIndex; unionFieldIndex++)
						{
							Field unionField = m_Fields[unionFieldIndex];
							if (unionField.FieldType != FieldType.EnumerationMember)
							{
								int thisSize = TotalSize(unionField.NumberOfArrayElements, m_Sizes[unionFieldIndex]);
								if (thisSize > unionSize)
								{
									unionSize = thisSize;
								}
							}
						}
						m_Levels[m_LevelIndex].Offset = unionSize;
					}
					// Padding the block to its own alignment keeps the elements of an array of it
					// aligned. For example, offset 10 with alignment 4 becomes 12.
					if (!m_Dynamic)
					{
						int alignDoff = m_Levels[m_LevelIndex].Offset % fieldAlignment;
						if (alignDoff != 0)
						{
							m_Levels[m_LevelIndex].Offset += fieldAlignment - alignDoff;
						}
					}
					// The padded size goes on the block's start field, which from here on is
					// placed in the parent like a leaf.
					fieldIndex = m_Levels[m_LevelIndex].StartIndex;
					m_Sizes[fieldIndex] = m_Levels[m_LevelIndex].Offset;
					m_LevelIndex--;
				}
				else if (newField.FieldPurpose == FieldPurpose.Align)
				{
					// An Align field with 0 elements aligns to the level's alignment so far;
					// otherwise its element count is used as the alignment. It takes no space of
					// its own.
					fieldAlignment = newField.NumberOfArrayElements == 0 ? m_Levels[m_LevelIndex].Alignment : newField.NumberOfArrayElements;
					fieldIndex = m_FieldIndex;
				}
				else if (newField.FieldType == FieldType.EnumerationMember)
				{
					// Enumeration members take the level's alignment and occupy no space.
					fieldAlignment = m_Levels[m_LevelIndex].Alignment;
					fieldIndex = m_FieldIndex;
				}
				else
				{
					// Leaf alignment is the base size capped at m_MaximumAlignment, with a minimum
					// of 1. For example, base size 8 with a maximum of 4 aligns to 4.
					baseType = TypeSize(newField.FieldType);
					fieldAlignment = baseType > m_MaximumAlignment ? m_MaximumAlignment : baseType;
					if (fieldAlignment == 0)
					{
						fieldAlignment = 1;
					}
					fieldIndex = m_FieldIndex;
				}
				// Example: a level offset of 6 with alignment 4 gives 6 % 4 = 2, so the offset
				// moves to 8.
				if (!m_Dynamic)
				{
					int alignDoff = m_Levels[m_LevelIndex].Offset % fieldAlignment;
					if (alignDoff != 0)
					{
						m_Levels[m_LevelIndex].Offset += fieldAlignment - alignDoff;
					}
				}
				// The level's alignment rises to its strictest member.
				if (m_Levels[m_LevelIndex].Alignment < fieldAlignment)
				{
					m_Levels[m_LevelIndex].Alignment = fieldAlignment;
				}
				m_Fields.Add(newField);
				m_Offsets.Add(0);
				m_Sizes.Add(baseType);
				// A Dimension wraps exactly one element and closes on its own after it. The
				// dimension's size becomes that element's total size, and the parent continues
				// from the dimension's offset and takes on its alignment. Placement then continues
				// with the dimension field itself, and nested dimensions unwind one per iteration.
				while (m_LevelIndex > 0 && m_Levels[m_LevelIndex].FieldType == FieldType.Dimension)
				{
					m_Sizes[m_Levels[m_LevelIndex].StartIndex] = TotalSize(m_Fields[fieldIndex].NumberOfArrayElements, m_Sizes[fieldIndex]);
					m_Offsets[fieldIndex] = m_Levels[m_LevelIndex].Offset;
					fieldIndex = m_Levels[m_LevelIndex].StartIndex;
					m_Levels[m_LevelIndex - 1].Offset = m_Levels[m_LevelIndex].Offset;
					m_Levels[m_LevelIndex - 1].Alignment = Math.Max(m_Levels[m_LevelIndex - 1].Alignment, m_Levels[m_LevelIndex].Alignment);
					m_LevelIndex--;
				}
				// Enumeration members get no offset. In a union the level offset does not advance,
				// so every member starts at the same place. Elsewhere the offset advances by the
				// total size; for example, offset 8 plus 3 elements of size 4 gives 20.
				if (m_Fields[fieldIndex].FieldType != FieldType.EnumerationMember)
				{
					m_Offsets[fieldIndex] = m_Dynamic ? -1 : m_Levels[m_LevelIndex].Offset;
					// Once dynamic, the level offset stays -1, so later fields also get -1.
					if (m_Dynamic)
					{
						m_Levels[m_LevelIndex].Offset = -1;
					}
					else if (m_Levels[m_LevelIndex].FieldType != FieldType.UnionStart)
					{
						m_Levels[m_LevelIndex].Offset += TotalSize(m_Fields[fieldIndex].NumberOfArrayElements, m_Sizes[fieldIndex]);
					}
				}
				// After dimensions unwind, fieldIndex may point to a wrapping start field, so the
				// check looks at the field just before that.
				if (newField.FieldPurpose == FieldPurpose.DynamicArray)
				{
					if (fieldIndex == 0 || m_Fields[fieldIndex - 1].FieldPurpose != FieldPurpose.ArrayReference)
					{
						throw new InvalidOperationException("Dynamic Array fields must be preceded by an Array Reference field");
					}
					m_Dynamic = true;
				}
			}
			// Incremented last so that m_FieldIndex - 1 referred to the previous field during the
			// checks above.
			m_FieldIndex++;
		}

		[PublicAPI]
		public void Add(FieldType type, FieldPurpose purpose, int numberOfArrayElements, [NotNull] string name)
		{
			ArgumentHelper.AssertNotNull(name, "name");

			Add(new Field(type, purpose, numberOfArrayElements, name));
		}

		[PublicAPI]
		public void Add([NotNull] IEnumerable<Field> fields)
		{
			foreach (Field field in fields.NotNull("fields"))
			{
				Add(field);
			}
		}

		[PublicAPI]
		public void Add([NotNull] DataDefinition definition)
		{
			ArgumentHelper.AssertNotNull(definition, "definition");

			Add(definition.RawFields);
		}

		[PublicAPI]
		public void Add([NotNull] DataDefinition definition, int numberOfArrayElements, [CanBeNull] string name)
		{
			ArgumentHelper.AssertNotNull(definition, "definition");

			if (!String.IsNullOrEmpty(name))
			{
				Add(new Field(FieldType.StructureStart, FieldPurpose.Normal, numberOfArrayElements, name));
			}
			else if (numberOfArrayElements != 0)
			{
				throw new ArgumentException("Must specify a name if defining an array", "numberOfArrayElements");
			}
			Add(definition);
			if (!String.IsNullOrEmpty(name))
			{
				Add(new Field(FieldType.StructureEnd));
			}
		}

		[PublicAPI]
		public void SetVersion([NotNull] string version)
		{
			ArgumentHelper.AssertNotNull(version, "version");
			ArgumentHelper.AssertStringLength(version, "version", 7, 7);

			if (m_Levels.Count == 0)
			{
				throw new InvalidOperationException("AddField called without start");
			}
			m_Version = version;
		}

		[PublicAPI, NotNull]
		public DataDefinition Finish()
		{
			if (m_Levels.Count == 0)
			{
				throw new InvalidOperationException("AddField called without start");
			}
			if (m_LevelIndex != 0)
			{
				throw new InvalidOperationException("Unclosed " + m_Levels[m_LevelIndex].FieldType);
			}
			if(!m_Dynamic)
			{
				int alignDoff = m_Levels[0].Offset % m_Levels[0].Alignment;
				if (alignDoff != 0)
				{
					m_Levels[0].Offset += m_Levels[0].Alignment - alignDoff;
				}
			}
			int size = m_Levels[0].Offset;
			// A dynamic definition reports the fixed size 65535 instead of the computed one. A
			// trailing String adds a fixed 32768 to the computed size.
			if (m_Dynamic)
			{
				size = 65535;
			}
			else if (m_FieldIndex > 0)
			{
				if (m_Fields[m_FieldIndex - 1].FieldType == FieldType.String)
				{
					size += 32768;
				}
			}
			DataDefinition definition = new DataDefinition(m_Fields, m_Offsets, m_Sizes,
				m_FieldIndex, size, m_Levels[0].Alignment, m_Version);
			// Resets the builder, so Start must be called before the next Add.
			m_Dynamic = false;
			m_FieldIndex = 0;
			m_LevelIndex = 0;
			m_Fields.Clear();
			m_Levels.Clear();
			return definition;
		}

		[PublicAPI, NotNull]
		public static DataDefinition CreateDataDefinition([NotNull] params Field[] fields)
		{
			DataDefinitionBuilder builder = new DataDefinitionBuilder();

			builder.Start();
			if (fields.NotNull("fields").Length > 0)
			{
				builder.Add(fields);
			}
			return builder.Finish();
		}

		[PublicAPI, NotNull]
		public static DataDefinition CreateDataDefinition<T>()
		{
			return CreateDataDefinition(typeof(T));
		}

		[PublicAPI, NotNull]
		public static DataDefinition CreateDataDefinition([NotNull] Type type)
		{
			ArgumentHelper.AssertNotNull(type, "type");
			EnsureIsDescribedData(type);

			Stack<Type> typeStack = new Stack<Type>();
			DataDefinitionBuilder builder = new DataDefinitionBuilder();

			typeStack.Push(type);
			builder.Start();
			if (type.IsEnum)
			{
				AppendEnumerationMembers(builder, type);
			}
			else
			{
				AppendStructureMembers(builder, typeStack, type);
			}

			DataDefinition definition = builder.Finish();

			typeStack.Pop();
			return definition;
		}

		/// <summary>
		/// Throws InvalidOperationException naming the type. AppendStructureMembers catches that
		/// exception type to add the property's context.
		/// </summary>
		private static void EnsureIsDescribedData([NotNull] MemberInfo type)
		{
			if (!Attribute.IsDefined(type, typeof(DescribedDataAttribute)))
			{
				string message = "Could not create a description for the type specified (" + type.Name + "), as it was not decorated with the DescribedDataAttribute";
				throw new InvalidOperationException(message);
			}
		}

		private static void AppendStructure([NotNull] DataDefinitionBuilder dataDefinitionBuilder, [NotNull] Stack<Type> typeStack, [NotNull] Type type, [NotNull] string name, FieldPurpose purpose, int arraySize)
		{
			// A type already on the stack would contain itself directly or indirectly, so its
			// description would never end.
			EnsureIsDescribedData(type);
			if (!typeStack.Contains(type))
			{
				typeStack.Push(type);
			}
			else
			{
				string message = String.Format(CultureInfo.InvariantCulture, "The specified property, {0}, causes a recursive format definition", name);
				throw new InvalidOperationException(message);
			}
			// The members go between StructureStart and StructureEnd, so the builder lays them out
			// as a nested block with offsets relative to that block.
			Field startField = new Field(FieldType.StructureStart, purpose, arraySize, name);
			Field endField = new Field(FieldType.StructureEnd);
			dataDefinitionBuilder.Add(startField);
			AppendStructureMembers(dataDefinitionBuilder, typeStack, type);
			dataDefinitionBuilder.Add(endField);
			typeStack.Pop();
		}

		[NotNull]
		private static IEnumerable<PropertyInfo> GetPropertiesFor([NotNull] Type type)
		{
			if (type.BaseType != typeof(object) && type.BaseType != typeof(ValueType) && type.BaseType != null)
			{
				foreach (PropertyInfo info in GetPropertiesFor(type.BaseType))
				{
					yield return info;
				}
			}
			foreach (PropertyInfo info in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.DeclaredOnly))
			{
				yield return info;
			}
			if (type.HasAttribute<AlignAttribute>())
			{
				yield return null;
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "It is COMPLEX!")]
		private static void AppendStructureMembers([NotNull] DataDefinitionBuilder dataDefinitionBuilder, [NotNull] Stack<Type> typeStack, [NotNull] Type type)
		{
			IEnumerable<PropertyInfo> propertyInfos = GetPropertiesFor(type);

			foreach (PropertyInfo property in propertyInfos)
			{
				// The null marker becomes an Align field with 0 elements, which pads to the
				// structure's alignment so far.
				if (property == null)
				{
					dataDefinitionBuilder.Add(FieldType.Unknown, FieldPurpose.Align, 0, String.Empty);
				}
				else
				{
					// Properties with ExcludeFieldAttribute are left out of the layout.
					if (Attribute.IsDefined(property, typeof(ExcludeFieldAttribute)))
					{
						continue;
					}

					Type thisType = property.PropertyType;
					FieldAttribute attribute = GetFieldAttribute(property);
					bool requiresArraySize = true;
					int arraySize = attribute.NumberOfArrayElements;
					FieldPurpose purpose = attribute.Purpose;
					string name = FieldName(attribute, property.Name);

					// Arrays describe their element type and need a size. A string without a size
					// becomes a String field, which must come last; a string with a size becomes a
					// char array. Every other type must not give a size.
					if (thisType.IsArray)
					{
						thisType = thisType.GetElementType();
					}
					else if (thisType == typeof(string))
					{
						if (arraySize == 0)
						{
							thisType = typeof(string);
							requiresArraySize = false;
						}
						else
						{
							thisType = typeof(char);
						}
					}
					else
					{
						requiresArraySize = false;
					}
					if (requiresArraySize)
					{
						if (arraySize == 0)
						{
							throw new InvalidOperationException(CreateErrorText(property) + "Array fields or fields with the type string must specify their size using the NumberOfArrayElements property on the FieldAttribute");
						}
					}
					else if (arraySize != 0)
					{
						throw new InvalidOperationException(CreateErrorText(property) + "Only array fields and fields with the type string can specify their size using the NumberOfArrayElements property on the FieldAttribute");
					}

					// Enums with an int or uint underlying type become an enumeration or bit field
					// block that lists their members.
					if (thisType.IsEnum)
					{
						Type baseType = Enum.GetUnderlyingType(thisType);
						if (baseType == typeof(int) || baseType == typeof(uint))
						{
							AppendEnumeration(dataDefinitionBuilder, thisType, name, purpose, arraySize);
						}
						else
						{
							// Enums with any other underlying type are described by that underlying type.
							FieldType fieldType = FindFieldType(baseType);
							Field field = new Field(fieldType, purpose, arraySize, name);
							dataDefinitionBuilder.Add(field);
						}
					}
					else
					{
						// Types that FindFieldType does not know are treated as nested structures.
						// For example, a long property reaches AppendStructure, which throws
						// because long lacks DescribedDataAttribute, and the error is rethrown
						// naming the property.
						FieldType fieldType = FindFieldType(thisType);
						if (fieldType != FieldType.Unknown)
						{
							Field field = new Field(fieldType, purpose, arraySize, name);
							dataDefinitionBuilder.Add(field);
						}
						else
						{
							try
							{
								AppendStructure(dataDefinitionBuilder, typeStack, thisType, name, purpose, arraySize);
							}
							catch (InvalidOperationException ex)
							{
								throw new InvalidOperationException(CreateErrorText(property) + "Unknown field type", ex);
							}
						}
					}
				}
			}
		}

		[NotNull]
		private static string FieldName([NotNull] FieldAttribute fieldAttribute, [NotNull] string name)
		{
			// The FieldAttribute's Name, when set, overrides the member name.
			if (!String.IsNullOrEmpty(fieldAttribute.Name))
			{
				return fieldAttribute.Name;
			}
			return name;
		}

		[NotNull]
		private static FieldAttribute GetFieldAttribute([NotNull] ICustomAttributeProvider attributeProvider)
		{
			// A member without FieldAttribute gets a fresh FieldAttribute's default settings.
			return attributeProvider.GetAttribute<FieldAttribute>() ?? new FieldAttribute();
		}

		private static void AppendEnumeration([NotNull] DataDefinitionBuilder dataDefinitionBuilder, [NotNull] Type type, [NotNull] string name, FieldPurpose purpose, int arraySize)
		{
			// Enums with FlagsAttribute become bit fields and other enums become enumerations;
			// both need DescribedDataAttribute.
			EnsureIsDescribedData(type);
			bool isBitField = Attribute.IsDefined(type, typeof(FlagsAttribute));
			Field startField = new Field(isBitField ? FieldType.BitFieldStart : FieldType.EnumerationStart, purpose, arraySize, name);
			Field endField = new Field(isBitField ? FieldType.BitFieldEnd : FieldType.EnumerationEnd);
			dataDefinitionBuilder.Add(startField);
			AppendEnumerationMembers(dataDefinitionBuilder, type);
			dataDefinitionBuilder.Add(endField);
		}

		private static void AppendEnumerationMembers([NotNull] DataDefinitionBuilder dataDefinitionBuilder, [NotNull] Type type)
		{
			// An enum's public static fields are its members. Each value is widened to long and
			// then truncated to int unchecked, so a uint member of 4294967295 becomes -1.
			FieldInfo[] enumMembers = type.GetFields(BindingFlags.Public | BindingFlags.Static);
			foreach (FieldInfo fieldInfo in enumMembers)
			{
				FieldAttribute attribute = GetFieldAttribute(fieldInfo);
				Field field = new Field(FieldType.EnumerationMember, unchecked((int)Convert.ToInt64(fieldInfo.GetValue(null), CultureInfo.InvariantCulture)), FieldName(attribute, fieldInfo.Name));
				dataDefinitionBuilder.Add(field);
			}
		}

		private static FieldType FindFieldType([NotNull] Type type)
		{
			// Types not listed here return Unknown; bool is described as SInt32.
			if (type == typeof(char))
			{
				return FieldType.SChar;
			}
			if (type == typeof(string))
			{
				return FieldType.String;
			}
			if (type == typeof(short))
			{
				return FieldType.SInt16;
			}
			if (type == typeof(int) || type == typeof(bool))
			{
				return FieldType.SInt32;
			}
			if (type == typeof(byte))
			{
				return FieldType.UChar;
			}
			if (type == typeof(ushort))
			{
				return FieldType.UInt16;
			}
			if (type == typeof(uint))
			{
				return FieldType.UInt32;
			}
			if (type == typeof(float))
			{
				return FieldType.Single;
			}
			if (type == typeof(double))
			{
				return FieldType.Double;
			}
			return FieldType.Unknown;
		}

		[NotNull]
		private static string CreateErrorText([NotNull] PropertyInfo property)
		{
			// Prefix for error messages, naming the declaring type, the property and the
			// property's type.
			return String.Format(CultureInfo.InvariantCulture, "Error creating description for {0}.{1}({2})", property.DeclaringType.Name, property.Name, property.PropertyType.Name);
		}

		/// <summary>
		/// One nesting level: its start type, the index of its start field (0 for the root), the
		/// strictest alignment seen so far, and a running offset that can become -1 once the
		/// definition is dynamic.
		/// </summary>
		private class LevelInfo
		{
			[PublicAPI]
			public LevelInfo()
			{

			}

			[PublicAPI]
			public LevelInfo(FieldType fieldType, int startIndex, int alignment, int offset)
			{
				FieldType = fieldType;
				StartIndex = startIndex;
				Alignment = alignment;
				Offset = offset;
			}

			public FieldType FieldType { get; set; }
			public int StartIndex { get; set; }
			public int Alignment { get; set; }
			public int Offset { get; set; }
		}
	}
}
