/*
 * Calibrator contract that runs CalibrationLoop and has a settable CalibrationOutput, a Cancel
 * call, and state and progress that can be polled.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;

namespace NaviModel.ROV_Protocols.Calibrators
{
    interface ICalibrator
    {
        void CalibrationLoop();
        CalibrationOutput Calibration { get; set; }
        void Cancel();
        CalibrationState GetState();
        CalibrationProgress GetProgress();

    }
}
