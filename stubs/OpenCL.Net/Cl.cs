// Stands in for the OpenCL.Net binding (not served on NuGet): the Cl calls 022 EOpenCL makes, each
// handed on to the native OpenCL library through DllImport (Debian: ocl-icd-libopencl1 with an ICD
// such as pocl-opencl-icd), so the kernels run for real.
using System;
using System.Runtime.InteropServices;

namespace OpenCL.Net
{
    public static class Cl
    {
        private const string Lib = "libOpenCL.so.1";

        [DllImport(Lib)] private static extern ErrorCode clGetPlatformIDs(uint numEntries, [Out] Platform[] platforms, out uint numPlatforms);
        [DllImport(Lib)] private static extern ErrorCode clGetPlatformInfo(Platform platform, PlatformInfo name, IntPtr size, [Out] byte[] value, out IntPtr sizeRet);
        [DllImport(Lib)] private static extern ErrorCode clGetDeviceIDs(Platform platform, DeviceType type, uint numEntries, [Out] Device[] devices, out uint numDevices);
        [DllImport(Lib)] private static extern ErrorCode clGetDeviceInfo(Device device, DeviceInfo name, IntPtr size, [Out] byte[] value, out IntPtr sizeRet);
        [DllImport(Lib)] private static extern Context clCreateContext(IntPtr[] properties, uint numDevices, Device[] devices, ContextNotify notify, IntPtr userData, out ErrorCode err);
        [DllImport(Lib)] private static extern CommandQueue clCreateCommandQueue(Context context, Device device, CommandQueueProperties properties, out ErrorCode err);
        [DllImport(Lib)] private static extern Program clCreateProgramWithSource(Context context, uint count, string[] strings, IntPtr[] lengths, out ErrorCode err);
        [DllImport(Lib)] private static extern ErrorCode clBuildProgram(Program program, uint numDevices, Device[] devices, string options, ProgramNotify notify, IntPtr userData);
        [DllImport(Lib)] private static extern ErrorCode clGetProgramBuildInfo(Program program, Device device, ProgramBuildInfo name, IntPtr size, [Out] byte[] value, out IntPtr sizeRet);
        [DllImport(Lib)] private static extern Kernel clCreateKernel(Program program, string name, out ErrorCode err);
        [DllImport(Lib)] private static extern Mem clCreateBuffer(Context context, MemFlags flags, IntPtr size, IntPtr hostPtr, out ErrorCode err);
        [DllImport(Lib)] private static extern ErrorCode clSetKernelArg(Kernel kernel, uint index, IntPtr size, IntPtr value);
        [DllImport(Lib)] private static extern ErrorCode clEnqueueWriteBuffer(CommandQueue queue, Mem buffer, Bool blocking, IntPtr offset, IntPtr cb, IntPtr ptr, uint numEvents, Event[] waitList, out Event e);
        [DllImport(Lib)] private static extern ErrorCode clEnqueueReadBuffer(CommandQueue queue, Mem buffer, Bool blocking, IntPtr offset, IntPtr cb, IntPtr ptr, uint numEvents, Event[] waitList, out Event e);
        [DllImport(Lib)] private static extern ErrorCode clEnqueueNDRangeKernel(CommandQueue queue, Kernel kernel, uint workDim, IntPtr[] globalOffset, IntPtr[] globalSize, IntPtr[] localSize, uint numEvents, Event[] waitList, out Event e);
        [DllImport(Lib)] private static extern ErrorCode clFinish(CommandQueue queue);
        [DllImport(Lib)] private static extern ErrorCode clReleaseProgram(Program program);
        [DllImport(Lib)] private static extern ErrorCode clReleaseKernel(Kernel kernel);
        [DllImport(Lib)] private static extern ErrorCode clReleaseCommandQueue(CommandQueue queue);
        [DllImport(Lib)] private static extern ErrorCode clReleaseMemObject(Mem mem);
        [DllImport(Lib)] private static extern ErrorCode clReleaseEvent(Event e);

        /// <summary>All platforms; an empty array when the query fails (error in err).</summary>
        public static Platform[] GetPlatformIDs(out ErrorCode err)
        {
            err = clGetPlatformIDs(0, null, out uint n);
            if (err != ErrorCode.Success || n == 0)
                return new Platform[0];
            var platforms = new Platform[n];
            err = clGetPlatformIDs(n, platforms, out n);
            return platforms;
        }

        /// <summary>The platform's devices of the given type; an empty array when it has none.</summary>
        public static Device[] GetDeviceIDs(Platform platform, DeviceType type, out ErrorCode err)
        {
            err = clGetDeviceIDs(platform, type, 0, null, out uint n);
            if (err != ErrorCode.Success || n == 0)
                return new Device[0];
            var devices = new Device[n];
            err = clGetDeviceIDs(platform, type, n, devices, out n);
            return devices;
        }

        private delegate ErrorCode InfoQuery(IntPtr size, byte[] value, out IntPtr sizeRet);

        private static InfoBuffer Query(InfoQuery query, out ErrorCode err)
        {
            err = query(IntPtr.Zero, null, out IntPtr size);
            if (err != ErrorCode.Success)
                return new InfoBuffer(null);
            var data = new byte[(long)size];
            err = query(size, data, out size);
            return new InfoBuffer(data);
        }

