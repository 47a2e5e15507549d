/*
 * Keeps an opaque native pointer in a HandleRef for passing into native calls; it has no ownership
 * flag, finalizer or Dispose, so nothing here deletes it.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_eprosima__fastdds__dds__detail__ReadConditionImpl {
  private HandleRef swigCPtr;

  /// <summary>
  /// Passing this as the HandleRef target keeps the wrapper from being collected while a native
  /// call that receives the handle is running.
  /// </summary>
  internal SWIGTYPE_p_eprosima__fastdds__dds__detail__ReadConditionImpl(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_eprosima__fastdds__dds__detail__ReadConditionImpl() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_eprosima__fastdds__dds__detail__ReadConditionImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_eprosima__fastdds__dds__detail__ReadConditionImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

}

}
