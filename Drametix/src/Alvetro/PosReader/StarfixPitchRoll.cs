/*
 * Holds one immutable pitch and roll sample with its timestamp, printed after the base time as two
 * seven-wide columns with three decimals.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixPitchRoll : StarfixTimeBase
   {
      public readonly double Pitch;
      public readonly double Roll;

      internal StarfixPitchRoll(DateTime time, double pitch, double roll) : base(time)
      {
         Pitch = pitch;
         Roll = roll;
      }

      public override string ToString()
      {
         return string.Format(CultureInfo.CurrentCulture, "{0} {1,7:F3} {2,7:F3}", base.ToString(), Pitch, Roll);
      }
   }
}
