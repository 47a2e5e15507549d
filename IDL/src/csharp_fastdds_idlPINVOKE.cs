/*
 * Declares the native entry points that the wrapper classes call, and carries native errors and
 * strings back into managed code. During static initialization, two helper fields create instances
 * whose static constructors hand the native library a set of managed callbacks. When native code
 * fails, it calls one of these callbacks. The callback builds a .NET exception and parks it in
 * SWIGPendingException for the current thread, and the wrapper method checks Pending after its
 * call and throws what Retrieve returns. The remaining declarations map each native create,
 * delete, copy, get and set function one to one.
 */
using System;
using System.Runtime.InteropServices;

partial class csharp_fastdds_idlPINVOKE {

  /// <summary>
  /// Owns the exception callbacks. An instance exists only so that creating it triggers the static
  /// constructor that registers them.
  /// </summary>
  protected class SWIGExceptionHelper {

    public delegate void SWIGExceptionDelegate(string message);
    public delegate void SWIGExceptionArgumentDelegate(string message, string paramName);

    /// <summary>
    /// The delegates are kept in static fields so they stay reachable for the garbage collector
    /// while native code holds function pointers to them.
    /// </summary>
    static SWIGExceptionDelegate applicationDelegate = new SWIGExceptionDelegate(SetPendingApplicationException);
    static SWIGExceptionDelegate arithmeticDelegate = new SWIGExceptionDelegate(SetPendingArithmeticException);
    static SWIGExceptionDelegate divideByZeroDelegate = new SWIGExceptionDelegate(SetPendingDivideByZeroException);
    static SWIGExceptionDelegate indexOutOfRangeDelegate = new SWIGExceptionDelegate(SetPendingIndexOutOfRangeException);
    static SWIGExceptionDelegate invalidCastDelegate = new SWIGExceptionDelegate(SetPendingInvalidCastException);
    static SWIGExceptionDelegate invalidOperationDelegate = new SWIGExceptionDelegate(SetPendingInvalidOperationException);
    static SWIGExceptionDelegate ioDelegate = new SWIGExceptionDelegate(SetPendingIOException);
    static SWIGExceptionDelegate nullReferenceDelegate = new SWIGExceptionDelegate(SetPendingNullReferenceException);
    static SWIGExceptionDelegate outOfMemoryDelegate = new SWIGExceptionDelegate(SetPendingOutOfMemoryException);
    static SWIGExceptionDelegate overflowDelegate = new SWIGExceptionDelegate(SetPendingOverflowException);
    static SWIGExceptionDelegate syntaxErrorDelegate = new SWIGExceptionDelegate(SetPendingSyntaxErrorException);
    static SWIGExceptionDelegate systemExceptionDelegate = new SWIGExceptionDelegate(SetPendingSystemException);

