/*
 * Holds one immutable tide sample with its time, printed as a seven-wide value with three decimals
 * after the timestamp.
 */
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixTide : StarfixTimeBase
   {
      public readonly double Tide;

      internal StarfixTide(System.DateTime time, double tide) : base(time)
      {
         Tide = tide;
      }

      public override string ToString()
      {
         return string.Format(CultureInfo.CurrentCulture, "{0} {1,7:F3}", base.ToString(), Tide);
      }
   }
}
