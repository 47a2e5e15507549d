/*
 * Calibration states with display labels, and the base contract for sensors that expose a raw
 * SensorData reading and a CalibrationOutput.
 */
using NaviModel.ROV_Protocols.Calibrators;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    /// <summary>
    /// NotActive is 0, so an unset CalibrationState reads as NotActive.
    /// </summary>
    public enum CalibrationState
    {
        [Alvetro.Utils.Extensions.FriendlyName("Not Active")]
        NotActive,
        [Alvetro.Utils.Extensions.FriendlyName("Waiting")]
        Waiting,
        [Alvetro.Utils.Extensions.FriendlyName("Sampling")]
        Sampling,
        [Alvetro.Utils.Extensions.FriendlyName("Cancelled")]
        Cancelled,
        [Alvetro.Utils.Extensions.FriendlyName("Failed")]
        Failed,
        [Alvetro.Utils.Extensions.FriendlyName("Successfully calibrated")]
        Success,
        [Alvetro.Utils.Extensions.FriendlyName("")]
        Save,
        [Alvetro.Utils.Extensions.FriendlyName("")]
        WaitForOtherSensor,
        /// <summary>
        /// Calibrated is last at 8; Success at 5 is a separate state with its own label.
        /// </summary>
        [Alvetro.Utils.Extensions.FriendlyName("Calibrated")]
        Calibrated
    };

    interface ICalibratable
    {
        SensorData RawSensorValue { get; }
        CalibrationOutput Calibration { get; }

    }
}
