/*
 * Reads and saves calibration data for a complex sensor board and for its accelerometer, gyroscope
 * and magnetometer. Each Get call hands its result to a callback together with a Guid: a
 * CalibrationOutput, or a double for declination. Each Save call returns a bool. Board orientation
 * is saved from an EMatrix rotation and declination from a double, while the three sensor Save
 * calls take only the sensor, so the values they write come from that sensor object.
 */
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using System;

namespace NaviModel.ROV_Protocols.Calibrators.Calibration_Parameters
{
    interface IReadWriteCalibrationParameters
    {
        void GetBoardOrientation(IComplexSensor board, Action<Guid, CalibrationOutput> onReceiveCallback);
        void GetMagneticDeclination(IComplexSensor board, Action<Guid, double> onReceiveCallback);
        void GetAccelerometerCalibrationOutput(ICalibratableAccelerometer calibratableAccelerometer, Action<Guid, CalibrationOutput> onReceiveCallback);
        void GetGyroscopeCalibrationOutput(ICalibratableGyroscope calibratableGyroscope, Action<Guid, CalibrationOutput> onReceiveCallback);
        void GetMagnetometerCalibrationOutput(ICalibratableMagnetometer calibratableMagnetometer, Action<Guid, CalibrationOutput> onReceiveCallback);
        bool SaveBoardOrientation(EMatrix rotationMatrix,IComplexSensor board);
        bool SaveMagneticDeclination(double magneticDeclination, IComplexSensor board);
        bool SaveAccelerometerCalibrationOutput(ICalibratableAccelerometer calibratableAccelerometer);
        bool SaveGyroscopeCalibrationOutput(ICalibratableGyroscope calibratableGyroscope);
        bool SaveMagnetometerCalibrationOutput(ICalibratableMagnetometer calibratableMagnetometer);
    }
}
