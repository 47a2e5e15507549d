/*
 * Gives each instrument kind a fixed integer from 0 to 23, so inserting or reordering members
 * would change the numbers that code stores or compares.
 */
namespace IDL.ALVETRO.NaviScanOutput {

public enum InstrumentType_t {
  Heading = 0,
  Motion = 1,
  Pipe = 2,
  Position = 3,
  PositionReduced = 4,
  Bathy = 5,
  Scan = 6,
  ScanLaserX = 7,
  ScanLaserPolar = 8,
  ScanV4 = 9,
  ScanReduced = 10,
  WedgeV2 = 11,
  Sidescan = 12,
  SidescanDTM = 13,
  SidescanWaterfall = 14,
  StatusInfo = 15,
  Monitor = 16,
  Statistics = 17,
  Magnetometer = 18,
  Control_Request_old = 19,
  Control_Request = 20,
  Control_Setup = 21,
  Control_Set = 22,
  Control_State = 23
}

}
