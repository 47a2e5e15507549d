/*
 * Accelerometer IO stores and reads SensorData per sensor Guid, and returns the stored
 * accelerations as a list.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface IAccelerometerIO : ISensorIdentification
    {
        SensorData GetAccelerationOnGUID(Guid guid);
        IList<SensorData> GetAccelerations();
        void SetAccelerationOnGUID(Guid guid, SensorData sensorData);
    }
}
