/*
 * Holds the results of querying one OpenCL platform and its devices as plain settable properties,
 * with no logic of its own. Every reference property starts as null, and every number or flag
 * starts at zero or false, until a caller assigns it.
 */
namespace EOpenCL.OpenCL
{
    using System;
    using System.Collections.Generic;

    public class PlatformInformationOpenCL
    {
        public string PlatformName { get; set; } = null;

        public string PlatformVendor { get; set; } = null;

        public string PlatformVersion { get; set; } = null;

        public List<string> PlatformExtensions { get; set; } = null;

        /// <summary>
        /// This list is separate from the DeviceExtensions list on each device entry, so the two
        /// can differ.
        /// </summary>
        public List<string> DeviceExtensions { get; set; } = null;

        /// <summary>
        /// No list is created here, so a reader must check for null before enumerating devices.
        /// </summary>
        public List<DeviceInformationOpenCL> DeviceInformationList { get; set; } = null;

        public class DeviceInformationOpenCL
        {
            public string DeviceVendor { get; set; } = null; // CL_DEVICE_VENDOR

            public int DeviceVendorId { get; set; } // CL_DEVICE_VENDOR_ID

            public int DeviceVersion { get; set; } // CL_DEVICE_VERSION

            public string DeviceName { get; set; } = null; // CL_DEVICE_NAME

            public string DeviceType { get; set; } = null; // CL_DEVICE_TYPE

            public string DeviceDriverVersion { get; set; } = null; // CL_DRIVER_VERSION

            public string DeviceProfile { get; set; } = null; // CL_DEVICE_PROFILE

            public bool DeviceCompilerAvailable { get; set; } = false; // CL_DEVICE_COMPILER_AVAILABLE

            /// <summary>
            /// UInt32.MinValue is zero, so an unqueried value reads as zero rather than as missing.
            /// </summary>
            public uint addressBits { get; set; } = UInt32.MinValue; // CL_DEVICE_ADDRESS_BITS

            public uint MaxComputeUnits { get; set; } = UInt32.MinValue; // CL_DEVICE_MAX_COMPUTE_UNITS

            public List<string> DeviceExtensions { get; set; } = null; // CL_DEVICE_EXTENSIONS + CL_PLATFORM_EXTENSIONS

            /// <summary>
            /// OpenCL reports these sizes in bytes as 64-bit values, which is why they are stored
            /// as ulong.
            /// </summary>
            public ulong MaxMemAllocSize { get; set; } = UInt64.MinValue; // CL_DEVICE_MAX_MEM_ALLOC_SIZE
            
            public ulong GlobalMemSize { get; set; } = UInt64.MinValue; // CL_DEVICE_GLOBAL_MEM_SIZE

            public ulong LocalMemSize { get; set; } = UInt64.MinValue; // CL_DEVICE_LOCAL_MEM_SIZE

            public bool EndianLittle { get; set; } = false; // CL_DEVICE_ENDIAN_LITTLE

            /// <summary>
            /// A false default cannot be told apart from a device that reports itself unavailable.
            /// </summary>
            public bool DeviceAvailable { get; set; } = false; // CL_DEVICE_AVAILABLE
        }
    }
}
