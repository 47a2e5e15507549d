namespace FastDDS {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Holds every native entry point of the fastdds wrapper library, plus the plumbing that turns
/// native errors into managed exceptions thrown on the calling thread.
/// </summary>
class fastddsPINVOKE {

  /// <summary>
  /// Registers one callback per managed exception type with the native library; native code reports
  /// an error by calling the one that matches its kind.
  /// </summary>
  protected class SWIGExceptionHelper {

    public delegate void SWIGExceptionDelegate(string message);
    public delegate void SWIGExceptionArgumentDelegate(string message, string paramName);

    /// <summary>
    /// The delegates sit in static fields so they stay reachable for the life of the process.
    /// Native code keeps only function pointers, and a collected delegate would leave those
    /// pointers dangling.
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

    static SWIGExceptionArgumentDelegate argumentDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentException);
    static SWIGExceptionArgumentDelegate argumentNullDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentNullException);
    static SWIGExceptionArgumentDelegate argumentOutOfRangeDelegate = new SWIGExceptionArgumentDelegate(SetPendingArgumentOutOfRangeException);

    [DllImport("fastdds", EntryPoint="SWIGRegisterExceptionCallbacks_fastdds")]
    public static extern void SWIGRegisterExceptionCallbacks_fastdds(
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

    [DllImport("fastdds", EntryPoint="SWIGRegisterExceptionArgumentCallbacks_fastdds")]
    public static extern void SWIGRegisterExceptionCallbacksArgument_fastdds(
      SWIGExceptionArgumentDelegate argumentDelegate,
      SWIGExceptionArgumentDelegate argumentNullDelegate,
      SWIGExceptionArgumentDelegate argumentOutOfRangeDelegate);

    /// <summary>
    /// Any exception already pending on this thread becomes the inner exception. A second native
    /// error before the first is thrown therefore chains onto it rather than tripping the check in
    /// Set.
    /// </summary>
    static void SetPendingApplicationException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.ApplicationException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingArithmeticException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.ArithmeticException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingDivideByZeroException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.DivideByZeroException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingIndexOutOfRangeException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.IndexOutOfRangeException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingInvalidCastException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.InvalidCastException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingInvalidOperationException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.InvalidOperationException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingIOException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.IO.IOException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingNullReferenceException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.NullReferenceException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingOutOfMemoryException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.OutOfMemoryException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingOverflowException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.OverflowException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    /// <summary>
    /// A syntax error is reported as FormatException, since the framework has no syntax error type.
    /// </summary>
    static void SetPendingSyntaxErrorException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.FormatException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingSystemException(string message) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.SystemException(message, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    static void SetPendingArgumentException(string message, string paramName) {
      fastddsPINVOKE.SWIGPendingException.Set(new System.ArgumentException(message, paramName, fastddsPINVOKE.SWIGPendingException.Retrieve()));
    }
    /// <summary>
    /// This exception type has no constructor taking both a parameter name and an inner exception.
    /// An earlier pending exception survives only as text appended to the message.
    /// </summary>
    static void SetPendingArgumentNullException(string message, string paramName) {
      System.Exception e = fastddsPINVOKE.SWIGPendingException.Retrieve();
      if (e != null) message = message + " Inner Exception: " + e.Message;
      fastddsPINVOKE.SWIGPendingException.Set(new System.ArgumentNullException(paramName, message));
    }
    static void SetPendingArgumentOutOfRangeException(string message, string paramName) {
      System.Exception e = fastddsPINVOKE.SWIGPendingException.Retrieve();
      if (e != null) message = message + " Inner Exception: " + e.Message;
      fastddsPINVOKE.SWIGPendingException.Set(new System.ArgumentOutOfRangeException(paramName, message));
    }

    /// <summary>
    /// Runs once, the first time the helper type is touched; both registrations must finish before
    /// any native call can report an error.
    /// </summary>
    static SWIGExceptionHelper() {
      SWIGRegisterExceptionCallbacks_fastdds(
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

      // Argument errors carry a parameter name, so they go through a separate registration with a
      // two-string callback.
      SWIGRegisterExceptionCallbacksArgument_fastdds(
        argumentDelegate, 
        argumentNullDelegate, 
        argumentOutOfRangeDelegate);
    }
  }

  /// <summary>
  /// Constructing an instance here ties the callback registration to this class's static
  /// initialization.
  /// </summary>
  static protected SWIGExceptionHelper swigExceptionHelper = new SWIGExceptionHelper();

  /// <summary>
  /// A slot for an exception raised inside native code, thrown by the wrapper once the native call
  /// has returned.
  /// </summary>
  public class SWIGPendingException {
    /// <summary>
    /// Each thread has its own slot, so an error queued by one thread's native call is only thrown
    /// on that thread.
    /// </summary>
    [ThreadStatic]
    static private System.Exception pendingException = null;
    /// <summary>
    /// Shared across threads and changed only under the lock; it lets Pending skip the
    /// thread-static read when no thread has anything queued.
    /// </summary>
    static private int numExceptionsPending = 0;
    public static bool Pending {
      get {
        bool pending = false;
        if (numExceptionsPending > 0)
          if (pendingException != null)
            pending = true;
        return pending;
      } 
    }

    /// <summary>
    /// Only one exception may wait per thread. If the previous one was never retrieved, this throws
    /// at once, with the old one in the message and the new one as inner.
    /// </summary>
    public static void Set(System.Exception e) {
      if (pendingException != null)
        throw new System.ApplicationException("FATAL: An earlier pending exception from unmanaged code was missed and thus not thrown (" + pendingException.ToString() + ")", e);
      pendingException = e;
      lock(typeof(fastddsPINVOKE)) {
        numExceptionsPending++;
      }
    }

    /// <summary>
    /// Returns null when nothing is queued for this thread. Otherwise it clears the slot and lowers
    /// the count, so the next native call starts clean.
    /// </summary>
    public static System.Exception Retrieve() {
      System.Exception e = null;
      if (numExceptionsPending > 0) {
        if (pendingException != null) {
          e = pendingException;
          pendingException = null;
          lock(typeof(fastddsPINVOKE)) {
            numExceptionsPending--;
          }
        }
      }
      return e;
    }
  }


  protected class SWIGStringHelper {

    /// <summary>
    /// Native code calls this to build the managed strings it returns. The marshaller has already
    /// copied the native text, so CreateString only hands it back.
    /// </summary>
    public delegate string SWIGStringDelegate(string message);
    static SWIGStringDelegate stringDelegate = new SWIGStringDelegate(CreateString);

    [DllImport("fastdds", EntryPoint="SWIGRegisterStringCallback_fastdds")]
    public static extern void SWIGRegisterStringCallback_fastdds(SWIGStringDelegate stringDelegate);

    static string CreateString(string cString) {
      return cString;
    }

    static SWIGStringHelper() {
      SWIGRegisterStringCallback_fastdds(stringDelegate);
    }
  }

  static protected SWIGStringHelper swigStringHelper = new SWIGStringHelper();

  [DllImport("fastdds", EntryPoint="SWIGReleaseHandle_fastdds")]
  public static extern void SWIGReleaseHandle_fastdds(global::System.Runtime.InteropServices.HandleRef jarg1);
  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ANNOTATION_OCTETSEC_VALUE_MAX_LEN_get")]
  public static extern uint ANNOTATION_OCTETSEC_VALUE_MAX_LEN_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ANNOTATION_STR_VALUE_MAX_LEN_get")]
  public static extern uint ANNOTATION_STR_VALUE_MAX_LEN_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ANY_INSTANCE_STATE_get")]
  public static extern ushort ANY_INSTANCE_STATE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ANY_SAMPLE_STATE_get")]
  public static extern ushort ANY_SAMPLE_STATE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ANY_VIEW_STATE_get")]
  public static extern ushort ANY_VIEW_STATE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BIT0_get")]
  public static extern uint BIT0_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BIT1_get")]
  public static extern uint BIT1_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BIT2_get")]
  public static extern uint BIT2_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BIT3_get")]
  public static extern uint BIT3_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BIT4_get")]
  public static extern uint BIT4_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BIT5_get")]
  public static extern uint BIT5_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BIT6_get")]
  public static extern uint BIT6_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BIT7_get")]
  public static extern uint BIT7_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BUILTIN_DATA_MAX_SIZE_get")]
  public static extern int BUILTIN_DATA_MAX_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BaseStatus_total_count_change_get")]
  public static extern int BaseStatus_total_count_change_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BaseStatus_total_count_change_set")]
  public static extern void BaseStatus_total_count_change_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BaseStatus_total_count_get")]
  public static extern int BaseStatus_total_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_BaseStatus_total_count_set")]
  public static extern void BaseStatus_total_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_CDR_BE_get")]
  public static extern int CDR_BE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_CDR_LE_get")]
  public static extern int CDR_LE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ConditionSeq_getitem")]
  public static extern global::System.IntPtr ConditionSeq_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ConditionSeq_size")]
  public static extern int ConditionSeq_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Condition_to_status_condition")]
  public static extern global::System.IntPtr Condition_to_status_condition(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ContentFilteredTopic_SWIGUpcast")]
  public static extern global::System.IntPtr ContentFilteredTopic_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DATAREADER_QOS_DEFAULT_get")]
  public static extern global::System.IntPtr DATAREADER_QOS_DEFAULT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DATAREADER_QOS_USE_TOPIC_QOS_get")]
  public static extern global::System.IntPtr DATAREADER_QOS_USE_TOPIC_QOS_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DATAWRITER_QOS_DEFAULT_get")]
  public static extern global::System.IntPtr DATAWRITER_QOS_DEFAULT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DATAWRITER_QOS_USE_TOPIC_QOS_get")]
  public static extern global::System.IntPtr DATAWRITER_QOS_USE_TOPIC_QOS_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DEFAULT_DATA_REPRESENTATION_get")]
  public static extern int DEFAULT_DATA_REPRESENTATION_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DEFAULT_ENCAPSULATION_get")]
  public static extern int DEFAULT_ENCAPSULATION_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DEFAULT_ENDIAN_get")]
  public static extern int DEFAULT_ENDIAN_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DEFAULT_ROS2_SERVER_PORT_get")]
  public static extern ushort DEFAULT_ROS2_SERVER_PORT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DEFAULT_TCP_SERVER_PORT_get")]
  public static extern ushort DEFAULT_TCP_SERVER_PORT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DOMAIN_ID_UNKNOWN_get")]
  public static extern uint DOMAIN_ID_UNKNOWN_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_director_connect")]
  public static extern void DataReaderListener_director_connect(global::System.Runtime.InteropServices.HandleRef jarg1, DataReaderListener.SwigDelegateDataReaderListener_0 jarg2, DataReaderListener.SwigDelegateDataReaderListener_1 jarg3, DataReaderListener.SwigDelegateDataReaderListener_2 jarg4, DataReaderListener.SwigDelegateDataReaderListener_3 jarg5, DataReaderListener.SwigDelegateDataReaderListener_4 jarg6, DataReaderListener.SwigDelegateDataReaderListener_5 jarg7, DataReaderListener.SwigDelegateDataReaderListener_6 jarg8);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_data_available")]
  public static extern void DataReaderListener_on_data_available(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_data_availableSwigExplicitDataReaderListener")]
  public static extern void DataReaderListener_on_data_availableSwigExplicitDataReaderListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_liveliness_changed")]
  public static extern void DataReaderListener_on_liveliness_changed(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_liveliness_changedSwigExplicitDataReaderListener")]
  public static extern void DataReaderListener_on_liveliness_changedSwigExplicitDataReaderListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_requested_deadline_missed")]
  public static extern void DataReaderListener_on_requested_deadline_missed(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_requested_deadline_missedSwigExplicitDataReaderListener")]
  public static extern void DataReaderListener_on_requested_deadline_missedSwigExplicitDataReaderListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_requested_incompatible_qos")]
  public static extern void DataReaderListener_on_requested_incompatible_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_requested_incompatible_qosSwigExplicitDataReaderListener")]
  public static extern void DataReaderListener_on_requested_incompatible_qosSwigExplicitDataReaderListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_sample_lost")]
  public static extern void DataReaderListener_on_sample_lost(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_sample_lostSwigExplicitDataReaderListener")]
  public static extern void DataReaderListener_on_sample_lostSwigExplicitDataReaderListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_sample_rejected")]
  public static extern void DataReaderListener_on_sample_rejected(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_sample_rejectedSwigExplicitDataReaderListener")]
  public static extern void DataReaderListener_on_sample_rejectedSwigExplicitDataReaderListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_subscription_matched")]
  public static extern void DataReaderListener_on_subscription_matched(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderListener_on_subscription_matchedSwigExplicitDataReaderListener")]
  public static extern void DataReaderListener_on_subscription_matchedSwigExplicitDataReaderListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_data_sharing__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_data_sharing__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_data_sharing__SWIG_1")]
  public static extern void DataReaderQos_data_sharing__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_deadline__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_deadline__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_deadline__SWIG_1")]
  public static extern void DataReaderQos_deadline__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_destination_order__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_destination_order__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_destination_order__SWIG_1")]
  public static extern void DataReaderQos_destination_order__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_durability__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_durability__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_durability__SWIG_1")]
  public static extern void DataReaderQos_durability__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_durability_service__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_durability_service__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_durability_service__SWIG_1")]
  public static extern void DataReaderQos_durability_service__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_endpoint__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_endpoint__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_endpoint__SWIG_1")]
  public static extern void DataReaderQos_endpoint__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_expects_inline_qos__SWIG_0")]
  public static extern bool DataReaderQos_expects_inline_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_expects_inline_qos__SWIG_1")]
  public static extern void DataReaderQos_expects_inline_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_get_readerqos")]
  public static extern global::System.IntPtr DataReaderQos_get_readerqos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_history__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_history__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_history__SWIG_1")]
  public static extern void DataReaderQos_history__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_latency_budget__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_latency_budget__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_latency_budget__SWIG_1")]
  public static extern void DataReaderQos_latency_budget__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_lifespan__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_lifespan__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_lifespan__SWIG_1")]
  public static extern void DataReaderQos_lifespan__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_liveliness__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_liveliness__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_liveliness__SWIG_1")]
  public static extern void DataReaderQos_liveliness__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_ownership__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_ownership__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_ownership__SWIG_1")]
  public static extern void DataReaderQos_ownership__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_properties__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_properties__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_properties__SWIG_1")]
  public static extern void DataReaderQos_properties__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_reader_data_lifecycle__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_reader_data_lifecycle__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_reader_data_lifecycle__SWIG_1")]
  public static extern void DataReaderQos_reader_data_lifecycle__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_reader_resource_limits__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_reader_resource_limits__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_reader_resource_limits__SWIG_1")]
  public static extern void DataReaderQos_reader_resource_limits__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_reliability__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_reliability__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_reliability__SWIG_1")]
  public static extern void DataReaderQos_reliability__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_reliable_reader_qos__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_reliable_reader_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_reliable_reader_qos__SWIG_1")]
  public static extern void DataReaderQos_reliable_reader_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_representation__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_representation__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_representation__SWIG_1")]
  public static extern void DataReaderQos_representation__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_resource_limits__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_resource_limits__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_resource_limits__SWIG_1")]
  public static extern void DataReaderQos_resource_limits__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_time_based_filter__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_time_based_filter__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_time_based_filter__SWIG_1")]
  public static extern void DataReaderQos_time_based_filter__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_type_consistency__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_type_consistency__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_type_consistency__SWIG_1")]
  public static extern void DataReaderQos_type_consistency__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_user_data__SWIG_0")]
  public static extern global::System.IntPtr DataReaderQos_user_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReaderQos_user_data__SWIG_1")]
  public static extern void DataReaderQos_user_data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_SWIGUpcast")]
  public static extern global::System.IntPtr DataReader_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_create_querycondition")]
  public static extern global::System.IntPtr DataReader_create_querycondition(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2, ushort jarg3, ushort jarg4, string jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_create_readcondition")]
  public static extern global::System.IntPtr DataReader_create_readcondition(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2, ushort jarg3, ushort jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_delete_contained_entities")]
  public static extern int DataReader_delete_contained_entities(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_delete_readcondition")]
  public static extern int DataReader_delete_readcondition(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_enable")]
  public static extern int DataReader_enable(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_first_untaken_info")]
  public static extern int DataReader_get_first_untaken_info(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_instance_handle")]
  public static extern global::System.IntPtr DataReader_get_instance_handle(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_key_value")]
  public static extern int DataReader_get_key_value(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_listener")]
  public static extern global::System.IntPtr DataReader_get_listener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_listening_locators")]
  public static extern int DataReader_get_listening_locators(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_liveliness_changed_status")]
  public static extern int DataReader_get_liveliness_changed_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_matched_publication_data")]
  public static extern int DataReader_get_matched_publication_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_matched_publications")]
  public static extern int DataReader_get_matched_publications(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_qos__SWIG_0")]
  public static extern global::System.IntPtr DataReader_get_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_qos__SWIG_1")]
  public static extern int DataReader_get_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_requested_deadline_missed_status")]
  public static extern int DataReader_get_requested_deadline_missed_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_requested_incompatible_qos_status")]
  public static extern int DataReader_get_requested_incompatible_qos_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_sample_lost_status")]
  public static extern int DataReader_get_sample_lost_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_sample_rejected_status")]
  public static extern int DataReader_get_sample_rejected_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_subscriber")]
  public static extern global::System.IntPtr DataReader_get_subscriber(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_subscription_builtin_topic_data")]
  public static extern int DataReader_get_subscription_builtin_topic_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_subscription_matched_status")]
  public static extern int DataReader_get_subscription_matched_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_topicdescription")]
  public static extern global::System.IntPtr DataReader_get_topicdescription(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_unread_count__SWIG_0")]
  public static extern ulong DataReader_get_unread_count__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_get_unread_count__SWIG_1")]
  public static extern ulong DataReader_get_unread_count__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_guid")]
  public static extern global::System.IntPtr DataReader_guid(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_is_sample_valid")]
  public static extern bool DataReader_is_sample_valid(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_lookup_instance")]
  public static extern global::System.IntPtr DataReader_lookup_instance(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read__SWIG_0")]
  public static extern int DataReader_read__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, ushort jarg5, ushort jarg6, ushort jarg7);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read__SWIG_1")]
  public static extern int DataReader_read__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, ushort jarg5, ushort jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read__SWIG_2")]
  public static extern int DataReader_read__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, ushort jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read__SWIG_3")]
  public static extern int DataReader_read__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read__SWIG_4")]
  public static extern int DataReader_read__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_instance__SWIG_0")]
  public static extern int DataReader_read_instance__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6, ushort jarg7, ushort jarg8);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_instance__SWIG_1")]
  public static extern int DataReader_read_instance__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6, ushort jarg7);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_instance__SWIG_2")]
  public static extern int DataReader_read_instance__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_instance__SWIG_3")]
  public static extern int DataReader_read_instance__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_instance__SWIG_4")]
  public static extern int DataReader_read_instance__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_instance__SWIG_5")]
  public static extern int DataReader_read_instance__SWIG_5(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_next_instance__SWIG_0")]
  public static extern int DataReader_read_next_instance__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6, ushort jarg7, ushort jarg8);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_next_instance__SWIG_1")]
  public static extern int DataReader_read_next_instance__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6, ushort jarg7);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_next_instance__SWIG_2")]
  public static extern int DataReader_read_next_instance__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_next_instance__SWIG_3")]
  public static extern int DataReader_read_next_instance__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_next_instance__SWIG_4")]
  public static extern int DataReader_read_next_instance__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_next_instance__SWIG_5")]
  public static extern int DataReader_read_next_instance__SWIG_5(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_next_instance_w_condition")]
  public static extern int DataReader_read_next_instance_w_condition(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_next_sample")]
  public static extern int DataReader_read_next_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_read_w_condition")]
  public static extern int DataReader_read_w_condition(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_return_loan")]
  public static extern int DataReader_return_loan(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_set_listener__SWIG_0")]
  public static extern int DataReader_set_listener__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_set_listener__SWIG_1")]
  public static extern int DataReader_set_listener__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_set_qos")]
  public static extern int DataReader_set_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take__SWIG_0")]
  public static extern int DataReader_take__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, ushort jarg5, ushort jarg6, ushort jarg7);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take__SWIG_1")]
  public static extern int DataReader_take__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, ushort jarg5, ushort jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take__SWIG_2")]
  public static extern int DataReader_take__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, ushort jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take__SWIG_3")]
  public static extern int DataReader_take__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take__SWIG_4")]
  public static extern int DataReader_take__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_instance__SWIG_0")]
  public static extern int DataReader_take_instance__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6, ushort jarg7, ushort jarg8);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_instance__SWIG_1")]
  public static extern int DataReader_take_instance__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6, ushort jarg7);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_instance__SWIG_2")]
  public static extern int DataReader_take_instance__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_instance__SWIG_3")]
  public static extern int DataReader_take_instance__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_instance__SWIG_4")]
  public static extern int DataReader_take_instance__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_instance__SWIG_5")]
  public static extern int DataReader_take_instance__SWIG_5(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_next_instance__SWIG_0")]
  public static extern int DataReader_take_next_instance__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6, ushort jarg7, ushort jarg8);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_next_instance__SWIG_1")]
  public static extern int DataReader_take_next_instance__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6, ushort jarg7);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_next_instance__SWIG_2")]
  public static extern int DataReader_take_next_instance__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, ushort jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_next_instance__SWIG_3")]
  public static extern int DataReader_take_next_instance__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_next_instance__SWIG_4")]
  public static extern int DataReader_take_next_instance__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_next_instance__SWIG_5")]
  public static extern int DataReader_take_next_instance__SWIG_5(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_next_instance_w_condition")]
  public static extern int DataReader_take_next_instance_w_condition(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_next_sample")]
  public static extern int DataReader_take_next_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_take_w_condition")]
  public static extern int DataReader_take_w_condition(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_type")]
  public static extern global::System.IntPtr DataReader_type(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_wait_for_historical_data")]
  public static extern int DataReader_wait_for_historical_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataReader_wait_for_unread_message")]
  public static extern bool DataReader_wait_for_unread_message(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataRepresentationIdVector_Add")]
  public static extern void DataRepresentationIdVector_Add(global::System.Runtime.InteropServices.HandleRef jarg1, short jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataRepresentationQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr DataRepresentationQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataRepresentationQosPolicy_m_value_get")]
  public static extern global::System.IntPtr DataRepresentationQosPolicy_m_value_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataRepresentationQosPolicy_m_value_set")]
  public static extern void DataRepresentationQosPolicy_m_value_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr DataSharingQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_add_domain_id__SWIG_0")]
  public static extern void DataSharingQosPolicy_add_domain_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_add_domain_id__SWIG_1")]
  public static extern void DataSharingQosPolicy_add_domain_id__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, ulong jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_automatic__SWIG_0")]
  public static extern void DataSharingQosPolicy_automatic__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_automatic__SWIG_1")]
  public static extern void DataSharingQosPolicy_automatic__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_automatic__SWIG_2")]
  public static extern void DataSharingQosPolicy_automatic__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_automatic__SWIG_3")]
  public static extern void DataSharingQosPolicy_automatic__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_clear")]
  public static extern void DataSharingQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_data_sharing_listener_thread__SWIG_0")]
  public static extern global::System.IntPtr DataSharingQosPolicy_data_sharing_listener_thread__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_data_sharing_listener_thread__SWIG_1")]
  public static extern void DataSharingQosPolicy_data_sharing_listener_thread__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_domain_ids")]
  public static extern global::System.IntPtr DataSharingQosPolicy_domain_ids(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_kind")]
  public static extern int DataSharingQosPolicy_kind(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_max_domains")]
  public static extern uint DataSharingQosPolicy_max_domains(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_off")]
  public static extern void DataSharingQosPolicy_off(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_on__SWIG_0")]
  public static extern void DataSharingQosPolicy_on__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_on__SWIG_1")]
  public static extern void DataSharingQosPolicy_on__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_set_max_domains")]
  public static extern void DataSharingQosPolicy_set_max_domains(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataSharingQosPolicy_shm_directory")]
  public static extern string DataSharingQosPolicy_shm_directory(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_director_connect")]
  public static extern void DataWriterListener_director_connect(global::System.Runtime.InteropServices.HandleRef jarg1, DataWriterListener.SwigDelegateDataWriterListener_0 jarg2, DataWriterListener.SwigDelegateDataWriterListener_1 jarg3, DataWriterListener.SwigDelegateDataWriterListener_2 jarg4, DataWriterListener.SwigDelegateDataWriterListener_3 jarg5, DataWriterListener.SwigDelegateDataWriterListener_4 jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_liveliness_lost")]
  public static extern void DataWriterListener_on_liveliness_lost(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_liveliness_lostSwigExplicitDataWriterListener")]
  public static extern void DataWriterListener_on_liveliness_lostSwigExplicitDataWriterListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_offered_deadline_missed")]
  public static extern void DataWriterListener_on_offered_deadline_missed(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_offered_deadline_missedSwigExplicitDataWriterListener")]
  public static extern void DataWriterListener_on_offered_deadline_missedSwigExplicitDataWriterListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_offered_incompatible_qos")]
  public static extern void DataWriterListener_on_offered_incompatible_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_offered_incompatible_qosSwigExplicitDataWriterListener")]
  public static extern void DataWriterListener_on_offered_incompatible_qosSwigExplicitDataWriterListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_publication_matched")]
  public static extern void DataWriterListener_on_publication_matched(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_publication_matchedSwigExplicitDataWriterListener")]
  public static extern void DataWriterListener_on_publication_matchedSwigExplicitDataWriterListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_unacknowledged_sample_removed")]
  public static extern void DataWriterListener_on_unacknowledged_sample_removed(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterListener_on_unacknowledged_sample_removedSwigExplicitDataWriterListener")]
  public static extern void DataWriterListener_on_unacknowledged_sample_removedSwigExplicitDataWriterListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_data_sharing__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_data_sharing__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_data_sharing__SWIG_1")]
  public static extern void DataWriterQos_data_sharing__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_deadline__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_deadline__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_deadline__SWIG_1")]
  public static extern void DataWriterQos_deadline__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_destination_order__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_destination_order__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_destination_order__SWIG_1")]
  public static extern void DataWriterQos_destination_order__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_durability__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_durability__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_durability__SWIG_1")]
  public static extern void DataWriterQos_durability__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_durability_service__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_durability_service__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_durability_service__SWIG_1")]
  public static extern void DataWriterQos_durability_service__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_endpoint__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_endpoint__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_endpoint__SWIG_1")]
  public static extern void DataWriterQos_endpoint__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_get_writerqos")]
  public static extern global::System.IntPtr DataWriterQos_get_writerqos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_history__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_history__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_history__SWIG_1")]
  public static extern void DataWriterQos_history__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_latency_budget__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_latency_budget__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_latency_budget__SWIG_1")]
  public static extern void DataWriterQos_latency_budget__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_lifespan__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_lifespan__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_lifespan__SWIG_1")]
  public static extern void DataWriterQos_lifespan__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_liveliness__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_liveliness__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_liveliness__SWIG_1")]
  public static extern void DataWriterQos_liveliness__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_ownership__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_ownership__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_ownership__SWIG_1")]
  public static extern void DataWriterQos_ownership__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_ownership_strength__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_ownership_strength__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_ownership_strength__SWIG_1")]
  public static extern void DataWriterQos_ownership_strength__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_properties__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_properties__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_properties__SWIG_1")]
  public static extern void DataWriterQos_properties__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_publish_mode__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_publish_mode__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_publish_mode__SWIG_1")]
  public static extern void DataWriterQos_publish_mode__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_reliability__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_reliability__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_reliability__SWIG_1")]
  public static extern void DataWriterQos_reliability__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_reliable_writer_qos__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_reliable_writer_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_reliable_writer_qos__SWIG_1")]
  public static extern void DataWriterQos_reliable_writer_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_representation__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_representation__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_representation__SWIG_2")]
  public static extern void DataWriterQos_representation__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_resource_limits__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_resource_limits__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_resource_limits__SWIG_1")]
  public static extern void DataWriterQos_resource_limits__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_transport_priority__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_transport_priority__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_transport_priority__SWIG_1")]
  public static extern void DataWriterQos_transport_priority__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_user_data__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_user_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_user_data__SWIG_1")]
  public static extern void DataWriterQos_user_data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_writer_data_lifecycle__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_writer_data_lifecycle__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_writer_data_lifecycle__SWIG_1")]
  public static extern void DataWriterQos_writer_data_lifecycle__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_writer_resource_limits__SWIG_0")]
  public static extern global::System.IntPtr DataWriterQos_writer_resource_limits__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterQos_writer_resource_limits__SWIG_1")]
  public static extern void DataWriterQos_writer_resource_limits__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_Add")]
  public static extern void DataWriterVector_Add(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_AddRange")]
  public static extern void DataWriterVector_AddRange(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_Clear")]
  public static extern void DataWriterVector_Clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_Contains")]
  public static extern bool DataWriterVector_Contains(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_GetRange")]
  public static extern global::System.IntPtr DataWriterVector_GetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_IndexOf")]
  public static extern int DataWriterVector_IndexOf(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_Insert")]
  public static extern void DataWriterVector_Insert(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_InsertRange")]
  public static extern void DataWriterVector_InsertRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_LastIndexOf")]
  public static extern int DataWriterVector_LastIndexOf(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_Remove")]
  public static extern bool DataWriterVector_Remove(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_RemoveAt")]
  public static extern void DataWriterVector_RemoveAt(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_RemoveRange")]
  public static extern void DataWriterVector_RemoveRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_Repeat")]
  public static extern global::System.IntPtr DataWriterVector_Repeat(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_Reverse__SWIG_0")]
  public static extern void DataWriterVector_Reverse__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_Reverse__SWIG_1")]
  public static extern void DataWriterVector_Reverse__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_SetRange")]
  public static extern void DataWriterVector_SetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_capacity")]
  public static extern uint DataWriterVector_capacity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_empty")]
  public static extern bool DataWriterVector_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_getitem")]
  public static extern global::System.IntPtr DataWriterVector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_getitemcopy")]
  public static extern global::System.IntPtr DataWriterVector_getitemcopy(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_reserve")]
  public static extern void DataWriterVector_reserve(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_setitem")]
  public static extern void DataWriterVector_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriterVector_size")]
  public static extern uint DataWriterVector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_SWIGUpcast")]
  public static extern global::System.IntPtr DataWriter_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_assert_liveliness")]
  public static extern int DataWriter_assert_liveliness(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_clear_history")]
  public static extern int DataWriter_clear_history(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_dispose")]
  public static extern int DataWriter_dispose(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_dispose_w_timestamp")]
  public static extern int DataWriter_dispose_w_timestamp(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_enable")]
  public static extern int DataWriter_enable(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_instance_handle")]
  public static extern global::System.IntPtr DataWriter_get_instance_handle(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_key_value")]
  public static extern int DataWriter_get_key_value(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_listener")]
  public static extern global::System.IntPtr DataWriter_get_listener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_liveliness_lost_status")]
  public static extern int DataWriter_get_liveliness_lost_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_matched_subscription_data")]
  public static extern int DataWriter_get_matched_subscription_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_matched_subscriptions")]
  public static extern int DataWriter_get_matched_subscriptions(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_offered_deadline_missed_status")]
  public static extern int DataWriter_get_offered_deadline_missed_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_offered_incompatible_qos_status")]
  public static extern int DataWriter_get_offered_incompatible_qos_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_publication_builtin_topic_data")]
  public static extern int DataWriter_get_publication_builtin_topic_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_publication_matched_status")]
  public static extern int DataWriter_get_publication_matched_status(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_publisher")]
  public static extern global::System.IntPtr DataWriter_get_publisher(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_qos__SWIG_0")]
  public static extern global::System.IntPtr DataWriter_get_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_qos__SWIG_1")]
  public static extern int DataWriter_get_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_sending_locators")]
  public static extern int DataWriter_get_sending_locators(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_topic")]
  public static extern global::System.IntPtr DataWriter_get_topic(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_get_type")]
  public static extern global::System.IntPtr DataWriter_get_type(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_guid")]
  public static extern global::System.IntPtr DataWriter_guid(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_loan_sample")]
  public static extern int DataWriter_loan_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_lookup_instance")]
  public static extern global::System.IntPtr DataWriter_lookup_instance(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_register_instance")]
  public static extern global::System.IntPtr DataWriter_register_instance(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_register_instance_w_timestamp")]
  public static extern global::System.IntPtr DataWriter_register_instance_w_timestamp(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_set_listener__SWIG_0")]
  public static extern int DataWriter_set_listener__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_set_listener__SWIG_1")]
  public static extern int DataWriter_set_listener__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_set_qos")]
  public static extern int DataWriter_set_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_unregister_instance")]
  public static extern int DataWriter_unregister_instance(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_unregister_instance_w_timestamp")]
  public static extern int DataWriter_unregister_instance_w_timestamp(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_wait_for_acknowledgments__SWIG_0")]
  public static extern int DataWriter_wait_for_acknowledgments__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_wait_for_acknowledgments__SWIG_1")]
  public static extern int DataWriter_wait_for_acknowledgments__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_write__SWIG_0")]
  public static extern int DataWriter_write__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_write__SWIG_1")]
  public static extern int DataWriter_write__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_write__SWIG_2")]
  public static extern int DataWriter_write__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DataWriter_write_w_timestamp")]
  public static extern int DataWriter_write_w_timestamp(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineMissedStatus_last_instance_handle_get")]
  public static extern global::System.IntPtr DeadlineMissedStatus_last_instance_handle_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineMissedStatus_last_instance_handle_set")]
  public static extern void DeadlineMissedStatus_last_instance_handle_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineMissedStatus_total_count_change_get")]
  public static extern uint DeadlineMissedStatus_total_count_change_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineMissedStatus_total_count_change_set")]
  public static extern void DeadlineMissedStatus_total_count_change_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineMissedStatus_total_count_get")]
  public static extern uint DeadlineMissedStatus_total_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineMissedStatus_total_count_set")]
  public static extern void DeadlineMissedStatus_total_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr DeadlineQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineQosPolicy_clear")]
  public static extern void DeadlineQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineQosPolicy_period_get")]
  public static extern global::System.IntPtr DeadlineQosPolicy_period_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DeadlineQosPolicy_period_set")]
  public static extern void DeadlineQosPolicy_period_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DestinationOrderQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr DestinationOrderQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DestinationOrderQosPolicy_clear")]
  public static extern void DestinationOrderQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DestinationOrderQosPolicy_kind_get")]
  public static extern int DestinationOrderQosPolicy_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DestinationOrderQosPolicy_kind_set")]
  public static extern void DestinationOrderQosPolicy_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DisablePositiveACKsQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr DisablePositiveACKsQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DisablePositiveACKsQosPolicy_clear")]
  public static extern void DisablePositiveACKsQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DisablePositiveACKsQosPolicy_duration_get")]
  public static extern global::System.IntPtr DisablePositiveACKsQosPolicy_duration_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DisablePositiveACKsQosPolicy_duration_set")]
  public static extern void DisablePositiveACKsQosPolicy_duration_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DisablePositiveACKsQosPolicy_enabled_get")]
  public static extern bool DisablePositiveACKsQosPolicy_enabled_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DisablePositiveACKsQosPolicy_enabled_set")]
  public static extern void DisablePositiveACKsQosPolicy_enabled_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_discoveryProtocol_get")]
  public static extern int DiscoverySettings_discoveryProtocol_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_discoveryProtocol_set")]
  public static extern void DiscoverySettings_discoveryProtocol_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_discoveryServer_client_syncperiod_get")]
  public static extern global::System.IntPtr DiscoverySettings_discoveryServer_client_syncperiod_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_discoveryServer_client_syncperiod_set")]
  public static extern void DiscoverySettings_discoveryServer_client_syncperiod_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_ignoreParticipantFlags_get")]
  public static extern int DiscoverySettings_ignoreParticipantFlags_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_ignoreParticipantFlags_set")]
  public static extern void DiscoverySettings_ignoreParticipantFlags_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_initial_announcements_get")]
  public static extern global::System.IntPtr DiscoverySettings_initial_announcements_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_initial_announcements_set")]
  public static extern void DiscoverySettings_initial_announcements_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_leaseDuration_announcementperiod_get")]
  public static extern global::System.IntPtr DiscoverySettings_leaseDuration_announcementperiod_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_leaseDuration_announcementperiod_set")]
  public static extern void DiscoverySettings_leaseDuration_announcementperiod_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_leaseDuration_get")]
  public static extern global::System.IntPtr DiscoverySettings_leaseDuration_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_leaseDuration_set")]
  public static extern void DiscoverySettings_leaseDuration_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_m_DiscoveryServers_get")]
  public static extern global::System.IntPtr DiscoverySettings_m_DiscoveryServers_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_m_DiscoveryServers_set")]
  public static extern void DiscoverySettings_m_DiscoveryServers_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_m_PDPfactory_get")]
  public static extern global::System.IntPtr DiscoverySettings_m_PDPfactory_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_m_PDPfactory_set")]
  public static extern void DiscoverySettings_m_PDPfactory_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_m_simpleEDP_get")]
  public static extern global::System.IntPtr DiscoverySettings_m_simpleEDP_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_m_simpleEDP_set")]
  public static extern void DiscoverySettings_m_simpleEDP_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_static_edp_xml_config__SWIG_0")]
  public static extern void DiscoverySettings_static_edp_xml_config__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_static_edp_xml_config__SWIG_1")]
  public static extern string DiscoverySettings_static_edp_xml_config__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_use_SIMPLE_EndpointDiscoveryProtocol_get")]
  public static extern bool DiscoverySettings_use_SIMPLE_EndpointDiscoveryProtocol_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_use_SIMPLE_EndpointDiscoveryProtocol_set")]
  public static extern void DiscoverySettings_use_SIMPLE_EndpointDiscoveryProtocol_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_use_STATIC_EndpointDiscoveryProtocol_get")]
  public static extern bool DiscoverySettings_use_STATIC_EndpointDiscoveryProtocol_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DiscoverySettings_use_STATIC_EndpointDiscoveryProtocol_set")]
  public static extern void DiscoverySettings_use_STATIC_EndpointDiscoveryProtocol_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainEntity_SWIGUpcast")]
  public static extern global::System.IntPtr DomainEntity_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantExtendedQos_SWIGUpcast")]
  public static extern global::System.IntPtr DomainParticipantExtendedQos_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantExtendedQos_domainId")]
  public static extern uint DomainParticipantExtendedQos_domainId(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactoryQos_entity_factory__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantFactoryQos_entity_factory__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactoryQos_entity_factory__SWIG_1")]
  public static extern void DomainParticipantFactoryQos_entity_factory__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactoryQos_file_watch_threads__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantFactoryQos_file_watch_threads__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactoryQos_file_watch_threads__SWIG_1")]
  public static extern void DomainParticipantFactoryQos_file_watch_threads__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactoryQos_shm_watchdog_thread__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantFactoryQos_shm_watchdog_thread__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactoryQos_shm_watchdog_thread__SWIG_1")]
  public static extern void DomainParticipantFactoryQos_shm_watchdog_thread__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_check_xml_static_discovery")]
  public static extern int DomainParticipantFactory_check_xml_static_discovery(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant__SWIG_2")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant__SWIG_3")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant__SWIG_4")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant__SWIG_5")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant__SWIG_5(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant_with_default_profile__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant_with_default_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant_with_default_profile__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant_with_default_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant_with_profile__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant_with_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant_with_profile__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant_with_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant_with_profile__SWIG_2")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant_with_profile__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2, string jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant_with_profile__SWIG_3")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant_with_profile__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant_with_profile__SWIG_4")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant_with_profile__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_create_participant_with_profile__SWIG_5")]
  public static extern global::System.IntPtr DomainParticipantFactory_create_participant_with_profile__SWIG_5(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_delete_participant")]
  public static extern int DomainParticipantFactory_delete_participant(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_default_participant_extended_qos_from_xml")]
  public static extern int DomainParticipantFactory_get_default_participant_extended_qos_from_xml(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_default_participant_qos__SWIG_0")]
  public static extern int DomainParticipantFactory_get_default_participant_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_default_participant_qos__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipantFactory_get_default_participant_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_default_participant_qos_from_xml")]
  public static extern int DomainParticipantFactory_get_default_participant_qos_from_xml(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_instance")]
  public static extern global::System.IntPtr DomainParticipantFactory_get_instance();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_library_settings")]
  public static extern int DomainParticipantFactory_get_library_settings(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_participant_extended_qos_from_default_profile")]
  public static extern int DomainParticipantFactory_get_participant_extended_qos_from_default_profile(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_participant_extended_qos_from_profile")]
  public static extern int DomainParticipantFactory_get_participant_extended_qos_from_profile(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_participant_extended_qos_from_xml__SWIG_0")]
  public static extern int DomainParticipantFactory_get_participant_extended_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_participant_extended_qos_from_xml__SWIG_1")]
  public static extern int DomainParticipantFactory_get_participant_extended_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_participant_qos_from_profile")]
  public static extern int DomainParticipantFactory_get_participant_qos_from_profile(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_participant_qos_from_xml__SWIG_0")]
  public static extern int DomainParticipantFactory_get_participant_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_participant_qos_from_xml__SWIG_1")]
  public static extern int DomainParticipantFactory_get_participant_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_qos")]
  public static extern int DomainParticipantFactory_get_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_get_shared_instance")]
  public static extern global::System.IntPtr DomainParticipantFactory_get_shared_instance();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_load_XML_profiles_file")]
  public static extern int DomainParticipantFactory_load_XML_profiles_file(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_load_XML_profiles_string")]
  public static extern int DomainParticipantFactory_load_XML_profiles_string(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, uint jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_load_profiles")]
  public static extern int DomainParticipantFactory_load_profiles(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_lookup_participant")]
  public static extern global::System.IntPtr DomainParticipantFactory_lookup_participant(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_lookup_participants")]
  public static extern global::System.IntPtr DomainParticipantFactory_lookup_participants(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_set_default_participant_qos")]
  public static extern int DomainParticipantFactory_set_default_participant_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_set_library_settings")]
  public static extern int DomainParticipantFactory_set_library_settings(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_set_qos")]
  public static extern int DomainParticipantFactory_set_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantFactory_type_object_registry")]
  public static extern global::System.IntPtr DomainParticipantFactory_type_object_registry(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantListener_SWIGUpcast")]
  public static extern global::System.IntPtr DomainParticipantListener_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantListener_director_connect")]
  public static extern void DomainParticipantListener_director_connect(global::System.Runtime.InteropServices.HandleRef jarg1, DomainParticipantListener.SwigDelegateDomainParticipantListener_0 jarg2, DomainParticipantListener.SwigDelegateDomainParticipantListener_1 jarg3, DomainParticipantListener.SwigDelegateDomainParticipantListener_2 jarg4, DomainParticipantListener.SwigDelegateDomainParticipantListener_3 jarg5, DomainParticipantListener.SwigDelegateDomainParticipantListener_4 jarg6, DomainParticipantListener.SwigDelegateDomainParticipantListener_5 jarg7, DomainParticipantListener.SwigDelegateDomainParticipantListener_6 jarg8, DomainParticipantListener.SwigDelegateDomainParticipantListener_7 jarg9);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantListener_on_data_reader_discovery")]
  public static extern void DomainParticipantListener_on_data_reader_discovery(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, int jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantListener_on_data_reader_discoverySwigExplicitDomainParticipantListener")]
  public static extern void DomainParticipantListener_on_data_reader_discoverySwigExplicitDomainParticipantListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, int jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantListener_on_data_writer_discovery")]
  public static extern void DomainParticipantListener_on_data_writer_discovery(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, int jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantListener_on_data_writer_discoverySwigExplicitDomainParticipantListener")]
  public static extern void DomainParticipantListener_on_data_writer_discoverySwigExplicitDomainParticipantListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, int jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantListener_on_participant_discovery")]
  public static extern void DomainParticipantListener_on_participant_discovery(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, int jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantListener_on_participant_discoverySwigExplicitDomainParticipantListener")]
  public static extern void DomainParticipantListener_on_participant_discoverySwigExplicitDomainParticipantListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, int jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_allocation__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_allocation__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_allocation__SWIG_1")]
  public static extern void DomainParticipantQos_allocation__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_builtin_controllers_sender_thread__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_builtin_controllers_sender_thread__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_builtin_controllers_sender_thread__SWIG_1")]
  public static extern void DomainParticipantQos_builtin_controllers_sender_thread__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_compare_flow_controllers")]
  public static extern bool DomainParticipantQos_compare_flow_controllers(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_discovery_server_thread__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_discovery_server_thread__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_discovery_server_thread__SWIG_1")]
  public static extern void DomainParticipantQos_discovery_server_thread__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_entity_factory__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_entity_factory__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_entity_factory__SWIG_1")]
  public static extern void DomainParticipantQos_entity_factory__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_flow_controllers")]
  public static extern global::System.IntPtr DomainParticipantQos_flow_controllers(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_name__SWIG_0")]
  public static extern string DomainParticipantQos_name__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_name__SWIG_1")]
  public static extern void DomainParticipantQos_name__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_properties__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_properties__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_properties__SWIG_1")]
  public static extern void DomainParticipantQos_properties__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_setup_transports__SWIG_0")]
  public static extern void DomainParticipantQos_setup_transports__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_setup_transports__SWIG_1")]
  public static extern void DomainParticipantQos_setup_transports__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_timed_events_thread__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_timed_events_thread__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_timed_events_thread__SWIG_1")]
  public static extern void DomainParticipantQos_timed_events_thread__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_transport__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_transport__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_transport__SWIG_1")]
  public static extern void DomainParticipantQos_transport__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_typelookup_service_thread__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_typelookup_service_thread__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_typelookup_service_thread__SWIG_1")]
  public static extern void DomainParticipantQos_typelookup_service_thread__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_user_data__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_user_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_user_data__SWIG_1")]
  public static extern void DomainParticipantQos_user_data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_wire_protocol__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipantQos_wire_protocol__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipantQos_wire_protocol__SWIG_1")]
  public static extern void DomainParticipantQos_wire_protocol__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_SWIGUpcast")]
  public static extern global::System.IntPtr DomainParticipant_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_assert_liveliness")]
  public static extern int DomainParticipant_assert_liveliness(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_contains_entity__SWIG_0")]
  public static extern bool DomainParticipant_contains_entity__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, bool jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_contains_entity__SWIG_1")]
  public static extern bool DomainParticipant_contains_entity__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_contentfilteredtopic__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_create_contentfilteredtopic__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_contentfilteredtopic__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipant_create_contentfilteredtopic__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, string jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_multitopic")]
  public static extern global::System.IntPtr DomainParticipant_create_multitopic(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3, string jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_publisher__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_create_publisher__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_publisher__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipant_create_publisher__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_publisher__SWIG_2")]
  public static extern global::System.IntPtr DomainParticipant_create_publisher__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_publisher_with_profile__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_create_publisher_with_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_publisher_with_profile__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipant_create_publisher_with_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_publisher_with_profile__SWIG_2")]
  public static extern global::System.IntPtr DomainParticipant_create_publisher_with_profile__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_subscriber__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_create_subscriber__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_subscriber__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipant_create_subscriber__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_subscriber__SWIG_2")]
  public static extern global::System.IntPtr DomainParticipant_create_subscriber__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_subscriber_with_profile__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_create_subscriber_with_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_subscriber_with_profile__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipant_create_subscriber_with_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_subscriber_with_profile__SWIG_2")]
  public static extern global::System.IntPtr DomainParticipant_create_subscriber_with_profile__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_topic__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_create_topic__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_topic__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipant_create_topic__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_topic__SWIG_2")]
  public static extern global::System.IntPtr DomainParticipant_create_topic__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_topic_with_profile__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_create_topic_with_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3, string jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_topic_with_profile__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipant_create_topic_with_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3, string jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_create_topic_with_profile__SWIG_2")]
  public static extern global::System.IntPtr DomainParticipant_create_topic_with_profile__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_delete_contained_entities")]
  public static extern int DomainParticipant_delete_contained_entities(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_delete_contentfilteredtopic")]
  public static extern int DomainParticipant_delete_contentfilteredtopic(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_delete_multitopic")]
  public static extern int DomainParticipant_delete_multitopic(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_delete_publisher")]
  public static extern int DomainParticipant_delete_publisher(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_delete_subscriber")]
  public static extern int DomainParticipant_delete_subscriber(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_delete_topic")]
  public static extern int DomainParticipant_delete_topic(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_enable")]
  public static extern int DomainParticipant_enable(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_find_topic")]
  public static extern global::System.IntPtr DomainParticipant_find_topic(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_find_type")]
  public static extern global::System.IntPtr DomainParticipant_find_type(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_builtin_subscriber")]
  public static extern global::System.IntPtr DomainParticipant_get_builtin_subscriber(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_current_time")]
  public static extern int DomainParticipant_get_current_time(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_publisher_qos__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_get_default_publisher_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_publisher_qos__SWIG_1")]
  public static extern int DomainParticipant_get_default_publisher_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_publisher_qos_from_xml")]
  public static extern int DomainParticipant_get_default_publisher_qos_from_xml(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_replier_qos_from_xml")]
  public static extern int DomainParticipant_get_default_replier_qos_from_xml(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_requester_qos_from_xml")]
  public static extern int DomainParticipant_get_default_requester_qos_from_xml(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_subscriber_qos__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_get_default_subscriber_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_subscriber_qos__SWIG_1")]
  public static extern int DomainParticipant_get_default_subscriber_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_subscriber_qos_from_xml")]
  public static extern int DomainParticipant_get_default_subscriber_qos_from_xml(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_topic_qos__SWIG_0")]
  public static extern global::System.IntPtr DomainParticipant_get_default_topic_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_topic_qos__SWIG_1")]
  public static extern int DomainParticipant_get_default_topic_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_topic_qos_from_xml__SWIG_0")]
  public static extern int DomainParticipant_get_default_topic_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_default_topic_qos_from_xml__SWIG_1")]
  public static extern int DomainParticipant_get_default_topic_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_discovered_participant_data")]
  public static extern int DomainParticipant_get_discovered_participant_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_discovered_participants")]
  public static extern int DomainParticipant_get_discovered_participants(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_discovered_topic_data")]
  public static extern int DomainParticipant_get_discovered_topic_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_discovered_topics")]
  public static extern int DomainParticipant_get_discovered_topics(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_domain_id")]
  public static extern uint DomainParticipant_get_domain_id(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_instance_handle")]
  public static extern global::System.IntPtr DomainParticipant_get_instance_handle(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_listener")]
  public static extern global::System.IntPtr DomainParticipant_get_listener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_participant_names")]
  public static extern global::System.IntPtr DomainParticipant_get_participant_names(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_publisher_qos_from_profile")]
  public static extern int DomainParticipant_get_publisher_qos_from_profile(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_publisher_qos_from_xml__SWIG_0")]
  public static extern int DomainParticipant_get_publisher_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_publisher_qos_from_xml__SWIG_1")]
  public static extern int DomainParticipant_get_publisher_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_qos__SWIG_0")]
  public static extern int DomainParticipant_get_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_qos__SWIG_1")]
  public static extern global::System.IntPtr DomainParticipant_get_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_replier_qos_from_profile")]
  public static extern int DomainParticipant_get_replier_qos_from_profile(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_replier_qos_from_xml__SWIG_0")]
  public static extern int DomainParticipant_get_replier_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_replier_qos_from_xml__SWIG_1")]
  public static extern int DomainParticipant_get_replier_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_requester_qos_from_profile")]
  public static extern int DomainParticipant_get_requester_qos_from_profile(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_requester_qos_from_xml__SWIG_0")]
  public static extern int DomainParticipant_get_requester_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_requester_qos_from_xml__SWIG_1")]
  public static extern int DomainParticipant_get_requester_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_subscriber_qos_from_profile")]
  public static extern int DomainParticipant_get_subscriber_qos_from_profile(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_subscriber_qos_from_xml__SWIG_0")]
  public static extern int DomainParticipant_get_subscriber_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_subscriber_qos_from_xml__SWIG_1")]
  public static extern int DomainParticipant_get_subscriber_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_topic_qos_from_profile__SWIG_0")]
  public static extern int DomainParticipant_get_topic_qos_from_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_topic_qos_from_profile__SWIG_1")]
  public static extern int DomainParticipant_get_topic_qos_from_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_topic_qos_from_xml__SWIG_0")]
  public static extern int DomainParticipant_get_topic_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_topic_qos_from_xml__SWIG_1")]
  public static extern int DomainParticipant_get_topic_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_topic_qos_from_xml__SWIG_2")]
  public static extern int DomainParticipant_get_topic_qos_from_xml__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_get_topic_qos_from_xml__SWIG_3")]
  public static extern int DomainParticipant_get_topic_qos_from_xml__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, string jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_guid")]
  public static extern global::System.IntPtr DomainParticipant_guid(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_ignore_participant")]
  public static extern int DomainParticipant_ignore_participant(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_ignore_publication")]
  public static extern int DomainParticipant_ignore_publication(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_ignore_subscription")]
  public static extern int DomainParticipant_ignore_subscription(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_ignore_topic")]
  public static extern int DomainParticipant_ignore_topic(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_lookup_content_filter_factory")]
  public static extern global::System.IntPtr DomainParticipant_lookup_content_filter_factory(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_lookup_topicdescription")]
  public static extern global::System.IntPtr DomainParticipant_lookup_topicdescription(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_new_remote_endpoint_discovered")]
  public static extern bool DomainParticipant_new_remote_endpoint_discovered(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, ushort jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_register_content_filter_factory")]
  public static extern int DomainParticipant_register_content_filter_factory(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_register_type__SWIG_0")]
  public static extern int DomainParticipant_register_type__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_register_type__SWIG_1")]
  public static extern int DomainParticipant_register_type__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_set_default_publisher_qos")]
  public static extern int DomainParticipant_set_default_publisher_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_set_default_subscriber_qos")]
  public static extern int DomainParticipant_set_default_subscriber_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_set_default_topic_qos")]
  public static extern int DomainParticipant_set_default_topic_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_set_listener__SWIG_0")]
  public static extern int DomainParticipant_set_listener__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_set_listener__SWIG_1")]
  public static extern int DomainParticipant_set_listener__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_set_listener__SWIG_2")]
  public static extern int DomainParticipant_set_listener__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_set_listener__SWIG_3")]
  public static extern int DomainParticipant_set_listener__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_set_qos")]
  public static extern int DomainParticipant_set_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_unregister_content_filter_factory")]
  public static extern int DomainParticipant_unregister_content_filter_factory(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DomainParticipant_unregister_type")]
  public static extern int DomainParticipant_unregister_type(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr DurabilityQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityQosPolicy_kind_get")]
  public static extern int DurabilityQosPolicy_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityQosPolicy_kind_set")]
  public static extern void DurabilityQosPolicy_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr DurabilityServiceQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_clear")]
  public static extern void DurabilityServiceQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_history_depth_get")]
  public static extern int DurabilityServiceQosPolicy_history_depth_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_history_depth_set")]
  public static extern void DurabilityServiceQosPolicy_history_depth_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_history_kind_get")]
  public static extern int DurabilityServiceQosPolicy_history_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_history_kind_set")]
  public static extern void DurabilityServiceQosPolicy_history_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_max_instances_get")]
  public static extern int DurabilityServiceQosPolicy_max_instances_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_max_instances_set")]
  public static extern void DurabilityServiceQosPolicy_max_instances_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_max_samples_get")]
  public static extern int DurabilityServiceQosPolicy_max_samples_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_max_samples_per_instance_get")]
  public static extern int DurabilityServiceQosPolicy_max_samples_per_instance_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_max_samples_per_instance_set")]
  public static extern void DurabilityServiceQosPolicy_max_samples_per_instance_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_max_samples_set")]
  public static extern void DurabilityServiceQosPolicy_max_samples_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_service_cleanup_delay_get")]
  public static extern global::System.IntPtr DurabilityServiceQosPolicy_service_cleanup_delay_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_DurabilityServiceQosPolicy_service_cleanup_delay_set")]
  public static extern void DurabilityServiceQosPolicy_service_cleanup_delay_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Duration_t_SWIGUpcast")]
  public static extern global::System.IntPtr Duration_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_EK_BOTH_get")]
  public static extern byte EK_BOTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_EK_COMPLETE_get")]
  public static extern byte EK_COMPLETE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_EK_MINIMAL_get")]
  public static extern byte EK_MINIMAL_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_DS_SERVER_VIRTUAL_READER_get")]
  public static extern int ENTITYID_DS_SERVER_VIRTUAL_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_DS_SERVER_VIRTUAL_WRITER_get")]
  public static extern int ENTITYID_DS_SERVER_VIRTUAL_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_P2P_BUILTIN_PARTICIPANT_STATELESS_READER_get")]
  public static extern int ENTITYID_P2P_BUILTIN_PARTICIPANT_STATELESS_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_P2P_BUILTIN_PARTICIPANT_STATELESS_WRITER_get")]
  public static extern int ENTITYID_P2P_BUILTIN_PARTICIPANT_STATELESS_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_P2P_BUILTIN_RTPSParticipant_MESSAGE_READER_get")]
  public static extern int ENTITYID_P2P_BUILTIN_RTPSParticipant_MESSAGE_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_P2P_BUILTIN_RTPSParticipant_MESSAGE_WRITER_get")]
  public static extern int ENTITYID_P2P_BUILTIN_RTPSParticipant_MESSAGE_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_RTPSParticipant_get")]
  public static extern int ENTITYID_RTPSParticipant_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_SEDP_BUILTIN_PUBLICATIONS_READER_get")]
  public static extern int ENTITYID_SEDP_BUILTIN_PUBLICATIONS_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_SEDP_BUILTIN_PUBLICATIONS_WRITER_get")]
  public static extern int ENTITYID_SEDP_BUILTIN_PUBLICATIONS_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_SEDP_BUILTIN_SUBSCRIPTIONS_READER_get")]
  public static extern int ENTITYID_SEDP_BUILTIN_SUBSCRIPTIONS_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_SEDP_BUILTIN_SUBSCRIPTIONS_WRITER_get")]
  public static extern int ENTITYID_SEDP_BUILTIN_SUBSCRIPTIONS_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_SEDP_BUILTIN_TOPIC_READER_get")]
  public static extern int ENTITYID_SEDP_BUILTIN_TOPIC_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_SEDP_BUILTIN_TOPIC_WRITER_get")]
  public static extern int ENTITYID_SEDP_BUILTIN_TOPIC_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_SPDP_BUILTIN_RTPSParticipant_READER_get")]
  public static extern int ENTITYID_SPDP_BUILTIN_RTPSParticipant_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_SPDP_BUILTIN_RTPSParticipant_WRITER_get")]
  public static extern int ENTITYID_SPDP_BUILTIN_RTPSParticipant_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_TL_SVC_REPLY_READER_get")]
  public static extern int ENTITYID_TL_SVC_REPLY_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_TL_SVC_REPLY_WRITER_get")]
  public static extern int ENTITYID_TL_SVC_REPLY_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_TL_SVC_REQ_READER_get")]
  public static extern int ENTITYID_TL_SVC_REQ_READER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_TL_SVC_REQ_WRITER_get")]
  public static extern int ENTITYID_TL_SVC_REQ_WRITER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ENTITYID_UNKNOWN_get")]
  public static extern int ENTITYID_UNKNOWN_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_EntityId_t_ToString")]
  public static extern string EntityId_t_ToString(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Entity_enable")]
  public static extern int Entity_enable(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Entity_get_status_changes")]
  public static extern global::System.IntPtr Entity_get_status_changes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Entity_get_statuscondition")]
  public static extern global::System.IntPtr Entity_get_statuscondition(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_FASTCDR_HAVE_FLOAT128_get")]
  public static extern int FASTCDR_HAVE_FLOAT128_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_FASTCDR_IS_BIG_ENDIAN_TARGET_get")]
  public static extern int FASTCDR_IS_BIG_ENDIAN_TARGET_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_FASTCDR_SIZEOF_LONG_DOUBLE_get")]
  public static extern int FASTCDR_SIZEOF_LONG_DOUBLE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_FASTCDR_VERSION_MAJOR_get")]
  public static extern int FASTCDR_VERSION_MAJOR_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_FASTCDR_VERSION_MICRO_get")]
  public static extern int FASTCDR_VERSION_MICRO_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_FASTCDR_VERSION_MINOR_get")]
  public static extern int FASTCDR_VERSION_MINOR_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_FASTCDR_VERSION_STR_get")]
  public static extern string FASTCDR_VERSION_STR_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_FASTDDS_STATUS_COUNT_get")]
  public static extern int FASTDDS_STATUS_COUNT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_Equals")]
  public static extern bool GUID_t_Equals(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_entityId_get")]
  public static extern global::System.IntPtr GUID_t_entityId_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_entityId_set")]
  public static extern void GUID_t_entityId_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_get_hash")]
  public static extern int GUID_t_get_hash(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_get_instance_handle")]
  public static extern global::System.IntPtr GUID_t_get_instance_handle(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_get_string")]
  public static extern string GUID_t_get_string(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_guidPrefix_get")]
  public static extern global::System.IntPtr GUID_t_guidPrefix_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_guidPrefix_set")]
  public static extern void GUID_t_guidPrefix_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_is_builtin")]
  public static extern bool GUID_t_is_builtin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_is_from_this_host")]
  public static extern bool GUID_t_is_from_this_host(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_is_from_this_process")]
  public static extern bool GUID_t_is_from_this_process(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_is_on_same_host_as")]
  public static extern bool GUID_t_is_on_same_host_as(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_is_on_same_process_as")]
  public static extern bool GUID_t_is_on_same_process_as(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GUID_t_unknown")]
  public static extern global::System.IntPtr GUID_t_unknown();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GenericDataQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr GenericDataQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GroupDataQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr GroupDataQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GuardCondition_SWIGUpcast")]
  public static extern global::System.IntPtr GuardCondition_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GuardCondition_set_trigger_value")]
  public static extern int GuardCondition_set_trigger_value(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_GuidPrefix_t_ToString")]
  public static extern string GuidPrefix_t_ToString(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_HANDLE_NIL_get")]
  public static extern global::System.IntPtr HANDLE_NIL_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_HAVE_CXX11_get")]
  public static extern int HAVE_CXX11_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_HistoryQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr HistoryQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_HistoryQosPolicy_clear")]
  public static extern void HistoryQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_HistoryQosPolicy_depth_get")]
  public static extern int HistoryQosPolicy_depth_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_HistoryQosPolicy_depth_set")]
  public static extern void HistoryQosPolicy_depth_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_HistoryQosPolicy_kind_get")]
  public static extern int HistoryQosPolicy_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_HistoryQosPolicy_kind_set")]
  public static extern void HistoryQosPolicy_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IContentFilterFactory_create_content_filter")]
  public static extern int IContentFilterFactory_create_content_filter(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, string jarg5, global::System.Runtime.InteropServices.HandleRef jarg6, global::System.Runtime.InteropServices.HandleRef jarg7);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IContentFilterFactory_delete_content_filter")]
  public static extern int IContentFilterFactory_delete_content_filter(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IContentFilter_evaluate")]
  public static extern bool IContentFilter_evaluate(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_INVALID_LBOUND_get")]
  public static extern uint INVALID_LBOUND_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_INVALID_SBOUND_get")]
  public static extern byte INVALID_SBOUND_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IncompatibleQosStatus_last_policy_id_get")]
  public static extern int IncompatibleQosStatus_last_policy_id_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IncompatibleQosStatus_last_policy_id_set")]
  public static extern void IncompatibleQosStatus_last_policy_id_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IncompatibleQosStatus_policies_get")]
  public static extern global::System.IntPtr IncompatibleQosStatus_policies_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IncompatibleQosStatus_policies_set")]
  public static extern void IncompatibleQosStatus_policies_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IncompatibleQosStatus_total_count_change_get")]
  public static extern uint IncompatibleQosStatus_total_count_change_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IncompatibleQosStatus_total_count_change_set")]
  public static extern void IncompatibleQosStatus_total_count_change_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IncompatibleQosStatus_total_count_get")]
  public static extern uint IncompatibleQosStatus_total_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IncompatibleQosStatus_total_count_set")]
  public static extern void IncompatibleQosStatus_total_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InconsistentTopicStatus_SWIGUpcast")]
  public static extern global::System.IntPtr InconsistentTopicStatus_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InitialAnnouncementConfig_count_get")]
  public static extern uint InitialAnnouncementConfig_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InitialAnnouncementConfig_count_set")]
  public static extern void InitialAnnouncementConfig_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InitialAnnouncementConfig_period_get")]
  public static extern global::System.IntPtr InitialAnnouncementConfig_period_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InitialAnnouncementConfig_period_set")]
  public static extern void InitialAnnouncementConfig_period_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleValue_t_clear")]
  public static extern void InstanceHandleValue_t_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleValue_t_has_been_set")]
  public static extern bool InstanceHandleValue_t_has_been_set(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleValue_t_read_pointer_cast")]
  public static extern global::System.IntPtr InstanceHandleValue_t_read_pointer_cast(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleValue_t_write_pointer_cast")]
  public static extern global::System.IntPtr InstanceHandleValue_t_write_pointer_cast(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_Add")]
  public static extern void InstanceHandleVector_Add(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_AddRange")]
  public static extern void InstanceHandleVector_AddRange(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_Clear")]
  public static extern void InstanceHandleVector_Clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_GetRange")]
  public static extern global::System.IntPtr InstanceHandleVector_GetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_Insert")]
  public static extern void InstanceHandleVector_Insert(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_InsertRange")]
  public static extern void InstanceHandleVector_InsertRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_RemoveAt")]
  public static extern void InstanceHandleVector_RemoveAt(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_RemoveRange")]
  public static extern void InstanceHandleVector_RemoveRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_Repeat")]
  public static extern global::System.IntPtr InstanceHandleVector_Repeat(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_Reverse__SWIG_0")]
  public static extern void InstanceHandleVector_Reverse__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_Reverse__SWIG_1")]
  public static extern void InstanceHandleVector_Reverse__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_SetRange")]
  public static extern void InstanceHandleVector_SetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_capacity")]
  public static extern uint InstanceHandleVector_capacity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_empty")]
  public static extern bool InstanceHandleVector_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_getitem")]
  public static extern global::System.IntPtr InstanceHandleVector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_getitemcopy")]
  public static extern global::System.IntPtr InstanceHandleVector_getitemcopy(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_reserve")]
  public static extern void InstanceHandleVector_reserve(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_setitem")]
  public static extern void InstanceHandleVector_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandleVector_size")]
  public static extern uint InstanceHandleVector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandle_t_Equals")]
  public static extern bool InstanceHandle_t_Equals(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandle_t_clear")]
  public static extern void InstanceHandle_t_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandle_t_get_guid")]
  public static extern global::System.IntPtr InstanceHandle_t_get_guid(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandle_t_get_hash")]
  public static extern int InstanceHandle_t_get_hash(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandle_t_get_string")]
  public static extern string InstanceHandle_t_get_string(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandle_t_isDefined")]
  public static extern bool InstanceHandle_t_isDefined(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandle_t_value_get")]
  public static extern global::System.IntPtr InstanceHandle_t_value_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceHandle_t_value_set")]
  public static extern void InstanceHandle_t_value_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_Add")]
  public static extern void InstanceStateKindVector_Add(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_AddRange")]
  public static extern void InstanceStateKindVector_AddRange(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_Clear")]
  public static extern void InstanceStateKindVector_Clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_GetRange")]
  public static extern global::System.IntPtr InstanceStateKindVector_GetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_Insert")]
  public static extern void InstanceStateKindVector_Insert(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, ushort jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_InsertRange")]
  public static extern void InstanceStateKindVector_InsertRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_RemoveAt")]
  public static extern void InstanceStateKindVector_RemoveAt(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_RemoveRange")]
  public static extern void InstanceStateKindVector_RemoveRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_Repeat")]
  public static extern global::System.IntPtr InstanceStateKindVector_Repeat(ushort jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_Reverse__SWIG_0")]
  public static extern void InstanceStateKindVector_Reverse__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_Reverse__SWIG_1")]
  public static extern void InstanceStateKindVector_Reverse__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_SetRange")]
  public static extern void InstanceStateKindVector_SetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_capacity")]
  public static extern uint InstanceStateKindVector_capacity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_empty")]
  public static extern bool InstanceStateKindVector_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_getitem")]
  public static extern int InstanceStateKindVector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_getitemcopy")]
  public static extern int InstanceStateKindVector_getitemcopy(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_reserve")]
  public static extern void InstanceStateKindVector_reserve(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_setitem")]
  public static extern void InstanceStateKindVector_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, ushort jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_InstanceStateKindVector_size")]
  public static extern uint InstanceStateKindVector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IsAddressDefined")]
  public static extern bool IsAddressDefined(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_IsLocatorValid")]
  public static extern bool IsLocatorValid(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LENGTH_UNLIMITED_get")]
  public static extern int LENGTH_UNLIMITED_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LOCATOR_KIND_INVALID_get")]
  public static extern int LOCATOR_KIND_INVALID_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LOCATOR_KIND_RESERVED_get")]
  public static extern int LOCATOR_KIND_RESERVED_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LOCATOR_KIND_TCPv4_get")]
  public static extern int LOCATOR_KIND_TCPv4_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LOCATOR_KIND_TCPv6_get")]
  public static extern int LOCATOR_KIND_TCPv6_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LOCATOR_KIND_UDPv4_get")]
  public static extern int LOCATOR_KIND_UDPv4_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LOCATOR_KIND_UDPv6_get")]
  public static extern int LOCATOR_KIND_UDPv6_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LOCATOR_PORT_INVALID_get")]
  public static extern int LOCATOR_PORT_INVALID_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LatencyBudgetQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr LatencyBudgetQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LifespanQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr LifespanQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LifespanQosPolicy_duration_get")]
  public static extern global::System.IntPtr LifespanQosPolicy_duration_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LifespanQosPolicy_duration_set")]
  public static extern void LifespanQosPolicy_duration_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessChangedStatus_alive_count_change_get")]
  public static extern int LivelinessChangedStatus_alive_count_change_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessChangedStatus_alive_count_change_set")]
  public static extern void LivelinessChangedStatus_alive_count_change_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessChangedStatus_alive_count_get")]
  public static extern int LivelinessChangedStatus_alive_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessChangedStatus_alive_count_set")]
  public static extern void LivelinessChangedStatus_alive_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessChangedStatus_not_alive_count_change_get")]
  public static extern int LivelinessChangedStatus_not_alive_count_change_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessChangedStatus_not_alive_count_change_set")]
  public static extern void LivelinessChangedStatus_not_alive_count_change_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessChangedStatus_not_alive_count_get")]
  public static extern int LivelinessChangedStatus_not_alive_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessChangedStatus_not_alive_count_set")]
  public static extern void LivelinessChangedStatus_not_alive_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr LivelinessQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessQosPolicy_announcement_period_get")]
  public static extern global::System.IntPtr LivelinessQosPolicy_announcement_period_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessQosPolicy_announcement_period_set")]
  public static extern void LivelinessQosPolicy_announcement_period_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessQosPolicy_kind_get")]
  public static extern int LivelinessQosPolicy_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessQosPolicy_kind_set")]
  public static extern void LivelinessQosPolicy_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessQosPolicy_lease_duration_get")]
  public static extern global::System.IntPtr LivelinessQosPolicy_lease_duration_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_LivelinessQosPolicy_lease_duration_set")]
  public static extern void LivelinessQosPolicy_lease_duration_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector___getitem__")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector___getitem__(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector___len__")]
  public static extern uint Locator_tResourceLimitedVector___len__(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_append")]
  public static extern void Locator_tResourceLimitedVector_append(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_assign")]
  public static extern void Locator_tResourceLimitedVector_assign(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_begin")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_begin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_capacity")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_capacity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_cbegin")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_cbegin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_cend")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_cend(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_clear")]
  public static extern void Locator_tResourceLimitedVector_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_contains")]
  public static extern bool Locator_tResourceLimitedVector_contains(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_crbegin")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_crbegin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_crend")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_crend(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_data")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_empty")]
  public static extern bool Locator_tResourceLimitedVector_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_end")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_end(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_erase__SWIG_0")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_erase__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_erase__SWIG_1")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_erase__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_getitem")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_insert__SWIG_0")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_insert__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_max_size")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_max_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_pop_back")]
  public static extern void Locator_tResourceLimitedVector_pop_back(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_rbegin")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_rbegin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_remove")]
  public static extern bool Locator_tResourceLimitedVector_remove(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_rend")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_rend(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_setitem")]
  public static extern void Locator_tResourceLimitedVector_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_tResourceLimitedVector_size")]
  public static extern global::System.IntPtr Locator_tResourceLimitedVector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_address_get")]
  public static extern global::System.IntPtr Locator_t_address_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_address_set")]
  public static extern void Locator_t_address_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_get_address")]
  public static extern byte Locator_t_get_address(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_kind_get")]
  public static extern int Locator_t_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_kind_set")]
  public static extern void Locator_t_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_port_get")]
  public static extern uint Locator_t_port_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_port_set")]
  public static extern void Locator_t_port_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_set_Invalid_Address")]
  public static extern void Locator_t_set_Invalid_Address(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Locator_t_set_address")]
  public static extern bool Locator_t_set_address(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MEMBER_NAME_MAX_LENGTH_get")]
  public static extern int MEMBER_NAME_MAX_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MatchedStatus_current_count_change_get")]
  public static extern int MatchedStatus_current_count_change_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MatchedStatus_current_count_change_set")]
  public static extern void MatchedStatus_current_count_change_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MatchedStatus_current_count_get")]
  public static extern int MatchedStatus_current_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MatchedStatus_current_count_set")]
  public static extern void MatchedStatus_current_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MatchedStatus_total_count_change_get")]
  public static extern int MatchedStatus_total_count_change_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MatchedStatus_total_count_change_set")]
  public static extern void MatchedStatus_total_count_change_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MatchedStatus_total_count_get")]
  public static extern int MatchedStatus_total_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MatchedStatus_total_count_set")]
  public static extern void MatchedStatus_total_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_MemberFlagMinimalMask_get")]
  public static extern ushort MemberFlagMinimalMask_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_NOT_ALIVE_INSTANCE_STATE_get")]
  public static extern ushort NOT_ALIVE_INSTANCE_STATE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector___getitem__")]
  public static extern byte OctetResourceLimitedVector___getitem__(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector___len__")]
  public static extern uint OctetResourceLimitedVector___len__(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_append")]
  public static extern void OctetResourceLimitedVector_append(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_assign")]
  public static extern void OctetResourceLimitedVector_assign(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, byte jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_begin")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_begin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_capacity")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_capacity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_cbegin")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_cbegin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_cend")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_cend(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_clear")]
  public static extern void OctetResourceLimitedVector_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_contains")]
  public static extern bool OctetResourceLimitedVector_contains(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_crbegin")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_crbegin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_crend")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_crend(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_data")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_empty")]
  public static extern bool OctetResourceLimitedVector_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_end")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_end(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_erase__SWIG_0")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_erase__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_erase__SWIG_1")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_erase__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_getitem")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_insert__SWIG_0")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_insert__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, byte jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_insert__SWIG_1")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_insert__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_max_size")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_max_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_pop_back")]
  public static extern void OctetResourceLimitedVector_pop_back(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_rbegin")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_rbegin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_remove")]
  public static extern bool OctetResourceLimitedVector_remove(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_rend")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_rend(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_setitem")]
  public static extern void OctetResourceLimitedVector_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, byte jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OctetResourceLimitedVector_size")]
  public static extern global::System.IntPtr OctetResourceLimitedVector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OfferedDeadlineMissedStatus_SWIGUpcast")]
  public static extern global::System.IntPtr OfferedDeadlineMissedStatus_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OwnershipQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr OwnershipQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OwnershipQosPolicy_kind_get")]
  public static extern int OwnershipQosPolicy_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OwnershipQosPolicy_kind_set")]
  public static extern void OwnershipQosPolicy_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OwnershipStrengthQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr OwnershipStrengthQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OwnershipStrengthQosPolicy_value_get")]
  public static extern uint OwnershipStrengthQosPolicy_value_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_OwnershipStrengthQosPolicy_value_set")]
  public static extern void OwnershipStrengthQosPolicy_value_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_BOOL_LENGTH_get")]
  public static extern int PARAMETER_BOOL_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_BUILTINENDPOINTSET_LENGTH_get")]
  public static extern int PARAMETER_BUILTINENDPOINTSET_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_COUNT_LENGTH_get")]
  public static extern int PARAMETER_COUNT_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_DOMAINID_LENGTH_get")]
  public static extern int PARAMETER_DOMAINID_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_ENTITYID_LENGTH_get")]
  public static extern int PARAMETER_ENTITYID_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_GUID_LENGTH_get")]
  public static extern int PARAMETER_GUID_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_IP4_LENGTH_get")]
  public static extern int PARAMETER_IP4_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_KEY_HASH_LENGTH_get")]
  public static extern int PARAMETER_KEY_HASH_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_KIND_LENGTH_get")]
  public static extern int PARAMETER_KIND_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_LOCATOR_LENGTH_get")]
  public static extern int PARAMETER_LOCATOR_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_NETWORKCONFIGSET_LENGTH_get")]
  public static extern int PARAMETER_NETWORKCONFIGSET_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_PORT_LENGTH_get")]
  public static extern int PARAMETER_PORT_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_PRESENTATION_LENGTH_get")]
  public static extern int PARAMETER_PRESENTATION_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_PRODUCT_VERSION_LENGTH_get")]
  public static extern int PARAMETER_PRODUCT_VERSION_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_PROTOCOL_LENGTH_get")]
  public static extern int PARAMETER_PROTOCOL_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_SAMPLEIDENTITY_LENGTH_get")]
  public static extern int PARAMETER_SAMPLEIDENTITY_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_STATUS_INFO_LENGTH_get")]
  public static extern int PARAMETER_STATUS_INFO_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_TIME_LENGTH_get")]
  public static extern int PARAMETER_TIME_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARAMETER_VENDOR_LENGTH_get")]
  public static extern int PARAMETER_VENDOR_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARTICIPANT_FACTORY_QOS_DEFAULT_get")]
  public static extern global::System.IntPtr PARTICIPANT_FACTORY_QOS_DEFAULT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PARTICIPANT_QOS_DEFAULT_get")]
  public static extern global::System.IntPtr PARTICIPANT_QOS_DEFAULT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PDPFactory_CreatePDPInstance_get")]
  public static extern global::System.IntPtr PDPFactory_CreatePDPInstance_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PDPFactory_CreatePDPInstance_set")]
  public static extern void PDPFactory_CreatePDPInstance_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PDPFactory_ReleasePDPInstance_get")]
  public static extern global::System.IntPtr PDPFactory_ReleasePDPInstance_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PDPFactory_ReleasePDPInstance_set")]
  public static extern void PDPFactory_ReleasePDPInstance_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PL_CDR_BE_get")]
  public static extern int PL_CDR_BE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PL_CDR_LE_get")]
  public static extern int PL_CDR_LE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PL_DEFAULT_ENCAPSULATION_get")]
  public static extern int PL_DEFAULT_ENCAPSULATION_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PUBLISHER_QOS_DEFAULT_get")]
  public static extern global::System.IntPtr PUBLISHER_QOS_DEFAULT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterDomainId_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterDomainId_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterDomainId_t_domain_id_get")]
  public static extern uint ParameterDomainId_t_domain_id_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterDomainId_t_domain_id_set")]
  public static extern void ParameterDomainId_t_domain_id_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterEntityId_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterEntityId_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterEntityId_t_entityId_get")]
  public static extern global::System.IntPtr ParameterEntityId_t_entityId_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterEntityId_t_entityId_set")]
  public static extern void ParameterEntityId_t_entityId_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterGuid_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterGuid_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterGuid_t_guid_get")]
  public static extern global::System.IntPtr ParameterGuid_t_guid_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterGuid_t_guid_set")]
  public static extern void ParameterGuid_t_guid_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterIP4Address_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterIP4Address_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterIP4Address_t_address_get")]
  public static extern global::System.IntPtr ParameterIP4Address_t_address_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterIP4Address_t_address_set")]
  public static extern void ParameterIP4Address_t_address_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterIP4Address_t_setIP4Address")]
  public static extern void ParameterIP4Address_t_setIP4Address(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2, byte jarg3, byte jarg4, byte jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterKey_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterKey_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterKey_t_key_get")]
  public static extern global::System.IntPtr ParameterKey_t_key_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterKey_t_key_set")]
  public static extern void ParameterKey_t_key_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterLocator_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterLocator_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterLocator_t_locator_get")]
  public static extern global::System.IntPtr ParameterLocator_t_locator_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterLocator_t_locator_set")]
  public static extern void ParameterLocator_t_locator_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterNetworkConfigSet_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterNetworkConfigSet_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterNetworkConfigSet_t_netconfigSet_get")]
  public static extern uint ParameterNetworkConfigSet_t_netconfigSet_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterNetworkConfigSet_t_netconfigSet_set")]
  public static extern void ParameterNetworkConfigSet_t_netconfigSet_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPort_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterPort_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPort_t_port_get")]
  public static extern uint ParameterPort_t_port_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPort_t_port_set")]
  public static extern void ParameterPort_t_port_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterProductVersion_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterProductVersion_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterProductVersion_t_version_get")]
  public static extern global::System.IntPtr ParameterProductVersion_t_version_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterProductVersion_t_version_set")]
  public static extern void ParameterProductVersion_t_version_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_SWIGUpcast")]
  public static extern global::System.IntPtr ParameterPropertyList_t_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_begin")]
  public static extern global::System.IntPtr ParameterPropertyList_t_begin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_clear")]
  public static extern void ParameterPropertyList_t_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_const_begin")]
  public static extern global::System.IntPtr ParameterPropertyList_t_const_begin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_const_end")]
  public static extern global::System.IntPtr ParameterPropertyList_t_const_end(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_const_iterator___ref__")]
  public static extern global::System.IntPtr ParameterPropertyList_t_const_iterator___ref__(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_end")]
  public static extern global::System.IntPtr ParameterPropertyList_t_end(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_max_size")]
  public static extern uint ParameterPropertyList_t_max_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_push_back__SWIG_0")]
  public static extern bool ParameterPropertyList_t_push_back__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_push_back__SWIG_1")]
  public static extern bool ParameterPropertyList_t_push_back__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, string jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_push_back__SWIG_2")]
  public static extern bool ParameterPropertyList_t_push_back__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, uint jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, uint jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_set_max_size")]
  public static extern void ParameterPropertyList_t_set_max_size(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_set_property")]
  public static extern bool ParameterPropertyList_t_set_property(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParameterPropertyList_t_size")]
  public static extern uint ParameterPropertyList_t_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantBuiltinTopicData_guid_get")]
  public static extern global::System.IntPtr ParticipantBuiltinTopicData_guid_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantBuiltinTopicData_guid_set")]
  public static extern void ParticipantBuiltinTopicData_guid_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantBuiltinTopicData_participant_name_get")]
  public static extern global::System.IntPtr ParticipantBuiltinTopicData_participant_name_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantBuiltinTopicData_participant_name_set")]
  public static extern void ParticipantBuiltinTopicData_participant_name_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantResourceLimitsQos_SWIGUpcast")]
  public static extern global::System.IntPtr ParticipantResourceLimitsQos_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantType_BACKUP_get")]
  public static extern string ParticipantType_BACKUP_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantType_CLIENT_get")]
  public static extern string ParticipantType_CLIENT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantType_EXTERNAL_get")]
  public static extern string ParticipantType_EXTERNAL_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantType_NONE_get")]
  public static extern string ParticipantType_NONE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantType_SERVER_get")]
  public static extern string ParticipantType_SERVER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantType_SIMPLE_get")]
  public static extern string ParticipantType_SIMPLE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantType_SUPER_CLIENT_get")]
  public static extern string ParticipantType_SUPER_CLIENT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ParticipantType_UNKNOWN_get")]
  public static extern string ParticipantType_UNKNOWN_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_PartitionQosPolicy_const_iterator___ref__")]
  public static extern global::System.IntPtr PartitionQosPolicy_PartitionQosPolicy_const_iterator___ref__(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr PartitionQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy___getitem__")]
  public static extern string PartitionQosPolicy___getitem__(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy___len__")]
  public static extern uint PartitionQosPolicy___len__(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_begin")]
  public static extern global::System.IntPtr PartitionQosPolicy_begin(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_clear")]
  public static extern void PartitionQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_empty")]
  public static extern uint PartitionQosPolicy_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_end")]
  public static extern global::System.IntPtr PartitionQosPolicy_end(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_getNames")]
  public static extern global::System.IntPtr PartitionQosPolicy_getNames(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_max_size")]
  public static extern uint PartitionQosPolicy_max_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_names__SWIG_0")]
  public static extern global::System.IntPtr PartitionQosPolicy_names__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_names__SWIG_1")]
  public static extern void PartitionQosPolicy_names__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_push_back")]
  public static extern void PartitionQosPolicy_push_back(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_setNames")]
  public static extern void PartitionQosPolicy_setNames(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_set_max_size")]
  public static extern void PartitionQosPolicy_set_max_size(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PartitionQosPolicy_size")]
  public static extern uint PartitionQosPolicy_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Partition_t_name")]
  public static extern string Partition_t_name(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Partition_t_size")]
  public static extern uint Partition_t_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_Equals")]
  public static extern bool PortParameters_Equals(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_domainIDGain_get")]
  public static extern ushort PortParameters_domainIDGain_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_domainIDGain_set")]
  public static extern void PortParameters_domainIDGain_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_getMulticastPort")]
  public static extern uint PortParameters_getMulticastPort(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_getUnicastPort")]
  public static extern uint PortParameters_getUnicastPort(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2, uint jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_offsetd0_get")]
  public static extern ushort PortParameters_offsetd0_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_offsetd0_set")]
  public static extern void PortParameters_offsetd0_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_offsetd1_get")]
  public static extern ushort PortParameters_offsetd1_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_offsetd1_set")]
  public static extern void PortParameters_offsetd1_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_offsetd2_get")]
  public static extern ushort PortParameters_offsetd2_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_offsetd2_set")]
  public static extern void PortParameters_offsetd2_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_offsetd3_get")]
  public static extern ushort PortParameters_offsetd3_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_offsetd3_set")]
  public static extern void PortParameters_offsetd3_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_participantIDGain_get")]
  public static extern ushort PortParameters_participantIDGain_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_participantIDGain_set")]
  public static extern void PortParameters_participantIDGain_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_portBase_get")]
  public static extern ushort PortParameters_portBase_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PortParameters_portBase_set")]
  public static extern void PortParameters_portBase_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PresentationQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr PresentationQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PresentationQosPolicy_access_scope_get")]
  public static extern int PresentationQosPolicy_access_scope_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PresentationQosPolicy_access_scope_set")]
  public static extern void PresentationQosPolicy_access_scope_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PresentationQosPolicy_clear")]
  public static extern void PresentationQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PresentationQosPolicy_coherent_access_get")]
  public static extern bool PresentationQosPolicy_coherent_access_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PresentationQosPolicy_coherent_access_set")]
  public static extern void PresentationQosPolicy_coherent_access_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PresentationQosPolicy_ordered_access_get")]
  public static extern bool PresentationQosPolicy_ordered_access_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PresentationQosPolicy_ordered_access_set")]
  public static extern void PresentationQosPolicy_ordered_access_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ProductVersion_t_major_get")]
  public static extern byte ProductVersion_t_major_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ProductVersion_t_major_set")]
  public static extern void ProductVersion_t_major_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ProductVersion_t_minor_get")]
  public static extern byte ProductVersion_t_minor_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ProductVersion_t_minor_set")]
  public static extern void ProductVersion_t_minor_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ProductVersion_t_patch_get")]
  public static extern byte ProductVersion_t_patch_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ProductVersion_t_patch_set")]
  public static extern void ProductVersion_t_patch_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ProductVersion_t_tweak_get")]
  public static extern byte ProductVersion_t_tweak_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ProductVersion_t_tweak_set")]
  public static extern void ProductVersion_t_tweak_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Property_name__SWIG_0")]
  public static extern void Property_name__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Property_name__SWIG_1")]
  public static extern global::System.IntPtr Property_name__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Property_propagate__SWIG_0")]
  public static extern void Property_propagate__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Property_propagate__SWIG_1")]
  public static extern global::System.IntPtr Property_propagate__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Property_value__SWIG_0")]
  public static extern void Property_value__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Property_value__SWIG_1")]
  public static extern global::System.IntPtr Property_value__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_data_sharing_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_data_sharing_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_data_sharing_set")]
  public static extern void PublicationBuiltinTopicData_data_sharing_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_deadline_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_deadline_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_deadline_set")]
  public static extern void PublicationBuiltinTopicData_deadline_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_destination_order_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_destination_order_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_destination_order_set")]
  public static extern void PublicationBuiltinTopicData_destination_order_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_disable_positive_acks_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_disable_positive_acks_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_disable_positive_acks_set")]
  public static extern void PublicationBuiltinTopicData_disable_positive_acks_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_durability_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_durability_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_durability_service_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_durability_service_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_durability_service_set")]
  public static extern void PublicationBuiltinTopicData_durability_service_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_durability_set")]
  public static extern void PublicationBuiltinTopicData_durability_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_group_data_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_group_data_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_group_data_set")]
  public static extern void PublicationBuiltinTopicData_group_data_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_guid_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_guid_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_guid_set")]
  public static extern void PublicationBuiltinTopicData_guid_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_key_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_key_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_key_set")]
  public static extern void PublicationBuiltinTopicData_key_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_latency_budget_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_latency_budget_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_latency_budget_set")]
  public static extern void PublicationBuiltinTopicData_latency_budget_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_lifespan_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_lifespan_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_lifespan_set")]
  public static extern void PublicationBuiltinTopicData_lifespan_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_liveliness_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_liveliness_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_liveliness_set")]
  public static extern void PublicationBuiltinTopicData_liveliness_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_loopback_transformation_get")]
  public static extern uint PublicationBuiltinTopicData_loopback_transformation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_loopback_transformation_set")]
  public static extern void PublicationBuiltinTopicData_loopback_transformation_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_max_serialized_size_get")]
  public static extern uint PublicationBuiltinTopicData_max_serialized_size_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_max_serialized_size_set")]
  public static extern void PublicationBuiltinTopicData_max_serialized_size_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_ownership_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_ownership_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_ownership_set")]
  public static extern void PublicationBuiltinTopicData_ownership_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_ownership_strength_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_ownership_strength_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_ownership_strength_set")]
  public static extern void PublicationBuiltinTopicData_ownership_strength_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_participant_guid_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_participant_guid_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_participant_guid_set")]
  public static extern void PublicationBuiltinTopicData_participant_guid_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_participant_key_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_participant_key_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_participant_key_set")]
  public static extern void PublicationBuiltinTopicData_participant_key_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_partition_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_partition_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_partition_set")]
  public static extern void PublicationBuiltinTopicData_partition_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_persistence_guid_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_persistence_guid_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_persistence_guid_set")]
  public static extern void PublicationBuiltinTopicData_persistence_guid_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_presentation_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_presentation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_presentation_set")]
  public static extern void PublicationBuiltinTopicData_presentation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_reliability_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_reliability_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_reliability_set")]
  public static extern void PublicationBuiltinTopicData_reliability_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_remote_locators_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_remote_locators_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_remote_locators_set")]
  public static extern void PublicationBuiltinTopicData_remote_locators_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_representation_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_representation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_representation_set")]
  public static extern void PublicationBuiltinTopicData_representation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_topic_data_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_topic_data_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_topic_data_set")]
  public static extern void PublicationBuiltinTopicData_topic_data_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_topic_kind_get")]
  public static extern int PublicationBuiltinTopicData_topic_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_topic_kind_set")]
  public static extern void PublicationBuiltinTopicData_topic_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_topic_name_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_topic_name_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_topic_name_set")]
  public static extern void PublicationBuiltinTopicData_topic_name_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_type_information_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_type_information_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_type_information_set")]
  public static extern void PublicationBuiltinTopicData_type_information_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_type_name_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_type_name_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_type_name_set")]
  public static extern void PublicationBuiltinTopicData_type_name_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_user_data_get")]
  public static extern global::System.IntPtr PublicationBuiltinTopicData_user_data_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationBuiltinTopicData_user_data_set")]
  public static extern void PublicationBuiltinTopicData_user_data_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationMatchedStatus_SWIGUpcast")]
  public static extern global::System.IntPtr PublicationMatchedStatus_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationMatchedStatus_last_subscription_handle_get")]
  public static extern global::System.IntPtr PublicationMatchedStatus_last_subscription_handle_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublicationMatchedStatus_last_subscription_handle_set")]
  public static extern void PublicationMatchedStatus_last_subscription_handle_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublishModeQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr PublishModeQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublishModeQosPolicy_clear")]
  public static extern void PublishModeQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublishModeQosPolicy_flow_controller_name_get")]
  public static extern string PublishModeQosPolicy_flow_controller_name_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublishModeQosPolicy_flow_controller_name_set")]
  public static extern void PublishModeQosPolicy_flow_controller_name_set(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublishModeQosPolicy_kind_get")]
  public static extern int PublishModeQosPolicy_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublishModeQosPolicy_kind_set")]
  public static extern void PublishModeQosPolicy_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherListener_SWIGUpcast")]
  public static extern global::System.IntPtr PublisherListener_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherListener_director_connect")]
  public static extern void PublisherListener_director_connect(global::System.Runtime.InteropServices.HandleRef jarg1, PublisherListener.SwigDelegatePublisherListener_0 jarg2, PublisherListener.SwigDelegatePublisherListener_1 jarg3, PublisherListener.SwigDelegatePublisherListener_2 jarg4, PublisherListener.SwigDelegatePublisherListener_3 jarg5, PublisherListener.SwigDelegatePublisherListener_4 jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherQos_entity_factory__SWIG_0")]
  public static extern global::System.IntPtr PublisherQos_entity_factory__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherQos_entity_factory__SWIG_1")]
  public static extern void PublisherQos_entity_factory__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherQos_group_data__SWIG_0")]
  public static extern global::System.IntPtr PublisherQos_group_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherQos_group_data__SWIG_1")]
  public static extern void PublisherQos_group_data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherQos_partition__SWIG_0")]
  public static extern global::System.IntPtr PublisherQos_partition__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherQos_partition__SWIG_1")]
  public static extern void PublisherQos_partition__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherQos_presentation__SWIG_0")]
  public static extern global::System.IntPtr PublisherQos_presentation__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_PublisherQos_presentation__SWIG_1")]
  public static extern void PublisherQos_presentation__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_SWIGUpcast")]
  public static extern global::System.IntPtr Publisher_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_begin_coherent_changes")]
  public static extern int Publisher_begin_coherent_changes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_copy_from_topic_qos")]
  public static extern int Publisher_copy_from_topic_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_create_datawriter__SWIG_0")]
  public static extern global::System.IntPtr Publisher_create_datawriter__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_create_datawriter__SWIG_1")]
  public static extern global::System.IntPtr Publisher_create_datawriter__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_create_datawriter__SWIG_2")]
  public static extern global::System.IntPtr Publisher_create_datawriter__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_create_datawriter__SWIG_3")]
  public static extern global::System.IntPtr Publisher_create_datawriter__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_create_datawriter_with_profile__SWIG_0")]
  public static extern global::System.IntPtr Publisher_create_datawriter_with_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_create_datawriter_with_profile__SWIG_1")]
  public static extern global::System.IntPtr Publisher_create_datawriter_with_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_create_datawriter_with_profile__SWIG_2")]
  public static extern global::System.IntPtr Publisher_create_datawriter_with_profile__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_create_datawriter_with_profile__SWIG_3")]
  public static extern global::System.IntPtr Publisher_create_datawriter_with_profile__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_delete_contained_entities")]
  public static extern int Publisher_delete_contained_entities(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_delete_datawriter")]
  public static extern int Publisher_delete_datawriter(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_enable")]
  public static extern int Publisher_enable(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_end_coherent_changes")]
  public static extern int Publisher_end_coherent_changes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_datawriter_qos_from_profile__SWIG_0")]
  public static extern int Publisher_get_datawriter_qos_from_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_datawriter_qos_from_profile__SWIG_1")]
  public static extern int Publisher_get_datawriter_qos_from_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_datawriter_qos_from_xml__SWIG_0")]
  public static extern int Publisher_get_datawriter_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_datawriter_qos_from_xml__SWIG_1")]
  public static extern int Publisher_get_datawriter_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_datawriter_qos_from_xml__SWIG_2")]
  public static extern int Publisher_get_datawriter_qos_from_xml__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_datawriter_qos_from_xml__SWIG_3")]
  public static extern int Publisher_get_datawriter_qos_from_xml__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, string jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_datawriters")]
  public static extern bool Publisher_get_datawriters(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_default_datawriter_qos__SWIG_0")]
  public static extern global::System.IntPtr Publisher_get_default_datawriter_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_default_datawriter_qos__SWIG_1")]
  public static extern int Publisher_get_default_datawriter_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_default_datawriter_qos_from_xml__SWIG_0")]
  public static extern int Publisher_get_default_datawriter_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_default_datawriter_qos_from_xml__SWIG_1")]
  public static extern int Publisher_get_default_datawriter_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_instance_handle")]
  public static extern global::System.IntPtr Publisher_get_instance_handle(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_listener")]
  public static extern global::System.IntPtr Publisher_get_listener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_participant")]
  public static extern global::System.IntPtr Publisher_get_participant(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_qos__SWIG_0")]
  public static extern global::System.IntPtr Publisher_get_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_get_qos__SWIG_1")]
  public static extern int Publisher_get_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_has_datawriters")]
  public static extern bool Publisher_has_datawriters(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_lookup_datawriter")]
  public static extern global::System.IntPtr Publisher_lookup_datawriter(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_resume_publications")]
  public static extern int Publisher_resume_publications(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_set_default_datawriter_qos")]
  public static extern int Publisher_set_default_datawriter_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_set_listener__SWIG_0")]
  public static extern int Publisher_set_listener__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_set_listener__SWIG_1")]
  public static extern int Publisher_set_listener__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_set_qos")]
  public static extern int Publisher_set_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_suspend_publications")]
  public static extern int Publisher_suspend_publications(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Publisher_wait_for_acknowledgments")]
  public static extern int Publisher_wait_for_acknowledgments(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_QosPolicy_clear")]
  public static extern void QosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_QosPolicy_hasChanged_get")]
  public static extern bool QosPolicy_hasChanged_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_QosPolicy_hasChanged_set")]
  public static extern void QosPolicy_hasChanged_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_QosPolicy_send_always")]
  public static extern bool QosPolicy_send_always(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_ALREADY_DELETED_get")]
  public static extern int RETCODE_ALREADY_DELETED_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_BAD_PARAMETER_get")]
  public static extern int RETCODE_BAD_PARAMETER_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_ERROR_get")]
  public static extern int RETCODE_ERROR_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_ILLEGAL_OPERATION_get")]
  public static extern int RETCODE_ILLEGAL_OPERATION_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_IMMUTABLE_POLICY_get")]
  public static extern int RETCODE_IMMUTABLE_POLICY_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_INCONSISTENT_POLICY_get")]
  public static extern int RETCODE_INCONSISTENT_POLICY_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_NOT_ALLOWED_BY_SECURITY_get")]
  public static extern int RETCODE_NOT_ALLOWED_BY_SECURITY_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_NOT_ENABLED_get")]
  public static extern int RETCODE_NOT_ENABLED_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_NO_DATA_get")]
  public static extern int RETCODE_NO_DATA_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_OK_get")]
  public static extern int RETCODE_OK_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_OUT_OF_RESOURCES_get")]
  public static extern int RETCODE_OUT_OF_RESOURCES_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_PRECONDITION_NOT_MET_get")]
  public static extern int RETCODE_PRECONDITION_NOT_MET_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_TIMEOUT_get")]
  public static extern int RETCODE_TIMEOUT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RETCODE_UNSUPPORTED_get")]
  public static extern int RETCODE_UNSUPPORTED_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_content_filter_get")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_content_filter_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_content_filter_set")]
  public static extern void RTPSParticipantAllocationAttributes_content_filter_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_data_limits_get")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_data_limits_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_data_limits_set")]
  public static extern void RTPSParticipantAllocationAttributes_data_limits_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_locators_get")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_locators_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_locators_set")]
  public static extern void RTPSParticipantAllocationAttributes_locators_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_participants_get")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_participants_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_participants_set")]
  public static extern void RTPSParticipantAllocationAttributes_participants_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_readers_get")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_readers_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_readers_set")]
  public static extern void RTPSParticipantAllocationAttributes_readers_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_send_buffers_get")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_send_buffers_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_send_buffers_set")]
  public static extern void RTPSParticipantAllocationAttributes_send_buffers_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_total_readers")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_total_readers(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_total_writers")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_total_writers(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_writers_get")]
  public static extern global::System.IntPtr RTPSParticipantAllocationAttributes_writers_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSParticipantAllocationAttributes_writers_set")]
  public static extern void RTPSParticipantAllocationAttributes_writers_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableReaderQos_clear")]
  public static extern void RTPSReliableReaderQos_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableReaderQos_disable_positive_acks_get")]
  public static extern global::System.IntPtr RTPSReliableReaderQos_disable_positive_acks_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableReaderQos_disable_positive_acks_set")]
  public static extern void RTPSReliableReaderQos_disable_positive_acks_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableReaderQos_times_get")]
  public static extern global::System.IntPtr RTPSReliableReaderQos_times_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableReaderQos_times_set")]
  public static extern void RTPSReliableReaderQos_times_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableWriterQos_clear")]
  public static extern void RTPSReliableWriterQos_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableWriterQos_disable_heartbeat_piggyback_get")]
  public static extern bool RTPSReliableWriterQos_disable_heartbeat_piggyback_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableWriterQos_disable_heartbeat_piggyback_set")]
  public static extern void RTPSReliableWriterQos_disable_heartbeat_piggyback_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableWriterQos_disable_positive_acks_get")]
  public static extern global::System.IntPtr RTPSReliableWriterQos_disable_positive_acks_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableWriterQos_disable_positive_acks_set")]
  public static extern void RTPSReliableWriterQos_disable_positive_acks_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableWriterQos_times_get")]
  public static extern global::System.IntPtr RTPSReliableWriterQos_times_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSReliableWriterQos_times_set")]
  public static extern void RTPSReliableWriterQos_times_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_fraction__SWIG_0")]
  public static extern uint RTPSTime_t_fraction__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_fraction__SWIG_1")]
  public static extern void RTPSTime_t_fraction__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_from_duration_t")]
  public static extern void RTPSTime_t_from_duration_t(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_from_ns")]
  public static extern void RTPSTime_t_from_ns(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_nanosec__SWIG_0")]
  public static extern uint RTPSTime_t_nanosec__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_nanosec__SWIG_1")]
  public static extern void RTPSTime_t_nanosec__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_now")]
  public static extern void RTPSTime_t_now(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_seconds__SWIG_0")]
  public static extern int RTPSTime_t_seconds__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_seconds__SWIG_1")]
  public static extern void RTPSTime_t_seconds__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_to_duration_t")]
  public static extern global::System.IntPtr RTPSTime_t_to_duration_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPSTime_t_to_ns")]
  public static extern long RTPSTime_t_to_ns(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RTPS_KEY_HASH_SIZE_get")]
  public static extern byte RTPS_KEY_HASH_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReadCondition_SWIGUpcast")]
  public static extern global::System.IntPtr ReadCondition_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_canQosBeUpdated")]
  public static extern bool ReaderQos_canQosBeUpdated(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_checkQos")]
  public static extern bool ReaderQos_checkQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_data_sharing_get")]
  public static extern global::System.IntPtr ReaderQos_data_sharing_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_data_sharing_set")]
  public static extern void ReaderQos_data_sharing_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_deadline_get")]
  public static extern global::System.IntPtr ReaderQos_m_deadline_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_deadline_set")]
  public static extern void ReaderQos_m_deadline_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_destinationOrder_get")]
  public static extern global::System.IntPtr ReaderQos_m_destinationOrder_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_destinationOrder_set")]
  public static extern void ReaderQos_m_destinationOrder_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_disablePositiveACKs_get")]
  public static extern global::System.IntPtr ReaderQos_m_disablePositiveACKs_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_disablePositiveACKs_set")]
  public static extern void ReaderQos_m_disablePositiveACKs_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_durabilityService_get")]
  public static extern global::System.IntPtr ReaderQos_m_durabilityService_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_durabilityService_set")]
  public static extern void ReaderQos_m_durabilityService_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_durability_get")]
  public static extern global::System.IntPtr ReaderQos_m_durability_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_durability_set")]
  public static extern void ReaderQos_m_durability_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_groupData_get")]
  public static extern global::System.IntPtr ReaderQos_m_groupData_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_groupData_set")]
  public static extern void ReaderQos_m_groupData_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_latencyBudget_get")]
  public static extern global::System.IntPtr ReaderQos_m_latencyBudget_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_latencyBudget_set")]
  public static extern void ReaderQos_m_latencyBudget_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_lifespan_get")]
  public static extern global::System.IntPtr ReaderQos_m_lifespan_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_lifespan_set")]
  public static extern void ReaderQos_m_lifespan_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_liveliness_get")]
  public static extern global::System.IntPtr ReaderQos_m_liveliness_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_liveliness_set")]
  public static extern void ReaderQos_m_liveliness_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_ownership_get")]
  public static extern global::System.IntPtr ReaderQos_m_ownership_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_ownership_set")]
  public static extern void ReaderQos_m_ownership_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_partition_get")]
  public static extern global::System.IntPtr ReaderQos_m_partition_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_partition_set")]
  public static extern void ReaderQos_m_partition_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_presentation_get")]
  public static extern global::System.IntPtr ReaderQos_m_presentation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_presentation_set")]
  public static extern void ReaderQos_m_presentation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_reliability_get")]
  public static extern global::System.IntPtr ReaderQos_m_reliability_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_reliability_set")]
  public static extern void ReaderQos_m_reliability_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_timeBasedFilter_get")]
  public static extern global::System.IntPtr ReaderQos_m_timeBasedFilter_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_timeBasedFilter_set")]
  public static extern void ReaderQos_m_timeBasedFilter_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_topicData_get")]
  public static extern global::System.IntPtr ReaderQos_m_topicData_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_topicData_set")]
  public static extern void ReaderQos_m_topicData_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_userData_get")]
  public static extern global::System.IntPtr ReaderQos_m_userData_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_m_userData_set")]
  public static extern void ReaderQos_m_userData_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_representation_get")]
  public static extern global::System.IntPtr ReaderQos_representation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_representation_set")]
  public static extern void ReaderQos_representation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_setQos")]
  public static extern void ReaderQos_setQos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, bool jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_type_consistency_get")]
  public static extern global::System.IntPtr ReaderQos_type_consistency_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderQos_type_consistency_set")]
  public static extern void ReaderQos_type_consistency_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_clear")]
  public static extern void ReaderResourceLimitsQos_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_matched_publisher_allocation_get")]
  public static extern global::System.IntPtr ReaderResourceLimitsQos_matched_publisher_allocation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_matched_publisher_allocation_set")]
  public static extern void ReaderResourceLimitsQos_matched_publisher_allocation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_max_samples_per_read_get")]
  public static extern int ReaderResourceLimitsQos_max_samples_per_read_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_max_samples_per_read_set")]
  public static extern void ReaderResourceLimitsQos_max_samples_per_read_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_outstanding_reads_allocation_get")]
  public static extern global::System.IntPtr ReaderResourceLimitsQos_outstanding_reads_allocation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_outstanding_reads_allocation_set")]
  public static extern void ReaderResourceLimitsQos_outstanding_reads_allocation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_sample_infos_allocation_get")]
  public static extern global::System.IntPtr ReaderResourceLimitsQos_sample_infos_allocation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderResourceLimitsQos_sample_infos_allocation_set")]
  public static extern void ReaderResourceLimitsQos_sample_infos_allocation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderTimes_heartbeat_response_delay_get")]
  public static extern global::System.IntPtr ReaderTimes_heartbeat_response_delay_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderTimes_heartbeat_response_delay_set")]
  public static extern void ReaderTimes_heartbeat_response_delay_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderTimes_initial_acknack_delay_get")]
  public static extern global::System.IntPtr ReaderTimes_initial_acknack_delay_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReaderTimes_initial_acknack_delay_set")]
  public static extern void ReaderTimes_initial_acknack_delay_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReliabilityQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr ReliabilityQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReliabilityQosPolicy_clear")]
  public static extern void ReliabilityQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReliabilityQosPolicy_kind_get")]
  public static extern int ReliabilityQosPolicy_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReliabilityQosPolicy_kind_set")]
  public static extern void ReliabilityQosPolicy_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReliabilityQosPolicy_max_blocking_time_get")]
  public static extern global::System.IntPtr ReliabilityQosPolicy_max_blocking_time_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ReliabilityQosPolicy_max_blocking_time_set")]
  public static extern void ReliabilityQosPolicy_max_blocking_time_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorList_add_multicast_locator")]
  public static extern void RemoteLocatorList_add_multicast_locator(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorList_add_unicast_locator")]
  public static extern void RemoteLocatorList_add_unicast_locator(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorList_multicast_get")]
  public static extern global::System.IntPtr RemoteLocatorList_multicast_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorList_multicast_set")]
  public static extern void RemoteLocatorList_multicast_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorList_unicast_get")]
  public static extern global::System.IntPtr RemoteLocatorList_unicast_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorList_unicast_set")]
  public static extern void RemoteLocatorList_unicast_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorsAllocationAttributes_max_multicast_locators_get")]
  public static extern uint RemoteLocatorsAllocationAttributes_max_multicast_locators_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorsAllocationAttributes_max_multicast_locators_set")]
  public static extern void RemoteLocatorsAllocationAttributes_max_multicast_locators_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorsAllocationAttributes_max_unicast_locators_get")]
  public static extern uint RemoteLocatorsAllocationAttributes_max_unicast_locators_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RemoteLocatorsAllocationAttributes_max_unicast_locators_set")]
  public static extern void RemoteLocatorsAllocationAttributes_max_unicast_locators_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_RequestedDeadlineMissedStatus_SWIGUpcast")]
  public static extern global::System.IntPtr RequestedDeadlineMissedStatus_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr ResourceLimitsQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_allocated_samples_get")]
  public static extern int ResourceLimitsQosPolicy_allocated_samples_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_allocated_samples_set")]
  public static extern void ResourceLimitsQosPolicy_allocated_samples_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_extra_samples_get")]
  public static extern int ResourceLimitsQosPolicy_extra_samples_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_extra_samples_set")]
  public static extern void ResourceLimitsQosPolicy_extra_samples_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_max_instances_get")]
  public static extern int ResourceLimitsQosPolicy_max_instances_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_max_instances_set")]
  public static extern void ResourceLimitsQosPolicy_max_instances_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_max_samples_get")]
  public static extern int ResourceLimitsQosPolicy_max_samples_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_max_samples_per_instance_get")]
  public static extern int ResourceLimitsQosPolicy_max_samples_per_instance_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_max_samples_per_instance_set")]
  public static extern void ResourceLimitsQosPolicy_max_samples_per_instance_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ResourceLimitsQosPolicy_max_samples_set")]
  public static extern void ResourceLimitsQosPolicy_max_samples_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SUBSCRIBER_QOS_DEFAULT_get")]
  public static extern global::System.IntPtr SUBSCRIBER_QOS_DEFAULT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleIdentity_get_sequence_number")]
  public static extern global::System.IntPtr SampleIdentity_get_sequence_number(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleIdentity_sequence_number")]
  public static extern global::System.IntPtr SampleIdentity_sequence_number(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleIdentity_set_sequence_number")]
  public static extern global::System.IntPtr SampleIdentity_set_sequence_number(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleIdentity_unknown")]
  public static extern global::System.IntPtr SampleIdentity_unknown();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleIdentity_writer_guid__SWIG_0")]
  public static extern global::System.IntPtr SampleIdentity_writer_guid__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleIdentity_writer_guid__SWIG_1")]
  public static extern global::System.IntPtr SampleIdentity_writer_guid__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfoSeq_At")]
  public static extern global::System.IntPtr SampleInfoSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfoSeq_Count")]
  public static extern uint SampleInfoSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_absolute_generation_rank_get")]
  public static extern int SampleInfo_absolute_generation_rank_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_absolute_generation_rank_set")]
  public static extern void SampleInfo_absolute_generation_rank_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_disposed_generation_count_get")]
  public static extern int SampleInfo_disposed_generation_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_disposed_generation_count_set")]
  public static extern void SampleInfo_disposed_generation_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_generation_rank_get")]
  public static extern int SampleInfo_generation_rank_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_generation_rank_set")]
  public static extern void SampleInfo_generation_rank_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_instance_handle_get")]
  public static extern global::System.IntPtr SampleInfo_instance_handle_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_instance_handle_set")]
  public static extern void SampleInfo_instance_handle_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_instance_state_get")]
  public static extern int SampleInfo_instance_state_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_instance_state_set")]
  public static extern void SampleInfo_instance_state_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_no_writers_generation_count_get")]
  public static extern int SampleInfo_no_writers_generation_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_no_writers_generation_count_set")]
  public static extern void SampleInfo_no_writers_generation_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_publication_handle_get")]
  public static extern global::System.IntPtr SampleInfo_publication_handle_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_publication_handle_set")]
  public static extern void SampleInfo_publication_handle_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_reception_timestamp_get")]
  public static extern global::System.IntPtr SampleInfo_reception_timestamp_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_reception_timestamp_set")]
  public static extern void SampleInfo_reception_timestamp_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_related_sample_identity_get")]
  public static extern global::System.IntPtr SampleInfo_related_sample_identity_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_related_sample_identity_set")]
  public static extern void SampleInfo_related_sample_identity_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_sample_identity_get")]
  public static extern global::System.IntPtr SampleInfo_sample_identity_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_sample_identity_set")]
  public static extern void SampleInfo_sample_identity_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_sample_rank_get")]
  public static extern int SampleInfo_sample_rank_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_sample_rank_set")]
  public static extern void SampleInfo_sample_rank_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_sample_state_get")]
  public static extern int SampleInfo_sample_state_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_sample_state_set")]
  public static extern void SampleInfo_sample_state_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_source_timestamp_get")]
  public static extern global::System.IntPtr SampleInfo_source_timestamp_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_source_timestamp_set")]
  public static extern void SampleInfo_source_timestamp_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_valid_data_get")]
  public static extern bool SampleInfo_valid_data_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_valid_data_set")]
  public static extern void SampleInfo_valid_data_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_view_state_get")]
  public static extern int SampleInfo_view_state_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleInfo_view_state_set")]
  public static extern void SampleInfo_view_state_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleLostStatus_SWIGUpcast")]
  public static extern global::System.IntPtr SampleLostStatus_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleRejectedStatus_last_reason_get")]
  public static extern int SampleRejectedStatus_last_reason_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleRejectedStatus_last_reason_set")]
  public static extern void SampleRejectedStatus_last_reason_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleRejectedStatus_total_count_change_get")]
  public static extern uint SampleRejectedStatus_total_count_change_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleRejectedStatus_total_count_change_set")]
  public static extern void SampleRejectedStatus_total_count_change_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleRejectedStatus_total_count_get")]
  public static extern uint SampleRejectedStatus_total_count_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SampleRejectedStatus_total_count_set")]
  public static extern void SampleRejectedStatus_total_count_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusCondition_SWIGUpcast")]
  public static extern global::System.IntPtr StatusCondition_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusCondition_get_entity")]
  public static extern global::System.IntPtr StatusCondition_get_entity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_all")]
  public static extern global::System.IntPtr StatusMask_all();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_data_available")]
  public static extern global::System.IntPtr StatusMask_data_available();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_is_active")]
  public static extern bool StatusMask_is_active(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_liveliness_changed")]
  public static extern global::System.IntPtr StatusMask_liveliness_changed();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_none")]
  public static extern global::System.IntPtr StatusMask_none();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_requested_deadline_missed")]
  public static extern global::System.IntPtr StatusMask_requested_deadline_missed();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_requested_incompatible_qos")]
  public static extern global::System.IntPtr StatusMask_requested_incompatible_qos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_sample_lost")]
  public static extern global::System.IntPtr StatusMask_sample_lost();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_sample_rejected")]
  public static extern global::System.IntPtr StatusMask_sample_rejected();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_StatusMask_subscription_matched")]
  public static extern global::System.IntPtr StatusMask_subscription_matched();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberListener_SWIGUpcast")]
  public static extern global::System.IntPtr SubscriberListener_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberListener_director_connect")]
  public static extern void SubscriberListener_director_connect(global::System.Runtime.InteropServices.HandleRef jarg1, SubscriberListener.SwigDelegateSubscriberListener_0 jarg2, SubscriberListener.SwigDelegateSubscriberListener_1 jarg3, SubscriberListener.SwigDelegateSubscriberListener_2 jarg4, SubscriberListener.SwigDelegateSubscriberListener_3 jarg5, SubscriberListener.SwigDelegateSubscriberListener_4 jarg6, SubscriberListener.SwigDelegateSubscriberListener_5 jarg7, SubscriberListener.SwigDelegateSubscriberListener_6 jarg8, SubscriberListener.SwigDelegateSubscriberListener_7 jarg9);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberListener_on_data_on_readers")]
  public static extern void SubscriberListener_on_data_on_readers(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberListener_on_data_on_readersSwigExplicitSubscriberListener")]
  public static extern void SubscriberListener_on_data_on_readersSwigExplicitSubscriberListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberQos_entity_factory__SWIG_0")]
  public static extern global::System.IntPtr SubscriberQos_entity_factory__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberQos_entity_factory__SWIG_1")]
  public static extern void SubscriberQos_entity_factory__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberQos_group_data__SWIG_0")]
  public static extern global::System.IntPtr SubscriberQos_group_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberQos_group_data__SWIG_1")]
  public static extern void SubscriberQos_group_data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberQos_partition__SWIG_0")]
  public static extern global::System.IntPtr SubscriberQos_partition__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberQos_partition__SWIG_1")]
  public static extern void SubscriberQos_partition__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberQos_presentation__SWIG_0")]
  public static extern global::System.IntPtr SubscriberQos_presentation__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriberQos_presentation__SWIG_1")]
  public static extern void SubscriberQos_presentation__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_SWIGUpcast")]
  public static extern global::System.IntPtr Subscriber_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_begin_access")]
  public static extern int Subscriber_begin_access(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_copy_from_topic_qos")]
  public static extern int Subscriber_copy_from_topic_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader__SWIG_0")]
  public static extern global::System.IntPtr Subscriber_create_datareader__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader__SWIG_1")]
  public static extern global::System.IntPtr Subscriber_create_datareader__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader__SWIG_2")]
  public static extern global::System.IntPtr Subscriber_create_datareader__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader__SWIG_3")]
  public static extern global::System.IntPtr Subscriber_create_datareader__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader__SWIG_4")]
  public static extern global::System.IntPtr Subscriber_create_datareader__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader__SWIG_5")]
  public static extern global::System.IntPtr Subscriber_create_datareader__SWIG_5(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader__SWIG_6")]
  public static extern global::System.IntPtr Subscriber_create_datareader__SWIG_6(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader__SWIG_7")]
  public static extern global::System.IntPtr Subscriber_create_datareader__SWIG_7(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader_with_profile__SWIG_0")]
  public static extern global::System.IntPtr Subscriber_create_datareader_with_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5, global::System.Runtime.InteropServices.HandleRef jarg6);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader_with_profile__SWIG_1")]
  public static extern global::System.IntPtr Subscriber_create_datareader_with_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader_with_profile__SWIG_2")]
  public static extern global::System.IntPtr Subscriber_create_datareader_with_profile__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_create_datareader_with_profile__SWIG_3")]
  public static extern global::System.IntPtr Subscriber_create_datareader_with_profile__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_delete_contained_entities")]
  public static extern int Subscriber_delete_contained_entities(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_delete_datareader")]
  public static extern int Subscriber_delete_datareader(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_enable")]
  public static extern int Subscriber_enable(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_end_access")]
  public static extern int Subscriber_end_access(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_datareader_qos_from_profile__SWIG_0")]
  public static extern int Subscriber_get_datareader_qos_from_profile__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_datareader_qos_from_profile__SWIG_1")]
  public static extern int Subscriber_get_datareader_qos_from_profile__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_datareader_qos_from_xml__SWIG_0")]
  public static extern int Subscriber_get_datareader_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_datareader_qos_from_xml__SWIG_1")]
  public static extern int Subscriber_get_datareader_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_datareader_qos_from_xml__SWIG_2")]
  public static extern int Subscriber_get_datareader_qos_from_xml__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, string jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_datareader_qos_from_xml__SWIG_3")]
  public static extern int Subscriber_get_datareader_qos_from_xml__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, string jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_datareaders__SWIG_0")]
  public static extern int Subscriber_get_datareaders__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_datareaders__SWIG_1")]
  public static extern int Subscriber_get_datareaders__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4, global::System.Runtime.InteropServices.HandleRef jarg5);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_default_datareader_qos__SWIG_0")]
  public static extern global::System.IntPtr Subscriber_get_default_datareader_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_default_datareader_qos__SWIG_1")]
  public static extern int Subscriber_get_default_datareader_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_default_datareader_qos_from_xml__SWIG_0")]
  public static extern int Subscriber_get_default_datareader_qos_from_xml__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_default_datareader_qos_from_xml__SWIG_1")]
  public static extern int Subscriber_get_default_datareader_qos_from_xml__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, global::System.Runtime.InteropServices.HandleRef jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_instance_handle")]
  public static extern global::System.IntPtr Subscriber_get_instance_handle(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_listener")]
  public static extern global::System.IntPtr Subscriber_get_listener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_participant")]
  public static extern global::System.IntPtr Subscriber_get_participant(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_qos__SWIG_0")]
  public static extern global::System.IntPtr Subscriber_get_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_get_qos__SWIG_1")]
  public static extern int Subscriber_get_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_has_datareaders")]
  public static extern bool Subscriber_has_datareaders(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_lookup_datareader")]
  public static extern global::System.IntPtr Subscriber_lookup_datareader(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_notify_datareaders")]
  public static extern int Subscriber_notify_datareaders(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_set_default_datareader_qos")]
  public static extern int Subscriber_set_default_datareader_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_set_listener__SWIG_0")]
  public static extern int Subscriber_set_listener__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_set_listener__SWIG_1")]
  public static extern int Subscriber_set_listener__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Subscriber_set_qos")]
  public static extern int Subscriber_set_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_content_filter_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_content_filter_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_content_filter_set")]
  public static extern void SubscriptionBuiltinTopicData_content_filter_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_data_sharing_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_data_sharing_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_data_sharing_set")]
  public static extern void SubscriptionBuiltinTopicData_data_sharing_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_deadline_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_deadline_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_deadline_set")]
  public static extern void SubscriptionBuiltinTopicData_deadline_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_destination_order_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_destination_order_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_destination_order_set")]
  public static extern void SubscriptionBuiltinTopicData_destination_order_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_disable_positive_acks_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_disable_positive_acks_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_disable_positive_acks_set")]
  public static extern void SubscriptionBuiltinTopicData_disable_positive_acks_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_durability_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_durability_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_durability_set")]
  public static extern void SubscriptionBuiltinTopicData_durability_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_expects_inline_qos_get")]
  public static extern bool SubscriptionBuiltinTopicData_expects_inline_qos_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_expects_inline_qos_set")]
  public static extern void SubscriptionBuiltinTopicData_expects_inline_qos_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_group_data_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_group_data_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_group_data_set")]
  public static extern void SubscriptionBuiltinTopicData_group_data_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_guid_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_guid_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_guid_set")]
  public static extern void SubscriptionBuiltinTopicData_guid_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_key_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_key_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_key_set")]
  public static extern void SubscriptionBuiltinTopicData_key_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_latency_budget_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_latency_budget_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_latency_budget_set")]
  public static extern void SubscriptionBuiltinTopicData_latency_budget_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_lifespan_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_lifespan_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_lifespan_set")]
  public static extern void SubscriptionBuiltinTopicData_lifespan_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_liveliness_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_liveliness_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_liveliness_set")]
  public static extern void SubscriptionBuiltinTopicData_liveliness_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_loopback_transformation_get")]
  public static extern uint SubscriptionBuiltinTopicData_loopback_transformation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_loopback_transformation_set")]
  public static extern void SubscriptionBuiltinTopicData_loopback_transformation_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_ownership_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_ownership_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_ownership_set")]
  public static extern void SubscriptionBuiltinTopicData_ownership_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_participant_guid_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_participant_guid_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_participant_guid_set")]
  public static extern void SubscriptionBuiltinTopicData_participant_guid_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_participant_key_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_participant_key_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_participant_key_set")]
  public static extern void SubscriptionBuiltinTopicData_participant_key_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_partition_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_partition_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_partition_set")]
  public static extern void SubscriptionBuiltinTopicData_partition_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_presentation_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_presentation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_presentation_set")]
  public static extern void SubscriptionBuiltinTopicData_presentation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_reliability_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_reliability_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_reliability_set")]
  public static extern void SubscriptionBuiltinTopicData_reliability_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_remote_locators_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_remote_locators_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_remote_locators_set")]
  public static extern void SubscriptionBuiltinTopicData_remote_locators_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_representation_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_representation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_representation_set")]
  public static extern void SubscriptionBuiltinTopicData_representation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_time_based_filter_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_time_based_filter_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_time_based_filter_set")]
  public static extern void SubscriptionBuiltinTopicData_time_based_filter_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_topic_data_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_topic_data_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_topic_data_set")]
  public static extern void SubscriptionBuiltinTopicData_topic_data_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_topic_kind_get")]
  public static extern int SubscriptionBuiltinTopicData_topic_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_topic_kind_set")]
  public static extern void SubscriptionBuiltinTopicData_topic_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_topic_name_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_topic_name_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_topic_name_set")]
  public static extern void SubscriptionBuiltinTopicData_topic_name_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_type_consistency_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_type_consistency_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_type_consistency_set")]
  public static extern void SubscriptionBuiltinTopicData_type_consistency_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_type_information_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_type_information_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_type_information_set")]
  public static extern void SubscriptionBuiltinTopicData_type_information_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_type_name_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_type_name_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_type_name_set")]
  public static extern void SubscriptionBuiltinTopicData_type_name_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_user_data_get")]
  public static extern global::System.IntPtr SubscriptionBuiltinTopicData_user_data_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionBuiltinTopicData_user_data_set")]
  public static extern void SubscriptionBuiltinTopicData_user_data_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionMatchedStatus_SWIGUpcast")]
  public static extern global::System.IntPtr SubscriptionMatchedStatus_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionMatchedStatus_last_publication_handle_get")]
  public static extern global::System.IntPtr SubscriptionMatchedStatus_last_publication_handle_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_SubscriptionMatchedStatus_last_publication_handle_set")]
  public static extern void SubscriptionMatchedStatus_last_publication_handle_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_PLAIN_ARRAY_LARGE_get")]
  public static extern byte TI_PLAIN_ARRAY_LARGE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_PLAIN_ARRAY_SMALL_get")]
  public static extern byte TI_PLAIN_ARRAY_SMALL_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_PLAIN_MAP_LARGE_get")]
  public static extern byte TI_PLAIN_MAP_LARGE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_PLAIN_MAP_SMALL_get")]
  public static extern byte TI_PLAIN_MAP_SMALL_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_PLAIN_SEQUENCE_LARGE_get")]
  public static extern byte TI_PLAIN_SEQUENCE_LARGE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_PLAIN_SEQUENCE_SMALL_get")]
  public static extern byte TI_PLAIN_SEQUENCE_SMALL_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_STRING16_LARGE_get")]
  public static extern byte TI_STRING16_LARGE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_STRING16_SMALL_get")]
  public static extern byte TI_STRING16_SMALL_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_STRING8_LARGE_get")]
  public static extern byte TI_STRING8_LARGE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_STRING8_SMALL_get")]
  public static extern byte TI_STRING8_SMALL_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TI_STRONGLY_CONNECTED_COMPONENT_get")]
  public static extern byte TI_STRONGLY_CONNECTED_COMPONENT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_ALIAS_get")]
  public static extern byte TK_ALIAS_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_ANNOTATION_get")]
  public static extern byte TK_ANNOTATION_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_ARRAY_get")]
  public static extern byte TK_ARRAY_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_BITMASK_get")]
  public static extern byte TK_BITMASK_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_BITSET_get")]
  public static extern byte TK_BITSET_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_BOOLEAN_get")]
  public static extern byte TK_BOOLEAN_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_BYTE_get")]
  public static extern byte TK_BYTE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_CHAR16_get")]
  public static extern byte TK_CHAR16_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_CHAR8_get")]
  public static extern byte TK_CHAR8_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_ENUM_get")]
  public static extern byte TK_ENUM_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_FLOAT128_get")]
  public static extern byte TK_FLOAT128_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_FLOAT32_get")]
  public static extern byte TK_FLOAT32_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_FLOAT64_get")]
  public static extern byte TK_FLOAT64_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_INT16_get")]
  public static extern byte TK_INT16_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_INT32_get")]
  public static extern byte TK_INT32_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_INT64_get")]
  public static extern byte TK_INT64_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_INT8_get")]
  public static extern byte TK_INT8_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_MAP_get")]
  public static extern byte TK_MAP_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_NONE_get")]
  public static extern byte TK_NONE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_SEQUENCE_get")]
  public static extern byte TK_SEQUENCE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_STRING16_get")]
  public static extern byte TK_STRING16_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_STRING8_get")]
  public static extern byte TK_STRING8_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_STRUCTURE_get")]
  public static extern byte TK_STRUCTURE_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_UINT16_get")]
  public static extern byte TK_UINT16_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_UINT32_get")]
  public static extern byte TK_UINT32_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_UINT64_get")]
  public static extern byte TK_UINT64_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_UINT8_get")]
  public static extern byte TK_UINT8_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TK_UNION_get")]
  public static extern byte TK_UNION_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TOPIC_QOS_DEFAULT_get")]
  public static extern global::System.IntPtr TOPIC_QOS_DEFAULT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TYPE_NAME_MAX_LENGTH_get")]
  public static extern int TYPE_NAME_MAX_LENGTH_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ThreadSettings_affinity_get")]
  public static extern ulong ThreadSettings_affinity_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ThreadSettings_affinity_set")]
  public static extern void ThreadSettings_affinity_set(global::System.Runtime.InteropServices.HandleRef jarg1, ulong jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ThreadSettings_priority_get")]
  public static extern int ThreadSettings_priority_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ThreadSettings_priority_set")]
  public static extern void ThreadSettings_priority_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ThreadSettings_scheduling_policy_get")]
  public static extern int ThreadSettings_scheduling_policy_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ThreadSettings_scheduling_policy_set")]
  public static extern void ThreadSettings_scheduling_policy_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ThreadSettings_stack_size_get")]
  public static extern int ThreadSettings_stack_size_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ThreadSettings_stack_size_set")]
  public static extern void ThreadSettings_stack_size_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TimeBasedFilterQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr TimeBasedFilterQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TimeBasedFilterQosPolicy_clear")]
  public static extern void TimeBasedFilterQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TimeBasedFilterQosPolicy_minimum_separation_get")]
  public static extern global::System.IntPtr TimeBasedFilterQosPolicy_minimum_separation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TimeBasedFilterQosPolicy_minimum_separation_set")]
  public static extern void TimeBasedFilterQosPolicy_minimum_separation_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_Addition")]
  public static extern global::System.IntPtr Time_t_Addition(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_Equals")]
  public static extern bool Time_t_Equals(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_GreaterThan")]
  public static extern bool Time_t_GreaterThan(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_GreaterThanEq")]
  public static extern bool Time_t_GreaterThanEq(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_INFINITE_NANOSECONDS_get")]
  public static extern uint Time_t_INFINITE_NANOSECONDS_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_INFINITE_SECONDS_get")]
  public static extern int Time_t_INFINITE_SECONDS_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_LessThan")]
  public static extern bool Time_t_LessThan(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_LessThanEq")]
  public static extern bool Time_t_LessThanEq(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_Subtract")]
  public static extern global::System.IntPtr Time_t_Subtract(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_fraction__SWIG_0")]
  public static extern void Time_t_fraction__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_fraction__SWIG_1")]
  public static extern uint Time_t_fraction__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_is_infinite")]
  public static extern bool Time_t_is_infinite(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_nanosec_get")]
  public static extern uint Time_t_nanosec_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_nanosec_set")]
  public static extern void Time_t_nanosec_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_now")]
  public static extern void Time_t_now(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_seconds_get")]
  public static extern int Time_t_seconds_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_seconds_set")]
  public static extern void Time_t_seconds_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Time_t_to_ns")]
  public static extern long Time_t_to_ns(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr TopicDataQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_calculate_serialized_size")]
  public static extern uint TopicDataType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, short jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_compute_key__SWIG_0")]
  public static extern bool TopicDataType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_compute_key__SWIG_1")]
  public static extern bool TopicDataType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_compute_key__SWIG_2")]
  public static extern bool TopicDataType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_compute_key__SWIG_3")]
  public static extern bool TopicDataType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_construct_sample")]
  public static extern bool TopicDataType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_create_data")]
  public static extern global::System.IntPtr TopicDataType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_delete_data")]
  public static extern void TopicDataType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_deserialize")]
  public static extern bool TopicDataType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_get_name")]
  public static extern string TopicDataType_get_name(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_is_bounded")]
  public static extern bool TopicDataType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_is_compute_key_provided_get")]
  public static extern bool TopicDataType_is_compute_key_provided_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_is_compute_key_provided_set")]
  public static extern void TopicDataType_is_compute_key_provided_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_is_plain")]
  public static extern bool TopicDataType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, short jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_max_serialized_type_size_get")]
  public static extern uint TopicDataType_max_serialized_type_size_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_max_serialized_type_size_set")]
  public static extern void TopicDataType_max_serialized_type_size_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_register_type_object_representation")]
  public static extern void TopicDataType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_serialize")]
  public static extern bool TopicDataType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, short jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_set_name__SWIG_0")]
  public static extern void TopicDataType_set_name__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_set_name__SWIG_1")]
  public static extern void TopicDataType_set_name__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDataType_type_identifiers")]
  public static extern global::System.IntPtr TopicDataType_type_identifiers(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDescription_get_impl")]
  public static extern global::System.IntPtr TopicDescription_get_impl(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDescription_get_name")]
  public static extern string TopicDescription_get_name(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDescription_get_participant")]
  public static extern global::System.IntPtr TopicDescription_get_participant(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicDescription_get_type_name")]
  public static extern string TopicDescription_get_type_name(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicListener_director_connect")]
  public static extern void TopicListener_director_connect(global::System.Runtime.InteropServices.HandleRef jarg1, TopicListener.SwigDelegateTopicListener_0 jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicListener_on_inconsistent_topic")]
  public static extern void TopicListener_on_inconsistent_topic(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TopicListener_on_inconsistent_topicSwigExplicitTopicListener")]
  public static extern void TopicListener_on_inconsistent_topicSwigExplicitTopicListener(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_SWIGUpcast")]
  public static extern global::System.IntPtr Topic_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_get_impl")]
  public static extern global::System.IntPtr Topic_get_impl(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_get_listener")]
  public static extern global::System.IntPtr Topic_get_listener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_get_participant")]
  public static extern global::System.IntPtr Topic_get_participant(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_get_qos__SWIG_0")]
  public static extern global::System.IntPtr Topic_get_qos__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_get_qos__SWIG_1")]
  public static extern int Topic_get_qos__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_set_listener__SWIG_0")]
  public static extern int Topic_set_listener__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_set_listener__SWIG_1")]
  public static extern int Topic_set_listener__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_Topic_set_qos")]
  public static extern int Topic_set_qos(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TransportPriorityQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr TransportPriorityQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TransportPriorityQosPolicy_clear")]
  public static extern void TransportPriorityQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TransportPriorityQosPolicy_value_get")]
  public static extern uint TransportPriorityQosPolicy_value_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TransportPriorityQosPolicy_value_set")]
  public static extern void TransportPriorityQosPolicy_value_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr TypeConsistencyEnforcementQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_clear")]
  public static extern void TypeConsistencyEnforcementQosPolicy_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_force_type_validation_get")]
  public static extern bool TypeConsistencyEnforcementQosPolicy_m_force_type_validation_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_force_type_validation_set")]
  public static extern void TypeConsistencyEnforcementQosPolicy_m_force_type_validation_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_ignore_member_names_get")]
  public static extern bool TypeConsistencyEnforcementQosPolicy_m_ignore_member_names_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_ignore_member_names_set")]
  public static extern void TypeConsistencyEnforcementQosPolicy_m_ignore_member_names_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_ignore_sequence_bounds_get")]
  public static extern bool TypeConsistencyEnforcementQosPolicy_m_ignore_sequence_bounds_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_ignore_sequence_bounds_set")]
  public static extern void TypeConsistencyEnforcementQosPolicy_m_ignore_sequence_bounds_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_ignore_string_bounds_get")]
  public static extern bool TypeConsistencyEnforcementQosPolicy_m_ignore_string_bounds_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_ignore_string_bounds_set")]
  public static extern void TypeConsistencyEnforcementQosPolicy_m_ignore_string_bounds_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_kind_get")]
  public static extern int TypeConsistencyEnforcementQosPolicy_m_kind_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_kind_set")]
  public static extern void TypeConsistencyEnforcementQosPolicy_m_kind_set(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_prevent_type_widening_get")]
  public static extern bool TypeConsistencyEnforcementQosPolicy_m_prevent_type_widening_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeConsistencyEnforcementQosPolicy_m_prevent_type_widening_set")]
  public static extern void TypeConsistencyEnforcementQosPolicy_m_prevent_type_widening_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeFlagMinimalMask_get")]
  public static extern ushort TypeFlagMinimalMask_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeIdV1_SWIGUpcast")]
  public static extern global::System.IntPtr TypeIdV1_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeIdV1_clear")]
  public static extern void TypeIdV1_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeIdV1_get")]
  public static extern global::System.IntPtr TypeIdV1_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeIdV1_m_type_identifier_get")]
  public static extern global::System.IntPtr TypeIdV1_m_type_identifier_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeIdV1_m_type_identifier_set")]
  public static extern void TypeIdV1_m_type_identifier_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeInformationParameter_SWIGUpcast")]
  public static extern global::System.IntPtr TypeInformationParameter_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeInformationParameter_assigned__SWIG_0")]
  public static extern bool TypeInformationParameter_assigned__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeInformationParameter_assigned__SWIG_1")]
  public static extern void TypeInformationParameter_assigned__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeInformationParameter_clear")]
  public static extern void TypeInformationParameter_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeInformationParameter_type_information_get")]
  public static extern global::System.IntPtr TypeInformationParameter_type_information_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeInformationParameter_type_information_set")]
  public static extern void TypeInformationParameter_type_information_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeInformation_Equals")]
  public static extern bool TypeInformation_Equals(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeObjectV1_SWIGUpcast")]
  public static extern global::System.IntPtr TypeObjectV1_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeObjectV1_clear")]
  public static extern void TypeObjectV1_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeObjectV1_get")]
  public static extern global::System.IntPtr TypeObjectV1_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeObjectV1_m_type_object_get")]
  public static extern global::System.IntPtr TypeObjectV1_m_type_object_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeObjectV1_m_type_object_set")]
  public static extern void TypeObjectV1_m_type_object_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_SWIGUpcast")]
  public static extern global::System.IntPtr TypeSupport_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_calculate_serialized_size")]
  public static extern uint TypeSupport_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, short jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_compute_key__SWIG_0")]
  public static extern bool TypeSupport_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_compute_key__SWIG_1")]
  public static extern bool TypeSupport_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_compute_key__SWIG_2")]
  public static extern bool TypeSupport_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_compute_key__SWIG_3")]
  public static extern bool TypeSupport_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_create_data")]
  public static extern global::System.IntPtr TypeSupport_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_delete_data")]
  public static extern void TypeSupport_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_deserialize")]
  public static extern bool TypeSupport_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_empty")]
  public static extern bool TypeSupport_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_get_type_name")]
  public static extern string TypeSupport_get_type_name(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_is_bounded")]
  public static extern bool TypeSupport_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_is_plain")]
  public static extern bool TypeSupport_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, short jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_register_type__SWIG_0")]
  public static extern int TypeSupport_register_type__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_register_type__SWIG_1")]
  public static extern int TypeSupport_register_type__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, string jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_serialize")]
  public static extern bool TypeSupport_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, short jarg4);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_TypeSupport_set")]
  public static extern void TypeSupport_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_UserAllocatedSequence_SWIGUpcast")]
  public static extern global::System.IntPtr UserAllocatedSequence_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_UserDataQosPolicy_SWIGUpcast")]
  public static extern global::System.IntPtr UserDataQosPolicy_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_VariableLengthDataLimits_max_datasharing_domains_get")]
  public static extern uint VariableLengthDataLimits_max_datasharing_domains_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_VariableLengthDataLimits_max_datasharing_domains_set")]
  public static extern void VariableLengthDataLimits_max_datasharing_domains_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_VariableLengthDataLimits_max_partitions_get")]
  public static extern uint VariableLengthDataLimits_max_partitions_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_VariableLengthDataLimits_max_partitions_set")]
  public static extern void VariableLengthDataLimits_max_partitions_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_VariableLengthDataLimits_max_properties_get")]
  public static extern uint VariableLengthDataLimits_max_properties_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_VariableLengthDataLimits_max_properties_set")]
  public static extern void VariableLengthDataLimits_max_properties_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_VariableLengthDataLimits_max_user_data_get")]
  public static extern uint VariableLengthDataLimits_max_user_data_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_VariableLengthDataLimits_max_user_data_set")]
  public static extern void VariableLengthDataLimits_max_user_data_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_Add")]
  public static extern void ViewStateKindVector_Add(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_AddRange")]
  public static extern void ViewStateKindVector_AddRange(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_Clear")]
  public static extern void ViewStateKindVector_Clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_GetRange")]
  public static extern global::System.IntPtr ViewStateKindVector_GetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_Insert")]
  public static extern void ViewStateKindVector_Insert(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, ushort jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_InsertRange")]
  public static extern void ViewStateKindVector_InsertRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_RemoveAt")]
  public static extern void ViewStateKindVector_RemoveAt(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_RemoveRange")]
  public static extern void ViewStateKindVector_RemoveRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_Repeat")]
  public static extern global::System.IntPtr ViewStateKindVector_Repeat(ushort jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_Reverse__SWIG_0")]
  public static extern void ViewStateKindVector_Reverse__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_Reverse__SWIG_1")]
  public static extern void ViewStateKindVector_Reverse__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_SetRange")]
  public static extern void ViewStateKindVector_SetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_capacity")]
  public static extern uint ViewStateKindVector_capacity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_empty")]
  public static extern bool ViewStateKindVector_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_getitem")]
  public static extern int ViewStateKindVector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_getitemcopy")]
  public static extern int ViewStateKindVector_getitemcopy(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_reserve")]
  public static extern void ViewStateKindVector_reserve(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_setitem")]
  public static extern void ViewStateKindVector_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, ushort jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ViewStateKindVector_size")]
  public static extern uint ViewStateKindVector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WaitSet_attach_condition")]
  public static extern int WaitSet_attach_condition(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WaitSet_detach_condition")]
  public static extern int WaitSet_detach_condition(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WaitSet_get_conditions")]
  public static extern int WaitSet_get_conditions(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WaitSet_wait")]
  public static extern int WaitSet_wait(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_SWIGUpcast")]
  public static extern global::System.IntPtr WireProtocolConfigQos_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_builtin_get")]
  public static extern global::System.IntPtr WireProtocolConfigQos_builtin_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_builtin_set")]
  public static extern void WireProtocolConfigQos_builtin_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_clear")]
  public static extern void WireProtocolConfigQos_clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_default_external_unicast_locators_get")]
  public static extern global::System.IntPtr WireProtocolConfigQos_default_external_unicast_locators_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_default_external_unicast_locators_set")]
  public static extern void WireProtocolConfigQos_default_external_unicast_locators_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_default_multicast_locator_list_get")]
  public static extern global::System.IntPtr WireProtocolConfigQos_default_multicast_locator_list_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_default_multicast_locator_list_set")]
  public static extern void WireProtocolConfigQos_default_multicast_locator_list_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_default_unicast_locator_list_get")]
  public static extern global::System.IntPtr WireProtocolConfigQos_default_unicast_locator_list_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_default_unicast_locator_list_set")]
  public static extern void WireProtocolConfigQos_default_unicast_locator_list_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_ignore_non_matching_locators_get")]
  public static extern bool WireProtocolConfigQos_ignore_non_matching_locators_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_ignore_non_matching_locators_set")]
  public static extern void WireProtocolConfigQos_ignore_non_matching_locators_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_participant_id_get")]
  public static extern int WireProtocolConfigQos_participant_id_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_participant_id_set")]
  public static extern void WireProtocolConfigQos_participant_id_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_port_get")]
  public static extern global::System.IntPtr WireProtocolConfigQos_port_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_port_set")]
  public static extern void WireProtocolConfigQos_port_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_prefix_get")]
  public static extern global::System.IntPtr WireProtocolConfigQos_prefix_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WireProtocolConfigQos_prefix_set")]
  public static extern void WireProtocolConfigQos_prefix_set(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_WRITE_PARAM_DEFAULT_get")]
  public static extern global::System.IntPtr WriteParams_WRITE_PARAM_DEFAULT_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_WRITE_PARAM_DEFAULT_set")]
  public static extern void WriteParams_WRITE_PARAM_DEFAULT_set(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_get_related_sample_identity")]
  public static extern global::System.IntPtr WriteParams_get_related_sample_identity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_get_sample_identity")]
  public static extern global::System.IntPtr WriteParams_get_sample_identity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_get_source_timestamp__SWIG_0")]
  public static extern global::System.IntPtr WriteParams_get_source_timestamp__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_get_source_timestamp__SWIG_1")]
  public static extern global::System.IntPtr WriteParams_get_source_timestamp__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_related_sample_identity__SWIG_0")]
  public static extern global::System.IntPtr WriteParams_related_sample_identity__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_related_sample_identity__SWIG_1")]
  public static extern global::System.IntPtr WriteParams_related_sample_identity__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_sample_identity__SWIG_0")]
  public static extern global::System.IntPtr WriteParams_sample_identity__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_sample_identity__SWIG_1")]
  public static extern global::System.IntPtr WriteParams_sample_identity__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_source_timestamp__SWIG_0")]
  public static extern global::System.IntPtr WriteParams_source_timestamp__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_source_timestamp__SWIG_1")]
  public static extern global::System.IntPtr WriteParams_source_timestamp__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriteParams_write_params_default")]
  public static extern global::System.IntPtr WriteParams_write_params_default();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriterDataLifecycleQosPolicy_Equals")]
  public static extern bool WriterDataLifecycleQosPolicy_Equals(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriterDataLifecycleQosPolicy_autodispose_unregistered_instances_get")]
  public static extern bool WriterDataLifecycleQosPolicy_autodispose_unregistered_instances_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_WriterDataLifecycleQosPolicy_autodispose_unregistered_instances_set")]
  public static extern void WriterDataLifecycleQosPolicy_autodispose_unregistered_instances_set(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_RTPSParticipant_get")]
  public static extern global::System.IntPtr c_EntityId_RTPSParticipant_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_ReaderLiveliness_get")]
  public static extern global::System.IntPtr c_EntityId_ReaderLiveliness_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_SEDPPubReader_get")]
  public static extern global::System.IntPtr c_EntityId_SEDPPubReader_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_SEDPPubWriter_get")]
  public static extern global::System.IntPtr c_EntityId_SEDPPubWriter_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_SEDPSubReader_get")]
  public static extern global::System.IntPtr c_EntityId_SEDPSubReader_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_SEDPSubWriter_get")]
  public static extern global::System.IntPtr c_EntityId_SEDPSubWriter_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_SPDPReader_get")]
  public static extern global::System.IntPtr c_EntityId_SPDPReader_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_SPDPWriter_get")]
  public static extern global::System.IntPtr c_EntityId_SPDPWriter_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_TypeLookup_reply_reader_get")]
  public static extern global::System.IntPtr c_EntityId_TypeLookup_reply_reader_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_TypeLookup_reply_writer_get")]
  public static extern global::System.IntPtr c_EntityId_TypeLookup_reply_writer_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_TypeLookup_request_reader_get")]
  public static extern global::System.IntPtr c_EntityId_TypeLookup_request_reader_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_TypeLookup_request_writer_get")]
  public static extern global::System.IntPtr c_EntityId_TypeLookup_request_writer_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_Unknown_get")]
  public static extern global::System.IntPtr c_EntityId_Unknown_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_EntityId_WriterLiveliness_get")]
  public static extern global::System.IntPtr c_EntityId_WriterLiveliness_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_GuidPrefix_Unknown_get")]
  public static extern global::System.IntPtr c_GuidPrefix_Unknown_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_Guid_Unknown_get")]
  public static extern global::System.IntPtr c_Guid_Unknown_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_InstanceHandle_Unknown_get")]
  public static extern global::System.IntPtr c_InstanceHandle_Unknown_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_ProtocolVersion_2_0_get")]
  public static extern global::System.IntPtr c_ProtocolVersion_2_0_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_ProtocolVersion_2_1_get")]
  public static extern global::System.IntPtr c_ProtocolVersion_2_1_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_ProtocolVersion_2_2_get")]
  public static extern global::System.IntPtr c_ProtocolVersion_2_2_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_ProtocolVersion_2_3_get")]
  public static extern global::System.IntPtr c_ProtocolVersion_2_3_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_ProtocolVersion_get")]
  public static extern global::System.IntPtr c_ProtocolVersion_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_RTPSTimeInfinite_get")]
  public static extern global::System.IntPtr c_RTPSTimeInfinite_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_RTPSTimeInvalid_get")]
  public static extern global::System.IntPtr c_RTPSTimeInvalid_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_RTPSTimeZero_get")]
  public static extern global::System.IntPtr c_RTPSTimeZero_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_SequenceNumber_Unknown_get")]
  public static extern global::System.IntPtr c_SequenceNumber_Unknown_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_TimeInfinite_get")]
  public static extern global::System.IntPtr c_TimeInfinite_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_TimeInvalid_get")]
  public static extern global::System.IntPtr c_TimeInvalid_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_TimeZero_get")]
  public static extern global::System.IntPtr c_TimeZero_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_VendorId_Unknown_get")]
  public static extern global::System.IntPtr c_VendorId_Unknown_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_VendorId_eProsima_get")]
  public static extern global::System.IntPtr c_VendorId_eProsima_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_VendorId_opendds_get")]
  public static extern global::System.IntPtr c_VendorId_opendds_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_VendorId_rti_connext_get")]
  public static extern global::System.IntPtr c_VendorId_rti_connext_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_c_default_RTPSParticipantAllocationAttributes_get")]
  public static extern global::System.IntPtr c_default_RTPSParticipantAllocationAttributes_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_BaseStatus")]
  public static extern void delete_BaseStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_BuiltinAttributes")]
  public static extern void delete_BuiltinAttributes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_BuiltinTopicKey_t")]
  public static extern void delete_BuiltinTopicKey_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Condition")]
  public static extern void delete_Condition(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ConditionSeq")]
  public static extern void delete_ConditionSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ContentFilterProperty")]
  public static extern void delete_ContentFilterProperty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ContentFilterProperty_AllocationConfiguration")]
  public static extern void delete_ContentFilterProperty_AllocationConfiguration(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ContentFilteredTopic")]
  public static extern void delete_ContentFilteredTopic(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataReader")]
  public static extern void delete_DataReader(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataReaderListener")]
  public static extern void delete_DataReaderListener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataReaderQos")]
  public static extern void delete_DataReaderQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataReaderVector")]
  public static extern void delete_DataReaderVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataRepresentationIdVector")]
  public static extern void delete_DataRepresentationIdVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataRepresentationQosPolicy")]
  public static extern void delete_DataRepresentationQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataSharingQosPolicy")]
  public static extern void delete_DataSharingQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataWriter")]
  public static extern void delete_DataWriter(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataWriterListener")]
  public static extern void delete_DataWriterListener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataWriterQos")]
  public static extern void delete_DataWriterQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DataWriterVector")]
  public static extern void delete_DataWriterVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DeadlineMissedStatus")]
  public static extern void delete_DeadlineMissedStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DeadlineQosPolicy")]
  public static extern void delete_DeadlineQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DestinationOrderQosPolicy")]
  public static extern void delete_DestinationOrderQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DisablePositiveACKsQosPolicy")]
  public static extern void delete_DisablePositiveACKsQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DiscoverySettings")]
  public static extern void delete_DiscoverySettings(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DomainEntity")]
  public static extern void delete_DomainEntity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DomainParticipantExtendedQos")]
  public static extern void delete_DomainParticipantExtendedQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DomainParticipantFactoryQos")]
  public static extern void delete_DomainParticipantFactoryQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DomainParticipantListener")]
  public static extern void delete_DomainParticipantListener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DomainParticipantQos")]
  public static extern void delete_DomainParticipantQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DomainParticipantVector")]
  public static extern void delete_DomainParticipantVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DurabilityQosPolicy")]
  public static extern void delete_DurabilityQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_DurabilityServiceQosPolicy")]
  public static extern void delete_DurabilityServiceQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Duration_t")]
  public static extern void delete_Duration_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Entity")]
  public static extern void delete_Entity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_EntityFactoryQosPolicy")]
  public static extern void delete_EntityFactoryQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_EntityId_t")]
  public static extern void delete_EntityId_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_FilterSampleInfo")]
  public static extern void delete_FilterSampleInfo(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_FlowControllerDescriptorList")]
  public static extern void delete_FlowControllerDescriptorList(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_GUID_t")]
  public static extern void delete_GUID_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_GenericDataQosPolicy")]
  public static extern void delete_GenericDataQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_GroupDataQosPolicy")]
  public static extern void delete_GroupDataQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_GuardCondition")]
  public static extern void delete_GuardCondition(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_GuidPrefix_t")]
  public static extern void delete_GuidPrefix_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_HistoryQosPolicy")]
  public static extern void delete_HistoryQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_IContentFilter")]
  public static extern void delete_IContentFilter(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_IContentFilterFactory")]
  public static extern void delete_IContentFilterFactory(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_IncompatibleQosStatus")]
  public static extern void delete_IncompatibleQosStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_InconsistentTopicStatus")]
  public static extern void delete_InconsistentTopicStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_InitialAnnouncementConfig")]
  public static extern void delete_InitialAnnouncementConfig(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_InstanceHandleValue_t")]
  public static extern void delete_InstanceHandleValue_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_InstanceHandleVector")]
  public static extern void delete_InstanceHandleVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_InstanceHandle_t")]
  public static extern void delete_InstanceHandle_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_InstanceStateKindVector")]
  public static extern void delete_InstanceStateKindVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_LatencyBudgetQosPolicy")]
  public static extern void delete_LatencyBudgetQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_LibrarySettings")]
  public static extern void delete_LibrarySettings(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_LifespanQosPolicy")]
  public static extern void delete_LifespanQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_LivelinessChangedStatus")]
  public static extern void delete_LivelinessChangedStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_LivelinessQosPolicy")]
  public static extern void delete_LivelinessQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_LoanableCollection")]
  public static extern void delete_LoanableCollection(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_LocatorList")]
  public static extern void delete_LocatorList(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Locator_t")]
  public static extern void delete_Locator_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Locator_tResourceLimitedVector")]
  public static extern void delete_Locator_tResourceLimitedVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_MatchedStatus")]
  public static extern void delete_MatchedStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_OctetResourceLimitedVector")]
  public static extern void delete_OctetResourceLimitedVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_OfferedDeadlineMissedStatus")]
  public static extern void delete_OfferedDeadlineMissedStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_OwnershipQosPolicy")]
  public static extern void delete_OwnershipQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_OwnershipStrengthQosPolicy")]
  public static extern void delete_OwnershipStrengthQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PDPFactory")]
  public static extern void delete_PDPFactory(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterDomainId_t")]
  public static extern void delete_ParameterDomainId_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterEntityId_t")]
  public static extern void delete_ParameterEntityId_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterGuid_t")]
  public static extern void delete_ParameterGuid_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterIP4Address_t")]
  public static extern void delete_ParameterIP4Address_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterKey_t")]
  public static extern void delete_ParameterKey_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterLocator_t")]
  public static extern void delete_ParameterLocator_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterNetworkConfigSet_t")]
  public static extern void delete_ParameterNetworkConfigSet_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterPort_t")]
  public static extern void delete_ParameterPort_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterProductVersion_t")]
  public static extern void delete_ParameterProductVersion_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterPropertyList_t")]
  public static extern void delete_ParameterPropertyList_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterPropertyList_t_const_iterator")]
  public static extern void delete_ParameterPropertyList_t_const_iterator(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterPropertyList_t_iterator")]
  public static extern void delete_ParameterPropertyList_t_iterator(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParameterProperty_t")]
  public static extern void delete_ParameterProperty_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Parameter_t")]
  public static extern void delete_Parameter_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParticipantBuiltinTopicData")]
  public static extern void delete_ParticipantBuiltinTopicData(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParticipantResourceLimitsQos")]
  public static extern void delete_ParticipantResourceLimitsQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ParticipantType")]
  public static extern void delete_ParticipantType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PartitionQosPolicy")]
  public static extern void delete_PartitionQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PartitionQosPolicy_PartitionQosPolicy_const_iterator")]
  public static extern void delete_PartitionQosPolicy_PartitionQosPolicy_const_iterator(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Partition_t")]
  public static extern void delete_Partition_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PortParameters")]
  public static extern void delete_PortParameters(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PresentationQosPolicy")]
  public static extern void delete_PresentationQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ProductVersion_t")]
  public static extern void delete_ProductVersion_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Property")]
  public static extern void delete_Property(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PropertyPolicyQos")]
  public static extern void delete_PropertyPolicyQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ProtocolVersion_t")]
  public static extern void delete_ProtocolVersion_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PublicationBuiltinTopicData")]
  public static extern void delete_PublicationBuiltinTopicData(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PublicationMatchedStatus")]
  public static extern void delete_PublicationMatchedStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PublishModeQosPolicy")]
  public static extern void delete_PublishModeQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PublisherListener")]
  public static extern void delete_PublisherListener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_PublisherQos")]
  public static extern void delete_PublisherQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_QosPolicy")]
  public static extern void delete_QosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_QosPolicyCountSeq")]
  public static extern void delete_QosPolicyCountSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RTPSEndpointQos")]
  public static extern void delete_RTPSEndpointQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RTPSParticipantAllocationAttributes")]
  public static extern void delete_RTPSParticipantAllocationAttributes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RTPSReliableReaderQos")]
  public static extern void delete_RTPSReliableReaderQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RTPSReliableWriterQos")]
  public static extern void delete_RTPSReliableWriterQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RTPSTime_t")]
  public static extern void delete_RTPSTime_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ReadCondition")]
  public static extern void delete_ReadCondition(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ReaderDataLifecycleQosPolicy")]
  public static extern void delete_ReaderDataLifecycleQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ReaderQos")]
  public static extern void delete_ReaderQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ReaderResourceLimitsQos")]
  public static extern void delete_ReaderResourceLimitsQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ReaderTimes")]
  public static extern void delete_ReaderTimes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ReliabilityQosPolicy")]
  public static extern void delete_ReliabilityQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RemoteLocatorList")]
  public static extern void delete_RemoteLocatorList(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RemoteLocatorsAllocationAttributes")]
  public static extern void delete_RemoteLocatorsAllocationAttributes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ReplierQos")]
  public static extern void delete_ReplierQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RequestedDeadlineMissedStatus")]
  public static extern void delete_RequestedDeadlineMissedStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_RequesterQos")]
  public static extern void delete_RequesterQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ResourceLimitedContainerConfig")]
  public static extern void delete_ResourceLimitedContainerConfig(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ResourceLimitsQosPolicy")]
  public static extern void delete_ResourceLimitsQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SampleIdentity")]
  public static extern void delete_SampleIdentity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SampleInfo")]
  public static extern void delete_SampleInfo(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SampleInfoSeq")]
  public static extern void delete_SampleInfoSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SampleLostStatus")]
  public static extern void delete_SampleLostStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SampleRejectedStatus")]
  public static extern void delete_SampleRejectedStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SampleStateKindVector")]
  public static extern void delete_SampleStateKindVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SendBuffersAllocationAttributes")]
  public static extern void delete_SendBuffersAllocationAttributes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SequenceNumber_t")]
  public static extern void delete_SequenceNumber_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SerializedPayload_t")]
  public static extern void delete_SerializedPayload_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SimpleEDPAttributes")]
  public static extern void delete_SimpleEDPAttributes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_StatusCondition")]
  public static extern void delete_StatusCondition(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_StatusMask")]
  public static extern void delete_StatusMask(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_StringVector")]
  public static extern void delete_StringVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SubscriberListener")]
  public static extern void delete_SubscriberListener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SubscriberQos")]
  public static extern void delete_SubscriberQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SubscriptionBuiltinTopicData")]
  public static extern void delete_SubscriptionBuiltinTopicData(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_SubscriptionMatchedStatus")]
  public static extern void delete_SubscriptionMatchedStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ThreadSettings")]
  public static extern void delete_ThreadSettings(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TimeBasedFilterQosPolicy")]
  public static extern void delete_TimeBasedFilterQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_Time_t")]
  public static extern void delete_Time_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TopicDataQosPolicy")]
  public static extern void delete_TopicDataQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TopicDataType")]
  public static extern void delete_TopicDataType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TopicDataTypeShrPtr")]
  public static extern void delete_TopicDataTypeShrPtr(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TopicListener")]
  public static extern void delete_TopicListener(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TopicQos")]
  public static extern void delete_TopicQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TransportConfigQos")]
  public static extern void delete_TransportConfigQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TransportPriorityQosPolicy")]
  public static extern void delete_TransportPriorityQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TypeConsistencyEnforcementQosPolicy")]
  public static extern void delete_TypeConsistencyEnforcementQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TypeIdV1")]
  public static extern void delete_TypeIdV1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TypeInformation")]
  public static extern void delete_TypeInformation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TypeInformationParameter")]
  public static extern void delete_TypeInformationParameter(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TypeObjectV1")]
  public static extern void delete_TypeObjectV1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_TypeSupport")]
  public static extern void delete_TypeSupport(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_UserAllocatedSequence")]
  public static extern void delete_UserAllocatedSequence(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_UserDataQosPolicy")]
  public static extern void delete_UserDataQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_VariableLengthDataLimits")]
  public static extern void delete_VariableLengthDataLimits(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_ViewStateKindVector")]
  public static extern void delete_ViewStateKindVector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_WaitSet")]
  public static extern void delete_WaitSet(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_WireProtocolConfigQos")]
  public static extern void delete_WireProtocolConfigQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_WriteParams")]
  public static extern void delete_WriteParams(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_WriterDataLifecycleQosPolicy")]
  public static extern void delete_WriterDataLifecycleQosPolicy(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_WriterQos")]
  public static extern void delete_WriterQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_WriterResourceLimitsQos")]
  public static extern void delete_WriterResourceLimitsQos(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_WriterTimes")]
  public static extern void delete_WriterTimes(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_fixed_string_255")]
  public static extern void delete_fixed_string_255(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_delete_nullopt_t")]
  public static extern void delete_nullopt_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ds_server_virtual_reader_get")]
  public static extern global::System.IntPtr ds_server_virtual_reader_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_ds_server_virtual_writer_get")]
  public static extern global::System.IntPtr ds_server_virtual_writer_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_fixed_string_255_to_string")]
  public static extern string fixed_string_255_to_string(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_get_server_client_default_guidPrefix")]
  public static extern bool get_server_client_default_guidPrefix(int jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_has_statistics")]
  public static extern bool has_statistics();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_iHandle2GUID__SWIG_0")]
  public static extern void iHandle2GUID__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_iHandle2GUID__SWIG_1")]
  public static extern global::System.IntPtr iHandle2GUID__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_BaseStatus")]
  public static extern global::System.IntPtr new_BaseStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ConditionSeq")]
  public static extern global::System.IntPtr new_ConditionSeq();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataReaderListener")]
  public static extern global::System.IntPtr new_DataReaderListener();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataReaderQos")]
  public static extern global::System.IntPtr new_DataReaderQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataSharingQosPolicy__SWIG_0")]
  public static extern global::System.IntPtr new_DataSharingQosPolicy__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataSharingQosPolicy__SWIG_1")]
  public static extern global::System.IntPtr new_DataSharingQosPolicy__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataWriterListener")]
  public static extern global::System.IntPtr new_DataWriterListener();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataWriterQos")]
  public static extern global::System.IntPtr new_DataWriterQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataWriterVector__SWIG_0")]
  public static extern global::System.IntPtr new_DataWriterVector__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataWriterVector__SWIG_1")]
  public static extern global::System.IntPtr new_DataWriterVector__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DataWriterVector__SWIG_2")]
  public static extern global::System.IntPtr new_DataWriterVector__SWIG_2(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DeadlineMissedStatus")]
  public static extern global::System.IntPtr new_DeadlineMissedStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DeadlineQosPolicy")]
  public static extern global::System.IntPtr new_DeadlineQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DestinationOrderQosPolicy")]
  public static extern global::System.IntPtr new_DestinationOrderQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DisablePositiveACKsQosPolicy")]
  public static extern global::System.IntPtr new_DisablePositiveACKsQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DiscoverySettings")]
  public static extern global::System.IntPtr new_DiscoverySettings();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DomainParticipantExtendedQos")]
  public static extern global::System.IntPtr new_DomainParticipantExtendedQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DomainParticipantFactoryQos")]
  public static extern global::System.IntPtr new_DomainParticipantFactoryQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DomainParticipantListener")]
  public static extern global::System.IntPtr new_DomainParticipantListener();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DomainParticipantQos")]
  public static extern global::System.IntPtr new_DomainParticipantQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_DurabilityServiceQosPolicy")]
  public static extern global::System.IntPtr new_DurabilityServiceQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Duration_t__SWIG_0")]
  public static extern global::System.IntPtr new_Duration_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Duration_t__SWIG_1")]
  public static extern global::System.IntPtr new_Duration_t__SWIG_1(int jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_GUID_t__SWIG_0")]
  public static extern global::System.IntPtr new_GUID_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_GUID_t__SWIG_1")]
  public static extern global::System.IntPtr new_GUID_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_GUID_t__SWIG_2")]
  public static extern global::System.IntPtr new_GUID_t__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_GuardCondition")]
  public static extern global::System.IntPtr new_GuardCondition();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_HistoryQosPolicy")]
  public static extern global::System.IntPtr new_HistoryQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_IncompatibleQosStatus")]
  public static extern global::System.IntPtr new_IncompatibleQosStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InconsistentTopicStatus")]
  public static extern global::System.IntPtr new_InconsistentTopicStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InitialAnnouncementConfig")]
  public static extern global::System.IntPtr new_InitialAnnouncementConfig();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceHandleValue_t")]
  public static extern global::System.IntPtr new_InstanceHandleValue_t();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceHandleVector__SWIG_0")]
  public static extern global::System.IntPtr new_InstanceHandleVector__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceHandleVector__SWIG_1")]
  public static extern global::System.IntPtr new_InstanceHandleVector__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceHandleVector__SWIG_2")]
  public static extern global::System.IntPtr new_InstanceHandleVector__SWIG_2(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceHandle_t__SWIG_0")]
  public static extern global::System.IntPtr new_InstanceHandle_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceHandle_t__SWIG_1")]
  public static extern global::System.IntPtr new_InstanceHandle_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceHandle_t__SWIG_2")]
  public static extern global::System.IntPtr new_InstanceHandle_t__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceStateKindVector__SWIG_0")]
  public static extern global::System.IntPtr new_InstanceStateKindVector__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceStateKindVector__SWIG_1")]
  public static extern global::System.IntPtr new_InstanceStateKindVector__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_InstanceStateKindVector__SWIG_2")]
  public static extern global::System.IntPtr new_InstanceStateKindVector__SWIG_2(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_LivelinessChangedStatus")]
  public static extern global::System.IntPtr new_LivelinessChangedStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Locator_tResourceLimitedVector__SWIG_0")]
  public static extern global::System.IntPtr new_Locator_tResourceLimitedVector__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Locator_tResourceLimitedVector__SWIG_1")]
  public static extern global::System.IntPtr new_Locator_tResourceLimitedVector__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Locator_tResourceLimitedVector__SWIG_2")]
  public static extern global::System.IntPtr new_Locator_tResourceLimitedVector__SWIG_2();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Locator_tResourceLimitedVector__SWIG_3")]
  public static extern global::System.IntPtr new_Locator_tResourceLimitedVector__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Locator_t__SWIG_0")]
  public static extern global::System.IntPtr new_Locator_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Locator_t__SWIG_1")]
  public static extern global::System.IntPtr new_Locator_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Locator_t__SWIG_2")]
  public static extern global::System.IntPtr new_Locator_t__SWIG_2(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Locator_t__SWIG_3")]
  public static extern global::System.IntPtr new_Locator_t__SWIG_3(int jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_MatchedStatus")]
  public static extern global::System.IntPtr new_MatchedStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_OctetResourceLimitedVector__SWIG_0")]
  public static extern global::System.IntPtr new_OctetResourceLimitedVector__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_OctetResourceLimitedVector__SWIG_1")]
  public static extern global::System.IntPtr new_OctetResourceLimitedVector__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_OctetResourceLimitedVector__SWIG_2")]
  public static extern global::System.IntPtr new_OctetResourceLimitedVector__SWIG_2();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_OctetResourceLimitedVector__SWIG_3")]
  public static extern global::System.IntPtr new_OctetResourceLimitedVector__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_OfferedDeadlineMissedStatus")]
  public static extern global::System.IntPtr new_OfferedDeadlineMissedStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PDPFactory")]
  public static extern global::System.IntPtr new_PDPFactory();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterDomainId_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterDomainId_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterDomainId_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterDomainId_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterEntityId_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterEntityId_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterEntityId_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterEntityId_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterGuid_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterGuid_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterGuid_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterGuid_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterGuid_t__SWIG_2")]
  public static extern global::System.IntPtr new_ParameterGuid_t__SWIG_2(ushort jarg1, ushort jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterGuid_t__SWIG_3")]
  public static extern global::System.IntPtr new_ParameterGuid_t__SWIG_3(ushort jarg1, ushort jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterIP4Address_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterIP4Address_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterIP4Address_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterIP4Address_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterKey_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterKey_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterKey_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterKey_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterKey_t__SWIG_2")]
  public static extern global::System.IntPtr new_ParameterKey_t__SWIG_2(ushort jarg1, ushort jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterLocator_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterLocator_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterLocator_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterLocator_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterLocator_t__SWIG_2")]
  public static extern global::System.IntPtr new_ParameterLocator_t__SWIG_2(ushort jarg1, ushort jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterNetworkConfigSet_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterNetworkConfigSet_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterNetworkConfigSet_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterNetworkConfigSet_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterPort_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterPort_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterPort_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterPort_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterPort_t__SWIG_2")]
  public static extern global::System.IntPtr new_ParameterPort_t__SWIG_2(ushort jarg1, ushort jarg2, uint jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterProductVersion_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterProductVersion_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterProductVersion_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterProductVersion_t__SWIG_1(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterPropertyList_t__SWIG_0")]
  public static extern global::System.IntPtr new_ParameterPropertyList_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterPropertyList_t__SWIG_1")]
  public static extern global::System.IntPtr new_ParameterPropertyList_t__SWIG_1(uint jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterPropertyList_t__SWIG_2")]
  public static extern global::System.IntPtr new_ParameterPropertyList_t__SWIG_2(ushort jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterPropertyList_t__SWIG_3")]
  public static extern global::System.IntPtr new_ParameterPropertyList_t__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParameterPropertyList_t_const_iterator")]
  public static extern global::System.IntPtr new_ParameterPropertyList_t_const_iterator(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParticipantResourceLimitsQos")]
  public static extern global::System.IntPtr new_ParticipantResourceLimitsQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ParticipantType")]
  public static extern global::System.IntPtr new_ParticipantType();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PartitionQosPolicy_PartitionQosPolicy_const_iterator")]
  public static extern global::System.IntPtr new_PartitionQosPolicy_PartitionQosPolicy_const_iterator(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PartitionQosPolicy__SWIG_0")]
  public static extern global::System.IntPtr new_PartitionQosPolicy__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PartitionQosPolicy__SWIG_1")]
  public static extern global::System.IntPtr new_PartitionQosPolicy__SWIG_1(ushort jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PartitionQosPolicy__SWIG_2")]
  public static extern global::System.IntPtr new_PartitionQosPolicy__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Partition_t")]
  public static extern global::System.IntPtr new_Partition_t(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PortParameters")]
  public static extern global::System.IntPtr new_PortParameters();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PresentationQosPolicy")]
  public static extern global::System.IntPtr new_PresentationQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ProductVersion_t")]
  public static extern global::System.IntPtr new_ProductVersion_t();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Property__SWIG_0")]
  public static extern global::System.IntPtr new_Property__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Property__SWIG_1")]
  public static extern global::System.IntPtr new_Property__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Property__SWIG_2")]
  public static extern global::System.IntPtr new_Property__SWIG_2(string jarg1, string jarg2, bool jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Property__SWIG_3")]
  public static extern global::System.IntPtr new_Property__SWIG_3(string jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Property__SWIG_4")]
  public static extern global::System.IntPtr new_Property__SWIG_4(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, bool jarg3);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Property__SWIG_5")]
  public static extern global::System.IntPtr new_Property__SWIG_5(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PublicationBuiltinTopicData")]
  public static extern global::System.IntPtr new_PublicationBuiltinTopicData();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PublicationMatchedStatus")]
  public static extern global::System.IntPtr new_PublicationMatchedStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PublishModeQosPolicy")]
  public static extern global::System.IntPtr new_PublishModeQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PublisherListener")]
  public static extern global::System.IntPtr new_PublisherListener();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_PublisherQos")]
  public static extern global::System.IntPtr new_PublisherQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RTPSParticipantAllocationAttributes")]
  public static extern global::System.IntPtr new_RTPSParticipantAllocationAttributes();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RTPSReliableReaderQos")]
  public static extern global::System.IntPtr new_RTPSReliableReaderQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RTPSReliableWriterQos")]
  public static extern global::System.IntPtr new_RTPSReliableWriterQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RTPSTime_t__SWIG_0")]
  public static extern global::System.IntPtr new_RTPSTime_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RTPSTime_t__SWIG_1")]
  public static extern global::System.IntPtr new_RTPSTime_t__SWIG_1(int jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RTPSTime_t__SWIG_2")]
  public static extern global::System.IntPtr new_RTPSTime_t__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RTPSTime_t__SWIG_3")]
  public static extern global::System.IntPtr new_RTPSTime_t__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ReaderQos")]
  public static extern global::System.IntPtr new_ReaderQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ReaderResourceLimitsQos")]
  public static extern global::System.IntPtr new_ReaderResourceLimitsQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ReaderTimes")]
  public static extern global::System.IntPtr new_ReaderTimes();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ReliabilityQosPolicy")]
  public static extern global::System.IntPtr new_ReliabilityQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RemoteLocatorList__SWIG_0")]
  public static extern global::System.IntPtr new_RemoteLocatorList__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RemoteLocatorList__SWIG_1")]
  public static extern global::System.IntPtr new_RemoteLocatorList__SWIG_1(uint jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RemoteLocatorList__SWIG_2")]
  public static extern global::System.IntPtr new_RemoteLocatorList__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RemoteLocatorsAllocationAttributes")]
  public static extern global::System.IntPtr new_RemoteLocatorsAllocationAttributes();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_RequestedDeadlineMissedStatus")]
  public static extern global::System.IntPtr new_RequestedDeadlineMissedStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SampleIdentity__SWIG_0")]
  public static extern global::System.IntPtr new_SampleIdentity__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SampleIdentity__SWIG_1")]
  public static extern global::System.IntPtr new_SampleIdentity__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SampleInfo")]
  public static extern global::System.IntPtr new_SampleInfo();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SampleInfoSeq__SWIG_0")]
  public static extern global::System.IntPtr new_SampleInfoSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SampleInfoSeq__SWIG_1")]
  public static extern global::System.IntPtr new_SampleInfoSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SampleInfoSeq__SWIG_2")]
  public static extern global::System.IntPtr new_SampleInfoSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SampleLostStatus")]
  public static extern global::System.IntPtr new_SampleLostStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SampleRejectedStatus")]
  public static extern global::System.IntPtr new_SampleRejectedStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SubscriberListener")]
  public static extern global::System.IntPtr new_SubscriberListener();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SubscriberQos")]
  public static extern global::System.IntPtr new_SubscriberQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SubscriptionBuiltinTopicData")]
  public static extern global::System.IntPtr new_SubscriptionBuiltinTopicData();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_SubscriptionMatchedStatus")]
  public static extern global::System.IntPtr new_SubscriptionMatchedStatus();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ThreadSettings")]
  public static extern global::System.IntPtr new_ThreadSettings();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TimeBasedFilterQosPolicy")]
  public static extern global::System.IntPtr new_TimeBasedFilterQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Time_t__SWIG_0")]
  public static extern global::System.IntPtr new_Time_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Time_t__SWIG_1")]
  public static extern global::System.IntPtr new_Time_t__SWIG_1(int jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_Time_t__SWIG_2")]
  public static extern global::System.IntPtr new_Time_t__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TopicDataQosPolicy__SWIG_0")]
  public static extern global::System.IntPtr new_TopicDataQosPolicy__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TopicDataQosPolicy__SWIG_1")]
  public static extern global::System.IntPtr new_TopicDataQosPolicy__SWIG_1(ushort jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TopicDataQosPolicy__SWIG_2")]
  public static extern global::System.IntPtr new_TopicDataQosPolicy__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TopicDataQosPolicy__SWIG_3")]
  public static extern global::System.IntPtr new_TopicDataQosPolicy__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TopicDataTypeShrPtr")]
  public static extern global::System.IntPtr new_TopicDataTypeShrPtr();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TopicListener")]
  public static extern global::System.IntPtr new_TopicListener();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TransportPriorityQosPolicy")]
  public static extern global::System.IntPtr new_TransportPriorityQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeConsistencyEnforcementQosPolicy")]
  public static extern global::System.IntPtr new_TypeConsistencyEnforcementQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeIdV1__SWIG_0")]
  public static extern global::System.IntPtr new_TypeIdV1__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeIdV1__SWIG_1")]
  public static extern global::System.IntPtr new_TypeIdV1__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeIdV1__SWIG_2")]
  public static extern global::System.IntPtr new_TypeIdV1__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeInformationParameter__SWIG_0")]
  public static extern global::System.IntPtr new_TypeInformationParameter__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeInformationParameter__SWIG_1")]
  public static extern global::System.IntPtr new_TypeInformationParameter__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeInformationParameter__SWIG_2")]
  public static extern global::System.IntPtr new_TypeInformationParameter__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeInformation__SWIG_0")]
  public static extern global::System.IntPtr new_TypeInformation__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeInformation__SWIG_1")]
  public static extern global::System.IntPtr new_TypeInformation__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeObjectV1__SWIG_0")]
  public static extern global::System.IntPtr new_TypeObjectV1__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeObjectV1__SWIG_1")]
  public static extern global::System.IntPtr new_TypeObjectV1__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeObjectV1__SWIG_2")]
  public static extern global::System.IntPtr new_TypeObjectV1__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeSupport__SWIG_0")]
  public static extern global::System.IntPtr new_TypeSupport__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeSupport__SWIG_1")]
  public static extern global::System.IntPtr new_TypeSupport__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_TypeSupport__SWIG_2")]
  public static extern global::System.IntPtr new_TypeSupport__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_UserAllocatedSequence")]
  public static extern global::System.IntPtr new_UserAllocatedSequence(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_UserDataQosPolicy__SWIG_0")]
  public static extern global::System.IntPtr new_UserDataQosPolicy__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_UserDataQosPolicy__SWIG_1")]
  public static extern global::System.IntPtr new_UserDataQosPolicy__SWIG_1(ushort jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_UserDataQosPolicy__SWIG_2")]
  public static extern global::System.IntPtr new_UserDataQosPolicy__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_UserDataQosPolicy__SWIG_3")]
  public static extern global::System.IntPtr new_UserDataQosPolicy__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_VariableLengthDataLimits")]
  public static extern global::System.IntPtr new_VariableLengthDataLimits();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ViewStateKindVector__SWIG_0")]
  public static extern global::System.IntPtr new_ViewStateKindVector__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ViewStateKindVector__SWIG_1")]
  public static extern global::System.IntPtr new_ViewStateKindVector__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_ViewStateKindVector__SWIG_2")]
  public static extern global::System.IntPtr new_ViewStateKindVector__SWIG_2(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_WaitSet")]
  public static extern global::System.IntPtr new_WaitSet();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_WireProtocolConfigQos")]
  public static extern global::System.IntPtr new_WireProtocolConfigQos();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_WriteParams")]
  public static extern global::System.IntPtr new_WriteParams();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_WriterDataLifecycleQosPolicy")]
  public static extern global::System.IntPtr new_WriterDataLifecycleQosPolicy();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_new_nullopt_t")]
  public static extern global::System.IntPtr new_nullopt_t(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_nullopt_get")]
  public static extern global::System.IntPtr nullopt_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_enable_monitor_service_get")]
  public static extern string parameter_enable_monitor_service_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_policy_physical_data_host_get")]
  public static extern string parameter_policy_physical_data_host_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_policy_physical_data_process_get")]
  public static extern string parameter_policy_physical_data_process_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_policy_physical_data_user_get")]
  public static extern string parameter_policy_physical_data_user_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_policy_type_propagation_get")]
  public static extern string parameter_policy_type_propagation_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_property_current_ds_version_get")]
  public static extern string parameter_property_current_ds_version_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_property_ds_version_get")]
  public static extern string parameter_property_ds_version_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_property_participant_type_get")]
  public static extern string parameter_property_participant_type_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_parameter_property_persistence_guid_get")]
  public static extern string parameter_property_persistence_guid_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_participant_stateless_message_reader_entity_id_get")]
  public static extern global::System.IntPtr participant_stateless_message_reader_entity_id_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_participant_stateless_message_writer_entity_id_get")]
  public static extern global::System.IntPtr participant_stateless_message_writer_entity_id_get();

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_sort_seqNum")]
  public static extern bool sort_seqNum(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("fastdds", EntryPoint="CSharp_sqlfilter_name_get")]
  public static extern string sqlfilter_name_get();
}

}
