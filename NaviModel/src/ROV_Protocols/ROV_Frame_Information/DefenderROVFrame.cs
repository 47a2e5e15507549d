/*
 * Describes the Defender vehicle frame: an actuator frame, a payload, and centres of mass and
 * buoyancy. Initialize replaces the actuator frame and payload built by the parameterless
 * constructor with initialized "Standard" and "Defender Payload" instances, then sets the centre
 * of mass 0.01 fore of the centre of buoyancy, which stays at the origin.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information
{
    class DefenderROVFrame : BaseROVFrame
    {
        public DefenderROVFrame(string name) : base(name) { }

        /// <summary>
        /// Builds the actuator frame and payload without calling their Initialize, so they hold no
        /// actuators until Initialize runs.
        /// </summary>
        public DefenderROVFrame() : base("Defender")
        {
            ActuatorFrame = new Thruster_Frame_Information.DefenderActuatorFrame();
            Payload = new DefenderPayload();
        }

        private void InitializeActuatorFrame()
        {
            ActuatorFrame = new Thruster_Frame_Information.DefenderActuatorFrame("Standard");
            ActuatorFrame.Initialize();
        }

        private void InitializePayload()
        {
            Payload = new DefenderPayload("Defender Payload");
            Payload.Initialize();
        }

        private void InitializeDefaultFrameParameters()
        {
            this.CenterOfMass = new ROV_Frame_Information.CenterOfMass(0.01, 0, 0);
            this.CenterOfBuoyancy = new ROV_Frame_Information.CenterOfBuoyancy(0, 0, 0);
        }

        public override string GetTypeName() { return "DefenderROVFrame"; }

        protected override void Initialize()
        {
            InitializeActuatorFrame();
            InitializePayload();
            InitializeDefaultFrameParameters();
        }
    }
}
