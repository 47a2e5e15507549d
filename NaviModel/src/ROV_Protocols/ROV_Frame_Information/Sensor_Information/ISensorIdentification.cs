/*
 * Sensor identity: the sensor's own Guid plus a list of sensor Guids.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    interface ISensorIdentification
    {
        Guid Guid { get; }
        List<Guid> GetSensorsGUID();
    }
}
