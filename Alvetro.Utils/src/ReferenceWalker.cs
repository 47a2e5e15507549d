using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Alvetro.Utils
{
    /// <summary>
    /// Estimates memory use: getSize gives the bytes one element of a type takes in an array
    /// (its fields for a value type, a reference for a class).
    /// </summary>
    public partial class ReferenceWalker
    {
        public static int getSize(Type t)
        {
            if (!t.IsValueType) return IntPtr.Size;
            if (t.IsPrimitive || t.IsEnum) return t == typeof(bool) ? 1 : t == typeof(char) ? 2 : Marshal.SizeOf(t.IsEnum ? Enum.GetUnderlyingType(t) : t);
            int sum = 0;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                sum += getSize(f.FieldType);
            return Math.Max(1, sum);
        }
    }
}
