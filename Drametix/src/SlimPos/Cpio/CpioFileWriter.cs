/*
 * Builds a cpio archive in a stream one entry at a time. AddFile hands out a CpioFileStream for a
 * new entry and locks the writer until that stream's Close calls Unlock. The helper overloads
 * write empty, text or copied-file entries and return the writer for chaining, and Close appends
 * the trailer entry.
 */
using System;
using System.IO;
using JetBrains.Annotations;

namespace Drametix.SlimPos.Cpio
{
   internal sealed class CpioFileWriter
   {
      private bool m_IsClosed;
      private readonly Stream m_Stream;
      private int m_Index;
      private bool m_IsLocked;

      public CpioFileWriter([NotNull] Stream stream)
      {
         m_Stream = stream.NotNull("stream");
      }

      [NotNull]
      public CpioFileStream AddFile([NotNull] string fileName)
      {
         ArgumentHelper.AssertNotNull(fileName, "fileName");
         if(m_IsLocked)
            throw new InvalidOperationException("Already writing a file to this CpioFile.");

         // Each entry gets the next number, starting at 1.
         m_Index++;
         // Only one entry can be open at a time, because every entry writes sequentially into the
         // same stream.
         m_IsLocked = true;
         CpioHeader header = new CpioHeader(fileName, m_Index, 1, 2, 0x81B6, 0, 0, 1, 0,
                                            0);
         return new CpioFileStream(m_Stream, header, Unlock);
      }

      [NotNull]
      public CpioFileWriter AddEmptyFile([NotNull] string fileName)
      {
         ArgumentHelper.AssertNotNull(fileName, "fileName");
         // Disposing the stream runs its Close, which patches the header with a size of 0 and
         // unlocks the writer.
         using(AddFile(fileName))
         {
         }
         return this;
      }

      [NotNull]
      public CpioFileWriter AddFileWithTextContent([NotNull] string fileName, [NotNull] string content)
      {
         ArgumentHelper.AssertNotNull(content, "content");
         ArgumentHelper.AssertNotNull(fileName, "fileName");
         using(CpioFileStream fileStream = AddFile(fileName))
         {
            fileStream.WriteString(content);
         }
         return this;
      }

      [NotNull]
      public CpioFileWriter AddFile([NotNull] string fileName, [NotNull] string filePath)
      {
         ArgumentHelper.AssertNotNull(filePath, "filePath");
         ArgumentHelper.AssertNotNull(fileName, "fileName");
         using(CpioFileStream cfStream = AddFile(fileName))
         {
            // The source file closes first; then the entry's Close records the copied length.
            using(FileStream pfStream = File.OpenRead(filePath))
            {
               pfStream.CopyTo(cfStream);
            }
         }

         return this;
      }

      public void Close()
      {
         if(m_IsClosed)
            return;

         // Nothing is written inside the block, so Close records a size of 0 for the trailer entry
         // and also calls Unlock.
         using(new CpioFileStream(m_Stream, CpioHeader.Trailer(0), Unlock))
         {
         }
         // Set only after the trailer is written, so a Close that throws can be called again.
         m_IsClosed = true;
      }

      private void Unlock()
      {
         m_IsLocked = false;
      }
   }
}
