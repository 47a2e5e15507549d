/*
 * Wraps DirectInput joystick access: construction enumerates and acquires every attached joystick
 * device, and polling turns each device's buffered input into button and axis events. Polling runs
 * on demand through Poll or repeatedly on a BackgroundWorker started by StartPolling. Both routes
 * go through PollLoop, which splits each buffer into button updates and X/Y/Z/RotationZ axis
 * updates. Axis values are rescaled to about -1..1, zeroed inside the dead zone and stored per
 * device in the Joysticks dictionary, which also supplies the last value of any axis absent from a
 * batch. Events are invoked on whichever thread is polling, so with StartPolling the handlers run
 * on the worker thread.
 */
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace EJoystick
{
    public class EJoystick
    {
        #region Variables

        //Backing fields
        private bool m_initialized;

        /// <summary>
        /// Maps each acquired device to its last scaled axis state; HandleAxis reads it for axes
        /// missing from a batch and replaces the entry after every axis batch.
        /// </summary>
        private Dictionary<Joystick, AxisState> m_joysticks;
        private DirectInput m_directInput;
        private BackgroundWorker m_bgWorker;
        private double deadZone;
        /// <summary>
        /// Holds the same devices as m_joysticks in enumeration order; StartPolling iterates this
        /// list, while Poll iterates the dictionary.
        /// </summary>
        private List<Joystick> sticks = new List<Joystick>();
        public event ButtonEventHandler OnButtonDown;

        public event ButtonEventHandler OnButtonUp;

        public event AxisEventHandler OnAxisUpdated;

        public bool Initialized { get => m_initialized; }

        public Dictionary<Joystick, AxisState> Joysticks
        {
            get => m_joysticks;
        }
        /// <summary>
        /// Builds a new list on every call, so it is a snapshot of struct copies, not live state.
        /// </summary>
        public List<AxisState> AxisStates => Joysticks.Values.ToList();
        #endregion Variables

        /// <summary>
        /// Just a simple Joystick interface, supports up to three axis and buttons
        /// </summary>
        /// <param name="deadZonePercent">Creates a deadzone, device considered idle and no event will be raised if the movement is less than this amount. Should be a int between 0 and 100</param>
        public EJoystick(int deadZonePercent = 5)
        {
            // With halfResolution 32768 and the default 5, the threshold is 100/32768*5 ≈ 0.0153
            // on the scaled axis range of about -1..1; static fields are initialized before any
            // constructor body runs.
            deadZone = (100d / halfResolution) * deadZonePercent;
            m_joysticks = new Dictionary<Joystick, AxisState>();
            InitializeJoysticks();
        }

        #region Joystick Polling

        /// <summary>
        /// Initializes all plugged in joysticks
        /// Should only be done once per EJoystick object
        /// </summary>
        private void InitializeJoysticks()
        {
            m_directInput = new DirectInput();
            var joystickGuids = m_directInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AllDevices);
            foreach (var device in joystickGuids)
            {
                if (device.InstanceGuid != Guid.Empty)
                {
                    Joystick joystick = new Joystick(m_directInput, device.InstanceGuid);

                    // Set before Acquire so that GetBufferedData in PollLoop has a buffer of up to
                    // 1024 entries to read.
                    joystick.Properties.BufferSize = 1024;

                    joystick.Acquire();

                    // Starts each device at the default AxisState, all axes zero, so HandleAxis
                    // can fall back on it from the first batch.
                    Joysticks.Add(joystick, default);
                    sticks.Add(joystick);
                }
            }
            m_initialized = true;
        }

        public int getCount()
        {
            return this.sticks.Count;
        }

        /// <summary>
        /// Starts an infinite polling thread for this obeject
        /// </summary>
        /// <param name="poolSleep_ms">Time in ms between each polling loop (default 15)</param>
        public void StartPolling(int poolSleep_ms = 15)
        {
            // Each call creates a new worker and replaces m_bgWorker, so StopPolling reaches only
            // the most recently started one.
            m_bgWorker = new BackgroundWorker();
            m_bgWorker.WorkerSupportsCancellation = true;
            m_bgWorker.DoWork += (sender, args) =>
            {
                // Cancellation is checked only between sweeps, so StopPolling takes effect after
                // the current pass and its sleep.
                while (!args.Cancel && !((BackgroundWorker)sender).CancellationPending)
                {
                    // With no devices the worker ends on its first iteration without sleeping.
                    if (Joysticks.Count > 0)
                    {
                        foreach (var joystick in sticks)
                        {
                            PollLoop(joystick);
                        }

                        Thread.Sleep(poolSleep_ms);
                    }
                    else
                        break;
                }
            };
            m_bgWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
            {
                Console.WriteLine("Joystick thread killed");
            };

            m_bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Stops all polling loops for this object
        /// </summary>
        public void StopPolling()
        {
            if (m_bgWorker != null)
                m_bgWorker.CancelAsync();
        }

        /// <summary>
        /// Performs a polling loop, is called in StartPolling but can also be used as stand alone method
        /// </summary>
        public void Poll()
        {
            // Copies the pairs first because HandleAxis writes Joysticks[owner] during the pass.
            foreach (var kvp in Joysticks.ToList())
            {
                PollLoop(kvp.Key);
            }
        }

        /// <summary>
        /// Reads one device's buffered updates and hands the button and axis subsets to the
        /// handlers, which raise events synchronously on the calling thread.
        /// </summary>
        private void PollLoop(Joystick owner)
        {
            // Any exception, whether from the device or from an event handler, is swallowed, so
            // this device yields nothing more this pass while the other devices are still polled.
            try
            {
                //Make sure it's not dead
                owner.Poll();

                //Gets all events
                var datas = owner.GetBufferedData();

                //Checks for buttons
                var buttons = datas.Where(x => x.Offset.ToString().Contains("Buttons"));
                // Button updates are recognized by the enum name of their offset, such as
                // Buttons3, which HandleButton parses again for the number.
                if (buttons.Any())
                {
                    HandleButton(owner, buttons);
                }

                //Checks for axis
                var axis = datas.Where(x =>
                                        x.Offset == JoystickOffset.X ||
                                        x.Offset == JoystickOffset.Y ||
                                        x.Offset == JoystickOffset.RotationZ ||
                                        x.Offset == JoystickOffset.Z);
                // Z and RotationZ both feed the third axis; other offsets such as sliders or POV
                // hats are dropped.
                if (axis.Any())
                {
                    HandleAxis(owner, axis);
                }
            }
            catch (Exception)
            {
            }
        }

        private void HandleButton(Joystick owner, IEnumerable<JoystickUpdate> buttons)
        {
            foreach (var button in buttons)
            {
                // "Buttons3" becomes "3" and parses to 3; a name that fails to parse ends the
                // method, skipping the remaining updates in the batch.
                if (!int.TryParse(button.Offset.ToString().Replace("Buttons", ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out int buttonNumber))
                {
                    return;
                }

                // Any positive value counts as a press; zero or below raises OnButtonUp.
                if (button.Value > 0)
                {
                    if (OnButtonDown != null)
                    {
                        OnButtonDown.Invoke(this, new ButtonEventArgs(owner, buttonNumber));
                    }
                }
                else if(OnButtonUp != null)
                {
                    OnButtonUp.Invoke(this, new ButtonEventArgs(owner, buttonNumber));
                }
            }
        }

        /// <summary>
        /// Within one batch the last update of each axis wins, and X, Y and Z are published
        /// together in one event even if only one of them changed.
        /// </summary>
        private void HandleAxis(Joystick owner, IEnumerable<JoystickUpdate> axises)
        {
            double x = 0;
            double y = 0;
            double z = 0;
            bool hasX = false, hasY = false, hasZ = false;
            foreach (var axis in axises)
            {
                if (axis.Offset == JoystickOffset.X)
                {
                    x = axis.Value;
                    hasX = true;
                }
                else if (axis.Offset == JoystickOffset.Y)
                {
                    y = axis.Value;
                    hasY = true;
                }
                else if (axis.Offset == JoystickOffset.Z || axis.Offset == JoystickOffset.RotationZ)
                {
                    z = axis.Value;
                    hasZ = true;
                }
            }

            // An axis with no update in this batch keeps its previous scaled value.
            if (hasX)
            {
                // Raw 0 gives -1, 32768 gives 0 and 65535 gives about 0.99997; raw 33000 gives
                // about 0.0071, which the default dead zone of about 0.0153 clamps to 0.
                x = (x - halfResolution) * resolution1;
                x = Math.Abs(x)> deadZone ? x : 0;
            }
            else
            {
                x = Joysticks[owner].X;
            }
            if (hasY)
            {
                y = ((y - halfResolution) * resolution1);
                y = Math.Abs(y) > deadZone ? y : 0;
            }
            else
            {
                y = Joysticks[owner].Y;
            }
            if (hasZ)
            {
                z = ((z - halfResolution) * resolution1);
                z = Math.Abs(z) > deadZone ? z : 0;
            }
            else
            {
                z = Joysticks[owner].Z;
            }

            var state = new AxisState()
            {
                X = x,
                Y = y,
                Z = z
            };
            // Stored before the event is raised so handlers that read Joysticks see the new state.
            Joysticks[owner] = state;

            if (OnAxisUpdated != null)
            {
                OnAxisUpdated.Invoke(this, new AxisEventArgs(owner, state));
            }
        }

        #endregion Joystick Polling

        #region Statics
        /// <summary>
        /// resolution must stay declared before resolution1, because static initializers run in
        /// text order and resolution1 would otherwise be computed from 0.
        /// </summary>
        private static int resolution = 65536;
        private static int halfResolution = 32768;
        /// <summary>
        /// Equals 1/32768, mapping the 0..65535 raw range onto a width of 2.
        /// </summary>
        private static double resolution1 = (double)2/resolution;

        /// <summary>
        /// A value type, so the dictionary, AxisStates and each AxisEventArgs hold separate copies;
        /// its default is all zeros.
        /// </summary>
        public struct AxisState
        {
            public double X;
            public double Y;
            public double Z;
        }

        public class ButtonEventArgs : EventArgs
        {
            public Joystick Owner;

            /// <summary>
            /// The -1 initializer is always replaced by the constructor.
            /// </summary>
            public int ButtonNumber = -1;

            public ButtonEventArgs(Joystick owner, int buttonNumber)
            {
                ButtonNumber = buttonNumber;
                Owner = owner;
            }
        }

        public class AxisEventArgs : EventArgs
        {
            public Joystick Owner;
            public AxisState State;

            public AxisEventArgs(Joystick owner, AxisState state)
            {
                Owner = owner;
                State = state;
            }
        }

        public struct EJoystickState
        {
            public Joystick Joystick;
            public AxisState AxisState;
        }

        /// <summary>
        /// Handlers receive the EJoystick instance as sender.
        /// </summary>
        public delegate void ButtonEventHandler(object sender, ButtonEventArgs args);

        public delegate void AxisEventHandler(object sender, AxisEventArgs arg);

        #endregion Statics
    }
}
