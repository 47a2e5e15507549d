/*
 * Divides the interval from a to b into consecutive ranges from a list of sizes. Entries of -1
 * share the leftover length equally, and buildSizeList produces such a list. The spacing overload
 * puts gap entries between sizes, splits the whole list, and then drops the gap ranges. Boundaries
 * are rounded to five decimals, so neighbouring ranges share exact values.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
	public class LayoutSplitter
	{

		public static List<LayoutRange> Split(IList<double> sizes, double a, double b, double spacing)
		{
			List<LayoutRange> l1 = Split(insertSpacing(sizes, spacing), a, b);
			return removeSpacingEntries(l1);
		}

		public static List<LayoutRange> Split(IList<double> sizes, double a, double b)
		{
			int numMissing = 0;
			double totalSize = 0;

			for (int i = 0; i < sizes.Count; i++)
			{
				if (sizes[i] < 0)
					numMissing++;
				else
					totalSize += sizes[i];
			}

			double dD = 0;
			double newPerSize = 0;
			// With no -1 entries the fixed sizes are centred: sizes 2 and 3 on 0 to 10 give
			// 2.5-4.5 and 4.5-7.5. With entries 2, -1, -1 each -1 gets 4, giving 0-2, 2-6 and
			// 6-10.
			if (numMissing == 0)
				dD = (b - a - totalSize) / 2;
			else
				newPerSize = (b - a - totalSize) / numMissing;

			var allSizes = new List<double>();
			foreach (double s in sizes)
			{
				double sizeToAdd = s == -1 ? newPerSize : s;
				allSizes.Add(sizeToAdd);
			}
			return buildRanges(a + dD, allSizes);
		}

		private static void add(double d, List<int> v)
		{
			// The value is rounded to five decimals and stored scaled by 100000, so the stored
			// position keeps five decimals. For example, 2.7 gives 270000.
			const int decimals = 100000; // allow for five decimals
			// Positions are held in int after scaling, so they must stay within about ±21474.
			int x = (int)Math.Round(d * decimals);
			v.Add(x);
		}

		private static List<LayoutRange> buildRanges(double x0, List<double> abssizes)
		{
			List<int> list = new List<int>();
			double x = x0;
			add(x0, list);

			for (int i = 0; i < abssizes.Count; i++)
			{
				x += abssizes[i];
				add(x, list);
			}

			List<LayoutRange> newList = new List<LayoutRange>(abssizes.Count);
			for (int i = 1; i < list.Count; i++)
			{
				LayoutRange r = new LayoutRange();
				r.a = list[i-1] / 100000.0;
				r.b = list[i] / 100000.0;
				newList.Add(r);
			}
			return newList;
		}

		private static List<double> insertSpacing(IList<double> sizes, double spacing)
		{
			var l = new List<double>();
			bool notZeroAbove = false;
			// A gap of spacing follows only when the current entry is nonzero and an earlier one
			// was. Otherwise a 0 is inserted, so entries and gaps always alternate. Example: -1,
			// -1 with spacing 1 on 0 to 10 gives 0-4.5 and 5.5-10.
			for (int i = 0; i < sizes.Count; i++)
			{
				bool notZero = sizes[i] != 0;


				if (l.Count > 0)
				{
					if (notZero && notZeroAbove)
						l.Add(spacing);
					else
						l.Add(0);
				}

				l.Add(sizes[i]);

				notZeroAbove = notZeroAbove || notZero;
			}
			return l;
		}

		private static List<LayoutRange> removeSpacingEntries(List<LayoutRange> ranges)
		{
			var l = new List<LayoutRange>();
			// Even indices are the original entries and odd ones the inserted gaps.
			for (int i = 0; i < ranges.Count; i += 2)
			{
				l.Add(ranges[i]);
			}
			return l;
		}

		public static List<double> buildSizeList(int num)
		{
			var l = new List<double>();
			for (int i = 0; i < num; i++)
				l.Add(-1);
			return l;
		}
	}

	/// <summary>
	/// A size in a layout
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("range a={a} b={b} size={size}")]
	public class LayoutRange
	{
		public double a;
		public double b;

		public double size
		{
			get
			{
				return b - a;
			}
		}
	}
}
