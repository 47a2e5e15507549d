/*
 * Moves data between managed values and raw memory for binary messages. Structures are marshalled
 * into or out of byte arrays, ANSI strings are copied into and out of fixed-length byte fields,
 * and typed native buffers are copied to or from managed arrays. Each method pins or takes a
 * pointer and hands the copy to Marshal. The caller must supply buffers at least as large as the
 * data. The ArrayToBuffer overloads also cap the count at the source array's length.
 */
using System;
using System.Runtime.InteropServices;

namespace NaviSuiteCommunication
{
    public class MarshalUtils
    {
        /// <summary>
        /// Marshals obj into bytearray from index 0, so the array must hold at least
        /// Marshal.SizeOf(T) bytes. Passing false to StructureToPtr means nothing already in those
        /// bytes is freed first.
        /// </summary>
        public static unsafe void StructToBytes<T>(ref T obj, byte[] bytearray)
        {
            fixed (byte* p = bytearray)
            {
                Marshal.StructureToPtr(obj, (IntPtr)p, false);
            }
        }


        /// <summary>
        /// Works like the overload above but writes from bytearray_offset, so several structures
        /// can be packed one after another into one array.
        /// </summary>
        public static unsafe void StructToBytes<T>(ref T obj, byte[] bytearray, int bytearray_offset)
        {
            fixed (byte* p = bytearray)
            {
                Marshal.StructureToPtr(obj, (IntPtr)(p + bytearray_offset), false);
            }
        }


        /// <summary>
        /// Reads a T from the start of bytearray and replaces obj with it. Any bytes past
        /// Marshal.SizeOf(T) are ignored.
        /// </summary>
        public static unsafe void BytesToStruct<T>(byte[] bytearray, ref T obj)
        {
            fixed (byte* p = bytearray)
            {
                obj = (T)Marshal.PtrToStructure((IntPtr)p, typeof(T));
            }
        }


        /// <summary>
        /// Copies exactly dst_length bytes of the ANSI form of src; a shorter string is padded with
        /// zero bytes after its terminator.
        /// </summary>
        public static unsafe void StringToAnsiBuffer(string src, byte* dst, int dst_length)
        {
            // StringToHGlobalAnsi makes a zero-terminated unmanaged copy, which is freed once the
            // loop ends.
            IntPtr src_ptr = Marshal.StringToHGlobalAnsi(src);
            byte* srcPtr = (byte*)(src_ptr.ToPointer());
            bool end = false;
            for (int i = 0; i < dst_length; ++i)
            {
                // The source is read only until its terminator is seen, so the loop never reads
                // past its end. For example, "AB" with dst_length 4 gives 'A','B',0,0. A string of
                // dst_length bytes or more is cut to dst_length bytes with no terminator.
                if (!end && srcPtr[i] == 0)
                    end = true;
                dst[i] = end ? (byte)0 : srcPtr[i];
            }

            Marshal.FreeHGlobal(src_ptr);
        }


        public static unsafe string AnsiBufferToString(byte* src, int src_length)
        {
            // Counts bytes up to the first zero but no further than src_length, so a field filled
            // to its end still yields src_length bytes of text. For example, 'A','B',0,'C' gives
            // "AB".
            int i = 0;
            for (; i < src_length && src[i] != 0; ++i)
            {
                ;
            }

            return Marshal.PtrToStringAnsi((IntPtr)(src), i);
        }




        /// <summary>
        /// Each BufferToArray overload allocates a new array of count elements and copies count
        /// elements from ptr into it.
        /// </summary>
        public static unsafe byte[] BufferToArray(byte* ptr, int count)
        {
            byte[] arr = new byte[count];
            Marshal.Copy((IntPtr)ptr, arr, 0, count);
            return arr;
        }


        public static unsafe int[] BufferToArray(int* ptr, int count)
        {
            int[] arr = new int[count];
            Marshal.Copy((IntPtr)ptr, arr, 0, count);
            return arr;
        }


        public static unsafe uint[] BufferToArray(uint* ptr, int count)
        {
            // Marshal.Copy has no unsigned overload, so the bits are copied as int and the array
            // is reinterpreted as uint[]. The runtime allows this cast between same-size integer
            // arrays.
            int[] arr = new int[count];
            Marshal.Copy((IntPtr)ptr, arr, 0, count);
            return (uint[])(object)arr;
        }


