/*
 * Wraps a native time value made of whole seconds and an unsigned nanosecond part. Every field
 * access, comparison and arithmetic operation is forwarded to native calls through the handle held
 * in swigCPtr. Each instance records whether it owns its native object. Dispose, the finalizer and
 * swigRelease all go through Dispose(bool), which deletes the native object only when it is owned
 * and then zeroes the handle. The C# operators delegate to private helpers that call native code
 * and then rethrow any exception the native layer left pending, so ordering and arithmetic follow
 * the native rules.
 */
namespace FastDDS {

using System;
using System.Runtime.InteropServices;

public class Time_t : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, disposing this wrapper deletes the native object; swigRelease and Dispose(bool)
  /// clear it first, so the delete runs at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal Time_t(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(Time_t obj) {
    // A null wrapper maps to a zero handle, so native calls taking an optional argument receive a
    // null pointer instead of failing here.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands native ownership to the caller: the owning flag is cleared before Dispose, so the native
  /// object survives while this wrapper's handle is still zeroed. Throws when the wrapper does not
  /// own its memory.
  /// </summary>
  internal static HandleRef swigRelease(Time_t obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  ~Time_t() {
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // Locking the instance keeps an explicit Dispose and a finalizer from both deleting; the
    // zero-handle check makes repeated calls do nothing.
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          fastddsPINVOKE.delete_Time_t(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  public override bool Equals(System.Object obj) {
    return (obj is Time_t p) && Equals(p);
  }
  public override int GetHashCode() {
    // Hashes the current seconds and nanosec, each read through a native call, so the hash changes
    // if either field is set later.
    return HashCode.Combine(seconds, nanosec);
  }
  public static bool operator==(Time_t p1, Time_t p2) {
    // Identity, including both being null, returns true before any native call; exactly one null
    // gives false.
    if (ReferenceEquals(p1, p2)) return true;
    if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null)) return false;
    return p1.Equals(p2);
  }
  public static bool operator!=(Time_t p1, Time_t p2) {
    return !(p1 == p2);
  }
  public static Time_t operator+(Time_t p1, Time_t p2) {
    return p1.Addition(p2);
  }

  public static Time_t operator-(Time_t p1, Time_t p2) {
    return p1.Subtract(p2);
  }

  public static bool operator<(Time_t p1, Time_t p2) {
    return p1.LessThan(p2);
  }

  public static bool operator<=(Time_t p1, Time_t p2) {
    return p1.LessThanEq(p2);
  }

  public static bool operator>(Time_t p1, Time_t p2) {
    return p1.GreaterThan(p2);
  }

  public static bool operator>=(Time_t p1, Time_t p2) {
    return p1.GreaterThanEq(p2);
  }


  public int seconds {
    set {
      fastddsPINVOKE.Time_t_seconds_set(swigCPtr, value);
    } 
    get {
      int ret = fastddsPINVOKE.Time_t_seconds_get(swigCPtr);
      return ret;
    } 
  }

  public uint nanosec {
    set {
      fastddsPINVOKE.Time_t_nanosec_set(swigCPtr, value);
    } 
    get {
      uint ret = fastddsPINVOKE.Time_t_nanosec_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// Both are read once from native code when the type is initialized; is_infinite asks native code
  /// directly rather than comparing against these fields.
  /// </summary>
  public static readonly int INFINITE_SECONDS = fastddsPINVOKE.Time_t_INFINITE_SECONDS_get();
  public static readonly uint INFINITE_NANOSECONDS = fastddsPINVOKE.Time_t_INFINITE_NANOSECONDS_get();

  public Time_t() : this(fastddsPINVOKE.new_Time_t__SWIG_0(), true) {
  }

  public Time_t(int sec, uint nsec) : this(fastddsPINVOKE.new_Time_t__SWIG_1(sec, nsec), true) {
  }

  public Time_t(SWIGTYPE_p_long_double sec) : this(fastddsPINVOKE.new_Time_t__SWIG_2(SWIGTYPE_p_long_double.getCPtr(sec)), true) {
    // Native code records an exception instead of throwing across the boundary; this check
    // rethrows it in managed code once construction returns.
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public void fraction(uint frac) {
    fastddsPINVOKE.Time_t_fraction__SWIG_0(swigCPtr, frac);
  }

  public uint fraction() {
    uint ret = fastddsPINVOKE.Time_t_fraction__SWIG_1(swigCPtr);
    return ret;
  }

  public long to_ns() {
    long ret = fastddsPINVOKE.Time_t_to_ns(swigCPtr);
    return ret;
  }

  public bool is_infinite() {
    bool ret = fastddsPINVOKE.Time_t_is_infinite(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Writes the current time into the caller's existing instance rather than returning a new one; a
  /// null argument reaches native code as a zero handle.
  /// </summary>
  public static void now(Time_t ret) {
    fastddsPINVOKE.Time_t_now(Time_t.getCPtr(ret));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool Equals(Time_t other) {
    bool ret = fastddsPINVOKE.Time_t_Equals(swigCPtr, Time_t.getCPtr(other));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private Time_t Addition(Time_t other) {
    // The result is a new wrapper that owns its native object, so every use of operator+ or
    // operator- allocates one that the caller must dispose.
    Time_t ret = new Time_t(fastddsPINVOKE.Time_t_Addition(swigCPtr, Time_t.getCPtr(other)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private Time_t Subtract(Time_t other) {
    Time_t ret = new Time_t(fastddsPINVOKE.Time_t_Subtract(swigCPtr, Time_t.getCPtr(other)), true);
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private bool LessThan(Time_t other) {
    bool ret = fastddsPINVOKE.Time_t_LessThan(swigCPtr, Time_t.getCPtr(other));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private bool LessThanEq(Time_t other) {
    bool ret = fastddsPINVOKE.Time_t_LessThanEq(swigCPtr, Time_t.getCPtr(other));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private bool GreaterThan(Time_t other) {
    bool ret = fastddsPINVOKE.Time_t_GreaterThan(swigCPtr, Time_t.getCPtr(other));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  private bool GreaterThanEq(Time_t other) {
    bool ret = fastddsPINVOKE.Time_t_GreaterThanEq(swigCPtr, Time_t.getCPtr(other));
    if (fastddsPINVOKE.SWIGPendingException.Pending) throw fastddsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
