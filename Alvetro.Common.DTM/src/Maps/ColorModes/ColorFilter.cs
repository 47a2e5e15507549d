/*
 * Base for filters that turn a sample's intensity, angle, range and head into one value.
 */
namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public abstract class ColorFilter
	{
		public abstract int getIntensity(int intensity, int angle, int range, int head = 0);
	}
}
