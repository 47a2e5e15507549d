/*
 * Maps gamepad input for one vehicle type onto typed events. The populate methods extend the base
 * mapping with default buttons and two unbound axes, and the constructor flips the surge
 * direction. ButtonPressed and ButtonReleased receive an Action and turn it into an event call.
 * Manipulator events carry a press flag, light events carry a light number of 1 or 2, and assisted
 * steering events carry this handler as sender. Each call uses ?. so an event with no subscribers
 * is skipped without error.
 */
using System;
using NaviModel.ROV_Protocols.Lights;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    /// <summary>
    /// Gamepad mapping for this vehicle. Events with a bool argument fire true on press and false
    /// on release.
    /// </summary>
    internal class BlueROVJoystickHandler : JoystickHandler
    {
        public delegate void ManipHandler(bool startManip);
        /// <summary>
        /// The number is 1 or 2, chosen in ButtonPressed by whether a Lights1 or a Lights2 action
        /// fired, so one subscriber can serve both lights.
        /// </summary>
        public delegate void LightHandler(int lightNumber);

        // Manipulator events
        public event ManipHandler OnManipClose;
        public event ManipHandler OnManipOpen;

        // Lights events
        public event LightHandler OnLightUp;
        public event LightHandler OnLightDown;
        public event LightHandler OnLightOn;
        public event LightHandler OnLightOff;

        // Assisted steering

        public event EventHandler OnTogglePitchAssist;
        /// <summary>
        /// These plain EventHandler events fire only on press, with this handler as sender and a
        /// fresh EventArgs; there is no release counterpart.
        /// </summary>
        public event EventHandler OnToggleRollAssist;
        public event EventHandler OnToggleStationKeeping;
        public event EventHandler OnPitchUp;
        public event EventHandler OnPitchDown;

        public BlueROVJoystickHandler() : base()
        {
            // Surge is set the other way from the base default.
            this.JoystickDirection.Set(JoystickAxis.Surge, true);
        }

        /// <summary>
        /// Actions added with a null button exist in the mapping but have no default button.
        /// </summary>
        protected override void PopulateButtonActionList()
        {
            // The base mappings are added first, and this vehicle's defaults are added after them.
            base.PopulateButtonActionList();

            // A failure here reports to the UI thread and stops adding the rest of the mappings;
            // the actions added so far stay.
            try
            {
                // Assisted steering
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.AssistedSteering, Action.TogglePitchAssist), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.AssistedSteering, Action.ToggleRollAssist), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.AssistedSteering, Action.ToggleStationKeeping), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.AssistedSteering, Action.PitchUp), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.AssistedSteering, Action.PitchDown), null);

                // Camera
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Camera, Action.CameraTiltUp), new EJoystick.Gamepad.GamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE.BUTTON, 3));
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Camera, Action.CameraTiltDown), new EJoystick.Gamepad.GamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE.BUTTON, 0));

                // Manip
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Manip, Action.ManipulatorOpen), new EJoystick.Gamepad.GamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE.BUTTON, 2));
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Manip, Action.ManipulatorClose), new EJoystick.Gamepad.GamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE.BUTTON, 1));

                // Lights1 (screw-light)
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.LightsEnable), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.LightsDisable), null);
                // The two DPAD entries give light 1 stepwise control. Pressing the Lights1Up entry
                // fires OnLightUp(1), and the Lights1Down entry fires OnLightDown(1).
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights1Up), new EJoystick.Gamepad.GamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE.DPAD, 1));
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights1Down), new EJoystick.Gamepad.GamepadButton(EJoystick.Gamepad.GamepadButton.BUTTON_TYPE.DPAD, 3));
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights1On), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights1Off), null);

                // Lights2 (second light, unused as of now)
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights2Up), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights2Down), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights2On), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights2Off), null);
            }
            catch (Exception e)
            {
                // These are marshalled to the main form thread, since this can run off the UI
                // thread.
                GlobalSingleton.MF_BeginInvoke(delegate
                {
                    // The box shows a fixed string; the exception text reaches only the log entry
                    // queued below.
                    Alvetro.Utils.EUtil.ShowMessageBox("Failed to setup joystick mapping with this message", "Joystick setup", "OK", Alvetro.Utils.MessageIcon.Error);
                });
                // The exception variable e is captured by this closure, so the log line is built
                // on the main form thread when the delegate runs.
                GlobalSingleton.MF_BeginInvoke(delegate
                {
                    GlobalSingleton.LogError("Failed to setup joystick mapping with this message " + e.Message);
                });
            }
        }

        protected override void PopulateAxisList()
        {
            // Pitch and roll are added after the base axes.
            base.PopulateAxisList();

            // Pitch and roll are left unbound (they read 0).
            this.JoystickAxisHandler.Add(JoystickAxis.Pitch, EJoystick.Gamepad.GamepadAnalogStick.AxisType.Unbound);
            this.JoystickAxisHandler.Add(JoystickAxis.Roll, EJoystick.Gamepad.GamepadAnalogStick.AxisType.Unbound);
        }

        /// <summary>
        /// Actions 1 and 2 of the lights pass the light number to the shared light events.
        /// </summary>
        protected override void ButtonPressed(Action action)
        {
            // An action with no case here, and no default branch, falls through with no effect.
            switch (action)
            {
                case Action.ManipulatorClose:
                    // Passing true marks the start of closing; ButtonReleased later sends false
                    // for the same action.
                    this.OnManipClose?.Invoke(true);
                    break;
                case Action.ManipulatorOpen:
                    this.OnManipOpen?.Invoke(true);
                    break;

                case Action.Lights1Down:
                    // Lights1 actions pass 1 and Lights2 actions pass 2 to the same four events.
                    // For example, Lights2Down fires OnLightDown(2).
                    this.OnLightDown?.Invoke(1);
                    break;
                case Action.Lights1Up:
                    this.OnLightUp?.Invoke(1);
                    break;
                case Action.Lights1On:
                    this.OnLightOn?.Invoke(1);
                    break;
                case Action.Lights1Off:
                    this.OnLightOff?.Invoke(1);
                    break;

                case Action.Lights2Down:
                    this.OnLightDown?.Invoke(2);
                    break;
                case Action.Lights2Up:
                    this.OnLightUp?.Invoke(2);
                    break;
                case Action.Lights2On:
                    this.OnLightOn?.Invoke(2);
                    break;
                case Action.Lights2Off:
                    this.OnLightOff?.Invoke(2);
                    break;

                case Action.TogglePitchAssist:
                    // Each toggle press raises the event once; any on/off state belongs to the
                    // subscriber, since this class keeps none.
                    this.OnTogglePitchAssist?.Invoke(this, new EventArgs());
                    break;
                case Action.ToggleRollAssist:
                    this.OnToggleRollAssist?.Invoke(this, new EventArgs());
                    break;
                case Action.ToggleStationKeeping:
                    this.OnToggleStationKeeping?.Invoke(this, new EventArgs());
                    break;
                case Action.PitchUp:
                    this.OnPitchUp?.Invoke(this, new EventArgs());
                    break;
                case Action.PitchDown:
                    this.OnPitchDown?.Invoke(this, new EventArgs());
                    break;
                // Unmapped presses are logged only in debug mode.
                case Action.Unknown:
                    // Without debug mode, an Unknown action is dropped with no trace.
                    if (ROV.DebugMode)
                    {
                        GlobalSingleton.LogError("No action was found matching the pressed button");
                    }
                    break;

                // These are listed explicitly with no action here.
                case Action.CruiseControl:
                case Action.ResetTrims:
                case Action.AllAutosOff:
                case Action.LightsEnable:
                case Action.LightsDisable:
                case Action.CameraTiltDown:
                case Action.CameraTiltUp:
                case Action.CameraCenter:
                case Action.CameraZoomIn:
                case Action.CameraZoomOut:
                case Action.JSGainDown:
                case Action.JSGainUp:
                    break;
            }
        }

        /// <summary>
        /// Only the arm sends release events, so it moves only while its button is held.
        /// </summary>
        protected override void ButtonReleased(Action action)
        {
            // Only the two manipulator actions react to release. Lights and assist actions fire
            // once per press, and their release is ignored.
            switch (action)
            {
                case Action.ManipulatorOpen:
                    // Passing false tells the subscriber to stop the motion that was started on
                    // press.
                    this.OnManipOpen?.Invoke(false);
                    break;
                case Action.ManipulatorClose:
                    this.OnManipClose?.Invoke(false);
                    break;
            }
        }

        /// <summary>
        /// Sliders are ignored for this vehicle.
        /// </summary>
        protected override void Joystick_OnSliderUpdated(object sender, EJoystick.Gamepad.Event_Arguments.SliderEventArgs args)
        {
        }
    }
}
