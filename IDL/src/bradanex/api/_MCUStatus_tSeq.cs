/*
 * Presents a native _MCUStatus_tSeq as a FastDDS.LoanableCollection. The base keeps the pointer
 * from bradanex_api__MCUStatus_tSeq_SWIGUpcast, and this class keeps the original. One inherited
 * flag, swigCMemOwn, governs who frees it.
 */
namespace IDL.bradanex.api {

public class _MCUStatus_tSeq : FastDDS.LoanableCollection {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  internal _MCUStatus_tSeq(global::System.IntPtr cPtr, bool cMemoryOwn) : base(csharp_fastdds_idlPINVOKE.bradanex_api__MCUStatus_tSeq_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  /// <summary>
  /// Hides the base version so callers get the unconverted pointer. Null maps to zero.
  /// </summary>
  internal static new global::System.Runtime.InteropServices.HandleRef getCPtr(_MCUStatus_tSeq obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Throws for an unowned wrapper. Otherwise it detaches and returns the handle without deleting
  /// it.
  /// </summary>
  internal static new global::System.Runtime.InteropServices.HandleRef swigRelease(_MCUStatus_tSeq obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  /// <summary>
  /// Because the flag is cleared before delete, base.Dispose sees the object as unowned. A second
  /// call only reaches base.Dispose.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_bradanex_api__MCUStatus_tSeq(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}

}
