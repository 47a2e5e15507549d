/*
 * Bridges native C++ data and managed .NET code inside one mixed module. Pointer-taking wrappers
 * turn C strings into .NET strings, show dialogs and convert reference systems, and they return 0
 * or a null pointer when the managed side throws or the user cancels. Native structs keep managed
 * objects reachable by storing a GCHandle in their first eight bytes, with paired allocate, get,
 * set and free helpers. The rest drives module load and unload: InitializeLanguageSupport
 * increments te and records a step-specific error message, DomainUnload and Cleanup run exit
 * callbacks and reverse that count, and a reference-counted lock guards setup of the encoded
 * exit-callback lists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

partial class Module1
{
    /// <summary>
    /// Windows pointer decoding, the inverse of EncodePointer below; a value stored through
    /// EncodePointer must be passed through this before it is used as an address.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Used by _initatexit_m and _initatexit_app_domain so that the exit-list start pointers are
    /// kept in encoded form rather than as raw addresses.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Declared with MethodImplOptions.Unmanaged and no DllImport, so the bodies of this group are
    /// unmanaged code rather than IL; PreserveSig keeps the native return value as is.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyNativeString(std.dq* p0);

    /// <summary>
    /// Three overloads differ only by element type; DestroyElement calls each one with a flag
    /// argument of 0.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* DeletingDestructor(EVector3D* p0, uint p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* DeletingDestructor(std.ck* p0, uint p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* DeletingDestructor(std.bx* p0, uint p1);

    /// <summary>
    /// Standard bounded C string copy; CopyFixedString is its only caller here and always passes a
    /// destination size of 81.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strncpy_s(sbyte* p0, ulong p1, sbyte* p2, ulong p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void InitializeVector(EVector3D* p0, double p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void CopyVector(EVector3D* p0, EVector3D* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DestroyVector(EVector3D* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe EVector3D* ConstructVector(EVector3D* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void aeo(sbyte* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    /// <summary>
    /// Raw byte allocation used by AllocateBytes and, for requests from 1 to 4095 bytes, by the
    /// allocation helpers further down.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeallocateBlock(void* p0, ulong p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, ulong p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception_context();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void** __current_exception();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// FixedAddressValueType pins each of these statics at one address for the life of the module,
    /// so native code can keep pointers to them.
    /// </summary>
    [FixedAddressValueType]
    internal static int unloadStarted;

    [FixedAddressValueType]
    internal static b.Progress nativeInitProgress;

    [FixedAddressValueType]
    internal static b.Progress vtableInitProgress;

    /// <summary>
    /// While this is 0, DomainUnload does nothing at all.
    /// </summary>
    [FixedAddressValueType]
    internal static int initializedState;

    [FixedAddressValueType]
    internal static bool moduleInitialized;

    [FixedAddressValueType]
    internal static b.Progress perProcessInitProgress;

    [FixedAddressValueType]
    internal static b.Progress perDomainInitProgress;

    /// <summary>
    /// End pointer of the app-domain exit list; _initatexit_app_domain sets it equal to the begin
    /// pointer, which marks the list as empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the lock object, or null when no lock exists; GetLockHandle rebuilds
    /// a GCHandle from it.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Count of InitializeLock calls not yet matched by UninitializeLock; it is changed with plain
    /// ++ and --, not Interlocked.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Slot capacity of the app-domain exit list: 32 entries of 8 bytes, which fills the 256-byte
    /// block allocated for it.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Placement form: returns _Where unchanged and ignores _Size, so no memory is allocated here.
    /// </summary>
    internal static unsafe void* @new(ulong _Size, void* _Where)
    {
        return (void*)_Where;
    }

    internal static long GetMaxLong()
    {
        return long.MaxValue;
    }

    /// <summary>
    /// Hands the exception_ptr storage to the runtime helper, which releases whatever exception it
    /// refers to.
    /// </summary>
    internal static unsafe void DestroyExceptionPtr(std.exception_ptr* t)
    {
        Module1.__ExceptionPtrDestroy((void*)t);
    }

    internal static unsafe void* AllocateBytes(ulong _Bytes)
    {
        return Module1.@new((ulong)_Bytes);
    }

    /// <summary>
    /// This and the next two container hooks have empty bodies, so calling them changes no state.
    /// </summary>
    internal static unsafe void OrphanContainer(std._Container_base0* t)
    {
    }

    internal static unsafe void SwapContainer(std._Container_base0* t, std._Container_base0* A_0)
    {
    }

    internal static unsafe void AllocateContainerProxy(std._Container_base0* t, std._Fake_allocator* A_0)
    {
    }

    /// <summary>
    /// Copies only the first eight bytes of _Right into t and returns t, so both iterators end up
    /// sharing the same leading pointer.
    /// </summary>
    internal static unsafe std._Iterator_base12* CopyIterator(std._Iterator_base12* t, std._Iterator_base12* _Right)
    {
        *(long*)t = *(long*)_Right;
        return (std._Iterator_base12*)t;
    }

    /// <summary>
    /// Returns t unchanged; the allocator and container arguments are not read.
    /// </summary>
    internal static unsafe std._Fake_proxy_ptr_impl* CreateFakeProxy(std._Fake_proxy_ptr_impl* t, std._Fake_allocator* A_0, std._Container_base0* A_1)
    {
        std._Fake_proxy_ptr_impl* _Val = (std._Fake_proxy_ptr_impl*)t;
        return (std._Fake_proxy_ptr_impl*)_Val;
    }

    internal static unsafe void ReleaseFakeProxy(std._Fake_proxy_ptr_impl* t)
    {
    }

    /// <summary>
    /// Each argument is read as a null-terminated byte string. Any exception from the managed
    /// message box is swallowed and reported as 0, so native callers cannot tell a failure apart
    /// from a 0 result.
    /// </summary>
    internal static unsafe int ShowMessageBox(sbyte* message, sbyte* caption, sbyte* buttons)
    {
        int result;
        string messageText = new string(message);
        string captionText = new string(caption);
        string buttonsText = new string(buttons);
        try {
            result = Alvetro.Utils.EMessageBox.Show(messageText, captionText, buttonsText);
        } catch (global::System.Exception) {
            result = 0;
        }
        return (int)result;
    }

    internal static int ShowAboutBox(int product)
    {
        // The integer is cast straight to the Product enum, so any value is accepted, including
        // ones the enum does not name.
        Alvetro.Utils.AboutBox.SharedAboutBoxModern aboutBox = new Alvetro.Utils.AboutBox.SharedAboutBoxModern((Alvetro.Utils.AboutBox.Product)product);
        // ShowDialog is modal and blocks the calling thread until the box is closed; the method
        // always returns 0.
        aboutBox.ShowDialog();
        return 0;
    }

    /// <summary>
    /// Same as the single-argument overload, but also passes two null-terminated byte strings
    /// through as attribute and description text.
    /// </summary>
    internal static unsafe int ShowAboutBox(int product, sbyte* attr, sbyte* desc)
    {
        string attributeText = new string(attr);
        string descriptionText = new string(desc);
        Alvetro.Utils.AboutBox.SharedAboutBoxModern aboutBox = new Alvetro.Utils.AboutBox.SharedAboutBoxModern((Alvetro.Utils.AboutBox.Product)product, attributeText, descriptionText);
        aboutBox.ShowDialog();
        return 0;
    }

    /// <summary>
    /// Always returns 0, so callers cannot detect from the result whether initialization succeeded.
    /// </summary>
    internal static int InitializeGeodesy()
    {
        try {
            // TrySetApartmentState returns false instead of throwing when the thread's apartment
            // can no longer be changed, so init still runs in that case.
            System.Threading.Thread.CurrentThread.TrySetApartmentState(System.Threading.ApartmentState.STA);
            Alvetro.MGeodesy.Definitions.Geodesy.init();
        } catch (global::System.Exception) {
            // Only a fixed "Exception" text is shown; the exception details are dropped.
            System.Windows.Forms.MessageBox.Show("Exception");
        }
        return 0;
    }

    /// <summary>
    /// Copies both null-terminated byte strings into a new SourceFiles object; no file is opened or
    /// checked here.
    /// </summary>
    internal static unsafe SelroNor.WPF.GeodesyGUI.SourceFiles CreateSourceFiles(sbyte* ellipsoiFile, sbyte* projectiFile)
    {
        string ellipsoidFileName = new string(ellipsoiFile);
        string projectionFileName = new string(projectiFile);
        SelroNor.WPF.GeodesyGUI.SourceFiles sourceFiles = new SelroNor.WPF.GeodesyGUI.SourceFiles();
        sourceFiles.EllipsoidFile = ellipsoidFileName;
        sourceFiles.ProjectionFile = projectionFileName;
        return sourceFiles;
    }

    /// <summary>
    /// With a non-null oldSystem, the current system is converted by yt and offered to the selector
    /// along with the two file names. With null, the parameterless selector is used and both file
    /// pointers are ignored.
    /// </summary>
    internal static unsafe ProjectionInfoType* SelectReferenceSystem(ProjectionInfoType* oldSystem, sbyte* ellipsoiFilePointer, sbyte* projectiFilePointer)
    {
        try {
            Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem selectedSystem = null;
            if ((void*)oldSystem != null) {
                Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem currentSystem = Module1.yt(oldSystem);
                SelroNor.WPF.GeodesyGUI.SourceFiles sourceFiles = Module1.CreateSourceFiles(ellipsoiFilePointer, projectiFilePointer);
                selectedSystem = SelroNor.WPF.GeodesyGUI.ReferenceSystemSelectorHelper.SelectReferenceSystem(currentSystem, sourceFiles);
            } else {
                selectedSystem = SelroNor.WPF.GeodesyGUI.ReferenceSystemSelectorHelper.SelectReferenceSystem();
            }
            // A null selection, for example when the user cancels, is returned as a null pointer
            // instead of being passed to yr.
            if ((object)selectedSystem == null) {
                return (ProjectionInfoType*)(void*)0;
            }
            return (ProjectionInfoType*)Module1.yr(selectedSystem);
        } catch (global::System.Exception exception) {
            System.Windows.Forms.MessageBox.Show(exception.Message);
        }
        return (ProjectionInfoType*)(void*)0;
    }

    /// <summary>
    /// Forwards three nulls, so this always takes the parameterless selector path of the overload
    /// above.
    /// </summary>
    internal static unsafe ProjectionInfoType* SelectReferenceSystem()
    {
        try {
            return Module1.SelectReferenceSystem(null, null, null);
        } catch (global::System.Exception exception) {
            System.Windows.Forms.MessageBox.Show(exception.Message);
        }
        return (ProjectionInfoType*)(void*)0;
    }

    /// <summary>
    /// Stores the result of InitializeGeodesy, which is always 0, in load.
    /// </summary>
    internal static void InitializeLoad()
    {
        Module1.load = Module1.InitializeGeodesy();
    }

    /// <summary>
    /// The first eight bytes of the list hold its element pointer, which is returned as the start
    /// of the EVector3D array.
    /// </summary>
    internal static unsafe EVector3D* GetPointListData(std.cm* t)
    {
        return (EVector3D*)(*(long*)t);
    }

    internal static unsafe void DestroyPointList(std.cm* t)
    {
        Module1.zp(t);
    }

    /// <summary>
    /// The first eight bytes of the cn struct hold a GCHandle value. It is turned back into a
    /// handle and its target is cast to ExponentialSmoothing; a target of another type throws
    /// InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Alvetro.Common.MGeometry.Wrapper.ExponentialSmoothing GetSmoothing(cn* t)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)t);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)intPtr;
        global::System.Object target = gcHandle.Target;
        return (Alvetro.Common.MGeometry.Wrapper.ExponentialSmoothing)target;
    }

    /// <summary>
    /// Replaces the target of the existing handle rather than allocating a new one, so
    /// AllocateSmoothingHandle must have run first.
    /// </summary>
    [SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe cn* SetSmoothing(cn* obj, Alvetro.Common.MGeometry.Wrapper.ExponentialSmoothing value)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)obj);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)intPtr;
        gcHandle.Target = value;
        return (cn*)obj;
    }

    /// <summary>
    /// Frees the handle and then zeroes the stored value, so the struct no longer holds a handle to
    /// a freed slot.
    /// </summary>
    [SecurityCritical]
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void FreeSmoothingHandle(cn* t)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)t);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)intPtr;
        gcHandle.Free();
        *(long*)t = 0L;
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target and writes its raw value into the first eight
    /// bytes of t; SetSmoothing fills in the target later.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe cn* AllocateSmoothingHandle(cn* t)
    {
        global::System.IntPtr intPtr = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)t = (long)intPtr.ToPointer();
        return (cn*)t;
    }

    /// <summary>
    /// Rows are 24 bytes apart from the base pointer held in the table's first eight bytes; for
    /// example, _Pos 3 gives base + 72. No bounds check is made.
    /// </summary>
    internal static unsafe std.ck* GetTableRow(std.cl* t, ulong _Pos)
    {
        return (std.ck*)((long)(_Pos * 24ul) + *(long*)t);
    }

    internal static unsafe void DestroyTable(std.cl* t)
    {
        Module1.zq(t);
    }

    /// <summary>
    /// Cells are 32 bytes apart from the row's base pointer; for example, _Pos 2 gives base + 64.
    /// No bounds check is made.
    /// </summary>
    internal static unsafe std.bx* GetRowCell(std.ck* t, ulong _Pos)
    {
        return (std.bx*)((long)(_Pos * 32ul) + *(long*)t);
    }

    internal static unsafe void DestroyRow(std.ck* t)
    {
        Module1.zr(t);
    }

    /// <summary>
    /// The allocator is viewed at the start of the cell itself, so the cell pointer is returned
    /// reinterpreted; the const variant below does the same.
    /// </summary>
    internal static unsafe std.dy* GetCellAllocator(std.bx* t)
    {
        return (std.dy*)t;
    }

    internal static unsafe std.dy* GetCellAllocatorConst(std.bx* t)
    {
        return (std.dy*)t;
    }

    internal static unsafe void DestroyStringBuffer(std.du._Bxty* t)
    {
    }

    /// <summary>
    /// Returns the target allocator as is; nothing is copied from _Al.
    /// </summary>
    internal static unsafe std.dy* CopyAllocator(std.dy* t, std.dy* _Al)
    {
        return (std.dy*)t;
    }

    internal static unsafe std.ee* GetPointListAllocator(std.cm* t)
    {
        std.ee* _Val = (std.ee*)t;
        return (std.ee*)_Val;
    }

    /// <summary>
    /// On a tie, _Left wins: with both values equal to 7, the _Left pointer is returned.
    /// </summary>
    internal static unsafe ulong* MaxOf(ulong* _Left, ulong* _Right)
    {
        ulong* larger;
        if (*_Left >= *_Right) {
            larger = _Left;
        } else {
            larger = _Right;
        }
        return (ulong*)larger;
    }

    /// <summary>
    /// As with the other allocator getters, the container address is reused as the allocator
    /// address.
    /// </summary>
    internal static unsafe std.ef* GetTableAllocator(std.cl* t)
    {
        std.ef* _Val = (std.ef*)t;
        return (std.ef*)_Val;
    }

    internal static unsafe std.eg* GetRowAllocator(std.ck* t)
    {
        std.eg* _Val = (std.eg*)t;
        return (std.eg*)_Val;
    }

    internal static unsafe std.dy* GetStringAllocator(std.dq* t)
    {
        return (std.dy*)t;
    }

    internal static unsafe std.dy* GetStringAllocatorConst(std.dq* t)
    {
        return (std.dy*)t;
    }

    /// <summary>
    /// Empty body, so no cell data is copied.
    /// </summary>
    internal static unsafe void CopyCell(std.bx* t, std.bx* _Right)
    {
    }

    internal static unsafe void TidyString(std.du* t)
    {
    }

    /// <summary>
    /// Copies exactly one byte from _Right to _Left.
    /// </summary>
    internal static unsafe void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *(sbyte*)_Left = *(sbyte*)_Right;
    }

    internal static unsafe std.ee* GetPairAllocator(std.el* t)
    {
        return (std.ee*)t;
    }

    internal static unsafe std.ef* GetPairAllocator(std.em* t)
    {
        return (std.ef*)t;
    }

    internal static unsafe std.eg* GetPairAllocator(std.en* t)
    {
        return (std.eg*)t;
    }

    /// <summary>
    /// The destination size is always given as 81 bytes whatever _Count is, so the copied text plus
    /// its terminator must fit in 81 bytes. The strncpy_s error code is returned, with 0 meaning
    /// success.
    /// </summary>
    internal static unsafe int CopyFixedString(a.eq* _Destination, sbyte* _Source, ulong _Count)
    {
        int result = (int)Module1.strncpy_s((sbyte*)_Destination, 81ul, _Source, (ulong)_Count);
        return (int)result;
    }

    /// <summary>
    /// On a tie, _Left wins: with *_Left 5 and *_Right 5, the test 5 &gt;= 5 holds and _Left is
    /// returned.
    /// </summary>
    internal static unsafe ulong* MinOf(ulong* _Left, ulong* _Right)
    {
        ulong* smaller;
        if (*_Right >= *_Left) {
            smaller = _Left;
        } else {
            smaller = _Right;
        }
        return (ulong*)smaller;
    }

    /// <summary>
    /// Returns its argument unchanged; nothing is moved or cleared.
    /// </summary>
    internal static unsafe std.dy* MoveAllocator(std.dy* _Arg)
    {
        std.dy* result = _Arg;
        return (std.dy*)result;
    }

    internal static unsafe void DestroyPointer(sbyte** _Obj)
    {
    }

    /// <summary>
    /// Writes the pointer value stored at _Value into _Obj; the string it points to is not copied.
    /// </summary>
    internal static unsafe void ConstructPointer(sbyte** _Obj, sbyte** _Value)
    {
        *(long*)_Obj = *(long*)_Value;
    }

    internal static unsafe sbyte* Unfancy(sbyte* _Ptr)
    {
        return (sbyte*)_Ptr;
    }

    internal static unsafe std.du* AddressOfString(std.du* _Val)
    {
        return (std.du*)_Val;
    }

    internal static unsafe std.du* AddressOfStringConst(std.du* _Val)
    {
        std.du* _Val2 = (std.du*)_Val;
        return (std.du*)_Val2;
    }

    /// <summary>
    /// Reports 9223372036854775807 (long.MaxValue) regardless of t.
    /// </summary>
    internal static unsafe ulong GetMaxCellSize(std.bx* t)
    {
        return (ulong)long.MaxValue;
    }

    /// <summary>
    /// Reports 18446744073709551615, the largest ulong, regardless of the allocator.
    /// </summary>
    internal static unsafe ulong GetMaxAllocatorSize(std.dy* A_0)
    {
        return 18446744073709551615ul;
    }

    internal static unsafe std.dy* ForwardAllocator(std.dy* _Arg)
    {
        std.dy* result = _Arg;
        return (std.dy*)result;
    }

    internal static unsafe sbyte* AllocateForCapacity(std.dy* _Al, ulong* _Capacity)
    {
        *(long*)_Capacity = *(long*)_Capacity + 1L;
        ulong num = (ulong)(*(long*)_Capacity);
        void* result;
        // Requests of 4096 bytes or more go to acb, smaller non-zero ones to @new, and zero yields
        // a null pointer; the same split is repeated in AllocateForCount, AllocateChars and
        // AllocateBlock.
        if (num >= 4096ul) {
            result = Module1.acb(num);
        } else if (num != 0ul) {
            result = Module1.@new((ulong)num);
        } else {
            result = (void*)0;
        }
        *(long*)_Capacity = *(long*)_Capacity + -1L;
        return (sbyte*)result;
    }

    internal static unsafe void AssignPointer(sbyte** _Obj, sbyte** _Value)
    {
        *(long*)_Obj = *(long*)_Value;
    }

    internal static unsafe EVector3D* Unfancy(EVector3D* _Ptr)
    {
        return (EVector3D*)_Ptr;
    }

    /// <summary>
    /// The allocator argument is ignored; the element is destroyed in place by passing it to
    /// DeletingDestructor with a flag of 0.
    /// </summary>
    internal static unsafe void DestroyElement(std.ee* __unnamed000, EVector3D* _Ptr)
    {
        Module1.DeletingDestructor((EVector3D*)_Ptr, 0);
    }

    internal static unsafe std.ck* Unfancy(std.ck* _Ptr)
    {
        return (std.ck*)_Ptr;
    }

    internal static unsafe void DestroyElement(std.ef* __unnamed000, std.ck* _Ptr)
    {
        Module1.DeletingDestructor((std.ck*)_Ptr, 0);
    }

    internal static unsafe std.bx* Unfancy(std.bx* _Ptr)
    {
        return (std.bx*)_Ptr;
    }

    internal static unsafe void DestroyElement(std.eg* __unnamed000, std.bx* _Ptr)
    {
        Module1.DeletingDestructor((std.bx*)_Ptr, 0);
    }

    internal static unsafe sbyte** AddressOfPointer(sbyte** _Val)
    {
        return (sbyte**)_Val;
    }

    internal static unsafe sbyte** MovePointer(sbyte** _Arg)
    {
        sbyte** result = _Arg;
        return (sbyte**)result;
    }

    /// <summary>
    /// Unlike AllocateForCapacity, the count is used exactly as given, with no extra byte, and
    /// *_Count is left untouched.
    /// </summary>
    internal static unsafe sbyte* AllocateForCount(std.dy* _Al, ulong* _Count)
    {
        ulong num = (ulong)(*(long*)_Count);
        void* result;
        if (num >= 4096ul) {
            result = Module1.acb(num);
        } else if (num != 0ul) {
            result = Module1.@new((ulong)num);
        } else {
            result = (void*)0;
        }
        return (sbyte*)result;
    }

    internal static unsafe sbyte** ForwardPointer(sbyte** _Arg)
    {
        sbyte** result = _Arg;
        return (sbyte**)result;
    }

    /// <summary>
    /// Takes the byte count by value; the allocator argument t is not read.
    /// </summary>
    internal static unsafe sbyte* AllocateChars(std.dy* t, ulong _Count)
    {
        void* result;
        if (_Count >= 4096ul) {
            result = Module1.acb(_Count);
        } else if (_Count != 0ul) {
            result = Module1.@new(_Count);
        } else {
            result = (void*)0;
        }
        return (sbyte*)result;
    }

    internal static unsafe void* AllocateBlock(ulong _Bytes)
    {
        if (_Bytes >= 4096ul) {
            return Module1.acb(_Bytes);
        }
        if (_Bytes != 0ul) {
            return Module1.@new((ulong)_Bytes);
        }
        return (void*)0;
    }

    /// <summary>
    /// Returns _Count as the byte count, so one element counts as one byte here.
    /// </summary>
    internal static ulong GetByteCount(ulong _Count)
    {
        return _Count;
    }

    internal static unsafe void* @new(ulong __unnamed000, void* _Where, j.__clr_placement_new_t __unnamed002)
    {
        return (void*)_Where;
    }

    /// <summary>
    /// Widens the int count to ulong and hands off to the ulong-count overload of __ehvec_dtor.
    /// </summary>
    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), SecurityCritical]
    internal static unsafe void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
    {
        Module1.__ehvec_dtor((void*)ptr, size, (ulong)count, destructor);
    }

    /// <summary>
    /// Used when cleanup after a load failure fails too; both the original and the cleanup
    /// exception are carried in the thrown exception.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new global::b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
       throw new global::b.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
       throw new global::b.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// DomainUnload is registered through this, so it runs when the module uninitializer fires.
    /// </summary>
    internal static void RegisterUninitializer(System.EventHandler handler)
    {
        global::b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns false while the stored DllMain reason is 0 or 1 and true for every other value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        uint fwdArg0 = Module1.__scrt_native_dllmain_reason;
        switch (fwdArg0)
        {
            case 0u:
            case 1u:
                return false;
        }
        return true;
    }

    /// <summary>
    /// Ignores cookie and always returns 0; the KeepAlive call only boxes a constant.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int DoNothing(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    [SecuritySafeCritical]
    internal static bool IsNativeInitializationRequired()
    {
        // Because && binds tighter than ||, this is true when ack() holds and td is false, or when
        // acl() holds, tj is false and native startup is still uninitialized.
        return Module1.ack() && !Module1.td || Module1.acl() && !Module1.tj && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeInitialized()
    {
        return Module1.tb;
    }

    /// <summary>
    /// This and the following Reset methods each put one load-state field back to 0 or false and
    /// touch nothing else.
    /// </summary>
    internal static void ResetInitializedState()
    {
        Module1.initializedState = 0;
    }

    internal static void ResetUnloadStarted()
    {
        Module1.unloadStarted = 0;
    }

    internal static void ResetModuleInitialized()
    {
        Module1.moduleInitialized = false;
    }

    internal static void ResetPerProcessProgress()
    {
        Module1.perProcessInitProgress = (b.Progress)0;
    }

    internal static void ResetNativeProgress()
    {
        Module1.nativeInitProgress = (b.Progress)0;
    }

    internal static void ResetPerDomainProgress()
    {
        Module1.perDomainInitProgress = (b.Progress)0;
    }

    internal static void ResetVtableProgress()
    {
        Module1.vtableInitProgress = (b.Progress)0;
    }

    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* t)
    {
        // The message is set before aco runs, so a failure inside aco is reported with this text
        // by InitializeLanguageSupport's catch blocks.
        Module1.SetErrorMessage((ib*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        Module1.aco();
    }

    [global::System.Diagnostics.DebuggerStepThrough, SecurityCritical]
    internal static unsafe void InitializeUninitializer(b.LanguageSupport* t)
    {
        // The message is set first so that a failure while registering DomainUnload is reported
        // with this text.
        Module1.SetErrorMessage((ib*)t, "The C++ module failed to load during registration for the unload events.\n");
        Module1.RegisterUninitializer(new System.EventHandler(Module1.DomainUnload));
    }

    [SecurityCritical]
    internal static void RunAppDomainExitCallbacks()
    {
		// The shared step of DomainUnload and Cleanup: app-domain exit callbacks run before any
		// final teardown through adg.
		Module1._app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int DefaultDomainExitCallback(void* cookie)
    {
		// Runs the process exit callbacks, then clears td and tj. Only when tg is set does it also
		// call _cexit, reset the native startup state to 0 and clear tg, so a second run skips
		// _cexit.
		Module1._exit_callback();
		Module1.td = false;
		if (Module1.tg)
		{
			Module1._cexit();
			Module1.__scrt_current_native_startup_state = (__scrt_native_startup_state)0;
			Module1.tg = false;
		}
		Module1.tj = false;
		return 0;
    }

    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), SecurityCritical, System.Runtime.ConstrainedExecution.PrePrepareMethod]
    internal static void DomainUnload(object A_0, EventArgs A_1)
    {
        // The Interlocked.Exchange guard lets exactly one caller through even when several unload
        // events race; every later call sees 1 and returns.
        if (Module1.initializedState != 0 && System.Threading.Interlocked.Exchange(ref Module1.unloadStarted, 1) == 0)
        {
            // Only the call that brings te to 0 goes on to adg, and it does so after the exit
            // callbacks have run.
            bool isRealDomainUnload = System.Threading.Interlocked.Decrement(ref Module1.te) == 0;
            Module1.RunAppDomainExitCallbacks();
            if (isRealDomainUnload)
            {
                Module1.adg();
            }
        }
    }

    /// <summary>
    /// Rolls back the increment made in InitializeLanguageSupport after a load failure, using the
    /// same decrement, callback and adg order as DomainUnload but without its one-time guard.
    /// </summary>
    [ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success), SecurityCritical, System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void Cleanup(b.LanguageSupport* t, Exception innerException)
    {
        try
        {
            bool isRealDomainUnload = System.Threading.Interlocked.Decrement(ref Module1.te) == 0;
            Module1.RunAppDomainExitCallbacks();
            if (isRealDomainUnload)
            {
                Module1.adg();
            }
        }
        catch (Exception nestedException)
        {
            Module1.ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            Module1.ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Allocates the error-message GCHandle inside the struct; DestructLanguageSupport must later
    /// free it to release the handle.
    /// </summary>
    [SecurityCritical]
    internal static unsafe b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* t)
    {
        Module1.AllocateErrorMessageHandle((ib*)t);
        return t;
    }

    [SecurityCritical]
    internal static unsafe void DestructLanguageSupport(b.LanguageSupport* t)
    {
        Module1.FreeErrorMessageHandle((ib*)t);
    }

    [global::System.Diagnostics.DebuggerStepThrough, SecurityCritical, System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static unsafe void InitializeLanguageSupport(b.LanguageSupport* t)
    {
        bool domainCounted = false;
        // Prepares constrained regions so the finally block below cannot be cut off partway
        // through.
        global::System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Module1.SetErrorMessage((ib*)t, "The C++ module failed to load.\n");
            global::System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // Doing the increment in a finally block means that te and domainCounted change
                // together, so the catch blocks never undo an increment that did not happen.
                System.Threading.Interlocked.Increment(ref Module1.te);
                domainCounted = true;
            }
            // Any failure from adc onward lands in the catch blocks, which report whatever message
            // was stored last, so a step that calls SetErrorMessage before working gets its own
            // text in the error.
            Module1.adc((b.LanguageSupport*)t);
        }
        catch (Exception nestedException)
        {
            // Cleanup runs only if te was incremented; it then throws on its own failure,
            // otherwise the ModuleLoadException below is thrown.
            if (domainCounted)
            {
                Module1.Cleanup((b.LanguageSupport*)t, nestedException);
            }
            Module1.ThrowModuleLoadException(Module1.GetErrorMessage((ib*)t), nestedException);
        }
        catch
        {
            if (domainCounted)
            {
                Module1.Cleanup((b.LanguageSupport*)t, null);
            }
            Module1.ThrowModuleLoadException(Module1.GetErrorMessage((ib*)t), (Exception)null);
        }
    }

    /// <summary>
    /// Reads the string stored in the handle whose raw value sits in the first eight bytes of t; it
    /// returns null if only the null target set at allocation is there.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetErrorMessage(ib* t)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)t);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)intPtr;
        global::System.Object target = gcHandle.Target;
        return (string)target;
    }

    /// <summary>
    /// Replaces the target of the existing handle, so AllocateErrorMessageHandle must already have
    /// run on this struct.
    /// </summary>
    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe ib* SetErrorMessage(ib* obj, string value)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)obj);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)intPtr;
        gcHandle.Target = value;
        return (ib*)obj;
    }

    /// <summary>
    /// Frees the handle and zeroes the stored value, mirroring FreeSmoothingHandle.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough, SecurityCritical]
    internal static unsafe void FreeErrorMessageHandle(ib* t)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)t);
        GCHandle gcHandle = (global::System.Runtime.InteropServices.GCHandle)intPtr;
        gcHandle.Free();
        *(long*)t = 0L;
    }

    [global::System.Diagnostics.DebuggerStepThrough, SecuritySafeCritical]
    internal static unsafe ib* AllocateErrorMessageHandle(ib* t)
    {
        global::System.IntPtr intPtr = (global::System.IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(long*)t = (long)intPtr.ToPointer();
        return (ib*)t;
    }

    /// <summary>
    /// Returns the lock handle boxed as a GCHandle, or null when lockHandle is null.
    /// </summary>
    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        if ((void*)Module1.lockHandle != null)
        {
            System.IntPtr value = new System.IntPtr(Module1.lockHandle);
            global::System.Runtime.InteropServices.GCHandle handle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(value);
            return (System.ValueType)handle;
        }
        return null;
    }

    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void SetLockObject(object value)
    {
        // lockHandle is cleared before ads is given the new object.
        Module1.lockHandle = (void*)0;
        Module1.ads(value);
    }

    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        return Module1.adt() != null;
    }

    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static void AddLockReference()
    {
        // The first reference creates a fresh lock object and restarts the count at 0, so the
        // increment below leaves it at 1.
        if (!Module1.IsLockInitialized())
        {
            Module1.SetLockObject(new object());
            Module1.lockRefCount = 0;
        }
        Module1.lockRefCount++;
    }

    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static void RemoveLockReference()
    {
        // When the count drops to 0, adu is called; a later AddLockReference then sees no lock and
        // creates a new one.
        Module1.lockRefCount--;
        if (Module1.lockRefCount == 0)
        {
            Module1.adu();
        }
    }

    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static void EnterLock()
    {
        // Blocks until the monitor is acquired; it expects the lock to exist and is guarded by
        // IsLockInitialized only in TryEnterLock.
        global::System.Threading.Monitor.Enter(Module1.adt());
    }

    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static void ExitLock()
    {
        global::System.Threading.Monitor.Exit(Module1.adt());
    }

    /// <summary>
    /// Returns false without blocking when there is no lock object; otherwise it enters the monitor
    /// and returns true.
    /// </summary>
    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (Module1.IsLockInitialized())
        {
            Module1.EnterLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Exits only when a lock object exists; the monitor must be held by the calling thread,
    /// otherwise Monitor.Exit throws.
    /// </summary>
    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (Module1.IsLockInitialized())
        {
            Module1.ExitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Adds a reference, creating the lock if needed, and then reports whether a lock object now
    /// exists.
    /// </summary>
    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        Module1.AddLockReference();
        return Module1.IsLockInitialized();
    }

    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static void UninitializeLock()
    {
        Module1.RemoveLockReference();
    }

    /// <summary>
    /// Allocates a 256-byte block, stores its encoded address as both the start and the current end
    /// of the list, and sets the capacity to 32 slots of 8 bytes. It returns 1 on success and 0
    /// when InitializeLock reports no lock.
    /// </summary>
    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        bool lockAcquired = true;
        int result = 0;
        if (Module1.InitializeLock() == lockAcquired)
        {
            System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            Module1.vf = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
            Module1.vj = Module1.vf;
            Module1.vg = 32uL;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Sets up the app-domain exit list the same way, but returns 1 even when InitializeLock
    /// reports no lock and nothing was allocated.
    /// </summary>
    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        bool lockAcquired = true;
        if (Module1.InitializeLock() == lockAcquired)
        {
            System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
            Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
            Module1.__exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    /// <summary>
    /// The module is taken from the ThisModule type, so tokens resolved below refer to this
    /// module's metadata.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The pointer value is reinterpreted as a metadata method token, truncated to 32 bits,
    /// resolved in this module, and replaced by the native entry address of that method.
    /// </summary>
    [SecurityCritical, global::System.Diagnostics.DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        System.ModuleHandle moduleHandle = Module1.GetThisModuleHandle();
        RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
        System.IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
