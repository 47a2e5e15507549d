/*
 * Carries an opaque native pointer in a HandleRef for use as an argument to other native calls,
 * with no ownership tracking and no disposal.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_eprosima__fastdds__dds__QueryCondition {
  private HandleRef swigCPtr;

  /// <summary>
  /// The wrapper is the HandleRef target, so a native call that takes this handle keeps the wrapper
  /// reachable until the call returns.
  /// </summary>
  internal SWIGTYPE_p_eprosima__fastdds__dds__QueryCondition(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_eprosima__fastdds__dds__QueryCondition() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_eprosima__fastdds__dds__QueryCondition obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_eprosima__fastdds__dds__QueryCondition obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

}

}
