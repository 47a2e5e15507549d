/*
 * Builds the Navigator board IMU from one accelerometer, one gyroscope and two magnetometers, all
 * of the calibratable Navigator kinds, and saves or loads them as a string list named
 * "NavigatorIMU". Saving encodes each sensor with its geometry through SensorPayload. Loading
 * empties the sensor map and adds back each pair that decodes, dropping those that fail.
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
    class NavigatorIMU : IMU
    {


        /// <summary>
        /// Constructor for the NavigatorIMU
        /// </summary>
        /// <param name="guid"></param>
        public NavigatorIMU(Guid guid) : base(guid)
        {

        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public NavigatorIMU()
        {
            AddSensor(new NavigatorAccelerometer());
            AddSensor(new NavigatorGyroscope());
            // Two distinct magnetometer objects are added, so the default set holds four sensors.
            AddSensor(new NavigatorMagnetometer());
            AddSensor(new NavigatorMagnetometer());
        }

        /// <summary>
        /// Serialice the data to be saved from this class
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize(ESerializer ser)
        {
            List<string> list = new List<string>();

            // The same list name is used in both branches, so a list written here is read back
            // under that name on load.
            if (ser.IsSaving())
            {
                foreach (var item in Sensors)
                {
                    var sensor = item.Key;
                    var geometry = item.Value;

                    list.Add(SensorPayload.SensorGeometryPairToSerializeString(ser, sensor, geometry));
                }
                ser.SerializeStringList(ref list, "NavigatorIMU");
            }
            else
            {
                ser.SerializeStringList(ref list, "NavigatorIMU");

                // Clearing first means the loaded list fully replaces the four defaults; an empty
                // stored list leaves the IMU with no sensors.
                Sensors.Clear();
                foreach (var s in list)
                {
                    BaseSensor sensor;
                    InstrumentGeometry geometry;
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
            return "NavigatorIMU";
        }
    }
}
