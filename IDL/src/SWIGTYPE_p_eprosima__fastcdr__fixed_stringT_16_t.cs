/*
 * Holds an opaque native pointer in a HandleRef for passing back to native calls; nothing here
 * allocates or frees it.
 */
namespace IDL {
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_eprosima__fastcdr__fixed_stringT_16_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_eprosima__fastcdr__fixed_stringT_16_t(IntPtr cPtr, bool futureUse) {
    // Passing this as the wrapper keeps the object alive while a native call uses the handle.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_eprosima__fastcdr__fixed_stringT_16_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_eprosima__fastcdr__fixed_stringT_16_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  internal static HandleRef swigRelease(SWIGTYPE_p_eprosima__fastcdr__fixed_stringT_16_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
}
