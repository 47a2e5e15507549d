/*
 * Decodes sub-sea depth records from a posfile by binding CorrSubSeaDepth on open and, for each
 * record the base filter keeps, wrapping its value and time in a StarfixSubSeaDepth.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Drametix.MsgFormat;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixSubSeaDepthReader : StarfixPosFileReader<StarfixSubSeaDepth>
   {
      [CanBeNull]
      private DataField m_SubSeaDepthField;

      private StarfixSubSeaDepthReader() { }

      [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
         Justification = "Open returns 'this' and caller needs to Dispose return value")]
      [NotNull, MustUseReturnValue]
      public static IStarfixPosFile<StarfixSubSeaDepth> Create([NotNull] String pathName)
      {
         // Opens immediately; the returned reader must be disposed to release the posfile.
         return new StarfixSubSeaDepthReader().Open(pathName);
      }

      #region Overrides of StarfixPosFileReader<StarfixSubSeaDepth>

      protected internal override void ExtractFields(DescribedData describedData)
      {
         base.ExtractFields(describedData);
         m_SubSeaDepthField = describedData.ObtainField("CorrSubSeaDepth");
      }

      protected override StarfixSubSeaDepth ConvertRecord(DateTime time)
      {
         // Parsed with the invariant culture as a single, so the stored double carries only single
         // precision.
         var subSeaDepth = Convert.ToSingle(m_SubSeaDepthField.Value, CultureInfo.InvariantCulture);
         return new StarfixSubSeaDepth(time, subSeaDepth);
      }

      #endregion
   }
}
