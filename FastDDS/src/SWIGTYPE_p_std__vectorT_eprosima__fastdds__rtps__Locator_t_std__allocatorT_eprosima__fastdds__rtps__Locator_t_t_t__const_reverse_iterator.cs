/*
 * Keeps a single pointer in a HandleRef bound to this wrapper, with no ownership flag and no
 * disposal. getCPtr and swigRelease both hand out that same handle and never change the wrapper,
 * so it can be used any number of times.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator {
  /// <summary>
  /// Holds either a real pointer or a zero handle; the protected constructor gives the zero form.
  /// </summary>
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator obj) {
    // A null argument becomes a zero handle, so callers need not check for null first.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_reverse_iterator obj) {
    // Unlike owning wrappers, this never throws and never empties the wrapper.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
