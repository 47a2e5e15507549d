using System;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    /// <summary>
    /// A PWM thruster (1100..1900, neutral 1500) known by its rated forward and reverse thrust and
    /// its propeller diameter. No bollard test of these thrusters is in the program, so the curve
    /// is the program's own: thrust grows with the square of the PWM offset from neutral
    /// (propeller thrust goes with the square of its speed), full offset giving the rated thrust.
    /// </summary>
    abstract class RatedThruster : BaseThruster, IExtendedThrusterCalculations
    {
        /// <summary>
        /// PWM offset from neutral below which the ESC does not turn the propeller.
        /// </summary>
        private const double DeadbandPWM = 25;

        protected RatedThruster(int channel, SpinDirection spinDirection, InstrumentPosition position, InstrumentAttitude attitude, bool incorrectWiring)
            : base("Thruster " + channel, channel, spinDirection, position, attitude, incorrectWiring)
        {
        }

        protected RatedThruster()
        {
        }

        /// <summary>Thrust at full forward command (N).</summary>
        protected abstract double ForwardMax_N { get; }

        /// <summary>Thrust at full reverse command (N).</summary>
        protected abstract double ReverseMax_N { get; }

        protected abstract double PropellerDiameter_m { get; }

        public override double ThrusterCurve(double force)
        {
            double max = force >= 0 ? ForwardMax_N : ReverseMax_N;
            double ratio = Math.Min(Math.Abs(force) / max, 1.0);
            if (ratio == 0)
                return GetZeroValue();

            double offset = DeadbandPWM + (GetMaxValue() - GetZeroValue() - DeadbandPWM) * Math.Sqrt(ratio);
            double resultingPWM = GetZeroValue() + Math.Sign(force) * offset;

            if (this.IncorrectWiring)
            {
                resultingPWM = MirrorPWM(resultingPWM);
            }

            return resultingPWM;
        }

        /// <summary>
        /// The force the thruster gives at its present command: the inverse of ThrusterCurve.
        /// </summary>
        public double GetCurrentForce()
        {
            double offset = (this.IncorrectWiring ? MirrorPWM(Value) : Value) - GetZeroValue();
            if (Math.Abs(offset) <= DeadbandPWM)
                return 0;

            double ratio = (Math.Abs(offset) - DeadbandPWM) / (GetMaxValue() - GetZeroValue() - DeadbandPWM);
            return Math.Sign(offset) * ratio * ratio * (offset > 0 ? ForwardMax_N : ReverseMax_N);
        }

        public double GetProppelerArea()
        {
            return Math.PI * PropellerDiameter_m * PropellerDiameter_m / 4.0;
        }

        public EMatrix H_co_thruster()
        {
            return (EMatrix)Geometry.H_co_instrument;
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
    }
}
