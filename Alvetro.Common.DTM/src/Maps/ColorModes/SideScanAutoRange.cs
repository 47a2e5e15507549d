/*
 * Subtracts rangeIntensity.getvalue(range) from each intensity, removing a range-dependent level.
 * With no GainArray assigned the intensity is unchanged, and int.MinValue no-data is returned as
 * is.
 */
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
 public class SideScanAutoRange : ColorFilter
 {
  public GainArray rangeIntensity = null;
  string _name = "";

  public SideScanAutoRange(string name)
  {
   _name = name;
  }

  public override int getIntensity(int intensity, int angle, int range, int head)
  {
   int val = 0;
   if (intensity == int.MinValue) return int.MinValue;

   if (rangeIntensity != null)
		 val = rangeIntensity.getvalue(range);

   return (intensity - val);
  }

  public override string ToString()
  {
   return "Range " + _name;
  }

 }
}
