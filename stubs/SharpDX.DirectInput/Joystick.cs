// Stands for SharpDX.DirectInput.Joystick with its Properties and InputRange: an opened device
// that scales the raw axes into the set range and dead zone, and buffers changes between polls.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public struct InputRange
    {
        public int Minimum;
        public int Maximum;

        public InputRange(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public class ObjectProperties
    {
        private readonly AttachedDevice device;

        internal ObjectProperties(AttachedDevice device)
        {
            this.device = device;
        }

        public int BufferSize { get; set; }
        /// <summary>Central part of the travel reported as centre, in hundredths of a percent.</summary>
        public int DeadZone { get; set; }
        public InputRange Range { get; set; } = new InputRange(0, AttachedDevice.AxisMax);
        public string ProductName => device.Instance.ProductName;
    }

    public class Joystick : IDisposable
    {
        private readonly AttachedDevice device;
        private readonly Queue<JoystickUpdate> buffer = new Queue<JoystickUpdate>();
        private bool acquired;
        private int sequence;

        public ObjectProperties Properties { get; }

        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
            device = DirectInput.Find(deviceGuid);
            if (device == null)
                throw new SharpDXException(ResultCode.InputLost);
            Properties = new ObjectProperties(device);
        }

        public void Acquire()
        {
            lock (device.Sync)
            {
                if (device.Lost) throw new SharpDXException(ResultCode.InputLost);
                if (!acquired) device.Readers.Add(this);
                acquired = true;
            }
        }

        public void Unacquire()
        {
            lock (device.Sync)
            {
                device.Readers.Remove(this);
                acquired = false;
            }
        }

        /// <summary>
        /// This Poll only throws if the device is lost or not acquired, and otherwise does nothing,
        /// while SharpDX's Poll asks the DirectInput driver to refresh the device's data.
        /// </summary>
        public void Poll()
        {
            Check();
        }

        public JoystickState GetCurrentState()
        {
            Check();
            var state = new JoystickState();
            lock (device.Sync)
            {
                foreach (JoystickOffset offset in Enum.GetValues(typeof(JoystickOffset)))
                    state.Set(offset, Scale(offset, device.Raw.Get(offset)));
            }
            return state;
        }

        public JoystickUpdate[] GetBufferedData()
        {
            Check();
            lock (device.Sync)
            {
                var data = buffer.ToArray();
                buffer.Clear();
                return data;
            }
        }

        internal void Buffer(JoystickOffset offset, int value)
        {
            if (Properties.BufferSize <= 0) return;
            if (buffer.Count == Properties.BufferSize) buffer.Dequeue();
            buffer.Enqueue(new JoystickUpdate { Offset = offset, Value = Scale(offset, value), Sequence = sequence++, Timestamp = Environment.TickCount });
        }

        private void Check()
        {
            if (device.Lost) throw new SharpDXException(ResultCode.InputLost);
            if (!acquired) throw new SharpDXException(ResultCode.NotAcquired);
        }

        private int Scale(JoystickOffset offset, int raw)
        {
            if (offset > JoystickOffset.Sliders1) return raw;
            var range = Properties.Range;
            double half = AttachedDevice.AxisMax / 2.0;
            double fromCentre = (raw - half) / half;
            if (offset <= JoystickOffset.RotationZ && Math.Abs(fromCentre) * 10000 < Properties.DeadZone)
                fromCentre = 0;
            return (int)Math.Round(range.Minimum + (fromCentre + 1) / 2 * ((double)range.Maximum - range.Minimum));
        }

        public void Dispose()
        {
            // This stub's Dispose only unacquires, while the SharpDX Joystick also releases its
            // underlying DirectInput device object.
            Unacquire();
        }
    }
}
