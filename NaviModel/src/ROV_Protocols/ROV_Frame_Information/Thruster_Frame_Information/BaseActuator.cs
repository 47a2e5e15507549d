/*
 * Models an actuator as an instrument with a commanded Value, a broken flag that raises an event
 * when it changes, and a unit wrench. Subclasses set the actuator type, the unit wrench in the
 * actuator's own frame and how a force and a flow speed become actuation. GetUnitWrench_co maps
 * that wrench into the vehicle frame.
 */
using System;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using NaviModel.Vehicles;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information
{
    public abstract class BaseActuator : BaseInstrument
    {
        #region Constructors
        public BaseActuator(string name, int id, InstrumentPosition position, InstrumentAttitude attitude) : base(name, id, position, attitude)
        {
        }

        public BaseActuator() { }
        #endregion

        /// <summary>
        /// Stores the command as given, with no limits or scaling.
        /// </summary>
        public void Actuate(double value)
        {
            Value = value;
        }

        /// <summary>
        /// A broken actuator gives the zero wrench. Otherwise the actuator-frame wrench goes
        /// through the force adjoint of the mounting transform, so a push along the instrument axis
        /// also gives a torque from its lever arm about the origin.
        /// </summary>
        public virtual Wrench GetUnitWrench_co()
        {
            if (IsBroken) { return UnitWrench_deadactuator_deadactutor0_deadactutor0; }

            return new Wrench(SE3.FADjoint((EMatrix)Geometry.H_co_instrument) * (EMatrix)UnitWrench_a);
        }

        public abstract void ComputeActuation(double force, double velocity);

        /// <summary>
        /// Actuation with no flow speed known (the vehicle taken as still).
        /// </summary>
        public void ComputeActuation(double force)
        {
            ComputeActuation(force, 0);
        }

        public abstract ActuatorType GetActuatorType();
        protected abstract Wrench UnitWrench_a { get; }
        protected virtual Wrench UnitWrench_deadactuator_deadactutor0_deadactutor0 { get => new Wrench { 0, 0, 0, 0, 0, 0 }; }

        #region Actuator status event subscribables
        private bool isBroken;
        public event EventHandler OnIsBrokenChanged;
        /// <summary>
        /// The event is raised only when the value actually changes, so setting the same value
        /// twice notifies once.
        /// </summary>
        public bool IsBroken
        {
            get { return this.isBroken; }
            set
            {
                if (isBroken == value) return;
                isBroken = value;

                #region Invoke event OnIsBrokenChanged
                if (this.OnIsBrokenChanged != null)
                {
                    this.OnIsBrokenChanged(this, null);
                }
                #endregion
            }
        }
        #endregion

        #region Serialization/Deserialization
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Reads and writes the backing field directly, so loading a broken state raises no
            // OnIsBrokenChanged; it defaults to false.
            ser.SerializeBool(ref isBroken, "IsBroken", false);
        }
        #endregion
    }
}
