/*
 * Base for the timestamped record types: holds the record time and formats it as year/month/day
 * with milliseconds, which subclasses put in front of their own ToString output.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public abstract class StarfixTimeBase : IImmutable
   {
      public readonly DateTime Time;

      internal StarfixTimeBase(DateTime time)
      {
         Time = time;
      }

      public override string ToString()
      {
         return string.Format(CultureInfo.CurrentCulture, "{0:yyyy/MM/dd HH:mm:ss.fff}", Time);
      }
   }
}
