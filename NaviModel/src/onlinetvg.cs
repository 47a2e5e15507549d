/*
 * Toggles a live backscatter filter on LiveDTMBuilder: each record's backscatter is replaced by a
 * value scaled against a rolling average of the last 300 values from the same beamIndex. Each
 * enable builds a new QQ, so the history starts empty.
 */
using static NaviModel.DataModel;
using Alvetro.Common.BasicStructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
	public class onlinetvg
	{
		private class rolingtvg
		{
			private float[] a = new float[300];
			private int num = 0;
			private bool full = false;

			public void add(float f)
			{
				if (num == a.Length)
				{
					full = true;
					num = 0;
				}

				// Once 300 values are stored, writing wraps to slot 0 and every slot counts from
				// then on.
				a[num++] = f;
			}

			public float getavg(float f)
			{
				int cnt = full ? a.Length : num;
				float tot = 0;
				for (int i = 0; i < cnt; i++)
					tot += a[i];
				float avg = tot / cnt;

				// filter calls this after add, so cnt is at least 1; an input equal to the average
				// gives 10000, and half of the average gives 7500.
				return 5000 * (f / avg) + 5000;

			}
		}


		public static void   s_onOnlineTVG()
		{
			if (LiveDTMBuilder.bsfilter == null)
			{
				LiveDTMBuilder.bsfilter = new QQ().filter;
			}
			else
			{
				LiveDTMBuilder.bsfilter = null;
			}
		}

		private class QQ
		{
			List<rolingtvg> v = new List<rolingtvg>();
			internal void filter(DatabaseRecord pp)
			{
				if (pp == null)
					return;

				int head = pp.beamIndex;

				while (head >= v.Count)
					v.Add(new rolingtvg());

				float backscatter_dB = pp.backscatter;
				v[head].add(backscatter_dB);

				pp.backscatter = v[head].getavg(backscatter_dB);
				return;
			}
		}


	}
}
