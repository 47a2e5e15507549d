/*
 * Decodes pipe tracker records from a posfile. ExtractFields binds the corrected offset, position
 * and depth fields plus Info[4]. ShouldConvert lets every record through, and ConvertRecord stores
 * the base class's rejection verdict in the Rejected flag, so callers see rejected records and
 * decide for themselves.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Drametix.MsgFormat;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixPipeTrackerReader : StarfixPosFileReader<StarfixPipeTracker>
   {
      [CanBeNull]
      private DataField m_DxField;
      [CanBeNull]
      private DataField m_DyField;
      [CanBeNull]
      private DataField m_DzField;
      [CanBeNull]
      private DataField m_NorthingField;
      [CanBeNull]
      private DataField m_EastingField;
      [CanBeNull]
      private DataField m_WaterDepthField;
      /// <summary>
      /// Bound to the Info[4] field; its value becomes the Quality of each record.
      /// </summary>
      [CanBeNull]
      private DataField m_Info4Field;

      private StarfixPipeTrackerReader() { }

      [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
         Justification = "Open returns 'this' and caller needs to Dispose return value")]
      [NotNull, MustUseReturnValue]
      public static IStarfixPosFile<StarfixPipeTracker> Create([NotNull] String pathName)
      {
         // Opening happens inside Create, so a file without the required fields raises before the
         // caller holds a reader.
         return new StarfixPipeTrackerReader().Open(pathName);
      }

      #region Overrides of StarfixPosFileReader<StarfixPipeTracker>

      protected internal override void ExtractFields(DescribedData describedData)
      {
         base.ExtractFields(describedData);
         m_DxField = describedData.ObtainField("CorrDx");
         m_DyField = describedData.ObtainField("CorrDy");
         m_DzField = describedData.ObtainField("CorrDz");
         m_EastingField = describedData.ObtainField("CorrEasting");
         m_NorthingField = describedData.ObtainField("CorrNorthing");
         m_WaterDepthField = describedData.ObtainField("ReducedWaterDepth");
         m_Info4Field = describedData.ObtainField("Info[4]");
      }

      /// <summary>
      /// Overrides the base filter so Read yields every record, rejected or not.
      /// </summary>
      protected override bool ShouldConvert()
      {
         return true;
      }

      protected override StarfixPipeTracker ConvertRecord(DateTime time)
      {
         // Calls the base implementation explicitly to get the ProcFlags verdict without filtering
         // on it; a rejected record gives Rejected = true.
         bool rejected = !base.ShouldConvert();
         double dx = Convert.ToDouble(m_DxField.Value, CultureInfo.InvariantCulture);
         double dy = Convert.ToDouble(m_DyField.Value, CultureInfo.InvariantCulture);
         double dz = Convert.ToDouble(m_DzField.Value, CultureInfo.InvariantCulture);
         double easting = Convert.ToDouble(m_EastingField.Value, CultureInfo.InvariantCulture);
         double northing = Convert.ToDouble(m_NorthingField.Value, CultureInfo.InvariantCulture);
         // Water depth is parsed as single precision, unlike the other values here, and is widened
         // to double in the constructor call.
         var waterDepth = Convert.ToSingle(m_WaterDepthField.Value, CultureInfo.InvariantCulture);
         double quality = Convert.ToDouble(m_Info4Field.Value, CultureInfo.InvariantCulture);
         return new StarfixPipeTracker(time, rejected, dx, dy, dz, easting, northing, waterDepth, quality);
      }

      #endregion
   }
}
