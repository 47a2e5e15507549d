/*
 * Full calibration lifecycle for a sensor: start, cancel or reset calibration, query progress and
 * state, and keep a dirty flag alongside Clean. It also takes calibration parameters through
 * ISetCalibrationParameters.
 */
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface ICalibratableSensor: ICalibratable, ISetCalibrationParameters
    {
        bool IsCalibrated { get; }
        bool IsDirty { get; }
        void Clean();
        void Calibrate();
        void ResetCalibration();
        void CancelCalibration();
        CalibrationProgress GetCalibrationProgress();
        CalibrationState GetCalibrationState();
    }
}
