/*
 * Returns range * 0.001 truncated, so 12,345 gives 12, unless the intensity is the int.MinValue
 * no-data marker.
 */
namespace Alvetro.Common.DTM.Maps.ColorModes
{
 public class SidescanRangeColor : ColorFilter
 {
  public override int getIntensity(int intensity, int angle, int range, int head)
  {
   if (intensity == int.MinValue) return int.MinValue;
   return (int)(range * 1e-3);
  }
  public override string ToString()
  {
   return "Travel Time [ms]";
  }


 }
}
