/*
 * Names one analog axis or rotation as a binding target, with equality and hashing based only on
 * its type, so sticks can serve as dictionary keys.
 */
using System;

namespace EJoystick.Gamepad
{
    public class GamepadAnalogStick
    {
        public enum AxisType { Unbound, X, Y, Z, X_ROTATION, Y_ROTATION, Z_ROTATION}
        public AxisType Type;
        public string StickName
        {
            get
            {
                // Every other axis uses its enum name, e.g. "X_ROTATION".
                if(Type == AxisType.Unbound) return "UNBOUND";
                return Type.ToString();
            }
        }

        

        public override int GetHashCode()
        {
            // The type value alone decides the hash, e.g. Z (3) gives 300000.
            return ((int)Type) *100000;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as GamepadAnalogStick);
        }

        public bool Equals(GamepadAnalogStick stick)
        {
            if (stick == null) return false;
            return stick.Type == this.Type;
        }
    }
}
