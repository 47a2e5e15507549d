/*
 * Bundles press and release callbacks with an id, a name and a description.
 */
using System;

namespace EJoystick.Gamepad
{
    public class GamepadAction
    {
        public Action ActionDown;
        public Action ActionUp;
        public string uniqueActionId;
        public string actionName;
        public string actionDescription;
    }
}
