using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Defender_Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using static Alvetro.Common.MGeometry.SO3;
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information
{
    /// <summary>
    /// The Defender payload: two lights and a forward camera, with no payload sensors.
    /// </summary>
    class DefenderPayload : BasePayload
    {
        public DefenderPayload(string name) : base(name)
        {
        }

        public DefenderPayload() : base()
        {
        }

        /// <summary>
        /// Initializes all the instruments of this payload
        /// </summary>
        private void InitializeInstruments()
        {
            // Both lights share a type, so GetInstrumentOfType returns the first, "LED"; use the
            // id lookup to reach the second.
            InstrumentPayload.Add(new DefenderLightInstrument("LED", 11, 131));
            InstrumentPayload.Add(new DefenderLightInstrument("LED Starboard", 12, 131));
            InstrumentPayload.Add(new DefenderCameraInstrument("Camera Forward", 4, 196));
        }

        /// <summary>
        /// Initializes all sensors of this payload
        /// </summary>
        private void InitializeSensors()
        {
       
        }

        /// <summary>
        /// Initializes all the instruments and all the sensors this payload has
        /// </summary>
        public override void Initialize()
        {
            InitializeInstruments();
            InitializeSensors();
        }
    }
}
