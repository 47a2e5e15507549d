using System;
using System.Linq;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    /// <summary>
    /// <list type="number">
    ///     <listheader>
    ///     <description>Supported thruster variants by NaviModel:</description>
    ///     </listheader>
    ///     <item>
    ///         <description>T200</description>
    ///     </item>
    ///     <item>
    ///         <description>T500</description>
    ///     </item>
    ///     <item>
    ///         <description>T5000</description>
    ///     </item>
    ///     <item>
    ///         <description>Defender</description>
    ///     </item>
    /// </list>
    /// </summary>
    /// <seealso cref="BaseActuator"/>
    public abstract class BaseThruster : BaseActuator
    {
        /// <summary>
        /// SoftwareMinValue stays within [min, zero] and SoftwareMaxValue within [zero, max]. The
        /// software range therefore always contains the zero value, so Stop is never outside it.
        /// </summary>
        private double softwareMinValue;

        /// <summary>
        /// Property <c>SoftwareMinValue</c> represents acceptable minimum value.
        /// </summary>
        /// <remark>ROV should not be able to set a value on the thruster
        /// that is below this value</remark>
        public double SoftwareMinValue
        {
            get
            {
                return this.softwareMinValue;
            }
            set
            {
                // This uses the GetMinValue and GetZeroValue overrides, so the bounds depend on
                // the concrete thruster type.
                this.softwareMinValue = Utility.Clamp(value, GetMinValue(), GetZeroValue());
            }
        }

        private double softwareMaxValue;

        /// <summary>
        /// This property represents acceptable maximum value. Setting a thruster value
        /// above this value should not be able to happen.
        /// </summary>
        public double SoftwareMaxValue
        {
            get
            {
                return this.softwareMaxValue;
            }
            set
            {
                this.softwareMaxValue = Utility.Clamp(value, GetZeroValue(), GetMaxValue());
            }
        }

        private double trim;
        public double Trim
        {
            //This property holds a thruster trim signal.
            //Thruster trim can be used in cases where value other than zero is required to achieve zero thrust
            //one of the cases is when conversion from ESC value to pwm.
            get
            {
                return this.trim;
            }
            set
            {
                // The first clamp is to the hardware range, then to the software range. If the
                // software limits are still 0 (parameterless constructor), trim is squeezed to 0.
                this.trim = Utility.Clamp(
                    Utility.Clamp(value, GetMinValue(), GetMaxValue()),
                    this.SoftwareMinValue,
                    this.SoftwareMaxValue);
            }
        }

        private SpinDirection spinDirection;

        /// <summary>
        /// Property <c>SpinDirection</c> represents the spin direction by
        /// which the mass of the thruster is stated.
        /// </summary>
        /// <remarks>
        /// Each thruster has the spin direction attribute specified which is
        /// defined by <c>SpinDirection</c> enumeration. This should be used
        /// when multiplying mass of a thruster with the resulting angular velocity.
        /// It is considered that the mass is positive if thruster is spinning in
        /// which the mass is stated.
        /// </remarks>
        /// <seealso cref="SpinDirection"/>
        /// <example>
        /// This sample shows how setting SpinDirection is done.
        /// <code>
        ///     BaseThruster thuster = new Thruster(...);
        ///     BaseThruster.SpinDirection=CounterClockwise;
        /// </code>
        /// </example>
        public SpinDirection SpinDirection
        {
            get
            {
                return spinDirection;
            }
            set
            {
                // The event fires only when the value really changes, so setting the same
                // direction twice raises nothing.
                if (spinDirection == value)
                {
                    return;
                }

                spinDirection = value;
                this.OnSpinDirectionChanged?.Invoke(this, null);
            }
        }

        private bool incorrectWiring;

        public bool IncorrectWiring
        {
            get
            {
                return incorrectWiring;
            }
            set
            {
                if (incorrectWiring == value)
                {
                    return;
                }

                // Changing the wiring raises no event. Curves read IncorrectWiring on every call,
                // so the change takes effect on the next command.
                incorrectWiring = value;
            }
        }

        public event EventHandler OnSpinDirectionChanged;

        /// <summary>
        /// The unit wrench is a pure force of -1 along the thruster's own x axis, with no moment.
        /// The sign is flipped for counter-clockwise spin in GetUnitWrench_co.
        /// </summary>
        private readonly Alvetro.Common.MGeometry.SE3.Wrench UnitWrench_thruster_thruster0_thruster0 = new Alvetro.Common.MGeometry.SE3.Wrench()
        {
            0.0,
            0.0,
            0.0,
            -1.0,
            0.0,
            0.0,
        };

        protected override Wrench UnitWrench_a { get; }
            = new Wrench()
            {
                0.0,
                0.0,
                0.0,
                -1.0,
                0.0,
                0.0,
            };

        public BaseThruster(string name, int id, SpinDirection spinDirection,
            InstrumentPosition position,
            InstrumentAttitude attitude,
            bool incorrectWiring = false
            ) : base(name, id, position, attitude)
        {
            // The property setter is used here, so OnSpinDirectionChanged could fire. No handler
            // can be attached yet, though.
            this.SpinDirection = spinDirection;
            this.incorrectWiring = incorrectWiring;
            // The backing fields are written directly so the setters' clamping is bypassed. The
            // full hardware range becomes the default software range.
            this.softwareMinValue = GetMinValue();
            this.softwareMaxValue = GetMaxValue();
            // Trim is set after the software limits, so a 1100..1900 PWM range keeps its neutral
            // 1500.
            this.Trim = this.GetZeroValue();
        }

        /// <summary>
        /// This constructor instantiates the BaseThruster object with spin direction
        /// set to invalid state and thruster magnitute value to cut the thrust.
        /// </summary>
        public BaseThruster()
            : base()
        {
            // The software limits are left at 0 here. Serialize is expected to fill them in, since
            // Spin clamps against them.
            this.SpinDirection = NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information.SpinDirection.NotSet;
            this.Trim = this.GetZeroValue();
        }

        protected enum ThrusterCurveType
        {
            FirstOrder = 0,
            SecondOrder = 1,
            ThirdOrder = 2
        }

        /// <summary>
        /// This method expects force as input and converts it to a thruster command.
        /// </summary>
        /// <param name="force">Force that we want to produce with the thruster (N).</param>
        /// <returns>Thruster command for the specific thruster type.</returns>
        /// <remarks>
        /// Thruster commands can be a PWM value [1100-1900] with neutral value 1500.
        /// This method provides a functionality to convert thruster force to a suitable
        /// thruster command for specific Thruster type.
        /// </remarks>
        public abstract double ThrusterCurve(double force);

        /// <summary>
        /// Method sets the thruster value, limited to the software minimum and maximum values
        /// </summary>
        public virtual void Spin(double amount)
        {
            // A command outside the software range is saturated, not rejected.
            Value = Utility.Clamp(amount, SoftwareMinValue, SoftwareMaxValue);
        }

        public virtual void AddSpin(double amount)
        {
            // The addition happens before clamping, so repeated AddSpin calls pin the value at a
            // limit rather than accumulate past it.
            Spin(Value + amount);
        }

        /// <summary>
        /// Method cuts the power to thruster
        /// </summary>
        public void Stop()
        {
            Value = GetZeroValue();
        }

        /// <summary>
        /// This method returns the gain depending on the command and spin direction
        /// </summary>
        public double GetGain(double command, double gainCW, double gainCCW)
        {
            // The CW gain is used for positive commands on clockwise thrusters and negative
            // commands on counter-clockwise ones. Zero, NotSet and Error always get the CCW gain.
            if ((command > 0 && this.SpinDirection == SpinDirection.Clockwise) ||
               (command < 0 && this.SpinDirection == SpinDirection.CounterClockwise))
            {
                return gainCW;
            }

            return gainCCW;
        }

        /// <summary>
        /// The idea of this method is to transform is the pwm value so it can work for +ve and -ve thruster.
        /// </summary>
        protected double MirrorPWM(double PWM)
        {
            // This reflects the command about the zero value. With zero at 1500, PWM 1600 becomes
            // 1400.
            return 2 * GetZeroValue() - PWM;
        }

        public override ActuatorType GetActuatorType()
        {
            return ActuatorType.Thruster;
        }

        public override void ComputeActuation(double force, double velocity)
        {
            // Velocity is ignored; only force drives the command.
            Value = Utility.Clamp(ThrusterCurve(force), SoftwareMinValue, SoftwareMaxValue);
        }

        public override Wrench GetUnitWrench_co()
        {
            // A broken actuator contributes the dead-actuator wrench, whatever its spin direction.
            if (IsBroken)
            {
                return UnitWrench_deadactuator_deadactutor0_deadactutor0;
            }
            return new Wrench(
                FADjoint(Geometry.H_co_instrument) *
                (UnitWrench_thruster_thruster0_thruster0 * (spinDirection == SpinDirection.CounterClockwise ? -1 : 1)));
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            // If the stored field is missing, the defaults are SpinDirection.Error and NaN limits.
            // NaN limits make later clamps depend on how Utility.Clamp treats NaN.
            ser.SerializeEnum(ref spinDirection, "ThrusterSpinDirection", SpinDirection.Error);
            ser.SerializeDouble(ref this.softwareMinValue, "SoftwareMinValue", double.NaN);
            ser.SerializeDouble(ref this.softwareMaxValue, "SoftwareMaxValue", double.NaN);
        }

        public override string ToString()
        {
            return string.Format($"Thruster_{Id} :: {Value}");
        }
    }
}
