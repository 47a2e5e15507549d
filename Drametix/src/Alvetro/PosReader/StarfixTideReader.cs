/*
 * Decodes tide records from a posfile: ExtractFields binds the Tide field alongside the base Time
 * and ProcFlags fields, and ConvertRecord wraps each kept record's tide and time in a StarfixTide.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Drametix.MsgFormat;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixTideReader : StarfixPosFileReader<StarfixTide>
   {
      [CanBeNull]
      private DataField m_TideField;

      private StarfixTideReader(){}

      [NotNull, MustUseReturnValue]
      [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
         Justification = "Open returns 'this' and caller needs to Dispose return value")]
      public static IStarfixPosFile<StarfixTide> Create([NotNull] String pathName)
      {
         return new StarfixTideReader().Open(pathName);
      }

      #region Overrides of StarfixPosFileReader<StarfixTide>

      protected internal override void ExtractFields(DescribedData describedData)
      {
         base.ExtractFields(describedData);
         // Same field name that the multibeam reader reads for its per-ping tide.
         m_TideField = describedData.ObtainField("Tide");
      }

      protected override StarfixTide ConvertRecord(DateTime time)
      {
         // Parsed as single precision with the invariant culture, then widened to double.
         var tide = Convert.ToSingle(m_TideField.Value, CultureInfo.InvariantCulture);
         return new StarfixTide(time, tide);
      }

      #endregion
   }
}
