/*
 * A joystick handler that adds pitch on the analog stick's Y axis and roll on its X axis to the
 * base axis list, and ignores button presses, releases and slider updates.
 */
using EJoystick.Gamepad;
using EJoystick.Gamepad.Event_Arguments;
using System;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    class SimulatorJoystickHandler : JoystickHandler
    {
        protected override void PopulateAxisList()
        {
            // The base list is filled first, and then the two stick axes are added.
            base.PopulateAxisList();

            base.JoystickAxisHandler.Add(JoystickAxis.Pitch, GamepadAnalogStick.AxisType.Y);
            base.JoystickAxisHandler.Add(JoystickAxis.Roll, GamepadAnalogStick.AxisType.X);
        }

        /// <summary>
        /// These empty overrides mean buttons and the slider do nothing.
        /// </summary>
        protected override void ButtonPressed(Action action) { }
        protected override void ButtonReleased(Action action) { }
        protected override void Joystick_OnSliderUpdated(object sender, SliderEventArgs args){ }
    }
}
