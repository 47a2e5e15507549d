/*
 * Ignores the intensity except for the no-data check and returns angle / 1000000, truncated toward
 * zero, so 45,500,000 gives 45.
 */
using Alvetro.Common.DTM.Maps;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
 public class SidescanAngleColor : ColorFilter
 {
  public override int getIntensity(int intensity, int angle, int range, int head)
  {
   if (intensity == int.MinValue) return int.MinValue;
   return angle / 1000000;
  }
  public override string ToString()
  {
   return "Angle [degree]";
  }

 }
}
