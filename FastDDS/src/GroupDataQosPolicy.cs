/*
 * Wraps a native group data QoS policy as a subclass of GenericDataQosPolicy. It adds no members
 * beyond pointer handling and disposal.
 */
namespace FastDDS {

public class GroupDataQosPolicy : GenericDataQosPolicy {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  internal GroupDataQosPolicy(global::System.IntPtr cPtr, bool cMemoryOwn) : base(fastddsPINVOKE.GroupDataQosPolicy_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  /// <summary>
  /// Hides the inherited getCPtr, so an argument typed as GroupDataQosPolicy yields its own pointer
  /// rather than the upcast one.
  /// </summary>
  internal static new global::System.Runtime.InteropServices.HandleRef getCPtr(GroupDataQosPolicy obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  internal static new global::System.Runtime.InteropServices.HandleRef swigRelease(GroupDataQosPolicy obj) {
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
  /// Runs first in the disposal chain and deletes through delete_GroupDataQosPolicy if owned. Each
  /// base level then finds the flag cleared and only zeroes its own handle.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_GroupDataQosPolicy(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
      base.Dispose(disposing);
    }
  }

}

}
