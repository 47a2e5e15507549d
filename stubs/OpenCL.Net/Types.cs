// Stands in for the OpenCL.Net binding (not served on NuGet): the handle types, enums and the
// info buffer that 022 EOpenCL uses, over the native OpenCL library (libOpenCL.so.1, ocl-icd).
using System;
using System.Runtime.InteropServices;

namespace OpenCL.Net
{
    /// <summary>
    /// Opaque handle structs carry the native OpenCL pointers, the enums hold the numeric codes
    /// that the native calls take and return, and InfoBuffer turns the raw bytes of an info query
    /// into typed values. CastTo reads one value from a copy padded to at least 8 bytes, so a short
    /// answer cannot be overrun. CastToArray reads element by element from the pinned bytes, with
    /// char taken as one byte each. CastAt reads cl_bool as a 4-byte int, and reads unsigned types
    /// as signed before an unchecked cast back.
    /// </summary>
    public struct Platform { internal IntPtr Handle; }
    public struct Device { internal IntPtr Handle; public override string ToString() => "Device 0x" + Handle.ToString("x"); }
    public struct Context { internal IntPtr Handle; }
    public struct CommandQueue { internal IntPtr Handle; }
    public struct Program { internal IntPtr Handle; }
    public struct Kernel { internal IntPtr Handle; }
    public struct Event { internal IntPtr Handle; }
    /// <summary>A cl_mem buffer object.</summary>
    public struct Mem { internal IntPtr Handle; }

    public enum ErrorCode
    {
        Success = 0, DeviceNotFound = -1, DeviceNotAvailable = -2, CompilerNotAvailable = -3,
        MemObjectAllocationFailure = -4, OutOfResources = -5, OutOfHostMemory = -6,
        BuildProgramFailure = -11, InvalidValue = -30, InvalidDeviceType = -31, InvalidPlatform = -32,
        InvalidDevice = -33, InvalidContext = -34, InvalidQueueProperties = -35, InvalidCommandQueue = -36,
        InvalidHostPtr = -37, InvalidMemObject = -38, InvalidBinary = -42, InvalidBuildOptions = -43,
        InvalidProgram = -44, InvalidProgramExecutable = -45, InvalidKernelName = -46,
        InvalidKernelDefinition = -47, InvalidKernel = -48, InvalidArgIndex = -49, InvalidArgValue = -50,
        InvalidArgSize = -51, InvalidKernelArgs = -52, InvalidWorkDimension = -53, InvalidWorkGroupSize = -54,
        InvalidWorkItemSize = -55, InvalidGlobalOffset = -56, InvalidEventWaitList = -57, InvalidEvent = -58,
        InvalidOperation = -59, InvalidBufferSize = -61, InvalidGlobalWorkSize = -63,
        PlatformNotFoundKhr = -1001,
    }

    [Flags]
    public enum DeviceType : ulong { Default = 1, Cpu = 2, Gpu = 4, Accelerator = 8, All = 0xFFFFFFFF }

    public enum PlatformInfo : uint { Profile = 0x0900, Version = 0x0901, Name = 0x0902, Vendor = 0x0903, Extensions = 0x0904 }

    public enum DeviceInfo : uint
    {
        Type = 0x1000, VendorId = 0x1001, MaxComputeUnits = 0x1002, AddressBits = 0x100D,
        MaxMemAllocSize = 0x1010, GlobalMemSize = 0x101F, LocalMemSize = 0x1023, EndianLittle = 0x1026,
        Available = 0x1027, CompilerAvailable = 0x1028, Name = 0x102B, Vendor = 0x102C,
        DriverVersion = 0x102D, Profile = 0x102E, Version = 0x102F, Extensions = 0x1030,
    }

    public enum ProgramBuildInfo : uint { Status = 0x1181, Options = 0x1182, Log = 0x1183 }

    public enum BuildStatus : int { Success = 0, None = -1, Error = -2, InProgress = -3 }

    [Flags]
    public enum MemFlags : ulong { None = 0, ReadWrite = 1, WriteOnly = 2, ReadOnly = 4, UseHostPtr = 8, AllocHostPtr = 16, CopyHostPtr = 32 }

    [Flags]
    public enum CommandQueueProperties : ulong { None = 0, OutOfOrderExecModeEnable = 1, ProfilingEnable = 2 }

    public enum Bool : uint { False = 0, True = 1 }

    public delegate void ContextNotify(IntPtr errInfo, IntPtr privateInfo, IntPtr cb, IntPtr userData);
    public delegate void ProgramNotify(IntPtr program, IntPtr userData);

    /// <summary>The bytes a clGet*Info query returned.</summary>
    public class InfoBuffer
    {
        private readonly byte[] _data;

        internal InfoBuffer(byte[] data) { _data = data ?? new byte[0]; }

        public int Size => _data.Length;

        /// <summary>char is read one byte per character (the library answers in 8-bit text).</summary>
        public T[] CastToArray<T>(int length) where T : struct
        {
            if (typeof(T) == typeof(char))
            {
                var chars = new char[length];
                for (int i = 0; i < length; i++)
                    chars[i] = (char)_data[i];
                return (T[])(object)chars;
            }
            var result = new T[length];
            int size = Marshal.SizeOf(typeof(T));
            var handle = GCHandle.Alloc(_data, GCHandleType.Pinned);
            try
            {
                for (int i = 0; i < length; i++)
                    result[i] = CastAt<T>(handle.AddrOfPinnedObject() + i * size);
            }
            finally { handle.Free(); }
            return result;
        }

        public T CastTo<T>() where T : struct
        {
            var bytes = new byte[Math.Max(_data.Length, 8)];
            Array.Copy(_data, bytes, _data.Length);
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { return CastAt<T>(handle.AddrOfPinnedObject()); }
            finally { handle.Free(); }
        }

        private static T CastAt<T>(IntPtr p)
        {
            var t = typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T);
            object v;
            if (t == typeof(bool)) v = Marshal.ReadInt32(p) != 0; // cl_bool is 4 bytes
            else if (t == typeof(int) || t == typeof(uint)) v = Marshal.ReadInt32(p);
            else if (t == typeof(long) || t == typeof(ulong)) v = Marshal.ReadInt64(p);
            else return (T)Marshal.PtrToStructure(p, typeof(T));
            if (typeof(T).IsEnum) return (T)Enum.ToObject(typeof(T), v);
            return (T)Convert.ChangeType(t == typeof(uint) ? (object)unchecked((uint)(int)v) : t == typeof(ulong) ? unchecked((ulong)(long)v) : v, t);
        }
    }
}
