/*
 * Pairs a device with an AnalogState for an analog update; the state is stored by reference, not
 * copied.
 */
using EJoystick.Gamepad.State_Information;
using SharpDX.DirectInput;

namespace EJoystick.Gamepad.Event_Arguments
{
    public class AnalogEventArgs
    {
        public Joystick Owner;

        public AnalogState AnalogState;

        public AnalogEventArgs(Joystick owner, AnalogState analogState)
        {
            Owner = owner;
            AnalogState = analogState;
        }
    }
}
