/*
 * Holds a named list of actuators that subclasses fill in Initialize through AddActuator. It
 * offers lookups by id and by type and id, saves its name and actuator list through the
 * serializer, and ToString prints the frame name followed by each actuator's value.
 */
using Alvetro.Common.ESerializer;
using NaviModel.Vehicles;
using System.Collections.Generic;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information
{
    internal abstract class BaseActuatorFrame : ESerializable
    {
        #region Public core attribute
        public List<BaseActuator> Actuators;
        public string Name = "Default";

        #endregion

        #region public methods
        public abstract void Initialize();

        /// <summary>
        /// Chains to the parameterless constructor so the list exists before the name is set.
        /// </summary>
        public BaseActuatorFrame(string frameName) : this()
        {
            this.Name = frameName;
        }

        public BaseActuatorFrame()
        {
            this.Actuators = new List<BaseActuator>();
        }

        /// <summary>
        /// A linear search that returns the first actuator with a matching id, so for duplicate ids
        /// the earlier one wins; it returns null when none match.
        /// </summary>
        public BaseActuator GetActuatorWithId(int id)
        {
            foreach (var actuator in Actuators)
            {
                if (actuator.Id == id) { return actuator; }
            }
            return default;
        }

        /// <summary>
        /// Only actuators of type T are compared, so an actuator of another type with the same id
        /// is skipped.
        /// </summary>
        public T GetActuatorOfTypeWithId<T>(int id) where T : BaseActuator
        {
            foreach (var actuator in Actuators)
            {
                if (actuator is T typedActuator)
                {
                    if (typedActuator.Id == id)
                    {
                        return typedActuator;
                    }
                }
            }
            return null;
        }
        #endregion

        #region private methods
        protected void AddActuator(BaseActuator actuator)
        {
            Actuators.Add(actuator);
        }
        #endregion

        #region Implementation of ESerializable - serialization
        public virtual void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref Name, "FrameName");
            ser.SerializeList(ref Actuators, "ActuatorFrameActuators");
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName() { return "BaseActuatorFrame"; }
        #endregion

        #region Overridden methods of object
        /// <summary>
        /// The name, " :: " and the values separated by spaces, using the current culture.
        /// "Standard" with values 0.5 and -1 gives "Standard :: 0.5 -1"; an empty list gives
        /// "Standard :: ".
        /// </summary>
        public override string ToString()
        {
            var s = string.Empty;
            for (int i = 0; i < Actuators.Count; i++)
            {
                s += string.Format("{0}", Actuators[i].Value);
                if (i < Actuators.Count - 1)
                {
                    s += " ";
                }
            }
            return Name + " :: " + s;
        }
        #endregion
    }
}
