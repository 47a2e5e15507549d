/*
 * Maps one gamepad layout onto ROV controls and turns button presses and releases into events that
 * other code subscribes to. The constructor sets gain limits and per-axis direction flags, and the
 * overridden populate methods fill the inherited button and axis handlers with default bindings.
 * ButtonPressed and ButtonReleased then translate each incoming Action into the matching event.
 * Held controls such as the manipulator, focus and zoom fire their event with true on press and
 * false on release. Toggles, pitch steps, lights, snapshot and auto-off fire only on press, and
 * slider updates are ignored.
 */
using System;
using System.Windows;
using EJoystick.Gamepad;
using EJoystick.Gamepad.Event_Arguments;
using EJoystick.Gamepad.State_Information;
using Alvetro.Common.ESerializer;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    internal class DefenderJoystickHandler : JoystickHandler
    {
        /// <summary>
        /// Gamepad models whose axis layout and direction flags differ; the member held in
        /// joystickType picks which layout applies.
        /// </summary>
        private enum JoystickType
        {
            VideoRayIndustrial,
            Logitec,
            XBox
        }

        /// <summary>
        /// Selects the branches in the constructor and in PopulateAxisList. The field is readonly,
        /// has no initializer and is not assigned in the constructor shown, so it holds the enum's
        /// first member, VideoRayIndustrial. The Logitec and XBox branches apply only when it holds
        /// one of those members.
        /// </summary>
        private readonly JoystickType joystickType;

        public DefenderJoystickHandler()
        {
            // Gain for this handler is limited to the range 0.1 to 1.
            this.JoystickGain.GainMinValue = 0.1;
            this.JoystickGain.GainMaxValue = 1;

            // Only the Logitec and XBox layouts set direction flags here; VideoRayIndustrial
            // changes none of them in this constructor.
            if (this.joystickType == JoystickType.Logitec)
            {
                this.JoystickDirection.Set(JoystickAxis.Surge, true);
            }

            if (this.joystickType == JoystickType.XBox)
            {
                this.JoystickDirection.Set(JoystickAxis.Surge, true);
                this.JoystickDirection.Set(JoystickAxis.Yaw, false);
                this.JoystickDirection.Set(JoystickAxis.Heave, false);
            }
        }

        /// <summary>
        /// Registers default action-to-button pairs after the base list. The bound actions here use
        /// BUTTON indices 0 to 11, each exactly once, so no two of these defaults share a button.
        /// Actions passed with null are registered without a button.
        /// </summary>
        protected override void PopulateButtonActionList()
        {
            // The base class defaults are added before the ones below.
            base.PopulateButtonActionList();

            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.TogglePitchAssist), null);
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.ToggleRollAssist), null);
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.ToggleStationKeeping), null);
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.PitchUp),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 6));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.PitchDown),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 7));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.PitchRollReset),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 10));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.AllAutosOff),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 4));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Manip, Action.ManipulatorOpen),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 1));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Manip, Action.ManipulatorClose),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 0));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Camera, Action.CameraTiltUp),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 3));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Camera, Action.CameraTiltDown),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 8));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Camera, Action.CameraFocusIn),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 9));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Camera, Action.CameraFocusOut),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 2));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Camera, Action.CameraZoomIn), null);

            this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Camera, Action.CameraZoomOut), null);
            this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights1Up), null);
            this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.Lights1Down), null);
            this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.LightsEnable), null);
            this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.LightsDisable), null);
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Recordings, Action.ToggleRecord),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 11));
            this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.Recordings, Action.Snapshot),
                new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 5));
        }

        /// <summary>
        /// Binds each ROV degree of freedom to a physical axis for the chosen model. Pitch and Roll
        /// are registered as Unbound in every case, and only VideoRayIndustrial binds Light, to
        /// Y_ROTATION. Each Add writes to both the current map and the default map through
        /// Dictionary.Add, so listing one JoystickAxis twice in a case would throw.
        /// </summary>
        protected override void PopulateAxisList()
        {
            switch (this.joystickType)
            {
                case JoystickType.VideoRayIndustrial:
                    this.JoystickAxisHandler.Add(JoystickAxis.Yaw, GamepadAnalogStick.AxisType.Z);
                    this.JoystickAxisHandler.Add(JoystickAxis.Surge, GamepadAnalogStick.AxisType.Y);
                    this.JoystickAxisHandler.Add(JoystickAxis.Sway, GamepadAnalogStick.AxisType.X);
                    this.JoystickAxisHandler.Add(JoystickAxis.Heave, GamepadAnalogStick.AxisType.Z_ROTATION);
                    this.JoystickAxisHandler.Add(JoystickAxis.Pitch, GamepadAnalogStick.AxisType.Unbound);
                    this.JoystickAxisHandler.Add(JoystickAxis.Roll, GamepadAnalogStick.AxisType.Unbound);
                    this.JoystickAxisHandler.Add(JoystickAxis.Light, GamepadAnalogStick.AxisType.Y_ROTATION);
                    break;

                // XBox and Logitec share one mapping: X_ROTATION drives yaw and Y_ROTATION drives
                // heave, where VideoRayIndustrial uses Z and Z_ROTATION.
                case JoystickType.XBox:
                    this.JoystickAxisHandler.Add(JoystickAxis.Yaw, GamepadAnalogStick.AxisType.X_ROTATION);
                    this.JoystickAxisHandler.Add(JoystickAxis.Surge, GamepadAnalogStick.AxisType.Y);
                    this.JoystickAxisHandler.Add(JoystickAxis.Sway, GamepadAnalogStick.AxisType.X);
                    this.JoystickAxisHandler.Add(JoystickAxis.Heave, GamepadAnalogStick.AxisType.Y_ROTATION);
                    this.JoystickAxisHandler.Add(JoystickAxis.Pitch, GamepadAnalogStick.AxisType.Unbound);
                    this.JoystickAxisHandler.Add(JoystickAxis.Roll, GamepadAnalogStick.AxisType.Unbound);
                    break;

                case JoystickType.Logitec:
                    this.JoystickAxisHandler.Add(JoystickAxis.Yaw, GamepadAnalogStick.AxisType.X_ROTATION);
                    this.JoystickAxisHandler.Add(JoystickAxis.Surge, GamepadAnalogStick.AxisType.Y);
                    this.JoystickAxisHandler.Add(JoystickAxis.Sway, GamepadAnalogStick.AxisType.X);
                    this.JoystickAxisHandler.Add(JoystickAxis.Heave, GamepadAnalogStick.AxisType.Y_ROTATION);
                    this.JoystickAxisHandler.Add(JoystickAxis.Pitch, GamepadAnalogStick.AxisType.Unbound);
                    this.JoystickAxisHandler.Add(JoystickAxis.Roll, GamepadAnalogStick.AxisType.Unbound);
                    break;
            }
        }

        /// <summary>
        /// Signature for the manipulator events; the flag is true when the button goes down and
        /// false when it comes up.
        /// </summary>
        public delegate void ManipHandler(bool startManip);

        public event ManipHandler OnManipClose;

        public event ManipHandler OnManipOpen;

        // Button dependent
        public event EventHandler OnLightOn;

        public event EventHandler OnLightOff;

        public event EventHandler OnLightUp;

        public event EventHandler OnLightDown;

        // Defender

        public event EventHandler OnTogglePitchAssist;

        public event EventHandler OnToggleRollAssist;

        public event EventHandler OnToggleStationKeeping;

        public event EventHandler OnPitchUp;

        public event EventHandler OnPitchDown;

        public event EventHandler OnPitchRollReset;

        public event EventHandler OnAllAutosOff;

        public event EventHandler OnSnapshot;

        /// <summary>
        /// Raises the event for one pressed action. The chain is if/else, so at most one event
        /// fires per call. Both Lights1On and LightsEnable raise OnLightOn, and both Lights1Off and
        /// LightsDisable raise OnLightOff. Actions with no branch, such as camera tilt or
        /// ToggleRecord, raise nothing from this method.
        /// </summary>
        protected override void ButtonPressed(Action action)
        {
            // Button dependent
            if (action == Action.Lights1On || action == Action.LightsEnable)
            {
                this.OnLightOn?.Invoke(this, new EventArgs());
            }
            else if (action == Action.Lights1Off || action == Action.LightsDisable)
            {
                this.OnLightOff?.Invoke(this, new EventArgs());
            }
            else if (action == Action.Lights1Up)
            {
                this.OnLightUp?.Invoke(this, new EventArgs());
            }
            else if (action == Action.Lights1Down)
            {
                this.OnLightDown?.Invoke(this, new EventArgs());
            }
            else if (action == Action.ManipulatorOpen)
            {
                // The press starts the manipulator motion; the matching false call comes from
                // ButtonReleased.
                this.OnManipOpen?.Invoke(true);
            }
            else if (action == Action.ManipulatorClose)
            {
                this.OnManipClose?.Invoke(true);
            }
            else if (action == Action.CameraFocusIn)
            {
                // Focus and zoom are held controls as well: true here, false on release.
                this.OnCameraFocusIn?.Invoke(true);
            }
            else if (action == Action.CameraFocusOut)
            {
                this.OnCameraFocusOut?.Invoke(true);
            }
            else if (action == Action.CameraZoomIn)
            {
                this.OnCameraZoomIn?.Invoke(true);
            }
            else if (action == Action.CameraZoomOut)
            {
                this.OnCameraZoomOut?.Invoke(true);
            }

            // Defender
            else if (action == Action.TogglePitchAssist)
            {
                this.OnTogglePitchAssist?.Invoke(this, new EventArgs());
            }
            else if (action == Action.ToggleRollAssist)
            {
                this.OnToggleRollAssist?.Invoke(this, new EventArgs());
            }
            else if (action == Action.ToggleStationKeeping)
            {
                this.OnToggleStationKeeping?.Invoke(this, new EventArgs());
            }
            else if (action == Action.PitchUp)
            {
                // Pitch steps, resets and snapshot fire once per press and have no release
                // counterpart.
                this.OnPitchUp?.Invoke(this, new EventArgs());
            }
            else if (action == Action.PitchDown)
            {
                this.OnPitchDown?.Invoke(this, new EventArgs());
            }
            else if (action == Action.PitchRollReset)
            {
                this.OnPitchRollReset?.Invoke(this, EventArgs.Empty);
            }
            else if (action == Action.AllAutosOff)
            {
                this.OnAllAutosOff?.Invoke(this, EventArgs.Empty);
            }
            else if (action == Action.Snapshot)
            {
                this.OnSnapshot?.Invoke(this, EventArgs.Empty);
            }
            else if (action == Action.Unknown)
            {
                // Unknown is only logged, and only when debug mode is on; otherwise the press is
                // dropped silently.
                if (ROV.DebugMode) { GlobalSingleton.LogError("No action was found matching the pressed button"); }
            }
        }

        /// <summary>
        /// Focus and zoom events carry true on press and false on release, like the manipulator
        /// events.
        /// </summary>
        public delegate void FocusHandler(bool startFocus);

        public event FocusHandler OnCameraFocusIn;

        public event FocusHandler OnCameraFocusOut;

        public delegate void ZoomHandler(bool startZoom);

        public event ZoomHandler OnCameraZoomIn;

        public event ZoomHandler OnCameraZoomOut;

        /// <summary>
        /// Ends the held controls started in ButtonPressed by raising the same events with false.
        /// The checks are separate ifs, but each compares against a different action, so at most
        /// one fires. Every other action is ignored on release.
        /// </summary>
        protected override void ButtonReleased(Action action)
        {
            if (action == Action.ManipulatorOpen)
            {
                this.OnManipOpen?.Invoke(false);
            }
            if (action == Action.ManipulatorClose)
            {
                this.OnManipClose?.Invoke(false);
            }
            if (action == Action.CameraFocusIn)
            {
                this.OnCameraFocusIn?.Invoke(false);
            }
            if (action == Action.CameraFocusOut)
            {
                this.OnCameraFocusOut?.Invoke(false);
            }
            if (action == Action.CameraZoomIn)
            {
                this.OnCameraZoomIn?.Invoke(false);
            }
            if (action == Action.CameraZoomOut)
            {
                this.OnCameraZoomOut?.Invoke(false);
            }
        }

        /// <summary>
        /// Slider updates have no effect for this handler; the empty statement only fills the
        /// override body.
        /// </summary>
        protected override void Joystick_OnSliderUpdated(object sender, SliderEventArgs args)
        {
            ;
        }
    }
}
