using System;
using Alvetro.Common.ESerializer;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Flap_Information
{
    /// <summary>
    /// A flap in the slipstream of a thruster (Flappy). The water on it is the thruster's
    /// slipstream, from momentum theory v = sqrt(2 T / (rho A)) scaled by the thruster
    /// efficiency, plus the vehicle's own flow scaled by the velocity scale.
    /// </summary>
    public class FlappyFlap : BaseFlap
    {
        private const double WaterDensity_kg_m3 = 1025;

        private readonly IExtendedThrusterCalculations linkedThruster;
        private double thrusterEfficiency = 1;
        private double velocityScaling = 1;
        private double velocityThreshold = 0.1;

        public FlappyFlap(int channel, SpinDirection spinDirection, InstrumentPosition position, InstrumentAttitude attitude,
            double minAngle, double maxAngle, double surfaceArea, double liftCoeficient, IExtendedThrusterCalculations linkedThruster)
            : this(channel, spinDirection, position, attitude, minAngle, maxAngle, 1100, 1500, 1900, surfaceArea, liftCoeficient, linkedThruster)
        {
        }

        public FlappyFlap(int channel, SpinDirection spinDirection, InstrumentPosition position, InstrumentAttitude attitude,
            double minAngle, double maxAngle, int minPwm, int zeroPwm, int maxPwm, double surfaceArea, double liftCoeficient, IExtendedThrusterCalculations linkedThruster)
            : base("Flap " + channel, channel, spinDirection, position, attitude, minAngle, maxAngle, minPwm, zeroPwm, maxPwm, surfaceArea, liftCoeficient)
        {
            this.linkedThruster = linkedThruster;
        }

        public FlappyFlap() { }

        public void SetThrusterEfficiency(double efficiency)
        {
            this.thrusterEfficiency = efficiency;
        }

        public void SetVelocityScaling(double scaling)
        {
            this.velocityScaling = scaling;
        }

        public void SetVelocityThreshold(double threshold)
        {
            this.velocityThreshold = threshold;
        }

        protected override double GetInflowVelocity(double velocity)
        {
            double slipstream = 0;
            if (linkedThruster != null && linkedThruster.GetProppelerArea() > 0)
            {
                slipstream = thrusterEfficiency * Math.Sqrt(2 * Math.Abs(linkedThruster.GetCurrentForce()) / (WaterDensity_kg_m3 * linkedThruster.GetProppelerArea()));
            }

            double inflow = slipstream + velocityScaling * velocity;
            // With the flag set the flap always counts on a least flow, so a slow vehicle does
            // not turn it to its stop.
            if (thresholdInflow && Math.Abs(inflow) < velocityThreshold)
                inflow = velocityThreshold;
            return inflow;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref thrusterEfficiency, "ThrusterEfficiency", 1);
            ser.SerializeDouble(ref velocityScaling, "VelocityScaling", 1);
            ser.SerializeDouble(ref velocityThreshold, "VelocityThreshold", 0.1);
        }

        public override string GetTypeName()
        {
            return "FlappyFlap";
        }
    }
}
