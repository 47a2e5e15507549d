/*
 * Builds the actuator layout of one vehicle frame: six T400 thrusters, two T5000 thrusters and two
 * flaps, each registered through the inherited AddActuator with a channel, spin direction,
 * position (fore, starboard, heave) and attitude (roll, pitch, yaw in degrees). The private Create
 * helpers only wrap those six numbers into InstrumentPosition and InstrumentAttitude objects
 * before calling the actuator constructor. Each flap receives the T5000 object created just before
 * it, so the thrusters must exist before the flaps are built. Nothing is added until Initialize
 * runs, because the constructor is empty.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Flap_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information
{
    class FlappyActuatorFrame : BaseActuatorFrame
    {
        public FlappyActuatorFrame()
        {
        }

        /// <summary>
        /// Channels 1 to 10 are assigned in call order. Thrusters 7/8 and flaps 9/10 are pairs
        /// whose starboard coordinate and roll or yaw angle change sign between partners, and whose
        /// spin directions are opposite.
        /// </summary>
        private void InitializeFrame()
        {
            // All six T400 units are clockwise and pass false for incorrectWiring. The numbers
            // follow CreateT400Thruster's order: fore, starboard, heave, then roll, pitch and yaw
            // in degrees.
            AddActuator(CreateT400Thruster(1, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise, 0.2500, 0.5378, -0.0835, 90, 221.6, -90, false));
            AddActuator(CreateT400Thruster(2, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise, 0.2500, -0.5378, -0.0835, -90, -41.6, -90, false));
            AddActuator(CreateT400Thruster(3, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise, 0.0000, 0.5357, 0.0000, -90, 41.6, 90, false));
            AddActuator(CreateT400Thruster(4, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise, 0.0000, -0.5357, 0.0000, 90, -221.6, 90, false));
            AddActuator(CreateT400Thruster(5, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise, -0.71750, 0.08135, -0.1177, 90, -58.5, -90, false));
            AddActuator(CreateT400Thruster(6, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise, -0.71750, -0.08135, -0.1177, -90, -58.5, 90, false));

            // The T5000 objects are kept in locals, not only added, because flaps 9 and 10 need a
            // reference to them as their linked thruster. Thruster 7 is counter-clockwise and
            // thruster 8 clockwise, at mirrored starboard positions and yaw angles.
            T5000 flappy_em7_thruster = CreateT5000Thruster(7, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.CounterClockwise, -1.02300, 0.3715, -0.04200, 90, 0, -171, false);
            AddActuator(flappy_em7_thruster);
            T5000 flappy_em8_thruster = CreateT5000Thruster(8, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise, -1.02300, -0.3715, -0.04200, -90, 0, 171, false);
            AddActuator(flappy_em8_thruster);

            const double flap_width = 6.13;

            double flap_length = 2.291666666666667;
            // With the values above this evaluates to 6.13 × 2.2917 / (2.2917 + 2.25) ≈ 6.13 ×
            // 0.5046 ≈ 3.093.
            double flap_height = flap_width * flap_length / (flap_length + 2.25);
            // The sixteen-argument overload is chosen because PWM end points 1200, 1500 and 1800
            // are given. The angle range is -70 to 70, 0.04752 goes into surfaceArea, flap_height
            // goes into the liftCoeficient parameter, and the flap is tied to thruster 7.
            AddActuator(CreateFlappyFlap(9, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.CounterClockwise, -1.102015067247611, 0.3589852427967815, -0.0420, 0, 0, 9, -70, 70, 1200, 1500, 1800, 0.04752, flap_height, flappy_em7_thruster));
            // Counterpart of flap 9: negative starboard, yaw -9 and clockwise spin, linked to
            // thruster 8, with the same limits, area and flap_height.
            AddActuator(CreateFlappyFlap(10, NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.Clockwise, -1.102015067247611, -0.3589852427967815, -0.0420, 0, 0, -9, -70, 70, 1200, 1500, 1800, 0.04752, flap_height, flappy_em8_thruster));
        }

        private T200 CreateT200Thruster(int channel, SpinDirection spinDirection, double fore, double starboard, double heave_NED, double roll_deg, double pitch_deg, double yaw_deg, bool incorrectWiring = false)
        {
            return new T200(channel, spinDirection, new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg), incorrectWiring);
        }

        /// <summary>
        /// Used by all six T400 calls. incorrectWiring has a default, but every call here passes it
        /// explicitly.
        /// </summary>
        private T400 CreateT400Thruster(int channel, SpinDirection spinDirection, double fore, double starboard, double heave_NED, double roll_deg, double pitch_deg, double yaw_deg, bool incorrectWiring = false)
        {
            return new T400(channel, spinDirection, new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg), incorrectWiring);
        }

        private T5000 CreateT5000Thruster(int channel, SpinDirection spinDirection, double fore, double starboard, double heave_NED, double roll_deg, double pitch_deg, double yaw_deg, bool incorrectWiring = false)
        {
            return new T5000(channel, spinDirection, new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg), incorrectWiring);
        }

        private T500 CreateT500Thruster(int channel, SpinDirection spinDirection, double fore, double starboard, double heave_NED, double roll_deg, double pitch_deg, double yaw_deg, bool incorrectWiring = false)
        {
            return new T500(channel, spinDirection, new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg), incorrectWiring);
        }

        private FlappyFlap CreateFlappyFlap(int channel, SpinDirection spinDirection, double fore, double starboard, double heave_NED, double roll_deg, double pitch_deg, double yaw_deg, double minAngle, double maxAngle, double surfaceArea, double liftCoeficient, IExtendedThrusterCalculations linekThruster)
        {
            return new FlappyFlap(channel, spinDirection, new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg), minAngle, maxAngle, surfaceArea, liftCoeficient, linekThruster);
        }

        /// <summary>
        /// This overload adds explicit PWM end points (min, zero, max) to the angle range. The
        /// linked thruster is handed to the FlappyFlap constructor as given.
        /// </summary>
        private FlappyFlap CreateFlappyFlap(int channel, SpinDirection spinDirection, double fore, double starboard, double heave_NED, double roll_deg, double pitch_deg, double yaw_deg, double minAngle, double maxAngle, int minPwm, int zeroPwm, int maxPwm, double surfaceArea, double liftCoeficient, IExtendedThrusterCalculations linekThruster)
        {
            return new FlappyFlap(channel, spinDirection, new InstrumentPosition(fore, starboard, heave_NED), new InstrumentAttitude(roll_deg, pitch_deg, yaw_deg), minAngle, maxAngle, minPwm, zeroPwm, maxPwm, surfaceArea, liftCoeficient, linekThruster);
        }

        /// <summary>
        /// Populates the frame. A second call issues all ten AddActuator calls again, and how
        /// repeated channels are handled is up to AddActuator.
        /// </summary>
        public override void Initialize()
        {
            InitializeFrame();
        }
    }
}
