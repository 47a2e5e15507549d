using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    /// <summary>
    /// Class containing data regarding a Magnetometer
    /// </summary>
    class Magnetometer : BaseSensor, IMagnetometerIO, ISensorIdentification
    {
        /// <summary>
        /// Constructor for the Magnetometer
        /// </summary>
        /// <param name="guid"></param>
        public Magnetometer(Guid guid) : base(guid)
        {

        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Magnetometer()
        {

        }

        /// <summary>
        /// Returns string type name
        /// </summary>
        /// <returns></returns>
        public override string GetTypeName()
        {
            return "Magnetometer";
        }

        /// <summary>
        /// Returns the SensorData of this instance
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public SensorData GetMagneticFieldOnGUID(Guid guid)
        {
            // The guid is ignored, so this returns this instance's data for any guid.
            return SensorData;
        }

        /// <summary>
        /// Returns the sensor data of a list nomatter the parameter
        /// </summary>
        /// <returns></returns>
        public IList<SensorData> GetMagneticFields()
        {
            // Always a one-element list holding this instance's SensorData, so callers that expect
            // several magnetometers can treat a single one the same way.
            return new List<SensorData>
            {
                SensorData
            };
        }

        /// <summary>
        /// Sets the Sensor Data only if it matches the guid for this instance
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="sensorData"></param>
        public void SetMagneticFieldOnGUID(Guid guid, SensorData sensorData)
        {
            // Data meant for another magnetometer is silently ignored, so several instances can
            // receive the same broadcast and each keeps only its own.
            if (Guid == guid)
            {
                // Writes go through SetSensorData rather than the field, so whatever the base
                // class does on update still runs.
                SetSensorData(sensorData);
            }
        }
    }
}
