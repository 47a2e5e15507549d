/*
 * Decodes position records from a posfile: ExtractFields binds CorrEasting and CorrNorthing after
 * the base fields, and ConvertRecord reads both as doubles for each record the base class does not
 * reject.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Drametix.MsgFormat;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixPositionReader : StarfixPosFileReader<StarfixPosition>
   {
      [CanBeNull]
      private DataField m_EastingField;
      [CanBeNull]
      private DataField m_NorthingField;

      private StarfixPositionReader() { }

      [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
         Justification = "Open returns 'this' and caller needs to Dispose return value")]
      [NotNull, MustUseReturnValue]
      public static IStarfixPosFile<StarfixPosition> Create([NotNull] String pathName)
      {
         return new StarfixPositionReader().Open(pathName);
      }

      #region Overrides of StarfixPosFileReader<StarfixPosition>

      protected internal override void ExtractFields(DescribedData describedData)
      {
         // The base call binds Time and ProcFlags, which Read needs for every record.
         base.ExtractFields(describedData);
         m_EastingField = describedData.ObtainField("CorrEasting");
         m_NorthingField = describedData.ObtainField("CorrNorthing");
      }

      protected override StarfixPosition ConvertRecord(DateTime time)
      {
         // Parsed as doubles with the invariant culture, unlike the single-precision parsing of
         // heading, tide and depth values.
         var easting = Convert.ToDouble(m_EastingField.Value, CultureInfo.InvariantCulture);
         var northing = Convert.ToDouble(m_NorthingField.Value, CultureInfo.InvariantCulture);
         return new StarfixPosition(time, easting, northing);
      }

      #endregion
   }
}
