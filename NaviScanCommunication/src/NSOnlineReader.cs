using System;
using System.Runtime.InteropServices;

namespace NaviScanCommunication
{
    /// <summary>
    /// Reads NaviScan online packages (packed structs, as sent) from the bytes of a message.
    /// </summary>
    public static class NSOnlineReader
    {
        /// <summary>The struct of type <paramref name="type"/> at the start of data.</summary>
        public static object ReadDataPackage(byte[] data, Type type)
        {
            return ReadAt(data, 0, type);
        }

        public static T ReadDataPackage<T>(this byte[] data) where T : struct
        {
            return (T)ReadAt(data, 0, typeof(T));
        }

        /// <summary>
        /// A header of type T followed by count(header) items, each read by readItem at its offset
        /// (items are Marshal.SizeOf(TItem) bytes apart).
        /// </summary>
        public static Tuple<T, TItem[]> ReadDataPackage<T, TItem>(this byte[] data, Func<T, long> count, Func<byte[], int, TItem> readItem)
            where T : struct where TItem : struct
        {
            T header = data.ReadDataPackage<T>();
            int offset = Marshal.SizeOf(typeof(T));
            int itemSize = Marshal.SizeOf(typeof(TItem));
            long n = count(header);
            if (n < 0 || offset + n * itemSize > data.Length)
                throw new ArgumentException("Package is shorter than its item count requires.", nameof(data));
            var items = new TItem[n];
            for (int i = 0; i < n; i++, offset += itemSize)
                items[i] = readItem(data, offset);
            return Tuple.Create(header, items);
        }

        private static object ReadAt(byte[] data, int offset, Type type)
        {
            int size = Marshal.SizeOf(type);
            if (data == null || offset + size > data.Length)
                throw new ArgumentException($"Package is shorter than {type.Name} ({size} bytes).", nameof(data));
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, type);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
