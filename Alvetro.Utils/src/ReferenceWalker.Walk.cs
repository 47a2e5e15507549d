using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Alvetro.Utils
{
    // The memory census the program's "mem" commands run: every object reachable from a root through
    // fields, its estimated size, and the ones big enough for the large object heap.
    public partial class ReferenceWalker : IDisposable
    {
        /// <summary>Objects of at least this many bytes go on the large object heap.</summary>
        public const long LOH_Limit = 85000;

        private class Same : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        public HashSet<object> foundObjects = new HashSet<object>(new Same());
        /// <summary>Large objects found, with their estimated size in bytes.</summary>
        public Dictionary<object, long> LOH_Objs = new Dictionary<object, long>(new Same());
        public long foundSize;

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] fieldsOf(Type t)
        {
            if (fieldCache.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var b = t; b != null; b = b.BaseType)
                list.AddRange(b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[t] = list.ToArray();
        }

        /// <summary>Estimated bytes of one object: header plus fields, or header plus elements for an array or string.</summary>
        private static long sizeOf(object o)
        {
            const int header = 2 * 8;
            var t = o.GetType();
            if (o is string s) return header + 4 + 2L * s.Length;
            if (o is Array a) return header + 8 + (long)a.Length * getSize(t.GetElementType());
            long sum = header;
            foreach (var f in fieldsOf(t)) sum += getSize(f.FieldType);
            return sum;
        }

        /// <summary>Visits everything reachable from root (each object once) and adds up the sizes.</summary>
        public void Walk(object root)
        {
            var stack = new Stack<object>();
            if (root != null) stack.Push(root);
            while (stack.Count > 0)
            {
                object o = stack.Pop();
                if (!foundObjects.Add(o)) continue;
                long size = sizeOf(o);
                foundSize += size;
                if (size >= LOH_Limit) LOH_Objs[o] = size;
                var t = o.GetType();
                if (t == typeof(string) || t.IsPointer || o is Delegate || o is Type || o is Assembly) continue;
                if (o is Array arr)
                {
                    if (!t.GetElementType().IsPrimitive)
                        foreach (var e in arr) if (e != null && !e.GetType().IsPrimitive) stack.Push(e);
                    continue;
                }
                foreach (var f in fieldsOf(t))
                {
                    if (f.FieldType.IsPrimitive || f.FieldType.IsPointer || f.FieldType.IsEnum) continue;
                    object v;
                    try { v = f.GetValue(o); } catch (Exception) { continue; }
                    if (v != null && !v.GetType().IsPrimitive) stack.Push(v);
                }
            }
        }

        /// <summary>Lets go of the objects found, so the census keeps nothing alive.</summary>
        public void Dispose()
        {
            foundObjects.Clear();
            LOH_Objs.Clear();
        }
    }
}