        public static InfoBuffer GetPlatformInfo(Platform platform, PlatformInfo name, out ErrorCode err)
            => Query((IntPtr s, byte[] v, out IntPtr r) => clGetPlatformInfo(platform, name, s, v, out r), out err);

        public static InfoBuffer GetDeviceInfo(Device device, DeviceInfo name, out ErrorCode err)
            => Query((IntPtr s, byte[] v, out IntPtr r) => clGetDeviceInfo(device, name, s, v, out r), out err);

        public static InfoBuffer GetProgramBuildInfo(Program program, Device device, ProgramBuildInfo name, out ErrorCode err)
            => Query((IntPtr s, byte[] v, out IntPtr r) => clGetProgramBuildInfo(program, device, name, s, v, out r), out err);

        public static bool IsValid(Context context) => context.Handle != IntPtr.Zero;

        public static Context CreateContext(IntPtr[] properties, uint numDevices, Device[] devices, ContextNotify notify, IntPtr userData, out ErrorCode err)
            => clCreateContext(properties, numDevices, devices, notify, userData, out err);

        public static CommandQueue CreateCommandQueue(Context context, Device device, CommandQueueProperties properties, out ErrorCode err)
            => clCreateCommandQueue(context, device, properties, out err);

        public static Program CreateProgramWithSource(Context context, uint count, string[] strings, IntPtr[] lengths, out ErrorCode err)
            => clCreateProgramWithSource(context, count, strings, lengths, out err);

        public static ErrorCode BuildProgram(Program program, uint numDevices, Device[] devices, string options, ProgramNotify notify, IntPtr userData)
            => clBuildProgram(program, numDevices, devices, options, notify, userData);

        public static Kernel CreateKernel(Program program, string kernelName, out ErrorCode err)
            => clCreateKernel(program, kernelName, out err);

        /// <summary>
        /// The host pointer is always null here, so the only flags that work are those that need no
        /// host memory. Under the OpenCL standard, CopyHostPtr or UseHostPtr with a null host
        /// pointer fails with InvalidHostPtr and gives no usable buffer.
        /// </summary>
        public static Mem CreateBuffer(Context context, MemFlags flags, int size, out ErrorCode err)
            => clCreateBuffer(context, flags, (IntPtr)size, IntPtr.Zero, out err);

        public static ErrorCode SetKernelArg(Kernel kernel, uint index, Mem buffer)
        {
            var handle = GCHandle.Alloc(buffer.Handle, GCHandleType.Pinned);
            try { return clSetKernelArg(kernel, index, (IntPtr)IntPtr.Size, handle.AddrOfPinnedObject()); }
            finally { handle.Free(); }
        }

        /// <summary>A value argument (int, float ...) of the given byte size.</summary>
        public static ErrorCode SetKernelArg<T>(Kernel kernel, uint index, IntPtr size, T value) where T : struct
        {
            // Pinning the boxed value throws ArgumentException when T holds non-blittable fields
            // such as bool or char. The native call copies exactly size bytes from the pinned
            // value, so size should match T's byte size, for example 4 for an int or float.
            var handle = GCHandle.Alloc(value, GCHandleType.Pinned);
            try { return clSetKernelArg(kernel, index, size, handle.AddrOfPinnedObject()); }
            finally { handle.Free(); }
        }

        public static ErrorCode EnqueueWriteBuffer(CommandQueue queue, Mem buffer, Bool blocking, IntPtr offset, IntPtr cb, IntPtr ptr, uint numEvents, Event[] waitList, out Event e)
            => clEnqueueWriteBuffer(queue, buffer, blocking, offset, cb, ptr, numEvents, waitList, out e);

        public static ErrorCode EnqueueReadBuffer(CommandQueue queue, Mem buffer, Bool blocking, IntPtr offset, IntPtr cb, IntPtr ptr, uint numEvents, Event[] waitList, out Event e)
            => clEnqueueReadBuffer(queue, buffer, blocking, offset, cb, ptr, numEvents, waitList, out e);

        public static ErrorCode EnqueueNDRangeKernel(CommandQueue queue, Kernel kernel, uint workDim, IntPtr[] globalOffset, IntPtr[] globalSize, IntPtr[] localSize, uint numEvents, Event[] waitList, out Event e)
            => clEnqueueNDRangeKernel(queue, kernel, workDim, globalOffset, globalSize, localSize, numEvents, waitList, out e);

        public static ErrorCode Finish(CommandQueue queue) => clFinish(queue);
        public static ErrorCode ReleaseProgram(Program program) => clReleaseProgram(program);
        public static ErrorCode ReleaseKernel(Kernel kernel) => clReleaseKernel(kernel);
        public static ErrorCode ReleaseCommandQueue(CommandQueue queue) => clReleaseCommandQueue(queue);
        public static ErrorCode ReleaseMemObject(Mem mem) => clReleaseMemObject(mem);
        public static ErrorCode ReleaseEvent(Event e) => clReleaseEvent(e);
    }
}
