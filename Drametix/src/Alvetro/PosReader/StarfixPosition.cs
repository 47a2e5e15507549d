/*
 * Holds one immutable corrected position sample: its time plus an easting and northing, printed as
 * ten- and eleven-wide columns with three decimals after the timestamp.
 */
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixPosition : StarfixTimeBase
   {
      public readonly double Easting;
      public readonly double Northing;

      internal StarfixPosition(System.DateTime time, double easting, double northing) : base(time)
      {
         Easting = easting;
         Northing = northing;
      }

      public override string ToString()
      {
         return string.Format(CultureInfo.CurrentCulture, "{0} {1,10:F3} {2,11:F3}", base.ToString(), Easting, Northing);
      }
   }
}
