/*
 * Pairs a device with an AxisState object; since that is a class, handlers share the caller's
 * instance.
 */
using EJoystick.Gamepad.State_Information;
using SharpDX.DirectInput;

namespace EJoystick.Gamepad.Event_Arguments
{
    public class AxisEventArgs
    {
        public Joystick Owner;

        public AxisState AxisState;

        public AxisEventArgs(Joystick owner, AxisState axisState)
        {
            Owner = owner;
            AxisState = axisState;
        }
    }
}
