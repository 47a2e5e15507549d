/*
 * Pairs a device with a SliderState object; the reference is kept, so later changes to it show
 * through.
 */
using EJoystick.Gamepad.State_Information;
using SharpDX.DirectInput;

namespace EJoystick.Gamepad.Event_Arguments
{
    public class SliderEventArgs
    {
        public Joystick Owner;

        public SliderState SliderState;

        public SliderEventArgs(Joystick owner, SliderState sliderState)
        {
            Owner = owner;
            SliderState = sliderState;
        }
    }
}
