using System;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Flap_Information
{
    /// <summary>
    /// A control surface turned by a servo. Its Value is the servo PWM: zeroPwm holds the flap
    /// straight, minPwm and maxPwm turn it to minAngle and maxAngle. The water flowing past it
    /// along its own x axis gives a lift along its y axis of 0.5 rho v^2 S CLa angle (thin-wing
    /// lift, CLa the lift slope per radian), which is the flap's unit wrench.
    /// </summary>
    public abstract class BaseFlap : BaseActuator
    {
        private const double WaterDensity_kg_m3 = 1025;

        private double minAngle_deg, maxAngle_deg;
        private int minPwm = 1100, zeroPwm = 1500, maxPwm = 1900;
        private double surfaceArea_m2, liftCoefficient;
        private double angle_deg;
        private double inflowVelocity;
        protected bool thresholdInflow;

        public BaseFlap(string name, int id, SpinDirection spinDirection, InstrumentPosition position, InstrumentAttitude attitude,
            double minAngle, double maxAngle, int minPwm, int zeroPwm, int maxPwm, double surfaceArea, double liftCoefficient)
            : base(name, id, position, attitude)
        {
            this.spinDirection = spinDirection;
            this.minAngle_deg = minAngle;
            this.maxAngle_deg = maxAngle;
            this.minPwm = minPwm;
            this.zeroPwm = zeroPwm;
            this.maxPwm = maxPwm;
            this.surfaceArea_m2 = surfaceArea;
            this.liftCoefficient = liftCoefficient;
            // The base constructor ran before the PWM range was known.
            this.Value = zeroPwm;
            this.trim = zeroPwm;
        }

        public BaseFlap() { }

        private SpinDirection spinDirection;

        /// <summary>
        /// A counter-clockwise flap turns the other way for the same command (mirrored servo).
        /// </summary>
        public SpinDirection SpinDirection
        {
            get { return spinDirection; }
            set { spinDirection = value; }
        }

        private double trim;

        /// <summary>
        /// The PWM that holds the flap at its neutral position.
        /// </summary>
        public double Trim
        {
            get { return trim; }
            set { trim = Utility.Clamp(value, GetMinValue(), GetMaxValue()); }
        }

        public void SetFlagToThresholdInflow(bool threshold)
        {
            this.thresholdInflow = threshold;
        }

        /// <summary>
        /// The speed of the water along the flap (m/s), given the flow that the vehicle's own
        /// motion gives along the flap's x axis.
        /// </summary>
        protected abstract double GetInflowVelocity(double velocity);

        public override void ComputeActuation(double force, double velocity)
        {
            inflowVelocity = GetInflowVelocity(velocity);
            double liftPerRadian = LiftPerRadian();
            double angle = liftPerRadian == 0 ? 0 : force / liftPerRadian * 180.0 / Math.PI;
            angle_deg = Utility.Clamp(angle, minAngle_deg, maxAngle_deg);
            Value = AngleToPWM(spinDirection == SpinDirection.CounterClockwise ? -angle_deg : angle_deg);
        }

        /// <summary>
        /// The wrench the flap gives at its present angle and inflow, in its own frame.
        /// </summary>
        public EMatrix GetLiftWrenchInFlapFrame()
        {
            if (IsBroken)
                return new EMatrix(6, 1);
            return (EMatrix)UnitWrench_a * (LiftPerRadian() * angle_deg * Math.PI / 180.0);
        }

        private double LiftPerRadian()
        {
            return 0.5 * WaterDensity_kg_m3 * inflowVelocity * Math.Abs(inflowVelocity) * surfaceArea_m2 * liftCoefficient;
        }

        private double AngleToPWM(double angle)
        {
            if (angle >= 0)
                return maxAngle_deg == 0 ? zeroPwm : zeroPwm + (maxPwm - zeroPwm) * angle / maxAngle_deg;
            return minAngle_deg == 0 ? zeroPwm : zeroPwm + (minPwm - zeroPwm) * angle / minAngle_deg;
        }

        public void Stop()
        {
            Value = GetZeroValue();
        }

        public void AddSpin(double amount)
        {
            Value = Value + amount;
        }

        public override ActuatorType GetActuatorType()
        {
            return ActuatorType.Flap;
        }

        protected override Wrench UnitWrench_a { get; } = new Wrench() { 0.0, 0.0, 0.0, 0.0, 1.0, 0.0 };

        public override double GetZeroValue()
        {
            return zeroPwm;
        }

        public override double GetMinValue()
        {
            return Math.Min(minPwm, maxPwm);
        }

        public override double GetMaxValue()
        {
            return Math.Max(minPwm, maxPwm);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeEnum(ref spinDirection, "FlapSpinDirection", SpinDirection.Error);
            ser.SerializeDouble(ref minAngle_deg, "MinAngle", -90);
            ser.SerializeDouble(ref maxAngle_deg, "MaxAngle", 90);
            ser.SerializeInt(ref minPwm, "MinPwm", 1100);
            ser.SerializeInt(ref zeroPwm, "ZeroPwm", 1500);
            ser.SerializeInt(ref maxPwm, "MaxPwm", 1900);
            ser.SerializeDouble(ref surfaceArea_m2, "SurfaceArea", 0);
            ser.SerializeDouble(ref liftCoefficient, "LiftCoefficient", 0);
            ser.SerializeDouble(ref trim, "Trim", zeroPwm);
        }

        public override string ToString()
        {
            return $"Flap_{Id} :: {Value}";
        }
    }
}
