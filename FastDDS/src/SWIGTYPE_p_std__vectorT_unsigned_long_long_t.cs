/*
 * Typed, non-owning handle to native data: the internal constructor records the pointer and both
 * static accessors return it. There is no disposal or finalization, so the native memory is never
 * freed here.
 */
using System;
using System.Runtime.InteropServices;

namespace FastDDS {

public class SWIGTYPE_p_std__vectorT_unsigned_long_long_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_std__vectorT_unsigned_long_long_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_std__vectorT_unsigned_long_long_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_std__vectorT_unsigned_long_long_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_std__vectorT_unsigned_long_long_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
