/*
 * Magnetometer IO stores and reads magnetic field SensorData per Guid, and lists them.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface IMagnetometerIO: ISensorIdentification
    {
        SensorData GetMagneticFieldOnGUID(Guid guid);
        IList<SensorData> GetMagneticFields();
        void SetMagneticFieldOnGUID(Guid guid, SensorData sensorData);
    }
}
