/*
 * Pairs the device with the GamepadButton pressed; the constructor stores both arguments without
 * checks.
 */
using SharpDX.DirectInput;

namespace EJoystick.Gamepad.Event_Arguments
{
    public class ButtonPressEventArgs
    {
        public GamepadButton Button;

        public Joystick Owner;

        public ButtonPressEventArgs(Joystick owner, GamepadButton button)
        {
            Owner = owner;
            Button = button;
        }
    }
}
