/*
 * Gyroscope calibration collects samples and saves; unlike the accelerometer contract it has no
 * skip and no rotation.
 */
namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface ICalibratableGyroscope: ICalibratable, ISensorIdentification
    {
        bool CollectCalibrationSample();
        void SaveCalibration();
    }

}
