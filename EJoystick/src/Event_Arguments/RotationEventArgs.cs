/*
 * Pairs a device with a RotationState object; the reference is kept, so later changes to it show
 * through.
 */
using EJoystick.Gamepad.State_Information;
using SharpDX.DirectInput;

namespace EJoystick.Gamepad.Event_Arguments
{
    public class RotationEventArgs
    {
        public Joystick Owner;

        public RotationState RotationState;

        public RotationEventArgs(Joystick owner, RotationState rotationState)
        {
            Owner = owner;
            RotationState = rotationState;
        }
    }
}
