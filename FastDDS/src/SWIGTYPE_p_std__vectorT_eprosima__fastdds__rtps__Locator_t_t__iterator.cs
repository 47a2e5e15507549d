/*
 * Carries an opaque native pointer for interop calls without owning it: there is no Dispose or
 * finalizer, so the memory it points to is never released here.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_t__iterator {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_t__iterator(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_t__iterator() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_t__iterator obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the same handle as getCPtr; with no ownership flag there is nothing to give up, so the
  /// wrapper keeps its pointer afterwards.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_t__iterator obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
