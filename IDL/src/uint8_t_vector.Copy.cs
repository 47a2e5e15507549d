namespace IDL {

/// <summary>
/// Copies the native byte sequence into a managed array.
/// </summary>
public partial class uint8_t_vector {
  public byte[] ToArrayCopy() {
    var result = new byte[csharp_fastdds_idlPINVOKE.uint8_t_vector_size(swigCPtr)];
    for (int i = 0; i < result.Length; i++)
      result[i] = csharp_fastdds_idlPINVOKE.uint8_t_vector_getitem(swigCPtr, i);
    return result;
  }
}

}
