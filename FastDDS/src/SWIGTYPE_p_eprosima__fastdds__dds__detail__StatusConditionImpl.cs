/*
 * Stores an opaque native pointer as a HandleRef for other wrappers to pass to native code; no
 * member of the class frees or copies the native object.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_eprosima__fastdds__dds__detail__StatusConditionImpl {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_eprosima__fastdds__dds__detail__StatusConditionImpl(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Produces a zero handle with a null target, so an instance built this way hands a zero pointer
  /// to any native call.
  /// </summary>
  protected SWIGTYPE_p_eprosima__fastdds__dds__detail__StatusConditionImpl() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_eprosima__fastdds__dds__detail__StatusConditionImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_eprosima__fastdds__dds__detail__StatusConditionImpl obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

}

}
