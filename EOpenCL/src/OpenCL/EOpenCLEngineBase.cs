/*
 * Lists the OpenCL platforms and their default devices, picks a preferred platform by vendor name,
 * and builds one named kernel from an embedded resource on a device chosen by index. The
 * constructor fills PlatformAndDeviceList with a PlatformInformationOpenCL record per platform,
 * holding its strings, extensions and per-device properties, and then sets ActiveDevice.
 * SetupCalculation lists the default devices again, reuses or recreates the context, and creates
 * the queue, program and kernel. CheckErr is the shared error path: any failure stores a message
 * in _Errormessage and sets rebuildContext, which makes the next SetupCalculation create a new
 * context. Release frees the program, kernel and queue but keeps the context for reuse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EOpenCL.OpenCL;
using Alvetro.Utils;
using OpenCL.Net;

namespace EOpenCL.OpenCL
{
    /// <summary>
    /// Holds one context, queue, program and kernel at a time, and SetupCalculation replaces them
    /// on each call.
    /// </summary>
    public class EOpenCLEngineBase
    {
        /// <summary>
        /// Set true only when SetupCalculation gets past kernel creation, and Release does not
        /// clear it.
        /// </summary>
        public bool CalculationHasBeenInitialized;

        protected Context _context;
        protected Device _device;
        protected CommandQueue _cmdQueue;
        protected Kernel kernel;
        protected Program program1;
        protected const int _kernelNumber = 32768;
        /// <summary>
        /// Set by every failed CheckErr and cleared only when SetupCalculation creates a new
        /// context.
        /// </summary>
        public bool rebuildContext;
        public List<PlatformInformationOpenCL> PlatformAndDeviceList { get; set; }
        public PlatformInformationOpenCL ActiveDevice { get; set; }

        public string _Errormessage = "";
        /// <summary>
        /// Device index of the current context, with -1 meaning no context has been created yet, so
        /// the first SetupCalculation always builds one.
        /// </summary>
        protected int _deviceNumber = -1;
        /// <summary>
        /// Cleared when context creation fails in SetupCalculation, and not set back to true in
        /// this class.
        /// </summary>
        public bool hasValidResult = true;

        /// <summary>
        /// Returns false when the native OpenCL library cannot be loaded or the platform query
        /// reports an error; any other exception reaches the caller.
        /// </summary>
        public static bool SupportsOpenCL()
        {
            try
            {
                ErrorCode e;
                Cl.GetPlatformIDs(out e);
                return e == ErrorCode.Success;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        } // end funktion SupportsOpenCL()

        /// <summary>
        /// Any exception during enumeration is logged and ends the constructor early, leaving a
        /// partly filled list and no ActiveDevice.
        /// </summary>
        public EOpenCLEngineBase()
        {
            try
            {
                ErrorCode err;

                var platforms = Cl.GetPlatformIDs(out err);
                // A null platform array leaves PlatformAndDeviceList null, so callers must check
                // it before use.
                if (platforms == null)
                {
                    ECrashLog.sLogMessage("openCL support issue :  (" + err.ToString() + ")");
                    return;
                }

                // A non-success code is only logged, and enumeration still runs over whatever
                // platforms came back.
                if (err != ErrorCode.Success)
                {
                    ECrashLog.sLogMessage("OpenCL support issue :  (" + err.ToString() + ")");
                }

                foreach (var platform in platforms)
                {
                    PlatformInformationOpenCL PlatformInformation = new PlatformInformationOpenCL();
                    ErrorCode err1;
                    // The error codes from these info queries are overwritten by each call and
                    // never checked.
                    InfoBuffer name = Cl.GetPlatformInfo(platform, PlatformInfo.Name, out err1);

                    char[] Castname = name.CastToArray<char>(name.Size); 
                    PlatformInformation.PlatformName = new string(Castname); 

                    name = Cl.GetPlatformInfo(platform, PlatformInfo.Vendor, out err1);
                    char[] Castname1 = name.CastToArray<char>(name.Size);
                    PlatformInformation.PlatformVendor =  new string(Castname1);

                    name = Cl.GetPlatformInfo(platform, PlatformInfo.Version, out err1);
                    char[] Castname2 = name.CastToArray<char>(name.Size);
                    PlatformInformation.PlatformVersion = new string(Castname2);

                    name = Cl.GetPlatformInfo(platform, PlatformInfo.Extensions, out err1);
                    string str = new string(name.CastToArray<char>(name.Size));

                    // Splitting on single spaces keeps empty entries wherever spaces repeat or the
                    // string ends with one.
                    string[] res = str.Split(' ');
                    List<string> strList1 = new List<string>();
                    for (int i = 0; i < res.Length; i++)
                    {
                        strList1.Add(res[i]);
                    }
                    PlatformInformation.DeviceExtensions = strList1;

                   // The default device type is enumerated here, as in SetupCalculation, so a
                   // device index taken from this list selects the same device there.
                   var type = DeviceType.Default;
                   var platformdevices = Cl.GetDeviceIDs(platform, type, out err1);
                    foreach (var device in platformdevices)
                    {
                        PlatformInformationOpenCL.DeviceInformationOpenCL deviceInformation = new PlatformInformationOpenCL.DeviceInformationOpenCL();
                        ErrorCode err2;
                        // Each device property is read separately into a fresh
                        // DeviceInformationOpenCL, with err2 ignored as with the platform queries.
                        InfoBuffer DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.Type, out err2);
                        var val = DeviceInformation.CastTo<DeviceType>();
                        deviceInformation.DeviceType = val.ToString();
                         
                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.Vendor, out err2);
                        char[] nameVendor = DeviceInformation.CastToArray<char>(DeviceInformation.Size);
                        deviceInformation.DeviceVendor = new string(nameVendor);
    
                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.VendorId, out err2);
                        var Id = DeviceInformation.CastTo<int>();
                        deviceInformation.DeviceVendorId = Id;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.Version, out err2);
                        var Version = DeviceInformation.CastTo<int>();
                        deviceInformation.DeviceVersion = Version;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.Name, out err2);
                        char[] nameDevice = DeviceInformation.CastToArray<char>(DeviceInformation.Size);
                        deviceInformation.DeviceName = new string(nameDevice); ;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.DriverVersion, out err2);
                        char[] nameDriver = DeviceInformation.CastToArray<char>(DeviceInformation.Size);
                        deviceInformation.DeviceDriverVersion = new string(nameDriver); ;


                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.Profile, out err2);
                        char[] nameDeviceProfile = DeviceInformation.CastToArray<char>(DeviceInformation.Size);
                        deviceInformation.DeviceProfile = new string(nameDeviceProfile);

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.CompilerAvailable, out err2);
                        var CompilerAvailable = DeviceInformation.CastTo<bool>();
                        deviceInformation.DeviceCompilerAvailable = CompilerAvailable ;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.MaxComputeUnits, out err2);
                        // Read before AddressBits but stored after it, so whatWeWant holds the
                        // compute-unit count until it is assigned below.
                        var whatWeWant = DeviceInformation.CastTo<uint>();

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.AddressBits, out err2);
                        var addressBits = DeviceInformation.CastTo<uint>();
                        deviceInformation.addressBits = addressBits;

                        deviceInformation.MaxComputeUnits = whatWeWant ; 
      
                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.Extensions, out err2);


                        var exten = DeviceInformation.CastToArray<char>(DeviceInformation.Size);
                        var str2 = new string(exten);

                        string[] res2 = str2.Split(' ');
                        List<string> strList2 = new List<string>();
                        for (int i = 0; i < res2.Length; i++)
                        {
                            strList2.Add(res2[i]);
                        }
                        deviceInformation.DeviceExtensions = strList2;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.MaxMemAllocSize, out err2);
                        var MaxMemAllocSize = DeviceInformation.CastTo<ulong>();
                        deviceInformation.MaxMemAllocSize = MaxMemAllocSize;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.GlobalMemSize, out err2);
                        var GlobalMemSize = DeviceInformation.CastTo<ulong>();
                        deviceInformation.GlobalMemSize = GlobalMemSize;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.LocalMemSize, out err2);
                        var LocalMemSize = DeviceInformation.CastTo<ulong>();
                        deviceInformation.LocalMemSize = LocalMemSize;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.Available, out err2);
                        var Available = DeviceInformation.CastTo<bool>();
                        deviceInformation.DeviceAvailable = Available;

                        DeviceInformation = Cl.GetDeviceInfo(device, DeviceInfo.EndianLittle, out err2);
                        var endianLittle = DeviceInformation.CastTo<bool>();
                        deviceInformation.EndianLittle = endianLittle;

                        // The list is created lazily, so a platform with no default devices keeps
                        // a null DeviceInformationList, which IsDeviceAviable tolerates.
                        if(PlatformInformation.DeviceInformationList == null)
                        {
                            PlatformInformation.DeviceInformationList = new List<PlatformInformationOpenCL.DeviceInformationOpenCL>();
                        }
                        PlatformInformation.DeviceInformationList.Add(deviceInformation); 
                    }

                    // Created on the first platform, so the list stays null when no platform was
                    // enumerated.
                    if (PlatformAndDeviceList == null)
                    {
                        PlatformAndDeviceList = new List<PlatformInformationOpenCL>(); 
                    }
                    PlatformAndDeviceList.Add( PlatformInformation );
                }

            }
            catch(Exception  ex)
            {
                ECrashLog.sLogMessage("OpenCL Error: " + ex.Message);
                return;
            }

            if (PlatformAndDeviceList == null)
                return;

            // The loop does not break, so when two platforms match, the later one wins. Vendors
            // are tried in priority order nvidia, then amd, then intel, and a lower-priority pass
            // runs only when no earlier pass matched.
            foreach (var device in PlatformAndDeviceList)
            {
                string name = "nvidia";
                if (IsDeviceAviable(device, name))
                {
                    ActiveDevice = device;
                } 
            }

            if (ActiveDevice == null)
            {
                foreach (var device in PlatformAndDeviceList)
                {
                    string name = "amd";
                    if (IsDeviceAviable(device, name))
                    {
                        ActiveDevice = device;
                    }
                }
            }

            if (ActiveDevice == null)
            {
                foreach (var device in PlatformAndDeviceList)
                {
                    string name = "intel";
                    if (IsDeviceAviable(device, name))
                    {
                        ActiveDevice = device;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the lowercased platform name against a lowercase fragment and then tests only
        /// the platform's first device, which must be both available and able to compile.
        /// </summary>
        protected bool IsDeviceAviable(PlatformInformationOpenCL device, string name)
        {
            if (device.PlatformName.ToLower().Contains(name))
            {
                // A null list makes the null-conditional give null, which compares as not greater
                // than zero, so the platform is rejected.
                if (device.DeviceInformationList?.Count > 0)
                {
                    bool isAviable = device.DeviceInformationList[0].DeviceAvailable;
                    bool CompilerAviable = device.DeviceInformationList[0].DeviceCompilerAvailable;

                    if (isAviable & CompilerAviable)
                    {
                        return true; 
                    }
                }
            }
            return false; 
        }

        /// <summary>
        /// Success leaves both _Errormessage and rebuildContext as they were, so an earlier error
        /// message lasts until another error replaces it.
        /// </summary>
        protected void CheckErr(ErrorCode err, string name, StreamWriter log = null)
        {
            if (err != ErrorCode.Success)
            {
                string errmsg = "OPENCL ERROR: " + name + " (" + err.ToString() + ")";
                ECrashLog.sLogMessage(errmsg);

                this._Errormessage = errmsg;
                rebuildContext = true;
            }
        }

        /// <summary>
        /// Returns the given writer unchanged, without opening anything.
        /// </summary>
        protected StreamWriter OpenLogWriter(StreamWriter log, int pointNumber)
        {
            return log;
        }

        /// <summary>
        /// funtionName is both the resource key that holds the kernel source and the kernel
        /// entry-point name inside it. It returns false when the index is out of range, context
        /// creation fails or the build fails.
        /// </summary>
        public bool SetupCalculation(int deviceNumber, string funtionName)
        {
            // A resource that is missing or not a byte array ends up as empty program source.
            object ob = EOpenCL.Properties.Resources.ResourceManager.GetObject(funtionName);
            ErrorCode err;
            List<Device> DeviceList = new List<Device>();
            //Find a platform  
            var platforms = Cl.GetPlatformIDs(out err);
            CheckErr(err, "Platform IDs", null);
            // Devices are gathered from every platform in order, which matches the order the
            // constructor used to fill PlatformAndDeviceList.
            foreach (var platform in platforms)
            {
                CheckErr(err, "Platform ", null);
                var platformdevices = Cl.GetDeviceIDs(platform, DeviceType.Default, out err);
                foreach (var device in platformdevices)
                {
                    CheckErr(err, "Device: " + device.ToString(), null);
                    DeviceList.Add(device);
                }
            }
            // deviceNumber indexes the default devices of all platforms concatenated in platform
            // order. For example, with two devices on the first platform and one on the second,
            // index 2 is the second platform's device.
            if (DeviceList.Count <= deviceNumber)
            {
                // An out-of-range index returns before the context or _device is touched.
                CheckErr(err, "No devices found");
                return false;
            }
            // _device is replaced even when the existing context is kept, so an unchanged index
            // reuses the context with the same device.
            _device = DeviceList[deviceNumber];

            // The context is rebuilt when there is none, the index changed, or an earlier error
            // flagged it. The flag is cleared first so that only a failure of this CreateContext
            // can set it again.
            if (!Cl.IsValid(_context) || _deviceNumber != deviceNumber || rebuildContext)
            {
                rebuildContext = false;
                // Create a context  
                _context = Cl.CreateContext(null, 1, new[] { _device }, null, IntPtr.Zero, out err);
                CheckErr(err, "Create Context");
                this._deviceNumber = deviceNumber;
            }

            // This now reads whether CreateContext itself failed. For example, a failed create
            // sets the flag through CheckErr, this returns false with hasValidResult false, and
            // the still-set flag makes the next call try again.
            if (this.rebuildContext)
            { this.hasValidResult = false; return false; }

            // Create a command queue for the selected device  
            _cmdQueue = Cl.CreateCommandQueue(_context, _device, CommandQueueProperties.None, out err);
            CheckErr(err, "Create CommandQueue");

            // Create program with source
            byte[] Ob1 = ob as byte[];
            // Encoding.Default uses the system ANSI code page on .NET Framework and UTF-8 on .NET
            // Core and later, which matters for non-ASCII source.
            string strOb = (Ob1 != null) ? Encoding.Default.GetString(Ob1) : "";
            program1 = Cl.CreateProgramWithSource(_context, 1, new string[] { strOb }, null, out err);
            CheckErr(err, "Create Program With Source");

            // Build program for our device 
            err = Cl.BuildProgram(program1, 1, new[] { _device }, string.Empty, null, IntPtr.Zero); 
            CheckErr(err, "Build Program");

            // A failed build also leaves rebuildContext set through CheckErr, so the next setup
            // recreates the context as well.
            if (err != ErrorCode.Success)
                return false;

            // The build status is checked as well, and any status other than Success ends setup
            // with false.
            InfoBuffer result = Cl.GetProgramBuildInfo(program1, _device, ProgramBuildInfo.Status, out err);

            if (result.CastTo<BuildStatus>() != BuildStatus.Success)
            {
                CheckErr(err, "Get Program Build Info");
                return false;
            }
            // Create kernel
            kernel = Cl.CreateKernel(program1, funtionName, out err);
            CheckErr(err, "CreateKernel");

            this.CalculationHasBeenInitialized = true;
            return true;
        }

        /// <summary>
        /// Frees the program, then the kernel, then the queue. The context and _deviceNumber stay,
        /// so a later SetupCalculation with the same index reuses the context unless one of these
        /// releases fails and sets rebuildContext.
        /// </summary>
        public void Release()
        {
            ErrorCode ret =  Cl.ReleaseProgram(program1);
            CheckErr(ret, "Release Program");

            ret = Cl.ReleaseKernel(kernel);
            CheckErr(ret, "Release Kernel");

            ret = Cl.ReleaseCommandQueue(_cmdQueue);
            CheckErr(ret, "Release Command Queue");
        }
    }
}
