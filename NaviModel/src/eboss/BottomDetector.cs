/*
 * Finds a bottom row in each scan of a sequence and rates how steady the resulting line is.
 * calculateBottom must run first, because the scores and the median filter read the list it fills.
 * A value of -1 marks a scan with no bottom and is left out by the scores and the filter window.
 */
using System;
using System.Collections.Generic;


namespace NaviModel.eboss
{
	public class BottomDetector
	{
		public List<int> bottom;
		private double score;
		public void calculateBottom(double bottomslope, Func<int, Scan> getScan, Func<Scan, int, int, float> getIntensity, int ww)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < ww; i++)
			{
				Scan scan = getScan(i);
				list.Add(getBottomPixel(scan, getIntensity, bottomslope));
			}
			bottom = list;
		}

		/// <summary>
		/// Walks column 0 downward and returns the first row whose intensity exceeds the row above
		/// by more than bottomslope, e.g. intensities 1, 2, 8 with slope 3 give row 2. Null scans
		/// and scans with no such jump give -1.
		/// </summary>
		private static int getBottomPixel(Scan scan, Func<Scan, int, int, float> getIntensity, double bottomslope)
		{
			if (scan != null)
			{
				float ff = getIntensity(scan, 0, 0);
				for (int i = 1; i < scan.h; i++)
				{
					float intensity = getIntensity(scan, 0, i);
					if ((double)(intensity - ff) > bottomslope)
					{
						return i;
					}
					ff = intensity;
				}
			}
			return -1;
		}
		internal void calculatescore()
		{
			score = score_numstable();
		}

		/// <summary>
		/// Counts neighbouring pairs that both have a bottom and differ by at most one row.
		/// </summary>
		public double score_numstable()
		{
			int result = 0;
			for (int i = 1; i < bottom.Count; i++)
			{
				int previous = bottom[i - 1];
				int current = bottom[i];
				if (previous != -1 && current != -1 && Math.Abs(current - previous) < 2)
				{
					result++;
				}
			}

			return result;
		}

		public double score_averagechange()
		{
			int totalChange = 0;
			int pairCount = 0;
			for (int i = 1; i < bottom.Count; i++)
			{
				int previous = bottom[i - 1];
				int current = bottom[i];
				if (previous != -1 && current != -1)
				{
					totalChange += Math.Abs(current - previous);
					pairCount++;
				}
			}
			// Fewer than 5 usable pairs give NaN rather than a mean.
			if (pairCount < 5)
			{
				return double.NaN;
			}
			return 1.0 * (double)totalChange / (double)pairCount;
		}

		public List<int> medianfilter(int kernelr)
		{
			// Near the ends the window reaches outside the list, and KernelList mirrors values
			// there. For an even-sized window the upper middle value is taken.
			KernelList kernellist = new KernelList(bottom);
			List<int> filtered = new List<int>(bottom);
			List<int> window = new List<int>(5);
			for (int i = 0; i < bottom.Count - 1; i++)
			{
				window.Clear();
				for (int j = -kernelr; j <= kernelr; j++)
				{

					int at = kernellist.getAt(i + j);
					if (at != -1)
					{
						window.Add(at);
					}
				}
				if (window.Count <= 0)
				{
					continue;
				}
				window.Sort();
				filtered[i] = window[window.Count / 2];
			}
			return filtered;
		}

		public class KernelList
		{
			private List<int> v;
			public KernelList(List<int> v)
			{
				this.v = v;
			}

			/// <summary>
			/// Reflects about the end value: for v = 10, 12, 15, getAt(-1) is 10 - (12 - 10) = 8
			/// and getAt(3) is 15 - (12 - 15) = 18, which keeps a straight trend going past both
			/// ends.
			/// </summary>
			public int getAt(int i)
			{
				if (i < 0)
				{
					return v[0] - (getAt(-i) - v[0]);

				}
				if (i >= v.Count)
				{
					int lastIndex = v.Count - 1;
					int overshoot = i - lastIndex;
					int i2 = lastIndex - overshoot;
					return v[lastIndex] - (getAt(i2) - v[lastIndex]);
				}
				return v[i];
			}
		}
	}
}
