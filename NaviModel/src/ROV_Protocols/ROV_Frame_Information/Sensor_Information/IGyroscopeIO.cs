/*
 * Gyroscope IO stores and reads angular velocity SensorData per sensor Guid, and lists them.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface IGyroscopeIO : ISensorIdentification
    {
        SensorData GetAngularVelocitiesOnGUID(Guid guid);
        IList<SensorData> GetAngularVelocities();
        void SetAngularVelocitiesOnGUID(Guid guid, SensorData sensorData);
    }
}
