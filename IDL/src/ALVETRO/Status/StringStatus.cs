/*
 * Wraps a native status message that carries a text. The public constructor allocates and owns the
 * native message. message(string) writes the text into it and message() reads it back; both call
 * the native side with the current handle, which is zero after Dispose.
 */
namespace IDL.ALVETRO.Status {

public class StringStatus : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal StringStatus(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(StringStatus obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the handle and leaves this wrapper disposed without deleting the message; a non-owning
  /// wrapper throws instead.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(StringStatus obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
    }
  }

  ~StringStatus() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Deletes the native message only when owned, then zeroes the handle either way.
  /// </summary>
  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_Status_StringStatus(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public StringStatus() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_Status_StringStatus__SWIG_0(), true) {
  }


  /// <summary>
  /// Setter overload: it has the same name as the getter and is told apart by the argument.
  /// </summary>
  public void message(string _message) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatus_message__SWIG_0(swigCPtr, _message);
  }

  /// <summary>
  /// Reads the text from the native message on every call.
  /// </summary>
  public string message() {
    string ret = csharp_fastdds_idlPINVOKE.ALVETRO_Status_StringStatus_message__SWIG_1(swigCPtr);
    return ret;
  }

}

}
