/*
 * Common controller lifecycle covering untyped updates, gamepad input, reset and removal notice.
 */
namespace NaviModel.ROV_Protocols.Controllers.Interfaces
{
    interface IController
    {
        object Update(object updates);
        void UpdateJoystickInput(GamepadState gamepadState);
        void Reset();
        void OnRemoved();
    }
}
