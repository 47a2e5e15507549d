/*
 * Declares opaque value types that let managed code name native types, size them and point at
 * them, without exposing any of their members. Each struct pairs a sequential layout and an
 * explicit Size with one private placeholder field. The Size fixes how many bytes the runtime
 * reserves. The field only gives the type a first member and its alignment. NativeCppClass marks
 * every struct as an unmanaged type, and UnsafeValueType is added to some of them. Nested structs
 * are separate type declarations and add nothing to the size of the struct that encloses them.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;

// It is likely that at least a few of these will not be referenced,
// but we choose to include all of them for completeness.
#pragma warning disable 169 // field never used
#pragma warning disable 649 // field never assigned

[StructLayout(LayoutKind.Sequential, Size=75056)]
[NativeCppClass]
[UnsafeValueType]
internal struct CAC
{
    /// <summary>
    /// The field covers only the first 8 bytes. The Size of 75056 makes the runtime reserve the
    /// other 75048 bytes as unnamed space, so sizeof(CAC) in unsafe code and Marshal.SizeOf both
    /// report 75056.
    /// </summary>
    long __unmanaged;
}

/// <summary>
/// UnsafeValueType marks a type as holding a buffer that might overflow. It does not change layout,
/// so this struct's 120104 bytes come from Size alone.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=120104)]
[NativeCppClass]
[UnsafeValueType]
internal struct EMC
{
    /// <summary>
    /// Because the declared Size is part of the value, a by-value copy of EMC moves all 120104
    /// bytes, not just the 8-byte field.
    /// </summary>
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=120016)]
[NativeCppClass]
[UnsafeValueType]
internal struct EMM
{
    /// <summary>
    /// Unlike its neighbours, this placeholder is an int, which gives the struct 4-byte alignment.
    /// The Size of 120016 still fixes the total, leaving 120012 bytes after the field.
    /// </summary>
    int __unmanaged;
}

/// <summary>
/// EMS carries no UnsafeValueType, unlike the structs above it. Its 64-byte Size is honoured the
/// same way either way.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=64)]
[NativeCppClass]
internal struct EMS
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=72)]
[NativeCppClass]
[UnsafeValueType]
internal struct EMatrix3D
{
    /// <summary>
    /// The double placeholder gives this struct 8-byte alignment. The 72-byte Size is nine times
    /// the field's width, and the field names only the first 8 bytes.
    /// </summary>
    double __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=40)]
[NativeCppClass]
internal struct EModel
{
    long __unmanaged;
}

/// <summary>
/// Order of declaration has no effect on layout. Each struct's size is set by its own attribute,
/// independent of its neighbours.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=32)]
[NativeCppClass]
internal struct ENaviPacIniLocked
{
    long __unmanaged;
}


[StructLayout(LayoutKind.Sequential, Size=56)]
[NativeCppClass]
internal struct ENsFileVersionHandler
{
    long __unmanaged;
}


[StructLayout(LayoutKind.Sequential, Size=336)]
[NativeCppClass]
[UnsafeValueType]
internal struct ENumericProperty
{
    /// <summary>
    /// UnitScaleHost and SpecialCase below are type declarations, not fields. They add nothing to
    /// ENumericProperty's 336 bytes, and each keeps its own Size of 8 and 16.
    /// </summary>
    long __unmanaged;
    [StructLayout(LayoutKind.Sequential, Size=8)]
    [NativeCppClass]
    internal struct UnitScaleHost
    {
        /// <summary>
        /// Here an 8-byte Size meets an 8-byte long, so the declared Size equals the field and no
        /// extra space is reserved.
        /// </summary>
        long __unmanaged;
    }


    [StructLayout(LayoutKind.Sequential, Size=16)]
    [NativeCppClass]
    internal struct SpecialCase
    {
        long __unmanaged;
    }




}

[StructLayout(LayoutKind.Sequential, Size=112)]
[NativeCppClass]
internal struct EPropList
{
    long __unmanaged;
    /// <summary>
    /// Although declared public, ETabGroup sits inside an internal struct, so it is reachable only
    /// within this assembly. CLSCompliant(false) marks it as outside the Common Language
    /// Specification.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=48)]
    [NativeCppClass]
    [CLSCompliant(false)]
    public struct ETabGroup
    {
        long __unmanaged;
    }


}

/// <summary>
/// EPropWnd has no UnsafeValueType, while the EProperty structs after it do. That attribute varies
/// per type and does not follow size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=352)]
[NativeCppClass]
internal struct EPropWnd
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=96)]
[NativeCppClass]
[UnsafeValueType]
internal struct EProperty
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=208)]
[NativeCppClass]
[UnsafeValueType]
internal struct EPropertyCharString
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=192)]
[NativeCppClass]
[UnsafeValueType]
internal struct EPropertyCheck
{
    long __unmanaged;
}


[StructLayout(LayoutKind.Sequential, Size=288)]
[NativeCppClass]
[UnsafeValueType]
internal struct EPropertyCombo
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=336)]
[NativeCppClass]
[UnsafeValueType]
internal struct EPropertyDouble
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=376)]
[NativeCppClass]
[UnsafeValueType]
internal struct EPropertyMultiDouble
{
    long __unmanaged;
    /// <summary>
    /// Target is 16 bytes on its own. EPropertyMultiDouble stays at 376 bytes because a nested type
    /// is not a member of the enclosing value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=16)]
    [NativeCppClass]
    internal struct Target
    {
        long __unmanaged;
    }


}

[StructLayout(LayoutKind.Sequential, Size=56)]
[NativeCppClass]
internal struct ESBPScan
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ESecureGeneralSetupDB
{
    /// <summary>
    /// This struct has an 8-byte Size and a 4-byte int field, so the runtime reserves 4 bytes after
    /// the field and sizeof reports 8.
    /// </summary>
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=32)]
[NativeCppClass]
internal struct ESerialData
{
    long __unmanaged;
}



[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal struct ESerialize
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=80)]
[NativeCppClass]
internal struct ESideScan
{
    long __unmanaged;
}





[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal struct ESmartLocale
{
    long __unmanaged;
}



/// <summary>
/// NativeStructX, NativeStructZ and NativeStructY share the same 16-byte shape but are distinct
/// types. A pointer to one cannot be used where a pointer to another is expected without a cast.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal struct NativeStructX
{
    long __unmanaged;
}


[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal struct NativeStructZ
{
    long __unmanaged;
}



[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal struct NativeStructY
{
    long __unmanaged;
}



[StructLayout(LayoutKind.Sequential, Size=128)]
[NativeCppClass]
internal struct EV7Database
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=16)]
[NativeCppClass]
internal struct EVector2D
{
    /// <summary>
    /// The Size of 16 is twice the double placeholder, so only the first of the two 8-byte slots
    /// has a name.
    /// </summary>
    double __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=24)]
[NativeCppClass]
internal struct EVector3D
{
    /// <summary>
    /// Here the Size of 24 is three times the double field, and the same placeholder rule applies.
    /// </summary>
    double __unmanaged;
}




[StructLayout(LayoutKind.Sequential, Size=48)]
[NativeCppClass]
internal struct EXMenu
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=49408)]
[NativeCppClass]
[UnsafeValueType]
internal struct EXSEReader
{
    long __unmanaged;
    /// <summary>
    /// XSEProperties is declared inside EXSEReader but does not change its 49408 bytes. Code refers
    /// to it as EXSEReader.XSEProperties.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=32)]
    [NativeCppClass]
    [CLSCompliant(false)]
    public struct XSEProperties
    {
        long __unmanaged;
    }


}

[StructLayout(LayoutKind.Sequential, Size=32)]
[NativeCppClass]
internal struct FLASHWINFO
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=32)]
[NativeCppClass]
internal struct GeoProjection
{
    long __unmanaged;
    /// <summary>
    /// BaseProjection declares 40 bytes, more than the 32 of the GeoProjection that encloses it.
    /// This is allowed because the nested type is not stored inside GeoProjection.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=40)]
    [NativeCppClass]
    [CLSCompliant(false)]
    public struct BaseProjection
    {
        long __unmanaged;
    }


}

[StructLayout(LayoutKind.Sequential, Size=160)]
[NativeCppClass]
[UnsafeValueType]
internal struct GeoShift
{
    long __unmanaged;
    [StructLayout(LayoutKind.Sequential, Size=120)]
    [NativeCppClass]
    [UnsafeValueType]
    internal struct ITRFShiftData
    {
        /// <summary>
        /// A nested struct can carry its own UnsafeValueType. This one applies to ITRFShiftData
        /// alone, separately from the attribute on GeoShift.
        /// </summary>
        double __unmanaged;
    }

    [StructLayout(LayoutKind.Sequential, Size=8)]
    [NativeCppClass]
    [CLSCompliant(false)]
    public struct shiftMethod
    {
        /// <summary>
        /// shiftMethod is public with CLSCompliant(false), like the other public nested structs.
        /// Its 8-byte Size again matches its long field.
        /// </summary>
        long __unmanaged;
    }


}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HACCEL__
{
    /// <summary>
    /// Every struct from here through HWND__ declares 4 bytes with an int placeholder, so Size
    /// equals the field. Their only distinction in managed code is as separate types, so a pointer
    /// to HACCEL__ and a pointer to HBITMAP__ are not interchangeable.
    /// </summary>
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HBITMAP__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HBRUSH__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HDC__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HDROP__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HENHMETAFILE__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HFONT__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HICON__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HINSTANCE__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HKEY__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HMENU__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HMETAFILE__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HPALETTE__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HPEN__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HRAWINPUT__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HRGN__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HRSRC__
{
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=4)]
[NativeCppClass]
internal struct HWND__
{
    /// <summary>
    /// HWND__ closes the 4-byte group. All of its members use the same int placeholder and Size of
    /// 4.
    /// </summary>
    int __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IAccessibleProxy
{
    /// <summary>
    /// Every struct from here to the end declares 8 bytes with a long placeholder, twice the width
    /// of the 4-byte group above. As there, the Size reserves nothing beyond the field.
    /// </summary>
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IAccessor
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IAuxProvider
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IBindCtx
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IBindHost
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IBindStatusCallback
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IBinding
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICatRegister
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IChapteredRowset
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IColumnsInfo
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICommand
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICommandPrepare
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICommandText
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICommandWithParameters
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IConnectionPoint
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IConnectionPointContainer
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IControlSiteFactory
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ICorRuntimeHost
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1Bitmap
{
    /// <summary>
    /// None of these 8-byte structs carries UnsafeValueType. Each differs from the others only by
    /// name.
    /// </summary>
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1BitmapBrush
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1BitmapRenderTarget
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1Brush
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1DrawingStateBlock
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1EllipseGeometry
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1Factory
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1Geometry
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1GeometrySink
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1GradientStopCollection
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1HwndRenderTarget
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1Layer
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1LinearGradientBrush
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1RadialGradientBrush
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1RectangleGeometry
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1RenderTarget
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1RoundedRectangleGeometry
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1SimplifiedGeometrySink
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1SolidColorBrush
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1StrokeStyle
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1TessellationSink
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct ID2D1TransformedGeometry
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDBCreateCommand
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDBCreateSession
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDBInitialize
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDBPromptInitialize
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDBProperties
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDWriteRenderingParams
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDWriteTextFormat
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDXGISurface
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDataInitialize
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDispatch
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IDropTarget
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IElacContainer
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IErrorInfo
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IErrorRecords
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IGlobalInterfaceTable
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IMalloc
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IMoniker
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IMultipleResults
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IObjectWithSite
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IOleClientSite
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IOleInPlaceUIWindow
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IOleObject
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IOpenRowset
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IParseDisplayName
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IPersist
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IPersistStream
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IPropertyHost
{
    long __unmanaged;
}

[StructLayout(LayoutKind.Sequential, Size=8)]
[NativeCppClass]
internal struct IReaderErrorListener
{
    long __unmanaged;
}
