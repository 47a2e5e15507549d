/*
 * A BaseSensor that adds only its type name, "DVL".
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    class DVL : BaseSensor
    {
        public DVL(Guid guid) : base(guid)
        {
        }

        public DVL()
        {
        }

        public override string GetTypeName()
        {
            return "DVL";
        }
    }
}
