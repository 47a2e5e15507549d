/*
 * Decodes heading records from a posfile: StarfixHeadingReader binds the CorrHeading field when
 * the file opens and, for each record the base reader accepts, builds an immutable StarfixHeading
 * from the record's time and that value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Drametix.MsgFormat;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixHeading : StarfixTimeBase
   {
      public readonly double Heading;

      internal StarfixHeading(DateTime time, double heading) : base(time)
      {
         Heading = heading;
      }

      public override string ToString()
      {
         // Appends the heading, right-aligned in seven characters with three decimals, after the
         // base class's timestamp.
         return string.Format(CultureInfo.CurrentCulture, "{0} {1,7:F3}", base.ToString(), Heading);
      }
   }

   [PublicAPI]
   public sealed class StarfixHeadingReader : StarfixPosFileReader<StarfixHeading>
   {
      [CanBeNull]
      private DataField m_HeadingField;

      private StarfixHeadingReader() { }

      [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope",
         Justification = "Open returns 'this' and caller needs to Dispose return value")]
      [NotNull, MustUseReturnValue]
      public static IStarfixPosFile<StarfixHeading> Create([NotNull] String pathName)
      {
         // Construction and opening happen together, so a caller only ever gets a reader bound to
         // a file, and must dispose it.
         return new StarfixHeadingReader().Open(pathName);
      }

      #region Overrides of StarfixPosFileReader<StarfixHeading>

      protected internal override void ExtractFields(DescribedData describedData)
      {
         base.ExtractFields(describedData);
         m_HeadingField = describedData.ObtainField("CorrHeading");
      }

      protected override StarfixHeading ConvertRecord(DateTime time)
      {
         // Parsed with the invariant culture as single precision, then widened to double by the
         // constructor call.
         var heading = Convert.ToSingle(m_HeadingField.Value, CultureInfo.InvariantCulture);
         return new StarfixHeading(time, heading);
      }

      #endregion
   }
}
