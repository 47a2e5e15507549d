/*
 * Holds one immutable sub-sea depth sample with its time; ToString prints the depth nine
 * characters wide with three decimals after the timestamp.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixSubSeaDepth : StarfixTimeBase
   {
      public readonly double SubSeaDepth;

      internal StarfixSubSeaDepth(DateTime time, double subSeaDepth) : base(time)
      {
         SubSeaDepth = subSeaDepth;
      }

      public override string ToString()
      {
         return string.Format(CultureInfo.CurrentCulture, "{0} {1,9:F3}", base.ToString(), SubSeaDepth);
      }
   }
}
