/*
 * Decodes multibeam pings from a posfile. When the file opens, ExtractFields binds the scalar
 * fields, checks that the beam flag, XYZ and optional intensity arrays have the layout the
 * decoders assume, and keeps the record buffer. Read then calls ShouldConvert to drop rejected
 * pings and ConvertRecord for the rest. ConvertRecord reads the scalars through their fields and
 * decodes each array straight from the buffer by byte offset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Drametix.Collections;
using Drametix.MsgFormat;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixMultibeamReader : StarfixPosFileReader<StarfixMultibeam>
   {
      /// <summary>
      /// Bytes per XYZ entry: two 8-byte doubles plus one 4-byte single make 20, and ConvertXyz
      /// steps through the array by this amount.
      /// </summary>
      private const int ExpectedSizeOfXyzRecords = 20;

      [CanBeNull]
      private DataField m_RecordFlagsField;
      [CanBeNull]
      private DataField m_PingCounterField;
      [CanBeNull]
      private DataField m_TideField;
      [CanBeNull]
      private DataField m_BeamFlagsField;
      [CanBeNull]
      private DataField m_IntensityField;
      [CanBeNull]
      private DataField m_XyzField;
      /// <summary>
      /// Record buffer shared by the three array decoders; each one reads at its own field's
      /// defined offset.
      /// </summary>
      [CanBeNull]
      private Byte[] m_Bytes;

      private StarfixMultibeamReader() { }

      [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
         Justification = "Open returns 'this' and caller needs to Dispose return value")]
      [NotNull, MustUseReturnValue]
      public static IStarfixPosFile<StarfixMultibeam> Create([NotNull] String pathName)
      {
         return new StarfixMultibeamReader().Open(pathName);
      }

      #region Overrides of StarfixPosFileReader<StarfixMultibeam>

      protected internal override void ExtractFields(DescribedData describedData)
      {
         base.ExtractFields(describedData);
         // ProcFlags is bound again here so ShouldConvert can read it as multibeam record flags
         // instead of the base class's flags.
         m_RecordFlagsField = describedData.ObtainField("ProcFlags");
         m_PingCounterField = describedData.ObtainField("PingCounter");
         m_TideField = describedData.ObtainField("Tide");
         m_BeamFlagsField = describedData.ObtainField("MBEProcFlags");
         // Beam flags are decoded as 2-byte values, so anything other than a short array is
         // refused at open time rather than misread later.
         if(!m_BeamFlagsField.Field.IsArray || (m_BeamFlagsField.Field.FieldType != FieldType.SInt16))
         {
            throw new InvalidOperationException("Field MBEProcFlags is not an array of shorts");
         }
         m_XyzField = describedData.ObtainField("XYZ");
         if(!m_XyzField.Field.IsArray || (m_XyzField.Field.FieldType != FieldType.StructureStart)
            || (m_XyzField.DefinedField.Size != ExpectedSizeOfXyzRecords))
         {
            throw new InvalidOperationException("Field XYZ is not an array of structures of the right size");
         }
         // Looks up the members of the first entry under XYZ. Only the first three are checked,
         // and they must match what ConvertXyz reads at offsets 0, 8 and 16 of each entry.
         IList<DataField> xyzStructureFields = describedData.ObtainFields(describedData.ObtainFields(m_XyzField)[0]);
         if((xyzStructureFields.Count < 3)
                  || (xyzStructureFields[0].Field.Name != "Easting") || (xyzStructureFields[0].Field.FieldType != FieldType.Double)
                  || (xyzStructureFields[1].Field.Name != "Northing") || (xyzStructureFields[1].Field.FieldType != FieldType.Double)
                  || (xyzStructureFields[2].Field.Name != "WaterDepth") || (xyzStructureFields[2].Field.FieldType != FieldType.Single))
         {
            throw new InvalidOperationException("Field XYZ structures don't contain the expected fields");
         }
         // Intensity is optional; leaving the field null makes ConvertRecord pass null instead of
         // an intensity list.
         if(describedData.HasField("Intensity"))
         {
            m_IntensityField = describedData.ObtainField("Intensity");
            if(!m_IntensityField.Field.IsArray || (m_IntensityField.Field.FieldType != FieldType.SInt16))
            {
               throw new InvalidOperationException("Field Intensity is not an array of shorts");
            }
         }
         else
         {
            m_IntensityField = null;
         }
         // The decoders read this array directly, so it must hold the bytes of the record the
         // reader is positioned on when ConvertRecord runs.
         m_Bytes = describedData.ReadOnlyBufferDirect;
      }

      protected override bool ShouldConvert()
      {
         // Reads the same ProcFlags field as the base class but interprets it with the multibeam
         // record flag type.
         var recordFlags = (MultibeamRecordProcFlags)Convert.ToInt32(m_RecordFlagsField.Value, CultureInfo.InvariantCulture);
         return !recordFlags.IsRejected();
      }

      protected override StarfixMultibeam ConvertRecord(DateTime time)
      {
         var pingCounter = Convert.ToInt32(m_PingCounterField.Value, CultureInfo.InvariantCulture);
         var tide = Convert.ToSingle(m_TideField.Value, CultureInfo.InvariantCulture);
         ImmutableList<short> intensity = m_IntensityField == null
                                             ? null 
                                             : ConvertIntensity();
         // Each ping gets newly allocated arrays for its flags, XYZ entries and intensities.
         return new StarfixMultibeam(time, pingCounter, tide, ConvertBeamFlags(), ConvertXyz(), intensity);
      }

      [NotNull]
      private ImmutableList<bool> ConvertBeamFlags()
      {
         // One flag per array element; true means that beam's flags are not rejected.
         var conversion = new bool[m_BeamFlagsField.Field.NumberOfArrayElements];
         int offset = m_BeamFlagsField.DefinedField.Offset;
         for(int index = 0; index < m_BeamFlagsField.Field.NumberOfArrayElements; index++)
         {
            // Each flag word is 2 bytes, so element 5 starts at offset + 10. BitConverter reads in
            // the machine's byte order.
            var beamFlags = (MultibeamBeamProcFlags)BitConverter.ToUInt16(m_Bytes, offset + (index * 2));
            conversion[index] = !beamFlags.IsRejected();
         }
         return ImmutableList.ToImmutableList(conversion);
      }

      [NotNull]
      private ImmutableList<StarfixBeamXyz> ConvertXyz()
      {
         var conversion = new StarfixBeamXyz[m_XyzField.Field.NumberOfArrayElements];
         int offset = m_XyzField.DefinedField.Offset;
         for(int index = 0; index < m_XyzField.Field.NumberOfArrayElements; index++)
         {
            // Entry start is the field offset plus index × 20. With offset 40, entry 3 starts at
            // 100, so easting is at 100, northing at 108 and depth at 116.
            int internalOffset = offset + (index * ExpectedSizeOfXyzRecords);
            var easting = BitConverter.ToDouble(m_Bytes, internalOffset + 0);
            var northing = BitConverter.ToDouble(m_Bytes, internalOffset + 8);
            var waterDepth = BitConverter.ToSingle(m_Bytes, internalOffset + 16); // float
            conversion[index] = new StarfixBeamXyz(easting, northing, waterDepth);
         }
         return ImmutableList.ToImmutableList(conversion);
      }

      [NotNull]
      private ImmutableList<short> ConvertIntensity()
      {
         var conversion = new short[m_IntensityField.Field.NumberOfArrayElements];
         int offset = m_IntensityField.DefinedField.Offset;
         for(int index = 0; index < m_IntensityField.Field.NumberOfArrayElements; index++)
         {
            // Uses the same 2-byte stride as the beam flags, but reads signed values.
            var intensity = BitConverter.ToInt16(m_Bytes, offset + (index * 2));
            conversion[index] = intensity;
         }
         return ImmutableList.ToImmutableList(conversion);
      }

      #endregion
   }
}
