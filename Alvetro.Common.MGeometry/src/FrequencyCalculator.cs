/*
 * Estimates an event rate in hertz from a series of timestamps. The timestamps come from one of
 * two sources. RegisterPackageArrived stores Environment.TickCount milliseconds in a 500-slot ring
 * buffer, which the parameterless compute reads. The other compute overload reads a caller list
 * whose EVector2D.x values are seconds. Both sources are wrapped as ITimeList, which presents
 * times in seconds with index 0 as the oldest, and are passed to byOldesAndNewestRecordInWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
	/// <summary>
	/// Calculates frequency of any arraived data(packages, points, values).
	/// 
	/// Methods either 'compute' or 'RegisterPackageArrived'
	/// </summary>
	public class FrequencyCalculator
	{
		//Use either this one:
		CircularBuffer cb = new CircularBuffer(500);
		public void RegisterPackageArrived()
		{
            cb.Add(Environment.TickCount);
		}

		public double compute()
		{
			// The current time is scaled from milliseconds to seconds so that it matches the
			// seconds CBWrapper returns.
			return compute(new CBWrapper(cb), Environment.TickCount * 0.001);
		}

		//Or that one but not neither both
		public double compute(List<EVector2D> v, double tnow_s)
		{
			return compute(new LiveDataWrapper(v), tnow_s);
		}

		double compute(ITimeList v, double tnow_s)
		{
			return byOldesAndNewestRecordInWindow(v, tnow_s);
		}

		static double byQQQ2(ITimeList v, double tnow_s)
		{
			var now = tnow_s;
			if (v.Count < 2)
				return 0;

			var last_index = v.Count - 1;
			var f0 = getFrequencyOver(v, 1);
			var r = f0;
			for (int i = 2; i < v.Count; i++)
			{
				var fi = getFrequencyOver(v, i);
				if (!areClose(fi, f0))
					break;
				r = fi;
			}

			var expectedPeriod = 1 / r;
			var timeSinceLast = now - v.getTimeAtIndex_s(last_index);
			if (timeSinceLast > expectedPeriod * 1.5)
				return 0;

			return f0;
		}

		static double getFrequencyOver(ITimeList v, int num)
		{
			var last_index = v.Count - 1;
			int i0 = last_index - num;
			var t1 = v.getTimeAtIndex_s(last_index);
			while (true)
			{
				if (i0 < 0)
					return 0;

				var t0 = v.getTimeAtIndex_s(i0);
				if (t0 != t1)
					return (last_index - i0) / (t1 - t0);

				i0--;
			}
		}

		static bool areClose(double f1, double f2)
		{
			if (f1 > f2 * 1.1)
				return false;
			if (f2 > f1 * 1.1)
				return false;

			return true;
		}


		/// <summary>
		/// Walks back from the newest sample until it finds one older than 10 s, then steps forward
		/// one to reach the first sample inside the window. The rate is the number of intervals
		/// (not samples) divided by the span between the first and newest samples. Example: times
		/// 1, 2, 3, 4 with tnow 4.5 give i=0, num=3, Dt=3, f=1 Hz. An empty list, a single sample
		/// or identical times return 0. The code assumes times ascend with index.
		/// </summary>
		static double byOldesAndNewestRecordInWindow(ITimeList v, double tnow_s)
		{
			double window_s = 10.0;
			var tstart = tnow_s - window_s;
			var last_index = v.Count - 1;
			int i;
			for (i = last_index; i >= 0; i--)
			{
				if (v.getTimeAtIndex_s(i) < tstart)
					break;
			}
			i++;

			var num = last_index - i;
			if (num <= 0)
				return 0;
			var t0 = v.getTimeAtIndex_s(i);
			var t1 = v.getTimeAtIndex_s(last_index);
			var Dt = t1 - t0;
			if (Dt == 0)
				return 0;
			var f = num / Dt;

			var timeSinceLast = tnow_s - t1;
			var T = 1 / f;
			// A stale stream reads as zero only when the newest sample is both older than 3 s and
			// at least three periods old. With f=1 Hz and tnow 8 after a sample at 4, 4 s passes
			// both tests and the result is 0.
			if (timeSinceLast > 3 && timeSinceLast >= 3 * T)
				return 0;

			return f;
		}


		class LiveDataWrapper : ITimeList
		{
			List<EVector2D> v;
			public LiveDataWrapper(List<EVector2D> v)
			{
				this.v = v;
			}

			public double getTimeAtIndex_s(int index)
			{
				// The x component of each vector is taken as the time in seconds.
				return v[index].x;
			}

			public int Count { get { return v.Count; } }
		}

		public interface ITimeList { int Count { get; } double getTimeAtIndex_s(int index); }
		class TickCountWrapper : ITimeList
		{
			List<int> v;
			public TickCountWrapper(List<int> v)
			{
				this.v = v;
			}

			public double getTimeAtIndex_s(int index)
			{
				return v[index] * 0.001;
			}

			public int Count { get { return v.Count; } }
		}

		class CBWrapper : ITimeList
		{
			CircularBuffer cb;

			public int Count
			{
				get { return cb.Count; }
			}

			public CBWrapper(CircularBuffer cb)
			{
				this.cb = cb;
			}

			public double getTimeAtIndex_s(int index)
			{
				return cb[index] * 0.001;
			}
		}


		class CircularBuffer
		{
			int[] a;
			int cnt = 0;
			int pos = 0;

			public int Count { get { return cnt; } }

			public int this[int i]
			{
				get
				{
					if (i < 0)
						throw new Exception("CircularBuffer can get item at " + i);
					if (i >= cnt)
						throw new Exception("CircularBuffer can't access item at index " + i + ", when there are only " + cnt + " items in buffer");

					// pos is the next slot to write, so pos - cnt is the oldest stored entry, and
					// a negative result wraps by the array length. Example: after 502 adds to 500
					// slots, pos=2 and cnt=500, so index 0 maps to -498+500=2.
					var ii = pos - cnt + i;
					if (ii < 0)
						ii += a.Length;

					return a[ii];
				}
			}

			public CircularBuffer(int buffersize)
			{
				a = new int[buffersize];
			}

			public void Add(int k)
			{
				// Once the buffer is full, each add overwrites the oldest entry and cnt stays at
				// the array length.
				a[pos++] = k;
				if (pos == a.Length)
					pos = 0;
				if (cnt < a.Length)
					cnt++;
			}
		}
	}
}
