/*
 * Groups a plain accelerometer, gyroscope and magnetometer under one IMU and persists them as a
 * list of strings named "DefenderIMU". When saving, each sensor and its geometry become one string
 * through SensorPayload's pair encoder. When loading, the current sensor map is emptied and
 * refilled from the decoded strings, so the sensors built by the default constructor are replaced
 * by the stored ones.
 */
using Alvetro.Common.ESerializer;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Defender_Sensors
{
    class DefenderIMU : IMU
    {
        /// <summary>
        /// Constructor for the DefenderIMU
        /// </summary>
        /// <param name="guid"></param>
        public DefenderIMU(Guid guid) : base(guid)
        {

        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DefenderIMU()
        {
            // Only the parameterless constructor adds these three sensors; the Guid constructor
            // adds none here.
            AddSensor(new Accelerometer());
            AddSensor(new Gyroscope());
            AddSensor(new Magnetometer());
        }

        /// <summary>
        /// Serialice the data to be saved from this class
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(ESerializer ser)
        {
            List<string> list = new List<string>();

            if (ser.IsSaving())
            {
                foreach (var item in Sensors)
                {
                    var sensor = item.Key;
                    var geometry = item.Value;

                    list.Add(SensorPayload.SensorGeometryPairToSerializeString(ser, sensor, geometry));
                }
                ser.SerializeStringList(ref list, "DefenderIMU");
            }
            else
            {
                ser.SerializeStringList(ref list, "DefenderIMU");

                // Cleared before decoding so a load yields exactly the stored sensors rather than
                // appending them to the defaults.
                Sensors.Clear();
                foreach (var s in list)
                {
                    BaseSensor sensor;
                    InstrumentGeometry geometry;
                    // Strings that fail to decode are skipped without error, so a load can end
                    // with fewer sensors than were saved.
                    if (SensorPayload.SensorGeometryPairFromSerializeString(ser, s, out sensor, out geometry))
                    {
                        Sensors.Add(sensor, geometry);
                    }
                }
            }
        }

        /// <summary>
        /// Returns this instance type name
        /// </summary>
        /// <returns></returns>
        public override string GetTypeName()
        {
            return "DefenderIMU";
        }
    }
}
