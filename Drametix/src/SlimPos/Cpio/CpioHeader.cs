/*
 * Builds, writes and parses headers in the portable ASCII cpio layout, which starts with the
 * "070707" magic and stores every number as an octal string of fixed width. Write emits the magic,
 * seven six-digit fields, the 11-digit time, the name length, the 11-digit size and the
 * NUL-terminated name. Read consumes the same 76 characters in the same order before reading the
 * name. Instances are immutable, so WithFileSize returns a copy for a size known only later, and
 * Trailer builds the entry that ends an archive.
 */
using System;
using System.IO;
using JetBrains.Annotations;

namespace Drametix.SlimPos.Cpio
{
   internal sealed class CpioHeader
   {
      public const Int32 ModeFile = 33206;
      public const Int32 DefaultDev = 1;
      public const Int32 DefaultRDev = 2;

      /// <summary>
      /// Magic prefix of every header; Read returns null whenever the first six characters differ
      /// from it.
      /// </summary>
      private const String OldFormat = "070707";

      [NotNull]
      private readonly String m_Name;

      private readonly Int32 m_Index;
      private readonly Int32 m_Dev;
      private readonly Int32 m_SecondDev;
      private readonly Int32 m_Mode;
      private readonly Int32 m_UniqueIdentifier;
      private readonly Int32 m_GlobalIdentifier;
      private readonly Int32 m_Link;
      private readonly Int64 m_Time;
      private readonly Int64 m_FileSize;

      public CpioHeader(
         [NotNull] String name,
         Int32 index,
         Int32 dev,
         Int32 secondDev,
         Int32 mode,
         Int32 uniqueIdentifier,
         Int32 globalIdentifier,
         Int32 link,
         Int64 time,
         Int64 fileSize)
      {
         m_Name = name.NotNull("name");
         m_Index = index;
         m_Dev = dev;
         m_SecondDev = secondDev;
         m_Mode = mode;
         m_UniqueIdentifier = uniqueIdentifier;
         m_GlobalIdentifier = globalIdentifier;
         m_Link = link;
         m_Time = time;
         m_FileSize = fileSize;
      }

      [NotNull]
      public String Name { get { return m_Name; } }
      
      public Int64 FileSize
      {
         get { return m_FileSize; }
      }

      public void Write([NotNull] Stream stream)
      {
         stream.WriteString(OldFormat);
         // Field order must match Read exactly: the index goes in the slot after the device
         // number, and the second device number comes last among the six-digit fields.
         stream.WriteAsOctalString(m_Dev, 6);
         stream.WriteAsOctalString(m_Index, 6);
         stream.WriteAsOctalString(m_Mode, 6);
         stream.WriteAsOctalString(m_UniqueIdentifier, 6);
         stream.WriteAsOctalString(m_GlobalIdentifier, 6);
         stream.WriteAsOctalString(m_Link, 6);
         stream.WriteAsOctalString(m_SecondDev, 6);
         stream.WriteAsOctalString(m_Time, 11);
         // The stored length counts the NUL appended below, so a name of "a.txt" records 6.
         stream.WriteAsOctalString(m_Name.Length + 1, 6);
         stream.WriteAsOctalString(m_FileSize, 11);
         stream.WriteString(m_Name + '\0');
      }

      [CanBeNull]
      public static CpioHeader Read([NotNull] Stream stream)
      {
         String format = stream.ReadString(6);
         if (format != OldFormat)
         {
            return null;
         }
         String dev = stream.ReadString(6);
         String index = stream.ReadString(6);
         String mode = stream.ReadString(6);
         String uniqueIdentifier = stream.ReadString(6);
         String globalIdentifier = stream.ReadString(6);
         String link = stream.ReadString(6);
         String secondDev = stream.ReadString(6);
         String time = stream.ReadString(11);
         String nameLength = stream.ReadString(6);
         String flength = stream.ReadString(11);
         // Only the name-length and size strings are checked for null. Each field is then parsed
         // in base 8, so the text "000010" yields 8.
         if (nameLength == null || flength == null)
         {
            return null;
         }
         Int32 validIndex = Convert.ToInt32(index, 8);
         Int32 validDev = Convert.ToInt32(dev, 8);
         Int32 validMode = Convert.ToInt32(mode, 8);
         Int32 validNameLength = Convert.ToInt32(nameLength, 8);
         Int64 validFileSize = Convert.ToInt64(flength, 8);
         Int32 validUid = Convert.ToInt32(uniqueIdentifier, 8);
         Int32 validGid = Convert.ToInt32(globalIdentifier, 8);
         Int32 validLink = Convert.ToInt32(link, 8);
         Int32 validSecondDev = Convert.ToInt32(secondDev, 8);
         Int64 validTime = Convert.ToInt64(time, 8);
         // The length read includes the terminating NUL, which TrimEnd removes so that Name
         // matches what Write was given.
         String name = stream.ReadString(validNameLength);
         if (name != null)
         {
            return new CpioHeader(name.TrimEnd('\0'), validIndex, validDev, validSecondDev, validMode, validUid, validGid, validLink, validTime, validFileSize);
         }
         return null;
      }

      [NotNull]
      public static CpioHeader Trailer(Int32 index)
      {
         // Fixed name, a link count of 1 and every other number zero mark the end of the archive.
         return new CpioHeader("TRAILER!!!", index, 0, 0, 0, 0, 0, 1, 0, 0);
      }

      [NotNull]
      public CpioHeader WithFileSize(Int64 fileSize)
      {
         // Every field except the size is carried over unchanged.
         return new CpioHeader(Name, m_Index, m_Dev, m_SecondDev, m_Mode, m_UniqueIdentifier, m_GlobalIdentifier, m_Link, m_Time, fileSize);
      }
   }
}
