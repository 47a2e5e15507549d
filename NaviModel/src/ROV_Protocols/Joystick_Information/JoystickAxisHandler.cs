/*
 * Keeps the mapping from each ROV degree of freedom to a gamepad analog axis, plus a separate copy
 * of the defaults for resetting. Populate code fills both maps through Add, RebindAxis changes the
 * current map, and SetToDefault restores it. GetAxisValue reads the bound axis from an
 * AnalogState. Serialize saves and loads the current map as a list of strings.
 */
using EJoystick.Gamepad;
using EJoystick.Gamepad.State_Information;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using System;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    class JoystickAxisHandler : ESerializable
    {
        /// <summary>
        /// Written only by Add; SetToDefault copies it, so later rebinds leave it unchanged.
        /// </summary>
        protected Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> defaultAxisControls = new Dictionary<JoystickAxis, GamepadAnalogStick.AxisType>();

        protected Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> axisControls = new Dictionary<JoystickAxis, GamepadAnalogStick.AxisType>();
        public Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> AxisControls { get { return axisControls; } }


        /// <summary>
        /// Writes the pair to both maps with Dictionary.Add, so adding the same axis twice throws
        /// ArgumentException.
        /// </summary>
        public void Add(JoystickAxis axis, GamepadAnalogStick.AxisType axisType)
        {
            this.axisControls.Add(axis, axisType);
            this.defaultAxisControls.Add(axis, axisType);
        }

        /// <summary>
        /// Returns the enum name of the bound axis type, or the text Unbound when the axis has no
        /// entry.
        /// </summary>
        public string GetAxis(JoystickAxis axis)
        {
            if (!this.axisControls.ContainsKey(axis))
            {
                return "Unbound";
            }
            else
            {
                return (this.axisControls[axis].ToString());
            }
        }

        /// <summary>
        /// Keeps each physical axis type bound to at most one JoystickAxis. Example: with Yaw to Z
        /// and Surge to Y, RebindAxis(Yaw, Y) removes Yaw, finds Surge holding Y, removes it, then
        /// adds Yaw to Y, leaving Surge with no entry. Unbound is treated like any other type, and
        /// First removes only the first match found.
        /// </summary>
        public void RebindAxis(JoystickAxis axis, GamepadAnalogStick.AxisType AxisType)
        {
            if (this.axisControls.ContainsKey(axis))
            {
                //Don't bother removing it if it is already the same
                if (axisControls[axis] == AxisType)
                {
                    return;
                }

                //Remove existing binding
                axisControls.Remove(axis);
            }

            //Check if it is already binded to some axis
            if (this.axisControls.ContainsValue(AxisType))
            {
                //Unbind the previous one
                JoystickAxis previousKey = this.axisControls.First(x => x.Value == AxisType).Key;
                axisControls.Remove(previousKey);
            }

            this.axisControls.Add(axis, AxisType);
        }

        /// <summary>
        /// Reads the value for DOF from the state and returns the axis type it used. If DOF has no
        /// entry, TryGetValue leaves the enum's default value in axisType. Unbound, and any type
        /// without a case, gives an axisValue of 0.
        /// </summary>
        public GamepadAnalogStick.AxisType GetAxisValue(AnalogState state, JoystickAxis DOF, out double axisValue)
        {
            this.axisControls.TryGetValue(DOF, out GamepadAnalogStick.AxisType axisType);

            switch (axisType)
            {
                case GamepadAnalogStick.AxisType.X:
                    axisValue = state.AxisState.X;
                    break;

                case GamepadAnalogStick.AxisType.Y:
                    axisValue = state.AxisState.Y;
                    break;

                case GamepadAnalogStick.AxisType.Z:
                    axisValue = state.AxisState.Z;
                    break;

                case GamepadAnalogStick.AxisType.X_ROTATION:
                    axisValue = state.RotationState.XRotation;
                    break;

                case GamepadAnalogStick.AxisType.Y_ROTATION:
                    axisValue = state.RotationState.YRotation;
                    break;

                case GamepadAnalogStick.AxisType.Z_ROTATION:
                    axisValue = state.RotationState.ZRotation;
                    break;

                default:
                    axisValue = 0;
                    break;
            }
            return axisType;
        }

        public void SetToDefault()
        {
            // Copies the defaults into a new dictionary, so AxisControls returns a different
            // instance after this call.
            axisControls = new Dictionary<JoystickAxis, GamepadAnalogStick.AxisType>(defaultAxisControls);
        }

        public string GetTypeName()
        {
            return "JoystickAxisHandler";
        }

        public void Serialize(ESerializer ser)
        {
            this.SerializeAxisControls(ser);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Helper function to serialize the axis-controls
        /// format of string where axis¤axisType (enum to string with this seperator),
        /// thus parsing can be done
        /// </summary>
        /// <param name="ser"></param>
        private void SerializeAxisControls(ESerializer ser)
        {
            // Saving and loading share the AxisControls key and the Key¤Value row format; for
            // example, Yaw bound to Z is stored as Yaw¤Z.
            List<string> itemsList = new List<string>();

            if (ser.IsSaving())
            {
                foreach (KeyValuePair<JoystickAxis, GamepadAnalogStick.AxisType> kvp in this.axisControls)
                {
                    string seperatedRow = kvp.Key.ToString() + "¤" + kvp.Value.ToString();
                    itemsList.Add(seperatedRow);
                }

                ser.SerializeStringList(ref itemsList, "AxisControls");
            }
            else
            {
                ser.SerializeStringList(ref itemsList, "AxisControls");

                // An empty list keeps the current bindings instead of clearing them.
                if (!itemsList.Any())
                {
                    return;
                }

                //was succesfull if we are here
                Dictionary<JoystickAxis, GamepadAnalogStick.AxisType> tempAxis = new Dictionary<JoystickAxis, GamepadAnalogStick.AxisType>();

                foreach (string str in itemsList)
                {
                    string[] parsed = str.Split('¤');

                    JoystickAxis joystickAxis;
                    // When a name does not parse, Enum.TryParse leaves the enum's default value,
                    // so the row still produces an entry. A row without ¤ makes parsed[1] throw.
                    Enum.TryParse(parsed[0], out joystickAxis);

                    GamepadAnalogStick.AxisType axisType;
                    Enum.TryParse(parsed[1], out axisType);

                    // Two rows that parse to the same axis make Add throw. The result is built in
                    // tempAxis and assigned only after the loop, so a throw leaves the current
                    // bindings unchanged.
                    tempAxis.Add(joystickAxis, axisType);
                }

                //Set successfully
                this.axisControls = new Dictionary<JoystickAxis, GamepadAnalogStick.AxisType>(tempAxis);
            }
        }
    }
}
