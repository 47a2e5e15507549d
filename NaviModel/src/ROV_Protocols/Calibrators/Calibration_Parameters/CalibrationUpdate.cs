/*
 * Immutable pairing of a sensor name with a CalibrationOutput, both set once in the constructor
 * and exposed read-only.
 */
namespace NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters
{
    class CalibrationUpdate
    {
        public string SensorName { get; }
        public CalibrationOutput Calibration { get; }
        public CalibrationUpdate(string updateSensorName, CalibrationOutput updateCalibration)
        {
            SensorName = updateSensorName;
            Calibration = updateCalibration;
        }
    }
}
