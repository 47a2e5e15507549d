/*
 * Keeps one boolean flag per joystick axis, raises a property-changed notification named after the
 * axis whenever a flag is set, and saves or loads the flags as a list of strings. Flip goes
 * through Set, so every change made with either method notifies. Loading replaces the dictionary
 * directly and raises no notification.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using PrisaVex.WpfControlLibrary.Utilities;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    partial class JoystickDirection : NotifyProperyChangedBase, ESerializable
    {
        /// <summary>
        /// Every axis starts false except Light, which starts true.
        /// </summary>
        protected Dictionary<JoystickAxis, bool> directions = new Dictionary<JoystickAxis, bool>()
        {
            {JoystickAxis.Roll, false },
            {JoystickAxis.Pitch, false },
            {JoystickAxis.Yaw, false },
            {JoystickAxis.Surge, false },
            {JoystickAxis.Sway, false },
            {JoystickAxis.Heave, false },
            {JoystickAxis.Light, true }
        };

        /// <summary>
        /// Returns the live dictionary itself, so edits made through it bypass Set and its
        /// notification.
        /// </summary>
        public Dictionary<JoystickAxis, bool> GetDirections {
            get { return directions; }
        }

        public void Set(JoystickAxis axis, bool value)
        {
            directions[axis] = value;
            // The property name is the axis name, for example "Pitch". Assigning by index also
            // adds an axis that is missing from the dictionary.
            OnPropertyChanged(axis.ToString());
        }

        public void Flip(JoystickAxis axis)
        {
            // Throws KeyNotFoundException if the axis is missing, which can happen after loading
            // saved data that leaves it out.
            Set(axis, !directions[axis]);
        }

        public string GetTypeName()
        {
            return "JoystickDirection";
        }

        /// <summary>
        /// No list members to serialize.
        /// </summary>
        public void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
        {
        }

        public void Serialize(ESerializer ser)
        {
            SerializeJoystickDirections(ser);
        }

        private void SerializeJoystickDirections(ESerializer ser)
        {
            if (ser.IsSaving())
            {
                List<string> serialized = new List<string>();
                foreach (var d in directions)
                {

                    var axisName = d.Key.ToString();
                    var value = d.Value.ToString();

                    // For example, Light set to true is saved as "Light¤True".
                    var ss = $"{axisName}¤{value}";

                    serialized.Add(ss);
                }

                ser.SerializeStringList(ref serialized, "JoystickDirections");
            }
            else
            {
                List<string> serialized = new List<string>();
                ser.SerializeStringList(ref serialized, "JoystickDirections");
                var deserialized = new Dictionary<JoystickAxis, bool>();
                foreach (var s in serialized)
                {
                    // Each entry needs the ¤ separator. Failed parses are ignored and give the
                    // enum's default axis or false, and a repeated axis makes Add throw.
                    var v = s.Split('¤');
                    _ = Enum.TryParse<JoystickAxis>(v[0], out JoystickAxis axis);
                    _ = bool.TryParse(v[1], out bool value);

                    deserialized.Add(axis, value);
                }
                // Only the saved axes remain; the starting values above are not merged back in.
                this.directions = new Dictionary<JoystickAxis, bool>(deserialized);
            }
        }
    }
}
