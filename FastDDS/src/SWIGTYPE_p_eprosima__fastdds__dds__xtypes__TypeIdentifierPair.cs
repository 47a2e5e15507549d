/*
 * Wraps a native pointer only so it can be passed around with its own type. Both static helpers
 * return the stored handle, or a zero handle for null, and nothing in the class ever frees the
 * pointed-to memory.
 */
namespace FastDDS {

/// <summary>
/// Opaque handle for a native pointer the wrappers pass through without looking inside.
/// </summary>
public class SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifierPair {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;

  /// <summary>
  /// futureUse has no effect, and no record is kept of whether the caller meant to transfer
  /// ownership.
  /// </summary>
  internal SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifierPair(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifierPair() {
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifierPair obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Nothing is disposed here, so the wrapper stays usable after release.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(SWIGTYPE_p_eprosima__fastdds__dds__xtypes__TypeIdentifierPair obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
