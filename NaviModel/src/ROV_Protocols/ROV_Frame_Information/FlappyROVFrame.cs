/*
 * Describes the Flappy vehicle frame: a Flappy actuator frame and payload, the centre of mass at
 * (-0.075, 0, 0.02) and the centre of buoyancy at (0, 0, -0.02). It is marked displayable so the
 * inspection view will draw it. On load, Serialize rebuilds all of this from Initialize instead of
 * reading stored values.
 */
using Alvetro.Common.ESerializer;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information
{
    class FlappyROVFrame : BaseROVFrame
    {
        public FlappyROVFrame(string name) : base(name) { }

        /// <summary>
        /// Chains to the base constructor that takes no arguments, unlike the Defender frame, which
        /// passes its name.
        /// </summary>
        public FlappyROVFrame()
        {
            ActuatorFrame = new Thruster_Frame_Information.FlappyActuatorFrame();
            Payload = new Payload_information.FlappyPayload();
        }

        private void InitializeActuatorFrame()
        {
            ActuatorFrame = new Thruster_Frame_Information.FlappyActuatorFrame();
            ActuatorFrame.Initialize();
        }

        private void InitializePayload()
        {
            Payload = new Payload_information.FlappyPayload();
            Payload.Initialize();
        }

        public override string GetTypeName() { return "FlappyROVFrame"; }

        protected override void Initialize()
        {
            InitializeActuatorFrame();
            InitializePayload();
            this.CenterOfMass = new CenterOfMass(-0.075, 0, 0.02);
            this.CenterOfBuoyancy = new CenterOfBuoyancy(0, 0, -0.02);
            this.isDisplayable = true;
        }

        /// <summary>
        /// Reads and writes nothing through the serializer, so a loaded frame always has the
        /// defaults set in Initialize.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            if (ser.IsLoading())
            {
                Initialize();
            }
        }
    }
}
