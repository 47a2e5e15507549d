/*
 * Opaque, non-owning carrier for a native pointer: it is created from an IntPtr, read back as a
 * HandleRef, and never disposed or deleted from the managed side.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__pointer {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__pointer(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__pointer() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__pointer obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Gives the same result as getCPtr, including the zero handle for null; ownership is not
  /// tracked, so nothing is released.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__pointer obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
