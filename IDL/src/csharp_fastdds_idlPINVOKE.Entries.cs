/// <summary>
/// The native entry points of the message types, apart from those declared beside the error plumbing.
/// </summary>
partial class csharp_fastdds_idlPINVOKE {

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Core_Header_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Core_Header_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Core_Header_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_delete_data")]
  public static extern void ALVETRO_Core_Header_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Core_Header_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tPubSubType_serialize")]
  public static extern bool ALVETRO_Core_Header_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Core_Header_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tSeq_Count")]
  public static extern uint ALVETRO_Core_Header_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Core_Header_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_t_serial_id__SWIG_0")]
  public static extern void ALVETRO_Core_Header_t_serial_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_t_serial_id__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Core_Header_t_serial_id__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_t_serial_id__SWIG_2")]
  public static extern void ALVETRO_Core_Header_t_serial_id__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_t_timestamp__SWIG_0")]
  public static extern void ALVETRO_Core_Header_t_timestamp__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_Header_t_timestamp__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_Core_Header_t_timestamp__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Core_NaviScanTimestamp_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Core_NaviScanTimestamp_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Core_NaviScanTimestamp_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_delete_data")]
  public static extern void ALVETRO_Core_NaviScanTimestamp_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Core_NaviScanTimestamp_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tPubSubType_serialize")]
  public static extern bool ALVETRO_Core_NaviScanTimestamp_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Core_NaviScanTimestamp_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tSeq_Count")]
  public static extern uint ALVETRO_Core_NaviScanTimestamp_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_NaviScanTimestamp_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Core_NaviScanTimestamp_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_TimeStamp_t_nanosec__SWIG_0")]
  public static extern void ALVETRO_Core_TimeStamp_t_nanosec__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_TimeStamp_t_nanosec__SWIG_1")]
  public static extern int ALVETRO_Core_TimeStamp_t_nanosec__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_TimeStamp_t_sec__SWIG_0")]
  public static extern void ALVETRO_Core_TimeStamp_t_sec__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core_TimeStamp_t_sec__SWIG_1")]
  public static extern long ALVETRO_Core_TimeStamp_t_sec__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core__Header_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Core__Header_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Core__NaviScanTimestamp_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Core__NaviScanTimestamp_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_NorthingEasting64f_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Geometry_NorthingEasting64f_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Geometry_NorthingEasting64f_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_delete_data")]
  public static extern void ALVETRO_Geometry_NorthingEasting64f_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Geometry_NorthingEasting64f_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tPubSubType_serialize")]
  public static extern bool ALVETRO_Geometry_NorthingEasting64f_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Geometry_NorthingEasting64f_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tSeq_Count")]
  public static extern uint ALVETRO_Geometry_NorthingEasting64f_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_NorthingEasting64f_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_NorthingEasting64f_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Orientation32f_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Geometry_Orientation32f_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Orientation32f_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_delete_data")]
  public static extern void ALVETRO_Geometry_Orientation32f_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Geometry_Orientation32f_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tPubSubType_serialize")]
  public static extern bool ALVETRO_Geometry_Orientation32f_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Orientation32f_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tSeq_Count")]
  public static extern uint ALVETRO_Geometry_Orientation32f_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Orientation32f_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Orientation32f_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_OrientationRPY_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Geometry_OrientationRPY_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Geometry_OrientationRPY_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_delete_data")]
  public static extern void ALVETRO_Geometry_OrientationRPY_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Geometry_OrientationRPY_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tPubSubType_serialize")]
  public static extern bool ALVETRO_Geometry_OrientationRPY_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Geometry_OrientationRPY_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tSeq_Count")]
  public static extern uint ALVETRO_Geometry_OrientationRPY_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_OrientationRPY_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Point3D_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Geometry_Point3D_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Point3D_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_delete_data")]
  public static extern void ALVETRO_Geometry_Point3D_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Geometry_Point3D_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tPubSubType_serialize")]
  public static extern bool ALVETRO_Geometry_Point3D_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Point3D_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tSeq_Count")]
  public static extern uint ALVETRO_Geometry_Point3D_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Point3D_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PointENZ_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Geometry_PointENZ_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PointENZ_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_delete_data")]
  public static extern void ALVETRO_Geometry_PointENZ_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Geometry_PointENZ_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tPubSubType_serialize")]
  public static extern bool ALVETRO_Geometry_PointENZ_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PointENZ_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tSeq_Count")]
  public static extern uint ALVETRO_Geometry_PointENZ_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PointENZ_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PointENZ_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Pose32f_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Geometry_Pose32f_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Pose32f_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_delete_data")]
  public static extern void ALVETRO_Geometry_Pose32f_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Geometry_Pose32f_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tPubSubType_serialize")]
  public static extern bool ALVETRO_Geometry_Pose32f_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Pose32f_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tSeq_Count")]
  public static extern uint ALVETRO_Geometry_Pose32f_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Pose32f_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Pose32f_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PoseRPYPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Geometry_PoseRPYPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_construct_sample")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PoseRPYPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_delete_data")]
  public static extern void ALVETRO_Geometry_PoseRPYPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_deserialize")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_is_bounded")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_is_plain")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Geometry_PoseRPYPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYPubSubType_serialize")]
  public static extern bool ALVETRO_Geometry_PoseRPYPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PoseRPYSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYSeq_Count")]
  public static extern uint ALVETRO_Geometry_PoseRPYSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPYSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PoseRPYSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Position32f_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Geometry_Position32f_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Position32f_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_delete_data")]
  public static extern void ALVETRO_Geometry_Position32f_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Geometry_Position32f_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tPubSubType_serialize")]
  public static extern bool ALVETRO_Geometry_Position32f_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Position32f_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tSeq_Count")]
  public static extern uint ALVETRO_Geometry_Position32f_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry_Position32f_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_t_x__SWIG_0")]
  public static extern void ALVETRO_Geometry_Position32f_t_x__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_t_x__SWIG_1")]
  public static extern float ALVETRO_Geometry_Position32f_t_x__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_t_y__SWIG_0")]
  public static extern void ALVETRO_Geometry_Position32f_t_y__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_t_y__SWIG_1")]
  public static extern float ALVETRO_Geometry_Position32f_t_y__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_t_z__SWIG_0")]
  public static extern void ALVETRO_Geometry_Position32f_t_z__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32f_t_z__SWIG_1")]
  public static extern float ALVETRO_Geometry_Position32f_t_z__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32i_t_x__SWIG_0")]
  public static extern void ALVETRO_Geometry_Position32i_t_x__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32i_t_x__SWIG_1")]
  public static extern int ALVETRO_Geometry_Position32i_t_x__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32i_t_y__SWIG_0")]
  public static extern void ALVETRO_Geometry_Position32i_t_y__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32i_t_y__SWIG_1")]
  public static extern int ALVETRO_Geometry_Position32i_t_y__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32i_t_z__SWIG_0")]
  public static extern void ALVETRO_Geometry_Position32i_t_z__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Position32i_t_z__SWIG_1")]
  public static extern int ALVETRO_Geometry_Position32i_t_z__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry__NorthingEasting64f_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry__NorthingEasting64f_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry__Orientation32f_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry__Orientation32f_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry__OrientationRPY_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry__OrientationRPY_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry__Point3D_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry__Point3D_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry__PointENZ_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry__PointENZ_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry__Pose32f_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry__Pose32f_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry__PoseRPYSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry__PoseRPYSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry__Position32f_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Geometry__Position32f_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_MAX_COLOREDPOINTS_BUFFER_SIZE_get")]
  public static extern int ALVETRO_MAX_COLOREDPOINTS_BUFFER_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_MAX_FLS_BUFFER_SIZE_get")]
  public static extern int ALVETRO_MAX_FLS_BUFFER_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_MAX_IMAGE_BUFFER_SIZE_get")]
  public static extern int ALVETRO_MAX_IMAGE_BUFFER_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_MAX_LIVEMAP_BUFFER_SIZE_get")]
  public static extern int ALVETRO_MAX_LIVEMAP_BUFFER_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_MAX_POINT_CLOUD_BUFFER_SIZE_get")]
  public static extern int ALVETRO_MAX_POINT_CLOUD_BUFFER_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_MAX_POINT_CLOUD_FIELDS_get")]
  public static extern int ALVETRO_MAX_POINT_CLOUD_FIELDS_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_Count")]
  public static extern uint ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_AbsoluteTime__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_AbsoluteTime__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_AbsoluteTime__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_t_AbsoluteTime__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Altitude__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_Altitude__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Altitude__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_CommonInstrumentData_t_Altitude__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Depth__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_Depth__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Depth__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_CommonInstrumentData_t_Depth__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Flags__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_Flags__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Flags__SWIG_1")]
  public static extern byte ALVETRO_NaviScanOutput_CommonInstrumentData_t_Flags__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Header__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_Header__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Header__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_t_Header__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Heave__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_Heave__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Heave__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_CommonInstrumentData_t_Heave__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_InstrumentHeader__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_InstrumentHeader__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_InstrumentHeader__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_t_InstrumentHeader__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Mount__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_Mount__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Mount__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_t_Mount__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_NumberOfPoints__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_NumberOfPoints__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_NumberOfPoints__SWIG_1")]
  public static extern uint ALVETRO_NaviScanOutput_CommonInstrumentData_t_NumberOfPoints__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Orientation__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_Orientation__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Orientation__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_t_Orientation__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_PingNumber__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_PingNumber__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_PingNumber__SWIG_1")]
  public static extern uint ALVETRO_NaviScanOutput_CommonInstrumentData_t_PingNumber__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Position__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_Position__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_Position__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_t_Position__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_RelativeTime__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_RelativeTime__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_RelativeTime__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_CommonInstrumentData_t_RelativeTime__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorIndex__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorIndex__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorIndex__SWIG_1")]
  public static extern byte ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorIndex__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorType__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorType__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorType__SWIG_1")]
  public static extern byte ALVETRO_NaviScanOutput_CommonInstrumentData_t_SensorType__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_VesselId__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_CommonInstrumentData_t_VesselId__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, byte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_CommonInstrumentData_t_VesselId__SWIG_1")]
  public static extern byte ALVETRO_NaviScanOutput_CommonInstrumentData_t_VesselId__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ControlStatus_t_Data__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ControlStatus_t_Data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ControlStatus_t_Data__SWIG_1")]
  public static extern string ALVETRO_NaviScanOutput_ControlStatus_t_Data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ControlStatus_t_Header__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ControlStatus_t_Header__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ControlStatus_t_Header__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ControlStatus_t_Header__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ControlStatus_t_InstrumentHeader__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ControlStatus_t_InstrumentHeader__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ControlStatus_t_InstrumentHeader__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ControlStatus_t_InstrumentHeader__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketId__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketId__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketId__SWIG_1")]
  public static extern int ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketId__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketNumber__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketNumber__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketNumber__SWIG_1")]
  public static extern uint ALVETRO_NaviScanOutput_NaviScanHeader_t_PacketNumber__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Pipe_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_Pipe_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Pipe_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_Pipe_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Pipe_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tSeq_Count")]
  public static extern uint ALVETRO_NaviScanOutput_Pipe_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Pipe_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_CenterOfPipe__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_t_CenterOfPipe__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_CenterOfPipe__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Pipe_t_CenterOfPipe__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_CommonInstrumentData__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_t_CommonInstrumentData__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_CommonInstrumentData__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Pipe_t_CommonInstrumentData__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_PipeDiameterInCm__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_t_PipeDiameterInCm__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_PipeDiameterInCm__SWIG_1")]
  public static extern ushort ALVETRO_NaviScanOutput_Pipe_t_PipeDiameterInCm__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_Quality__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_t_Quality__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_Quality__SWIG_1")]
  public static extern ushort ALVETRO_NaviScanOutput_Pipe_t_Quality__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_RawX__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_t_RawX__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_RawX__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_Pipe_t_RawX__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_RawZ__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_t_RawZ__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_RawZ__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_Pipe_t_RawZ__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_SignalStrength__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Pipe_t_SignalStrength__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Pipe_t_SignalStrength__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_Pipe_t_SignalStrength__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Bearing_get")]
  public static extern int ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Bearing_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Bearing_set")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Bearing_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Intensity_get")]
  public static extern uint ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Intensity_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Intensity_set")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Intensity_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Range_get")]
  public static extern uint ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Range_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Range_set")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Range_set(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Tilt_get")]
  public static extern int ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Tilt_get(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Tilt_set")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_Tilt_set(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Add")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Add(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_AddRange")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_AddRange(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Clear")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Clear(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_GetRange")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_GetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Insert")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Insert(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_InsertRange")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_InsertRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_RemoveAt")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_RemoveAt(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_RemoveRange")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_RemoveRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Repeat")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Repeat(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Reverse__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Reverse__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Reverse__SWIG_1")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_Reverse__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_SetRange")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_SetRange(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_capacity")]
  public static extern uint ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_capacity(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_empty")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_empty(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_getitem")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_getitemcopy")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_getitemcopy(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_reserve")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_reserve(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_setitem")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_size")]
  public static extern uint ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_Count")]
  public static extern uint ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_t_CommonInstrumentData__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolar_t_CommonInstrumentData__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_t_CommonInstrumentData__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolar_t_CommonInstrumentData__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_t_Data__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ScanLaserPolar_t_Data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanLaserPolar_t_Data__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanLaserPolar_t_Data__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_ScanPoint_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanPoint_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tSeq_Count")]
  public static extern uint ALVETRO_NaviScanOutput_ScanPoint_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanPoint_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_t_Intensity__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ScanPoint_t_Intensity__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_t_Intensity__SWIG_1")]
  public static extern ushort ALVETRO_NaviScanOutput_ScanPoint_t_Intensity__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_t_Position__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ScanPoint_t_Position__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_t_Position__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_ScanPoint_t_Position__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_t_Quality__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_ScanPoint_t_Quality__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_ScanPoint_t_Quality__SWIG_1")]
  public static extern ushort ALVETRO_NaviScanOutput_ScanPoint_t_Quality__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Scan_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_Scan_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Scan_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_Scan_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_Scan_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_Scan_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Scan_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tSeq_Count")]
  public static extern uint ALVETRO_NaviScanOutput_Scan_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Scan_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_t_CommonInstrumentData__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Scan_t_CommonInstrumentData__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_t_CommonInstrumentData__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Scan_t_CommonInstrumentData__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_t_Data__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_Scan_t_Data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_Scan_t_Data__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_Scan_t_Data__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanDTM_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tSeq_Count")]
  public static extern uint ALVETRO_NaviScanOutput_SidescanDTM_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanDTM_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_t_CommonInstrumentData__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_SidescanDTM_t_CommonInstrumentData__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_t_CommonInstrumentData__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanDTM_t_CommonInstrumentData__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_t_Data__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_SidescanDTM_t_Data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanDTM_t_Data__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanDTM_t_Data__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_Count")]
  public static extern uint ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_Channel__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_SidescanWaterfall_t_Channel__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_Channel__SWIG_1")]
  public static extern uint ALVETRO_NaviScanOutput_SidescanWaterfall_t_Channel__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_CommonInstrumentData__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_SidescanWaterfall_t_CommonInstrumentData__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_CommonInstrumentData__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanWaterfall_t_CommonInstrumentData__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_Data__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_SidescanWaterfall_t_Data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_Data__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_SidescanWaterfall_t_Data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_FishGyro__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_SidescanWaterfall_t_FishGyro__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_FishGyro__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_SidescanWaterfall_t_FishGyro__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_SampleInterval__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_SidescanWaterfall_t_SampleInterval__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_SampleInterval__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_SidescanWaterfall_t_SampleInterval__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_SoundVelocity__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_SidescanWaterfall_t_SoundVelocity__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_SidescanWaterfall_t_SoundVelocity__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_SidescanWaterfall_t_SoundVelocity__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_delete_data")]
  public static extern void ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_deserialize")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_is_plain")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_serialize")]
  public static extern bool ALVETRO_NaviScanOutput_WedgeV2_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_WedgeV2_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tSeq_Count")]
  public static extern uint ALVETRO_NaviScanOutput_WedgeV2_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_WedgeV2_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_CommonInstrumentData__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_WedgeV2_t_CommonInstrumentData__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_CommonInstrumentData__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_WedgeV2_t_CommonInstrumentData__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_Data__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_WedgeV2_t_Data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_Data__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput_WedgeV2_t_Data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfBeams__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfBeams__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfBeams__SWIG_1")]
  public static extern uint ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfBeams__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfLines__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfLines__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfLines__SWIG_1")]
  public static extern uint ALVETRO_NaviScanOutput_WedgeV2_t_NumberOfLines__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfFirstLine__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfFirstLine__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfFirstLine__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfFirstLine__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfLastLine__SWIG_0")]
  public static extern void ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfLastLine__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfLastLine__SWIG_1")]
  public static extern float ALVETRO_NaviScanOutput_WedgeV2_t_RadiusOfLastLine__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput__CommonInstrumentData_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput__CommonInstrumentData_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput__ScanLaserPolar_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput__ScanLaserPolar_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput__ScanPoint_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput__ScanPoint_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput__Scan_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput__Scan_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput__SidescanDTM_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput__SidescanDTM_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput__SidescanWaterfall_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput__SidescanWaterfall_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_NaviScanOutput__WedgeV2_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_NaviScanOutput__WedgeV2_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImageSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_EncodedImageSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImageSeq_Count")]
  public static extern uint ALVETRO_Sensor_Camera_EncodedImageSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImageSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_EncodedImageSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_delete_data")]
  public static extern void ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_serialize")]
  public static extern bool ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_ImageMetaData_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tSeq_Count")]
  public static extern uint ALVETRO_Sensor_Camera_ImageMetaData_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_ImageMetaData_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_t_encoding_format__SWIG_0")]
  public static extern void ALVETRO_Sensor_Camera_ImageMetaData_t_encoding_format__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_t_encoding_format__SWIG_1")]
  public static extern int ALVETRO_Sensor_Camera_ImageMetaData_t_encoding_format__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_t_frame_id__SWIG_0")]
  public static extern void ALVETRO_Sensor_Camera_ImageMetaData_t_frame_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_t_frame_id__SWIG_1")]
  public static extern int ALVETRO_Sensor_Camera_ImageMetaData_t_frame_id__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_t_pixel_format__SWIG_0")]
  public static extern void ALVETRO_Sensor_Camera_ImageMetaData_t_pixel_format__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_ImageMetaData_t_pixel_format__SWIG_1")]
  public static extern int ALVETRO_Sensor_Camera_ImageMetaData_t_pixel_format__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera__EncodedImageSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera__EncodedImageSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera__ImageMetaData_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera__ImageMetaData_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_FlsPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Sensor_FlsPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_construct_sample")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Sensor_FlsPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_delete_data")]
  public static extern void ALVETRO_Sensor_FlsPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_deserialize")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_is_bounded")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_is_plain")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Sensor_FlsPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsPubSubType_serialize")]
  public static extern bool ALVETRO_Sensor_FlsPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Sensor_FlsSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsSeq_Count")]
  public static extern uint ALVETRO_Sensor_FlsSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_FlsSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_FlsSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_beamBearings_rad__SWIG_0")]
  public static extern void ALVETRO_Sensor_Fls_beamBearings_rad__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_beamBearings_rad__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Fls_beamBearings_rad__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_beamIntensities__SWIG_0")]
  public static extern void ALVETRO_Sensor_Fls_beamIntensities__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_beamIntensities__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Fls_beamIntensities__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_header__SWIG_0")]
  public static extern void ALVETRO_Sensor_Fls_header__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_header__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Fls_header__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_nbrOfBeams__SWIG_0")]
  public static extern void ALVETRO_Sensor_Fls_nbrOfBeams__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_nbrOfBeams__SWIG_1")]
  public static extern uint ALVETRO_Sensor_Fls_nbrOfBeams__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_nbrOfLines__SWIG_0")]
  public static extern void ALVETRO_Sensor_Fls_nbrOfLines__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_nbrOfLines__SWIG_1")]
  public static extern uint ALVETRO_Sensor_Fls_nbrOfLines__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_radiusOfFirstLine_m__SWIG_0")]
  public static extern void ALVETRO_Sensor_Fls_radiusOfFirstLine_m__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_radiusOfFirstLine_m__SWIG_1")]
  public static extern float ALVETRO_Sensor_Fls_radiusOfFirstLine_m__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_radiusOfLastLine_m__SWIG_0")]
  public static extern void ALVETRO_Sensor_Fls_radiusOfLastLine_m__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Fls_radiusOfLastLine_m__SWIG_1")]
  public static extern float ALVETRO_Sensor_Fls_radiusOfLastLine_m__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointCloudPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Sensor_PointCloudPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_construct_sample")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointCloudPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_delete_data")]
  public static extern void ALVETRO_Sensor_PointCloudPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_deserialize")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_is_bounded")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_is_plain")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Sensor_PointCloudPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudPubSubType_serialize")]
  public static extern bool ALVETRO_Sensor_PointCloudPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointCloudSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudSeq_Count")]
  public static extern uint ALVETRO_Sensor_PointCloudSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloudSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointCloudSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloud_data__SWIG_0")]
  public static extern void ALVETRO_Sensor_PointCloud_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloud_data__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointCloud_data__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloud_fields__SWIG_0")]
  public static extern void ALVETRO_Sensor_PointCloud_fields__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloud_fields__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointCloud_fields__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloud_header__SWIG_0")]
  public static extern void ALVETRO_Sensor_PointCloud_header__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloud_header__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointCloud_header__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloud_point_step__SWIG_0")]
  public static extern void ALVETRO_Sensor_PointCloud_point_step__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointCloud_point_step__SWIG_1")]
  public static extern uint ALVETRO_Sensor_PointCloud_point_step__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointField_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Sensor_PointField_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointField_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_delete_data")]
  public static extern void ALVETRO_Sensor_PointField_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_deserialize")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_is_plain")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Sensor_PointField_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tPubSubType_serialize")]
  public static extern bool ALVETRO_Sensor_PointField_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointField_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tSeq_Count")]
  public static extern uint ALVETRO_Sensor_PointField_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_PointField_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_t_count__SWIG_0")]
  public static extern void ALVETRO_Sensor_PointField_t_count__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_t_count__SWIG_1")]
  public static extern uint ALVETRO_Sensor_PointField_t_count__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_t_datatype__SWIG_0")]
  public static extern void ALVETRO_Sensor_PointField_t_datatype__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_t_datatype__SWIG_1")]
  public static extern int ALVETRO_Sensor_PointField_t_datatype__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_t_format__SWIG_0")]
  public static extern void ALVETRO_Sensor_PointField_t_format__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_t_format__SWIG_1")]
  public static extern int ALVETRO_Sensor_PointField_t_format__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_t_offset__SWIG_0")]
  public static extern void ALVETRO_Sensor_PointField_t_offset__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_PointField_t_offset__SWIG_1")]
  public static extern uint ALVETRO_Sensor_PointField_t_offset__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor__FlsSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor__FlsSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor__PointCloudSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor__PointCloudSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor__PointField_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor__PointField_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_StringStatusPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Status_StringStatusPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_construct_sample")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Status_StringStatusPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_delete_data")]
  public static extern void ALVETRO_Status_StringStatusPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_deserialize")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_is_bounded")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_is_plain")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Status_StringStatusPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusPubSubType_serialize")]
  public static extern bool ALVETRO_Status_StringStatusPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Status_StringStatusSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusSeq_Count")]
  public static extern uint ALVETRO_Status_StringStatusSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatusSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_StringStatusSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleAlarmPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Status_VehicleAlarmPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_construct_sample")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleAlarmPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_delete_data")]
  public static extern void ALVETRO_Status_VehicleAlarmPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_deserialize")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_is_bounded")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_is_plain")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Status_VehicleAlarmPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmPubSubType_serialize")]
  public static extern bool ALVETRO_Status_VehicleAlarmPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleAlarmSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmSeq_Count")]
  public static extern uint ALVETRO_Status_VehicleAlarmSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarmSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleAlarmSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleEventPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Status_VehicleEventPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_construct_sample")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleEventPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_delete_data")]
  public static extern void ALVETRO_Status_VehicleEventPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_deserialize")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_is_bounded")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_is_plain")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Status_VehicleEventPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventPubSubType_serialize")]
  public static extern bool ALVETRO_Status_VehicleEventPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleEventSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventSeq_Count")]
  public static extern uint ALVETRO_Status_VehicleEventSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEventSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleEventSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleProgressionPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Status_VehicleProgressionPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_construct_sample")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleProgressionPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_delete_data")]
  public static extern void ALVETRO_Status_VehicleProgressionPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_deserialize")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_is_bounded")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_is_plain")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Status_VehicleProgressionPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionPubSubType_serialize")]
  public static extern bool ALVETRO_Status_VehicleProgressionPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleProgressionSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionSeq_Count")]
  public static extern uint ALVETRO_Status_VehicleProgressionSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgressionSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleProgressionSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgression_description__SWIG_0")]
  public static extern void ALVETRO_Status_VehicleProgression_description__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgression_description__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleProgression_description__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgression_description__SWIG_2")]
  public static extern void ALVETRO_Status_VehicleProgression_description__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgression_header__SWIG_0")]
  public static extern void ALVETRO_Status_VehicleProgression_header__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleProgression_header__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleProgression_header__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleStatusPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Status_VehicleStatusPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_construct_sample")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleStatusPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_delete_data")]
  public static extern void ALVETRO_Status_VehicleStatusPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_deserialize")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_is_bounded")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_is_plain")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Status_VehicleStatusPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusPubSubType_serialize")]
  public static extern bool ALVETRO_Status_VehicleStatusPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusSeq_At")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleStatusSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusSeq_Count")]
  public static extern uint ALVETRO_Status_VehicleStatusSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatusSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleStatusSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatus_description__SWIG_0")]
  public static extern void ALVETRO_Status_VehicleStatus_description__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatus_description__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleStatus_description__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatus_description__SWIG_2")]
  public static extern void ALVETRO_Status_VehicleStatus_description__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatus_header__SWIG_0")]
  public static extern void ALVETRO_Status_VehicleStatus_header__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleStatus_header__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleStatus_header__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status__StringStatusSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status__StringStatusSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status__VehicleAlarmSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status__VehicleAlarmSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status__VehicleEventSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status__VehicleEventSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status__VehicleProgressionSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status__VehicleProgressionSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status__VehicleStatusSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Status__VehicleStatusSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_ColoredPoints_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_VSLAM_ColoredPoints_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_construct_sample")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_ColoredPoints_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_delete_data")]
  public static extern void ALVETRO_VSLAM_ColoredPoints_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_deserialize")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_is_bounded")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_is_plain")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_VSLAM_ColoredPoints_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tPubSubType_serialize")]
  public static extern bool ALVETRO_VSLAM_ColoredPoints_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tSeq_At")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_ColoredPoints_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tSeq_Count")]
  public static extern uint ALVETRO_VSLAM_ColoredPoints_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_ColoredPoints_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_t_colors_rgb__SWIG_0")]
  public static extern void ALVETRO_VSLAM_ColoredPoints_t_colors_rgb__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_t_colors_rgb__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_ColoredPoints_t_colors_rgb__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_t_num_points__SWIG_0")]
  public static extern void ALVETRO_VSLAM_ColoredPoints_t_num_points__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_t_num_points__SWIG_1")]
  public static extern int ALVETRO_VSLAM_ColoredPoints_t_num_points__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_t_points_xyz__SWIG_0")]
  public static extern void ALVETRO_VSLAM_ColoredPoints_t_points_xyz__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_ColoredPoints_t_points_xyz__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_ColoredPoints_t_points_xyz__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_H_kf_init__SWIG_0")]
  public static extern void ALVETRO_VSLAM_GeoTransform_H_kf_init__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_H_kf_init__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_GeoTransform_H_kf_init__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_H_sensor_body__SWIG_0")]
  public static extern void ALVETRO_VSLAM_GeoTransform_H_sensor_body__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_H_sensor_body__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_GeoTransform_H_sensor_body__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_R_sensor_world__SWIG_0")]
  public static extern void ALVETRO_VSLAM_GeoTransform_R_sensor_world__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_R_sensor_world__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_GeoTransform_R_sensor_world__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_depth__SWIG_0")]
  public static extern void ALVETRO_VSLAM_GeoTransform_depth__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_depth__SWIG_1")]
  public static extern double ALVETRO_VSLAM_GeoTransform_depth__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_latitude__SWIG_0")]
  public static extern void ALVETRO_VSLAM_GeoTransform_latitude__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_latitude__SWIG_1")]
  public static extern double ALVETRO_VSLAM_GeoTransform_latitude__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_longitude__SWIG_0")]
  public static extern void ALVETRO_VSLAM_GeoTransform_longitude__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransform_longitude__SWIG_1")]
  public static extern double ALVETRO_VSLAM_GeoTransform_longitude__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveDataPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_VSLAM_LiveDataPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_construct_sample")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveDataPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_delete_data")]
  public static extern void ALVETRO_VSLAM_LiveDataPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_deserialize")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_is_bounded")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_is_plain")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_VSLAM_LiveDataPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataPubSubType_serialize")]
  public static extern bool ALVETRO_VSLAM_LiveDataPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataSeq_At")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveDataSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataSeq_Count")]
  public static extern uint ALVETRO_VSLAM_LiveDataSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveDataSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveMapPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_VSLAM_LiveMapPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_construct_sample")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveMapPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_delete_data")]
  public static extern void ALVETRO_VSLAM_LiveMapPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_deserialize")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_is_bounded")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_is_plain")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_VSLAM_LiveMapPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapPubSubType_serialize")]
  public static extern bool ALVETRO_VSLAM_LiveMapPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapSeq_At")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveMapSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapSeq_Count")]
  public static extern uint ALVETRO_VSLAM_LiveMapSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMapSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveMapSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LoopUpdatePubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_VSLAM_LoopUpdatePubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_construct_sample")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LoopUpdatePubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_delete_data")]
  public static extern void ALVETRO_VSLAM_LoopUpdatePubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_deserialize")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_is_bounded")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_is_plain")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_register_type_object_representation")]
  public static extern void ALVETRO_VSLAM_LoopUpdatePubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdatePubSubType_serialize")]
  public static extern bool ALVETRO_VSLAM_LoopUpdatePubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdateSeq_At")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LoopUpdateSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdateSeq_Count")]
  public static extern uint ALVETRO_VSLAM_LoopUpdateSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdateSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LoopUpdateSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_H_kf_0__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LoopUpdate_H_kf_0__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_H_kf_0__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LoopUpdate_H_kf_0__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_id__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LoopUpdate_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ulong jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_id__SWIG_1")]
  public static extern ulong ALVETRO_VSLAM_LoopUpdate_id__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_new_landmarks__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LoopUpdate_new_landmarks__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_new_landmarks__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LoopUpdate_new_landmarks__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_old_landmarks__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LoopUpdate_old_landmarks__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_old_landmarks__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LoopUpdate_old_landmarks__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_2")]
  public static extern void ALVETRO_VSLAM_LoopUpdate_session_status__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_timestamp_ns__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LoopUpdate_timestamp_ns__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LoopUpdate_timestamp_ns__SWIG_1")]
  public static extern long ALVETRO_VSLAM_LoopUpdate_timestamp_ns__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_MapUpdatePubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_VSLAM_MapUpdatePubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_construct_sample")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_MapUpdatePubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_delete_data")]
  public static extern void ALVETRO_VSLAM_MapUpdatePubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_deserialize")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_is_bounded")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_is_plain")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_register_type_object_representation")]
  public static extern void ALVETRO_VSLAM_MapUpdatePubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdatePubSubType_serialize")]
  public static extern bool ALVETRO_VSLAM_MapUpdatePubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdateSeq_At")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_MapUpdateSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdateSeq_Count")]
  public static extern uint ALVETRO_VSLAM_MapUpdateSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdateSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_MapUpdateSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdate_H_frame_0__SWIG_0")]
  public static extern void ALVETRO_VSLAM_MapUpdate_H_frame_0__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdate_H_frame_0__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_MapUpdate_H_frame_0__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdate_id__SWIG_0")]
  public static extern void ALVETRO_VSLAM_MapUpdate_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ulong jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdate_id__SWIG_1")]
  public static extern ulong ALVETRO_VSLAM_MapUpdate_id__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdate_landmarks__SWIG_0")]
  public static extern void ALVETRO_VSLAM_MapUpdate_landmarks__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdate_landmarks__SWIG_2")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_MapUpdate_landmarks__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdate_timestamp_ns__SWIG_0")]
  public static extern void ALVETRO_VSLAM_MapUpdate_timestamp_ns__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_MapUpdate_timestamp_ns__SWIG_1")]
  public static extern long ALVETRO_VSLAM_MapUpdate_timestamp_ns__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM__ColoredPoints_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM__ColoredPoints_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM__LiveDataSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM__LiveDataSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM__LiveMapSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM__LiveMapSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM__LoopUpdateSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM__LoopUpdateSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM__MapUpdateSeq_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM__MapUpdateSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_BRADANEX_MAX_POINT_CLOUD_BUFFER_SIZE_get")]
  public static extern int BRADANEX_MAX_POINT_CLOUD_BUFFER_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_FASTCDR_HAVE_FLOAT128_get")]
  public static extern int FASTCDR_HAVE_FLOAT128_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_FASTCDR_IS_BIG_ENDIAN_TARGET_get")]
  public static extern int FASTCDR_IS_BIG_ENDIAN_TARGET_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_FASTCDR_SIZEOF_LONG_DOUBLE_get")]
  public static extern int FASTCDR_SIZEOF_LONG_DOUBLE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_FASTCDR_VERSION_MAJOR_get")]
  public static extern int FASTCDR_VERSION_MAJOR_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_FASTCDR_VERSION_MICRO_get")]
  public static extern int FASTCDR_VERSION_MICRO_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_FASTCDR_VERSION_MINOR_get")]
  public static extern int FASTCDR_VERSION_MINOR_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_FASTCDR_VERSION_STR_get")]
  public static extern string FASTCDR_VERSION_STR_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_FASTDDS_GEN_API_VER_get")]
  public static extern int FASTDDS_GEN_API_VER_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_HAVE_CXX11_get")]
  public static extern int HAVE_CXX11_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_LIDAR_DATA_MAX_SIZE_get")]
  public static extern uint LIDAR_DATA_MAX_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_MAX_IMAGE_BUFFER_SIZE_get")]
  public static extern int MAX_IMAGE_BUFFER_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_MBE_DATA_MAX_SIZE_get")]
  public static extern uint MBE_DATA_MAX_SIZE_get();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr NorviNex_EPose_ESixDPosePubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_calculate_serialized_size")]
  public static extern uint NorviNex_EPose_ESixDPosePubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_0")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_1")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_2")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_3")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_construct_sample")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_create_data")]
  public static extern global::System.IntPtr NorviNex_EPose_ESixDPosePubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_delete_data")]
  public static extern void NorviNex_EPose_ESixDPosePubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_deserialize")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_is_bounded")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_is_plain")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_register_type_object_representation")]
  public static extern void NorviNex_EPose_ESixDPosePubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPosePubSubType_serialize")]
  public static extern bool NorviNex_EPose_ESixDPosePubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPoseSeq_At")]
  public static extern global::System.IntPtr NorviNex_EPose_ESixDPoseSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPoseSeq_Count")]
  public static extern uint NorviNex_EPose_ESixDPoseSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose_ESixDPoseSeq_SWIGUpcast")]
  public static extern global::System.IntPtr NorviNex_EPose_ESixDPoseSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_EPose__ESixDPoseSeq_SWIGUpcast")]
  public static extern global::System.IntPtr NorviNex_EPose__ESixDPoseSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr NorviNex_ETest_ETestStringPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_calculate_serialized_size")]
  public static extern uint NorviNex_ETest_ETestStringPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_0")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_1")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_2")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_3")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_construct_sample")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_create_data")]
  public static extern global::System.IntPtr NorviNex_ETest_ETestStringPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_delete_data")]
  public static extern void NorviNex_ETest_ETestStringPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_deserialize")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_is_bounded")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_is_plain")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_register_type_object_representation")]
  public static extern void NorviNex_ETest_ETestStringPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringPubSubType_serialize")]
  public static extern bool NorviNex_ETest_ETestStringPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringSeq_At")]
  public static extern global::System.IntPtr NorviNex_ETest_ETestStringSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringSeq_Count")]
  public static extern uint NorviNex_ETest_ETestStringSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest_ETestStringSeq_SWIGUpcast")]
  public static extern global::System.IntPtr NorviNex_ETest_ETestStringSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_NorviNex_ETest__ETestStringSeq_SWIGUpcast")]
  public static extern global::System.IntPtr NorviNex_ETest__ETestStringSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp___Pipe_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr __Pipe_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ApiResponse_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_ApiResponse_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ApiResponse_tSeq_Count")]
  public static extern uint bradanex_api_ApiResponse_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ApiResponse_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_ApiResponse_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_AutoExposureSettings_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_AutoExposureSettings_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_AutoExposureSettings_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_delete_data")]
  public static extern void bradanex_api_AutoExposureSettings_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_deserialize")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_is_plain")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_AutoExposureSettings_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tPubSubType_serialize")]
  public static extern bool bradanex_api_AutoExposureSettings_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_AutoExposureSettings_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tSeq_Count")]
  public static extern uint bradanex_api_AutoExposureSettings_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoExposureSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_AutoExposureSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_AutoGainSettings_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_AutoGainSettings_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_AutoGainSettings_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_delete_data")]
  public static extern void bradanex_api_AutoGainSettings_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_deserialize")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_is_plain")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_AutoGainSettings_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tPubSubType_serialize")]
  public static extern bool bradanex_api_AutoGainSettings_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_AutoGainSettings_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tSeq_Count")]
  public static extern uint bradanex_api_AutoGainSettings_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_AutoGainSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_AutoGainSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_CameraCalibration_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_CameraCalibration_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_CameraCalibration_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_delete_data")]
  public static extern void bradanex_api_CameraCalibration_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_deserialize")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_is_plain")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_CameraCalibration_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tPubSubType_serialize")]
  public static extern bool bradanex_api_CameraCalibration_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_CameraCalibration_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tSeq_Count")]
  public static extern uint bradanex_api_CameraCalibration_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraCalibration_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_CameraCalibration_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_CameraSettings_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_CameraSettings_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_CameraSettings_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_delete_data")]
  public static extern void bradanex_api_CameraSettings_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_deserialize")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_is_plain")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_CameraSettings_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tPubSubType_serialize")]
  public static extern bool bradanex_api_CameraSettings_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_CameraSettings_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tSeq_Count")]
  public static extern uint bradanex_api_CameraSettings_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_CameraSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_auto_exposure__SWIG_0")]
  public static extern void bradanex_api_CameraSettings_t_auto_exposure__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_auto_exposure__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_CameraSettings_t_auto_exposure__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_auto_gain__SWIG_0")]
  public static extern void bradanex_api_CameraSettings_t_auto_gain__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_auto_gain__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_CameraSettings_t_auto_gain__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_auto_whitebalance__SWIG_0")]
  public static extern void bradanex_api_CameraSettings_t_auto_whitebalance__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_auto_whitebalance__SWIG_1")]
  public static extern bool bradanex_api_CameraSettings_t_auto_whitebalance__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_exposure_time_ms__SWIG_0")]
  public static extern void bradanex_api_CameraSettings_t_exposure_time_ms__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_exposure_time_ms__SWIG_1")]
  public static extern float bradanex_api_CameraSettings_t_exposure_time_ms__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_frame_rate_hz__SWIG_0")]
  public static extern void bradanex_api_CameraSettings_t_frame_rate_hz__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_frame_rate_hz__SWIG_1")]
  public static extern int bradanex_api_CameraSettings_t_frame_rate_hz__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_gain_db__SWIG_0")]
  public static extern void bradanex_api_CameraSettings_t_gain_db__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, sbyte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_gain_db__SWIG_1")]
  public static extern sbyte bradanex_api_CameraSettings_t_gain_db__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_undistort__SWIG_0")]
  public static extern void bradanex_api_CameraSettings_t_undistort__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, bool jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_CameraSettings_t_undistort__SWIG_1")]
  public static extern bool bradanex_api_CameraSettings_t_undistort__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_points__SWIG_0")]
  public static extern void bradanex_api_ColorPointCloud_t_points__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_points__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ColorPointCloud_t_points__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_sample_id__SWIG_0")]
  public static extern void bradanex_api_ColorPointCloud_t_sample_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_sample_id__SWIG_1")]
  public static extern long bradanex_api_ColorPointCloud_t_sample_id__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_serial_id__SWIG_0")]
  public static extern void bradanex_api_ColorPointCloud_t_serial_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_serial_id__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ColorPointCloud_t_serial_id__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_serial_id__SWIG_3")]
  public static extern void bradanex_api_ColorPointCloud_t_serial_id__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_timestamp__SWIG_0")]
  public static extern void bradanex_api_ColorPointCloud_t_timestamp__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ColorPointCloud_t_timestamp__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ColorPointCloud_t_timestamp__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_EncodedJpgImage_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_EncodedJpgImage_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_EncodedJpgImage_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_delete_data")]
  public static extern void bradanex_api_EncodedJpgImage_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_deserialize")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_is_plain")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_EncodedJpgImage_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tPubSubType_serialize")]
  public static extern bool bradanex_api_EncodedJpgImage_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_EncodedJpgImage_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tSeq_Count")]
  public static extern uint bradanex_api_EncodedJpgImage_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedJpgImage_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_EncodedJpgImage_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_EncodedStereoImage_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_EncodedStereoImage_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_EncodedStereoImage_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_delete_data")]
  public static extern void bradanex_api_EncodedStereoImage_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_deserialize")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_is_plain")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_EncodedStereoImage_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tPubSubType_serialize")]
  public static extern bool bradanex_api_EncodedStereoImage_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_EncodedStereoImage_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tSeq_Count")]
  public static extern uint bradanex_api_EncodedStereoImage_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_EncodedStereoImage_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_EncodedStereoImage_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_ImageMetaData_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_ImageMetaData_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_ImageMetaData_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_delete_data")]
  public static extern void bradanex_api_ImageMetaData_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_deserialize")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_is_plain")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_ImageMetaData_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_tPubSubType_serialize")]
  public static extern bool bradanex_api_ImageMetaData_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_body_T_cam__SWIG_0")]
  public static extern void bradanex_api_ImageMetaData_t_body_T_cam__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_body_T_cam__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImageMetaData_t_body_T_cam__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_calibration__SWIG_0")]
  public static extern void bradanex_api_ImageMetaData_t_calibration__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_calibration__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImageMetaData_t_calibration__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_date_time_us__SWIG_0")]
  public static extern void bradanex_api_ImageMetaData_t_date_time_us__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_date_time_us__SWIG_1")]
  public static extern long bradanex_api_ImageMetaData_t_date_time_us__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_exposure_us__SWIG_0")]
  public static extern void bradanex_api_ImageMetaData_t_exposure_us__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_exposure_us__SWIG_1")]
  public static extern int bradanex_api_ImageMetaData_t_exposure_us__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_frame_id__SWIG_0")]
  public static extern void bradanex_api_ImageMetaData_t_frame_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_frame_id__SWIG_1")]
  public static extern int bradanex_api_ImageMetaData_t_frame_id__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_gain_db__SWIG_0")]
  public static extern void bradanex_api_ImageMetaData_t_gain_db__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_gain_db__SWIG_1")]
  public static extern int bradanex_api_ImageMetaData_t_gain_db__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_serial_id__SWIG_0")]
  public static extern void bradanex_api_ImageMetaData_t_serial_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_serial_id__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImageMetaData_t_serial_id__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImageMetaData_t_serial_id__SWIG_3")]
  public static extern void bradanex_api_ImageMetaData_t_serial_id__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_ImuDataFlat_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_ImuDataFlat_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_ImuDataFlat_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_delete_data")]
  public static extern void bradanex_api_ImuDataFlat_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_deserialize")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_is_plain")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_ImuDataFlat_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tPubSubType_serialize")]
  public static extern bool bradanex_api_ImuDataFlat_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_ImuDataFlat_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tSeq_Count")]
  public static extern uint bradanex_api_ImuDataFlat_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_ImuDataFlat_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_linear_acceleration__SWIG_0")]
  public static extern void bradanex_api_ImuDataFlat_t_linear_acceleration__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_linear_acceleration__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImuDataFlat_t_linear_acceleration__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_nanosec__SWIG_0")]
  public static extern void bradanex_api_ImuDataFlat_t_nanosec__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_nanosec__SWIG_1")]
  public static extern int bradanex_api_ImuDataFlat_t_nanosec__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_packet_count__SWIG_0")]
  public static extern void bradanex_api_ImuDataFlat_t_packet_count__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_packet_count__SWIG_1")]
  public static extern ushort bradanex_api_ImuDataFlat_t_packet_count__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_rotational_velocity__SWIG_0")]
  public static extern void bradanex_api_ImuDataFlat_t_rotational_velocity__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_rotational_velocity__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImuDataFlat_t_rotational_velocity__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_sec__SWIG_0")]
  public static extern void bradanex_api_ImuDataFlat_t_sec__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_sec__SWIG_1")]
  public static extern long bradanex_api_ImuDataFlat_t_sec__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_serial_id__SWIG_0")]
  public static extern void bradanex_api_ImuDataFlat_t_serial_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_serial_id__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImuDataFlat_t_serial_id__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuDataFlat_t_serial_id__SWIG_3")]
  public static extern void bradanex_api_ImuDataFlat_t_serial_id__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_ImuData_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_ImuData_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_ImuData_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_ImuData_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_ImuData_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_ImuData_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_ImuData_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_ImuData_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_delete_data")]
  public static extern void bradanex_api_ImuData_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_deserialize")]
  public static extern bool bradanex_api_ImuData_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_ImuData_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_is_plain")]
  public static extern bool bradanex_api_ImuData_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_ImuData_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tPubSubType_serialize")]
  public static extern bool bradanex_api_ImuData_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_ImuData_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tSeq_Count")]
  public static extern uint bradanex_api_ImuData_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_ImuData_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_linear_acceleration__SWIG_0")]
  public static extern void bradanex_api_ImuData_t_linear_acceleration__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_linear_acceleration__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImuData_t_linear_acceleration__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_packet_count__SWIG_0")]
  public static extern void bradanex_api_ImuData_t_packet_count__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, ushort jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_packet_count__SWIG_1")]
  public static extern ushort bradanex_api_ImuData_t_packet_count__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_rotational_velocity__SWIG_0")]
  public static extern void bradanex_api_ImuData_t_rotational_velocity__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_rotational_velocity__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImuData_t_rotational_velocity__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_serial_id__SWIG_0")]
  public static extern void bradanex_api_ImuData_t_serial_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_serial_id__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImuData_t_serial_id__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_serial_id__SWIG_3")]
  public static extern void bradanex_api_ImuData_t_serial_id__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_timestamp__SWIG_0")]
  public static extern void bradanex_api_ImuData_t_timestamp__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_ImuData_t_timestamp__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_ImuData_t_timestamp__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_LedSettings_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_LedSettings_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_LedSettings_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_delete_data")]
  public static extern void bradanex_api_LedSettings_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_deserialize")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_is_plain")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_LedSettings_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tPubSubType_serialize")]
  public static extern bool bradanex_api_LedSettings_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_LedSettings_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tSeq_Count")]
  public static extern uint bradanex_api_LedSettings_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_LedSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_t_intensity__SWIG_0")]
  public static extern void bradanex_api_LedSettings_t_intensity__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, sbyte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_t_intensity__SWIG_1")]
  public static extern sbyte bradanex_api_LedSettings_t_intensity__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_t_mode__SWIG_0")]
  public static extern void bradanex_api_LedSettings_t_mode__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_LedSettings_t_mode__SWIG_1")]
  public static extern int bradanex_api_LedSettings_t_mode__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_MCUStatus_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_MCUStatus_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_MCUStatus_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_delete_data")]
  public static extern void bradanex_api_MCUStatus_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_deserialize")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_is_plain")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_MCUStatus_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tPubSubType_serialize")]
  public static extern bool bradanex_api_MCUStatus_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_MCUStatus_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tSeq_Count")]
  public static extern uint bradanex_api_MCUStatus_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_MCUStatus_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_MCUStatus_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_PinholeCameraParams_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_PinholeCameraParams_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_PinholeCameraParams_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_delete_data")]
  public static extern void bradanex_api_PinholeCameraParams_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_deserialize")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_is_plain")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_PinholeCameraParams_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tPubSubType_serialize")]
  public static extern bool bradanex_api_PinholeCameraParams_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_PinholeCameraParams_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tSeq_Count")]
  public static extern uint bradanex_api_PinholeCameraParams_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_PinholeCameraParams_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_PinholeCameraParams_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_SettingsRequest_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_SettingsRequest_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_SettingsRequest_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_delete_data")]
  public static extern void bradanex_api_SettingsRequest_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_deserialize")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_is_plain")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_SettingsRequest_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tPubSubType_serialize")]
  public static extern bool bradanex_api_SettingsRequest_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_SettingsRequest_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tSeq_Count")]
  public static extern uint bradanex_api_SettingsRequest_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SettingsRequest_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_SettingsRequest_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_StreamingSettings_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_StreamingSettings_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_StreamingSettings_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_delete_data")]
  public static extern void bradanex_api_StreamingSettings_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_deserialize")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_is_plain")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_StreamingSettings_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tPubSubType_serialize")]
  public static extern bool bradanex_api_StreamingSettings_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_StreamingSettings_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tSeq_Count")]
  public static extern uint bradanex_api_StreamingSettings_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_StreamingSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_StreamingSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_SystemStatus_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_delete_data")]
  public static extern void bradanex_api_SystemStatus_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_deserialize")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_is_plain")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_SystemStatus_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tPubSubType_serialize")]
  public static extern bool bradanex_api_SystemStatus_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tSeq_Count")]
  public static extern uint bradanex_api_SystemStatus_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_cpu_load_percent__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_cpu_load_percent__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, short jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_cpu_load_percent__SWIG_1")]
  public static extern short bradanex_api_SystemStatus_t_cpu_load_percent__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_cpu_temperature__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_cpu_temperature__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_cpu_temperature__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_t_cpu_temperature__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_diagnostic_info__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_diagnostic_info__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_diagnostic_info__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_t_diagnostic_info__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_diagnostic_info__SWIG_3")]
  public static extern void bradanex_api_SystemStatus_t_diagnostic_info__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_disk_usage_percent__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_disk_usage_percent__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, sbyte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_disk_usage_percent__SWIG_1")]
  public static extern sbyte bradanex_api_SystemStatus_t_disk_usage_percent__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_gpu_load_percent__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_gpu_load_percent__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, sbyte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_gpu_load_percent__SWIG_1")]
  public static extern sbyte bradanex_api_SystemStatus_t_gpu_load_percent__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_ip_addresses__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_ip_addresses__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_ip_addresses__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_t_ip_addresses__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_memory_usage_gb__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_memory_usage_gb__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, float jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_memory_usage_gb__SWIG_1")]
  public static extern float bradanex_api_SystemStatus_t_memory_usage_gb__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_memory_usage_percent__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_memory_usage_percent__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, sbyte jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_memory_usage_percent__SWIG_1")]
  public static extern sbyte bradanex_api_SystemStatus_t_memory_usage_percent__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_network_usage_Mbps__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_network_usage_Mbps__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, short jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_network_usage_Mbps__SWIG_1")]
  public static extern short bradanex_api_SystemStatus_t_network_usage_Mbps__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_serial_id__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_serial_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_serial_id__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_t_serial_id__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_serial_id__SWIG_3")]
  public static extern void bradanex_api_SystemStatus_t_serial_id__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_time_source__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_time_source__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_time_source__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_t_time_source__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_time_source__SWIG_3")]
  public static extern void bradanex_api_SystemStatus_t_time_source__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_timestamp__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_timestamp__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_timestamp__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_t_timestamp__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_version__SWIG_0")]
  public static extern void bradanex_api_SystemStatus_t_version__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_version__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_SystemStatus_t_version__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_SystemStatus_t_version__SWIG_3")]
  public static extern void bradanex_api_SystemStatus_t_version__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_TimeStamp_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_TimeStamp_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_TimeStamp_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_delete_data")]
  public static extern void bradanex_api_TimeStamp_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_deserialize")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_is_plain")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_TimeStamp_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_tPubSubType_serialize")]
  public static extern bool bradanex_api_TimeStamp_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_t_nanosec__SWIG_0")]
  public static extern void bradanex_api_TimeStamp_t_nanosec__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_t_nanosec__SWIG_1")]
  public static extern int bradanex_api_TimeStamp_t_nanosec__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_t_sec__SWIG_0")]
  public static extern void bradanex_api_TimeStamp_t_sec__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_t_sec__SWIG_1")]
  public static extern long bradanex_api_TimeStamp_t_sec__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_t_time_source__SWIG_0")]
  public static extern void bradanex_api_TimeStamp_t_time_source__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStamp_t_time_source__SWIG_1")]
  public static extern int bradanex_api_TimeStamp_t_time_source__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_TimeStatus_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_TimeStatus_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_TimeStatus_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_delete_data")]
  public static extern void bradanex_api_TimeStatus_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_deserialize")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_is_plain")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_TimeStatus_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tPubSubType_serialize")]
  public static extern bool bradanex_api_TimeStatus_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_TimeStatus_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tSeq_Count")]
  public static extern uint bradanex_api_TimeStatus_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_TimeStatus_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_microcontroller_time__SWIG_0")]
  public static extern void bradanex_api_TimeStatus_t_microcontroller_time__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_microcontroller_time__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_TimeStatus_t_microcontroller_time__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pps_state__SWIG_0")]
  public static extern void bradanex_api_TimeStatus_t_pps_state__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pps_state__SWIG_1")]
  public static extern int bradanex_api_TimeStatus_t_pps_state__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pps_tag_count__SWIG_0")]
  public static extern void bradanex_api_TimeStatus_t_pps_tag_count__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pps_tag_count__SWIG_1")]
  public static extern long bradanex_api_TimeStatus_t_pps_tag_count__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pps_time__SWIG_0")]
  public static extern void bradanex_api_TimeStatus_t_pps_time__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pps_time__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_TimeStatus_t_pps_time__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pps_trigger_count__SWIG_0")]
  public static extern void bradanex_api_TimeStatus_t_pps_trigger_count__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pps_trigger_count__SWIG_1")]
  public static extern long bradanex_api_TimeStatus_t_pps_trigger_count__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pulse_variance_us__SWIG_0")]
  public static extern void bradanex_api_TimeStatus_t_pulse_variance_us__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TimeStatus_t_pulse_variance_us__SWIG_1")]
  public static extern long bradanex_api_TimeStatus_t_pulse_variance_us__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_Transform_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_Transform_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_Transform_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_Transform_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_Transform_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_Transform_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_Transform_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_Transform_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_delete_data")]
  public static extern void bradanex_api_Transform_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_deserialize")]
  public static extern bool bradanex_api_Transform_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_Transform_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_is_plain")]
  public static extern bool bradanex_api_Transform_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_Transform_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tPubSubType_serialize")]
  public static extern bool bradanex_api_Transform_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_Transform_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tSeq_Count")]
  public static extern uint bradanex_api_Transform_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_Transform_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_t_q__SWIG_0")]
  public static extern void bradanex_api_Transform_t_q__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_t_q__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_Transform_t_q__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_t_translation__SWIG_0")]
  public static extern void bradanex_api_Transform_t_translation__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Transform_t_translation__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_Transform_t_translation__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TriggerStatus_t_camera_id__SWIG_0")]
  public static extern void bradanex_api_TriggerStatus_t_camera_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TriggerStatus_t_camera_id__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_TriggerStatus_t_camera_id__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TriggerStatus_t_camera_id__SWIG_3")]
  public static extern void bradanex_api_TriggerStatus_t_camera_id__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TriggerStatus_t_strobe_count__SWIG_0")]
  public static extern void bradanex_api_TriggerStatus_t_strobe_count__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TriggerStatus_t_strobe_count__SWIG_1")]
  public static extern long bradanex_api_TriggerStatus_t_strobe_count__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TriggerStatus_t_trigger_count__SWIG_0")]
  public static extern void bradanex_api_TriggerStatus_t_trigger_count__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_TriggerStatus_t_trigger_count__SWIG_1")]
  public static extern long bradanex_api_TriggerStatus_t_trigger_count__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_Vec3_tPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_calculate_serialized_size")]
  public static extern uint bradanex_api_Vec3_tPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_compute_key__SWIG_0")]
  public static extern bool bradanex_api_Vec3_tPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_compute_key__SWIG_1")]
  public static extern bool bradanex_api_Vec3_tPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_compute_key__SWIG_2")]
  public static extern bool bradanex_api_Vec3_tPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_compute_key__SWIG_3")]
  public static extern bool bradanex_api_Vec3_tPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_construct_sample")]
  public static extern bool bradanex_api_Vec3_tPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_create_data")]
  public static extern global::System.IntPtr bradanex_api_Vec3_tPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_delete_data")]
  public static extern void bradanex_api_Vec3_tPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_deserialize")]
  public static extern bool bradanex_api_Vec3_tPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_is_bounded")]
  public static extern bool bradanex_api_Vec3_tPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_is_plain")]
  public static extern bool bradanex_api_Vec3_tPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_register_type_object_representation")]
  public static extern void bradanex_api_Vec3_tPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tPubSubType_serialize")]
  public static extern bool bradanex_api_Vec3_tPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tSeq_At")]
  public static extern global::System.IntPtr bradanex_api_Vec3_tSeq_At(global::System.Runtime.InteropServices.HandleRef jarg1, uint jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tSeq_Count")]
  public static extern uint bradanex_api_Vec3_tSeq_Count(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_Vec3_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api_Vec3_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_data__SWIG_0")]
  public static extern void bradanex_api_VideoPacket_t_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_data__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_VideoPacket_t_data__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_dts_ns__SWIG_0")]
  public static extern void bradanex_api_VideoPacket_t_dts_ns__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_dts_ns__SWIG_1")]
  public static extern long bradanex_api_VideoPacket_t_dts_ns__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_duration_ns__SWIG_0")]
  public static extern void bradanex_api_VideoPacket_t_duration_ns__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_duration_ns__SWIG_1")]
  public static extern long bradanex_api_VideoPacket_t_duration_ns__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_frame_id__SWIG_0")]
  public static extern void bradanex_api_VideoPacket_t_frame_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_frame_id__SWIG_1")]
  public static extern long bradanex_api_VideoPacket_t_frame_id__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_pts_ns__SWIG_0")]
  public static extern void bradanex_api_VideoPacket_t_pts_ns__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, long jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_pts_ns__SWIG_1")]
  public static extern long bradanex_api_VideoPacket_t_pts_ns__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_serial_id__SWIG_0")]
  public static extern void bradanex_api_VideoPacket_t_serial_id__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_serial_id__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_VideoPacket_t_serial_id__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_serial_id__SWIG_3")]
  public static extern void bradanex_api_VideoPacket_t_serial_id__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_timestamp__SWIG_0")]
  public static extern void bradanex_api_VideoPacket_t_timestamp__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api_VideoPacket_t_timestamp__SWIG_2")]
  public static extern global::System.IntPtr bradanex_api_VideoPacket_t_timestamp__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__ApiResponse_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__ApiResponse_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__AutoExposureSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__AutoExposureSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__AutoGainSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__AutoGainSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__CameraCalibration_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__CameraCalibration_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__CameraSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__CameraSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__EncodedJpgImage_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__EncodedJpgImage_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__EncodedStereoImage_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__EncodedStereoImage_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__ImuDataFlat_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__ImuDataFlat_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__ImuData_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__ImuData_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__LedSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__LedSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__MCUStatus_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__MCUStatus_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__PinholeCameraParams_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__PinholeCameraParams_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__SettingsRequest_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__SettingsRequest_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__StreamingSettings_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__StreamingSettings_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__SystemStatus_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__SystemStatus_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__TimeStatus_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__TimeStatus_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__Transform_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__Transform_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__TriggerStatus_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__TriggerStatus_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__Vec3_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__Vec3_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_bradanex_api__VideoPacket_tSeq_SWIGUpcast")]
  public static extern global::System.IntPtr bradanex_api__VideoPacket_tSeq_SWIGUpcast(global::System.IntPtr jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core_Header_t")]
  public static extern void delete_ALVETRO_Core_Header_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core_Header_tPubSubType")]
  public static extern void delete_ALVETRO_Core_Header_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core_Header_tSeq")]
  public static extern void delete_ALVETRO_Core_Header_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core_NaviScanTimestamp_t")]
  public static extern void delete_ALVETRO_Core_NaviScanTimestamp_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core_NaviScanTimestamp_tPubSubType")]
  public static extern void delete_ALVETRO_Core_NaviScanTimestamp_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core_NaviScanTimestamp_tSeq")]
  public static extern void delete_ALVETRO_Core_NaviScanTimestamp_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core_TimeStamp_t")]
  public static extern void delete_ALVETRO_Core_TimeStamp_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core__Header_tSeq")]
  public static extern void delete_ALVETRO_Core__Header_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Core__NaviScanTimestamp_tSeq")]
  public static extern void delete_ALVETRO_Core__NaviScanTimestamp_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_NorthingEasting64f_t")]
  public static extern void delete_ALVETRO_Geometry_NorthingEasting64f_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_NorthingEasting64f_tPubSubType")]
  public static extern void delete_ALVETRO_Geometry_NorthingEasting64f_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_NorthingEasting64f_tSeq")]
  public static extern void delete_ALVETRO_Geometry_NorthingEasting64f_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Orientation32f_t")]
  public static extern void delete_ALVETRO_Geometry_Orientation32f_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Orientation32f_tPubSubType")]
  public static extern void delete_ALVETRO_Geometry_Orientation32f_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Orientation32f_tSeq")]
  public static extern void delete_ALVETRO_Geometry_Orientation32f_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_OrientationRPY_t")]
  public static extern void delete_ALVETRO_Geometry_OrientationRPY_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_OrientationRPY_tPubSubType")]
  public static extern void delete_ALVETRO_Geometry_OrientationRPY_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_OrientationRPY_tSeq")]
  public static extern void delete_ALVETRO_Geometry_OrientationRPY_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Point3D_t")]
  public static extern void delete_ALVETRO_Geometry_Point3D_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Point3D_tPubSubType")]
  public static extern void delete_ALVETRO_Geometry_Point3D_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Point3D_tSeq")]
  public static extern void delete_ALVETRO_Geometry_Point3D_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_PointENZ_t")]
  public static extern void delete_ALVETRO_Geometry_PointENZ_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_PointENZ_tPubSubType")]
  public static extern void delete_ALVETRO_Geometry_PointENZ_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_PointENZ_tSeq")]
  public static extern void delete_ALVETRO_Geometry_PointENZ_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Pose32f_t")]
  public static extern void delete_ALVETRO_Geometry_Pose32f_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Pose32f_tPubSubType")]
  public static extern void delete_ALVETRO_Geometry_Pose32f_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Pose32f_tSeq")]
  public static extern void delete_ALVETRO_Geometry_Pose32f_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_PoseRPY")]
  public static extern void delete_ALVETRO_Geometry_PoseRPY(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_PoseRPYPubSubType")]
  public static extern void delete_ALVETRO_Geometry_PoseRPYPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_PoseRPYSeq")]
  public static extern void delete_ALVETRO_Geometry_PoseRPYSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Position32f_t")]
  public static extern void delete_ALVETRO_Geometry_Position32f_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Position32f_tPubSubType")]
  public static extern void delete_ALVETRO_Geometry_Position32f_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Position32f_tSeq")]
  public static extern void delete_ALVETRO_Geometry_Position32f_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry_Position32i_t")]
  public static extern void delete_ALVETRO_Geometry_Position32i_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry__NorthingEasting64f_tSeq")]
  public static extern void delete_ALVETRO_Geometry__NorthingEasting64f_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry__Orientation32f_tSeq")]
  public static extern void delete_ALVETRO_Geometry__Orientation32f_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry__OrientationRPY_tSeq")]
  public static extern void delete_ALVETRO_Geometry__OrientationRPY_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry__Point3D_tSeq")]
  public static extern void delete_ALVETRO_Geometry__Point3D_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry__PointENZ_tSeq")]
  public static extern void delete_ALVETRO_Geometry__PointENZ_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry__Pose32f_tSeq")]
  public static extern void delete_ALVETRO_Geometry__Pose32f_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry__PoseRPYSeq")]
  public static extern void delete_ALVETRO_Geometry__PoseRPYSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Geometry__Position32f_tSeq")]
  public static extern void delete_ALVETRO_Geometry__Position32f_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_CommonInstrumentData_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_CommonInstrumentData_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ControlStatus_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_ControlStatus_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_InstrumentHeader_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_InstrumentHeader_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_NaviScanHeader_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_NaviScanHeader_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_Pipe_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_Pipe_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_Pipe_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_Pipe_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_Pipe_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput_Pipe_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_RelativeTime_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_RelativeTime_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanLaserPolar_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanLaserPolar_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanPoint_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanPoint_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_ScanPoint_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput_ScanPoint_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_Scan_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_Scan_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_Scan_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_Scan_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_Scan_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput_Scan_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_SidescanDTM_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_SidescanDTM_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_SidescanDTM_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput_SidescanDTM_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_SidescanWaterfall_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_SidescanWaterfall_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_WedgeV2_t")]
  public static extern void delete_ALVETRO_NaviScanOutput_WedgeV2_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType")]
  public static extern void delete_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput_WedgeV2_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput_WedgeV2_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput__CommonInstrumentData_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput__CommonInstrumentData_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput__ScanLaserPolar_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput__ScanLaserPolar_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput__ScanPoint_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput__ScanPoint_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput__Scan_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput__Scan_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput__SidescanDTM_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput__SidescanDTM_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput__SidescanWaterfall_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput__SidescanWaterfall_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_NaviScanOutput__WedgeV2_tSeq")]
  public static extern void delete_ALVETRO_NaviScanOutput__WedgeV2_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Camera_EncodedImage")]
  public static extern void delete_ALVETRO_Sensor_Camera_EncodedImage(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Camera_EncodedImageSeq")]
  public static extern void delete_ALVETRO_Sensor_Camera_EncodedImageSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Camera_ImageMetaData_t")]
  public static extern void delete_ALVETRO_Sensor_Camera_ImageMetaData_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType")]
  public static extern void delete_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Camera_ImageMetaData_tSeq")]
  public static extern void delete_ALVETRO_Sensor_Camera_ImageMetaData_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Camera__EncodedImageSeq")]
  public static extern void delete_ALVETRO_Sensor_Camera__EncodedImageSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Camera__ImageMetaData_tSeq")]
  public static extern void delete_ALVETRO_Sensor_Camera__ImageMetaData_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Fls")]
  public static extern void delete_ALVETRO_Sensor_Fls(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_FlsPubSubType")]
  public static extern void delete_ALVETRO_Sensor_FlsPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_FlsSeq")]
  public static extern void delete_ALVETRO_Sensor_FlsSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_PointCloud")]
  public static extern void delete_ALVETRO_Sensor_PointCloud(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_PointCloudPubSubType")]
  public static extern void delete_ALVETRO_Sensor_PointCloudPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_PointCloudSeq")]
  public static extern void delete_ALVETRO_Sensor_PointCloudSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_PointField_t")]
  public static extern void delete_ALVETRO_Sensor_PointField_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_PointField_tPubSubType")]
  public static extern void delete_ALVETRO_Sensor_PointField_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_PointField_tSeq")]
  public static extern void delete_ALVETRO_Sensor_PointField_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor__FlsSeq")]
  public static extern void delete_ALVETRO_Sensor__FlsSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor__PointCloudSeq")]
  public static extern void delete_ALVETRO_Sensor__PointCloudSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor__PointField_tSeq")]
  public static extern void delete_ALVETRO_Sensor__PointField_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_StringStatus")]
  public static extern void delete_ALVETRO_Status_StringStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_StringStatusPubSubType")]
  public static extern void delete_ALVETRO_Status_StringStatusPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_StringStatusSeq")]
  public static extern void delete_ALVETRO_Status_StringStatusSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleAlarm")]
  public static extern void delete_ALVETRO_Status_VehicleAlarm(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleAlarmPubSubType")]
  public static extern void delete_ALVETRO_Status_VehicleAlarmPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleAlarmSeq")]
  public static extern void delete_ALVETRO_Status_VehicleAlarmSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleEvent")]
  public static extern void delete_ALVETRO_Status_VehicleEvent(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleEventPubSubType")]
  public static extern void delete_ALVETRO_Status_VehicleEventPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleEventSeq")]
  public static extern void delete_ALVETRO_Status_VehicleEventSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleProgression")]
  public static extern void delete_ALVETRO_Status_VehicleProgression(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleProgressionPubSubType")]
  public static extern void delete_ALVETRO_Status_VehicleProgressionPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleProgressionSeq")]
  public static extern void delete_ALVETRO_Status_VehicleProgressionSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleStatus")]
  public static extern void delete_ALVETRO_Status_VehicleStatus(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleStatusPubSubType")]
  public static extern void delete_ALVETRO_Status_VehicleStatusPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status_VehicleStatusSeq")]
  public static extern void delete_ALVETRO_Status_VehicleStatusSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status__StringStatusSeq")]
  public static extern void delete_ALVETRO_Status__StringStatusSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status__VehicleAlarmSeq")]
  public static extern void delete_ALVETRO_Status__VehicleAlarmSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status__VehicleEventSeq")]
  public static extern void delete_ALVETRO_Status__VehicleEventSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status__VehicleProgressionSeq")]
  public static extern void delete_ALVETRO_Status__VehicleProgressionSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Status__VehicleStatusSeq")]
  public static extern void delete_ALVETRO_Status__VehicleStatusSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_ColoredPoints_t")]
  public static extern void delete_ALVETRO_VSLAM_ColoredPoints_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_ColoredPoints_tPubSubType")]
  public static extern void delete_ALVETRO_VSLAM_ColoredPoints_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_ColoredPoints_tSeq")]
  public static extern void delete_ALVETRO_VSLAM_ColoredPoints_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_GeoTransform")]
  public static extern void delete_ALVETRO_VSLAM_GeoTransform(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LiveData")]
  public static extern void delete_ALVETRO_VSLAM_LiveData(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LiveDataPubSubType")]
  public static extern void delete_ALVETRO_VSLAM_LiveDataPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LiveDataSeq")]
  public static extern void delete_ALVETRO_VSLAM_LiveDataSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LiveMap")]
  public static extern void delete_ALVETRO_VSLAM_LiveMap(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LiveMapPubSubType")]
  public static extern void delete_ALVETRO_VSLAM_LiveMapPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LiveMapSeq")]
  public static extern void delete_ALVETRO_VSLAM_LiveMapSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LoopUpdate")]
  public static extern void delete_ALVETRO_VSLAM_LoopUpdate(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LoopUpdatePubSubType")]
  public static extern void delete_ALVETRO_VSLAM_LoopUpdatePubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LoopUpdateSeq")]
  public static extern void delete_ALVETRO_VSLAM_LoopUpdateSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_MapUpdate")]
  public static extern void delete_ALVETRO_VSLAM_MapUpdate(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_MapUpdatePubSubType")]
  public static extern void delete_ALVETRO_VSLAM_MapUpdatePubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_MapUpdateSeq")]
  public static extern void delete_ALVETRO_VSLAM_MapUpdateSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM__ColoredPoints_tSeq")]
  public static extern void delete_ALVETRO_VSLAM__ColoredPoints_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM__LiveDataSeq")]
  public static extern void delete_ALVETRO_VSLAM__LiveDataSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM__LiveMapSeq")]
  public static extern void delete_ALVETRO_VSLAM__LiveMapSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM__LoopUpdateSeq")]
  public static extern void delete_ALVETRO_VSLAM__LoopUpdateSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM__MapUpdateSeq")]
  public static extern void delete_ALVETRO_VSLAM__MapUpdateSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ColorPoint_t_vector")]
  public static extern void delete_ColorPoint_t_vector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_NorviNex_EPose_ESixDPosePubSubType")]
  public static extern void delete_NorviNex_EPose_ESixDPosePubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_NorviNex_EPose_ESixDPoseSeq")]
  public static extern void delete_NorviNex_EPose_ESixDPoseSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_NorviNex_EPose__ESixDPoseSeq")]
  public static extern void delete_NorviNex_EPose__ESixDPoseSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_NorviNex_ETest_ETestStringPubSubType")]
  public static extern void delete_NorviNex_ETest_ETestStringPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_NorviNex_ETest_ETestStringSeq")]
  public static extern void delete_NorviNex_ETest_ETestStringSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_NorviNex_ETest__ETestStringSeq")]
  public static extern void delete_NorviNex_ETest__ETestStringSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_PointField_t_vector")]
  public static extern void delete_PointField_t_vector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ScanPoint_t_vector")]
  public static extern void delete_ScanPoint_t_vector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete___Pipe_tSeq")]
  public static extern void delete___Pipe_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ApiResponse_t")]
  public static extern void delete_bradanex_api_ApiResponse_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ApiResponse_tSeq")]
  public static extern void delete_bradanex_api_ApiResponse_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_AutoExposureSettings_t")]
  public static extern void delete_bradanex_api_AutoExposureSettings_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_AutoExposureSettings_tPubSubType")]
  public static extern void delete_bradanex_api_AutoExposureSettings_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_AutoExposureSettings_tSeq")]
  public static extern void delete_bradanex_api_AutoExposureSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_AutoGainSettings_t")]
  public static extern void delete_bradanex_api_AutoGainSettings_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_AutoGainSettings_tPubSubType")]
  public static extern void delete_bradanex_api_AutoGainSettings_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_AutoGainSettings_tSeq")]
  public static extern void delete_bradanex_api_AutoGainSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_CameraCalibration_t")]
  public static extern void delete_bradanex_api_CameraCalibration_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_CameraCalibration_tPubSubType")]
  public static extern void delete_bradanex_api_CameraCalibration_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_CameraCalibration_tSeq")]
  public static extern void delete_bradanex_api_CameraCalibration_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_CameraSettings_t")]
  public static extern void delete_bradanex_api_CameraSettings_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_CameraSettings_tPubSubType")]
  public static extern void delete_bradanex_api_CameraSettings_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_CameraSettings_tSeq")]
  public static extern void delete_bradanex_api_CameraSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ColorPointCloud_t")]
  public static extern void delete_bradanex_api_ColorPointCloud_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_EncodedJpgImage_t")]
  public static extern void delete_bradanex_api_EncodedJpgImage_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_EncodedJpgImage_tPubSubType")]
  public static extern void delete_bradanex_api_EncodedJpgImage_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_EncodedJpgImage_tSeq")]
  public static extern void delete_bradanex_api_EncodedJpgImage_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_EncodedStereoImage_t")]
  public static extern void delete_bradanex_api_EncodedStereoImage_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_EncodedStereoImage_tPubSubType")]
  public static extern void delete_bradanex_api_EncodedStereoImage_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_EncodedStereoImage_tSeq")]
  public static extern void delete_bradanex_api_EncodedStereoImage_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ImageMetaData_t")]
  public static extern void delete_bradanex_api_ImageMetaData_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ImageMetaData_tPubSubType")]
  public static extern void delete_bradanex_api_ImageMetaData_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ImuDataFlat_t")]
  public static extern void delete_bradanex_api_ImuDataFlat_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ImuDataFlat_tPubSubType")]
  public static extern void delete_bradanex_api_ImuDataFlat_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ImuDataFlat_tSeq")]
  public static extern void delete_bradanex_api_ImuDataFlat_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ImuData_t")]
  public static extern void delete_bradanex_api_ImuData_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ImuData_tPubSubType")]
  public static extern void delete_bradanex_api_ImuData_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_ImuData_tSeq")]
  public static extern void delete_bradanex_api_ImuData_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_LedSettings_t")]
  public static extern void delete_bradanex_api_LedSettings_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_LedSettings_tPubSubType")]
  public static extern void delete_bradanex_api_LedSettings_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_LedSettings_tSeq")]
  public static extern void delete_bradanex_api_LedSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_MCUStatus_t")]
  public static extern void delete_bradanex_api_MCUStatus_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_MCUStatus_tPubSubType")]
  public static extern void delete_bradanex_api_MCUStatus_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_MCUStatus_tSeq")]
  public static extern void delete_bradanex_api_MCUStatus_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_PinholeCameraParams_t")]
  public static extern void delete_bradanex_api_PinholeCameraParams_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_PinholeCameraParams_tPubSubType")]
  public static extern void delete_bradanex_api_PinholeCameraParams_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_PinholeCameraParams_tSeq")]
  public static extern void delete_bradanex_api_PinholeCameraParams_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_Quaternion_t")]
  public static extern void delete_bradanex_api_Quaternion_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_SettingsRequest_t")]
  public static extern void delete_bradanex_api_SettingsRequest_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_SettingsRequest_tPubSubType")]
  public static extern void delete_bradanex_api_SettingsRequest_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_SettingsRequest_tSeq")]
  public static extern void delete_bradanex_api_SettingsRequest_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_StreamingSettings_t")]
  public static extern void delete_bradanex_api_StreamingSettings_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_StreamingSettings_tPubSubType")]
  public static extern void delete_bradanex_api_StreamingSettings_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_StreamingSettings_tSeq")]
  public static extern void delete_bradanex_api_StreamingSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_SystemStatus_t")]
  public static extern void delete_bradanex_api_SystemStatus_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_SystemStatus_tPubSubType")]
  public static extern void delete_bradanex_api_SystemStatus_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_SystemStatus_tSeq")]
  public static extern void delete_bradanex_api_SystemStatus_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_TimeStamp_t")]
  public static extern void delete_bradanex_api_TimeStamp_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_TimeStamp_tPubSubType")]
  public static extern void delete_bradanex_api_TimeStamp_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_TimeStatus_t")]
  public static extern void delete_bradanex_api_TimeStatus_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_TimeStatus_tPubSubType")]
  public static extern void delete_bradanex_api_TimeStatus_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_TimeStatus_tSeq")]
  public static extern void delete_bradanex_api_TimeStatus_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_Transform_t")]
  public static extern void delete_bradanex_api_Transform_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_Transform_tPubSubType")]
  public static extern void delete_bradanex_api_Transform_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_Transform_tSeq")]
  public static extern void delete_bradanex_api_Transform_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_TriggerStatus_t")]
  public static extern void delete_bradanex_api_TriggerStatus_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_Vec3_t")]
  public static extern void delete_bradanex_api_Vec3_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_Vec3_tPubSubType")]
  public static extern void delete_bradanex_api_Vec3_tPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_Vec3_tSeq")]
  public static extern void delete_bradanex_api_Vec3_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api_VideoPacket_t")]
  public static extern void delete_bradanex_api_VideoPacket_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__ApiResponse_tSeq")]
  public static extern void delete_bradanex_api__ApiResponse_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__AutoExposureSettings_tSeq")]
  public static extern void delete_bradanex_api__AutoExposureSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__AutoGainSettings_tSeq")]
  public static extern void delete_bradanex_api__AutoGainSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__CameraCalibration_tSeq")]
  public static extern void delete_bradanex_api__CameraCalibration_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__CameraSettings_tSeq")]
  public static extern void delete_bradanex_api__CameraSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__EncodedJpgImage_tSeq")]
  public static extern void delete_bradanex_api__EncodedJpgImage_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__EncodedStereoImage_tSeq")]
  public static extern void delete_bradanex_api__EncodedStereoImage_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__ImuDataFlat_tSeq")]
  public static extern void delete_bradanex_api__ImuDataFlat_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__ImuData_tSeq")]
  public static extern void delete_bradanex_api__ImuData_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__LedSettings_tSeq")]
  public static extern void delete_bradanex_api__LedSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__MCUStatus_tSeq")]
  public static extern void delete_bradanex_api__MCUStatus_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__PinholeCameraParams_tSeq")]
  public static extern void delete_bradanex_api__PinholeCameraParams_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__SettingsRequest_tSeq")]
  public static extern void delete_bradanex_api__SettingsRequest_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__StreamingSettings_tSeq")]
  public static extern void delete_bradanex_api__StreamingSettings_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__SystemStatus_tSeq")]
  public static extern void delete_bradanex_api__SystemStatus_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__TimeStatus_tSeq")]
  public static extern void delete_bradanex_api__TimeStatus_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__Transform_tSeq")]
  public static extern void delete_bradanex_api__Transform_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__TriggerStatus_tSeq")]
  public static extern void delete_bradanex_api__TriggerStatus_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__Vec3_tSeq")]
  public static extern void delete_bradanex_api__Vec3_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_bradanex_api__VideoPacket_tSeq")]
  public static extern void delete_bradanex_api__VideoPacket_tSeq(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_double_16_array")]
  public static extern void delete_double_16_array(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_double_9_array")]
  public static extern void delete_double_9_array(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_double_vector")]
  public static extern void delete_double_vector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_fixed_string_100")]
  public static extern void delete_fixed_string_100(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_fixed_string_1000")]
  public static extern void delete_fixed_string_1000(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_fixed_string_16_vector")]
  public static extern void delete_fixed_string_16_vector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_fixed_string_200")]
  public static extern void delete_fixed_string_200(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_fixed_string_255")]
  public static extern void delete_fixed_string_255(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_fixed_string_40")]
  public static extern void delete_fixed_string_40(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_float_3_array")]
  public static extern void delete_float_3_array(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_float_vector")]
  public static extern void delete_float_vector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_uint8_t_vector")]
  public static extern void delete_uint8_t_vector(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_Header_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Core_Header_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_Header_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Core_Header_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_Header_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Core_Header_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_Header_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Core_Header_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_Header_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Core_Header_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_Header_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Core_Header_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_NaviScanTimestamp_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Core_NaviScanTimestamp_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Core_NaviScanTimestamp_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_NaviScanTimestamp_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Core_NaviScanTimestamp_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_TimeStamp_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Core_TimeStamp_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Core_TimeStamp_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Core_TimeStamp_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_NorthingEasting64f_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_NorthingEasting64f_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_NorthingEasting64f_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_NorthingEasting64f_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_NorthingEasting64f_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Orientation32f_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Orientation32f_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Orientation32f_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Orientation32f_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Orientation32f_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_OrientationRPY_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_OrientationRPY_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_OrientationRPY_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_OrientationRPY_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_OrientationRPY_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Point3D_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Point3D_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Point3D_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Point3D_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Point3D_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Point3D_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Point3D_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Point3D_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Point3D_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Point3D_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PointENZ_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PointENZ_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PointENZ_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PointENZ_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PointENZ_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Pose32f_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Pose32f_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Pose32f_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Pose32f_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Pose32f_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Pose32f_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Pose32f_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Pose32f_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Pose32f_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Pose32f_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PoseRPYPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PoseRPYPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PoseRPYSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PoseRPYSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PoseRPYSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PoseRPYSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PoseRPYSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PoseRPYSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_PoseRPY__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_PoseRPY__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Position32f_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Position32f_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Position32f_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Position32f_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Position32f_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Position32f_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Position32f_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Position32f_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Position32f_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Position32f_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Position32f_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Position32f_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Position32i_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Position32i_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Geometry_Position32i_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Geometry_Position32i_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_CommonInstrumentData_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_CommonInstrumentData_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_CommonInstrumentData_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_CommonInstrumentData_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_CommonInstrumentData_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_CommonInstrumentData_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ControlStatus_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ControlStatus_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ControlStatus_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ControlStatus_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_InstrumentHeader_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_InstrumentHeader_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_NaviScanHeader_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_NaviScanHeader_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_NaviScanHeader_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_NaviScanHeader_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Pipe_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Pipe_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Pipe_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Pipe_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Pipe_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Pipe_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Pipe_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_RelativeTime_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_RelativeTime_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolarPoint_t_vector__SWIG_2(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolar_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolar_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolar_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolar_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanLaserPolar_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanLaserPolar_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanPoint_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanPoint_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanPoint_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanPoint_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_ScanPoint_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_ScanPoint_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Scan_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Scan_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Scan_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Scan_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Scan_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_Scan_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_Scan_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanDTM_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanDTM_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanDTM_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanDTM_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanDTM_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanDTM_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanWaterfall_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanWaterfall_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanWaterfall_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanWaterfall_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_SidescanWaterfall_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_SidescanWaterfall_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_WedgeV2_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_WedgeV2_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_WedgeV2_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_WedgeV2_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_NaviScanOutput_WedgeV2_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_NaviScanOutput_WedgeV2_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_EncodedImageSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_EncodedImage__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_EncodedImage__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_ImageMetaData_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_ImageMetaData_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_ImageMetaData_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_ImageMetaData_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_ImageMetaData_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_ImageMetaData_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_FlsPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_FlsPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_FlsSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_FlsSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_FlsSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_FlsSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_FlsSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_FlsSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Fls__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Fls__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Fls__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Fls__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointCloudPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointCloudPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointCloudSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointCloudSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointCloudSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointCloudSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointCloudSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointCloudSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointCloud__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointCloud__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointCloud__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointCloud__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointField_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointField_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointField_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointField_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointField_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointField_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointField_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointField_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointField_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointField_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_PointField_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_PointField_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_StringStatusPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Status_StringStatusPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_StringStatusSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_StringStatusSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_StringStatusSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Status_StringStatusSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_StringStatusSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Status_StringStatusSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_StringStatus__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_StringStatus__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleAlarmPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleAlarmPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleAlarmSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleAlarmSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleAlarmSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleAlarmSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleAlarmSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleAlarmSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleAlarm__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleAlarm__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleEventPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleEventPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleEventSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleEventSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleEventSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleEventSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleEventSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleEventSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleEvent__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleEvent__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleProgressionPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleProgressionPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleProgressionSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleProgressionSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleProgressionSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleProgressionSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleProgressionSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleProgressionSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleProgression__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleProgression__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleProgression__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleProgression__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleStatusPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleStatusPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleStatusSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleStatusSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleStatusSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleStatusSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleStatusSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleStatusSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleStatus__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleStatus__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Status_VehicleStatus__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_Status_VehicleStatus__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_ColoredPoints_tPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_ColoredPoints_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_ColoredPoints_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_ColoredPoints_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_ColoredPoints_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_ColoredPoints_t__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_ColoredPoints_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_GeoTransform__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_GeoTransform__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_GeoTransform__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_GeoTransform__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveDataPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveDataPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveDataSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveDataSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveDataSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveDataSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveDataSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveDataSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveData__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveData__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveMapPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveMapPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveMapSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveMapSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveMapSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveMapSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveMapSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveMapSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveMap__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveMap__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LoopUpdatePubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LoopUpdatePubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LoopUpdateSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LoopUpdateSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LoopUpdateSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LoopUpdateSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LoopUpdateSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LoopUpdateSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LoopUpdate__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LoopUpdate__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LoopUpdate__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LoopUpdate__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_MapUpdatePubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_MapUpdatePubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_MapUpdateSeq__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_MapUpdateSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_MapUpdateSeq__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_MapUpdateSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_MapUpdateSeq__SWIG_2")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_MapUpdateSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_MapUpdate__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_MapUpdate__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_MapUpdate__SWIG_1")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_MapUpdate__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_EPose_ESixDPosePubSubType")]
  public static extern global::System.IntPtr new_NorviNex_EPose_ESixDPosePubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_EPose_ESixDPoseSeq__SWIG_0")]
  public static extern global::System.IntPtr new_NorviNex_EPose_ESixDPoseSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_EPose_ESixDPoseSeq__SWIG_1")]
  public static extern global::System.IntPtr new_NorviNex_EPose_ESixDPoseSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_EPose_ESixDPoseSeq__SWIG_2")]
  public static extern global::System.IntPtr new_NorviNex_EPose_ESixDPoseSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_ETest_ETestStringPubSubType")]
  public static extern global::System.IntPtr new_NorviNex_ETest_ETestStringPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_ETest_ETestStringSeq__SWIG_0")]
  public static extern global::System.IntPtr new_NorviNex_ETest_ETestStringSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_ETest_ETestStringSeq__SWIG_1")]
  public static extern global::System.IntPtr new_NorviNex_ETest_ETestStringSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_NorviNex_ETest_ETestStringSeq__SWIG_2")]
  public static extern global::System.IntPtr new_NorviNex_ETest_ETestStringSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ApiResponse_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_ApiResponse_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ApiResponse_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_ApiResponse_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ApiResponse_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_ApiResponse_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ApiResponse_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_ApiResponse_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoExposureSettings_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_AutoExposureSettings_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoExposureSettings_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_AutoExposureSettings_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoExposureSettings_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_AutoExposureSettings_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoExposureSettings_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_AutoExposureSettings_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoExposureSettings_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_AutoExposureSettings_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoGainSettings_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_AutoGainSettings_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoGainSettings_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_AutoGainSettings_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoGainSettings_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_AutoGainSettings_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoGainSettings_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_AutoGainSettings_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_AutoGainSettings_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_AutoGainSettings_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraCalibration_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_CameraCalibration_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraCalibration_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_CameraCalibration_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraCalibration_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_CameraCalibration_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraCalibration_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_CameraCalibration_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraCalibration_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_CameraCalibration_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraSettings_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_CameraSettings_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraSettings_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_CameraSettings_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraSettings_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_CameraSettings_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraSettings_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_CameraSettings_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraSettings_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_CameraSettings_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_CameraSettings_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_CameraSettings_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ColorPointCloud_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_ColorPointCloud_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ColorPointCloud_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_ColorPointCloud_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedJpgImage_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedJpgImage_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedJpgImage_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedJpgImage_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedJpgImage_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedJpgImage_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedJpgImage_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedJpgImage_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedJpgImage_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedJpgImage_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedStereoImage_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedStereoImage_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedStereoImage_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedStereoImage_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedStereoImage_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedStereoImage_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedStereoImage_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedStereoImage_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_EncodedStereoImage_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_EncodedStereoImage_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImageMetaData_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_ImageMetaData_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImageMetaData_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_ImageMetaData_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImageMetaData_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_ImageMetaData_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuDataFlat_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_ImuDataFlat_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuDataFlat_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_ImuDataFlat_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuDataFlat_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_ImuDataFlat_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuDataFlat_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_ImuDataFlat_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuDataFlat_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_ImuDataFlat_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuDataFlat_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_ImuDataFlat_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuData_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_ImuData_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuData_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_ImuData_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuData_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_ImuData_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuData_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_ImuData_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuData_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_ImuData_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_ImuData_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_ImuData_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_LedSettings_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_LedSettings_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_LedSettings_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_LedSettings_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_LedSettings_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_LedSettings_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_LedSettings_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_LedSettings_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_LedSettings_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_LedSettings_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_LedSettings_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_LedSettings_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_MCUStatus_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_MCUStatus_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_MCUStatus_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_MCUStatus_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_MCUStatus_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_MCUStatus_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_MCUStatus_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_MCUStatus_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_MCUStatus_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_MCUStatus_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_PinholeCameraParams_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_PinholeCameraParams_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_PinholeCameraParams_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_PinholeCameraParams_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_PinholeCameraParams_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_PinholeCameraParams_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_PinholeCameraParams_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_PinholeCameraParams_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_PinholeCameraParams_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_PinholeCameraParams_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Quaternion_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_Quaternion_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SettingsRequest_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_SettingsRequest_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SettingsRequest_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_SettingsRequest_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SettingsRequest_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_SettingsRequest_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SettingsRequest_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_SettingsRequest_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SettingsRequest_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_SettingsRequest_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_StreamingSettings_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_StreamingSettings_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_StreamingSettings_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_StreamingSettings_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_StreamingSettings_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_StreamingSettings_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_StreamingSettings_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_StreamingSettings_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_StreamingSettings_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_StreamingSettings_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SystemStatus_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_SystemStatus_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SystemStatus_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_SystemStatus_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SystemStatus_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_SystemStatus_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SystemStatus_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_SystemStatus_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SystemStatus_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_SystemStatus_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_SystemStatus_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_SystemStatus_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStamp_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStamp_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStamp_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStamp_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStamp_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStamp_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStatus_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStatus_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStatus_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStatus_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStatus_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStatus_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStatus_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStatus_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStatus_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStatus_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TimeStatus_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_TimeStatus_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Transform_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_Transform_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Transform_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_Transform_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Transform_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_Transform_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Transform_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_Transform_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Transform_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_Transform_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Transform_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_Transform_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TriggerStatus_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_TriggerStatus_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_TriggerStatus_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_TriggerStatus_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Vec3_tPubSubType")]
  public static extern global::System.IntPtr new_bradanex_api_Vec3_tPubSubType();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Vec3_tSeq__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_Vec3_tSeq__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Vec3_tSeq__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_Vec3_tSeq__SWIG_1(int jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Vec3_tSeq__SWIG_2")]
  public static extern global::System.IntPtr new_bradanex_api_Vec3_tSeq__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_Vec3_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_Vec3_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_VideoPacket_t__SWIG_0")]
  public static extern global::System.IntPtr new_bradanex_api_VideoPacket_t__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_bradanex_api_VideoPacket_t__SWIG_1")]
  public static extern global::System.IntPtr new_bradanex_api_VideoPacket_t__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);
}
