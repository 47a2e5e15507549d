/*
 * Returns the median of the truncated x components, with 0 for an empty list. For an even count,
 * the two middle values are averaged by integer division, so 3, 8, 5, 10 sort to 3, 5, 8, 10 and
 * give (5 + 8) / 2 = 6.
 */
using System;
using System.Collections.Generic;

using Alvetro.Common.MGeometry;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public class MedianWeight : RangeAngleFilter
	{
		public override int  getWeightedvalue(List<EVector3D> vals)
		{
			if (vals.Count == 0) return 0;
			if (vals.Count == 1)
				return (int)vals[0].x;

			int[] ps = new int[vals.Count];

			for (int x = 0; x < vals.Count; x++)
				ps[x] = (int)vals[x].x;

			Array.Sort(ps);
			int n = ps.Length;
			if (n % 2 == 0)
			{
				int a = ps[n / 2 - 1];
				int b = ps[n / 2];
				return (a + b) / 2;
			}
			else
				return ps[n / 2];

		}
		public override string ToString()
		{
			return "Use median value";
		}


	}
}
