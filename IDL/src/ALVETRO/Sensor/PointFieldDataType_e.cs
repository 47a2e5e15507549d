/*
 * Lists point field element types; zero, the default value, means unknown.
 */
namespace IDL.ALVETRO.Sensor {

public enum PointFieldDataType_e {
  POINTTYPE_UNKNOWN = 0,
  INT8 = 1,
  UINT8 = 2,
  INT16 = 3,
  UINT16 = 4,
  INT32 = 5,
  UINT32 = 6,
  FLOAT32 = 7,
  FLOAT64 = 8
}

}
