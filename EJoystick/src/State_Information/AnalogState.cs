/*
 * Groups axis and rotation state; the first constructor keeps the given objects, while the copy
 * constructor deep-copies both so the new instance shares nothing with its source.
 */
namespace EJoystick.Gamepad.State_Information
{
    public class AnalogState
    {
        public AxisState AxisState;

        public RotationState RotationState;

        public AnalogState(AxisState axisState, RotationState rotationState)
        {
            AxisState = axisState;
            RotationState = rotationState;
        }

        public AnalogState(AnalogState analogState)
        {
            AxisState = new AxisState(analogState.AxisState);
            RotationState = new RotationState(analogState.RotationState);
        }
    }
}
