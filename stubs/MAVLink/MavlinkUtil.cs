// Stand-in for the MAVLink message library's MavlinkUtil (struct <-> payload bytes), which no registry serves.
// The message structs are sequential and packed in MAVLink wire order, so marshalling gives the payload.
using System;
using System.Runtime.InteropServices;

public static class MavlinkUtil
{
    public static byte[] StructureToByteArray(object obj)
    {
        int size = Marshal.SizeOf(obj);
        byte[] bytes = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, bytes, 0, size);
        }
        finally { Marshal.FreeHGlobal(ptr); }
        return bytes;
    }

    /// <summary>Payload of a message of the given type; a MAVLink 2 payload cut short by trimmed
    /// zeros is zero-filled, bytes beyond the type (extension fields it lacks) are left out.</summary>
    public static object ByteArrayToStructure(byte[] payload, int offset, int length, Type type)
    {
        int size = Marshal.SizeOf(type);
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.Copy(new byte[size], 0, ptr, size);
            Marshal.Copy(payload, offset, ptr, Math.Min(length, size));
            return Marshal.PtrToStructure(ptr, type);
        }
        finally { Marshal.FreeHGlobal(ptr); }
    }

    /// <summary>MAVLink 2 payload truncation: trailing zero bytes are dropped, the first byte always stays.</summary>
    public static void trim_payload(ref byte[] payload)
    {
        int length = payload.Length;
        while (length > 1 && payload[length - 1] == 0) length--;
        if (length != payload.Length) Array.Resize(ref payload, length);
    }
}
