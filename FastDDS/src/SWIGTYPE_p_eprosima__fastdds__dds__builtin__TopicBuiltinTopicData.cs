/*
 * Keeps an opaque native pointer inside a HandleRef so other wrappers can pass it into native
 * calls, without owning, copying or freeing the native data.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_eprosima__fastdds__dds__builtin__TopicBuiltinTopicData {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_eprosima__fastdds__dds__builtin__TopicBuiltinTopicData(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_eprosima__fastdds__dds__builtin__TopicBuiltinTopicData() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_eprosima__fastdds__dds__builtin__TopicBuiltinTopicData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the same handle as getCPtr; with no ownership flag here, nothing is cleared or
  /// disposed, and a null wrapper yields a zero handle.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_eprosima__fastdds__dds__builtin__TopicBuiltinTopicData obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

}

}
