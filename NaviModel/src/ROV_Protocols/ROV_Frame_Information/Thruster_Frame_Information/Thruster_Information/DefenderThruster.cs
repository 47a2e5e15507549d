/*
 * Models a thruster whose command is a signed value between -0.9 and 0.9 with zero as neutral,
 * together with its motor and group identifiers and live diagnostics. Spin, AddSpin and
 * ThrusterCurve all negate the command unless ReverseRotationEnabled is true. ThrusterCurve
 * divides force by a gain that depends on force sign and spin direction, applies a ±0.04 deadzone
 * and clamps to ±0.9. SetDiagnostics stores RPM, bus voltage, bus current and temperature, and
 * also pushes each value to the global live data handler.
 */
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Diagnostics;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using Alvetro.Common.ESerializer;
using static Alvetro.Common.MGeometry.SE3;
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    class DefenderThruster : BaseThruster, NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Diagnostics.IInstrumentDiagnosticSetter
    {
        public bool ReverseRotationEnabled;
        public byte MotorId;
        public byte GroupId;
        public InstrumentDiagnostics Diagnostics { get; protected set; }
        /// <summary>
        /// The node id serves as both the name suffix and the id. incorrectWiring is not passed, so
        /// the base default applies, and direction is handled through reverseRotationEnabled
        /// instead.
        /// </summary>
        public DefenderThruster(int nodeId, byte motorId, byte groupId, bool reverseRotationEnabled,
            SpinDirection spinDirection,
            InstrumentPosition position,
            InstrumentAttitude attitude) : base("Thruster " + nodeId, nodeId, spinDirection, position, attitude)
        {
            MotorId = motorId;
            GroupId = groupId;
            ReverseRotationEnabled = reverseRotationEnabled;
            Diagnostics = new InstrumentDiagnostics();
        }
        /// <summary>
        /// Leaves Diagnostics null; the four-value SetDiagnostics creates it on first use.
        /// </summary>
        public DefenderThruster()
        {
        }
        private double GainSelection(double force)
        {
            double gain_CW_Zone;

            if (force >= 0)
            {
                gain_CW_Zone = 10.83;
            }
            else
            {
                gain_CW_Zone = 6.06;
            }

            return 1 / gain_CW_Zone;
        }

        /// <summary>
        /// Writes Value directly, without the SoftwareMinValue/SoftwareMaxValue clamp that
        /// BaseThruster.Spin applies. With ReverseRotationEnabled false, Spin(0.5) stores -0.5.
        /// </summary>
        public override void Spin(double amount)
        {
            if (ReverseRotationEnabled == true)
            {
                Value = amount;
            }
            else
            {
                Value = -amount;
            }
        }

        /// <summary>
        /// Uses the same sign rule as Spin. With ReverseRotationEnabled false, AddSpin(0.1) on a
        /// Value of 0.3 gives 0.2.
        /// </summary>
        public override void AddSpin(double amount)
        {
            if (ReverseRotationEnabled == true)
            {
                Value += amount;
            }
            else
            {
                Value += -amount;
            }
        }

        private double SetThrustInput(double resultingThrust)
        {
            return Utility.Clamp(resultingThrust, GetMinValue(), GetMaxValue());
        }

        private double SetThrustInputDeadzone(double resultingThrust)
        {
            return Utility.ThrusterDeadZone(resultingThrust, -0.03999999910593033, 0.03999999910593033);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // These fields are written after the base fields, with defaults 0, 0 and false;
            // Diagnostics is not serialized.
            ser.SerializeByte(ref MotorId, nameof(MotorId), (byte)0);
            ser.SerializeByte(ref GroupId, nameof(GroupId), (byte)0);
            ser.SerializeBool(ref ReverseRotationEnabled, nameof(ReverseRotationEnabled), false);
        }

        public override double ThrusterCurve(double force)
        {
            // GetGain returns 10.83 when force is positive on a Clockwise thruster or negative on
            // a CounterClockwise one, otherwise 6.06. Example: 5 N on a Clockwise thruster gives 5
            // / 10.83 ≈ 0.462, which is inside ±0.9 and becomes -0.462 if ReverseRotationEnabled
            // is false. 20 N gives 1.85 and is clamped to 0.9.
            double gain = 1 / GetGain(force, 10.83, 6.06);

            if (ReverseRotationEnabled)
            {
                return SetThrustInput(SetThrustInputDeadzone(gain * force));
            }
            else
            {
                return -SetThrustInput(SetThrustInputDeadzone(gain * force));
            }
        }

        public override double GetMaxValue()
        {
            return 0.9;
        }

        public override double GetMinValue()
        {
            return -0.9;
        }

        public override string GetTypeName()
        {
            return "DefenderThruster";
        }

        public override double GetZeroValue()
        {
            return 0.0;
        }

        public void SetDiagnostics(InstrumentDiagnostics diagnostics)
        {
            // Copies the four readings out of the argument; a null argument throws
            // NullReferenceException.
            this.SetDiagnostics(diagnostics.RPM, diagnostics.BusVoltage, diagnostics.BusCurrent, diagnostics.Temperature);
        }

        public void SetDiagnostics(double rpm, double busVoltage, double busCurrent, double temperature)
        {
            // Covers instances made with the parameterless constructor, where Diagnostics was
            // never assigned.
            if (this.Diagnostics == null)
                this.Diagnostics = new InstrumentDiagnostics();

            this.Diagnostics.RPM = rpm;
            this.Diagnostics.BusVoltage = busVoltage;
            this.Diagnostics.BusCurrent = busCurrent;
            this.Diagnostics.Temperature = temperature;

            // Each reading's label contains MotorId, so thrusters with the same MotorId publish
            // under the same labels.
            GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, rpm, $"Thruster {this.MotorId} RPM", "ROV Diagnostics");
            GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, busVoltage, $"Thruster {this.MotorId} Bus Voltage", "ROV Diagnostics");
            GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, busCurrent, $"Thruster {this.MotorId} Bus Current", "ROV Diagnostics");
            GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, temperature, $"Thruster {this.MotorId} Temperature", "ROV Diagnostics");
        }
    }
}
