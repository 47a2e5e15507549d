/*
 * Declares an inertial navigation sensor that adds nothing to BaseSensor except reporting INS as
 * its type name.
 */
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    /// <summary>
    /// Inertial Navigation System
    /// </summary>
    internal class INS : BaseSensor
    {
        public INS(Guid guid):base(guid)
        {

        }
        public INS()
        {

        }
        public override string GetTypeName()
        {
            return "INS";
        }
    }
}
