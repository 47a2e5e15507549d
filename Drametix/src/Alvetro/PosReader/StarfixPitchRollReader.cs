/*
 * Decodes pitch and roll records from a posfile: ExtractFields binds CorrPitch and CorrRoll on
 * open, and ConvertRecord turns each record the base class accepts into an immutable
 * StarfixPitchRoll.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Drametix.MsgFormat;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixPitchRollReader : StarfixPosFileReader<StarfixPitchRoll>
   {
      [CanBeNull]
      private DataField m_PitchField;
      [CanBeNull]
      private DataField m_RollField;

      private StarfixPitchRollReader() { }

      [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
         Justification = "Open returns 'this' and caller needs to Dispose return value")]
      [NotNull, MustUseReturnValue]
      public static IStarfixPosFile<StarfixPitchRoll> Create([NotNull] String pathName)
      {
         // Returns the opened reader itself; disposing it closes the posfile.
         return new StarfixPitchRollReader().Open(pathName);
      }

      #region Overrides of StarfixPosFileReader<StarfixPitchRoll>

      protected internal override void ExtractFields(DescribedData describedData)
      {
         base.ExtractFields(describedData);
         m_PitchField = describedData.ObtainField("CorrPitch");
         // A MissingFieldException thrown here is rewrapped by Open as an
         // InvalidOperationException.
         m_RollField = describedData.ObtainField("CorrRoll");
      }

      protected override StarfixPitchRoll ConvertRecord(DateTime time)
      {
         // Both angles are parsed with the invariant culture as single precision, then widened to
         // double.
         var pitch = Convert.ToSingle(m_PitchField.Value, CultureInfo.InvariantCulture);
         var roll = Convert.ToSingle(m_RollField.Value, CultureInfo.InvariantCulture);
         return new StarfixPitchRoll(time, pitch, roll);
      }

      #endregion
   }
}
