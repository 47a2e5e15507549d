/*
 * Holds one joystick reading: axis values together with the gain settings and range that apply to
 * them. The dictionary is stored by reference, not copied.
 */
using NaviModel.ROV_Protocols.Joystick_Information;
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols
{
    internal class GamepadState
    {
        
        public Dictionary<JoystickAxis, double> AxisValues { get; }
        
        public JoystickGain JoystickGain { get; }

        public int Range { get; }

        public GamepadState(Dictionary<JoystickAxis, double> axisValues, JoystickGain gains, int range)
        {
            AxisValues = axisValues;
            JoystickGain = gains;
            Range = range;
        }
    }
}
