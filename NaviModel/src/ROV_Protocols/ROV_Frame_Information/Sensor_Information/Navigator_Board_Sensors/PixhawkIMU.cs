/*
 * Builds an IMU with two accelerometers, two gyroscopes and one magnetometer of the Navigator
 * kinds, and saves or loads them as encoded sensor-geometry strings. Its list is stored under the
 * name "NavigatorIMU", the same name NavigatorIMU uses, while GetTypeName reports "PixhawkIMU".
 * Loading empties the sensor map and re-adds every pair that decodes.
 */
using Alvetro.Common.ESerializer;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors
{
    class PixhawkIMU : IMU
    {


        /// <summary>
        /// Constructor for the PixhawkIMU
        /// </summary>
        /// <param name="guid"></param>
        public PixhawkIMU(Guid guid) : base(guid)
        {

        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public PixhawkIMU()
        {
            // The repeated sensor kinds are separate objects, so the default set holds five
            // sensors: two each of accelerometer and gyroscope, plus one magnetometer.
            AddSensor(new NavigatorAccelerometer());
            AddSensor(new NavigatorAccelerometer());
            AddSensor(new NavigatorGyroscope());
            AddSensor(new NavigatorGyroscope());
            AddSensor(new NavigatorMagnetometer());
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
                // The list name here is "NavigatorIMU", so saving and loading must both use it for
                // the stored strings to be found.
                ser.SerializeStringList(ref list, "NavigatorIMU");
            }
            else
            {
                ser.SerializeStringList(ref list, "NavigatorIMU");

                // Cleared first so the five defaults are replaced by the loaded sensors, not added
                // to.
                Sensors.Clear();
                foreach (var s in list)
                {
                    BaseSensor sensor;
                    InstrumentGeometry geometry;
                    // A string that fails to decode is dropped rather than stopping the load.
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
            return "PixhawkIMU";
        }
    }
}
