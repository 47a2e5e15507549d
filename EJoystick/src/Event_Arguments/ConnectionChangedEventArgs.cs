using SharpDX.DirectInput;

namespace EJoystick.Gamepad.Event_Arguments
{
    /// <summary>
    /// Event data raised when a device is attached or removed; Connected tells which of the two
    /// happened.
    /// </summary>
    public class ConnectionChangedEventArgs
    {
        /// <summary>
        /// Device that this event happend on
        /// </summary>
        public Joystick Owner;

        /// <summary>
        /// if the device is connected or not
        /// </summary>
        public bool Connected;

        /// <summary>
        /// Stores both values exactly as passed.
        /// </summary>
        public ConnectionChangedEventArgs(Joystick owner, bool connected)
        {
            Owner = owner;
            Connected = connected;
        }
    }
}
