/*
 * A BaseSensor that adds only its type name, "GPS".
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    class GPS : BaseSensor
    {
        public GPS(Guid guid) : base(guid)
        {
        }

        public GPS()
        {
        }

        public override string GetTypeName()
        {
            return "GPS";
        }
    }
}
