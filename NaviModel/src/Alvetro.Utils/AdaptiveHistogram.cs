using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Utils
{
    /// <summary>
    /// A histogram of values of unknown range. Values are counted in buckets of width res; when there are more
    /// than MaxBuckets buckets, res doubles and neighbours merge, so memory stays bounded. Views ask for buckets
    /// of about the size they can show (getBuckets(size, out bs)) and for fractiles (palette limits).
    /// </summary>
    public class AdaptiveHistogram
    {
        const int MaxBuckets = 4096;

        /// <summary>Bucket i covers [i*bs, (i+1)*bs) for the bs getBuckets gave.</summary>
        public class WorkBucket
        {
            public long i;
            public int cnt;
        }

        /// <summary>A bucket by its value range (clamped to the values seen).</summary>
        public class Bucket
        {
            public double min, max;
            public int cnt;
        }

        double res = 1e-6;
        Dictionary<long, int> counts = new Dictionary<long, int>();
        double vmin = double.PositiveInfinity, vmax = double.NegativeInfinity;
        long total;

        public void add(double v)
        {
            if (double.IsNaN(v) || double.IsInfinity(v))
                return;
            vmin = Math.Min(vmin, v);
            vmax = Math.Max(vmax, v);
            total++;
            long i = (long)Math.Floor(v / res);
            counts.TryGetValue(i, out int c);
            counts[i] = c + 1;
            while (counts.Count > MaxBuckets)
            {
                res *= 2;
                counts = merge(counts, 2);
            }
        }

        static Dictionary<long, int> merge(Dictionary<long, int> src, long factor)
        {
            var d = new Dictionary<long, int>();
            foreach (var kv in src)
            {
                long j = (long)Math.Floor(kv.Key / (double)factor);
                d.TryGetValue(j, out int c);
                d[j] = c + kv.Value;
            }
            return d;
        }

        /// <summary>Buckets of width bs: the smallest width res*2^k not below wishedSize; sorted by i.</summary>
        public List<WorkBucket> getBuckets(double wishedSize, out double bs)
        {
            long factor = 1;
            while (res * factor < wishedSize && factor < (1L << 40))
                factor *= 2;
            bs = res * factor;
            return merge(counts, factor).OrderBy(kv => kv.Key).Select(kv => new WorkBucket { i = kv.Key, cnt = kv.Value }).ToList();
        }

        /// <summary>The buckets at the current resolution, sorted.</summary>
        public List<Bucket> getBuckets()
        {
            return counts.OrderBy(kv => kv.Key).Select(kv => new Bucket
            {
                min = Math.Max(kv.Key * res, vmin),
                max = Math.Min((kv.Key + 1) * res, vmax),
                cnt = kv.Value
            }).ToList();
        }

        /// <summary>The value below which fraction f (0..1) of the values lie; NaN when empty.</summary>
        public double getFractil(double f)
        {
            if (total == 0)
                return double.NaN;
            double target = f * total, acc = 0;
            foreach (var b in getBuckets())
            {
                if (acc + b.cnt >= target)
                    return b.min + (b.max - b.min) * (b.cnt == 0 ? 0 : (target - acc) / b.cnt);
                acc += b.cnt;
            }
            return vmax;
        }
    }
}
