/*
 * Declares opaque, fixed-size value types for native data. The Size in each StructLayout sets the
 * struct's total byte count, while its one private field covers only the first bytes. Managed code
 * can therefore allocate these values and pass pointers to them, as SQLite does with WSQLITE_DB*,
 * but it cannot read any member. NativeCppClass flags a type to the runtime as a native C++ type,
 * and UnsafeValueType marks types holding native buffers that might overrun. Nested Union types
 * use explicit layout with one field at offset 0. Nested types are not fields, so they add nothing
 * to the size of the type containing them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Declares 52 bytes, of which the long field covers only the first 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=52)]
[NativeCppClass]
internal struct al
{
    private long data;
}

/// <summary>
/// Public, unlike the others, because the public nested class SQLite.DataRow declares a protected
/// WSQLITE_DB* field, and C# requires a protected member's type to be at least as accessible as the
/// member; it is 24 bytes, opaque to managed code.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
public struct WSQLITE_DB
{
    private long data;
}

/// <summary>
/// 12 bytes; the int field covers the first 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=12)]
[NativeCppClass]
internal struct an
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size=0x10), NativeCppClass, UnsafeValueType]
internal struct _EVENT_DESCRIPTOR
{
    private long data;
}

/// <summary>
/// 16 bytes with only a 4-byte field, so 12 bytes have no managed name at all.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=0x10), NativeCppClass, UnsafeValueType]
internal struct _GUID
{
    private int data;
}

/// <summary>
/// Same 16-byte layout as _GUID but a distinct type, so a pointer to one does not convert
/// implicitly to a pointer to the other.
/// </summary>
[UnsafeValueType, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x10)]
internal struct __s_GUID
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size=0x10), UnsafeValueType, NativeCppClass]
internal struct tagRECT
{
    private int data;
}

/// <summary>
/// 0x38 is 56 bytes, fourteen times the size of its int field.
/// </summary>
[NativeCppClass, UnsafeValueType, StructLayout(LayoutKind.Sequential, Size=0x38)]
internal struct tagTEXTMETRICA
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size=0x10), NativeCppClass, UnsafeValueType]
internal struct _lldiv_t
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size=0x10), NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
    private long data;
}

/// <summary>
/// 8 bytes, exactly filled by its long field, so here the declared Size adds no padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
internal struct bj
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size=0x10), NativeCppClass]
internal struct __crt_locale_pointers
{
    private long data;
}

/// <summary>
/// 0x30 is 48 bytes.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x30)]
internal struct tagMSG
{
    private long data;
}

/// <summary>
/// Only the long field and the 16-byte Size make up this layout; the four Union types below are
/// declarations, not fields, and add nothing to it.
/// </summary>
[UnsafeValueType, NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x10)]
internal struct _EVENT_DATA_DESCRIPTOR
{
    private long data;
    /// <summary>
    /// Exactly 4 bytes, filled by the int at offset 0; the nested Fields1 type is declared here but
    /// not stored.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=4), NativeCppClass]
    internal struct Union1
    {
        [FieldOffset(0)]
        private int data;
        /// <summary>
        /// 4 bytes with a 2-byte short, leaving 2 bytes past the field.
        /// </summary>
        [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=4)]
        internal struct Fields1
        {
            private short data;
        }
    }

    [NativeCppClass, StructLayout(LayoutKind.Explicit, Size=4)]
    internal struct Union3
    {
        [FieldOffset(0)]
        private int data;
        [StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
        internal struct Fields3
        {
            private short data;
        }
    }

    [NativeCppClass, StructLayout(LayoutKind.Explicit, Size=4)]
    internal struct Union2
    {
        [FieldOffset(0)]
        private int data;
        [StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
        internal struct Fields2
        {
            private short data;
        }
    }

    [NativeCppClass, StructLayout(LayoutKind.Explicit, Size=4)]
    internal struct Union4
    {
        [FieldOffset(0)]
        private int data;
        [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=4)]
        internal struct Fields4
        {
            private short data;
        }
    }
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x10)]
internal struct _timespec64
{
    private long data;
}

/// <summary>
/// The Content type below is 0x28, or 40 bytes, larger than aj's own 0x18, or 24 bytes; this works
/// only because Content is a nested type rather than a field of aj.
/// </summary>
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18)]
internal struct aj
{
    private long data;

    /// <summary>
    /// Declared public with CLSCompliant(false), but it is reachable only as far as its internal
    /// container allows, so its effective accessibility is internal.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size=0x28), NativeCppClass, CLSCompliant(false)]
    public struct Content
    {
        private long data;
    }
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18)]
internal struct tagPROPVARIANT
{
    private long data;
    /// <summary>
    /// Explicit layout of 0x18, or 24 bytes, the same size as tagPROPVARIANT itself, with a long at
    /// offset 0.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=0x18), NativeCppClass, UnsafeValueType]
    internal struct Union1
    {
        [FieldOffset(0)]
        private long data;
        [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18)]
        internal struct Fields1
        {
            /// <summary>
            /// 16 bytes in explicit layout, with the long at offset 0 covering the first 8.
            /// </summary>
            [NativeCppClass, StructLayout(LayoutKind.Explicit, Size=0x10)]
            internal struct Value1
            {
                [FieldOffset(0)]
                private long data;
            }

            private long data;
        }
    }

    [StructLayout(LayoutKind.Explicit, Size=0x18), NativeCppClass, UnsafeValueType]
    internal struct Union2
    {
        [FieldOffset(0)]
        private long data;
        [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18)]
        internal struct Fields2
        {
            [NativeCppClass, StructLayout(LayoutKind.Explicit, Size=0x10)]
            internal struct Value2
            {
                [FieldOffset(0)]
                private long data;
            }

            private long data;
        }
    }
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x48)]
internal struct _TP_CALLBACK_ENVIRON_V3
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size=0x24), NativeCppClass]
internal struct _s__RTTICompleteObjectLocator2
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size=0x24), NativeCppClass]
internal struct _s__RTTIBaseClassDescriptor
{
    private int data;
}

/// <summary>
/// Size given in decimal, 20 bytes, unlike the hex sizes elsewhere; the int field covers 4 of them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=20), NativeCppClass]
internal struct _s__RTTIClassHierarchyDescriptor
{
    private int data;
}

/// <summary>
/// 0x1c is 28 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=0x1c), NativeCppClass]
internal struct _s__ThrowInfo
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct HDC__
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
internal struct IUnknown
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size=16), NativeCppClass]
internal struct _CUSTOM_SYSTEM_EVENT_TRIGGER_CONFIG
{
    private long data;
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18)]
internal struct _SECURITY_ATTRIBUTES
{
    private long data;
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x10)]
internal struct __crt_locale_data_public
{
    private long data;
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=8)]
internal struct _iobuf
{
    private long data;
}

/// <summary>
/// 8 bytes with a 4-byte int field, so half of it is unnamed.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
internal struct _ldiv_t
{
    private int data;
}

/// <summary>
/// 36 bytes, nine times the size of its 4-byte int field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=36), NativeCppClass]
internal struct tm
{
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct HINSTANCE__
{
    private int data;
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18)]
internal struct tagVARIANT
{
    private long data;
    /// <summary>
    /// In explicit layout the nested Fields1 declaration comes before the field at offset 0;
    /// declaration order has no effect, since FieldOffset sets the position.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=0x18), UnsafeValueType, NativeCppClass]
    internal struct Union1
    {
        [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18)]
        internal struct Fields1
        {
            [NativeCppClass, StructLayout(LayoutKind.Explicit, Size=0x10)]
            internal struct Value1
            {
                [FieldOffset(0)]
                private long data;

                /// <summary>
                /// Record1, at 16 bytes, is as large as the Value1 containing it, which is allowed
                /// because it is only a nested type declaration.
                /// </summary>
                [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x10)]
                internal struct Record1
                {
                    private long data;
                }
            }

            private long data;
        }

        [FieldOffset(0)]
        private long data;
    }

    [StructLayout(LayoutKind.Explicit, Size=0x18), UnsafeValueType, NativeCppClass]
    internal struct Union2
    {
        [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=0x18)]
        internal struct Fields2
        {
            [NativeCppClass, StructLayout(LayoutKind.Explicit, Size=0x10)]
            internal struct Value2
            {
                [FieldOffset(0)]
                private long data;

                [StructLayout(LayoutKind.Sequential, Size=0x10), NativeCppClass]
                internal struct Record2
                {
                    private long data;
                }
            }

            private long data;
        }

        [FieldOffset(0)]
        private long data;
    }
}

[StructLayout(LayoutKind.Sequential, Size=0x10), NativeCppClass]
internal struct timespec
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
internal struct HWND__
{
    private int data;
}

[NativeCppClass, StructLayout(LayoutKind.Sequential, Size=8)]
internal struct ICLRRuntimeHost
{
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
internal struct ICorRuntimeHost
{
    private long data;
}

namespace d
{
    /// <summary>
    /// Placed in namespace d, so code elsewhere refers to it as d.LanguageSupport; it is 8 bytes,
    /// exactly one long.
    /// </summary>
    [NativeCppClass, StructLayout(LayoutKind.Sequential, Size=8)]
    internal struct LanguageSupport
    {
        private long data;
    }
}
