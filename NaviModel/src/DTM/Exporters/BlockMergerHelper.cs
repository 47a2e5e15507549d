/*
 * Generic numeric helpers for the block mergers: reflection reads a type's static MinValue and
 * MaxValue fields, run-time binding does addition and division, and Convert.ChangeType converts a
 * boxed value to a requested type.
 */
using System;

namespace NaviModel.DTM.Exporters
{
    /// <summary>
    /// Generic arithmetic helpers; the no-data cast throws InvalidCastException unless T is exactly int,
    /// because a boxed int unboxes only to int.
    /// </summary>
    public class BlockMergerHelper
    {
        public static T GetNoDataValue<T>()
        {
            return (T)(object)Int32.MinValue;
        }

        public static T GetMinValue<T>()
        {
            // GetField returns null for a type with no public static MinValue field, so such a T
            // throws here instead of returning a value.
            return (T)typeof(T).GetField("MinValue").GetValue(null);
        }

        public static T GetMaxValue<T>()
        {
            return (T)typeof(T).GetField("MaxValue").GetValue(null);
        }

        public static T Max<T>(T x, T y) where T : IComparable<T>
        {
            return x.CompareTo(y) > 0 ? x : y;
        }

        public static T Min<T>(T x, T y) where T : IComparable<T>
        {
            return x.CompareTo(y) < 0 ? x : y;
        }

        public static T Add<T>(T x, T y) where T : IComparable<T>
        {
            // The operator is bound at run time, so a T without a + operator fails only when this
            // is called.
            return (T)((dynamic)x + (dynamic)y);
        }

        public static T Div<T>(T x, T y) where T : IComparable<T>
        {
            return (T)((dynamic)x / (dynamic)y);
        }

        public static TS ConvertValue<TS>(object value)
        {
            return (TS)Convert.ChangeType(value, typeof(TS));
        }

    }
}
