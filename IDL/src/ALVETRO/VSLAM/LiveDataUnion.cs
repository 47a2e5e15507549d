/*
 * Wraps a native union with a text member, a number member and an accessor for its current
 * selection. The setters write into the native union; the text getter returns a non-owning
 * wrapper, while number() returns the value itself. Disposal deletes only when owned and then
 * zeroes the handle.
 */
namespace IDL.ALVETRO.VSLAM {

/// <summary>
/// The value of a LiveData sample: a text (discriminator 1) or a number (discriminator 2);
/// setting one selects it.
/// </summary>
public class LiveDataUnion : global::System.IDisposable {
  private global::System.Runtime.InteropServices.HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal LiveDataUnion(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle, so native calls receive a null pointer.
  /// </summary>
  internal static global::System.Runtime.InteropServices.HandleRef getCPtr(LiveDataUnion obj) {
    return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }

  ~LiveDataUnion() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    global::System.GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    lock(this) {
      if (swigCPtr.Handle != global::System.IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          csharp_fastdds_idlPINVOKE.delete_ALVETRO_VSLAM_LiveDataUnion(swigCPtr);
        }
        swigCPtr = new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
      }
    }
  }

  public LiveDataUnion() : this(csharp_fastdds_idlPINVOKE.new_ALVETRO_VSLAM_LiveDataUnion__SWIG_0(), true) {
  }

  /// <summary>
  /// Reads the selection value straight from the native union each time.
  /// </summary>
  public int _d() {
    int ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveDataUnion__d__SWIG_1(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Passes the argument's handle, so a null text reaches the native side as a zero pointer.
  /// </summary>
  public void text(IDL.fixed_string_255 _text) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveDataUnion_text__SWIG_0(swigCPtr, IDL.fixed_string_255.getCPtr(_text));
  }

  public IDL.fixed_string_255 text() {
    // A non-owning view into this value: usable while the value lives.
    return new IDL.fixed_string_255(csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveDataUnion_text__SWIG_1(swigCPtr), false);
  }

  /// <summary>
  /// Writes the number into the native union; nothing is cached in this wrapper.
  /// </summary>
  public void number(double _number) {
    csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveDataUnion_number__SWIG_0(swigCPtr, _number);
  }

  public double number() {
    double ret = csharp_fastdds_idlPINVOKE.ALVETRO_VSLAM_LiveDataUnion_number__SWIG_1(swigCPtr);
    return ret;
  }

}

}
