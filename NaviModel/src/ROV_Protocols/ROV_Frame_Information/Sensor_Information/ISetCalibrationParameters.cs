/*
 * Sensors accept calibration parameters from a reader object and report through a flag whether
 * parameters were set.
 */
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface ISetCalibrationParameters
    {
        bool CalibrationParametersSet { get; }

        void SetCalibrationParameters(IReadWriteCalibrationParameters reader);
    }
}
