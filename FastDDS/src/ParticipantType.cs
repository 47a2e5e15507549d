/*
 * Exposes a set of named string constants read from native code, plus an instance wrapper with the
 * usual ownership handling. Each constant is fetched once, when the class's static fields are
 * initialized, and is never refreshed.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class ParticipantType : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ParticipantType(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ParticipantType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(ParticipantType obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  ~ParticipantType() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The disposing argument is unused; the explicit path and the finalizer path run the same code.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_ParticipantType(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// The instance owns a newly allocated native object and frees it on Dispose or finalization; no
  /// instance member reads from it.
  /// </summary>
  public ParticipantType() : this(fastddsPINVOKE.new_ParticipantType(), true) {
  }

  /// <summary>
  /// These strings are fetched at type initialization and shared by all code that reads them, so
  /// later changes on the native side are not seen here.
  /// </summary>
  public readonly static string SIMPLE = fastddsPINVOKE.ParticipantType_SIMPLE_get();
  public readonly static string SERVER = fastddsPINVOKE.ParticipantType_SERVER_get();
  public readonly static string CLIENT = fastddsPINVOKE.ParticipantType_CLIENT_get();
  public readonly static string SUPER_CLIENT = fastddsPINVOKE.ParticipantType_SUPER_CLIENT_get();
  public readonly static string BACKUP = fastddsPINVOKE.ParticipantType_BACKUP_get();
  public readonly static string NONE = fastddsPINVOKE.ParticipantType_NONE_get();
  public readonly static string EXTERNAL = fastddsPINVOKE.ParticipantType_EXTERNAL_get();
  public readonly static string UNKNOWN = fastddsPINVOKE.ParticipantType_UNKNOWN_get();
}

}
