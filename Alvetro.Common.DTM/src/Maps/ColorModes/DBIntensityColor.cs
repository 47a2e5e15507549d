/*
 * Returns (10 + log10(intensity)) * 90, truncated, so 1000 gives 1170. The no-data value
 * int.MinValue passes through unchanged.
 */
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
 public class DBIntensityColor : ColorFilter
 {
  public override int getIntensity(int intensity, int angle, int range, int head)
  {
   if (intensity == int.MinValue) return int.MinValue;

   return (int)((90 + Math.Log10(intensity) - 80) * 90);
  }
  public override string ToString()
  {
   return "Scaled Intensity";
  }
 }
}
