using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors
{
    /// <summary>
    /// Class containing data regarding a USBL
    /// </summary>
    class USBL : BaseSensor
    {
        /// <summary>
        /// Constructor for the USBL
        /// </summary>
        /// <param name="guid"></param>
        public USBL(Guid guid) : base(guid)
        {

        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public USBL()
        {

        }

        /// <summary>
        /// Returns string type name
        /// </summary>
        /// <returns></returns>
        public override string GetTypeName()
        {
            // This string identifies the type, for example when saving. Renaming it changes that
            // identity, and data stored under "USBL" would no longer match.
            return "USBL";
        }
    }
}
