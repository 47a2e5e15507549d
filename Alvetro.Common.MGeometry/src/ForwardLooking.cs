/*
 * Keeps up to ten (time, value) samples in time order. It answers queries from a best-fit line
 * through them or by linear interpolation between neighbouring samples. The line is built lazily
 * on first use and dropped whenever a sample is accepted.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public class ForwardLooking
    {
        public List<EVector2D> v = new List<EVector2D>();

        BestFitLine _bf = null;

        BestFitLine bf
        {
            get
            {
                if (_bf == null)
                    _bf = new BestFitLine(v);
                return _bf;
            }
        }

		public void addPosition(double time, double val)
		{
			if (shouldaddval(time, val))
			{
				EVector2D p = new EVector2D(time, val);
				v.Add(p);
				// The list was sorted before this append, so removing v[0] drops the earliest
				// time.
				while (v.Count > 10)
					v.RemoveAt(0);
				v = v.OrderBy(k => k.x).ToList();
				_bf = null;
			}
		}

		bool shouldaddval(double t, double val)
		{
			if (v.Count == 0)
				return true;
			EVector2D k = v.Last();
			if (k.x == t)
				return false;
			if (k.y == val)   // Only add true turns!!!
				return false;
			return true;
		}

		public double getValueAtTime(double time)
        {
            return bf.y(time);
        }

        public double getSampleAtTime(double time)
        {
            int i;
            double frac;
            if (v.BinarySearchForIndexAndFrac(time, k => k.x, true, out i, out frac))
            {
                double Base = v[i].y;
                // The last sample has no successor, so the value is held flat beyond it.
                double Next = i + 1 < v.Count ? v[i + 1].y : Base;
                return (Next - Base) * frac + Base;
            }
            return 0f;
        }
        public double dydx()
        {
            return bf.dydx();
        }
    }
}
