/*
 * Wraps a native LiveData message that is reached through a pointer held in a HandleRef, with a
 * flag recording whether this object must delete that memory. The public constructor creates a new
 * native message and owns it, while the internal constructor adopts an existing pointer with the
 * ownership it is given. Setters pass values to the native message through P/Invoke, and getters
 * return wrappers that do not own their memory. Dispose and the finalizer delete owned memory once
 * and then zero the pointer.
 */
namespace IDL.ALVETRO.VSLAM {

public class LiveData : global::System.IDisposable, global::FastDDS.IRTPSData {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal LiveData(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(LiveData obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer rather than
    // failing here.
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Passes ownership to the caller by clearing the flag before Dispose, so Dispose only zeroes
  /// this handle without deleting the memory.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef swigRelease(LiveData obj) {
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

  ~LiveData() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock keeps the finalizer and an explicit Dispose apart, and zeroing the handle makes any
    // later call a no-op.
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_LiveData(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public global::System.IntPtr GetHandle() {
    return swigCPtr.Handle;
  }

  public LiveData() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveData__SWIG_0(), true) {
  }

  public void name(string _name) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveData_name__SWIG_0(swigCPtr, _name);
  }

  public IDL.fixed_string_255 name() {
    // A non-owning view into this message: usable while the message lives.
    return new IDL.fixed_string_255(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveData_name__SWIG_1(swigCPtr), false);
  }

  public void category(string _category) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveData_category__SWIG_0(swigCPtr, _category);
  }

  public IDL.fixed_string_255 category() {
    // A non-owning view into this message: usable while the message lives.
    return new IDL.fixed_string_255(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveData_category__SWIG_1(swigCPtr), false);
  }

  public void data(LiveDataUnion _data) {
    // A null union is sent as a zero pointer, and the argument keeps its own ownership flag.
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveData_data__SWIG_0(swigCPtr, LiveDataUnion.getCPtr(_data));
  }

  public LiveDataUnion data() {
    // A non-owning view into this message: usable while the message lives.
    return new LiveDataUnion(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveData_data__SWIG_1(swigCPtr), false);
  }

}

}
