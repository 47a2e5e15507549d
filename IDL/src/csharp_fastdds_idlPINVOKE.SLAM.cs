/// <summary>
/// Native entry points of the SLAM bridge's IDL members (VSLAM Status and the GeoTransform/Status/EncodedImage
/// type supports, EncodedImage.data, the byte vector and the double arrays).
/// </summary>
partial class csharp_fastdds_idlPINVOKE {

  /// <summary>
  /// SWIG upcast for EncodedImagePubSubType. It takes and returns a plain IntPtr: the input is the
  /// derived type's address and the output is the address to use for its native base type. The two
  /// can differ, so base-type calls use the returned value.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_EncodedImagePubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  /// <summary>
  /// Returns the number of bytes needed to serialize the EncodedImage sample at jarg2 under the
  /// data representation id in jarg3. For an image, this grows with the length of its data byte
  /// vector, so it is computed per sample rather than once.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_Sensor_Camera_EncodedImagePubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  /// <summary>
  /// Computes the instance key from an already serialized payload (jarg2) into the handle (jarg3).
  /// When jarg4 is true, the MD5 form is forced. bool results use the default P/Invoke marshalling,
  /// which reads a 4-byte value in which any non-zero value means true.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  /// <summary>
  /// Payload overload with the force flag omitted, so the native default argument is used.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  /// <summary>
  /// Computes the key directly from an in-memory EncodedImage at jarg2 instead of from bytes. This
  /// avoids serializing just to obtain a key.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  /// <summary>
  /// In-memory overload without the force flag.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  /// <summary>
  /// Constructs an EncodedImage in storage the caller already owns at jarg2, rather than allocating
  /// any. The result reports whether construction succeeded.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_construct_sample")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  /// <summary>
  /// Allocates a fresh EncodedImage and returns its address. That address belongs to this type
  /// support's delete_data and to no other deleter.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_EncodedImagePubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Releases a sample obtained from create_data on the same type support object. Passing a pointer
  /// from elsewhere, or the same pointer twice, frees memory this call does not own.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_delete_data")]
  public static extern void ALVETRO_Sensor_Camera_EncodedImagePubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  /// <summary>
  /// Decodes the payload at jarg2 into the sample at jarg3. A false result means the bytes did not
  /// decode into a complete EncodedImage.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_deserialize")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  /// <summary>
  /// Reports whether the type's serialized size has a fixed bound.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_is_bounded")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Reports whether the layout is plain for the data representation id in jarg2. The same type can
  /// give different answers for different ids.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_is_plain")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// Registers the type object representation for EncodedImage. Nothing is returned to signal
  /// success or failure.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_register_type_object_representation")]
  public static extern void ALVETRO_Sensor_Camera_EncodedImagePubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Serializes the sample at jarg2 into the payload at jarg3 with representation jarg4. The
  /// payload must already hold at least the size that calculate_serialized_size reports for the
  /// same sample and id, or the call can fail.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImagePubSubType_serialize")]
  public static extern bool ALVETRO_Sensor_Camera_EncodedImagePubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  /// <summary>
  /// Destroys an EncodedImagePubSubType made by the constructor below.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_Sensor_Camera_EncodedImagePubSubType")]
  public static extern void delete_ALVETRO_Sensor_Camera_EncodedImagePubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Creates the EncodedImage type support object and hands back its raw address. It is paired with
  /// the delete entry above.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_Sensor_Camera_EncodedImagePubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_Sensor_Camera_EncodedImagePubSubType();

