/*
 * Adds further string, double and enum-typed settings on top of IMOVE3Config, using the same
 * InternalCall, DispId and BSTR marshaling pattern. Members inherited from IMOVE3Config are not
 * redeclared here, so calls to them resolve through that interface. The new properties take their
 * vtable slots from their order in this declaration.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace MOVE3COMLib
{
    /// <summary>
    /// This interface has its own IID. A cast from an IMOVE3Config reference to IMOVE3Config2
    /// succeeds only if the COM object answers QueryInterface for this GUID.
    /// </summary>
    [ComImport, Guid("702DD6A3-CF2F-401F-B0D0-38FAB54157F2"), TypeIdentifier]
    public interface IMOVE3Config2 : IMOVE3Config
    {
        /// <summary>
        /// C0 and C1 are plain doubles exchanged by value with no conversion.
        /// </summary>
        [DispId(40)]
        double C0 { [MethodImpl(MethodImplOptions.InternalCall), DispId(40)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(40)] [param: In] set; }
        [DispId(41)]
        double C1 { [MethodImpl(MethodImplOptions.InternalCall), DispId(41)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(41)] [param: In] set; }
        [DispId(42)]
        move3ProjectionType PostTransformation { [MethodImpl(MethodImplOptions.InternalCall), DispId(42)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(42)] [param: In] set; }
        /// <summary>
        /// The three BasePoint and four UserLine properties are independent BSTR settings, each
        /// read and written on its own.
        /// </summary>
        [DispId(43)]
        string BasePoint1 { [MethodImpl(MethodImplOptions.InternalCall), DispId(43)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(43)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(44)]
        string BasePoint2 { [MethodImpl(MethodImplOptions.InternalCall), DispId(44)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(44)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(45)]
        string BasePoint3 { [MethodImpl(MethodImplOptions.InternalCall), DispId(45)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(45)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(46)]
        string UserLine1 { [MethodImpl(MethodImplOptions.InternalCall), DispId(46)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(46)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(47)]
        string UserLine2 { [MethodImpl(MethodImplOptions.InternalCall), DispId(47)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(47)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(48)]
        string UserLine3 { [MethodImpl(MethodImplOptions.InternalCall), DispId(48)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(48)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(49)]
        string UserLine4 { [MethodImpl(MethodImplOptions.InternalCall), DispId(49)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(49)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(50)]
        string ProjectFileName { [MethodImpl(MethodImplOptions.InternalCall), DispId(50)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(50)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Like the other enum settings, an undefined value the COM side returns still arrives as
        /// its raw integer.
        /// </summary>
        [DispId(51)]
        move3GeneratePosition GeneratePosition { [MethodImpl(MethodImplOptions.InternalCall), DispId(51)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(51)] [param: In] set; }
    }
}
