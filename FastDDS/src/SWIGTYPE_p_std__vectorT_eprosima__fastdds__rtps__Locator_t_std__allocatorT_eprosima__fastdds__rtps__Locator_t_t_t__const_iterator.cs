/*
 * Holds one pointer in a HandleRef tied to this wrapper and exposes it through getCPtr and
 * swigRelease, which both return the same stored handle. There is no disposal, so the wrapper
 * never frees what it points to.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator {
  /// <summary>
  /// A zero handle means no object; the protected constructor produces that state.
  /// </summary>
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Passing null yields a zero handle rather than throwing.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// With no ownership flag, release returns the stored handle without clearing it, so the wrapper
  /// stays usable afterwards.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_eprosima__fastdds__rtps__Locator_t_std__allocatorT_eprosima__fastdds__rtps__Locator_t_t_t__const_iterator obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
