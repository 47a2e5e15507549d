// Stands for a physical DirectInput game controller: the raw state it holds (axes 0..65535, the
// DIJOYSTATE layout) and the change events its driver buffers; a caller moves it with Set.
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public class AttachedDevice
    {
        public const int AxisMax = 65535;

        internal readonly object Sync = new object();
        internal readonly JoystickState Raw = new JoystickState();
        internal readonly List<Joystick> Readers = new List<Joystick>();
        internal volatile bool Lost;

        public DeviceInstance Instance { get; }

        internal AttachedDevice(DeviceInstance instance)
        {
            Instance = instance;
            // A centred device: axes mid-range, point-of-view hats centred (-1).
            Raw.X = Raw.Y = Raw.Z = Raw.RotationX = Raw.RotationY = Raw.RotationZ = AxisMax / 2;
            for (int i = 0; i < Raw.PointOfViewControllers.Length; i++) Raw.PointOfViewControllers[i] = -1;
        }

        /// <summary>Moves one control to a raw value; every acquired reader buffers the change.</summary>
        public void Set(JoystickOffset offset, int value)
        {
            lock (Sync)
            {
                Raw.Set(offset, value);
                foreach (var reader in Readers) reader.Buffer(offset, value);
            }
        }
    }
}
