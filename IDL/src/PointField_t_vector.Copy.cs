namespace IDL {

/// <summary>
/// The point cloud's field descriptions as a managed array; each element still belongs to the
/// native sequence, so it lives as long as the sequence does.
/// </summary>
public partial class PointField_t_vector {
  public ALVETRO.Sensor.PointField_t[] ToArray() {
    var result = new ALVETRO.Sensor.PointField_t[csharp_fastdds_idlPINVOKE.PointField_t_vector_size(swigCPtr)];
    for (int i = 0; i < result.Length; i++)
      result[i] = new ALVETRO.Sensor.PointField_t(csharp_fastdds_idlPINVOKE.PointField_t_vector_getitem(swigCPtr, i), false);
    return result;
  }
}

}
