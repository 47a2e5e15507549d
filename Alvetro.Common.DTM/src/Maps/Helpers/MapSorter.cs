/*
 * Compares int arrays by element 1 first and element 0 second, so [x, y] pairs sort by y, then x.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.DTM.Maps.Helpers
{
    public class MapSorter : IComparer<int[]>
    {
        public int Compare(int[] a, int[] b)
        {
			var r0 = a[1].CompareTo(b[1]);
			if (r0 != 0) return r0;

			var r1 = a[0].CompareTo(b[0]);
			if (r1 != 0) return r1;
            
			return 0;
        }
    }
}
