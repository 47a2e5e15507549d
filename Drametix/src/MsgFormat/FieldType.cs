using JetBrains.Annotations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Drametix.MsgFormat
{
   /// <summary>
   /// Known format types.
   /// </summary>
   [SuppressMessage(
      "Microsoft.Design",
      "CA1027:MarkEnumsWithFlags",
      Justification = "These are increasing numbers, where does FxCop get the idea that they are flags?")]
   public enum FieldType : byte
   {
      /// <summary>
      /// An unknown type. This can be used to store a u-known entity in a database.
      /// </summary>
      Unknown = 0,

      /// <summary>
      /// A ASCII-7/ANSI-8bit null terminated null terminated string.
      /// </summary>
      String = 1,

      /// <summary>
      /// A 8 bit signed integer.
      /// </summary>
      SChar = 2,

      /// <summary>
      /// A 8 bit unsigned integer.
      /// </summary>
      UChar = 3,

      /// <summary>
      /// A 16 bit signed integer.
      /// </summary>
      SInt16 = 4,

      /// <summary>
      /// A 16 bit unsigned integer.
      /// </summary>
      UInt16 = 5,

      /// <summary>
      /// A 32 bits signed integer.
      /// </summary>
      SInt32 = 6,

      /// <summary>
      /// A 32 bit unsigned integer.
      /// </summary>
      UInt32 = 7,

      /// <summary>
      /// A 32 bit IEEE float
      /// </summary>
      Single = 8,

      /// <summary>
      /// A 64  bit IEEE float
      /// </summary>
      Double = 9,

      /// <summary>
      /// A type symbolizing the start of a structure.
      /// </summary>
      StructureStart = 10,

      /// <summary>
      /// A type symbolizing the end of a structure.
      /// </summary>
      StructureEnd = 11,

      /// <summary>
      /// A type symbolizing the start of a union.
      /// </summary>
      UnionStart = 12,

      /// <summary>
      /// A type symbolizing the end of a union.
      /// </summary>
      UnionEnd,

      /// <summary>
      /// A type symbolizing a member in a enumeration.
      /// </summary>
      EnumerationMember,

      /// <summary>
      /// A type symbolizing the start of an enumeration.
      /// </summary>
      EnumerationStart,

      /// <summary>
      /// A type symbolizing the end of an enumeration.
      /// </summary>
      EnumerationEnd,

      /// <summary>
      /// A type symbolizing the start of a bit field.
      /// </summary>
      BitFieldStart,

      /// <summary>
      /// A type symbolizing the end of a bit field.
      /// </summary>
      BitFieldEnd,

      /// <summary>
      /// A type symbolizing the start of a single array index.
      /// </summary>
      ArrayIndexStart,

      /// <summary>
      /// A type that us the end marker for an array cell.
      /// </summary>
      ArrayIndexEnd,

      /// <summary>
      /// Pointer to another field in the message.
      /// </summary>
      Pointer,

      /// <summary>
      /// A type symbolizing one of the dimensions of a multi-dimensional array.
      /// </summary>
      Dimension,

      /// <summary>
      /// A string containing the assembly qualified name of a primitive entity type.
      /// </summary>
      AssemblyQualifiedTypeName = 24,

      /// <summary>
      /// A string containing a unique device alias.
      /// </summary>
      DeviceAlias = 25,

      /// <summary>
      /// Data stored in a well known data format.
      /// </summary>
      WellKnownDataFormat = 26,

      /// <summary>
      /// A 64 bit signed integer.
      /// </summary>
      SInt64 = 27,

      /// <summary>
      /// A 64 bit unsigned integer.
      /// </summary>
      UInt64 = 28,

      /// <summary>
      /// A type that marks the end of the predefined types.
      /// </summary>
      Last = 28
   }
}