    /// <summary>
    /// These variants also carry the name of the parameter at fault.
    /// </summary>
    static SWIGExceptionArgumentDelegate argumentDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentException);
    static SWIGExceptionArgumentDelegate argumentNullDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentNullException);
    static SWIGExceptionArgumentDelegate argumentOutOfRangeDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentOutOfRangeException);

    /// <summary>
    /// The parameter order must match what the native registration expects, because the static
    /// constructor passes the delegates by position.
    /// </summary>
    [DllImport("csharp_fastdds_idl", EntryPoint="SWIGRegisterExceptionCallbacks_csharp_fastdds_idl")]
    public static extern void SWIGRegisterExceptionCallbacks_csharp_fastdds_idl(
      SWIGExceptionDelegate applicationDelegate,
      SWIGExceptionDelegate arithmeticDelegate,
      SWIGExceptionDelegate divideByZeroDelegate, 
      SWIGExceptionDelegate indexOutOfRangeDelegate, 
      SWIGExceptionDelegate invalidCastDelegate,
      SWIGExceptionDelegate invalidOperationDelegate,
      SWIGExceptionDelegate ioDelegate,
      SWIGExceptionDelegate nullReferenceDelegate,
      SWIGExceptionDelegate outOfMemoryDelegate, 
      SWIGExceptionDelegate overflowDelegate, 
      SWIGExceptionDelegate syntaxErrorDelegate,
      SWIGExceptionDelegate systemExceptionDelegate);

    /// <summary>
    /// The managed name differs from the native one; EntryPoint selects the native function.
    /// </summary>
    [DllImport("csharp_fastdds_idl", EntryPoint="SWIGRegisterExceptionArgumentCallbacks_csharp_fastdds_idl")]
    public static extern void SWIGRegisterExceptionCallbacksArgument_csharp_fastdds_idl(
      SWIGExceptionArgumentDelegate argumentDelegate,
      SWIGExceptionArgumentDelegate argumentNullDelegate,
      SWIGExceptionArgumentDelegate argumentOutOfRangeDelegate);

    /// <summary>
    /// Each setter first retrieves any exception already pending on this thread and nests it as the
    /// inner exception. Two native failures in one call therefore become one chained exception
    /// instead of tripping the check in Set.
    /// </summary>
    static void SetPendingApplicationException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.ApplicationException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingArithmeticException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.ArithmeticException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingDivideByZeroException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.DivideByZeroException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingIndexOutOfRangeException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.IndexOutOfRangeException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingInvalidCastException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.InvalidCastException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingInvalidOperationException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.InvalidOperationException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingIOException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.IO.IOException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingNullReferenceException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.NullReferenceException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingOutOfMemoryException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.OutOfMemoryException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingOverflowException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.OverflowException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    /// <summary>
    /// Native syntax errors surface as FormatException.
    /// </summary>
    static void SetPendingSyntaxErrorException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.FormatException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingSystemException(string message) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.SystemException(message, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingArgumentException(string message, string paramName) {
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.ArgumentException(message, paramName, csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve()));
    }
    /// <summary>
    /// ArgumentNullException has no constructor that takes both a parameter name and an inner
    /// exception, so an earlier pending exception survives only as text. For example, message "bad"
    /// with a pending "oops" becomes "bad Inner Exception: oops".
    /// </summary>
    static void SetPendingArgumentNullException(string message, string paramName) {
      System.Exception e = csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      if (e != null) message = message + " Inner Exception: " + e.Message;
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.ArgumentNullException(paramName, message));
    }
    /// <summary>
    /// Folds an earlier exception into the message in the same way as the null-argument case.
    /// </summary>
    static void SetPendingArgumentOutOfRangeException(string message, string paramName) {
      System.Exception e = csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
      if (e != null) message = message + " Inner Exception: " + e.Message;
      csharp_fastdds_idlPINVOKE.SWIGPendingException.Set(new System.ArgumentOutOfRangeException(paramName, message));
    }

    /// <summary>
    /// Registers the twelve single-message callbacks first, then the three argument callbacks, with
    /// the native library.
    /// </summary>
    static SWIGExceptionHelper() {
      SWIGRegisterExceptionCallbacks_csharp_fastdds_idl(
        applicationDelegate,
        arithmeticDelegate, 
        divideByZeroDelegate, 
        indexOutOfRangeDelegate,
        invalidCastDelegate,
        invalidOperationDelegate,
        ioDelegate,
        nullReferenceDelegate,
        outOfMemoryDelegate, 
        overflowDelegate, 
        syntaxErrorDelegate, 
        systemExceptionDelegate);

      SWIGRegisterExceptionCallbacksArgument_csharp_fastdds_idl(
        argumentDelegate, 
        argumentNullDelegate, 
        argumentOutOfRangeDelegate);
    }
  }

  /// <summary>
  /// Creating this instance forces SWIGExceptionHelper's static constructor to run as part of this
  /// class's static initialization.
  /// </summary>
  static protected SWIGExceptionHelper swigExceptionHelper = new SWIGExceptionHelper();

  /// <summary>
  /// Holds at most one exception per thread, between the native callback that raises it and the
  /// wrapper method that throws it.
  /// </summary>
  public class SWIGPendingException {
    /// <summary>
    /// ThreadStatic gives each thread its own slot. The null initializer runs only once, but other
    /// threads start at null anyway.
    /// </summary>
    [ThreadStatic]
    static private System.Exception pendingException = null;
    /// <summary>
    /// Shared by all threads, this count lets Pending and Retrieve skip the thread-local read when
    /// no thread has anything pending.
    /// </summary>
    static private int numExceptionsPending = 0;
    /// <summary>
    /// True only when some thread has an exception pending and this thread's slot is filled.
    /// </summary>
    public static bool Pending {
      get {
        bool pending = false;
        if (numExceptionsPending > 0)
          if (pendingException != null)
            pending = true;
        return pending;
      } 
    }

    public static void Set(System.Exception e) {
      // Two Sets without a Retrieve between them would lose an exception, so this throws at once,
      // with the new exception as inner and the old one in the text.
      if (pendingException != null)
        throw new System.ApplicationException("FATAL: An earlier pending exception from unmanaged code was missed and thus not thrown (" + pendingException.ToString() + ")", e);
      pendingException = e;
      // The count changes under a lock because all threads share it; the thread-local slot needs
      // no lock.
      lock(typeof(csharp_fastdds_idlPINVOKE)) {
        numExceptionsPending++;
      }
    }

    /// <summary>
    /// Returns and clears this thread's exception and decrements the shared count. It returns null
    /// when nothing is pending, which is how the setters above get a null inner exception.
    /// </summary>
    public static System.Exception Retrieve() {
      System.Exception e = null;
      if (numExceptionsPending > 0) {
        if (pendingException != null) {
          e = pendingException;
          pendingException = null;
          lock(typeof(csharp_fastdds_idlPINVOKE)) {
            numExceptionsPending--;
          }
        }
      }
      return e;
    }
  }


  /// <summary>
  /// Lets native code build managed strings through a registered callback.
  /// </summary>
  protected class SWIGStringHelper {

    public delegate string SWIGStringDelegate(string message);
    static SWIGStringDelegate stringDelegate = new SWIGStringDelegate(CreateString);

    [DllImport("csharp_fastdds_idl", EntryPoint="SWIGRegisterStringCallback_csharp_fastdds_idl")]
    public static extern void SWIGRegisterStringCallback_csharp_fastdds_idl(SWIGStringDelegate stringDelegate);

    /// <summary>
    /// The marshaler has already turned the native text into a managed string, so the callback only
    /// returns it.
    /// </summary>
    static string CreateString(string cString) {
      return cString;
    }

    static SWIGStringHelper() {
      SWIGRegisterStringCallback_csharp_fastdds_idl(stringDelegate);
    }
  }

  /// <summary>
  /// As with the exception helper, creating this instance runs the static constructor that
  /// registers the string callback.
  /// </summary>
  static protected SWIGStringHelper swigStringHelper = new SWIGStringHelper();

  [DllImport("csharp_fastdds_idl", EntryPoint="SWIGReleaseHandle_csharp_fastdds_idl")]
  public static extern void SWIGReleaseHandle_csharp_fastdds_idl(global::System.Runtime.InteropServices.HandleRef jarg1);
  /// <summary>
  /// Frees the native object behind jarg1. The wrapper calls it only while it owns the object, and
  /// then zeroes its handle. HandleRef keeps the wrapper alive until the call returns.
  /// </summary>
  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_NorviNex_ETest_ETestString")]
  public static extern void delete_NorviNex_ETest_ETestString(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Returns a new native object with no managed owner yet; the managed constructor that calls it
  /// sets the owner flag to true.
  /// </summary>
  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_ETest_ETestString__SWIG_0")]
  public static extern global::System.IntPtr new_NorviNex_ETest_ETestString__SWIG_0();

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_ETest_ETestString__SWIG_1")]
  public static extern global::System.IntPtr new_NorviNex_ETest_ETestString__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// The managed string is marshaled into native text for the call.
  /// </summary>
  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestString_message__SWIG_0")]
  public static extern void NorviNex_ETest_ETestString_message__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  /// <summary>
  /// The marshaler converts the returned native text into a managed string.
  /// </summary>
  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestString_message__SWIG_1")]
  public static extern string NorviNex_ETest_ETestString_message__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);
  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_NorviNex_EPose_ESixDPose")]
  public static extern void delete_NorviNex_EPose_ESixDPose(global::System.Runtime.InteropServices.HandleRef jarg1);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_EPose_ESixDPose__SWIG_0")]
  public static extern global::System.IntPtr new_NorviNex_EPose_ESixDPose__SWIG_0();

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_EPose_ESixDPose__SWIG_1")]
  public static extern global::System.IntPtr new_NorviNex_EPose_ESixDPose__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Pose accessors come in pairs: the entry ending in _SWIG_0 sets a double and the one ending in
  /// _SWIG_1 reads it, each on the object that jarg1 points to.
  /// </summary>
  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_x__SWIG_0")]
  public static extern void NorviNex_EPose_ESixDPose_x__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_x__SWIG_1")]
  public static extern double NorviNex_EPose_ESixDPose_x__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_y__SWIG_0")]
  public static extern void NorviNex_EPose_ESixDPose_y__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_y__SWIG_1")]
  public static extern double NorviNex_EPose_ESixDPose_y__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_z__SWIG_0")]
  public static extern void NorviNex_EPose_ESixDPose_z__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_z__SWIG_1")]
  public static extern double NorviNex_EPose_ESixDPose_z__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_roll__SWIG_0")]
  public static extern void NorviNex_EPose_ESixDPose_roll__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_roll__SWIG_1")]
  public static extern double NorviNex_EPose_ESixDPose_roll__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_pitch__SWIG_0")]
  public static extern void NorviNex_EPose_ESixDPose_pitch__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_pitch__SWIG_1")]
  public static extern double NorviNex_EPose_ESixDPose_pitch__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_yaw__SWIG_0")]
  public static extern void NorviNex_EPose_ESixDPose_yaw__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPose_yaw__SWIG_1")]
  public static extern double NorviNex_EPose_ESixDPose_yaw__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);
}
