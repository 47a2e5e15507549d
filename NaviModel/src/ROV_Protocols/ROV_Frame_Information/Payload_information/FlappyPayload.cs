using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Navigator_Board_Sensors;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using static Alvetro.Common.MGeometry.SO3;
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information
{
    /// <summary>
    /// Uses the same instrument classes as BlueROVPayload, but with its own numeric values.
    /// </summary>
    class FlappyPayload : BasePayload
    {
        public FlappyPayload(string name) : base(name)
        {

        }

        public FlappyPayload() : base()
        {

        }

        /// <summary>
        /// Initializes all the instruments of this payload
        /// </summary>
        private void InitializeInstruments()
        {
            // The first light added is the one GetInstrumentOfType returns for this type.
            InstrumentPayload.Add(new BlueROVLightInstrument("Light 1", 11,1, true));
            InstrumentPayload.Add(new BlueROVLightInstrument("Light 2", 12,2, false));
            InstrumentPayload.Add(new BlueROVCameraInstrument("Camera", 13));
            InstrumentPayload.Add(new BlueROVManipulatorInstrument("Manipulator", 14));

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
            // Every call appends the instruments again, so this should run once per payload.
            InitializeInstruments();
            InitializeSensors();
        }
    }
}
