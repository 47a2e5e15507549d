/*
 * Passes a native pointer between interop calls as a typed object; the managed side only stores
 * and returns it, without reading, copying or freeing the data.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Gives derived classes an instance with a zero handle, which interop calls receive as a null
  /// pointer.
  /// </summary>
  protected SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_unsigned_char_std__allocatorT_unsigned_char_t_t__size_type obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
