using JetBrains.Annotations;
using System;
using System.Collections.Generic;

namespace Drametix.Alvetro.PosReader
{
   /// <summary>
   /// Reader for reading Starfix POS files.
   /// </summary>
   /// <typeparam name="T">The record type.</typeparam>
   public interface IStarfixPosFile<out T> : IDisposable
      where T : IImmutable
   {
      /// <summary>
      /// Gets the number records in file.
      /// </summary>
      /// <value>
      /// A number one larger than the index of the last item or -1 if unknown.
      /// </value>
      int NumberOfRecordsInFile { get; }

      /// <summary>
      /// Reads all records saved to the specified POS file.
      /// </summary>
      /// <returns>A collection of <see cref="IImmutable"/> instances.</returns>
      /// <exception cref="ObjectDisposedException">Thrown if the reader has been disposed.</exception>
      /// <exception cref="PosReaderException">Thrown if the file could not be read.</exception>
      /// <exception cref="PosRecordFormatException">Thrown if a syntax error is found in a record in the pos file.</exception>
      [NotNull]
      IEnumerable<T> Read();
   }
}
