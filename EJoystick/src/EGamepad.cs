/*
 * Connects to one DirectInput game controller and turns its input into .NET events. Initialize
 * starts a background discoverer task. It enumerates game controllers once a second until one can
 * be opened and acquired, then starts a polling task for it and blocks on an auto-reset signal.
 * Every 25 ms the poller reads the live state and the buffered changes. It raises analog and
 * slider events only when values change, and press or release events for buttons and D-pad
 * directions. If polling fails, the poller marks the gamepad disconnected, sets the signal and
 * cancels itself, so the discoverer searches again; Dispose cancels both tasks and sets the signal
 * to wake a waiting discoverer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharpDX.DirectInput;

namespace EJoystick.Gamepad
{
    /// <summary>
    /// Main Gamepad Class 
    /// </summary>
    public class EGamepad : IDisposable
    {
        public delegate void ButtonPressEventHandler(object sender, Event_Arguments.ButtonPressEventArgs args);
        public delegate void SliderEventHandler(object sender, Event_Arguments.SliderEventArgs args);
        public delegate void GamepadError(Exception exception);
        public delegate void AnalogHandler(object sender, Event_Arguments.AnalogEventArgs args);
        public delegate void ConnectionChanged(object sender, Event_Arguments.ConnectionChangedEventArgs args);

        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne in the discoverer; a Set made while nobody
        /// waits stays pending, and the next WaitOne returns at once.
        /// </summary>
        private readonly AutoResetEvent inputLostSignal = new AutoResetEvent(false);
        
        /// <summary>
        /// Last analog snapshot that differed from its predecessor, replaced only by HandleAnalog
        /// before OnAnalogUpdated fires.
        /// </summary>
        public State_Information.AnalogState CurrentAnalogState= new State_Information.AnalogState(new State_Information.AxisState(), new State_Information.RotationState());

        /// <summary>
        /// Change-detection baselines: a reading equal to these raises no event, so an all-zero
        /// first reading stays silent.
        /// </summary>
        private State_Information.RotationState oldRotationState = new State_Information.RotationState {XRotation = 0, YRotation = 0, ZRotation = 0};
        private State_Information.SliderState   oldSliderState   = new State_Information.SliderState {Slider0 = 0, Slider1 = 0};
        private State_Information.AxisState     oldAxisState     = new State_Information.AxisState {X = 0, Y = 0, Z = 0};

        #region THREADS
        CancellationTokenSource discovererCancelSource;
        CancellationTokenSource looperCancelSource;
        SharpDX.DirectInput.Joystick joystick;

        /// <summary>
        /// Last D-pad direction pressed, kept so that a later centred report can name which
        /// direction was released.
        /// </summary>
        int oldButtonIndex = 0;

        CancellationToken discovererCancelToken;
        CancellationToken looperCancelToken;
        #endregion
        ~EGamepad()
        {
            // Runs Dispose so both background tasks are cancelled even if the owner never disposed
            // the instance.
            Dispose();
        }
        #region EVENTS
        public event ButtonPressEventHandler OnButtonReleased;
        public event ButtonPressEventHandler OnButtonPressed;
        public event SliderEventHandler OnSliderUpdated;
        public event GamepadError OnGamepadError;
        public event AnalogHandler OnAnalogUpdated;
        public event ConnectionChanged OnConnectionChanged;
        #endregion

        public int DeadZone { get; }
        public int Range { get; }
        public bool Connected { get; private set; }
        public string Name => joystick == null ? "Joystick" : joystick.Properties.ProductName;



        /// <summary>
        /// Constructor for an instance of the EGamepad class. 
        /// </summary>
        /// <param name="range">The maximum positive/negative range of the axis</param>
        /// <param name="deadZone">The deadzone of the axis (In other words, how much you have to move the axis before we detect an event.)</param>
        public EGamepad(int range = 1000, int deadZone=2000)
        {
            // Range bounds every axis to -Range..Range (e.g. -1000..1000); DeadZone goes straight
            // to DirectInput, whose dead zone is in hundredths of a percent, so 2000 means 20% of
            // travel.
            this.Range = range;
            this.DeadZone = deadZone;
        }

        #region   Initializers

        /// <summary>
        /// Set up initial state and start the input detection loop.
        /// </summary>
        public void Initialize()
        {
            InitializeDiscoverer();
        }

        private void InitializeDiscoverer()
        {
            discovererCancelSource = new CancellationTokenSource();
            discovererCancelToken = discovererCancelSource.Token;
            // The discoverer reads the token from the field, so the field is set before the task
            // starts.
            Task.Run(JoystickDiscoverer, discovererCancelToken);
        }

        private void InitializePoller(SharpDX.DirectInput.Joystick joystick)
        {
            looperCancelSource = new CancellationTokenSource();
            looperCancelToken = looperCancelSource.Token;
            // The poller is handed the joystick directly rather than reading the shared field,
            // which the discoverer may overwrite.
            Task.Run(()=> PollLoop(joystick), looperCancelToken);
        }
        #endregion


        /// <summary>
        /// Runs until cancelled: enumerates controllers, opens the first one with a non-empty
        /// instance GUID, starts its poller and then sleeps until the poller or Dispose signals.
        /// </summary>
        private void JoystickDiscoverer()
        {
            SharpDX.DirectInput.DirectInput directInput = new SharpDX.DirectInput.DirectInput();

            bool isConnected = false;
            while (!discovererCancelToken.IsCancellationRequested)
            {
                if (isConnected)
                {
                    // Woken either by a poller that lost its device or by Dispose; the
                    // cancellation check separates the two cases.
                    inputLostSignal.WaitOne();  //wait for joysticks to actually be lost
                    if (discovererCancelToken.IsCancellationRequested) break;
                    isConnected = false;
                }

                // An empty list leads to a one-second sleep and another enumeration, so the loop
                // polls the system rather than spinning.
                IList<DeviceInstance> devices = directInput.GetDevices(SharpDX.DirectInput.DeviceClass.GameControl, SharpDX.DirectInput.DeviceEnumerationFlags.AllDevices);
                if (!devices.Any())
                {
                    //wait a second to retry
                    Thread.Sleep(1000);
                }
                else
                {
                    // A failure while opening or acquiring is reported as an error, and the outer
                    // loop enumerates again after a one-second wait.
                    try
                    {
                        foreach (var deviceInstance in devices)
                        {
                            // A device without an instance GUID cannot be opened, so it is skipped
                            // and the next one is tried.
                            if (deviceInstance.InstanceGuid.Equals(Guid.Empty)) continue;

                            joystick = new SharpDX.DirectInput.Joystick(directInput, deviceInstance.InstanceGuid);
                            // The buffer must be sized before Acquire, or GetBufferedData has no
                            // queue to read changes from.
                            joystick.Properties.BufferSize = 1024;
                            joystick.Properties.DeadZone = DeadZone;
                            joystick.Properties.Range = new InputRange(-Range, Range);
                            joystick.Acquire();

                            // Set before the poller starts, so a poller that fails at once still
                            // finds the discoverer heading for WaitOne.
                            isConnected = true; 
                            
                            InitializePoller(joystick);
                            Connected = true;
                            OnConnectionChanged?.Invoke(this, new Event_Arguments.ConnectionChangedEventArgs(joystick, Connected));
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        OnGamepadError?.Invoke(ex);
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>
        /// Each iteration polls the device, reports analog and slider changes from the live state,
        /// then reports buttons and D-pad changes from the buffered updates since the previous
        /// call.
        /// </summary>
        private void PollLoop(SharpDX.DirectInput.Joystick owner)
        {
            // Copies taken at start, because a later InitializePoller replaces the fields;
            // cancelling through the copy stops only this loop.
            var ownCancelSource = looperCancelSource;
            var ownCancelToken = looperCancelToken;
            while (!ownCancelToken.IsCancellationRequested)
            {
                
                try
                {
                    owner.Poll();
                    var joystickLiveState = owner.GetCurrentState();
                    // Buffered updates keep every press and release between polls, which the live
                    // state alone would miss.
                    var joystickBufferedData = owner.GetBufferedData();

                    
                    //Get module axis and rotations 
                    HandleAnalog(owner, new State_Information.AxisState { X = joystickLiveState.X, Y = joystickLiveState.Y, Z = joystickLiveState.Z},
                        new State_Information.RotationState {XRotation = joystickLiveState.RotationX, YRotation = joystickLiveState.RotationY, ZRotation = joystickLiveState.RotationZ});

                    //Get the state of any throttle thingy you have
                    HandleSliderUpdates(owner, joystickLiveState.Sliders[0], joystickLiveState.Sliders[1]);

                    //Get changed events since last poll.
                    var dPadEvents = joystickBufferedData.Where(x => x.Offset.ToString().Contains("PointOfViewControllers"));
                    // Offsets are SharpDX enum names such as PointOfViewControllers0 or Buttons12,
                    // so the name text selects each group.
                    if (dPadEvents.Any()) HandleButtonPress(owner, dPadEvents, false);
                    
                    var buttonEvents = joystickBufferedData.Where(x => x.Offset.ToString().Contains("Buttons"));
                    if (buttonEvents.Any()) HandleButtonPress(owner, buttonEvents, true);
                }
                catch (SharpDX.SharpDXException sharpEx)
                {
                    // Any other DirectX error is ignored, and polling carries on after the usual
                    // 25 ms sleep.
                    if (sharpEx.ResultCode.Code == SharpDX.DirectInput.ResultCode.InputLost.Code)
                    {
                        inputLostSignal.Set();
                        Connected = false;
                        OnConnectionChanged?.Invoke(this, new Event_Arguments.ConnectionChangedEventArgs(owner, Connected));
                        OnGamepadError?.Invoke(sharpEx);
                        ownCancelSource.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    inputLostSignal.Set();
                    Connected = false;
                    OnConnectionChanged?.Invoke(this, new Event_Arguments.ConnectionChangedEventArgs(owner, Connected));
                    OnGamepadError?.Invoke(ex);
                    ownCancelSource.Cancel();
                }
                // A 25 ms pause gives roughly 40 polls a second.
                Thread.Sleep(25);

            }
        }

        #region HANDLERS
        private void HandleAnalog(SharpDX.DirectInput.Joystick owner, State_Information.AxisState axisState, State_Information.RotationState rotationState)
        {
            // No event is raised unless either the axes or the rotations differ from the stored
            // values under their Equals.
            if (axisState.Equals(oldAxisState) && rotationState.Equals(oldRotationState)) return; //no change, do nothing

            oldAxisState = axisState;
            oldRotationState = rotationState;

            CurrentAnalogState = new State_Information.AnalogState(axisState, rotationState);
            OnAnalogUpdated?.Invoke(this, new Event_Arguments.AnalogEventArgs(owner, CurrentAnalogState));

        }

        private void HandleSliderUpdates(SharpDX.DirectInput.Joystick owner, int slider0, int slider1)
        {
            State_Information.SliderState sliderState = new State_Information.SliderState { Slider0=slider0, Slider1 = slider1 };

            if(sliderState.Equals(oldSliderState)) return; //no change no work
            oldSliderState = sliderState;

            OnSliderUpdated?.Invoke(this, new Event_Arguments.SliderEventArgs(owner, sliderState));
        }

        /// <summary>
        /// Buttons report a non-zero value when pressed. D-pad updates carry a POV angle in
        /// hundredths of a degree, and a negative value means centred.
        /// </summary>
        private void HandleButtonPress(SharpDX.DirectInput.Joystick owner, IEnumerable<JoystickUpdate> updates, bool isButton)
        {
            if (isButton)
            {
                foreach (var button in updates)
                {
                    // "Buttons12" becomes "12" and so index 12; a name that does not parse stops
                    // processing the rest of this batch.
                    if (!int.TryParse(button.Offset.ToString().Replace("Buttons", ""), System.Globalization.NumberStyles.Integer,  System.Globalization.CultureInfo.InvariantCulture, out var buttonIndex))
                    {
                        return;
                    }

                    var gamepadButton = new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, buttonIndex);

                    if (button.Value > 0)
                    {
                        OnButtonPressed?.Invoke(this, new Event_Arguments.ButtonPressEventArgs(owner, gamepadButton));
                    }
                    else
                    {
                        OnButtonReleased?.Invoke(this, new Event_Arguments.ButtonPressEventArgs(owner, gamepadButton));
                    }
                }
            }
            else
            {
                foreach (var button in updates)
                {
                    // A centred POV reports -1, which is treated as release and re-announces the
                    // last pressed direction.
                    if (button.Value >= 0)
                    {
                        var dPadBtnNmbr = GetButtonNumberFromDPadInput(button.Value);
                        GamepadButton _gamepadBtn = new GamepadButton(GamepadButton.BUTTON_TYPE.DPAD, dPadBtnNmbr);

                        // Reports can move straight from one direction to another, e.g. 0 then
                        // 4500; each one raises a press, and only the return to centre raises a
                        // release.
                        oldButtonIndex = dPadBtnNmbr; //save current state to old state, on release, broadcast old state. 
                        OnButtonPressed?.Invoke(this, new Event_Arguments.ButtonPressEventArgs(owner, _gamepadBtn));
                    }
                    else
                    {
                        OnButtonReleased?.Invoke(this, new Event_Arguments.ButtonPressEventArgs(owner, new GamepadButton(GamepadButton.BUTTON_TYPE.DPAD, oldButtonIndex)));
                    }
                }
            }

        }
        #endregion
        /// <summary>
        /// Maps the eight POV angles onto indexes: the cardinal directions, clockwise from 0 (up),
        /// become 0-3, and the diagonals become 4-7. For example, 13500 gives 5.
        /// </summary>
        private int GetButtonNumberFromDPadInput(int dPadInput)
        {

            switch (dPadInput) {
                case 0:
                    return 0;
                   
                case 4500:
                    return 4;

                case 9000:  
                    return 1;

                case 13500:
                    return 5;

                case 18000:
                    return 2;

                case 22500:
                    return 6;

                case 27000:
                    return 3;

                case 31500:     
                    return 7;

                // Any angle that is not one of the eight gives -1.
                default: 
                    return -1;
            }
        }
        #region DISPOSERS

        /// <summary>
        /// Exceptions are swallowed so the finalizer and repeated calls cannot throw.
        /// </summary>
        public void Dispose()
        {
            try
            {
                DisposeLooper();
                DisposeDiscoverer();
                // Set only after cancellation, so a discoverer blocked in WaitOne wakes, sees the
                // cancel request and exits instead of enumerating again.
                inputLostSignal.Set();
            }
            catch (Exception)
            {
            }
            
        }
        /// <summary>
        /// Before any device has connected the source is null; after a first Dispose it is already
        /// disposed. Both cases are caught and ignored.
        /// </summary>
        private void DisposeLooper()
        {
            try
            {
                looperCancelSource.Cancel();
                looperCancelSource.Dispose();
            }
            catch (ObjectDisposedException)
            {

            }
            catch (NullReferenceException)
            {

            }
        }

        private void DisposeDiscoverer()
        {
            try
            {
                discovererCancelSource.Cancel();
                discovererCancelSource.Dispose();
            }
            catch (ObjectDisposedException)
            {
                
            }
            catch (NullReferenceException)
            {
            }
        }


        #endregion


    }
}
