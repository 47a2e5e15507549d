/*
 * Writes one entry of a cpio archive into a shared output stream. The constructor writes the
 * entry's header at the current position and records where it started and how long it was. Data
 * written afterwards goes straight to the underlying stream. Close goes back, rewrites the header
 * with the size of the data written, moves back to the end and calls the unlock callback so the
 * owning writer can start the next entry.
 */
using System;
using System.IO;
using JetBrains.Annotations;

namespace Drametix.SlimPos.Cpio
{
   internal sealed class CpioFileStream : Stream
   {
      [NotNull]
      private readonly Action m_Unlock;
      [NotNull]
      private readonly CpioHeader m_Header;
      [NotNull]
      private readonly Stream m_Stream;
      /// <summary>
      /// Where the header begins; Close seeks back here to rewrite it.
      /// </summary>
      private readonly long m_InitialPosition;
      private readonly long m_HeaderLength;
      private bool m_Closed;

      public CpioFileStream([NotNull] Stream stream, [NotNull] CpioHeader header, [NotNull] Action unlock)
      {
         m_Unlock = unlock.NotNull("unlock");
         m_Header = header.NotNull("header");
         m_Stream = stream.NotNull("stream");
         m_InitialPosition = stream.Position;

         header.Write(stream);
         // Measured rather than assumed: a start of 1000 with the header ending at 1110 gives 110.
         m_HeaderLength = stream.Position - m_InitialPosition;
      }

      #region Overrides of Stream

      /// <inheritdoc />
      public override bool CanRead
      {
         get { return false; }
      }

      /// <inheritdoc />
      public override bool CanSeek
      {
         get { return false; }
      }

      /// <inheritdoc />
      public override bool CanWrite
      {
         get { return true; }
      }

      /// <inheritdoc />
      public override long Length
      {
         // Counts the data written so far: with a start of 1000 and a 110-byte header, an
         // underlying position of 1610 gives 500.
         get { return m_Stream.Position - m_InitialPosition - m_HeaderLength; }
      }

      /// <inheritdoc />
      public override long Position
      {
         get { return Length; }
         set { throw new NotSupportedException(); }
      }

      /// <inheritdoc />
      public override void Flush()
      {
         // Passes the flush through to the underlying stream.
         m_Stream.Flush();
      }

      /// <inheritdoc />
      public override long Seek(long offset, SeekOrigin origin)
      {
         throw new NotSupportedException();
      }

      /// <inheritdoc />
      public override void SetLength(long value)
      {
         throw new NotSupportedException();
      }

      /// <inheritdoc />
      public override int Read(byte[] buffer, int offset, int count)
      {
         throw new NotSupportedException();
      }

      /// <inheritdoc />
      public override void Write(byte[] buffer, int offset, int count)
      {
         m_Stream.Write(buffer, offset, count);
      }

      public override void Close()
      {
         if (m_Closed)
         {
            return;
         }
         m_Closed = true;

         long length = Length;

         // Needs a seekable underlying stream even though this stream reports CanSeek as false.
         // The rewritten header must be exactly as long as the first one, or it would overwrite
         // data.
         m_Stream.Seek(m_InitialPosition, SeekOrigin.Begin);
         m_Header.WithFileSize(length).Write(m_Stream);

         // Skips past the data just written so the next entry's header lands after it.
         m_Stream.Seek(length, SeekOrigin.Current);

         // Runs only on the first Close; later calls return early.
         m_Unlock();
      }

      #endregion
   }
}
