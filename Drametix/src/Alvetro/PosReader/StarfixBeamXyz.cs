/*
 * Holds one beam's immutable sounding position: easting, northing and water depth, set only by
 * internal code and printed as fixed-width columns with three decimals.
 */
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixBeamXyz : IImmutable
   {
      public readonly double Easting;
      public readonly double Northing;
      public readonly double WaterDepth;

      internal StarfixBeamXyz(double easting, double northing, double waterDepth)
      {
         Easting = easting;
         Northing = northing;
         WaterDepth = waterDepth;
      }

      public override string ToString()
      {
         // Uses the current culture, so the decimal separator follows the machine's locale.
         return string.Format(CultureInfo.CurrentCulture, "{0,10:F3} {1,11:F3} {2,9:F3}", Easting, Northing, WaterDepth);
      }
   }
}