  /// <summary>
  /// Upcast for GeoTransformPubSubType, with the same IntPtr-in, IntPtr-out adjustment as the
  /// EncodedImage upcast.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_GeoTransformPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  /// <summary>
  /// Serialized size of a GeoTransform sample for the representation id in jarg3, returned as a
  /// uint byte count.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_VSLAM_GeoTransformPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  /// <summary>
  /// Key from a serialized GeoTransform payload into the handle at jarg3, with the MD5-forcing flag
  /// in jarg4.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  /// <summary>
  /// Same payload form with the force flag left to its native default.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  /// <summary>
  /// Key from an in-memory GeoTransform passed by address, with the force flag.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  /// <summary>
  /// In-memory form without the force flag.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  /// <summary>
  /// In-place construction of a GeoTransform at jarg2.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_construct_sample")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  /// <summary>
  /// Allocates a GeoTransform sample, which is later released only through the matching delete_data
  /// below.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_GeoTransformPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Frees a GeoTransform sample from create_data. After this call, jarg2 no longer addresses a
  /// live sample.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_delete_data")]
  public static extern void ALVETRO_VSLAM_GeoTransformPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  /// <summary>
  /// Decodes the payload at jarg2 into the GeoTransform at jarg3. It returns false on failure.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_deserialize")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  /// <summary>
  /// Boundedness query for the GeoTransform type.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_is_bounded")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Plainness query for the representation id in jarg2.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_is_plain")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// Registers the GeoTransform type object representation, with a void result.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_VSLAM_GeoTransformPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Serializes a GeoTransform with representation jarg4 into the payload at jarg3, which is sized
  /// beforehand by calculate_serialized_size using the same id.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_GeoTransformPubSubType_serialize")]
  public static extern bool ALVETRO_VSLAM_GeoTransformPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  /// <summary>
  /// Destroys a GeoTransformPubSubType object.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_GeoTransformPubSubType")]
  public static extern void delete_ALVETRO_VSLAM_GeoTransformPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Constructs a GeoTransformPubSubType and returns its native address.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_GeoTransformPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_GeoTransformPubSubType();

  /// <summary>
  /// Upcast for StatusPubSubType, which converts the derived address to the base-type address.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_SWIGUpcast")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_StatusPubSubType_SWIGUpcast(global::System.IntPtr jarg1);

  /// <summary>
  /// Serialized size of a VSLAM Status sample for the representation id in jarg3.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_calculate_serialized_size")]
  public static extern uint ALVETRO_VSLAM_StatusPubSubType_calculate_serialized_size(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, int jarg3);

  /// <summary>
  /// Key from a serialized Status payload, with the force-MD5 flag in jarg4.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_compute_key__SWIG_0")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_compute_key__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  /// <summary>
  /// Payload form with the force flag defaulted.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_compute_key__SWIG_1")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_compute_key__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  /// <summary>
  /// Key from an in-memory Status at jarg2, with the force flag.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_compute_key__SWIG_2")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_compute_key__SWIG_2(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, bool jarg4);

  /// <summary>
  /// In-memory form with the force flag defaulted.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_compute_key__SWIG_3")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_compute_key__SWIG_3(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3);

