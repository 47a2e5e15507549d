/*
 * Carries one pointer in a HandleRef bound to this wrapper, exposed through getCPtr and
 * swigRelease, which both return the stored handle. The wrapper has no ownership flag or Dispose,
 * so it never frees its target.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__pointer {
  /// <summary>
  /// Zero here means no object; the protected constructor sets it.
  /// </summary>
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__pointer(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__pointer() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__pointer obj) {
    // Null input gives a zero handle instead of an exception.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__pointer obj) {
    // Returns the handle unchanged; the wrapper stays valid because it owns nothing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
