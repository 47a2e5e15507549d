/*
 * Subtracts the angle-dependent level from angleIntensity.getvalue(angle) from each intensity.
 * When no GainArray is assigned, the intensity is returned as is, and int.MinValue no-data passes
 * through.
 */
namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public class SideScanAutoAngle : ColorFilter
	{
		public GainArray angleIntensity;
		string _name = "";
		public SideScanAutoAngle(string name)
		{
			_name = name;
		}

		public override int getIntensity(int intensity, int angle, int range, int head)
		{
			int val = 0;
			if (intensity == int.MinValue) return int.MinValue;


			if (angleIntensity != null)
				val = angleIntensity.getvalue(angle);

			return intensity - val;

		}

		public override string ToString()
		{
			return "Angle " + _name;
		}

	}
}
