/*
 * Returns the intensity unchanged and ignores angle, range and head; the no-data value
 * int.MinValue also passes straight through.
 */
namespace Alvetro.Common.DTM.Maps.ColorModes
{
 /// <summary>
 /// simple raw intensity
 /// </summary>
 public class RawIntensityColor : ColorFilter
 {
  public override int getIntensity(int intensity, int angle, int range, int head)
  {
   if (intensity == int.MinValue) return int.MinValue;

   return intensity;
  }
  public override string ToString()
  {
   return "Raw Intensity";
  }
 }

}
