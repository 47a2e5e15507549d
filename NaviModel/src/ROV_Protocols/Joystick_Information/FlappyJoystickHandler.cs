/*
 * Defines the default button and axis bindings for another gamepad layout and converts pressed and
 * released actions into manipulator, light, assisted-steering and pitch events. The constructor
 * sets the Surge direction flag, the populate methods extend the base class's lists, and the two
 * overrides dispatch actions to events. Light events carry the light number 1, and only the
 * manipulator events are paired with a release.
 */
using System;
using System.Windows;
using EJoystick.Gamepad;
using EJoystick.Gamepad.Event_Arguments;
using EJoystick.Gamepad.State_Information;
using Alvetro.Utils;

namespace NaviModel.ROV_Protocols.Joystick_Information
{
    class FlappyJoystickHandler : JoystickHandler
    {
        /// <summary>
        /// Passes true for Surge to the direction settings; no other axis is changed here.
        /// </summary>
        public FlappyJoystickHandler()
        {
            this.JoystickDirection.Set(JoystickAxis.Surge, true);
        }

        /// <summary>
        /// Adds defaults after the base list inside a try block. An exception from any AddDefault
        /// call skips the remaining additions and is reported instead of thrown. This method does
        /// not undo additions made before the exception.
        /// </summary>
        protected override void PopulateButtonActionList()
        {
            base.PopulateButtonActionList();

            try
            {
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.AssistedSteering, Action.TogglePitchAssist), null);
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.AssistedSteering, Action.ToggleRollAssist), null);
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.AssistedSteering, Action.ToggleStationKeeping), null);
                this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.PitchUp), null);
                this.JoystickButtonHandler.AddDefault
                (new ButtonAction(Category.AssistedSteering, Action.PitchDown), null);
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.Camera, Action.CameraTiltUp),
                    new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 3));
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.Camera, Action.CameraTiltDown),
                    new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 0));
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.Manip, Action.ManipulatorOpen),
                    new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 2));
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.Manip, Action.ManipulatorClose),
                    new GamepadButton(GamepadButton.BUTTON_TYPE.BUTTON, 1));
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.LightsEnable), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.LightsDisable), null);
                // LightsUp and LightsDown are bound with the DPAD button type rather than BUTTON,
                // at indices 1 and 3.
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.Lights, Action.LightsUp),
                    new GamepadButton(GamepadButton.BUTTON_TYPE.DPAD, 1));
                this.JoystickButtonHandler.AddDefault
                    (new ButtonAction(Category.Lights, Action.LightsDown),
                    new GamepadButton(GamepadButton.BUTTON_TYPE.DPAD, 3));
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.LightsOn), null);
                this.JoystickButtonHandler.AddDefault(new ButtonAction(Category.Lights, Action.LightsOff), null);
            }
            catch (Exception e)
            {
                // Both reports are queued through MF_BeginInvoke rather than run here, so this
                // method returns before they happen. Only the log entry includes the exception
                // message.
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    EUtil.ShowMessageBox("Failed to setup joystick mapping with this message", "Joystick setup");
                }));
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("Failed to setup joystick mapping with this message " + e.Message);
                }));
            }
        }

        /// <summary>
        /// Base bindings come first, and Pitch and Roll are then added as Unbound.
        /// JoystickAxisHandler.Add uses Dictionary.Add, so this throws if the base list already
        /// contains Pitch or Roll.
        /// </summary>
        protected override void PopulateAxisList()
        {
            base.PopulateAxisList();

            this.JoystickAxisHandler.Add(JoystickAxis.Pitch, GamepadAnalogStick.AxisType.Unbound);
            this.JoystickAxisHandler.Add(JoystickAxis.Roll, GamepadAnalogStick.AxisType.Unbound);
        }

        public delegate void ManipHandler(bool startManip);

        public event ManipHandler OnManipClose;

        public event ManipHandler OnManipOpen;

        /// <summary>
        /// Light events pass a light number; every call in this class passes 1.
        /// </summary>
        public delegate void LightHandler(int lightNumber);

        public event LightHandler OnLightUp;

        public event LightHandler OnLightDown;

        public event LightHandler OnLightOn;

        public event LightHandler OnLightOff;

        // DEFENDER
        public event EventHandler OnTogglePitchAssist;

        public event EventHandler OnToggleRollAssist;

        public event EventHandler OnToggleStationKeeping;

        // PITCH
        public event EventHandler OnPitchUp;

        public event EventHandler OnPitchDown;

        /// <summary>
        /// Each action is checked with its own if, so checking continues after a match. The Unknown
        /// branch is attached by else to the LightsOff check only, and it logs only in debug mode.
        /// LightsEnable, LightsDisable and the camera tilt actions raise nothing here.
        /// </summary>
        protected override void ButtonPressed(Action action)
        {
            if (action == Action.ManipulatorClose)
            {
                this.OnManipClose?.Invoke(true);
            }
            if (action == Action.ManipulatorOpen)
            {
                this.OnManipOpen?.Invoke(true);
            }
            if (action == Action.TogglePitchAssist)
            {
                this.OnTogglePitchAssist?.Invoke(this, new EventArgs());
            }
            if (action == Action.ToggleRollAssist)
            {
                this.OnToggleRollAssist?.Invoke(this, new EventArgs());
            }
            if (action == Action.ToggleStationKeeping)
            {
                this.OnToggleStationKeeping?.Invoke(this, new EventArgs());
            }

            if (action == Action.PitchUp)
            {
                this.OnPitchUp?.Invoke(this, new EventArgs());
            }

            if (action == Action.PitchDown)
            {
                this.OnPitchDown?.Invoke(this, new EventArgs());
            }

            if (action == Action.LightsDown)
            {
                this.OnLightDown?.Invoke(1);
            }

            if (action == Action.LightsUp)
            {
                this.OnLightUp?.Invoke(1);
            }

            if (action == Action.LightsOn)
            {
                this.OnLightOn?.Invoke(1);
            }

            if (action == Action.LightsOff)
            {
                this.OnLightOff?.Invoke(1);
            }
            else if (action == Action.Unknown)
            {
                if (ROV.DebugMode) { GlobalSingleton.LogError("No action was found matching the pressed button"); }
            }
        }

        /// <summary>
        /// Only the manipulator events are ended on release, with false; every other release is
        /// ignored.
        /// </summary>
        protected override void ButtonReleased(Action action)
        {
            if (action == Action.ManipulatorClose)
            {
                this.OnManipClose?.Invoke(false);
            }
            else if (action == Action.ManipulatorOpen)
            {
                this.OnManipOpen?.Invoke(false);
            }
        }

        /// <summary>
        /// Slider updates have no effect for this handler.
        /// </summary>
        protected override void Joystick_OnSliderUpdated(object sender, SliderEventArgs args)
        {
            ;
        }
    }
}
