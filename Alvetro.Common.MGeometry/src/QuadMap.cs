using System;
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// Unbounded sparse pixel map: any (x, y), negative ones too, can be set, and a pixel never set
    /// reads as the map's default value.
    /// </summary>
    public class QuadMap<T>
    {
        readonly Dictionary<long, T> m_Pixels = new Dictionary<long, T>();
        readonly T m_Default;

        public QuadMap(T defaultValue)
        {
            m_Default = defaultValue;
        }

        static long key(int x, int y)
        {
            return ((long)x << 32) | (uint)y;
        }

        public void setPixel(int x, int y, T value)
        {
            m_Pixels[key(x, y)] = value;
        }

        public T getPixel(int x, int y)
        {
            T v;
            if (m_Pixels.TryGetValue(key(x, y), out v))
                return v;
            return m_Default;
        }

        /// <summary>
        /// The smallest and largest x and y set; false (and zeros) for an empty map.
        /// </summary>
        public bool getBounds(out int xmin, out int ymin, out int xmax, out int ymax)
        {
            xmin = ymin = int.MaxValue;
            xmax = ymax = int.MinValue;
            foreach (long k in m_Pixels.Keys)
            {
                int x = (int)(k >> 32);
                int y = (int)(uint)k;
                if (x < xmin) xmin = x;
                if (x > xmax) xmax = x;
                if (y < ymin) ymin = y;
                if (y > ymax) ymax = y;
            }
            if (m_Pixels.Count == 0)
            {
                xmin = ymin = xmax = ymax = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls f(x, y, value) for every pixel set.
        /// </summary>
        public void iterateValues(Action<int, int, T> f)
        {
            foreach (KeyValuePair<long, T> kv in m_Pixels)
                f((int)(kv.Key >> 32), (int)(uint)kv.Key, kv.Value);
        }
    }

    /// <summary>
    /// A QuadMap of int values; a pixel never set reads int.MinValue, the mark callers test for.
    /// </summary>
    public class QuadMap : QuadMap<int>
    {
        public QuadMap() : base(int.MinValue)
        {
        }

        /// <summary>
        /// A copy with every set value multiplied by factor (rounded); unset pixels stay unset.
        /// </summary>
        public QuadMap scale(double factor)
        {
            QuadMap m = new QuadMap();
            iterateValues((x, y, v) => m.setPixel(x, y, (int)Math.Round(v * factor)));
            return m;
        }
    }
}
