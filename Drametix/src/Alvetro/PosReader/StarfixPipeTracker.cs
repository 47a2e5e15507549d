/*
 * Represents one pipe tracker record: its time, whether its processing flags marked it rejected,
 * three offsets, an easting, northing and water depth, and a quality value, all fixed at
 * construction.
 */
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixPipeTracker : StarfixTimeBase
   {
      /// <summary>
      /// Kept as data instead of being filtered out, because StarfixPipeTrackerReader yields
      /// rejected records too.
      /// </summary>
      public readonly bool Rejected;
      public readonly double Dx;
      public readonly double Dy;
      public readonly double Dz;
      public readonly double Northing;
      public readonly double Easting;
      public readonly double WaterDepth;
      public readonly double Quality;

      internal StarfixPipeTracker(System.DateTime time,
                                  bool rejected,
                                  double dX,
                                  double dY,
                                  double dZ,
                                  double easting,
                                  double northing,
                                  double waterDepth,
                                  double quality
         ) : base(time)
      {
         Rejected = rejected;
         Dx = dX;
         Dy = dY;
         Dz = dZ;
         Easting = easting;
         Northing = northing;
         WaterDepth = waterDepth;
         Quality = quality;
      }

      public override string ToString()
      {
         // Rejected is left-aligned in five characters so True and False line up; the numbers
         // follow with three decimals.
         return string.Format(CultureInfo.CurrentCulture, "{0} {1,-5} {2,7:F3} {3,7:F3} {4,7:F3} {5,10:F3} {6,11:F3} {7,7:F3} {8,7:F3}", base.ToString(), Rejected, Dx, Dy, Dz, Easting, Northing, WaterDepth, Quality);
      }
   }
}
