/*
 * Declares the unmanaged entry points that a managed API layer calls on a native controller:
 * create and destroy, plus a family of callWith functions that fill a ReturnCode_t. Enum
 * converters translate between managed and native members of the same name and throw
 * ArgumentException on any value they do not list. Allocation and destroy helpers size and release
 * native buffers, checking each element count against a bound before multiplying it by the element
 * size. The rest drives module load and unload, using shared statics for the state. A GCHandle
 * kept in a LanguageSupport holds the failure message for the current phase, and ux counts
 * successful loads. A reference-counted lock object and two encoded exit lists are set up through
 * acquireLockReference and the _initatexit methods.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// onDomainUnload sets this to 1 with Interlocked.Exchange, so its teardown runs at most once
    /// per value of this field, and resetUninitialized clears it again. FixedAddressValueType keeps
    /// each of these statics at one address, so native code can keep pointers to them.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitialized;

    /// <summary>
    /// The four Progress fields are only ever set back to c.Progress.NotStarted here, by the
    /// matching reset method below.
    /// </summary>
    [FixedAddressValueType]
    internal static c.Progress vtablesProgress;

    [FixedAddressValueType]
    internal static c.Progress nativeProgress;

    /// <summary>
    /// While this stays 0, onDomainUnload does nothing at all, and resetInitialized puts it back to
    /// 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;

    /// <summary>
    /// resetDefaultDomainFlag sets this back to false.
    /// </summary>
    [FixedAddressValueType]
    internal static bool isDefaultDomain;

    [FixedAddressValueType]
    internal static c.Progress perProcessProgress;

    [FixedAddressValueType]
    internal static c.Progress perAppDomainProgress;

    /// <summary>
    /// End pointer of the app-domain exit list. _initatexit_app_domain sets it equal to the begin
    /// pointer, so a freshly created list holds no entries.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the lock object, or null when there is none. getLockObjectHandle
    /// rebuilds a GCHandle from it, and setLockObject nulls it before passing a new object to aij.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void* lockHandle;

    /// <summary>
    /// Number of holders of the lock object. addLockReference raises it, and releaseLockReference
    /// calls ail once it falls back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Slot capacity of the app-domain exit list: 32 entries across the 256 allocated bytes, which
    /// gives 8 bytes per function pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Begin pointer of the app-domain exit list, kept in EncodePointer form, so any reader has to
    /// pass it through DecodePointer before dereferencing it.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Kernel32 pair that encodes and decodes a pointer value. The _initatexit methods store the
    /// start of each exit list encoded, so a reader must use the matching decode call.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public unsafe static extern void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* EncodePointer(void* _Ptr);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int* _errno();

    /// <summary>
    /// Sized delete. deleteDx through deleteEh call it with 16 as the size of the object being
    /// freed.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void delete(void* p0, ulong p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void deleteArray(void* p0, ulong p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

    /// <summary>
    /// Together with MultiByteToWideChar, this converts text between narrow and wide encodings.
    /// wideCharCount uses the narrow-to-wide direction only to measure the result.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* newArray(ulong p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe static extern void deleteArray(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void resetBufferPointer(sbyte* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* @new(ulong p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe static extern std._Generic_error_category* getGenericErrorCategory();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern std._System_error_category* getSystemErrorCategory();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern __std_code_page __std_fs_code_page();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __CxxDetectRethrow(void* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    /// <summary>
    /// Builds a controller in the storage p0 from two std.ce values, an int and a std.m, and
    /// returns a controller pointer. destroyController is its counterpart.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.BradanexApiController* createController(bradanex.api.BradanexApiController* p0, std.ce* p1, std.ce* p2, int p3, std.m* p4);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void destroyController(bradanex.api.BradanexApiController* p0);

    /// <summary>
    /// Each callWith function takes the controller, a ReturnCode_t buffer for the result, a std.m
    /// argument and one more argument, and returns a ReturnCode_t pointer. They differ only in the
    /// type of that last argument or an added float.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCg(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.cg* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCh(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.ch* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCi(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.ci* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCj(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.cj* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCk(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.ck* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCl(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.cl* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCm(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.cm* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCn(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.cn* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCo(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.co* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCp(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.cp* p3);

    /// <summary>
    /// Same parameter types as callWithCh, so the compiler cannot tell the two apart; a caller
    /// picks one purely by name.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithChAlt(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.ch* p3);

    /// <summary>
    /// Passes a settings request together with a float in the last parameter.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithSettingsRequest(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, bradanex.api.standalone.SettingsRequest_t* p3, float p4);

    /// <summary>
    /// The three timeout variants share one signature of controller, result buffer, std.m and
    /// float. Only the entry point distinguishes them.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithTimeoutFirst(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, float p3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithTimeoutSecond(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, float p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithTimeoutThird(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, float p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCqAndTimeout(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.cq* p3, float p4);

    /// <summary>
    /// Writes into the caller-supplied std.cr buffer p1 and returns a std.cr pointer. destroyCr
    /// releases such a value.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern std.cr* getCr(bradanex.api.BradanexApiController* p0, std.cr* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithCalibrationData(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, bradanex.api.standalone.CalibrationData_t* p3);

    /// <summary>
    /// The three path variants share one signature that takes a std.filesystem.path pointer, so
    /// swapping them compiles without error.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithPathFirst(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.filesystem.path* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithPathSecond(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.filesystem.path* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern bradanex.api.ReturnCode_t* callWithPathThird(bradanex.api.BradanexApiController* p0, bradanex.api.ReturnCode_t* p1, std.m* p2, std.filesystem.path* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    /// <summary>
    /// Converts narrow text in a given code page into a wide buffer, reporting through a
    /// __std_fs_convert_result.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern __std_fs_convert_result __std_fs_convert_narrow_to_wide(__std_code_page p0, sbyte* p1, int p2, char* p3, int p4);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern void* _getFiberPtrId();

    /// <summary>
    /// nativeExitCallback calls this only when uz is set.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal static extern void Sleep(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void abort();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void __security_init_cookie();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal unsafe static extern void** __current_exception_context();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    internal static extern void terminate();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void** __current_exception();

    /// <summary>
    /// Maps each managed member to the native member with the same name. Any other value, such as
    /// an integer cast to the enum, throws ArgumentException instead of passing through unchanged.
    /// </summary>
    internal static bradanex.api.standalone.TimeSource_e ToNative(JalriNor.Api.TimeSource managedEnum)
    {
        return managedEnum switch
        {
            JalriNor.Api.TimeSource.TIME_SOURCE_UNKNOWN => bradanex.api.standalone.TimeSource_e.TIME_SOURCE_UNKNOWN, 
            JalriNor.Api.TimeSource.PPS => bradanex.api.standalone.TimeSource_e.PPS, 
            JalriNor.Api.TimeSource.PTP => bradanex.api.standalone.TimeSource_e.PTP, 
            JalriNor.Api.TimeSource.NTP => bradanex.api.standalone.TimeSource_e.NTP, 
            JalriNor.Api.TimeSource.RTC => bradanex.api.standalone.TimeSource_e.RTC, 
            _ => throw new ArgumentException("Invalid TimeSource_e value"), 
        };
    }

    /// <summary>
    /// Reads through nativeEnum, so the pointer must be non-null and point at a readable value. A
    /// native value outside the five listed ones throws ArgumentException.
    /// </summary>
    internal unsafe static JalriNor.Api.TimeSource ToManaged(bradanex.api.standalone.TimeSource_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.TimeSource_e.TIME_SOURCE_UNKNOWN => JalriNor.Api.TimeSource.TIME_SOURCE_UNKNOWN, 
            bradanex.api.standalone.TimeSource_e.PPS => JalriNor.Api.TimeSource.PPS, 
            bradanex.api.standalone.TimeSource_e.PTP => JalriNor.Api.TimeSource.PTP, 
            bradanex.api.standalone.TimeSource_e.NTP => JalriNor.Api.TimeSource.NTP, 
            bradanex.api.standalone.TimeSource_e.RTC => JalriNor.Api.TimeSource.RTC, 
            _ => throw new ArgumentException("Invalid TimeSource value"), 
        };
    }

    /// <summary>
    /// Only UNKNOWN and the two DISCOVERY product values are accepted. Any other native product
    /// code throws, so a newly added native product type fails here until it is mapped.
    /// </summary>
    internal unsafe static JalriNor.Api.ProductType ToManaged(bradanex.api.standalone.ProductType_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.ProductType_e.UNKNOWN => JalriNor.Api.ProductType.UNKNOWN, 
            bradanex.api.standalone.ProductType_e.DISCOVERY_MONO => JalriNor.Api.ProductType.DISCOVERY_MONO, 
            bradanex.api.standalone.ProductType_e.DISCOVERY_STEREO => JalriNor.Api.ProductType.DISCOVERY_STEREO, 
            _ => throw new ArgumentException("Invalid ProductType value"), 
        };
    }

    /// <summary>
    /// Returns how many wide characters are needed to hold _str after conversion, plus one slot.
    /// _count is a byte count and need not include a terminator.
    /// </summary>
    internal unsafe static ulong wideCharCount(sbyte* _str, ulong _count)
    {
        // The conversion call takes an int length, so a count above int.MaxValue would be
        // truncated by the cast. It is rejected before that can happen.
        if (_count > int.MaxValue)
        {
            throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
        }
        // A null output buffer with size 0 makes the call report only the required length, without
        // writing anything.
        ulong num = (ulong)MultiByteToWideChar(3u, 0u, _str, (int)_count, null, 0);
        // A result of 0 means failure only when there was input to convert. An empty input
        // legitimately yields 0, and the method then returns 1.
        if (num == 0 && _count != 0)
        {
            throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
        }
        // Example: 10 bytes that convert to 10 wide characters return 11; the extra slot leaves
        // room for a terminator.
        return num + 1;
    }

    /// <summary>
    /// Reads the first 8 bytes of b as a pointer and frees it with the array form of delete.
    /// </summary>
    internal unsafe static void destroyCharBuffer(msclr.interop.details.at* b)
    {
        deleteArray((void*)(*(long*)b));
    }

    /// <summary>
    /// There are four strobe values. SO_UNKNOWN is sent to native code as a value in its own right
    /// rather than rejected.
    /// </summary>
    internal static bradanex.api.standalone.StrobeOutput_e ToNative(JalriNor.Api.StrobeOutput managedEnum)
    {
        return managedEnum switch
        {
            JalriNor.Api.StrobeOutput.SO_UNKNOWN => bradanex.api.standalone.StrobeOutput_e.SO_UNKNOWN, 
            JalriNor.Api.StrobeOutput.DISABLED => bradanex.api.standalone.StrobeOutput_e.DISABLED, 
            JalriNor.Api.StrobeOutput.ENABLED => bradanex.api.standalone.StrobeOutput_e.ENABLED, 
            JalriNor.Api.StrobeOutput.CONTINUOUS => bradanex.api.standalone.StrobeOutput_e.CONTINUOUS, 
            _ => throw new ArgumentException("Invalid StrobeOutput value"), 
        };
    }

    /// <summary>
    /// Because SO_UNKNOWN has its own mapping, an unknown native strobe state reaches managed code
    /// as a value. Only values outside the four names throw.
    /// </summary>
    internal unsafe static JalriNor.Api.StrobeOutput ToManaged(bradanex.api.standalone.StrobeOutput_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.StrobeOutput_e.SO_UNKNOWN => JalriNor.Api.StrobeOutput.SO_UNKNOWN, 
            bradanex.api.standalone.StrobeOutput_e.DISABLED => JalriNor.Api.StrobeOutput.DISABLED, 
            bradanex.api.standalone.StrobeOutput_e.ENABLED => JalriNor.Api.StrobeOutput.ENABLED, 
            bradanex.api.standalone.StrobeOutput_e.CONTINUOUS => JalriNor.Api.StrobeOutput.CONTINUOUS, 
            _ => throw new ArgumentException("Invalid StrobeOutput_e value"), 
        };
    }

    /// <summary>
    /// Covers the unknown value and the three transport kinds (UDP unicast, TCP server, TCP
    /// client); anything else throws.
    /// </summary>
    internal static bradanex.api.standalone.InputProtocolType_e ToNative(JalriNor.Api.InputProtocolType managedEnum)
    {
        return managedEnum switch
        {
            JalriNor.Api.InputProtocolType.COMM_UNKNOWN => bradanex.api.standalone.InputProtocolType_e.COMM_UNKNOWN, 
            JalriNor.Api.InputProtocolType.UDP_UNICAST => bradanex.api.standalone.InputProtocolType_e.UDP_UNICAST, 
            JalriNor.Api.InputProtocolType.TCP_SERVER => bradanex.api.standalone.InputProtocolType_e.TCP_SERVER, 
            JalriNor.Api.InputProtocolType.TCP_CLIENT => bradanex.api.standalone.InputProtocolType_e.TCP_CLIENT, 
            _ => throw new ArgumentException("Invalid InputProtocolType value"), 
        };
    }

    /// <summary>
    /// Inverse of the ToNative overload above, with the same four members, so a round trip returns
    /// the original value.
    /// </summary>
    internal unsafe static JalriNor.Api.InputProtocolType ToManaged(bradanex.api.standalone.InputProtocolType_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.InputProtocolType_e.COMM_UNKNOWN => JalriNor.Api.InputProtocolType.COMM_UNKNOWN, 
            bradanex.api.standalone.InputProtocolType_e.UDP_UNICAST => JalriNor.Api.InputProtocolType.UDP_UNICAST, 
            bradanex.api.standalone.InputProtocolType_e.TCP_SERVER => JalriNor.Api.InputProtocolType.TCP_SERVER, 
            bradanex.api.standalone.InputProtocolType_e.TCP_CLIENT => JalriNor.Api.InputProtocolType.TCP_CLIENT, 
            _ => throw new ArgumentException("Invalid InputProtocolType_e value"), 
        };
    }

    /// <summary>
    /// Only the unknown value and the ONE and HALF scale factors are accepted from native code.
    /// </summary>
    internal unsafe static JalriNor.Api.VideoScaleFactor ToManaged(bradanex.api.standalone.VideoScaleFactor_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.VideoScaleFactor_e.VSF_UNKNOWN => JalriNor.Api.VideoScaleFactor.VSF_UNKNOWN, 
            bradanex.api.standalone.VideoScaleFactor_e.ONE => JalriNor.Api.VideoScaleFactor.ONE, 
            bradanex.api.standalone.VideoScaleFactor_e.HALF => JalriNor.Api.VideoScaleFactor.HALF, 
            _ => throw new ArgumentException("Invalid VideoScaleFactor_e value"), 
        };
    }

    /// <summary>
    /// Managed-to-native direction of the scale factor mapping; it throws for any value other than
    /// its three members.
    /// </summary>
    internal static bradanex.api.standalone.VideoScaleFactor_e ToNative(JalriNor.Api.VideoScaleFactor managedEnum)
    {
        return managedEnum switch
        {
            JalriNor.Api.VideoScaleFactor.VSF_UNKNOWN => bradanex.api.standalone.VideoScaleFactor_e.VSF_UNKNOWN, 
            JalriNor.Api.VideoScaleFactor.ONE => bradanex.api.standalone.VideoScaleFactor_e.ONE, 
            JalriNor.Api.VideoScaleFactor.HALF => bradanex.api.standalone.VideoScaleFactor_e.HALF, 
            _ => throw new ArgumentException("Invalid VideoScaleFactor value"), 
        };
    }

    /// <summary>
    /// The four white-balance modes map one to one, and WB_UNKNOWN passes through rather than
    /// throwing.
    /// </summary>
    internal static bradanex.api.standalone.WhiteBalanceMode_e ToNative(JalriNor.Api.WhiteBalanceMode managedEnum)
    {
        return managedEnum switch
        {
            JalriNor.Api.WhiteBalanceMode.WB_UNKNOWN => bradanex.api.standalone.WhiteBalanceMode_e.WB_UNKNOWN, 
            JalriNor.Api.WhiteBalanceMode.WB_OFF => bradanex.api.standalone.WhiteBalanceMode_e.WB_OFF, 
            JalriNor.Api.WhiteBalanceMode.WB_DYNAMIC => bradanex.api.standalone.WhiteBalanceMode_e.WB_DYNAMIC, 
            JalriNor.Api.WhiteBalanceMode.WB_FIXED => bradanex.api.standalone.WhiteBalanceMode_e.WB_FIXED, 
            _ => throw new ArgumentException("Invalid WhiteBalanceMode value"), 
        };
    }

    /// <summary>
    /// Inverse of the white-balance ToNative overload, and it throws on the same kind of unlisted
    /// value.
    /// </summary>
    internal unsafe static JalriNor.Api.WhiteBalanceMode ToManaged(bradanex.api.standalone.WhiteBalanceMode_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.WhiteBalanceMode_e.WB_UNKNOWN => JalriNor.Api.WhiteBalanceMode.WB_UNKNOWN, 
            bradanex.api.standalone.WhiteBalanceMode_e.WB_OFF => JalriNor.Api.WhiteBalanceMode.WB_OFF, 
            bradanex.api.standalone.WhiteBalanceMode_e.WB_DYNAMIC => JalriNor.Api.WhiteBalanceMode.WB_DYNAMIC, 
            bradanex.api.standalone.WhiteBalanceMode_e.WB_FIXED => JalriNor.Api.WhiteBalanceMode.WB_FIXED, 
            _ => throw new ArgumentException("Invalid WhiteBalanceMode_e value"), 
        };
    }

    /// <summary>
    /// releaseBb and releaseBf both reinterpret their argument as a std.bk and hand it to xr, so
    /// both types must share that layout.
    /// </summary>
    internal unsafe static void releaseBb(std.bb* b)
    {
        xr((std.bk*)b);
    }

    internal unsafe static void releaseBf(std.bf* b)
    {
        xr((std.bk*)b);
    }

    /// <summary>
    /// Only two settings selectors exist. Passing anything else throws before a native call is
    /// attempted.
    /// </summary>
    internal static bradanex.api.standalone.SelectSettings_e ToNative(JalriNor.Api.SelectSettings managedEnum)
    {
        return managedEnum switch
        {
            JalriNor.Api.SelectSettings.UNKNOWN_SETTINGS => bradanex.api.standalone.SelectSettings_e.UNKNOWN_SETTINGS, 
            JalriNor.Api.SelectSettings.NAV_PARSER_SETTINGS => bradanex.api.standalone.SelectSettings_e.NAV_PARSER_SETTINGS, 
            _ => throw new ArgumentException("Invalid SelectSettings value"), 
        };
    }

    /// <summary>
    /// Native-to-managed counterpart for the two settings selectors.
    /// </summary>
    internal unsafe static JalriNor.Api.SelectSettings ToManaged(bradanex.api.standalone.SelectSettings_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.SelectSettings_e.UNKNOWN_SETTINGS => JalriNor.Api.SelectSettings.UNKNOWN_SETTINGS, 
            bradanex.api.standalone.SelectSettings_e.NAV_PARSER_SETTINGS => JalriNor.Api.SelectSettings.NAV_PARSER_SETTINGS, 
            _ => throw new ArgumentException("Invalid SelectSettings_e value"), 
        };
    }

    /// <summary>
    /// Assigns _Right into b and returns b. Self-assignment is skipped because xw would otherwise
    /// act on the source before ya reads from it.
    /// </summary>
    internal unsafe static std.m* assignString(std.m* b, std.m* _Right)
    {
        if (b != _Right)
        {
            xw(b);
            ya(b, _Right);
        }
        return b;
    }

    /// <summary>
    /// Destroying a std.u and the std.aa._Bxty below needs no work; both are no-ops.
    /// </summary>
    internal unsafe static void destroyU(std.u* b)
    {
    }

    internal unsafe static void destroyBxtyAa(std.aa._Bxty* b)
    {
    }

    /// <summary>
    /// Reports long.MaxValue as the largest size for a std.m.
    /// </summary>
    internal unsafe static ulong maxSizeM(std.m* b)
    {
        return long.MaxValue;
    }

    /// <summary>
    /// Covers seven PPS states, from not active through initialization. Any other native value
    /// throws.
    /// </summary>
    internal unsafe static JalriNor.Api.PPSState ToManaged(bradanex.api.standalone.PPSState_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.PPSState_e.PPS_STATE_UNKNOWN => JalriNor.Api.PPSState.PPS_STATE_UNKNOWN, 
            bradanex.api.standalone.PPSState_e.PPS_NOT_ACTIVE => JalriNor.Api.PPSState.PPS_NOT_ACTIVE, 
            bradanex.api.standalone.PPSState_e.PPS_WORKING => JalriNor.Api.PPSState.PPS_WORKING, 
            bradanex.api.standalone.PPSState_e.PPS_NOT_RELIABLE => JalriNor.Api.PPSState.PPS_NOT_RELIABLE, 
            bradanex.api.standalone.PPSState_e.PPS_SIGNAL_ONLY => JalriNor.Api.PPSState.PPS_SIGNAL_ONLY, 
            bradanex.api.standalone.PPSState_e.PPS_TIMETAG_ONLY => JalriNor.Api.PPSState.PPS_TIMETAG_ONLY, 
            bradanex.api.standalone.PPSState_e.PPS_INITIALIZATION => JalriNor.Api.PPSState.PPS_INITIALIZATION, 
            _ => throw new ArgumentException("Invalid PPSState value"), 
        };
    }

    /// <summary>
    /// Eleven node states are mapped by name. A status value that native code adds later throws
    /// here until it is listed.
    /// </summary>
    internal unsafe static JalriNor.Api.NodeStatus ToManaged(bradanex.api.standalone.NodeStatus_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.NodeStatus_e.NOT_SET => JalriNor.Api.NodeStatus.NOT_SET, 
            bradanex.api.standalone.NodeStatus_e.READY => JalriNor.Api.NodeStatus.READY, 
            bradanex.api.standalone.NodeStatus_e.RECEIVING_DATA => JalriNor.Api.NodeStatus.RECEIVING_DATA, 
            bradanex.api.standalone.NodeStatus_e.INVALID_SETTINGS => JalriNor.Api.NodeStatus.INVALID_SETTINGS, 
            bradanex.api.standalone.NodeStatus_e.DATA_STOPPED => JalriNor.Api.NodeStatus.DATA_STOPPED, 
            bradanex.api.standalone.NodeStatus_e.DATA_STALE => JalriNor.Api.NodeStatus.DATA_STALE, 
            bradanex.api.standalone.NodeStatus_e.FAILING => JalriNor.Api.NodeStatus.FAILING, 
            bradanex.api.standalone.NodeStatus_e.OFF => JalriNor.Api.NodeStatus.OFF, 
            bradanex.api.standalone.NodeStatus_e.DATA_EMPTY => JalriNor.Api.NodeStatus.DATA_EMPTY, 
            bradanex.api.standalone.NodeStatus_e.DATA_INVALID => JalriNor.Api.NodeStatus.DATA_INVALID, 
            bradanex.api.standalone.NodeStatus_e.TIMEOUT => JalriNor.Api.NodeStatus.TIMEOUT, 
            _ => throw new ArgumentException("Invalid NodeStatus value"), 
        };
    }

    /// <summary>
    /// Streaming mode is only ever read from native code in this file: unknown, disabled or
    /// enabled.
    /// </summary>
    internal unsafe static JalriNor.Api.DataStreamingMode ToManaged(bradanex.api.standalone.DataStreamingMode_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.standalone.DataStreamingMode_e.DSM_UNKNOWN => JalriNor.Api.DataStreamingMode.DSM_UNKNOWN, 
            bradanex.api.standalone.DataStreamingMode_e.DATA_STREAMING_DISABLED => JalriNor.Api.DataStreamingMode.DATA_STREAMING_DISABLED, 
            bradanex.api.standalone.DataStreamingMode_e.DATA_STREAMING_ENABLED => JalriNor.Api.DataStreamingMode.DATA_STREAMING_ENABLED, 
            _ => throw new ArgumentException("Invalid DataStreamingMode value"), 
        };
    }

    /// <summary>
    /// Every case, and any unlisted value, falls through with no effect, so this accepts all
    /// inputs.
    /// </summary>
    internal static void checkMemoryOrder(std.memory_order _Order)
    {
        switch (_Order)
        {
        case std.memory_order.memory_order_relaxed:
            break;
        case std.memory_order.memory_order_consume:
            break;
        case std.memory_order.memory_order_acquire:
            break;
        case std.memory_order.memory_order_release:
            break;
        case std.memory_order.memory_order_acq_rel:
            break;
        case std.memory_order.memory_order_seq_cst:
            break;
        }
    }

    /// <summary>
    /// The three error-category destructors are no-ops.
    /// </summary>
    internal unsafe static void destroyErrorCategory(std.error_category* b)
    {
    }

    internal unsafe static void destroyGenericErrorCategory(std._Generic_error_category* b)
    {
    }

    internal unsafe static void destroySystemErrorCategory(std._System_error_category* b)
    {
    }

    /// <summary>
    /// Reinterprets the std.ce as a std.de and releases it with ack, the same call destroyDe uses.
    /// </summary>
    internal unsafe static void destroyCe(std.ce* b)
    {
        ack((std.de*)b);
    }

    /// <summary>
    /// Maps the three device connection states, and throws for anything else.
    /// </summary>
    internal unsafe static JalriNor.Api.DeviceState ToManaged(bradanex.api.DeviceState_e* nativeEnum)
    {
        return *nativeEnum switch
        {
            bradanex.api.DeviceState_e.NOT_CONNECTED => JalriNor.Api.DeviceState.NOT_CONNECTED, 
            bradanex.api.DeviceState_e.CONNECTED => JalriNor.Api.DeviceState.CONNECTED, 
            bradanex.api.DeviceState_e.DEGRADED => JalriNor.Api.DeviceState.DEGRADED, 
            _ => throw new ArgumentException("Invalid DeviceState value"), 
        };
    }

    /// <summary>
    /// Each destroy method from here to destroyBx forwards to one release helper for its type. The
    /// pairing matters, because passing an object to the wrong helper would misread its layout.
    /// </summary>
    internal unsafe static void destroyCq(std.cq* b)
    {
        abo(b);
    }

    internal unsafe static void destroyCr(std.cr* b)
    {
        abp(b);
    }

    internal unsafe static void destroyCs(std.cs* b)
    {
        abq(b);
    }

    internal unsafe static void destroyCt(std.ct* b)
    {
        abs(b);
    }

    internal unsafe static void destroyCu(std.cu* b)
    {
        abu(b);
    }

    internal unsafe static void destroyCv(std.cv* b)
    {
        abw(b);
    }

    internal unsafe static void destroyCw(std.cw* b)
    {
        aby(b);
    }

    internal unsafe static void destroyCz(std.cz* b)
    {
        aca(b);
    }

    internal unsafe static void destroyDa(std.da* b)
    {
        acc(b);
    }

    internal unsafe static void destroyDb(std.db* b)
    {
        ace(b);
    }

    internal unsafe static void destroyDc(std.dc* b)
    {
        acg(b);
    }

    internal unsafe static void destroyDd(std.dd* b)
    {
        aci(b);
    }

    internal unsafe static void destroyDe(std.de* b)
    {
        ack(b);
    }

    internal unsafe static void destroyBx(std.bx* b)
    {
        acn(b);
    }

    /// <summary>
    /// Returns 9223372036854775806, which is long.MaxValue minus 1.
    /// </summary>
    internal unsafe static ulong maxSizeN(std.n* b)
    {
        return 9223372036854775806uL;
    }

    /// <summary>
    /// Destroying a std.s needs no work.
    /// </summary>
    internal unsafe static void destroyS(std.s* b)
    {
    }

    /// <summary>
    /// The first 8 bytes hold a pointer-sized value. It is handed to acn only when it is non-zero,
    /// so an empty object releases nothing.
    /// </summary>
    internal unsafe static void releaseDg(std.dg* b)
    {
        ulong num = (ulong)(*(long*)b);
        if (num != 0L)
        {
            acn(num);
        }
    }

    internal unsafe static void destroyBxtyV(std.v._Bxty* b)
    {
    }

    /// <summary>
    /// SelectSettings_e is a plain enum, so destroying a range of them needs no per-element work.
    /// </summary>
    internal unsafe static void destroySelectSettingsRange(std.cq* b, bradanex.api.standalone.SelectSettings_e* _First, bradanex.api.standalone.SelectSettings_e* _Last)
    {
    }

    /// <summary>
    /// Allocates room for _Count 32-byte std.m elements and returns null for a count of 0.
    /// </summary>
    internal unsafe static std.m* allocateStrings(std.di* b, ulong _Count)
    {
        // 576460752303423487 is the largest count whose product with 32 still fits in a ulong.
        // Larger counts go to wy before the multiplication can overflow.
        if (_Count > 576460752303423487L)
        {
            wy();
        }
        // Example: 3 strings need 3 × 32 = 96 bytes.
        ulong num = _Count * 32;
        // Sizes from 1 to 4095 bytes come from @new, 0 gives null, and 4096 bytes or more go
        // through yu. For example, 96 bytes come from @new, while 200 strings (6400 bytes) use yu.
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : yu(num));
        return (std.m*)result;
    }

    /// <summary>
    /// Same scheme for 2-byte characters. Any count above long.MaxValue goes to wy, since doubling
    /// it would overflow a ulong.
    /// </summary>
    internal unsafe static char* allocateChars(std.ab* b, ulong _Count)
    {
        if (_Count > long.MaxValue)
        {
            wy();
        }
        // Example: 2048 characters give 4096 bytes, which is exactly the point where allocation
        // switches to yu.
        ulong num = _Count * 2;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : yu(num));
        return (char*)result;
    }

    /// <summary>
    /// Divides the 64-bit count in _Dur by 1,000,000 and stores it in b. Integer division truncates
    /// toward zero, so 5,999,999 becomes 5 and -1,500,000 becomes -1.
    /// </summary>
    internal unsafe static std.chrono.df* durationCast(std.chrono.df* b, std.chrono.cf* _Dur)
    {
        *(long*)b = *(long*)_Dur / 1000000;
        return b;
    }

    /// <summary>
    /// Same scheme with 4-byte elements. 4611686018427387903 is the largest count whose product
    /// with 4 fits in a ulong.
    /// </summary>
    internal unsafe static bradanex.api.standalone.SelectSettings_e* allocateSelectSettings(std.dh* b, ulong _Count)
    {
        if (_Count > 4611686018427387903L)
        {
            wy();
        }
        ulong num = _Count * 4;
        void* result = ((num < 4096) ? ((num != 0) ? @new(num) : null) : yu(num));
        return (bradanex.api.standalone.SelectSettings_e*)result;
    }

    /// <summary>
    /// The two addressOf helpers return their argument unchanged.
    /// </summary>
    internal unsafe static std._Generic_error_category* addressOfGenericCategory(std._Generic_error_category* _Val)
    {
        return _Val;
    }

    internal unsafe static std._System_error_category* addressOfSystemCategory(std._System_error_category* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// atomicStorage and atomicStorageAlt both reinterpret the object as its 64-bit storage word,
    /// which requires that the value sits at offset 0.
    /// </summary>
    internal unsafe static long* atomicStorage(std.dv* _Source)
    {
        return (long*)_Source;
    }

    internal unsafe static long* atomicStorageAlt(std.dv* _Source)
    {
        return (long*)_Source;
    }

    /// <summary>
    /// A plain 64-bit read through the pointer, with no barrier or interlocked call.
    /// </summary>
    internal unsafe static long loadAtomic(ulong* _Source)
    {
        return *(long*)_Source;
    }

    /// <summary>
    /// When _Dealloc is false, nothing happens, which serves a call that only tears the object
    /// down. When it is true, the 16-byte object is freed. The same pattern repeats through
    /// deleteEh.
    /// </summary>
    internal unsafe static void deleteDx(std.dx* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteDy(std.dy* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteDz(std.dz* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteEa(std.ea* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteEb(std.eb* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteEc(std.ec* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteEd(std.ed* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteEe(std.ee* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteEf(std.ef* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteEg(std.eg* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    internal unsafe static void deleteEh(std.eh* b, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        if (_Dealloc)
        {
            delete((void*)b, 16uL);
        }
    }

    /// <summary>
    /// Carries both the original load failure and the exception raised while cleaning up after it.
    /// </summary>
    internal static void throwNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new c.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// The two throwModuleLoadException overloads always throw, so code after a call to either one
    /// never runs.
    /// </summary>
    internal static void throwModuleLoadException(string errorMessage)
    {
        throw new c.ModuleLoadException(errorMessage);
    }

    internal static void throwModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new c.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds the handler to the shared uninitializer list. registerUnloadHandlers uses it to hook
    /// onDomainUnload.
    /// </summary>
    internal static void registerModuleUninitializer(EventHandler handler)
    {
        c.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns true only when __scrt_native_dllmain_reason is neither 0 nor 1. Both of those values
    /// report false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        uint num = __scrt_native_dllmain_reason;
        if (num != 0 && num != 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps a boxed int.MaxValue reachable up to this point and always returns 0. The cookie is
    /// ignored.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static int keepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when ahb holds and uw is unset, or when ahc holds, vc is unset and native startup is
    /// still in the not-initialized state.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool needsNativeInitialization()
    {
        return (ahb() && !uw) || (ahc() && !vc && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_not_initialized);
    }

    /// <summary>
    /// Returns the current value of uu.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool readStartupFlag()
    {
        return uu;
    }

    /// <summary>
    /// This and the reset methods below return the module flags to their starting values, so a
    /// later initialization pass starts from a clean state.
    /// </summary>
    internal static void resetInitialized()
    {
        initialized = 0;
    }

    internal static void resetUninitialized()
    {
        uninitialized = 0;
    }

    internal static void resetDefaultDomainFlag()
    {
        isDefaultDomain = false;
    }

    internal static void resetPerProcessProgress()
    {
        perProcessProgress = c.Progress.NotStarted;
    }

    internal static void resetVtablesProgress()
    {
        vtablesProgress = c.Progress.NotStarted;
    }

    internal static void resetPerAppDomainProgress()
    {
        perAppDomainProgress = c.Progress.NotStarted;
    }

    internal static void resetNativeProgress()
    {
        nativeProgress = c.Progress.NotStarted;
    }

    /// <summary>
    /// Records the phase message first, so that a failure inside ahf is reported with this text.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static void initializeDefaultAppDomain(c.LanguageSupport* b)
    {
        setHandleTarget((fo*)b, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        ahf();
    }

    /// <summary>
    /// Like every phase, it swaps the message held by the LanguageSupport handle before doing its
    /// work, so getHandleTarget always returns the text of the last phase entered.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void registerUnloadHandlers(c.LanguageSupport* b)
    {
        setHandleTarget((fo*)b, "The C++ module failed to load during registration for the unload events.\n");
        registerModuleUninitializer(onDomainUnload);
    }

    [SecurityCritical]
    internal static void runAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the exit callbacks and clears uw and vc. When uz is set, it also runs _cexit and
    /// returns native startup to not-initialized, so needsNativeInitialization can report true
    /// again. It always returns 0.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int nativeExitCallback(void* cookie)
    {
        _exit_callback();
        uw = false;
        // uz is cleared inside the branch, so a second call does not repeat _cexit.
        if (uz)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_not_initialized;
            uz = false;
        }
        vc = false;
        return 0;
    }

    /// <summary>
    /// Registered by registerUnloadHandlers. It undoes one load: it decrements ux, runs the app
    /// exit callback, and calls ahw only when this was the last load.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void onDomainUnload(object A_0, EventArgs A_1)
    {
        // The Exchange returns the old value, so only the first caller after initialization gets 0
        // and runs the teardown. Later or concurrent calls skip it.
        if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
        {
            // The decrement is taken before the callback runs, so the decision to call ahw does
            // not depend on anything the callback does.
            bool flag = Interlocked.Decrement(ref ux) == 0;
            runAppExitCallback();
            if (flag)
            {
                ahw();
            }
        }
    }

    /// <summary>
    /// Reverses the ux increment of a failed load in the same order onDomainUnload uses, then lets
    /// the caller report the original failure.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void cleanupAfterFailure(c.LanguageSupport* b, Exception innerException)
    {
        try
        {
            bool flag = Interlocked.Decrement(ref ux) == 0;
            runAppExitCallback();
            if (flag)
            {
                ahw();
            }
        }
        catch (Exception ex)
        {
            // A failure during cleanup is wrapped together with the original exception, so neither
            // is lost.
            throwNestedModuleLoadException(innerException, ex);
        }
        catch
        {
            // Handles thrown objects that are not Exception; the nested exception is then reported
            // as null.
            throwNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Gives the LanguageSupport its GCHandle slot. This must run before any phase calls
    /// setHandleTarget or getHandleTarget.
    /// </summary>
    [SecurityCritical]
    internal unsafe static c.LanguageSupport* constructLanguageSupport(c.LanguageSupport* b)
    {
        allocHandle((fo*)b);
        return b;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot, so the object must not be used for messages
    /// afterwards.
    /// </summary>
    [SecurityCritical]
    internal unsafe static void destroyLanguageSupport(c.LanguageSupport* b)
    {
        freeHandle((fo*)b);
    }

    /// <summary>
    /// Loads the module. ux is incremented before aht runs, and any failure is turned into a
    /// ModuleLoadException that carries the current phase message and the cause.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void initializeLanguageSupport(c.LanguageSupport* b)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            setHandleTarget((fo*)b, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // Increment and flag are set inside the finally of a constrained region, so they
            // cannot be split by an asynchronous abort. The flag then tells the catch blocks
            // whether there is a count to undo.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ux);
                flag = true;
            }
            // Errors raised in aht's phases report whichever message those phases last stored in
            // the handle.
            aht(b);
        }
        catch (Exception ex)
        {
            // When the failure came before the increment, there is nothing to undo, so cleanup is
            // skipped.
            if (flag)
            {
                cleanupAfterFailure(b, ex);
            }
            // Cleanup runs before this throw. If cleanup itself throws, its nested exception
            // replaces this one.
            throwModuleLoadException(getHandleTarget((fo*)b), ex);
        }
        catch
        {
            if (flag)
            {
                cleanupAfterFailure(b, null);
            }
            throwModuleLoadException(getHandleTarget((fo*)b), (Exception)null);
        }
    }

    /// <summary>
    /// The first 8 bytes of a fo hold a GCHandle value, and this returns its target as a string. It
    /// is valid only between allocHandle and freeHandle.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static string getHandleTarget(fo* b)
    {
        GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Replaces the handle's target with t and returns the same pointer, so the next
    /// getHandleTarget sees t.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static fo* setHandleTarget(fo* b, string t)
    {
        GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
        gCHandle.Target = t;
        return b;
    }

    /// <summary>
    /// Zeroing the slot after Free leaves no stale handle value behind in the object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void freeHandle(fo* b)
    {
        GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)b);
        gCHandle.Free();
        *(long*)b = 0L;
    }

    /// <summary>
    /// The handle starts with a null target; a phase message is stored later by setHandleTarget.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static fo* allocHandle(fo* b)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(long*)b = intPtr.ToInt64();
        return b;
    }

    /// <summary>
    /// Returns a boxed GCHandle rebuilt from lockHandle, or null when no lock handle is stored.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType getLockObjectHandle()
    {
        if (lockHandle != null)
        {
            IntPtr intPtr = new IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(intPtr);
        }
        return null;
    }

    /// <summary>
    /// lockHandle is cleared before aij takes the new object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void setLockObject(object value)
    {
        lockHandle = null;
        aij(value);
    }

    /// <summary>
    /// True exactly when aik returns a non-null object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool hasLockObject()
    {
        object result;
        if (aik() == null)
        {
            result = (byte)0;
        }
        else
        {
            result = (byte)1;
        }
        return (byte)result != 0;
    }

    /// <summary>
    /// The first reference creates the lock object and starts the count at 0, so after the
    /// increment the count is 1.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void addLockReference()
    {
        if (!hasLockObject())
        {
            setLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount++;
    }

    /// <summary>
    /// When the count reaches 0, ail is called once for the last holder.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void releaseLockReference()
    {
        lockRefCount--;
        if (lockRefCount == 0)
        {
            ail();
        }
    }

    /// <summary>
    /// enterLock and exitLock lock on whatever aik returns at the time of the call, so both calls
    /// must see the same object.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void enterLock()
    {
        Monitor.Enter(aik());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void exitLock()
    {
        Monitor.Exit(aik());
    }

    /// <summary>
    /// The lock is taken only when a lock object exists. The return value tells the caller whether
    /// a matching tryExitLock is owed.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool tryEnterLock()
    {
        bool result = false;
        if (hasLockObject())
        {
            enterLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Releases only when a lock object exists, mirroring tryEnterLock.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool tryExitLock()
    {
        bool result = false;
        if (hasLockObject())
        {
            exitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Takes a reference, creating the lock object if needed, and reports whether it now exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool acquireLockReference()
    {
        addLockReference();
        return hasLockObject();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void dropLockReference()
    {
        releaseLockReference();
    }

    /// <summary>
    /// Sets up the module exit list in vo, vs and vp. It returns 1 when the lock reference yields
    /// an object and 0 otherwise.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int num = 0;
        if (acquireLockReference() == flag)
        {
            // 256 bytes of unmanaged memory become 32 slots of 8 bytes, which matches the 32
            // stored in vp.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            vo = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            // The end pointer starts equal to the begin pointer, so the list holds no entries yet.
            // Both copies are in encoded form.
            vs = vo;
            vp = 32uL;
            num = 1;
        }
        return num;
    }

    /// <summary>
    /// Same setup for the app-domain list. It returns 1 whether or not the lock reference produced
    /// an object.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        if (acquireLockReference() == true)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    /// <summary>
    /// Returns the handle of the module that defines c.ThisModule.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle getModuleHandle()
    {
        return typeof(c.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the bits of methodToken as a metadata token, resolves it in this module and returns
    /// the native entry point of that method.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> resolveMethodPointer(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = getModuleHandle();
        // The (int) cast keeps only the low 32 bits, which is the width of a metadata token.
        RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
        IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
