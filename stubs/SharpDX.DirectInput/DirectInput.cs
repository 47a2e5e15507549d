// Stands for SharpDX.DirectInput.DirectInput, DeviceInstance and the enumeration enums (Windows DirectInput).
// No joystick hardware exists here: a device is there only once a caller attaches one (DirectInput.Attach).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpDX.DirectInput
{
    public enum DeviceType { Device = 17, Mouse = 18, Keyboard = 19, Joystick = 20, Gamepad = 21, Driving = 22, Flight = 23 }

    public enum DeviceClass { All = 0, Device = 1, Pointer = 2, Keyboard = 3, GameControl = 4 }

    [Flags]
    public enum DeviceEnumerationFlags { AllDevices = 0, AttachedOnly = 1 }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
        public Guid ProductGuid { get; set; }
        public string ProductName { get; set; }
        public DeviceType Type { get; set; }
    }

    public class DirectInput : IDisposable
    {
        private static readonly List<AttachedDevice> attached = new List<AttachedDevice>();

        /// <summary>Plugs a device in; it is enumerated from then on until detached.</summary>
        public static AttachedDevice Attach(DeviceInstance instance)
        {
            var device = new AttachedDevice(instance);
            lock (attached) attached.Add(device);
            return device;
        }

        /// <summary>Unplugs a device; open joysticks on it report InputLost.</summary>
        public static void Detach(AttachedDevice device)
        {
            lock (attached) attached.Remove(device);
            device.Lost = true;
        }

        internal static AttachedDevice Find(Guid instanceGuid)
        {
            lock (attached) return attached.FirstOrDefault(d => d.Instance.InstanceGuid == instanceGuid);
        }

        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags flags)
        {
            lock (attached) return attached.Select(d => d.Instance).Where(i => i.Type == deviceType).ToList();
        }

        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            lock (attached)
                return attached.Select(d => d.Instance)
                    .Where(i => deviceClass == DeviceClass.All ||
                                (deviceClass == DeviceClass.GameControl && i.Type >= DeviceType.Joystick) ||
                                (deviceClass == DeviceClass.Keyboard && i.Type == DeviceType.Keyboard) ||
                                (deviceClass == DeviceClass.Pointer && i.Type == DeviceType.Mouse))
                    .ToList();
        }

        public void Dispose()
        {
        }
    }
}
