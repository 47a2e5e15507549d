/// <summary>
/// The native entry points of the NaviScan output members that 052 NaviScanCommunication maps
/// (timestamps, mount pose, position and orientation accessors, ScanV4_t and its type support).
/// </summary>
partial class csharp_fastdds_idlPINVOKE {

  /// <summary>
  /// The __SWIG_0 entry sets Northing: it takes the native object as a HandleRef and the new value,
  /// and returns nothing. The __SWIG_1 entry below reads the value back. The HandleRef keeps the
  /// managed wrapper from being collected until the native call returns.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_t_Northing__SWIG_0")]
  public static extern void ALVETRO_Geometry_NorthingEasting64f_t_Northing__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  /// <summary>
  /// Getter for Northing. A double crosses the boundary as a 64-bit IEEE value, so it loses no
  /// precision in either direction.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_t_Northing__SWIG_1")]
  public static extern double ALVETRO_Geometry_NorthingEasting64f_t_Northing__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Easting setter, with the same shape as the Northing setter: the object handle comes first and
  /// the value second.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_t_Easting__SWIG_0")]
  public static extern void ALVETRO_Geometry_NorthingEasting64f_t_Easting__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  /// <summary>
  /// Reads Easting back as a 64-bit double.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_t_Easting__SWIG_1")]
  public static extern double ALVETRO_Geometry_NorthingEasting64f_t_Easting__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Orientation angles travel as C# float, a 32-bit single. A caller holding a double must narrow
  /// it before this call; for example, 0.1 becomes 0.100000001490116 in single precision. A double
  /// sent through Roll and read back is therefore not exact.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_t_Roll__SWIG_0")]
  public static extern void ALVETRO_Geometry_Orientation32f_t_Roll__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  /// <summary>
  /// Roll getter. It returns the native single as it is, without widening it.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_t_Roll__SWIG_1")]
  public static extern float ALVETRO_Geometry_Orientation32f_t_Roll__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Pitch setter. The same 32-bit float narrowing applies as for Roll.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_t_Pitch__SWIG_0")]
  public static extern void ALVETRO_Geometry_Orientation32f_t_Pitch__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  /// <summary>
  /// Pitch getter, returning a 32-bit float.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_t_Pitch__SWIG_1")]
  public static extern float ALVETRO_Geometry_Orientation32f_t_Pitch__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Yaw setter. As with Roll and Pitch, the value is already a float, so any narrowing happens on
  /// the managed side before the call.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_t_Yaw__SWIG_0")]
  public static extern void ALVETRO_Geometry_Orientation32f_t_Yaw__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  /// <summary>
  /// Yaw getter, returning a 32-bit float.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_t_Yaw__SWIG_1")]
  public static extern float ALVETRO_Geometry_Orientation32f_t_Yaw__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Position is declared only as the __SWIG_1 getter, and there is no __SWIG_0 setter. It returns
  /// the native address as a bare IntPtr.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_t_Position__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Pose32f_t_Position__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Orientation getter, in the same bare-IntPtr form as Position. No setter counterpart is
  /// declared.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_t_Orientation__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Pose32f_t_Orientation__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Seconds setter. The value is a signed 32-bit int, so only Int32.MinValue through
  /// Int32.MaxValue can be passed.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_t_Seconds__SWIG_0")]
  public static extern void ALVETRO_Core_NaviScanTimestamp_t_Seconds__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// Seconds getter, returning the signed 32-bit value.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_t_Seconds__SWIG_1")]
  public static extern int ALVETRO_Core_NaviScanTimestamp_t_Seconds__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Microseconds setter. It is also a signed 32-bit int, and nothing in this declaration limits it
  /// to a range below one second.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_t_Microseconds__SWIG_0")]
  public static extern void ALVETRO_Core_NaviScanTimestamp_t_Microseconds__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// Microseconds getter, returning a signed 32-bit int.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_t_Microseconds__SWIG_1")]
  public static extern int ALVETRO_Core_NaviScanTimestamp_t_Microseconds__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Milliseconds is an unsigned 64-bit ulong and cannot hold a negative value. A negative long
  /// cast to ulong on the managed side wraps around; for example, -1 becomes 18446744073709551615.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_RelativeTime_t_Milliseconds__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_RelativeTime_t_Milliseconds__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ulong jarg2);

  /// <summary>
  /// Milliseconds getter, returning the full unsigned 64-bit value.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_RelativeTime_t_Milliseconds__SWIG_1")]
  public static extern ulong ALVETRO_NaviScanOutput_RelativeTime_t_Milliseconds__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Parameterless constructor of ScanV4_t. The returned IntPtr addresses a new native object,
  /// which is paired with delete_ALVETRO_NaviScanOutput_ScanV4_t below.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanV4_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanV4_t__SWIG_0();

  /// <summary>
  /// Second constructor overload, which takes an existing native ScanV4_t by HandleRef. The pointer
  /// it returns needs its own delete call.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanV4_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanV4_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Releases a ScanV4_t made by either constructor. Calling it twice on the same pointer, or using
  /// the handle afterwards, touches freed native memory.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanV4_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanV4_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Getter for CommonInstrumentData, returned as a bare IntPtr. No setter is declared.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_t_CommonInstrumentData__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanV4_t_CommonInstrumentData__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// SWIG upcast: it converts a ScanV4_tPubSubType pointer to the address of its native base type.
  /// Under multiple inheritance that address can differ from the input, so code for the base type
  /// uses this result rather than the original pointer.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanV4_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  /// <summary>
  /// Asks the type support for the serialized size of the sample at jarg2. jarg3 is the data
  /// representation id as an int. The uint result is the byte count that serialize needs in its
  /// payload for that representation.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_ScanV4_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  /// <summary>
  /// compute_key from a serialized payload (jarg2) into an instance handle (jarg3). jarg4 forces
  /// the MD5 form of the key. The result is false when no key was produced.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  /// <summary>
  /// Payload overload without the force flag, so the native default for that argument applies.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  /// <summary>
  /// compute_key overload that takes an in-memory sample as an IntPtr instead of a payload, and
  /// includes the force flag.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  /// <summary>
  /// Sample-pointer overload without the force flag.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  /// <summary>
  /// Constructs a sample in memory the caller provides at jarg2, and reports success as a bool.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  /// <summary>
  /// Allocates a native sample and returns its address. Each pointer from here is released through
  /// delete_data on the same type support.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanV4_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Frees a sample that came from create_data. jarg2 is dangling after this call.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_ScanV4_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  /// <summary>
  /// Decodes the payload at jarg2 into the sample at jarg3 and returns false when decoding fails.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  /// <summary>
  /// Reports whether the serialized size of the type has a fixed upper bound.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Reports whether the sample layout is plain for the data representation id in jarg2, so the
  /// answer can differ from one representation to another.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// Registers the type object description of ScanV4_t. It returns void, so a failure cannot be
  /// observed through this call.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_ScanV4_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Writes the sample at jarg2 into the payload at jarg3 using representation jarg4. The payload
  /// is sized first from calculate_serialized_size with the same representation id.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanV4_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_ScanV4_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  /// <summary>
  /// Destroys a type support object that was made by the constructor below.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanV4_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanV4_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Creates a ScanV4_tPubSubType on the native heap and returns its raw address. It is paired with
  /// the delete entry above.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanV4_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanV4_tPubSubType();
}
