using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Alvetro.GeodeticNetworks.MOVE3
{
    /// <summary>
    /// Class to register, to un-register and check the registration of a COM DLL.
    /// It is imperative to execute this class' functionality on a process that is
    /// run with administrator rights:
    ///   * Read http://msdn2.microsoft.com/en-us/library/48f0s975.aspx for best practices for code access security.
    /// </summary>
    public class ComRegistration
    {
        /// <summary>
        /// The signature matches the standard DllRegisterServer and DllUnregisterServer exports,
        /// which take no arguments and return an HRESULT. Only 0 (S_OK) counts as success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint DllRegUnRegAPI();

        /// <summary>
        /// Imports the LoadLibrary kernel function from Kernel32.dll.
        /// LoadLibrary handles to a windows instance of and loads a DLL.
        /// If the DLL is already loaded the same instance will be returned.
        /// </summary>
        /// <param name="strLibraryName">File path of DLL to load.</param>
        /// <returns>Returns the instance handle of the loaded DLL.</returns>
        [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string strLibraryName);

        /// <summary>
        /// Imports the FreeLibrary kernel function from Kernel32.dll.
        /// FreeLibrary will decrement the number of instances of the loaded DLL.
        /// Once the count reaches zero the DLL will be unloaded from memory.
        /// </summary>
        /// <param name="hModule">Handle of loaded library.</param>
        /// <returns>Returns true if DLL was successfully freed - indicating the already
        /// loaded DLL in memory is unloaded to have the file completely released.</returns>
        [DllImport("Kernel32.dll", EntryPoint = "FreeLibrary", CallingConvention = CallingConvention.StdCall)]
        private static extern int FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Imports the GetProcAddress kernel function from Kernel32.dll.
        /// GetProcAddress will search the loaded library for a specified
        /// exported function and returns its pointer if found.
        /// </summary>
        /// <param name="hModule">Handle of loaded library.</param>
        /// <param name="lpProcName">Name of exported function to search for.</param>
        /// <returns>Returns a pointer to the exported function if it is found.</returns>
        [DllImport("Kernel32.dll", EntryPoint = "GetProcAddress", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        /// <summary>
        /// Registers a COM DLL located on the hard drive.
        /// This method will try to access the DLL entry point DllRegisterServer.
        /// If the entry point is unavailable the registration will not succeed.
        /// </summary>
        /// <param name="comDll">File path of the COM DLL to register including filename.</param>
        /// <returns>Returns true if the COM DLL was successfully registered.</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = @"BUILTIN\Administrators")]
        public static bool RegisterCOMAPI(string comDll)
        {
            // A path that does not exist returns false without loading anything. No exception is
            // raised for a missing file.
            if (!File.Exists(comDll))
            {
                return false;
            }

            // Load DLL into memory (loads if not loaded)
            IntPtr ptrLoadLibrary = LoadLibrary(comDll);
            // LoadLibrary returns IntPtr.Zero when the file is not a loadable DLL, and that zero
            // handle is passed straight to GetProcAddress.
            IntPtr ptrdllRegisterServer = IntPtr.Zero;

            // Get entry point
            ptrdllRegisterServer = GetProcAddress(ptrLoadLibrary, "DllRegisterServer");
            // This early return skips FreeLibrary, so a DLL that loads but has no
            // DllRegisterServer export stays loaded in the process.
            if (ptrdllRegisterServer == IntPtr.Zero)
            {
                return false;
            }

            // We have found the entry point, so call it to perform the registration
            var dllRegister = (DllRegUnRegAPI) Marshal.GetDelegateForFunctionPointer(ptrdllRegisterServer, typeof(DllRegUnRegAPI));
            // The export must run while the library is still loaded, so FreeLibrary can only come
            // after this call. Any nonzero HRESULT, including S_FALSE (1), is reported as failure.
            bool isRegistered = dllRegister() == 0u;
            FreeLibrary(ptrLoadLibrary);
            ptrLoadLibrary = IntPtr.Zero;
            return isRegistered;
        }

        /// <summary>
        /// Unregisters a COM DLL located on the hard drive.
        /// This method will try to access the DLL entry point DllUnregisterServer.
        /// If the entry point is unavailable the un-registration will not succeed.
        /// </summary>
        /// <param name="comDll">File path of the COM DLL to unregister including filename.</param>
        /// <returns>Returns true if the COM DLL was successfully unregistered.</returns>
        [PrincipalPermission(SecurityAction.Demand, Role = @"BUILTIN\Administrators")]
        public static bool UnregisterCOMAPI(string comDll)
        {
            if (!File.Exists(comDll))
            {
                return false;
            }

            // Load DLL into memory (loads if not loaded)
            IntPtr ptrLoadLibrary = LoadLibrary(comDll);
            // LoadLibrary returns IntPtr.Zero when the file is not a loadable DLL, and that zero
            // handle is passed straight to GetProcAddress.
            IntPtr ptrdllunRegisterServer = IntPtr.Zero;

            // Get entry point
            ptrdllunRegisterServer = GetProcAddress(ptrLoadLibrary, "DllUnregisterServer");
            // This early return skips FreeLibrary, so a DLL that loads but has no
            // DllUnregisterServer export stays loaded in the process.
            if (ptrdllunRegisterServer == IntPtr.Zero)
            {
                return false;
            }

            // We have found the entry point, so call it to perform the un-registration
            var dllUnregister = (DllRegUnRegAPI) Marshal.GetDelegateForFunctionPointer(ptrdllunRegisterServer, typeof(DllRegUnRegAPI));
            // Any nonzero HRESULT returned by DllUnregisterServer is reported as failure.
            bool isureg = dllUnregister() == 0u;
            FreeLibrary(ptrLoadLibrary);
            ptrLoadLibrary = IntPtr.Zero;
            return isureg;
        }

        /// <summary>
        /// Checks the registration of the file.
        /// This method will try to load the file. If it can be loaded
        /// the method considers it to be available for loading.
        /// </summary>
        /// <param name="comDll">File to check for registration.</param>
        /// <returns>Returns true if the file is registered.</returns>
        public static bool IsCOMAPIRegistered(string comDll)
        {
            if (!File.Exists(comDll))
            {
                return false;
            }

            // This only shows that the file can be loaded as a DLL. Registry registration is never
            // consulted, so a loadable but unregistered DLL still returns true.
            bool isLibraryRegistered = true;
            IntPtr ptrLoadLibrary = IntPtr.Zero;
            try
            {
                ptrLoadLibrary = LoadLibrary(comDll);
                if (ptrLoadLibrary == IntPtr.Zero)
                {
                    isLibraryRegistered = false;
                }
            }
            finally
            {
                // This runs even when the load failed, in which case FreeLibrary receives
                // IntPtr.Zero.
                FreeLibrary(ptrLoadLibrary);
                ptrLoadLibrary = IntPtr.Zero;
            }

            return isLibraryRegistered;
        }
    }
}
