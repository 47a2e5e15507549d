/*
 * Defines a grid value source with three variants whose getMapValue returns 0 for every
 * coordinate; they differ only in the label from ToString.
 */
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public abstract class IntensityMapType
	{
		/// <summary>
		/// Returns the value at grid cell (x, y), with int.MinValue used as the no-data marker.
		/// </summary>
		public abstract int getMapValue(int x, int y);
	}

  public class IntensityMap : IntensityMapType
  {
   public override int getMapValue(int x, int y)
   {
    int val = 0;

    if (val == int.MinValue) return int.MinValue;

    return val;
   }
   public override string ToString()
   {
    return "Intensity";
   }
  }
 

	public class RangeMap : IntensityMapType
	{
		public override int getMapValue(int x, int y)
		{
			int val = 0;

			if (val == int.MinValue) return int.MinValue;

			return val;
		}

		public override string ToString()
		{
			return "Range";
		}
	}


	public class AngleMap : IntensityMapType
	{
		public override int getMapValue(int x, int y)
		{
			int val = 0;

			if (val == int.MinValue) return int.MinValue;

			return val;
		}

		
		public override string ToString()
		{
			return "Angle";
		}
	}
}
