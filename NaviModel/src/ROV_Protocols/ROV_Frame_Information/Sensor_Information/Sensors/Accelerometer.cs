/*
 * Exposes a BaseSensor's single current reading through a Guid-keyed acceleration interface. A get
 * or set takes effect only when the Guid matches this sensor's own. Otherwise the get returns null
 * and the set is silently ignored.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    class Accelerometer : BaseSensor, IAccelerometerIO
    {
        public Accelerometer(Guid guid) : base(guid)
        {
        }

        public Accelerometer()
        {
        }

        public override string GetTypeName()
        {
            return "Accelerometer";
        }

        public SensorData GetAccelerationOnGUID(Guid guid)
        {
            if (Guid == guid)
            {
                return SensorData;
            }
            return null;
        }

        public IList<SensorData> GetAccelerations()
        {
            // Always returns a new one-element list that holds the current reading.
            return new List<SensorData>() { SensorData };
        }

        public void SetAccelerationOnGUID(Guid guid, SensorData sensorData)
        {
            if (Guid == guid)
            {
                SetSensorData(sensorData);
            }
        }
    }
}
