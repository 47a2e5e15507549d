/*
 * Wraps a T array under a name given to the trackedObject base, and overrides size to report the
 * array's bytes.
 */
using System;
using System.IO.Compression;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Net.Http;
using Newtonsoft.Json;
using System.Runtime;
using System.Runtime.Remoting.Metadata;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Activation;
using System.CodeDom;
using System.Windows.Media.TextFormatting;

namespace Alvetro.Utils
{
    public class trackedArray<T> : trackedObject
    {
        T[] data;
        public trackedArray(
            T[] d
            , string varName
        ) : base(varName)
        {
            data = d;
        }
        public T this[int idx] { get => data[idx]; set => data[idx] = value; }
        /// <summary>
        /// Hands out the wrapped array itself, not a copy, so writes through it show here.
        /// </summary>
        public static implicit operator T[](trackedArray<T> d) => d.data;

        public int Length { get { if (data == null) return 0; else return data.Length; } }

        protected override int size()
        {
            // Element count times T's unmanaged size, e.g. 10 ints give 10 * 4 = 40 bytes; null
            // data counts as 0.
            if (data == null) return 0;
            else return data.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
        }
        public void resize(int newSize)
        {
            // A changed size (or null data) gets a new array, so arrays taken earlier through the
            // conversion no longer follow this object.
            Array.Resize(ref data, newSize);
        }
    }
}
