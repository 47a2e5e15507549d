/*
 * Models a thruster driven by a PWM command between 1100 and 1900 with neutral 1500. ThrusterCurve
 * scales force by a fixed 1/40 into a normalized signal and applies a ±0.0487 deadzone. It then
 * maps the result linearly onto the PWM range and mirrors it about 1500 when IncorrectWiring is
 * set.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    class BlueROVThruster : BaseThruster
    {
        public BlueROVThruster(int channel, SpinDirection spinDirection,
            InstrumentPosition position,
            InstrumentAttitude attitude,
            bool incorrectWiring = false) : base("Thruster " + channel, channel, spinDirection, position, attitude, incorrectWiring)
        {

        }
        public BlueROVThruster()
        {

        }
        public override double GetZeroValue()
        {
            return 1500;
        }

        public override double GetMinValue()
        {
            return 1100;
        }

        public override double GetMaxValue()
        {
            return 1900;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        public override string GetTypeName()
        {
            return "BlueROVThruster";
        }

        public override double ThrusterCurve(double force)
        {
            // Both gains are 40, so neither spin direction nor force sign changes the scale: 20 N
            // becomes 0.5.
            double gain = 1 / GetGain(force, 40, 40);
            if (IncorrectWiring)
            {
                // MirrorPWM returns 2·1500 − PWM, so 1700 becomes 1300.
                return MirrorPWM(normalizedSignalToPWM(SetThrustInputDeadzone(gain * force)));
            }
            else
            {
                return normalizedSignalToPWM(SetThrustInputDeadzone(gain * force));
            }
        }

        private double SetThrustInputDeadzone(double resultingThrust)
        {
            return Utility.ThrusterDeadZone(resultingThrust, -0.0487, 0.0487);
        }

        private double normalizedSignalToPWM(double normSignal)
        {
            double clampnormSignal = normSignal;
            if (normSignal > 1) { clampnormSignal = 1; };
            if (normSignal < -1) { clampnormSignal = -1; };
            // Inputs beyond ±1 are cut to ±1 first. Then 400·(s + 1) + 1100 maps -1, 0 and 0.5 to
            // 1100, 1500 and 1700.
            return (GetMaxValue() - GetMinValue()) / 2.0 * (clampnormSignal - -1.0) + GetMinValue();
        }
    }
}
