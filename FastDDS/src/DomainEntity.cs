/*
 * Wraps a native DomainEntity as a subclass of Entity. It keeps its own pointer beside the upcast
 * one that Entity holds.
 */
namespace FastDDS {

public class DomainEntity : Entity {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  internal DomainEntity(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.DomainEntity_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  /// <summary>
  /// The new modifier hides Entity.getCPtr, so an argument typed as DomainEntity yields this
  /// class's pointer.
  /// </summary>
  internal static new global::System.Runtime.InteropServices.HandleRef getCPtr(DomainEntity obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static new global::System.Runtime.InteropServices.HandleRef swigRelease(DomainEntity obj) {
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
  /// Entity's finalizer and its public Dispose both call Dispose(bool) virtually, so they land
  /// here. This deletes an owned object through delete_DomainEntity and clears swigCMemOwn, so
  /// Entity.Dispose afterwards only zeroes its own handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_DomainEntity(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}

}
