/// <summary>
/// Native entry points of the point cloud's field sequence (its size and its elements).
/// </summary>
partial class csharp_fastdds_idlPINVOKE {
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_PointField_t_vector_size")]
  public static extern uint PointField_t_vector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_PointField_t_vector_getitem")]
  public static extern global::System.IntPtr PointField_t_vector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);
}