        public static unsafe long[] BufferToArray(long* ptr, int count)
        {
            long[] arr = new long[count];
            Marshal.Copy((IntPtr)ptr, arr, 0, count);
            return arr;
        }


        public static unsafe ulong[] BufferToArray(ulong* ptr, int count)
        {
            // Uses the same signed copy and reinterpretation as the uint overload.
            long[] arr = new long[count];
            Marshal.Copy((IntPtr)ptr, arr, 0, count);
            return (ulong[])(object)arr;
        }


        public static unsafe double[] BufferToArray(double* ptr, int count)
        {
            double[] arr = new double[count];
            Marshal.Copy((IntPtr)ptr, arr, 0, count);
            return arr;
        }


        public static unsafe short[] BufferToArray(short* ptr, int count)
        {
            short[] arr = new short[count];
            Marshal.Copy((IntPtr)ptr, arr, 0, count);
            return arr;
        }


        public static unsafe float[] BufferToArray(float* ptr, int count)
        {
            float[] arr = new float[count];
            Marshal.Copy((IntPtr)ptr, arr, 0, count);
            return arr;
        }


        /// <summary>
        /// Reads count consecutive structures, each Marshal.SizeOf(T) bytes apart. For example,
        /// with an 8-byte T, element 2 starts at ptr + 16.
        /// </summary>
        public static unsafe T[] BufferToArray<T>(byte* ptr, int count) where T : struct
        {
            Type t = typeof(T);
            int typeSize = Marshal.SizeOf(t);
            T[] arr = new T[count];
            for (int i = 0; i < count; ++i)
            {
                arr[i] = (T)Marshal.PtrToStructure((IntPtr)(ptr + (i * typeSize)), t);
            }

            return arr;
        }




        public static unsafe void ArrayToBuffer(byte[] buffer, byte* ptr, int count)
        {
            // Each ArrayToBuffer overload copies at most count elements but never more than the
            // array holds. For example, a 3-element array with count 10 writes 3 elements.
            if (buffer.Length < count)
                count = buffer.Length;
            Marshal.Copy(buffer, 0, (IntPtr)ptr, count);
        }


        public static unsafe void ArrayToBuffer(int[] buffer, int* ptr, int count)
        {
            if (buffer.Length < count)
                count = buffer.Length;
            Marshal.Copy(buffer, 0, (IntPtr)ptr, count);
        }


        public static unsafe void ArrayToBuffer(uint[] buffer, uint* ptr, int count)
        {
            if (buffer.Length < count)
                count = buffer.Length;
            // The array is reinterpreted as int[] because Marshal.Copy takes no uint[].
            Marshal.Copy((int[])(object)buffer, 0, (IntPtr)ptr, count);
        }


        public static unsafe void ArrayToBuffer(long[] buffer, long* ptr, int count)
        {
            if (buffer.Length < count)
                count = buffer.Length;
            Marshal.Copy(buffer, 0, (IntPtr)ptr, count);
        }


        public static unsafe void ArrayToBuffer(ulong[] buffer, ulong* ptr, int count)
        {
            if (buffer.Length < count)
                count = buffer.Length;
            // The array is reinterpreted as long[] because Marshal.Copy takes no ulong[].
            Marshal.Copy((long[])(object)buffer, 0, (IntPtr)ptr, count);
        }


        public static unsafe void ArrayToBuffer(short[] buffer, short* ptr, int count)
        {
            if (buffer.Length < count)
                count = buffer.Length;
            Marshal.Copy((short[])(object)buffer, 0, (IntPtr)ptr, count);
        }


        public static unsafe void ArrayToBuffer(float[] buffer, float* ptr, int count)
        {
            if (buffer.Length < count)
                count = buffer.Length;
            Marshal.Copy(buffer, 0, (IntPtr)ptr, count);
        }


        public static unsafe void ArrayToBuffer(double[] buffer, double* ptr, int count)
        {
            if (buffer.Length < count)
                count = buffer.Length;
            Marshal.Copy(buffer, 0, (IntPtr)ptr, count);
        }

    }
}
