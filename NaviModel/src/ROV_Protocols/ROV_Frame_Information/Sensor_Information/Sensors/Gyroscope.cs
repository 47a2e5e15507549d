/*
 * Exposes a BaseSensor's single current reading as angular velocity through a Guid-keyed
 * interface. A get or set works only when the Guid matches this sensor's own. A mismatched get
 * returns null, and a mismatched set changes nothing.
 */
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    class Gyroscope : BaseSensor, IGyroscopeIO
    {
        public Gyroscope(Guid guid):base(guid)
        {
        }

        public Gyroscope()
        {
        }

        public override string GetTypeName()
        {
            return "Gyroscope";
        }
        public SensorData GetAngularVelocitiesOnGUID(Guid guid)
        {
            if (Guid == guid)
            {
                return SensorData;
            }
            return null;
        }

        /// <summary>
        /// Wraps the one current reading in a new list.
        /// </summary>
        public IList<SensorData> GetAngularVelocities()
        {
            return new List<SensorData>() { SensorData };
        }

        public void SetAngularVelocitiesOnGUID(Guid guid, SensorData sensorData)
        {
            if (Guid == guid)
            {
                SetSensorData(sensorData);
            }
        }
    }
}
