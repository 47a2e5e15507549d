/*
 * Each extension forwards to the full ESerializer overload and fills the missing default with the
 * value in hand when it is called. SerializeArray chooses the int or float overload at run time
 * from T.
 */
using System;
using Alvetro.Common.ESerializer;

namespace CaltaTec
{
    /// <summary>
    /// The short forms of ESerializer calls the 3D code uses: without a default the current value is the default
    /// (as in ESerializerShortForms).
    /// </summary>
    public static class ESerializerForms
    {
        public static void SerializeVector(this ESerializer ser, ref float x, ref float y, ref float z, string name)
        {
            ser.SerializeVector(ref x, ref y, ref z, name, x, y, z);
        }

        public static bool SerializeString(this ESerializer ser, Func<string> get, Action<string> set, string name)
        {
            // get() runs once here to supply the default. The lambdas call get and set again
            // whenever the serializer reads or writes.
            return ser.SerializeString(() => get(), v => set(v), name, get());
        }

        public static bool SerializeBool(this ESerializer ser, Func<bool> get, Action<bool> set, string name)
        {
            return ser.SerializeBool(() => get(), v => set(v), name, get());
        }

        public static bool SerializeDouble(this ESerializer ser, Func<double> get, Action<double> set, string name)
        {
            return ser.SerializeDouble(() => get(), v => set(v), name, get());
        }

        /// <summary>An int or float array written width values to a line.</summary>
        public static void SerializeArray<T>(this ESerializer ser, ref T[] a, int width, string name)
        {
            // C# cannot cast T[] to int[] directly, so the cast goes through object. Because T is
            // int, it is the same array, and assigning back to a carries over any new array the
            // serializer made.
            if (typeof(T) == typeof(int))
            {
                var v = (int[])(object)a;
                ser.SerializeArray(ref v, width, name);
                a = (T[])(object)v;
            }
            else if (typeof(T) == typeof(float))
            {
                var v = (float[])(object)a;
                ser.SerializeArray(ref v, width, name);
                a = (T[])(object)v;
            }
            else
                throw new NotSupportedException("SerializeArray of " + typeof(T).Name);
        }

        public static bool Load(this ESerializer ser, ESerializable root, string name) { return ser.Load(root, name, null); }
    }
}
