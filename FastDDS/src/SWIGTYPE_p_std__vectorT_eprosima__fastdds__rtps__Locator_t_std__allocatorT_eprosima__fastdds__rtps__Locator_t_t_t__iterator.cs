/*
 * Stores one pointer in a HandleRef bound to this wrapper and gives it out through getCPtr and
 * swigRelease, which return the same handle. The wrapper owns nothing and frees nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator {
  /// <summary>
  /// Either a real pointer or a zero handle, which the protected constructor sets.
  /// </summary>
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator obj) {
    // Maps null to a zero handle so an absent iterator can still be passed.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__iterator obj) {
    // Nothing is owned, so release just returns the handle and leaves the wrapper intact.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
