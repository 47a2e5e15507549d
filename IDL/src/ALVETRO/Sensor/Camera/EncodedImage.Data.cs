namespace IDL.ALVETRO.Sensor.Camera {

/// <summary>
/// The encoded image bytes of the message.
/// </summary>
public partial class EncodedImage {
  public void data(global::IDL.uint8_t_vector _data) {
    csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_EncodedImage_data__SWIG_0(swigCPtr, global::IDL.uint8_t_vector.getCPtr(_data));
    if (csharp_fastdds_idlPINVOKE.SWIGPendingException.Pending) throw csharp_fastdds_idlPINVOKE.SWIGPendingException.Retrieve();
  }

  public global::IDL.uint8_t_vector data() {
    // A view into the message: the wrapper does not own the native vector.
    return new global::IDL.uint8_t_vector(csharp_fastdds_idlPINVOKE.ALVETRO_Sensor_Camera_EncodedImage_data__SWIG_1(swigCPtr), false);
  }
}

}
