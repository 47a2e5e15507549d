using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using static Alvetro.Common.MGeometry.SO3;
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information
{
    /// <summary>
    /// The BlueROV payload: two lights, a camera and a manipulator. It adds no sensors of its own.
    /// </summary>
    class BlueROVPayload : BasePayload
    {
        public BlueROVPayload(string name) : base(name)
        {

        }

        public BlueROVPayload() : base()
        {

        }

        /// <summary>
        /// Initializes all the instruments of this payload
        /// </summary>
        private void InitializeInstruments()
        {
            // Instruments are appended in this order, and lookups that return the first match
            // depend on it.
            InstrumentPayload.Add(new BlueROVLightInstrument("Light 1", 9,1, true));
            InstrumentPayload.Add(new BlueROVLightInstrument("Light 2", 12,2, false));
            InstrumentPayload.Add(new BlueROVCameraInstrument("Camera", 10));
            InstrumentPayload.Add(new BlueROVManipulatorInstrument("Manipulator", 11));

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
            // Initialize appends rather than replaces, so calling it twice duplicates every
            // instrument.
            InitializeInstruments();
            InitializeSensors();
        }
    }
}
