using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// A prepared statement of the sqlite3 library. Managed code only holds pointers to it.
/// </summary>
[NativeCppClass]
public struct sqlite3_stmt
{
}

/// <summary>
/// The native file record a ManagedDBFile owns. Managed code only holds pointers to it.
/// </summary>
[StructLayout(LayoutKind.Sequential), NativeCppClass]
internal struct DBFile
{
    private long data;
}

/// <summary>
/// The native functions this module calls: the sqlite3 C interface (Mono maps "sqlite3" to
/// libsqlite3.so.0) and the release of a DBFile. WSQLITE_DB* is the sqlite3 connection handle.
/// </summary>
internal static unsafe partial class NativeMethods
{
    private const string Lib = "sqlite3";

    // SQLITE_TRANSIENT: SQLite copies bound text and blobs before the bind call returns.
    internal static readonly IntPtr SQLITE_TRANSIENT = new IntPtr(-1);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_open16(char* filename, WSQLITE_DB** db);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_close_v2(WSQLITE_DB* db);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* sqlite3_errmsg16(WSQLITE_DB* db);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern long sqlite3_last_insert_rowid(WSQLITE_DB* db);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_prepare16_v2(WSQLITE_DB* db, char* sql, int nByte, sqlite3_stmt** stmt, char** tail);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_finalize(sqlite3_stmt* stmt);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_step(sqlite3_stmt* stmt);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_reset(sqlite3_stmt* stmt);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_bind_int(sqlite3_stmt* stmt, int index, int val);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_bind_int64(sqlite3_stmt* stmt, int index, long val);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_bind_double(sqlite3_stmt* stmt, int index, double val);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_bind_text16(sqlite3_stmt* stmt, int index, char* val, int nBytes, IntPtr destructor);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_bind_blob(sqlite3_stmt* stmt, int index, void* val, int nBytes, IntPtr destructor);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_column_count(sqlite3_stmt* stmt);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_column_int(sqlite3_stmt* stmt, int index);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern long sqlite3_column_int64(sqlite3_stmt* stmt, int index);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern double sqlite3_column_double(sqlite3_stmt* stmt, int index);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* sqlite3_column_text16(sqlite3_stmt* stmt, int index);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* sqlite3_column_name16(sqlite3_stmt* stmt, int index);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* sqlite3_column_blob(sqlite3_stmt* stmt, int index);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int sqlite3_column_bytes(sqlite3_stmt* stmt, int index);

    /// <summary>
    /// The DBFile destructor. The record holds nothing managed code could release.
    /// </summary>
    internal static void kk(DBFile* p)
    {
    }

    /// <summary>
    /// Frees a native block allocated on the process heap.
    /// </summary>
    internal static void delete(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }
}
