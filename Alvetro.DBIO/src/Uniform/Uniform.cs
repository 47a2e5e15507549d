/*
 * Turns a native pointer to a packet into managed objects. FromPacketPtr reads the leading int32
 * type tag and chooses a wrapper: side-scan waterfall and side-scan DTM types are wrapped. The
 * multibeam and laser scan types give null, and any other value throws. Each wrapper reads its
 * header struct, then a series of pointers to arrays, with the helpers advancing the shared
 * pointer past each field so the next read starts at the right offset.
 */
using System;
using System.Runtime.InteropServices;

namespace Alvetro.DBIO.Uniform
{
    public abstract class UniformPacket
    {
        public static UniformPacket FromPacketPtr(IntPtr packet)
        {
            uniformtype type = (uniformtype)Marshal.ReadInt32(packet, 0);

            switch (type)
            {
                case uniformtype.UT_SSWATERFALL:
                    return new SideScanWaterfallPacket(packet);
                case uniformtype.UT_SSDTM:
                    return new SideScanDtmPacket(packet);
                case uniformtype.UT_MBESCAN1:
                case uniformtype.UT_MBESCAN2:
                case uniformtype.UT_MBESCAN3:
                case uniformtype.UT_MBESCAN4:
                case uniformtype.UT_LASERSCAN:
                    return null;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Marshals a struct of type T at ptr and moves ptr past it by its marshalled size.
        /// </summary>
        public static T ReadDataHeader<T>(ref IntPtr ptr)
        {
            T header = (T)Marshal.PtrToStructure(ptr, typeof(T));
            ptr += Marshal.SizeOf(typeof(T));
            return header;
        }

        /// <summary>
        /// The field at ptr holds a pointer to the array, not the data. ptr moves past that pointer
        /// field even when it is null, so later fields stay aligned; a null pointer gives a null
        /// array.
        /// </summary>
        public static float[] ReadDataFloats(ref IntPtr ptr, int size)
        {
            IntPtr arr = Marshal.ReadIntPtr(ptr, 0);
            ptr += IntPtr.Size;
            if (arr == IntPtr.Zero)
                return null;

            float[] floats = new float[size];
            Marshal.Copy(arr, floats, 0, size);

            return floats;
        }

        public static double[] ReadDataDoubles(ref IntPtr ptr, int size)
        {
            IntPtr arr = Marshal.ReadIntPtr(ptr, 0);
            ptr += IntPtr.Size;
            if (arr == IntPtr.Zero)
                return null;

            double[] doubles = new double[size];
            Marshal.Copy(arr, doubles, 0, size);

            return doubles;
        }
    }

    public class SideScanWaterfallPacket : UniformPacket
    {
        public uSideScanWaterfall Header;
        public float[] Intensity;

        public SideScanWaterfallPacket(IntPtr data)
        {
            Header = ReadDataHeader<uSideScanWaterfall>(ref data);
            // The unsigned point count is cast to int for the copy length.
            Intensity = ReadDataFloats(ref data, (int)Header.points);
        }

        /// <summary>
        /// Field order and types must match the native layout, since the struct is filled by
        /// Marshal.PtrToStructure.
        /// </summary>
        public struct uSideScanWaterfall
        {
            public uniformtype ut;
            public uint seq;
            public uint flags;
            public int relativeTime_ms;
            public double easting_m;
            public double northing_m;
            public float depth_m;
            public float heading_deg;
            public float altitude_m;
            public float sampleInterval_sec;
            public float soundVelocity_m_sec;
            public uint points;
        };
    }

    public class SideScanDtmPacket : UniformPacket
    {
        public uSideScanDtm Header;
        public double[] x_m;
        public double[] y_m;
        public float[] intensities;
        public float[] ranges_sec;
        public float[] angles_deg;

        public SideScanDtmPacket(IntPtr data)
        {
            Header = ReadDataHeader<uSideScanDtm>(ref data);
            // The five array pointers follow the header in this order, each array holding
            // Header.points elements.
            x_m = ReadDataDoubles(ref data, Header.points);
            y_m = ReadDataDoubles(ref data, Header.points);
            intensities = ReadDataFloats(ref data, Header.points);
            ranges_sec = ReadDataFloats(ref data, Header.points);
            angles_deg = ReadDataFloats(ref data, Header.points);
        }

        public struct uSideScanDtm
        {
            public uniformtype ut;
            public uint time;
            public int points;
        };
    }
}
