/*
 * runlineinfo records a position x and the largest z passed to it. The quick tests run
 * runlinecalculator.gggggg on short profiles of z samples and check the count, x and zmax of the
 * runlineinfo entries it returns.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Linq;

using static NaviModel.OptimalParallelRunlines.OptimalParallelRunlines;

namespace NaviModel.OptimalParallelRunlines
{
	public class runlineinfo
	{
		/// <summary>
		/// Not set by the constructor, so it stays 0 until assigned.
		/// </summary>
		public double x;
		public double zmax;
		public runlineinfo(double terrainz)
		{
			zmax=terrainz;
		}

		/// <summary>
		/// Keeps the maximum: starting at 3, addz(5) gives 5 and a later addz(2) leaves 5.
		/// </summary>
		internal void addz(double z)
		{
			if (z > zmax)
			{
				zmax=z;
			}
		}
	}

	public class RunlineCalculaterQuickTest
	{
		public static bool simple()
		{
			// With 21 equal samples of 5, the test expects two entries, at x 5 and 15.
			List<double> xx=new List<double>();
			for (int i = 0; i <= 20; i++)
			{
				xx.Add(5);
			}

			List<runlineinfo> rr=runlinecalculator.gggggg(xx.ToArray(), 1, 0, 1);
			return true
				   && rr.Count == 2
				   && rr[0].x == 5
				   && rr[1].x == 15;
		}

		public static bool simple_2()
		{
			List<double> xx=new List<double>();
			for (int i = 0; i <= 7; i++)
			{
				xx.Add(4);
			}
			// One shallower sample at index 1 moves the single expected entry to x 3.
			xx[1]=2;

			List<runlineinfo> rr=runlinecalculator.gggggg(xx.ToArray(), 1, 0, 1);
			return true
				   && rr.Count == 1
				   && rr[0].x == 3;
		}

		public static bool simple_3()
		{
			List<double> xx=new List<double>();
			for (int i = 0; i <= 20; i++)
			{
				xx.Add(5);
			}
			xx[1]=2;

			List<runlineinfo> rr=runlinecalculator.gggggg(xx.ToArray(), 1, 0, 1);
			return true
				   && rr.Count == 3
				   && rr[0].x == 3
				   && rr[1].x == 13
				   && rr[2].x == 20;
		}

		public static bool terrain_lifting_swath()
		{
			List<double> xx=new List<double>();
			for (int i = 0; i <= 12; i++)
			{
				xx.Add(5);
			}
			// Shallower samples at indices 2 and 8 shift the expected entries to x 4 and 11.
			xx[2]=2;
			xx[8]=3;

			List<runlineinfo> rr=runlinecalculator.gggggg(xx.ToArray(), 1, 0, 1);
			return true
				   && rr.Count == 2
				   && rr[0].x == 4
				   && rr[1].x == 11;
		}

		public static bool simple_terrain_above_sonar()
		{
			List<double> xx=new List<double>();
			for (int i = 0; i <= 7; i++)
			{
				if (i<=2)
				{
					xx.Add(-1);
				}
				else
				{
					xx.Add(2);
				}
			}

			List<runlineinfo> rr=runlinecalculator.gggggg(xx.ToArray(), 1, 0, 1);
			return true
				   && rr.Count == 1
				   && rr[0].x == 5;
		}

		public static bool terrain_in_level_with_terrain()
		{
			List<double> xx=new List<double>();
			for (int i = 0; i <= 5; i++)
			{
				if (i<=2)
				{
					xx.Add(8.5);
				}else
				{
					xx.Add(9.5);
				}
			}

			// With 9 as the third argument and samples of 8.5 and 9.5, the test expects no entry
			// at all.
			List<runlineinfo> rr=runlinecalculator.gggggg(xx.ToArray(), 1,9, 1);
			return true
				&&rr.Count==0;
		}

		public static bool left_right_depth()
		{
			List<double> xx=new List<double>();
			for (int i = 0; i <= 13; i++)
			{
				double z = 5;
				if (i >= 4) z = 2;
				if (i >= 5) z = 3;
				xx.Add(z);
			}

			// The expected zmax is 5 for the first entry and 3 for the second, which covers the
			// samples of 3 from index 5 on.
			List<runlineinfo> rr=runlinecalculator.gggggg(xx.ToArray(), 1, 0, 1);
			return true
				&& rr.Count == 2
				&& rr[0].x == 5
				&& rr[0].zmax == 5
				&& rr[1].x == 11
				&& rr[1].zmax == 3;
		}
		
		public static bool swath_lifted_up()
		{
			List<double> xx=new List<double>();
			for (int i = 0; i <= 13; i++)
			{
				double z=5;
				if (i>=9)z=2;
				if (i >= 11) z = 4;
				xx.Add(z);
			}

			// Both entries are expected to keep zmax 5, although the samples from index 9 on are 2
			// or 4.
			List<runlineinfo> rr=runlinecalculator.gggggg(xx.ToArray(), 1, 0, 1);
			return true
				&&rr.Count==2
				&&rr[0].x==5
				&&rr[0].zmax==5
				&&rr[1].x==11
				&&rr[1].zmax==5;
		}
	}
}
