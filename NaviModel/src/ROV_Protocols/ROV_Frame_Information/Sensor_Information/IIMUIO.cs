/*
 * IMU IO stores and reads attitude SensorData per Guid, and lists them.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface IIMUIO: ISensorIdentification
    {
        SensorData GetAttitudeOnGUID(Guid guid);
        IList<SensorData> GetAttitudes();
        void SetAttitudeOnGUID(Guid guid, SensorData sensorData);

    }
}
