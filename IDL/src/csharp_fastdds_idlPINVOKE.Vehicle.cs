/// <summary>
/// Native entry points of the vehicle messages' members the main program reads and writes (PoseRPY
/// with its position and orientation, the status texts and event position, fixed_string_255's text),
/// of the VSLAM LiveData (name, category, value union) and LiveMap members, and of the element
/// access of the number sequences.
/// </summary>
partial class csharp_fastdds_idlPINVOKE {

  /// <summary>
  /// Each declaration binds to the csharp_fastdds_idl native library through an explicit
  /// EntryPoint, so the C# name may change freely, but the EntryPoint string must match an exported
  /// symbol or the first call fails with EntryPointNotFoundException. The HandleRef argument
  /// carries the native object's address and keeps its managed wrapper reachable until the call
  /// returns, so a finalizer cannot delete the object mid-call. The __SWIG_0 forms take a value and
  /// return void, acting as setters; the __SWIG_1 forms take only the handle and return the value.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_t_x__SWIG_0")]
  public static extern void ALVETRO_Geometry_Point3D_t_x__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  /// <summary>
  /// Returns x as a double by value, so the caller gets a copy that later writes to the point do
  /// not change.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_t_x__SWIG_1")]
  public static extern double ALVETRO_Geometry_Point3D_t_x__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// y and z repeat the x pattern. Reading a whole point takes three separate native calls, and
  /// nothing here makes them one snapshot, so a writer on another thread can change the point
  /// between them.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_t_y__SWIG_0")]
  public static extern void ALVETRO_Geometry_Point3D_t_y__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_t_y__SWIG_1")]
  public static extern double ALVETRO_Geometry_Point3D_t_y__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_t_z__SWIG_0")]
  public static extern void ALVETRO_Geometry_Point3D_t_z__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_Point3D_t_z__SWIG_1")]
  public static extern double ALVETRO_Geometry_Point3D_t_z__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Roll, pitch and yaw are three independent doubles, each with its own setter and getter, and
  /// this layer applies no unit, range or wrap-around to them.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_t_roll__SWIG_0")]
  public static extern void ALVETRO_Geometry_OrientationRPY_t_roll__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_t_roll__SWIG_1")]
  public static extern double ALVETRO_Geometry_OrientationRPY_t_roll__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_t_pitch__SWIG_0")]
  public static extern void ALVETRO_Geometry_OrientationRPY_t_pitch__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_t_pitch__SWIG_1")]
  public static extern double ALVETRO_Geometry_OrientationRPY_t_pitch__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_t_yaw__SWIG_0")]
  public static extern void ALVETRO_Geometry_OrientationRPY_t_yaw__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_OrientationRPY_t_yaw__SWIG_1")]
  public static extern double ALVETRO_Geometry_OrientationRPY_t_yaw__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Only a getter is declared for header, so from here it can be read through the returned address
  /// but not assigned as a whole.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPY_header__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PoseRPY_header__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// The new position arrives as a second HandleRef, so the value must already exist as a native
  /// object wrapped on the managed side; plain x, y and z numbers cannot be passed here.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPY_position__SWIG_0")]
  public static extern void ALVETRO_Geometry_PoseRPY_position__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  /// <summary>
  /// Returns a bare IntPtr, which holds no managed reference, so nothing here keeps the PoseRPY
  /// wrapper reachable while the returned address is in use; keeping the parent alive for that time
  /// is left to the caller.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPY_position__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PoseRPY_position__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// orientation follows the same pattern as position: it is set by handle and read back as an
  /// IntPtr.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPY_orientation__SWIG_0")]
  public static extern void ALVETRO_Geometry_PoseRPY_orientation__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Geometry_PoseRPY_orientation__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Geometry_PoseRPY_orientation__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// The alarm and event descriptions are read-only and come back as addresses rather than strings,
  /// so their text is obtained by wrapping the address and converting it.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleAlarm_description__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleAlarm_description__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEvent_description__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleEvent_description__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// The event position is likewise read-only and returned as an address.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_VehicleEvent_position__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Status_VehicleEvent_position__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Unlike the descriptions, message crosses as a managed string in both directions. The default
  /// marshaller copies the text at the call, and a null string reaches native code as a null
  /// pointer.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatus_message__SWIG_0")]
  public static extern void ALVETRO_Status_StringStatus_message__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  /// <summary>
  /// Returns a new managed string, so editing it never changes the native message.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Status_StringStatus_message__SWIG_1")]
  public static extern string ALVETRO_Status_StringStatus_message__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Converts the object behind the handle into a managed string; fixed_string_255.to_string calls
  /// it.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_fixed_string_255_to_string")]
  public static extern string fixed_string_255_to_string(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// name and category are written from managed strings but read back as IntPtr, so text set
  /// through the setter does not come back as a string and must be wrapped before it can be read.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveData_name__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LiveData_name__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveData_name__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveData_name__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveData_category__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LiveData_category__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, string jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveData_category__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveData_category__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// data is assigned from a native object passed by handle and read back as its address.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveData_data__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LiveData_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveData_data__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveData_data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// The LiveMap members are read-only here. points_xyz, colors_rgb and H_frame_0 come back as
  /// addresses for managed wrappers to take, while num_points is returned directly as an int.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMap_points_xyz__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveMap_points_xyz__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMap_colors_rgb__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveMap_colors_rgb__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMap_H_frame_0__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveMap_H_frame_0__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveMap_num_points__SWIG_1")]
  public static extern int ALVETRO_VSLAM_LiveMap_num_points__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Creates a native LiveDataUnion and returns its address, which stays allocated until
  /// delete_ALVETRO_VSLAM_LiveDataUnion is called on it exactly once.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_LiveDataUnion__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_LiveDataUnion__SWIG_0();

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_LiveDataUnion")]
  public static extern void delete_ALVETRO_VSLAM_LiveDataUnion(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Returns _d as an int; the text and number pairs below each reach one member of the union.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataUnion__d__SWIG_1")]
  public static extern int ALVETRO_VSLAM_LiveDataUnion__d__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// text is set from a native object by handle and read as an address, whereas number crosses as a
  /// plain double both ways.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataUnion_text__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LiveDataUnion_text__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataUnion_text__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_LiveDataUnion_text__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataUnion_number__SWIG_0")]
  public static extern void ALVETRO_VSLAM_LiveDataUnion_number__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_LiveDataUnion_number__SWIG_1")]
  public static extern double ALVETRO_VSLAM_LiveDataUnion_number__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Builds a native fixed_string_255 from managed text and returns its address, which the public
  /// fixed_string_255(string) constructor wraps as owned.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_fixed_string_255__SWIG_1")]
  public static extern global::System.IntPtr new_fixed_string_255__SWIG_1(string jarg1);

  /// <summary>
  /// Sizes come back as uint while getitem takes an int index, so callers convert between them.
  /// ToArrayCopy reads the size once and then fetches indices 0 to size minus 1 with one native
  /// call each; for a size of 3 that is indices 0, 1 and 2.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_double_vector_size")]
  public static extern uint double_vector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_double_vector_getitem")]
  public static extern double double_vector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// float_vector mirrors double_vector, with float elements.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_float_vector_size")]
  public static extern uint float_vector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_float_vector_getitem")]
  public static extern float float_vector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// The fixed array is read one element at a time only; double_16_array.ToArray supplies the count
  /// of 16 itself.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_double_16_array_getitem")]
  public static extern double double_16_array_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);
}
