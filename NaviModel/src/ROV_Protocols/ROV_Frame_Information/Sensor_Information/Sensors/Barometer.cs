/*
 * A BaseSensor that adds only its type name, "Barometer".
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    class Barometer : BaseSensor
    {
        public Barometer(Guid guid) : base(guid)
        {
        }

        public Barometer()
        {
        }

        public override string GetTypeName()
        {
            return "Barometer";
        }
    }
}
