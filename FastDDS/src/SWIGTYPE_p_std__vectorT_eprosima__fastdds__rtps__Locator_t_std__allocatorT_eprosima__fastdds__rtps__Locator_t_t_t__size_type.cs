/*
 * Holds one pointer in a HandleRef bound to this wrapper, with no ownership or disposal. getCPtr
 * and swigRelease both return that handle, so releasing changes nothing and the wrapper can keep
 * being used.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type {
  /// <summary>
  /// A real pointer, or a zero handle when made by the protected constructor.
  /// </summary>
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type obj) {
    // Null gives a zero handle, so callers need no null check.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__size_type obj) {
    // There is no ownership to give up, so this matches getCPtr exactly.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
