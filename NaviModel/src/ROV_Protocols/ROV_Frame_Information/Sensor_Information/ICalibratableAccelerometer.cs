/*
 * Accelerometer calibration: collect or skip samples, save the result, and expose a
 * sensor-to-world rotation as a TF.
 */
using static Alvetro.Common.MGeometry.SO3;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface ICalibratableAccelerometer: ICalibratable, ISensorIdentification
    {
        bool CollectCalibrationSample();
        bool SkipCalibrationSample();
        void SaveCalibration();
        TF Rotation_sensor_world { get; } 
    }

}
