/*
 * Exposes sizes and build settings of a native library to C# by forwarding each value to a
 * matching getter on csharp_fastdds_idlPINVOKE. Properties and readonly fields read their values
 * differently, as the comments below explain. There is no instance state.
 */
namespace IDL {
public class csharp_fastdds_idl {
  /// <summary>
  /// Each read of this property, and of every property below it, calls into native code again, so
  /// repeated reads in a loop make repeated native calls.
  /// </summary>
  public static int ALVETRO_MAX_COLOREDPOINTS_BUFFER_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.ALVETRO_MAX_COLOREDPOINTS_BUFFER_SIZE_get();
    } 
  }

  public static int ALVETRO_MAX_FLS_BUFFER_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.ALVETRO_MAX_FLS_BUFFER_SIZE_get();
    } 
  }

  public static int ALVETRO_MAX_LIVEMAP_BUFFER_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.ALVETRO_MAX_LIVEMAP_BUFFER_SIZE_get();
    } 
  }

  public static int MAX_IMAGE_BUFFER_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.MAX_IMAGE_BUFFER_SIZE_get();
    } 
  }

  public static int BRADANEX_MAX_POINT_CLOUD_BUFFER_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.BRADANEX_MAX_POINT_CLOUD_BUFFER_SIZE_get();
    } 
  }

  /// <summary>
  /// This property and the next one return uint rather than int, so code that mixes them with the
  /// int sizes needs a cast.
  /// </summary>
  public static uint LIDAR_DATA_MAX_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.LIDAR_DATA_MAX_SIZE_get();
    } 
  }

  public static uint MBE_DATA_MAX_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.MBE_DATA_MAX_SIZE_get();
    } 
  }
  
  public static int ALVETRO_MAX_POINT_CLOUD_BUFFER_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.ALVETRO_MAX_POINT_CLOUD_BUFFER_SIZE_get();
    } 
  }

  public static int ALVETRO_MAX_POINT_CLOUD_FIELDS {
    get {
      return csharp_fastdds_idlPINVOKE.ALVETRO_MAX_POINT_CLOUD_FIELDS_get();
    } 
  }

  public static int ALVETRO_MAX_IMAGE_BUFFER_SIZE {
    get {
      return csharp_fastdds_idlPINVOKE.ALVETRO_MAX_IMAGE_BUFFER_SIZE_get();
    } 
  }
  /// <summary>
  /// These readonly fields, unlike the properties, are filled once by the static initializer in
  /// declaration order and then keep those values. If one native getter throws, the type fails to
  /// initialize.
  /// </summary>
  public static readonly int FASTCDR_VERSION_MAJOR = csharp_fastdds_idlPINVOKE.FASTCDR_VERSION_MAJOR_get();
  public static readonly int FASTCDR_VERSION_MINOR = csharp_fastdds_idlPINVOKE.FASTCDR_VERSION_MINOR_get();
  public static readonly int FASTCDR_VERSION_MICRO = csharp_fastdds_idlPINVOKE.FASTCDR_VERSION_MICRO_get();
  public static readonly string FASTCDR_VERSION_STR = csharp_fastdds_idlPINVOKE.FASTCDR_VERSION_STR_get();
  public static readonly int HAVE_CXX11 = csharp_fastdds_idlPINVOKE.HAVE_CXX11_get();
  public static readonly int FASTCDR_IS_BIG_ENDIAN_TARGET = csharp_fastdds_idlPINVOKE.FASTCDR_IS_BIG_ENDIAN_TARGET_get();
  public static readonly int FASTCDR_HAVE_FLOAT128 = csharp_fastdds_idlPINVOKE.FASTCDR_HAVE_FLOAT128_get();
  public static readonly int FASTCDR_SIZEOF_LONG_DOUBLE = csharp_fastdds_idlPINVOKE.FASTCDR_SIZEOF_LONG_DOUBLE_get();
  public static readonly int FASTDDS_GEN_API_VER = csharp_fastdds_idlPINVOKE.FASTDDS_GEN_API_VER_get();
}
}
