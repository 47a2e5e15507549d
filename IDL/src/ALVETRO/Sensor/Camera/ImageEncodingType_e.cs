/*
 * Lists image encodings; zero, the enum's default value, means unknown.
 */
namespace IDL.ALVETRO.Sensor.Camera {

public enum ImageEncodingType_e {
  ENCODING_UNKNOWN = 0,
  JPG = 1,
  TIF = 2
}

}