  /// <summary>
  /// Constructs a Status in place at jarg2.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_construct_sample")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_construct_sample(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  /// <summary>
  /// Allocates a Status sample for use with this type support.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_create_data")]
  public static extern global::System.IntPtr ALVETRO_VSLAM_StatusPubSubType_create_data(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Frees a Status sample that came from create_data above.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_delete_data")]
  public static extern void ALVETRO_VSLAM_StatusPubSubType_delete_data(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2);

  /// <summary>
  /// Decodes the payload at jarg2 into the Status at jarg3. It returns false on failure.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_deserialize")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_deserialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2, global::System.IntPtr jarg3);

  /// <summary>
  /// Boundedness query for Status.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_is_bounded")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_is_bounded(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Plainness query for Status under the representation id in jarg2.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_is_plain")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_is_plain(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// Registers the Status type object representation.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_register_type_object_representation")]
  public static extern void ALVETRO_VSLAM_StatusPubSubType_register_type_object_representation(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Serializes a Status into the payload at jarg3 using representation jarg4.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_StatusPubSubType_serialize")]
  public static extern bool ALVETRO_VSLAM_StatusPubSubType_serialize(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.IntPtr jarg2, global::System.Runtime.InteropServices.HandleRef jarg3, int jarg4);

  /// <summary>
  /// Destroys a StatusPubSubType object.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_StatusPubSubType")]
  public static extern void delete_ALVETRO_VSLAM_StatusPubSubType(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Constructs a StatusPubSubType and returns its native address.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_StatusPubSubType")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_StatusPubSubType();

  /// <summary>
  /// Parameterless constructor for a Status sample itself, as opposed to its type support. It is
  /// paired with delete_ALVETRO_VSLAM_Status.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_Status__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_Status__SWIG_0();

  /// <summary>
  /// Frees a Status created by the constructor above. The handle must not be used afterwards.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_Status")]
  public static extern void delete_ALVETRO_VSLAM_Status(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Sets state as a plain 32-bit int. Any int is accepted at this boundary, and nothing here
  /// checks it against a defined set of values.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_Status_state__SWIG_0")]
  public static extern void ALVETRO_VSLAM_Status_state__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// Reads state back as an int, which the caller must map to whatever values it expects.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_Status_state__SWIG_1")]
  public static extern int ALVETRO_VSLAM_Status_state__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Parameterless constructor for Landmark_t. It is paired with delete_ALVETRO_VSLAM_Landmark_t.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_ALVETRO_VSLAM_Landmark_t__SWIG_0")]
  public static extern global::System.IntPtr new_ALVETRO_VSLAM_Landmark_t__SWIG_0();

  /// <summary>
  /// Frees a Landmark_t made by the constructor above.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_delete_ALVETRO_VSLAM_Landmark_t")]
  public static extern void delete_ALVETRO_VSLAM_Landmark_t(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Sets z as a 64-bit double. Unlike the 32-bit orientation angles, it passes through without
  /// narrowing.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_Landmark_t_z__SWIG_0")]
  public static extern void ALVETRO_VSLAM_Landmark_t_z__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, double jarg2);

  /// <summary>
  /// Reads z back as a double.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_VSLAM_Landmark_t_z__SWIG_1")]
  public static extern double ALVETRO_VSLAM_Landmark_t_z__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Sets EncodedImage.data from a second native object passed as a HandleRef, jarg2. Both wrappers
  /// are held alive for the duration of the call.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImage_data__SWIG_0")]
  public static extern void ALVETRO_Sensor_Camera_EncodedImage_data__SWIG_0(global::System.Runtime.InteropServices.HandleRef jarg1, global::System.Runtime.InteropServices.HandleRef jarg2);

  /// <summary>
  /// Returns the EncodedImage data vector as a bare IntPtr. The size and getitem entries below
  /// operate on a HandleRef built over such a pointer.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_ALVETRO_Sensor_Camera_EncodedImage_data__SWIG_1")]
  public static extern global::System.IntPtr ALVETRO_Sensor_Camera_EncodedImage_data__SWIG_1(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Element count of a native byte vector, returned as an unsigned 32-bit value.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_uint8_t_vector_size")]
  public static extern uint uint8_t_vector_size(global::System.Runtime.InteropServices.HandleRef jarg1);

  /// <summary>
  /// Reads one byte at index jarg2, given as a signed int. A full read is one native transition per
  /// byte: a vector whose size is 1000 takes 1000 calls, with indices 0 through 999. A size above
  /// Int32.MaxValue cannot be fully indexed through this signature.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_uint8_t_vector_getitem")]
  public static extern byte uint8_t_vector_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

  /// <summary>
  /// Allocates a double_16_array and returns its native address.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_double_16_array__SWIG_0")]
  public static extern global::System.IntPtr new_double_16_array__SWIG_0();

  /// <summary>
  /// Writes one double at index jarg2. Filling the array takes one call per element, and no bound
  /// is checked on the managed side before the call.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_double_16_array_setitem")]
  public static extern void double_16_array_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, double jarg3);

  /// <summary>
  /// Allocates a double_9_array and returns its native address.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_new_double_9_array__SWIG_0")]
  public static extern global::System.IntPtr new_double_9_array__SWIG_0();

  /// <summary>
  /// Writes one double at index jarg2 of a double_9_array, one native call per element.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_double_9_array_setitem")]
  public static extern void double_9_array_setitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2, double jarg3);

  /// <summary>
  /// Reads one double at index jarg2. This array type has both getitem and setitem declared, while
  /// double_16_array has only setitem.
  /// </summary>
  [global::System.Runtime.InteropServices.DllImport("csharp_fastdds_idl", EntryPoint="CSharp_double_9_array_getitem")]
  public static extern double double_9_array_getitem(global::System.Runtime.InteropServices.HandleRef jarg1, int jarg2);

}
