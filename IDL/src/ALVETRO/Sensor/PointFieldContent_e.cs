/*
 * Lists point field contents; zero, the default value, means unknown.
 */
namespace IDL.ALVETRO.Sensor {

public enum PointFieldContent_e {
  POINTCONTENT_UNKNOWN = 0,
  X = 1,
  Y = 2,
  Z = 3,
  INTENSITY = 4,
  RGB = 5,
  RGBA = 6,
  BGR = 7,
  USER_DEFINED = 8
}

}
