/*
 * Manipulator commands for gripper amplitude, translation from a joystick matrix, and rotation
 * amplitude.
 */
using Alvetro.Common.MGeometry;

namespace NaviModel.ROV_Protocols.Manipulator
{
    interface IManipulator
    {
        void ActuateGripper(float amplitude);
        void Translate(EMatrix joystickOutput);
        void Rotate(float amplitude);
    }
}
