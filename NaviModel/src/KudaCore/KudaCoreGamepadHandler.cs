/*
 * Concrete gamepad handler that maps three degrees of freedom to physical axes: Surge to X, Yaw to
 * Y and Sway to Y rotation. Roll, Pitch and Heave have no mapping, and their AxisValues slots stay
 * 0. Analog events copy the three mapped values into AxisValues. Button events run the ActionDown
 * or ActionUp of the action registered under the reported button.
 */
using System.Collections.Concurrent;
using EJoystick.Gamepad;
using EJoystick.Gamepad.Event_Arguments;

namespace NaviModel.KudaCore
{
    internal class KudaCoreGamepadHandler : BaseGamepadHandler
    {
        protected override ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType> CreateAxisControls()
        {
            return new ConcurrentDictionary<DegreeOfFreedom, GamepadAnalogStick.AxisType>()
            {
                [DegreeOfFreedom.Surge] = GamepadAnalogStick.AxisType.X,
                [DegreeOfFreedom.Yaw] = GamepadAnalogStick.AxisType.Y,
                [DegreeOfFreedom.Sway] = GamepadAnalogStick.AxisType.Y_ROTATION,
            };
        }

        /// <summary>
        /// Only these three degrees of freedom are read, even if a loaded map also covers others. A
        /// degree of freedom missing from the map leaves its slot at its previous value.
        /// </summary>
        protected override void Gamepad_OnAnalogUpdated(object sender, AnalogEventArgs args)
        {
            if (TryGetAxisValue(args.AnalogState, DegreeOfFreedom.Surge, out double val1))
                AxisValues[(int)DegreeOfFreedom.Surge] = val1;

            if (TryGetAxisValue(args.AnalogState, DegreeOfFreedom.Yaw, out double val2))
                AxisValues[(int)DegreeOfFreedom.Yaw] = val2;

            if (TryGetAxisValue(args.AnalogState, DegreeOfFreedom.Sway, out double val3))
                AxisValues[(int)DegreeOfFreedom.Sway] = val3;
        }

        protected override void Gamepad_OnSliderUpdated(object sender, SliderEventArgs args)
        {
        }

        /// <summary>
        /// A button with no registered action is ignored. A registered action with ActionDown null
        /// also does nothing.
        /// </summary>
        protected override void Gamepad_OnButtonPressed(object sender, ButtonPressEventArgs args)
        {
            if (!currentButtonActions.ContainsKey(args.Button))
                return;
            
            currentButtonActions[args.Button].ActionDown?.Invoke();
        }

        protected override void Gamepad_OnButtonReleased(object sender, ButtonPressEventArgs args)
        {
            if (!currentButtonActions.ContainsKey(args.Button))
                return;
            
            currentButtonActions[args.Button].ActionUp?.Invoke();
        }
    }
}
