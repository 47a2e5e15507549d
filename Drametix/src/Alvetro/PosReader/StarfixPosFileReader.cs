/*
 * Provides the shared posfile reading loop for the typed readers. Open creates a PosFileReader and
 * calls ExtractFields once; there the base binds Time and ProcFlags and each subclass binds its
 * own fields. Read then walks the records, asks ShouldConvert whether to keep each one, converts
 * its time and hands it to ConvertRecord. Dispose closes the posfile and clears the reference,
 * after which Open can succeed again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Drametix.MsgFormat;
using Drametix.SlimPos;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public abstract class StarfixPosFileReader<T> : IStarfixPosFile<T> where T : IImmutable
   {
      [CanBeNull]
      private DataField m_TimeField;
      [CanBeNull]
      private DataField m_ProcFlagsField;
      [CanBeNull]
      private PosFileReader m_PosFileReader;

      [NotNull, MustUseReturnValue]
      protected IStarfixPosFile<T> Open([NotNull] String path)
      {
         ArgumentHelper.AssertNotEmpty(path, "path");
         // One instance holds at most one open posfile, and Dispose must clear it before another
         // can be opened.
         if(m_PosFileReader != null)
         {
            throw new InvalidOperationException("Previously opened posfile must be closed first");
         }
         m_PosFileReader = new PosFileReader(path);
         try
         {
            ExtractFields(m_PosFileReader.Definition);
         }
         catch(MissingFieldException mfe)
         {
            // Rewraps the missing-field error with a hint that the file must be processed first.
            throw new InvalidOperationException("File does not contain required fields, ensure the file has been processed", mfe);
         }
         return this;
      }

      protected abstract T ConvertRecord(DateTime time);

      protected internal virtual void ExtractFields([NotNull] DescribedData describedData)
      {
         ArgumentHelper.AssertNotNull(describedData, "describedData");
         m_TimeField = describedData.ObtainField("Time");
         m_ProcFlagsField = describedData.ObtainField("ProcFlags");
      }

      protected virtual bool ShouldConvert()
      {
         var procFlags = (ProcFlags)Convert.ToInt32(m_ProcFlagsField.Value, CultureInfo.InvariantCulture);
         return !procFlags.IsRejected();
      }

      #region Implementation of IEnumerable

      /// <summary>
      /// An iterator, so nothing is read until enumeration starts. Each enumeration restarts from
      /// the first record, and it needs an open posfile.
      /// </summary>
      public IEnumerable<T> Read()
      {
         if(m_PosFileReader.FirstRecord())
         {
            do
            {
               // Filtering happens before the time is read, so rejected records skip the time
               // conversion.
               if(ShouldConvert())
               {
                  DateTime time = StarfixTime.ToDateTime(Convert.ToDouble(m_TimeField.Value, CultureInfo.InvariantCulture));
                  yield return ConvertRecord(time);
               }
            } while(m_PosFileReader.NextRecord());
         }
      }

      #endregion

      #region Implementation of IDisposable

      public virtual void Dispose()
      {
         if(m_PosFileReader != null)
         {
            m_PosFileReader.Dispose();
            m_PosFileReader = null;
         }
      }

      #endregion

      #region Implementation of IStarfixPosFile<T>

      public int NumberOfRecordsInFile
      {
         get
         {
            if(m_PosFileReader == null)
            {
               throw new InvalidOperationException("No posfile currently open");
            }
            // The total includes records that Read may skip as rejected.
            return m_PosFileReader.TotalRecords;
         }
      }

      #endregion
   }
}
